/*
 * Status-bar helpers for SAForm. One part shows CPU load from Windows performance counters; the
 * other shows battery state read from a HID device. InitProcessCounter has to succeed before
 * GetCpuLoad shows anything; until then the CPU label is blanked. The battery helpers find exactly
 * one HID device, open it by index and read two feature reports. Those reports yield the present,
 * level and charging values that GestioneBatt turns into icons and a percentage.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace VECTOR
{
    public partial class SAForm
    {
        #region cpu counter functions
        private void InitProcessCounter()
        {
            try
            {
                // Without the Processor category, the method returns quietly: no message is shown
                // and PerfCounterOk keeps its current value.
                if (!PerformanceCounterCategory.Exists("Processor") || !PerformanceCounterCategory.CounterExists("% Processor Time", "Processor"))
                {
                    return;
                }
                CoreCount = Environment.ProcessorCount;
                // The process counter sums over all cores and can exceed 100%. GetCpuLoad divides
                // it by CoreCount to match the 0-100 scale of _Total; for example, 150% on 4 cores
                // shows as 37.5%.
                VNACpuCounter = new PerformanceCounter("Process", "% Processor Time", DTFForm.ObtainProcessName());
                TotalCpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
                PerfCounterOk = true;
            }
            catch (Exception ex)
            {
                string str = string.Format("Init perfomance counter error:\n{0}\n\nCPU usage not available.", ex.Message);
                MessageBox.Show(str, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                PerfCounterOk = false;
            }
        }

        private void GetCpuLoad()
        {
            try
            {
                if (PerfCounterOk)
                {
                    // NextValue measures against the previous sample, so the first call after
                    // creation reads 0. Each later call gives the load since the call before it.
                    string cpu_s = TotalCpuCounter.NextValue().ToString("##0.0") + '%';
                    string app = (VNACpuCounter.NextValue() / CoreCount).ToString("##0.0") + '%';
                    // The label reads "CPU: app/total", for example "CPU: 3.5%/27.0%". A counter
                    // exception is swallowed, and the label keeps its last text.
                    lblCpu.Text = String.Format("CPU: {0}/{1}", app, cpu_s);
                }
                else
                {
                    lblCpu.Text = "";
                }
            }
            catch
            {
            }
        }
        #endregion

        #region Battery
        private void GestioneBatt(bool batt, int level, bool charge)
        {
            // The icons come from VECTOR.Resource1, not from Properties.Resources, and a new
            // manager is built on every call.
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager("VECTOR.Resource1", System.Reflection.Assembly.GetExecutingAssembly());

            if (batt)
            {
                labelLevelBatt.Text = level.ToString() + "%";
                // The thresholds are: above 98 is full, 51 to 98 is medium, 11 to 50 is low, and
                // 10 or less gets the last icon. For example, level 50 gives battlow.
                string img = level > 98 ? "battfull" : level > 50 ? "battmed" : level > 10 ? "battlow" : "battlow2";
                pictureBatt.BackgroundImage = (Bitmap)resources.GetObject(img);
            }
            // When batt is false, the icon and level are hidden but keep their previous image and
            // text.
            pictureBatt.Visible = batt;
            labelLevelBatt.Visible = batt;

            // The charge icon is reloaded on every call and shown whenever charge is true,
            // whatever batt is.
            pictureCharge.BackgroundImage = (Bitmap)resources.GetObject("charge");
            pictureCharge.Visible = charge;
        }

        private int GetIdDeviceForBattery()
        {
            int retVal = -1;
            string err = null;
            try
            {
                PNA4500batteryInteface.PNA4500batteryIntefaceClass.HIDInit();
                retVal = PNA4500batteryInteface.PNA4500batteryIntefaceClass.HIDFindDevices();
                // Any count other than exactly one is an error. On error, the HID layer is
                // released and a message is shown, but the raw count (such as -1, 0 or 2) is still
                // returned.
                if (retVal < 0 || retVal > 1)
                    err = "id error";
                else if (retVal == 0)
                    err = "device not found";
            }
            catch (SystemException ex)
            {
                err = ex.Message;
            }
            if (err != null)
            {
                PNA4500batteryInteface.PNA4500batteryIntefaceClass.HIDUnInit();
                MessageBox.Show("Battery Device Error (" + err + ")", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return retVal;
        }

        private int OpenBattery(int devIdx)
        {
            return PNA4500batteryInteface.PNA4500batteryIntefaceClass.HIDOpen(devIdx);
        }

        private int ReadBatteryInfos(ref bool bat, ref int valore, ref bool charge, ref bool shutdown)
        {
            // The buffer starts empty and is replaced by HIDGetFeatures through the ref argument.
            byte[] inBuffer = new byte[0];

            // Two reads are made because the data arrive as two report types, told apart by byte
            // 1. Type 0 carries the level in byte 8, the charging and battery-present bits in byte
            // 6 (masks 4 and 8) and the shutdown bit in byte 37 (mask 8). Type 1 is only kept for
            // the plotter.
            for (int i = 0; i < 2; i++)
            {
                if (PNA4500batteryInteface.PNA4500batteryIntefaceClass.HIDGetFeatures(ref inBuffer, USB_PACKET_SIZE) == 1)
                {
                    switch (inBuffer[1])
                    {
                        case 0x00:
                            valore = inBuffer[8];
                            charge = (inBuffer[6] & 4) != 0;
                            bat = (inBuffer[6] & 8) != 0;
                            shutdown = (inBuffer[37] & 8) != 0;
                            // While NoGraph is set, report 0 fills the first USB_PACKET_SIZE bytes
                            // of InfoBatteria and report 1 fills the next USB_PACKET_SIZE, so the
                            // array holds both reports.
                            if (plotter1.NoGraph)
                                Array.Copy(inBuffer, plotter1.InfoBatteria, USB_PACKET_SIZE);
                            break;
                        case 0x01:
                            if (plotter1.NoGraph)
                                Array.Copy(inBuffer, 0, plotter1.InfoBatteria, USB_PACKET_SIZE, USB_PACKET_SIZE);
                            break;
                    }
                }
                // There is a 50 ms pause between reads. The method returns 0 whether or not any
                // read succeeded, and a failed read leaves the ref values unchanged.
                Thread.Sleep(50);
            }
            return 0;
        }
        #endregion
    }
}
