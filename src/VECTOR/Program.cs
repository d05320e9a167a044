/*
 * Runs the instrument forms one after another as modal dialogs, each disposed before the next is
 * built.
 */
using System;
using System.Windows.Forms;

namespace VECTOR
{
    static class Program
    {
        // Shows the form of the current mode; a form that closes with OK hands on to NewInstrumentModeId
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            int modeId = 0;
            while (true)
            {
                // dynamic lets FlagCloseSoftware and NewInstrumentModeId be read at run time, so
                // every form type CreateForm returns must expose both.
                using (dynamic form = CreateForm(modeId))
                {
                    if (form == null || form.ShowDialog() != DialogResult.OK || form.FlagCloseSoftware)
                        break;
                    modeId = form.NewInstrumentModeId;
                }
            }
        }

        internal static Form CreateForm(int modeId)
        {
            switch (modeId)
            {
                case 0: return new VnaForm();
                case 2: return new SAForm();
                case 3: return new PMForm();
                case 5: return new DTFForm();
                // Ids 1, 4 and any other give null, which ends Main's loop.
                default: return null;
            }
        }
    }
}
