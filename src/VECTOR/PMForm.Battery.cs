/*
 * Polls a battery device over HID on each timer tick and mirrors its state in the form.
 * timer1_Tick samples CPU load and, when the device handle is open, reads feature reports through
 * ReadBatteryInfos. The decoded level, presence and charging flags go to GestioneBatt, which swaps
 * the battery and charge pictures and the percentage label. When the device raises its shutdown
 * flag, the program closes. GetIdDeviceForBattery and OpenBattery locate and open the device
 * beforehand, and GestBattCb routes the same update onto the UI thread when called from another
 * thread.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using System.Threading;


namespace VECTOR
{
    public partial class PMForm : Form
    {

        //EVENT Z DEL PROGRAMMA
        public event EventHandler DataReceived;

        /// <summary>
        /// Any exception is swallowed, so a failed read never escapes the timer handler. If the
        /// handle is not open, res stays -1 and nothing is redrawn on that tick.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            int level = 0;
            bool batteryPresent = false;
            bool charging = false;

            try
            {
                int res = -1;
                GetCpuLoad();
                if (IsBatteryDevHandleOpened)
                {

                    // shutdownPC is a form field passed by ref, so the flag read from the device
                    // is still set after the call and is checked below.
                    res = ReadBatteryInfos(ref batteryPresent, ref level, ref charging, ref shutdownPC);

                }


                // Only a type 0x00 report makes ReadBatteryInfos return 0. On any other outcome
                // the display keeps its previous state.
                if (res == 0)
                {
                    GestioneBatt(batteryPresent, level, charging);

                    if (shutdownPC == true)
                    {
                        // FlagCloseSoftware is set before Close, the same order the Exit button on
                        // setup page 3 uses.
                        FlagCloseSoftware = true;
                        this.Close();
                    }
                }
            }
            catch (Exception)
            {

            }



        }


        private delegate void GestBattDel(bool batt, int lev, bool charge);
        /// <summary>
        /// This is the cross-thread entry to GestioneBatt. Off the UI thread it re-enters through
        /// Invoke, which waits until the UI thread has run the update. Exceptions from Invoke are
        /// dropped. On the UI thread it calls GestioneBatt directly.
        /// </summary>
        private void GestBattCb(bool batt, int lev, bool charge)
        {

            if (this.labelLevelBatt.InvokeRequired)
            {
                GestBattDel d = new GestBattDel(GestioneBatt);
                try
                {
                    this.Invoke(d, new object[] { batt, lev, charge });
                }
                catch (Exception)
                {
                }
            }
            else
            {
                GestioneBatt(batt, lev, charge);
            }

        }

        /// <summary>
        /// Loads fresh bitmaps from the VECTOR.Resource1 resources on every call. The images being
        /// replaced in both picture boxes are disposed, so repeated ticks release the old bitmaps
        /// instead of keeping them.
        /// </summary>
        private void GestioneBatt(bool batt, int level, bool charge)
        {
            int tempLevel = 0;
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager("VECTOR.Resource1", System.Reflection.Assembly.GetExecutingAssembly());
            System.Drawing.Bitmap ico1, ico2;
            ico1 = ((System.Drawing.Bitmap)(resources.GetObject("battfull")));
            ico2 = ((System.Drawing.Bitmap)(resources.GetObject("charge")));

            //! gestione batteria
            if (batt == true)
            {

                this.labelLevelBatt.Text = level.ToString() + "%";
                // The level maps to four icons: above 98 is full, 51 to 98 is medium, 11 to 50 is
                // low, and 10 or less is the lowest. For example, exactly 50 fails "level > 50"
                // and shows battlow.
                if (level > 98)
                {
                    tempLevel = 3;
                }
                else
                    if (level > 50)
                    {
                        tempLevel = 2;
                    }
                    else
                        if (level > 10)
                        {
                            tempLevel = 1;
                        }
                        else
                        {
                            tempLevel = 0;
                        }


                // The bitmap loaded at the top is released before a new one is fetched for the
                // chosen range.
                ico1.Dispose();
                switch (tempLevel)
                {
                    case 3:
                        ico1 = ((System.Drawing.Bitmap)(resources.GetObject("battfull")));
                        break;
                    case 2:
                        ico1 = ((System.Drawing.Bitmap)(resources.GetObject("battmed")));
                        break;
                    case 1:
                        ico1 = ((System.Drawing.Bitmap)(resources.GetObject("battlow")));
                        break;
                    case 0:
                        ico1 = ((System.Drawing.Bitmap)(resources.GetObject("battlow2")));
                        break;
                }
                // The image being replaced is disposed before the new one is assigned. The
                // null-conditional covers the first call, when no image is set yet.
                this.pictureBatt.BackgroundImage?.Dispose();
                this.pictureBatt.BackgroundImage = ico1;
                this.pictureBatt.Visible = true;
                this.labelLevelBatt.Visible = true;

            }
            else
            {
                // With no battery present, the freshly loaded bitmap is released and both battery
                // controls are hidden.
                ico1.Dispose();
                this.pictureBatt.Visible = false;
                this.labelLevelBatt.Visible = false;
            }

            // The charge icon is reloaded and reassigned on every call, even while hidden. Only
            // its visibility follows the charging flag.
            this.pictureCharge.BackgroundImage?.Dispose();
            this.pictureCharge.BackgroundImage = ico2;
            if (charge == true)
            {
                this.pictureCharge.Visible = true;
            }
            else
            {

                this.pictureCharge.Visible = false;
            }
            return;
        }

        //! piccola routine per l'id devices.
        private int GetIdDeviceForBattery()
        {
            // Initialises HID and asks how many matching devices exist, accepting only exactly 1.
            // Zero, a negative value, more than one, or a SystemException uninitialises HID and
            // shows an error box. The same value is returned in every case, so callers must check
            // it themselves before opening.
            int devIdx;
            devIdx = -1;
            try
            {
                PNA4500batteryInteface.PNA4500batteryIntefaceClass.HIDInit();
                devIdx = PNA4500batteryInteface.PNA4500batteryIntefaceClass.HIDFindDevices();

                if (devIdx > 1 || devIdx < 0)
                {
                    PNA4500batteryInteface.PNA4500batteryIntefaceClass.HIDUnInit();
                    System.Windows.Forms.MessageBox.Show("Battery Device Error (id error)", "Error",
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    return devIdx;
                }
                if (devIdx == 0)
                {
                    PNA4500batteryInteface.PNA4500batteryIntefaceClass.HIDUnInit();
                    System.Windows.Forms.MessageBox.Show("Battery Device Error (device not found)", "Error",
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    return devIdx;
                }
            }
            catch (System.SystemException errEx)
            {
                PNA4500batteryInteface.PNA4500batteryIntefaceClass.HIDUnInit();
                System.Windows.Forms.MessageBox.Show("Battery Device Error: " + errEx.Message, "Error",
                System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return devIdx;

            }
            return devIdx;
        }

        /// <summary>
        /// A thin wrapper over HIDOpen that passes its return code through unchanged.
        /// </summary>
        private int OpenBattery(int devIdx)
        {
            int result = 0;
            //apro comunicazione x batteria.
            result = PNA4500batteryInteface.PNA4500batteryIntefaceClass.HIDOpen(devIdx);
            return result;
        }

        private int ReadBatteryInfos(ref bool bat, ref int valore, ref bool charge, ref bool shutdown)
        {
            int ritorno = -1;
            byte[] buffer = new byte[0];
            byte N = 0;


            // Reads up to two feature reports 50 ms apart, so both report types can arrive in one
            // call. It returns 0 only if at least one read was a type 0x00 report. Otherwise the
            // ref outputs keep their incoming values and -1 is returned.
            for (N = 0; N < 2; N++)
            {


                // buffer starts empty and is passed by ref. It is only indexed after a call that
                // returned 1.
                if (PNA4500batteryInteface.PNA4500batteryIntefaceClass.HIDGetFeatures(ref buffer, USB_PACKET_SIZE) == 1)
                {

                    // The byte at INFO_BATT_INDEX tells the two report types apart. Any other
                    // value is ignored.
                    switch (buffer[(int)WAVE_DATA_PARAM.INFO_BATT_INDEX])
                    {
                        case 0x00:
                            {
                                valore = buffer[(int)INFO_BATT_PARAM.INFO_BATT_LEVEL];
                                // Status byte 1 uses mask 4 for charging and mask 8 for battery
                                // present, and status byte 3 uses mask 8 to request shutdown. For
                                // example, status byte 1 = 0x0C sets both charge and bat.
                                charge = (((buffer[(int)INFO_BATT_PARAM.INFO_BATT_STATUS1] & 4) != 0));
                                bat = (((buffer[(int)INFO_BATT_PARAM.INFO_BATT_STATUS1] & 8) != 0));
                                shutdown = ((buffer[(int)INFO_BATT_PARAM.INFO_BATT_STATUS3] & 8) != 0);
                                // In power monitor mode (NoGraph), the raw type 0x00 packet fills
                                // the first USB_PACKET_SIZE bytes of InfoBatteria.
                                if (plotterPM.NoGraph) Array.Copy(buffer, plotterPM.InfoBatteria, USB_PACKET_SIZE);
                                ritorno = 0;
                                break;
                            }
                        // A type 0x01 report carries no decoded fields. In power monitor mode it
                        // is stored right after the type 0x00 packet, starting at offset
                        // USB_PACKET_SIZE in InfoBatteria.
                        case 0x01:
                            {
                                //! memorizzazione x info del processmanager
                                if (plotterPM.NoGraph) Array.Copy(buffer, 0, plotterPM.InfoBatteria, USB_PACKET_SIZE, USB_PACKET_SIZE);
                                break;
                            }

                        default:
                            break;


                    }


                }

                // The pause runs after every read, including failed ones, so each call blocks for
                // about 100 ms.
                System.Threading.Thread.Sleep(50);
            }//fine for




            return ritorno;

        }

    }
}
