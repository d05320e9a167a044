// Stand-in for the FTDI D2XX driver (FTD2XX_NET) with the company's own USB power meter behind it: one meter,
// serial number "EL3012-00001", reading a simulated source of -20 dBm with +-0.05 dB of noise. Commands are
// ASCII, ended by ';' or a line end, and each reply ends with ';':
//   HI  -> "HI" version(7) ' ' serial(16) ' ' model(32)      VS  -> "VS " firmware(7)
//   RP  -> "RP" dBm(6, "-20.03") ' ' mW(9, "0.0099300")      SM1 / SM0 -> "SM1" / "SM0", and while on
//   a stream of 7-char items "PW" + 0.01 dBm(5, "-2003"), one item per sampling period (5 items every 50 ms until
//   SR<rate Hz>,<samples> sets the period to samples/rate). FR<MHz> sets the frequency: the source falls 0.3 dB/GHz.
using System;
using System.Globalization;
using System.Text;
using System.Threading;

namespace FTD2XX_NET
{
    public class FTDI
    {
        public enum FT_STATUS
        {
            FT_OK,
            FT_DEVICE_NOT_FOUND,
            FT_DEVICE_NOT_OPENED
        }

        public static class FT_DATA_BITS
        {
            public const byte FT_BITS_8 = 8;
        }

        public static class FT_STOP_BITS
        {
            public const byte FT_STOP_BITS_1 = 0;
        }

        public static class FT_PARITY
        {
            public const byte FT_PARITY_NONE = 0;
        }

        public static class FT_EVENTS
        {
            public const uint FT_EVENT_RXCHAR = 1;
        }

        public class FT_DEVICE_INFO_NODE
        {
            public string SerialNumber;
        }

        private const string Serial = "EL3012-00001";
        private static readonly Random rnd = new Random();
        private readonly StringBuilder rx = new StringBuilder();
        private EventWaitHandle rxEvent;
        private Timer stream;
        private double freqMHz;
        private double periodMs = 10;

        public bool IsOpen { get; private set; }

        /// <summary>
        /// This stub always reports one device, whereas the FTDI driver counts the devices actually
        /// attached.
        /// </summary>
        public FT_STATUS GetNumberOfDevices(ref uint devcount)
        {
            devcount = 1;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] devicelist)
        {
            if (devicelist.Length < 1)
            {
                return FT_STATUS.FT_DEVICE_NOT_FOUND;
            }
            devicelist[0] = new FT_DEVICE_INFO_NODE { SerialNumber = Serial };
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS OpenBySerialNumber(string serialnumber)
        {
            IsOpen = serialnumber == Serial;
            return IsOpen ? FT_STATUS.FT_OK : FT_STATUS.FT_DEVICE_NOT_FOUND;
        }

        /// <summary>
        /// Baud rate, data characteristics and timeouts are ignored here; these setters only report
        /// whether the device is open. The FTDI driver applies them to the device.
        /// </summary>
        public FT_STATUS SetBaudRate(uint baudRate)
        {
            return Status();
        }

        public FT_STATUS SetDataCharacteristics(byte dataBits, byte stopBits, byte parity)
        {
            return Status();
        }

        public FT_STATUS SetTimeouts(uint readTimeout, uint writeTimeout)
        {
            return Status();
        }

        public FT_STATUS SetEventNotification(uint eventMask, EventWaitHandle eventHandle)
        {
            rxEvent = eventHandle;
            return Status();
        }

        public FT_STATUS GetRxBytesAvailable(ref uint rxQueue)
        {
            lock (rx)
            {
                rxQueue = (uint)rx.Length;
            }
            return Status();
        }

        /// <summary>
        /// Returns at once with whatever is queued, which may be fewer bytes than asked for. The
        /// FTDI driver instead waits up to the read timeout for the requested count.
        /// </summary>
        public FT_STATUS Read(out string dataBuffer, uint numBytesToRead, ref uint numBytesRead)
        {
            lock (rx)
            {
                int n = (int)Math.Min(numBytesToRead, (uint)rx.Length);
                dataBuffer = rx.ToString(0, n);
                rx.Remove(0, n);
                numBytesRead = (uint)n;
            }
            return Status();
        }

        /// <summary>
        /// Written bytes never leave the process. They are parsed as meter commands, the replies
        /// are queued for Read, and the event handle is set, much as the driver signals received
        /// data.
        /// </summary>
        public FT_STATUS Write(byte[] dataBuffer, int numBytesToWrite, ref uint numBytesWritten)
        {
            if (!IsOpen)
            {
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            }
            numBytesWritten = (uint)numBytesToWrite;
            foreach (string cmd in Encoding.ASCII.GetString(dataBuffer, 0, numBytesToWrite).Split(';', '\r', '\n'))
            {
                string c = cmd.Trim().ToUpperInvariant();
                if (c.StartsWith("FR"))
                {
                    freqMHz = double.Parse(c.Substring(2), CultureInfo.InvariantCulture);
                }
                else if (c.StartsWith("SR"))
                {
                    string[] p = c.Substring(2).Split(',');
                    periodMs = 1000.0 * int.Parse(p[1]) / int.Parse(p[0]);
                }
                else if (c.StartsWith("HI"))
                {
                    Send("HI1.00.00 " + Serial.PadRight(16) + " " + "EL3012 USB Power Sensor".PadRight(32));
                }
                else if (c.StartsWith("VS"))
                {
                    Send("VS 1.00.00");
                }
                else if (c.StartsWith("RP"))
                {
                    double dbm = Reading();
                    Send("RP" + dbm.ToString("+00.00;-00.00", CultureInfo.InvariantCulture) + " "
                        + Math.Pow(10, dbm / 10).ToString("0.0000000", CultureInfo.InvariantCulture).Substring(0, 9));
                }
                else if (c == "SM1" || c == "SM0")
                {
                    Stream(c == "SM1");
                    Send(c);
                }
            }
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Close()
        {
            Stream(false);
            IsOpen = false;
            return FT_STATUS.FT_OK;
        }

        private FT_STATUS Status()
        {
            return IsOpen ? FT_STATUS.FT_OK : FT_STATUS.FT_DEVICE_NOT_OPENED;
        }

        private double Reading()
        {
            lock (rnd)
            {
                return -20 - 0.3 * freqMHz / 1000 + 0.1 * (rnd.NextDouble() - 0.5);
            }
        }

        private void Stream(bool on)
        {
            stream?.Dispose();
            int tick = (int)Math.Max(50, periodMs);
            int items = (int)Math.Round(tick / periodMs);
            stream = on ? new Timer(delegate
            {
                for (int i = 0; i < items; i++)
                {
                    Send("PW" + ((int)Math.Round(Reading() * 100)).ToString("+0000;-0000", CultureInfo.InvariantCulture));
                }
            }, null, tick, tick) : null;
        }

        private void Send(string reply)
        {
            lock (rx)
            {
                rx.Append(reply).Append(';');
            }
            rxEvent?.Set();
        }
    }
}
