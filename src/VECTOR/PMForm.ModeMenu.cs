/*
 * Builds the MODE menu for switching instrument mode and handles its six buttons. LoadMenuMode
 * dims buttons whose feature bit in DeviceInfoHw.option1 is clear. Dimmed buttons still route to
 * MenuModeButton, which checks the same bits again. For an enabled mode, the matching loader
 * stores a mode id in NewInstrumentModeId and sets DialogResult to OK. That ends the form when it
 * was shown with ShowDialog.
 */
using System.Drawing;
using System.Windows.Forms;

namespace VECTOR
{
    public partial class PMForm : Form
    {
        private void LoadMenuMode(int SelectedParameter)
        {
            labelMM.Text = "MODE";

            DimmedButton(0);
            // The option bits are DTF on 1, GPS Map on 8, GPS Antenna Meas on 16, and ARP on 4.
            // VNA and PM are never dimmed. LoadMenuOption dims a button but still returns its
            // label, so unavailable modes stay listed.
            CurrentMenu = new Menu("VNA", "Vector Network\n\r     Analyzer", LoadMenuOption("DTF", DeviceInfoHw.option1, 1, 2), "Distance To Fault", "PM", "Power Meter",
                LoadMenuOption("GPS", DeviceInfoHw.option1, 8, 4), "GPS Map",
                                    LoadMenuOption("GPS", DeviceInfoHw.option1, 16, 5), "GPS Antenna Meas", LoadMenuOption("ARP", DeviceInfoHw.option1, 4, 6), "Antenna Radiation\n\r         Pattern",
                                 MenuModeButton, MenuModeButton, MenuModeButton, MenuModeButton, MenuModeButton, MenuModeButton,
                                 Fnull, Fnull, Fnull, Fnull, Fnull, SetupParamUp, SetupParamDown, Fnull, Fnull, Fnull);

            SelectedMenu = MenuList.MODE;

            ClearButtonUnderline();
            LoadMenu(CurrentMenu);
            this.txtParamEdit.Text = "";
            this.lblParamName.Text = "";
            this.lblParamName.Focus();
        }


        /// <summary>
        /// Tests one bit of the option mask. For example, option 0x05 with index 8 gives 0, so
        /// button btn is dimmed.
        /// </summary>
        private string LoadMenuOption(string name, int option, byte index, int btn)
        {
            if ((option & index) == 0) DimmedButton(btn);
            return name;
        }

        private int MenuModeButton(int btn)
        {
            SelectedButton = btn;
            // Button 3 (PM) has no case, so choosing it only updates the fonts below.
            switch (btn)
            {
                case 1:
                    LoadVNAMode();
                    break;
                case 2:
                    if ((DeviceInfoHw.option1 & 0x01) != 0)
                    {
                        LoadDTFMode();
                    }
                    else
                    {
                        // A disabled mode falls through to Fnull, and the form stays open.
                        Fnull();
                    }
                    break;
                case 4:
                    if ((DeviceInfoHw.option1 & 0x08) != 0)
                    {
                        LoadGPSMapMode();
                    }
                    else
                    {
                        Fnull();
                    }
                    break;
                // Button 5, labelled GPS Antenna Meas, calls LoadSAMode (mode id 2) behind option
                // bit 0x10.
                case 5:
                    if ((DeviceInfoHw.option1 & 0x10) != 0)
                    {
                        LoadSAMode();
                    }
                    else
                    {
                        Fnull();
                    }
                    break;
                case 6:
                    if ((DeviceInfoHw.option1 & 0x04) != 0)
                    {
                        LoadRadPatternMode();
                    }
                    else
                    {
                        Fnull();
                    }
                    break;
            }

            // Every font is built from btn1.Font1, so all six share its family and size. The
            // pressed button gets Underline on top of Bold.
            btn1.Font1 = (btn == 1) ? new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
            btn2.Font1 = (btn == 2) ? new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
            btn3.Font1 = (btn == 3) ? new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
            btn4.Font1 = (btn == 4) ? new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
            btn5.Font1 = (btn == 5) ? new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
            btn6.Font1 = (btn == 6) ? new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);

            return 0;
        }

        private void LoadVNAMode()
        {
            // Mode ids set by these loaders are VNA 0, radiation pattern 1, SA 2, PM 3, GPS map 4
            // and DTF 5.
            NewInstrumentModeId = 0;
            this.DialogResult = DialogResult.OK;
        }

        private void LoadSAMode()
        {
            NewInstrumentModeId = 2;
            this.DialogResult = DialogResult.OK;
        }

        private void LoadRadPatternMode()
        {
            NewInstrumentModeId = 1;
            this.DialogResult = DialogResult.OK;
        }

        private void LoadPMMode()
        {
            NewInstrumentModeId = 3;
            this.DialogResult = DialogResult.OK;
        }

        private void LoadGPSMapMode()
        {
            NewInstrumentModeId = 4;
            this.DialogResult = DialogResult.OK;
        }

        private void LoadDTFMode()
        {
            NewInstrumentModeId = 5;
            this.DialogResult = DialogResult.OK;
        }

    }
}
