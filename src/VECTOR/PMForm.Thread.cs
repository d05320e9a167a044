/*
 * Runs the power-meter sensor on a worker thread as a state machine driven by
 * PMThreadCurrentStatus, a field the UI thread also writes. StartPMThread launches PMThreadLoop.
 * Each UIRefreshTime tick, the loop opens the sensor chosen by PMselect, sends its settings, and
 * then either reads and plots a point (MINICIRCUIT) or writes commands to the serial link.
 * OpenedPM records which sensor is open, so a change of PMselect sends the loop back to Init.
 * StopPMThread clears RunPMThread, waits for the loop and closes the sensor; ClosePowerMeter is
 * shared by stopping, reopening and the CloseSerialSM state.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using mcl_pm64;

namespace VECTOR
{
    public partial class PMForm : Form
    {
        #region pm thread
        /// <summary>
        /// Sensor id that OpenPowerMeter last opened, or -1 after ClosePowerMeter; compared with
        /// PMselect to spot a sensor switch.
        /// </summary>
        private int OpenedPM = -1;

        private void StartPMThread()
        {
            PMThread = new Thread(new ThreadStart(PMThreadLoop));
            // Set before Start so the loop's while conditions see true on their first check.
            RunPMThread = true;
            PMThread.Start();
        }

        private void StopPMThread()
        {
            if (PMThread != null)
            {
                RunPMThread = false;
                if (PMThread.IsAlive)
                {
                    // Waits up to CONSTTimeout for the loop to see the cleared flag and leave;
                    // Abort follows whether or not the join finished, and both run only while the
                    // thread is still alive.
                    PMThread.Join(CONSTTimeout);
                    PMThread.Abort();
                }
            }
            // Runs whether or not a thread was ever created.
            ClosePowerMeter();
        }

        void PMThreadLoop()
        {
            // Starting from Exit makes the first pass in WaitStartRead or AnalyzeTrig count as a
            // change, so SM0; goes out on that pass.
            PMThreadStatus LastStatus = PMThreadStatus.Exit;
            // the *Cb callbacks need the running form (under Mono not yet during Form1_Load)
            while (RunPMThread && !InvokeRequired)
            {
                // From this worker thread InvokeRequired turns true once the form's window handle
                // exists; until then the loop only sleeps.
                Thread.Sleep(UIRefreshTime);
            }
            while (RunPMThread)
            {
                // Read once into Status so a pass acts on one value even if the UI writes the
                // field meanwhile.
                PMThreadStatus Status = PMThreadCurrentStatus;
                // the sensor was switched while the other one was opening
                if (((Status == PMThreadStatus.SetPowerMeterParameter) || (Status == PMThreadStatus.ReadPower)) && (OpenedPM != PMselect))
                {
                    Status = PMThreadCurrentStatus = PMThreadStatus.Init;
                }
                switch (Status)
                {
                    case PMThreadStatus.Init:
                        // A failed open goes to Exit, which no case handles, so the loop idles
                        // until the UI sets a new status.
                        NextPMThreadStatus(Status, OpenPowerMeter() == 0 ? PMThreadStatus.SetPowerMeterParameter : PMThreadStatus.Exit);
                        break;
                    case PMThreadStatus.SetPowerMeterParameter:
                        SetPowerMeterParameter();
                        NextPMThreadStatus(Status, PMThreadStatus.ReadPower);
                        break;
                    case PMThreadStatus.ReadPower:
                        if (PMselect == MINICIRCUIT)
                        {
                            // one point each refresh period
                            Period_Continue = UIRefreshTime;
                            // The raw reading goes to plotterPM in any unit; only the stored trace
                            // switches between the dBm and watt handlers.
                            double power = ReadPower(PowerMeter);
                            if (TracePwrUnitsVector == TracePwrUnits.dBm)
                            {
                                AddPowerdBm(power);
                            }
                            else
                            {
                                AddPowerWatt(power);
                            }
                            plotterPM.AddData(power);
                            SetMksInMainLoop();
                            RefreshPlotCb();
                        }
                        else if (ModeWork == MODE_READ_PM)
                        {
                            // Other sensors get only the RP; command here, and only in
                            // MODE_READ_PM; nothing is plotted in this branch.
                            SendWrCommand("RP;");
                        }
                        break;
                    case PMThreadStatus.WaitStartRead:
                    case PMThreadStatus.AnalyzeTrig:
                        // the capture is over or not yet started: stop the stream once
                        if ((Status != LastStatus) && (PMselect == USB_POWERMETER) && (myFtdiDevice != null))
                        {
                            SendWrCommand("SM0;");
                        }
                        // markers follow the frozen capture
                        SetMksInMainLoop();
                        RefreshPlotCb();
                        break;
                    case PMThreadStatus.CloseSerialSM:
                        ClosePowerMeter();
                        // After closing, Exit parks the loop until the UI sets another status.
                        NextPMThreadStatus(Status, PMThreadStatus.Exit);
                        break;
                }
                // Kept for the next pass, so the SM0; in the WaitStartRead/AnalyzeTrig case is
                // sent on entry only, not every tick.
                LastStatus = Status;
                Thread.Sleep(UIRefreshTime);
            }
        }

        // a new status set by the UI meanwhile wins
        private void NextPMThreadStatus(PMThreadStatus current, PMThreadStatus next)
        {
            // Advances only while the status is still the one this step acted on; e.g. if the UI
            // set CloseSerialSM during OpenPowerMeter, Init's result is dropped.
            if (PMThreadCurrentStatus == current)
            {
                PMThreadCurrentStatus = next;
            }
        }

        // opens the selected sensor, closing the other one
        private int OpenPowerMeter()
        {
            // Must run before OpenedPM is set, since ClosePowerMeter resets OpenedPM to -1.
            ClosePowerMeter();
            LblErrorVisibleCb(false);
            // Set before the attempt, so a failed open still records PMselect; the loop then goes
            // to Exit.
            OpenedPM = PMselect;
            if (OpenedPM == MINICIRCUIT)
            {
                string SN = "";
                PowerMeter = new usb_pm();
                // Anything but 1 from Open_Sensor counts as failure; on success SN holds the
                // serial shown in the label.
                if (PowerMeter.Open_Sensor(ref SN) != 1)
                {
                    PowerMeter = null;
                    LblErrorVisibleCb(true);
                    DisplaySensorModelCb("Mini-Circuits Sensor: not found");
                    // PMThreadLoop reads 1 as failure and 0 as success.
                    return 1;
                }
                DisplaySensorModelCb("Mini-Circuits Sensor SN:" + SN);
                return 0;
            }
            // The three serial steps short-circuit in order: a failed search skips the port check
            // and the open.
            if ((SearchSerial_UPM() != 0) || !CheckSerialPortUPM() || (OpenSerial(SerialPortName) != 0))
            {
                LblErrorVisibleCb(true);
                DisplaySensorModelCb(DeviceInfoHw.Company + " Sensor: not found");
                return 1;
            }
            SendWrCommand("HI;");
            SendWrCommand("VS;");
            return 0;
        }

        private void SetPowerMeterParameter()
        {
            DisplayFreqCb(MeasuringFrequency.UiVal.ToString(FREQ_FORMAT) + "MHz");
            DisplayMeasUnitsCb(TracePwrUnitsVector == TracePwrUnits.dBm ? "dBm" : "mW");
            if (PMselect == MINICIRCUIT)
            {
                CmdSetMeasFreq(PowerMeter, MeasuringFrequency.UiVal);
                CmdSetMeasUnits(PowerMeter, TracePwrUnitsVector);
                DisplayInfosampling("");
            }
            else
            {
                // The cast makes this a floating-point division: 2500 gives 2.5.
                double Tsamp = (double)Freq_Sampling_Continue / 1000;
                DisplayInfosampling(string.Format(STR_FMT__FREQSAMPLING, Tsamp.ToString(TO_STR__FREQSAMPLING)) + " "
                                    + string.Format(STR_FMT__POINTSAMPLE, NSample_Continue.ToString()));
                datalast = "";
                // InvariantCulture keeps a dot as decimal separator; e.g. 100.5, 1000 and 50 give
                // SM0;FR100.500;SR1000,50;.
                SendWrCommand(string.Format(System.Globalization.CultureInfo.InvariantCulture, "SM0;FR{0:0.000};SR{1},{2};",
                                            MeasuringFrequency.UiVal, Freq_Sampling_Continue, NSample_Continue));
                if (ModeWork != MODE_READ_PM)
                {
                    // Outside MODE_READ_PM SM1; follows the new settings; in MODE_READ_PM the
                    // ReadPower state sends RP; each tick instead.
                    SendWrCommand("SM1;");
                }
            }
        }

        private void ClosePowerMeter()
        {
            // Reset first so a later pass in SetPowerMeterParameter or ReadPower sees a mismatch
            // with PMselect and returns to Init.
            OpenedPM = -1;
            if (PowerMeter != null)
            {
                ClosePwrMeterConnection(PowerMeter);
                PowerMeter = null;
            }
            // SM0; is written only while the serial device is open; StopCOM runs in every case.
            if ((myFtdiDevice != null) && myFtdiDevice.IsOpen)
            {
                SendWrCommand("SM0;");
            }
            StopCOM();
        }
        #endregion
    }
}
