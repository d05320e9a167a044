// Stand-in for the PNA4500 front-panel knob library (PNA4500EncoderInterface): it never turns and no key is
// pressed unless a test calls Turn (4 counts per detent, as the forms divide by 4); it connects unless a test sets
// OpenResult to an error code.
using System.Threading;

namespace PNA4500EncoderInterface
{
    public static class PNA4500EncoderInterfaceClass
    {
        private static int count;
        public static int OpenResult;

        public static void Turn(int detents)
        {
            Interlocked.Add(ref count, 4 * detents);
        }

        public static int OpenKnobConnection()
        {
            return OpenResult;
        }

        public static void CloseKnobConnection()
        {
        }

        public static int ReadKnob(ref int knobCount, ref int keyState)
        {
            Thread.Sleep(10);   // the forms poll in a loop
            knobCount = count;
            keyState = 0;
            return 0;
        }
    }
}
