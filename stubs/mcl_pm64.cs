// Stand-in for the Mini-Circuits USB power sensor library (mcl_pm64): it reads a simulated source of
// -20 dBm, falling 0.3 dB per GHz of Freq, with +-0.05 dB of noise; in mW when Format_mW is set. Open_Sensor
// finds it (1) and gives its serial number.
using System;

namespace mcl_pm64
{
    public class usb_pm
    {
        private static readonly Random rnd = new Random();

        public double Freq { get; set; }        // MHz

        public bool Format_mW { get; set; }

        public double ReadPower()
        {
            double dbm = -20 - 0.3 * Freq / 1000 + 0.1 * (rnd.NextDouble() - 0.5);
            return Format_mW ? Math.Pow(10, dbm / 10) : dbm;
        }

        public int Open_Sensor(ref string SN)
        {
            SN = "11401010001";
            return 1;
        }

        public void Close_Sensor()
        {
        }
    }
}
