/*
 * Parses the instrument's device-info reply into identity strings and two option words, and holds
 * two data carriers: display strings with text placement, and output-level calibration points that
 * compare by value. InitializeDeviceInfoHw returns a status code, and DecodingDeviceInfoHwError
 * turns a code into text.
 */
using System;
using System.Text;

namespace VECTOR
{
    // Instrument identity and installed options, from the device-info reply (command 16):
    // int32 option1, int32 option2, then NameProduct, Company, SerialNumber, FolderPath as int32 length + UTF-8 bytes
    public class DeviceInfoHwClass
    {
        public string NameProduct = "";
        public string Company = "";
        public string SerialNumber = "";
        public string FolderPath = "";
        public int option1;
        public int option2;

        /// <summary>
        /// Returns 0 on success, -2 when a length prefix is negative or runs past len, and -1 when
        /// a read falls outside the array. All four strings are collected before anything is
        /// assigned, so on failure the object keeps its earlier values.
        /// </summary>
        public int InitializeDeviceInfoHw(byte[] data, int len)
        {
            try
            {
                // The strings start after the two option words, so a first field of length 5 moves
                // pos from 8 to 17.
                int pos = 8;
                string[] fields = new string[4];
                for (int i = 0; i < fields.Length; i++)
                {
                    int n = BitConverter.ToInt32(data, pos);
                    if (n < 0 || pos + 4 + n > len) return -2;
                    fields[i] = Encoding.UTF8.GetString(data, pos + 4, n);
                    pos += 4 + n;
                }
                option1 = BitConverter.ToInt32(data, 0);
                option2 = BitConverter.ToInt32(data, 4);
                NameProduct = fields[0];
                Company = fields[1];
                SerialNumber = fields[2];
                FolderPath = fields[3];
            }
            catch (ArgumentException)
            {
                return -1;
            }
            return 0;
        }

        public string DecodingDeviceInfoHwError(int err)
        {
            switch (err)
            {
                case 0: return "OK";
                case -1: return "device not found";
                case -2: return "device busy";
                default: return "error " + err.ToString("X08");
            }
        }
    }

    public class DeviceInfo
    {
        public string NameProduct, Unit, Version, SerialNumber, Company, Copyright, FrameworkText, AdvancedInfo;
        public float FontAdvancedSize;
        public int LocXAdvancedText, LocYAdvancedText, WidthAdvancedText, HeightAdvancedText;
    }

    // Output level calibration point (frequency, DDS and DAC words) sent with CMD_SET_FREQ_AND_LEVEL
    public class AlcCalibrationPoint
    {
        public byte CalibrationType;
        public uint Frequency;
        public ushort DDS;
        public ushort DAC;

        public AlcCalibrationPoint()
        {
        }

        public AlcCalibrationPoint(AlcCalibrationPoint p)
        {
            CalibrationType = p.CalibrationType;
            Frequency = p.Frequency;
            DDS = p.DDS;
            DAC = p.DAC;
        }

        /// <summary>
        /// Compares field by field. Two nulls are equal through ReferenceEquals and one null is
        /// not; the object casts keep the null test from calling this operator again.
        /// </summary>
        public static bool operator ==(AlcCalibrationPoint a, AlcCalibrationPoint b)
        {
            if (ReferenceEquals(a, b)) return true;
            if ((object)a == null || (object)b == null) return false;
            return a.CalibrationType == b.CalibrationType && a.Frequency == b.Frequency && a.DDS == b.DDS && a.DAC == b.DAC;
        }

        public static bool operator !=(AlcCalibrationPoint a, AlcCalibrationPoint b) { return !(a == b); }

        public override bool Equals(object obj) { return this == (obj as AlcCalibrationPoint); }

        /// <summary>
        /// All four fields go into the hash, so equal points get equal hashes, as Equals requires.
        /// </summary>
        public override int GetHashCode() { return (int)Frequency ^ (DDS << 16) ^ DAC ^ CalibrationType; }
    }
}
