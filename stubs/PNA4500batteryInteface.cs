// Stand-in for the PNA4500 battery controller library (PNA4500batteryInteface, sic): one HID device whose
// 64-byte feature report says: packet index 0 ([1]), on battery and not charging ([6] bit 3 / bit 2),
// level 80 % ([8]), no shutdown request ([37] bit 3).
namespace PNA4500batteryInteface
{
    public static class PNA4500batteryIntefaceClass
    {
        private static bool opened;

        public static void HIDInit()
        {
        }

        public static int HIDFindDevices()
        {
            return 1;
        }

        public static int HIDOpen(int devIdx)
        {
            opened = devIdx == 0;
            return opened ? 1 : 0;
        }

        public static int HIDGetFeatures(ref byte[] buf, uint len)
        {
            if (!opened || len < 64)
            {
                return 0;
            }
            buf = new byte[len];
            buf[6] = 0x08;
            buf[8] = 80;
            return 1;
        }

        public static void HIDUnInit()
        {
            opened = false;
        }
    }
}
