// Stand-in for the PNA4500 instrument library (PNA4500DllInterface): a simulated analyzer. Its device under test
// is a 5 m 50-ohm cable (velocity factor 0.66, 0.1 dB/m at 100 MHz rising with sqrt(f)) ending in a mismatch
// (reflection 0.5): S11 = S22 = 0.5 * T^2, S21 = S12 = T, Ref = 1, Meas = S11. When the measurement config has
// bit 24 set (the spectrum analyzer's) the S21 block is instead the received spectrum: a -30 dBm tone at
// 1000 MHz, shaped by the resolution bandwidth, on a -90 dBm noise floor. All values follow the last sweep table;
// blocks whose bit in the trace mask (offset 4 of commands 4 and 8) is clear stay zero.
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace PNA4500DllInterface
{
    public enum GeneralEnumVNA
    {
        CMD_READDEVICESERIALNUMBER = 16
    }

    public static class PNA4500DllInterfaceClass
    {
        public const int VNA_CMD_GET_DEVICE_INFO_HW = 16;

        // purchased options reported by the device info (16); only tests set them
        public static int Option1;
        public static int Option2;

        private const double CableLength = 5.0;     // m
        private const double VelocityFactor = 0.66;
        private const double LoadReflection = 0.5;
        private const double ToneHz = 1000e6;
        private const double ToneDbm = -30.0;
        private const double NoiseDbm = -90.0;

        private static readonly object sync = new object();
        private static readonly Random rnd = new Random();
        private static double[] freqs = Table(401, 1e6, 30e6);   // the forms' defaults until a sweep table comes
        private static int measConfig;
        private static int traceMask = 0x3F;
        private static int rbwHz = 1000;
        private static int status;

        public static int StartHwManagemt()
        {
            return 0;
        }

        public static void StopHwManagemt()
        {
        }

        public static int DecodeCmdVNALib(GeneralEnumVNA cmd, ref byte[] data, ref int len)
        {
            return DecodeCmdVNALib((int)cmd, ref data, ref len);
        }

        // data: the request (its whole length; len is not read), replaced by the reply; len = reply length
        public static int DecodeCmdVNALib(int cmd, ref byte[] data, ref int len)
        {
            if (cmd == 5)
            {
                Thread.Sleep(50);   // one sweep
            }
            byte[] req = data ?? new byte[0];
            byte[] reply;
            lock (sync)
            {
                reply = Answer(cmd, req);
            }
            if (reply == null)
            {
                return -1;
            }
            data = reply;
            len = reply.Length;
            return 0;
        }

        private static byte[] Answer(int cmd, byte[] req)
        {
            switch (cmd)
            {
                case 4:     // sweep table
                    int n = req.Length >= 33 ? BitConverter.ToInt32(req, 29) : 0;
                    if (n < 1 || req.Length < 33 + 4 * n)
                    {
                        return null;
                    }
                    measConfig = BitConverter.ToInt32(req, 0);
                    traceMask = BitConverter.ToInt32(req, 4);
                    rbwHz = BitConverter.ToInt32(req, 24);
                    freqs = new double[n];
                    for (int i = 0; i < n; i++)
                    {
                        freqs[i] = BitConverter.ToUInt32(req, 33 + 4 * i);
                    }
                    return new byte[0];
                case 5:     // measured data
                    return MeasData();
                case 6:     // start calibration step: reported terminated on the next data
                    if (req.Length < 4)
                    {
                        return null;
                    }
                    status |= 1;
                    return new byte[0];
                case 7:     // reset status bits (all without a mask)
                    status &= req.Length >= 4 ? ~BitConverter.ToInt32(req, 0) : 0;
                    return new byte[0];
                case 8:     // measurement setup
                    if (req.Length < 8)
                    {
                        return null;
                    }
                    measConfig = BitConverter.ToInt32(req, 0);
                    traceMask = BitConverter.ToInt32(req, 4);
                    return new byte[0];
                case 9:     // save / load preset calibration, set frequency and level: nothing to answer
                case 10:
                case 12:
                    return req.Length > 0 ? new byte[0] : null;
                case 11:    // minimum time per point (us) for an IF bandwidth (Hz)
                    int bw = req.Length >= 4 ? BitConverter.ToInt32(req, 0) : 0;
                    return bw > 0 ? BitConverter.GetBytes((uint)(50 + 2000000 / bw)) : null;
                case 13:    // calibration discontinuity frequencies
                    return Concat(BitConverter.GetBytes(1), BitConverter.GetBytes(1500000000UL));
                case 14:    // output power at 0 dB attenuation (dBm), maximum attenuation (dB)
                    return Concat(BitConverter.GetBytes(0), BitConverter.GetBytes(50));
                case VNA_CMD_GET_DEVICE_INFO_HW:
                    return DeviceInfo();
                case 0x84:
                    return Dtf(req);
            }
            return null;
        }

        private static byte[] MeasData()
        {
            int n = freqs.Length;
            float[] v = new float[12 * n];
            bool spectrum = (measConfig & (1 << 24)) != 0;
            double step = n > 1 ? Math.Abs(freqs[1] - freqs[0]) : 0;
            double width = Math.Max(Math.Max(rbwHz, step), 1);
            for (int i = 0; i < n; i++)
            {
                double f = freqs[i];
                double mag = Math.Pow(10, -0.1 * Math.Sqrt(f / 100e6) * CableLength / 20);
                double phase = -2 * Math.PI * f * CableLength / (VelocityFactor * 299792458d);
                double s21 = mag, s21Phase = phase;
                if (spectrum)
                {
                    double x = 2 * (f - ToneHz) / width;
                    double mw = Math.Pow(10, NoiseDbm / 10) * (0.5 + rnd.NextDouble()) + Math.Pow(10, ToneDbm / 10) * Math.Pow(2, -x * x);
                    s21 = Math.Sqrt(mw);
                    s21Phase = 0;
                }
                double s11 = LoadReflection * mag * mag, s11Phase = 2 * phase;
                double[] block = { s11, s11Phase, s21, s21Phase, s11, s11Phase, s21, s21Phase, 1, 0, s11, s11Phase };
                for (int b = 0; b < 6; b++)
                {
                    if ((traceMask & (1 << b)) != 0)
                    {
                        v[2 * (b * n + i)] = (float)block[2 * b];
                        v[2 * (b * n + i) + 1] = (float)Math.IEEERemainder(block[2 * b + 1], 2 * Math.PI);
                    }
                }
            }
            byte[] reply = new byte[12 + 4 * v.Length];
            BitConverter.GetBytes(status).CopyTo(reply, 0);
            BitConverter.GetBytes(6 * n - 1).CopyTo(reply, 4);   // last measured point
            BitConverter.GetBytes(6 * n).CopyTo(reply, 8);
            Buffer.BlockCopy(v, 0, reply, 12, 4 * v.Length);
            return reply;
        }

        // Inverse transform of S11 to distance. Window types (the order of the form's DTFWindow):
        // 0 None (rectangular), 1 Hamming, 2 Hann, 3 Blackman.
        // Bin k is the round trip time k / span, i.e. k * c * vf / (2 * span) metres, the form's DTF_SpanToRange.
        private static readonly double[,] windows = { { 1, 0, 0 }, { 0.54, 0.46, 0 }, { 0.5, 0.5, 0 }, { 0.42, 0.5, 0.08 } };

        private static byte[] Dtf(byte[] req)
        {
            int n = req.Length >= 8 ? BitConverter.ToInt32(req, 0) : 0;
            int win = req.Length >= 8 ? BitConverter.ToInt32(req, 4) : -1;
            if (n < 1 || req.Length != 8 + 8 * n || win < 0 || win >= windows.GetLength(0))
            {
                return null;
            }
            int m = Math.Max(n - 1, 1);
            double[] re = new double[n], im = new double[n], cos = new double[m], sin = new double[m];
            double sum = 0;
            for (int i = 0; i < m; i++)
            {
                cos[i] = Math.Cos(2 * Math.PI * i / m);
                sin[i] = Math.Sin(2 * Math.PI * i / m);
            }
            for (int i = 0; i < n; i++)
            {
                double a = 2 * Math.PI * i / m;
                double w = windows[win, 0] - windows[win, 1] * Math.Cos(a) + windows[win, 2] * Math.Cos(2 * a);
                double mag = w * Math.Pow(10, BitConverter.ToSingle(req, 8 + 4 * i) / 20);
                double ph = BitConverter.ToSingle(req, 8 + 4 * (n + i)) * Math.PI / 180;
                re[i] = mag * Math.Cos(ph);
                im[i] = mag * Math.Sin(ph);
                sum += w;
            }
            byte[] reply = new byte[8 + 8 * n];
            for (int k = 0; k < n; k++)
            {
                double yr = 0, yi = 0;
                for (int i = 0; i < n; i++)
                {
                    int a = (int)((long)i * k % m);
                    yr += re[i] * cos[a] - im[i] * sin[a];
                    yi += re[i] * sin[a] + im[i] * cos[a];
                }
                double db = 20 * Math.Log10(Math.Max(Math.Sqrt(yr * yr + yi * yi) / sum, 1e-10));
                BitConverter.GetBytes(db).CopyTo(reply, 8 + 8 * k);
            }
            return reply;
        }

        // int32 option1, int32 option2, then NameProduct, Company, SerialNumber, FolderPath: each int32 length + UTF-8
        private static byte[] DeviceInfo()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "RENSARA", "PNA4500");
            Directory.CreateDirectory(folder);
            MemoryStream s = new MemoryStream();
            BinaryWriter w = new BinaryWriter(s);
            w.Write(Option1);
            w.Write(Option2);
            foreach (string str in new[] { "PNA4500", "RENSARA", "PNA4500-0001", folder })
            {
                byte[] b = Encoding.UTF8.GetBytes(str);
                w.Write(b.Length);
                w.Write(b);
            }
            return s.ToArray();
        }

        private static double[] Table(int n, double start, double stop)
        {
            double[] t = new double[n];
            for (int i = 0; i < n; i++)
            {
                t[i] = start + i * (stop - start) / (n - 1);
            }
            return t;
        }

        private static byte[] Concat(byte[] a, byte[] b)
        {
            byte[] r = new byte[a.Length + b.Length];
            a.CopyTo(r, 0);
            b.CopyTo(r, a.Length);
            return r;
        }
    }
}
