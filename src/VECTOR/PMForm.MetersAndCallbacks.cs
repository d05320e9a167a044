/*
 * Shows the application's CPU usage, talks to a USB power meter through the FTDI driver, and moves
 * UI updates from worker threads onto the form's thread. CPU load comes from Windows performance
 * counters: InitProcessCounter finds this process's counter instance, and GetCpuLoad reads that
 * counter and the machine-wide one on each call. For the meter, SearchSerial_UPM lists matching
 * FTDI devices, and OpenSerial opens one at 115200 baud and starts a background listener. The
 * listener waits on the driver's receive event, reads the text that has arrived, and sends it
 * through DecodeSerialData to either the streaming sample decoder (with trigger capture into a
 * circular buffer) or the command-reply decoder. Those decoders update the plot and labels through
 * the *Cb methods, which re-invoke themselves on the UI thread when needed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO.Ports;
using System.Threading;
using System.Reflection;
using System.Resources;
using System.Linq;
using PNA4500EncoderInterface;
using PNA4500batteryInteface;
using mcl_pm64;
using System.Diagnostics;

using FTD2XX_NET;
using static FTD2XX_NET.FTDI;

namespace VECTOR
{
    public partial class PMForm : Form
    {
        #region //_____________________________________________________________________ CPU loader manager
        /// <summary>
        /// Get the process name of running instances
        /// </summary>
        /// <returns></returns>
        private string GetProcInstName()
        {
            // Finds this process's instance name by reading the "ID Process" value of every
            // instance in the "Process" category and stopping at the first that equals the current
            // PID; returns an empty string when none matches.
            int currPid = Process.GetCurrentProcess().Id;
            string currInst = "";
            PerformanceCounterCategory cat = new PerformanceCounterCategory("Process");
            string[] insts = cat.GetInstanceNames();
            foreach (string inst in insts)
            {
                // The counter is opened read-only and disposed in the finally block, so each
                // instance that is tried releases its handle even when the cast or read throws.
                PerformanceCounter cnt = new PerformanceCounter("Process", "ID Process", inst, true);
                try
                {
                    if (((int)cnt.RawValue) == currPid)
                    {
                        currInst = inst;
                        break;
                    }
                }
                finally
                {
                    if (cnt != null) cnt.Dispose();
                }
            }
            return currInst;
        }

        /// <summary>
        /// Works out the "Process" counter instance name by trying up to five candidates in order.
        /// For a process named App with PID 1234 it tries "App", "App_1234", "App#1", "App#2" and
        /// "App#3", and stops at the first whose "ID Process" value equals the PID. Returns null if
        /// the process name or ID cannot be read. If no candidate matches, the loop breaks just
        /// after resetting processName, so the bare process name is returned.
        /// </summary>
        private string ObtainProcessName()
        {
            string processName = "";
            string filter;
            int pid;
            bool searching = true;
            int px_Id = 0;
            int px_MaxId = 4;

            // get the id of current process
            try
            {
                filter = Process.GetCurrentProcess().ProcessName;
            }
            catch (Exception ex) { return null; }
            // get name of current process
            try
            {
                pid = Process.GetCurrentProcess().Id;
            }
            catch (Exception ex) { return null; }
            // search for process name
            while (searching)
            {
                // set the possible name
                processName = filter;
                // avoid infinite loop 
                if (px_Id > px_MaxId)
                    break;
                // search the correct name
                if (1 == px_Id)
                    processName = String.Format("{0}_{1}", filter, pid);
                else if (px_Id > 1)
                    processName = String.Format("{0}#{1}", filter, px_Id - 1);
                // check if the current name is ok
                try
                {
                    // A candidate that names no existing instance throws here; the catch below
                    // swallows that so the next suffix is tried.
                    using (PerformanceCounter cntr = new PerformanceCounter("Process", "ID Process", processName))
                    {
                        if (pid == (int)cntr.NextValue())
                            searching = false;
                    }
                }
                catch (Exception ex) { }
                // check next name
                px_Id++;
            }
            // return the correct name
            return processName;
        }

        /// <summary>
        /// Sets up both CPU counters and sets PerfCounterOk, which GetCpuLoad checks before every
        /// read. If the "Processor" category or its "% Processor Time" counter is missing, it
        /// returns without touching any field, so PerfCounterOk keeps its earlier value.
        /// </summary>
        private void InitProcessCounter()
        {
            try
            {
                if (!PerformanceCounterCategory.Exists("Processor"))
                    return;
                if (!PerformanceCounterCategory.CounterExists("% Processor Time", "Processor"))
                    return;
                // CoreCount is stored so GetCpuLoad can scale the per-process figure to the same
                // 0–100% range as the "_Total" counter.
                CoreCount = Environment.ProcessorCount;
                VNACpuCounter = new PerformanceCounter("Process", "% Processor Time", ObtainProcessName());
                TotalCpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
                PerfCounterOk = true;
            }
            catch (Exception ex)
            {
                // Any failure while building the counters is reported once in a dialog, and the
                // CPU readout stays blank from then on.
                string msg = string.Format("Init perfomance counter error:\n{0}\n\nCPU usage not available.", ex.Message);
                MessageBox.Show(msg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                PerfCounterOk = false;
            }
        }

        /// <summary>
        /// Refreshes lblCpu as "CPU: process/total". Any exception from a counter read clears the
        /// label rather than propagating, so this can be called on a timer without a guard.
        /// </summary>
        private void GetCpuLoad()
        {
            try
            {
                if (PerfCounterOk)
                {
                    string total, vna;
                    // read cpu load
                    float cpu = TotalCpuCounter.NextValue();
                    // get string
                    total = cpu.ToString("##0.0") + "%";
                    // The per-process counter adds up time over all cores and can go above 100.
                    // Dividing by CoreCount rescales it, so with 4 cores a raw 50 shows as
                    // "12.5%".
                    vna = (VNACpuCounter.NextValue() / CoreCount).ToString("##0.0") + "%";
                    // display
                    lblCpu.Text = string.Format("CPU: {0}/{1}", vna, total);
                }
                else
                    lblCpu.Text = "";
            }
            catch
            {
                lblCpu.Text = "";
            }
        }
        #endregion
        //_____________________________________________________________________ hw interfacce
        /// <summary>
        /// Close serial connection
        /// </summary>
        private void ClosePwrMeterConnection(usb_pm pm)
        {
            // Closes the sensor through the usb_pm wrapper's Close_Sensor method.
            pm.Close_Sensor();
        }

        /// <summary>
        /// Set frequency for measures
        /// </summary>
        /// <param name="pm"></param>
        /// <param name="FreqMHz"></param>
        private void CmdSetMeasFreq(usb_pm pm, double FreqMHz)
        {
            // trace frequency
            pm.Freq = FreqMHz;
        }

        /// <summary>
        /// Set units for measures
        /// </summary>
        /// <param name="pm"></param>
        /// <param name="PwrUnits"></param>
        private void CmdSetMeasUnits(usb_pm pm, TracePwrUnits PwrUnits)
        {
            // set format
            if (PwrUnits == TracePwrUnits.dBm)
                pm.Format_mW = false;
            // Only dBm and mWatt change the format; any other unit value leaves Format_mW as it
            // was.
            if (PwrUnits == TracePwrUnits.mWatt)
                pm.Format_mW = true;
        }

        /// <summary>
        /// Read power measure
        /// </summary>
        /// <param name="pm"></param>
        /// <returns></returns>
        private double ReadPower(usb_pm pm)
        {
            double power = 0D;
            // add to result
            power = Convert.ToDouble(pm.ReadPower());
            // return measure
            return power;
        }

        /// <summary>
        /// Asks the VNA library for the device serial-number block. The library fills arrayB and
        /// its length through the ref parameters. The block goes to device.InitializeDeviceInfoHw
        /// only when the command returns 0. The result is the library's error code, or the
        /// initializer's result on success.
        /// </summary>
        private int CmdGetDeviceInfoHw(ref DeviceInfoHwClass device)
        {
            int cmdRes = 0;
            byte[] arrayB = new byte[0];
            int arrayBlength = 0;
            cmdRes = PNA4500DllInterface.PNA4500DllInterfaceClass.DecodeCmdVNALib(PNA4500DllInterface.GeneralEnumVNA.CMD_READDEVICESERIALNUMBER, ref arrayB, ref arrayBlength);
            if (cmdRes == 0)
            {
                cmdRes = device.InitializeDeviceInfoHw(arrayB, arrayBlength);
            }
            return cmdRes;
        }
        #region //________________________________________________________________ pm cfg
        /// <summary>
        /// Must run after SearchSerial_UPM, whose results it reads. With no detected meters it
        /// shows an error and returns false. Otherwise, if the remembered SerialPortName is not
        /// among the detected IDs, it falls back to the first one found.
        /// </summary>
        bool CheckSerialPortUPM()
        {
            bool retVal = true;

            if (NumberDeviceUSBPM == 0)
            {
                MessageBox.Show("No serial port for POWER METER connection", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                retVal = false;
            }
            else if (!SN_USBPM.Contains(SerialPortName))
            {
                SerialPortName = SN_USBPM[0];
            }
            return retVal;
        }

        /// <summary>
        /// Lists the attached FTDI devices and keeps the power meters in SN_USBPM, with their count
        /// in NumberDeviceUSBPM. Returns 0 when at least one meter is found and 1 otherwise. The
        /// driver-status and empty-list returns leave the earlier SN_USBPM and NumberDeviceUSBPM
        /// untouched.
        /// </summary>
        int SearchSerial_UPM()
        {
            uint ftdiDeviceCount = 0;
            FT_STATUS ftStatus = FT_STATUS.FT_OK;

            // Create new instance of the FTDI device class
            myFtdiDevice = new FTDI();

            // Determine the number of FTDI devices connected to the machine
            ftStatus = myFtdiDevice.GetNumberOfDevices(ref ftdiDeviceCount);
            // Check status
            if (ftStatus != FT_STATUS.FT_OK)
            {
                return 1;
            }
            // If no devices available, return
            if (ftdiDeviceCount == 0)
            {
                return 1;
            }

            // Allocate storage for device info list
            FT_DEVICE_INFO_NODE[] ftdiDeviceList = new FT_DEVICE_INFO_NODE[ftdiDeviceCount];

            // Populate our device list
            ftStatus = myFtdiDevice.GetDeviceList(ftdiDeviceList);

            if (ftStatus != FT_STATUS.FT_OK)
            {
                return 1;
            }

            // These are reset only after the driver list was read successfully. SN_USBPM is sized
            // to the total FTDI count, so slots at NumberDeviceUSBPM and above stay null.
            NumberDeviceUSBPM = 0;
            SN_USBPM = new string[ftdiDeviceCount];

            for (uint i = 0; i < ftdiDeviceCount; i++)
            {
                // A device counts as a meter only when its serial is exactly LEN_SN characters
                // long and begins with the six characters in SNBASE.
                var devString = ftdiDeviceList[i].SerialNumber.ToString();
                if (devString.Length == LEN_SN)
                {
                    // se rilevati gli strumenti
                    if ((devString.Length == LEN_SN) && (devString.Substring(0, 6) == SNBASE))
                    {
                        // The stored ID is the five characters starting at index 7; the character
                        // at index 6 is skipped. OpenSerial matches on the same slice, so an ID
                        // from SN_USBPM can be passed to it directly.
                        SN_USBPM[NumberDeviceUSBPM] = devString.Substring(7, 5);
                        NumberDeviceUSBPM++;
                    }
                }
            }

            if (NumberDeviceUSBPM > 0)
            {
                return 0;
            }

            return 1;
        }

        /// <summary>
        /// Opens the meter whose five-character ID (serial characters 7–11) equals serialNumber,
        /// then configures it and starts the listener thread. Returns 0 on success and 1 otherwise.
        /// Failures before a match return silently; failures while configuring the matched device
        /// also show a dialog. Unlike SearchSerial_UPM, it does not check the SNBASE prefix.
        /// </summary>
        int OpenSerial(string serialNumber)
        {
            FT_STATUS ftStatus = FT_STATUS.FT_OK;
            uint ftdiDeviceCount = 0;

            // StopCOM runs first so any earlier listener is told to stop and the previous device
            // is closed before myFtdiDevice is replaced.
            StopCOM();
            // Create new instance of the FTDI device class
            myFtdiDevice = new FTDI();

            // Determine the number of FTDI devices connected to the machine
            ftStatus = myFtdiDevice.GetNumberOfDevices(ref ftdiDeviceCount);
            // Check status
            if (ftStatus != FT_STATUS.FT_OK)
            {
                return 1;
            }

            // If no devices available, return
            if (ftdiDeviceCount == 0)
            {
                return 1;
            }

            // Allocate storage for device info list
            FT_DEVICE_INFO_NODE[] ftdiDeviceList = new FT_DEVICE_INFO_NODE[ftdiDeviceCount];

            // Populate our device list
            ftStatus = myFtdiDevice.GetDeviceList(ftdiDeviceList);

            if (ftStatus != FT_STATUS.FT_OK)
            {
                return 1;
            }
            var tmpSerialStr = "";
            for (uint i = 0; i < ftdiDeviceCount; i++)
            {
                // Serials of any other length are skipped before the slicing below, so
                // Substring(7, 5) cannot go out of range as long as LEN_SN is at least 12.
                if (ftdiDeviceList[i].SerialNumber.ToString().Length == LEN_SN)
                {
                    tmpSerialStr = ftdiDeviceList[i].SerialNumber.ToString();
                    if (tmpSerialStr.Substring(7, 5) == serialNumber)
                    {
                        ftStatus = myFtdiDevice.OpenBySerialNumber(ftdiDeviceList[i].SerialNumber);
                        if (ftStatus != FT_STATUS.FT_OK)
                        {
                            System.Windows.Forms.MessageBox.Show("Failed to open device (error " + ftStatus.ToString() + ")", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return 1;
                        }
                        // Set baud rate
                        ftStatus = myFtdiDevice.SetBaudRate(115200);
                        if (ftStatus != FT_STATUS.FT_OK)
                        {
                            System.Windows.Forms.MessageBox.Show("Failed to set Baud rate (error " + ftStatus.ToString() + ")", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return 1;
                        }
                        // Set data characteristics
                        ftStatus = myFtdiDevice.SetDataCharacteristics(FTDI.FT_DATA_BITS.FT_BITS_8, FTDI.FT_STOP_BITS.FT_STOP_BITS_1, FTDI.FT_PARITY.FT_PARITY_NONE);
                        if (ftStatus != FT_STATUS.FT_OK)
                        {
                            System.Windows.Forms.MessageBox.Show("Failed to set data characteristics (error " + ftStatus.ToString() + ")", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return 1;
                        }
                        // Set read timeout to 500 ms, write timeout to infinite
                        ftStatus = myFtdiDevice.SetTimeouts(500, 0);
                        if (ftStatus != FT_STATUS.FT_OK)
                        {
                            System.Windows.Forms.MessageBox.Show("Failed to set timeouts (error " + ftStatus.ToString() + ")", "Error", MessageBoxButtons.OK,MessageBoxIcon.Error);
                            return 1;
                        }

                        // Each open creates a new auto-reset handle and stores it in evHandle. A
                        // listener started for an older handle notices the mismatch the next time
                        // it wakes and exits.
                        this.evHandle = new EventWaitHandle(false, EventResetMode.AutoReset, "");
                        // The driver sets this handle whenever received characters are waiting,
                        // which is what releases WaitOne in PortListener.
                        myFtdiDevice.SetEventNotification(FT_EVENTS.FT_EVENT_RXCHAR, (EventWaitHandle)this.evHandle);

                        StartListening(this.evHandle);
                        return 0;
                    }
                }
            }

            return 1;
        }

        /// <summary>
        /// read data from serial port
        /// </summary>
        public void ReadData()
        {
            // Runs on the listener thread. It reads every byte reported as waiting as one string,
            // trims leading and trailing whitespace, and hands the text to DecodeSerialData.
            string readData;
            uint readBytes = 0, dataAv = 0;
            FTDI device = myFtdiDevice;     // StopCOM may null it meanwhile

            if (device == null)
                return;
            // A frame can be split across two reads; Decode_StreamDati keeps the leftover fragment
            // in datalast to join it with the next read.
            device.GetRxBytesAvailable(ref dataAv);
            device.Read(out readData, dataAv, ref readBytes);
            readData = readData.Trim();
            DecodeSerialData(readData);
        }


        #endregion

        /// <summary>
        /// listen for incoming data and raise an event in main UI thream
        /// </summary>
        /// <param name="waitHandle"></param>
        private void PortListener(EventWaitHandle waitHandle)
        {
            // Loop of the background thread started by StartListening. Each wake-up comes from
            // received data or from StopListening. After each wake it reads and decodes the data,
            // then raises DataReadHandler. That happens on this worker thread, so subscribers must
            // marshal their own UI work.
            while (true)
            {
                waitHandle.WaitOne(); // waiting...
                // Comparing with evHandle makes a thread bound to a handle from an earlier
                // OpenSerial exit instead of reading the new device's data.
                if (_done || (waitHandle != evHandle)) // serve un modo per chiudere il thread fuori dal ciclo
                {
                    return;
                }

                EventHandler handler = DataReadHandler; // reference copy to be thread safe!			
                // Decoding runs before the event is raised, so subscribers see state already
                // updated by this batch.
                ReadData();
                if (handler != null)
                    handler(this, EventArgs.Empty);
            }
        }
        // start the data listener
        public void StartListening(EventWaitHandle waitHandle)
        {
            // _done must be cleared before the thread starts; otherwise a true left by an earlier
            // StopListening would end the new loop at its first wake.
            _done = false;
            // Marked as background so a listener still blocked in WaitOne does not keep the
            // process alive at exit.
            new Thread(() => PortListener(waitHandle)) { IsBackground = true }.Start();
        }

        // stop the data listener
        public void StopListening(EventWaitHandle waitHandle)
        {
            // The flag is set before Set so the woken thread sees it and returns instead of
            // reading.
            _done = true;
            waitHandle.Set(); // unlock pending WaitOne, to come out the while cycle
        }

        /// <summary>
        /// Chooses the decoder for one chunk of received text. While measuring power, continuous,
        /// single and normal modes go to the sample-stream decoder, READ_PM mode goes to the
        /// command decoder, and any other mode drops the chunk. In every other thread state the
        /// text is treated as command replies.
        /// </summary>
        public void DecodeSerialData(string indata)
        {
            PMThreadStatus thrStatus = PMThreadCurrentStatus;

            switch (thrStatus)
            {
                case PMThreadStatus.ReadPower:		// rilevazione potenza
                    switch (ModeWork)
                    {
                        case MODE_CONTINUE:
                        case MODE_SINGLE:
                        case MODE_NORMAL:
                            Decode_StreamDati(indata);
                            break;
                        case MODE_READ_PM:
                            DecodeUSB_PM_Cmd(indata);
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    DecodeUSB_PM_Cmd(indata);
                    break;
            }
        }

        /// <summary>
        /// Decodes streamed samples separated by ';'. Each complete sample is exactly 7 characters
        /// long, and its last five characters are an integer in hundredths: a field ending in
        /// "-2050" gives -20.5. In normal and single modes the samples feed the trigger search and
        /// the circular capture buffer. In continuous mode each sample goes straight to the readout
        /// and the plot.
        /// </summary>
        private void Decode_StreamDati(string indata)
        {
            double pow;
            string[] Dati = indata.Split(';');

            // Joins a fragment left by the previous chunk to the start of this one. If "AB12" was
            // left over and this chunk starts "345;", the first field becomes the 7-character
            // "AB12345".
            if ((datalast != "") && (Dati[0].Length < 8))
                Dati[0] = datalast + Dati[0];

            for (int i = 0; i < Dati.Length; i++)
            {
                // Stops decoding the rest of the chunk as soon as the measurement state changes,
                // for example when another thread leaves ReadPower.
                if (PMThreadCurrentStatus != PMThreadStatus.ReadPower)
                    break;

                if ((Dati[i] != "") && (Dati[i].Length == 7))
                {
                    try
                    {
                        // A field whose number part does not parse is skipped entirely: it is not
                        // stored, not plotted and not counted by the trigger.
                        pow = Convert.ToInt32(Dati[i].Substring(2, 5)) / 100.0;
                    }
                    catch
                    {
                        pow = 0;
                        continue;
                    }

                    if ((ModeWork == MODE_NORMAL) || (ModeWork == MODE_SINGLE))
                    {
                        if (!TriggerFind)
                        {
                            // Before the trigger fires, a Down trigger fires on the first sample
                            // below TrigLevel and any other direction fires on the first sample
                            // above it. The sample value and its buffer position are saved for
                            // later.
                            if (TrigDir == IncrDirection.Down)
                            {
                                if (pow < TrigLevel.UiVal)
                                {
                                    TriggerFind = true;
                                    TrigValue = pow;
                                    TrigPnt_event = TrigPnt_buffer;
                                }
                            }
                            else
                            {
                                if (pow > TrigLevel.UiVal)
                                {
                                    TriggerFind = true;
                                    TrigValue = pow;
                                    TrigPnt_event = TrigPnt_buffer;
                                }
                            }
                        }
                        else
                        {
                            // After the trigger fires, TrigCounterIndex counts down the
                            // post-trigger samples still needed. When it reaches zero the capture
                            // window is complete and is drawn.
                            TrigCounterIndex--;
                            if (TrigCounterIndex == 0)
                            {
                                int n = 0;
                                double plotPow;     // pow stays the current sample, stored below
                                // Copies the PlotPointN samples just before the write position out
                                // of the circular buffer, oldest first. Only indices 0..Length-2
                                // are used, so a negative offset wraps from Length-1. With Length
                                // 1001, PlotPointN 500 and TrigPnt_buffer 100, j=0 reads index
                                // 600, j=399 reads 999, and j=400 reads 0.
                                for (int j = 0; j < PlotPointN; j++)
                                {
                                    if ((TrigPnt_buffer - PlotPointN + j) >= 0)
                                    {
                                        plotPow = TrigMEMbuffer[TrigPnt_buffer - PlotPointN + j];
                                        n = j;
                                    }
                                    else
                                    {
                                        plotPow = TrigMEMbuffer[(TrigMEMbuffer.Length - 1) + (TrigPnt_buffer - PlotPointN + j)];
                                    }

                                    plotterPM.AddData(plotPow);
                                    if (j < TrigPlotBuffer.Length)
                                        TrigPlotBuffer[j] = plotPow;
                                }

                                SetMksInMainLoop();
                                RefreshPlotCb();

                                // The numeric readout shows the value at the trigger moment, not
                                // the latest sample. For mW it converts 10^(dBm/10), so -10 dBm
                                // shows as 0.1 mW.
                                if (TracePwrUnitsVector == TracePwrUnits.dBm)
                                {
                                    AddPowerdBm(TrigValue);
                                }
                                if (TracePwrUnitsVector == TracePwrUnits.mWatt)
                                {
                                    //mW
                                    double power_mW = Math.Pow(10, TrigValue / 10);
                                    AddPowerWatt(power_mW);
                                }

                                if (ModeWork == MODE_NORMAL)
                                {
                                    // Normal mode re-arms at once. The next capture waits for
                                    // ((PlotPointN-1)/NbufferGr)*(NbufferGr-pretrigger) samples
                                    // after the trigger: with PlotPointN 501, NbufferGr 10 and
                                    // pretrigger 2 that is 50*8 = 400 samples.
                                    TrigCounterIndex = ((PlotPointN - 1) / NbufferGr) * (NbufferGr - Trig_PreTrigIndex.UiVal);
                                    TriggerFind = false;
                                }
                                else
                                {
                                    // Single mode ends after one capture. It hides the trigger
                                    // label and shows frequency menu 6. The break leaves the
                                    // sample loop, so neither this sample nor the rest of the
                                    // chunk is stored in the buffer.
                                    LblTrigVisibleCb(false);
                                    LoadMenuFreqCb(6);
                                    break;
                                }
                            }
                        }
                        if (TrigMEMbuffer != null)
                        {
                            // Every decoded sample in normal and single modes is recorded, whether
                            // or not the trigger has fired, so pre-trigger history is there when a
                            // capture completes. The write index goes back to 0 at Length-1, which
                            // leaves the last slot unused and matches the wrap arithmetic above.
                            TrigMEMbuffer[TrigPnt_buffer++] = pow;
                            if (TrigPnt_buffer >= (TrigMEMbuffer.Length) - 1)
                                TrigPnt_buffer = 0;
                        }
                    }

                    // Continuous mode adds each sample to the plot without refreshing it;
                    // timer2_Tick redraws at its own pace.
                    if (ModeWork == MODE_CONTINUE)
                    {
                        if (TracePwrUnitsVector == TracePwrUnits.dBm)
                        {
                            AddPowerdBm(pow);
                        }
                        if (TracePwrUnitsVector == TracePwrUnits.mWatt)
                        {
                            //mW
                            double power_mW = Math.Pow(10, pow / 10);
                            AddPowerWatt(power_mW);
                            // In mW mode the plotted value is also replaced by the converted
                            // power, so the trace matches the unit shown in the readout.
                            pow = power_mW;
                        }

                        plotterPM.AddData(pow);
                    }
                }
            }
            // A last field of 1 to 6 characters is an incomplete sample and is kept for the next
            // call. A chunk ending in ';' leaves an empty last field, which clears the carry.
            if ((Dati[Dati.Length - 1].Length > 0) && (Dati[Dati.Length - 1].Length < 7))
                datalast = Dati[Dati.Length - 1];
            else
                datalast = "";
        }
        //_________________________________________________________________ main loop
        private void timer2_Tick(object sender, EventArgs e)
        {
            // In continuous USB-meter measurement the stream decoder only adds points. This tick
            // does the marker update and plot refresh, so redraws follow the timer rate rather
            // than the sample rate.
            if (
                    ( ModeWork == MODE_CONTINUE ) &&                            // is Continuos ON
                    ( PMThreadCurrentStatus == PMThreadStatus.ReadPower ) && // is in Measure Power
                    ( PMselect == USB_POWERMETER )                                        // is the USB power meter
               )
            {
                SetMksInMainLoop();
                RefreshPlotCb();
            }
        }

        /// <summary>
        /// Handles ';'-separated command replies identified by a two-character tag. Fields of 2
        /// characters or fewer and unknown tags are ignored. A known tag is acted on only when the
        /// field has its exact expected length.
        /// </summary>
        private void DecodeUSB_PM_Cmd(string indata)
        {
            string[] Dati;

            double tmp_pow;

            Dati = indata.Split(';');

            for (int i = 0; i < Dati.Length; i++)
            {
                if (Dati[i].Length > 2)
                {
                    String tmps = Dati[i].Substring(0, 2);
                    switch (tmps)
                    {
                        case "HI":
                            // A 59-character HI reply gives the version from characters 2–8, the
                            // sensor serial from 10–25 and the model from 27–58. The model and
                            // serial are then shown in the sensor label, prefixed by the company
                            // name from DeviceInfoHw.
                            if (Dati[i].Length == 59)
                            {
                                Version = Dati[i].Substring(2, 7);
                                SensModel = Dati[i].Substring(27, 32);
                                SensSN = Dati[i].Substring(10, 16);
                                DisplaySensorModelCb(DeviceInfoHw.Company + " Sensor: " + SensModel + " SN:" + SensSN);
                            }
                            break;
                        case "VS":
                            if (Dati[i].Length == 10)
                            {
                                // A 10-character VS reply gives the firmware version from
                                // characters 3–9.
                                VerFW = Dati[i].Substring(3, 7);
                            }
                            break;
                        case "RP":
                            // An 18-character RP reply holds the dBm value in characters 2–7 and
                            // the mW value in characters 9–17. Only the field for the current unit
                            // is parsed, using invariant culture so '.' is always the decimal
                            // point. Unlike the stream path, each reading is plotted and refreshed
                            // at once.
                            if (Dati[i].Length == 18)
                            {
                                tmp_pow = 0.0f;
                                if (TracePwrUnitsVector == TracePwrUnits.dBm)
                                {
                                    tmps = Dati[i].Substring(2, 6);
                                    tmp_pow = Convert.ToDouble(tmps, System.Globalization.CultureInfo.InvariantCulture);
                                    AddPowerdBm(tmp_pow);
                                }
                                if (TracePwrUnitsVector == TracePwrUnits.mWatt)
                                {
                                    //mW
                                    tmps = Dati[i].Substring(9, 9);
                                    tmp_pow = Convert.ToSingle(tmps, System.Globalization.CultureInfo.InvariantCulture);
                                    AddPowerWatt(tmp_pow);
                                }
                                plotterPM.AddData(tmp_pow);
                                SetMksInMainLoop();
                                RefreshPlotCb();
                            }

                            break;

                        case "SM":
                            // A 3-character SM reply turns the streaming flag off when its third
                            // character is "0" and on for any other character.
                            if (Dati[i].Length == 3)
                            {
                                if (Dati[i].Substring(2, 1) == "0")
                                    StreamDatiActive = false;
                                else
                                    StreamDatiActive = true;
                            }
                            break;
                        default:
                            break;
                    }

                }
            }
        }

        /// <summary>
        /// Stops the listener before closing the device, so the thread is already flagged to exit
        /// when closing wakes it. myFtdiDevice is cleared even if no device was open. A
        /// SystemException thrown here is swallowed.
        /// </summary>
        void StopCOM()
        {
            try
            {
                if ((myFtdiDevice != null) && (myFtdiDevice.IsOpen))
                {
                    StopListening(this.evHandle);
                    myFtdiDevice.Close(); // viene sollevato un evento di notifica se ci sono richieste pendenti
                }
                myFtdiDevice = null;
            }
            catch (SystemException)
            {
            }
        }

        /// <summary>
        /// Sends data to the meter as ASCII bytes. Returns 1 if the driver reports an error or
        /// writes fewer bytes than requested, otherwise 0. myFtdiDevice is used without a check, so
        /// a device must already be open through OpenSerial.
        /// </summary>
        int SendWrCommand(string data)
        {
            int result = 0;
            byte[] bytedata = System.Text.Encoding.ASCII.GetBytes(data);
            uint bytesWritten = 0;
            FT_STATUS ftStatus;
            ftStatus = myFtdiDevice.Write(bytedata, bytedata.Length, ref bytesWritten);
            if ((ftStatus != FT_STATUS.FT_OK) || (bytesWritten != bytedata.Length))
                result = 1;
            return result;
        }

        private delegate void PlotDel();
        /// <summary>
        /// PLOT callback
        /// </summary>
        private void RefreshPlotCb()
        {
            // Follows the pattern used by every *Cb method: a call from a worker thread re-enters
            // the same method on the form's thread through Invoke. That call is synchronous, so
            // the caller waits until the UI has handled it. Exceptions from Invoke, such as during
            // form shutdown, are ignored.
            if (plotterPM.InvokeRequired)
            {
                PlotDel lblCallback = new PlotDel(RefreshPlotCb);
                try
                {
                    this.Invoke(lblCallback, new object[] { });
                }
                catch (Exception ex)
                {
                }
            }
            else
            {
                plotterPM.Refresh();

            }
        }

 
        private delegate void ReloadMenuDel(int val);
        /// <summary>
        /// load menu from callback
        /// </summary>
        /// <param name="val"></param>
        private void LoadMenuFreqCb(int val)
        {
            // Any control created on the form's thread works for the thread check; btn1 is used
            // for all the menu callbacks.
            if (btn1.InvokeRequired)
            {
                ReloadMenuDel lblCallback = new ReloadMenuDel(LoadMenuFreqCb);
                try
                {
                    this.Invoke(lblCallback, new object[] { val });
                }
                catch (Exception ex)
                {
                }
            }
            else
            {
                LoadMenuFreq(val);
            }
        }

        private void LoadMenuTrigSettingCb(int val)
        {
            // Same marshalling as LoadMenuFreqCb, ending in LoadMenuTrigSetting on the UI thread.
            if (btn1.InvokeRequired)
            {
                ReloadMenuDel lblCallback = new ReloadMenuDel(LoadMenuTrigSettingCb);
                try
                {
                    this.Invoke(lblCallback, new object[] { val });
                }
                catch (Exception ex)
                {
                }
            }
            else
            {
                LoadMenuTrigSetting(val);
            }
        }


        private void LoadMenuSetupCb(int val)
        {
            // Same marshalling, ending in LoadMenuSetup on the UI thread.
            if (btn1.InvokeRequired)
            {
                ReloadMenuDel lblCallback = new ReloadMenuDel(LoadMenuSetupCb);
                try
                {
                    this.Invoke(lblCallback, new object[] { val });
                }
                catch (Exception ex)
                {
                }
            }
            else
            {
                LoadMenuSetup(val);
            }
        }

        private void LoadMenuPowerCb(int val)
        {
            // Same marshalling, ending in LoadMenuPower on the UI thread.
            if (btn1.InvokeRequired)
            {
                ReloadMenuDel lblCallback = new ReloadMenuDel(LoadMenuPowerCb);
                try
                {
                    this.Invoke(lblCallback, new object[] { val });
                }
                catch (Exception ex)
                {
                }
            }
            else
            {
                LoadMenuPower(val);
            }
        }

        private void LoadScaleMenuCb(int val)
        {
            // Same marshalling, ending in LoadMenuScale on the UI thread.
            if (btn1.InvokeRequired)
            {
                ReloadMenuDel lblCallback = new ReloadMenuDel(LoadScaleMenuCb);
                try
                {
                    this.Invoke(lblCallback, new object[] { val });
                }
                catch (Exception ex)
                {
                }
            }
            else
            {
                LoadMenuScale(val);
            }
        }

        /// <summary>
        /// val is passed along only to satisfy the delegate signature; on the UI thread the method
        /// shows the selected marker's frequency and focuses the parameter editor.
        /// </summary>
        private void LoadMkSelFreqCb(int val)
        {
            if (btn1.InvokeRequired)
            {
                ReloadMenuDel lblCallback = new ReloadMenuDel(LoadMkSelFreqCb);
                try
                {
                    this.Invoke(lblCallback, new object[] { val });
                }
                catch (Exception ex)
                {
                }
            }
            else
            {
                DisplaySelMarkerFreq();
                this.ActiveControl = txtParamEdit;
            }
        }

        private delegate void SetTxtDel(string txt);
        /// <summary>
        /// set label text in other thread
        /// </summary>
        /// <param name="txt"></param>
        private void lblTxtCb(string txt)
        {
            // Writes lblTxt from any thread, switching to the UI thread if needed.
            if (lblTxt.InvokeRequired)
            {
                SetTxtDel lblCallback = new SetTxtDel(lblTxtCb);
                try
                {
                    this.Invoke(lblCallback, new object[] { txt });
                }
                catch (Exception ex)
                {
                }
            }
            else
            {
                lblTxt.Text = txt;
            }
        }

        /// <summary>
        /// display measure power
        /// </summary>
        /// <param name="txtPower"></param>
        private void DisplayMeasCb(string txtPower)
        {
            // Called by the decoders on the listener thread to show the latest power reading.
            if (lblPower.InvokeRequired)
            {
                SetTxtDel lblCallback = new SetTxtDel(DisplayMeasCb);
                try
                {
                    this.Invoke(lblCallback, new object[] { txtPower });
                }
                catch (Exception ex)
                {
                }
            }
            else
            {
                lblPower.Text = txtPower;
            }
        }

        private delegate void SetLblVisibleDel(bool val);
        /// <summary>
        /// set TRIGGER label visible
        /// </summary>
        /// <param name="val"></param>
        private void LblTrigVisibleCb(bool val)
        {
            // Single-shot capture hides this label from the listener thread through this method.
            if (lblTrigOn.InvokeRequired)
            {
                SetLblVisibleDel lblCallback = new SetLblVisibleDel(LblTrigVisibleCb);
                try
                {
                    this.Invoke(lblCallback, new object[] { val });
                }
                catch (Exception ex)
                {
                }
            }
            else
            {
                lblTrigOn.Visible = val;
            }
        }
        #region //________________________________________________________________ display callbacks
        /// <summary>
        /// display measure frequency
        /// </summary>
        /// <param name="txtFreq"></param>
        private void DisplayFreqCb(string txtFreq)
        {
            // Same marshalling, writing the frequency label.
            if (lblFreq.InvokeRequired)
            {
                SetTxtDel lblCallback = new SetTxtDel(DisplayFreqCb);
                try
                {
                    this.Invoke(lblCallback, new object[] { txtFreq });
                }
                catch (Exception ex)
                {
                }
            }
            else
            {
                lblFreq.Text = txtFreq;
            }
        }

        /// <summary>
        /// display sampling info
        /// </summary>
        /// <param name="txtFreq"></param>
        private void DisplayInfosampling(string txtFreq)
        {
            // A non-empty text sets the sampling label and shows it with its two companion labels.
            // An empty text hides all three and keeps the old text.
            if (lblInfoSampling.InvokeRequired)
            {
                SetTxtDel lblCallback = new SetTxtDel(DisplayInfosampling);
                try
                {
                    this.Invoke(lblCallback, new object[] { txtFreq });
                }
                catch (Exception ex)
                {
                }
            }
            else
            {
                if (txtFreq != "")
                {
                    lblInfoSampling.Text = txtFreq;
                    lblInfoSampling.Visible = true;
                    lblInfoSampling1.Visible = true;
                    lblInfoSampling2.Visible = true;
                }
                else
                {
                    lblInfoSampling.Visible = false;
                    lblInfoSampling1.Visible = false;
                    lblInfoSampling2.Visible = false;

                }
            }
        }

        /// <summary>
        /// display measure units
        /// </summary>
        /// <param name="txtUnits"></param>
        private void DisplayMeasUnitsCb(string txtUnits)
        {
            // All form controls share one UI thread, so testing lblFreq gives the same answer as
            // testing lblUnits.
            if (lblFreq.InvokeRequired)
            {
                SetTxtDel lblCallback = new SetTxtDel(DisplayMeasUnitsCb);
                try
                {
                    this.Invoke(lblCallback, new object[] { txtUnits });
                }
                catch (Exception ex)
                {
                }
            }
            else
            {
                lblUnits.Text = txtUnits;
            }
        }

        /// <summary>
        /// display sensor model
        /// </summary>
        /// <param name="txtModel"></param>
        private void DisplaySensorModelCb(string txtModel)
        {
            // Receives the model and serial text built from an HI reply, usually on the listener
            // thread.
            if (lblSensor.InvokeRequired)
            {
                SetTxtDel lblCallback = new SetTxtDel(DisplaySensorModelCb);
                try
                {
                    this.Invoke(lblCallback, new object[] { txtModel });
                }
                catch (Exception ex)
                {
                }
            }
            else
            {
                lblSensor.Text = txtModel;
            }
        }

        /// <summary>
        /// set ERROR label visible
        /// </summary>
        /// <param name="val"></param>
        private void LblErrorVisibleCb(bool val)
        {
            // Same marshalling, switching the error label's visibility.
            if (lblError.InvokeRequired)
            {
                SetLblVisibleDel lblCallback = new SetLblVisibleDel(LblErrorVisibleCb);
                try
                {
                    this.Invoke(lblCallback, new object[] { val });
                }
                catch (Exception ex)
                {

                }
            }
            else
            {
                lblError.Visible = val;
            }
        }

        private void InitPlotCb()
        {
            // Lets InitPlot, which rebuilds the plot arrays and grid, be requested from any
            // thread.
            if (plotterPM.InvokeRequired)
            {
                PlotDel lblCallback = new PlotDel(InitPlotCb);
                try
                {
                    this.Invoke(lblCallback, new object[] { });
                }
                catch (Exception ex)
                {
                }
            }
            else
            {
                InitPlot();
            }
        }

        /// <summary>
        /// Fills every slot with its own new BasicCplx(0, 0), so no element is left at its default
        /// value.
        /// </summary>
        private static BasicCplx[] CreateBasicCplxArray(int ArrayLength)
        {
            var tmparray = new BasicCplx[ArrayLength];
            for (int i = 0; i < ArrayLength; i++)
            {
                tmparray[i] = new BasicCplx(0, 0);
            }

            return tmparray;
        }
        #endregion

        #region //_________________________________________________________________ plot support

        /// <summary>
        /// Resets the zoom start and sets the point count back to NPOINT before recalculating the
        /// sampling period and rebuilding the plot. InitPlot sizes its arrays from PlotPointN, so
        /// this order matters.
        /// </summary>
        private void ReinitPlot()
        {
            StartPointZoom = 0;
            PlotPointN = NPOINT;
            CalculatePeriodSampling();

            InitPlotCb();

        }


        /// <summary>
        /// Rebuilds the plot for PlotPointN points, with x values 0..PlotPointN-1. The reference
        /// level, scale and reference position come from the per-unit settings chosen by
        /// GetTraceMeasId. The grid is redrawn and the data reset before the final refresh.
        /// </summary>
        private void InitPlot()
        {
            // asse x
            plotterPM.Xdata = new double[PlotPointN];
            plotterPM.Ydata = new double[PlotPointN];
            int j = GetTraceMeasId(TracePwrUnitsVector);

            for (int i = 0; i < PlotPointN; i++)
            {
                plotterPM.Xdata[i] = i;
            }

            // xinit
            plotterPM.XStart = 0;
            plotterPM.XStop = PlotPointN - 1;

            plotterPM.RefLevel = RefLevel[j].UiVal;
            plotterPM.PointPerDiv = PointPerDiv[j].UiVal;
            plotterPM.RefPosition = RefPosition[j].UiVal;

            plotterPM.DataFormat = TracePwrUnitsVector;

            plotterPM.RedrawGrid();
            plotterPM.InitData();
            plotterPM.Refresh();
        }

        /// <summary>
        /// Returns the bracketed unit label for dBm or mW; any other unit gives an empty string.
        /// </summary>
        private string GetTraceFormatUnit(TracePwrUnits units)
        {
            string formatDes = "";

            switch (units)
            {
                case TracePwrUnits.dBm:
                    formatDes = "[dBm]";
                    break;
                case TracePwrUnits.mWatt:
                    formatDes = "[mW]";
                    break;
            }

            return formatDes;
        }

        #endregion

        /// <summary>
        /// Makes all six buttons bold and removes any underline. Each new font is built from btn1's
        /// current font, so all buttons share btn1's family and size.
        /// </summary>
        private void ClearButtonUnderline()
        {
            btn1.Font1 = new Font(btn1.Font1, FontStyle.Bold);
            btn2.Font1 = new Font(btn1.Font1, FontStyle.Bold);
            btn3.Font1 = new Font(btn1.Font1, FontStyle.Bold);
            btn4.Font1 = new Font(btn1.Font1, FontStyle.Bold);
            btn5.Font1 = new Font(btn1.Font1, FontStyle.Bold);
            btn6.Font1 = new Font(btn1.Font1, FontStyle.Bold);
        }

        /// <summary>
        /// 0 enables all six buttons in black bold. 1 to 6 disable only that button and show it in
        /// gray italic. Any other value changes nothing.
        /// </summary>
        private void DimmedButton(int i)
        {
            switch (i)
            {
                case (0):
                    btn1.Enabled = true;
                    btn1.Font1 = new Font(btn1.Font1, FontStyle.Bold);
                    btn1.ForeColor = Color.Black;
                    btn2.Enabled = true;
                    btn2.Font1 = new Font(btn2.Font1, FontStyle.Bold);
                    btn2.ForeColor = Color.Black;
                    btn3.Enabled = true;
                    btn3.Font1 = new Font(btn1.Font1, FontStyle.Bold);
                    btn3.ForeColor = Color.Black;
                    btn4.Enabled = true;
                    btn4.Font1 = new Font(btn1.Font1, FontStyle.Bold);
                    btn4.ForeColor = Color.Black;
                    btn5.Enabled = true;
                    btn5.Font1 = new Font(btn1.Font1, FontStyle.Bold);
                    btn5.ForeColor = Color.Black;
                    btn6.Enabled = true;
                    btn6.Font1 = new Font(btn1.Font1, FontStyle.Bold);
                    btn6.ForeColor = Color.Black;
                    break;
                case (1):
                    btn1.Enabled = false;
                    btn1.Font1 = new Font(btn1.Font1, FontStyle.Italic);
                    btn1.ForeColor = Color.Gray;
                    break;
                case (2):
                    btn2.Enabled = false;
                    btn2.Font1 = new Font(btn2.Font1, FontStyle.Italic);
                    btn2.ForeColor = Color.Gray;
                    break;
                case (3):
                    btn3.Enabled = false;
                    btn3.Font1 = new Font(btn3.Font1, FontStyle.Italic);
                    btn3.ForeColor = Color.Gray;
                    break;
                case (4):
                    btn4.Enabled = false;
                    btn4.Font1 = new Font(btn4.Font1, FontStyle.Italic);
                    btn4.ForeColor = Color.Gray;
                    break;
                case (5):
                    btn5.Enabled = false;
                    btn5.Font1 = new Font(btn5.Font1, FontStyle.Italic);
                    btn5.ForeColor = Color.Gray;
                    break;
                case (6):
                    btn6.Enabled = false;
                    btn6.Font1 = new Font(btn6.Font1, FontStyle.Italic);
                    btn6.ForeColor = Color.Gray;
                    break;
            }
        }
        /// <summary>
        /// Underlines the chosen button (1–6) and sets the rest to plain bold; any other number
        /// leaves all buttons without underline. The fonts come from btn1's font, and the Font
        /// constructor replaces the style, so btn1's underline is not copied to the others.
        /// </summary>
        private void SetButtonUnderline(int buttonNumber)
        {
            // Put underline under selected button
            btn1.Font1 = (buttonNumber == 1) ? new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
            btn2.Font1 = (buttonNumber == 2) ? new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
            btn3.Font1 = (buttonNumber == 3) ? new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
            btn4.Font1 = (buttonNumber == 4) ? new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
            btn5.Font1 = (buttonNumber == 5) ? new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
            btn6.Font1 = (buttonNumber == 6) ? new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
        }
        /// <summary>
        /// Looks up the image by name in the VECTOR.Resource1 resources of the running assembly and
        /// sets it as the control's background. A name that is not found gives a null image, which
        /// clears the background.
        /// </summary>
        static void SetGuiItemBackImage(Control GuiItem, string ImgResName)
        {
            ResourceManager rm = new ResourceManager("VECTOR.Resource1", Assembly.GetExecutingAssembly());
            GuiItem.BackgroundImage = (Image)rm.GetObject(ImgResName);
        }
    }
}
