/*
 * Runs the analyser screen. The constructor builds per-trace and per-format scale tables, reads
 * device info and sets up frequency limits and save folders. A background VNA thread loops while
 * RunVnaThread is set. Each pass it compares every parameter's UiVal with its HwVal, rebuilds and
 * sends the sweep table when they differ, and sends any one-shot requests the UI flagged. It then
 * reads sweep data, converts each active trace into the plotter's arrays and refreshes the plot. A
 * knob thread turns encoder movement into CurrentMenu steps, and the callback helpers marshal
 * worker-thread calls onto the UI thread with Control.Invoke.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using PNA4500DllInterface;
using PNA4500EncoderInterface;

namespace VECTOR
{
    public partial class VnaForm
    {
        private enum MenuList { FREQ, POWER, TRACE, FORMAT, SCALE, MEASURE, MARKER_MAIN, MARKER_NORMAL_1, MARKER_NORMAL_2, MKLAYOUT1, MKLAYOUT2,
                                SETUP, SETUP2, SETUP3, CAL, CAL3T, MODE, UTILITY, SAVE, CW_DBG }
        /// <summary>
        /// Selects a trace's data source. Meas and Ref make GetTraceDataOffset read the raw blocks
        /// at 10n and 8n instead of the block for the trace's S-parameter.
        /// </summary>
        private enum TraceAdvOption { None = 0, Meas, Ref }

        /// <summary>
        /// Delegate shapes for re-entering these methods through Control.Invoke when a worker
        /// thread has to touch form controls.
        /// </summary>
        private delegate void SetLblVisibleDel(Label lbl, bool val);
        private delegate void SetLblTextDel(Label lbl, string txt);
        private delegate void PlotInitDel(bool ReInitAmplVector);
        private delegate void PlotDel();

        private string OperatorName;
        private string Site;

        /// <summary>
        /// Order matters here. DeviceInfoHw must be filled by CmdGetDeviceInfoHw before devDir is
        /// built, because the save and preset folders come from its Company and NameProduct fields.
        /// </summary>
        public VnaForm()
        {
            UseHW = true;
            DeviceInfoHw = new DeviceInfoHwClass();
            NewInstrumentModeId = 0;
            MinFreq = MinFreqVna;
            MaxFreq = MaxFreqVna;
            evt = new ManualResetEvent(false);
            NAME_CMD = "VnaWebCmd";
            NAME_RESP = "VnaWebResp";
            PlotWebPath = " ";
            PrevWebPlotFilename = "";
            StepKnobRatio = new DoubleParameter(10, 0, 1, 100, 1, 1, 1);
            // Each of these five arrays holds one slot per trace and is indexed by trace number
            // 0..3. InitPlot copies exactly four elements of four of them into the plotter.
            TraceStateVector = new TraceState[4];
            TraceMeasVector = new TraceMeas[4];
            TraceFormatVector = new TraceFormat[4];
            TraceDisplayModeVector = new TraceDisplayMode[4];
            TraceAdvOptionVector = new TraceAdvOption[4];
            // Divisions per grid step for each display format. PointPerDivPreset below selects a
            // table by format row, so the list order must match the format index: row 3 is Phase
            // and row 7 is SWR, as the overrides in the loop assume.
            PointPerDiv_Unassigned = new double[5] { 1, 2, 5, 10, 20 };
            PointPerDiv_LogMag = new double[5] { 1, 2, 5, 10, 20 };
            PointPerDiv_Smith = new double[4] { 3, 6, 9, 18 };
            PointPerDiv_Phase = new double[5] { 3, 6, 9, 18, 36 };
            PointPerDiv_Delay = new double[4] { 1, 2, 5, 10 };
            PointPerDiv_Polar = new double[4] { 3, 6, 9, 18 };
            PointPerDiv_LinMag = new double[4] { 1, 2, 5, 10 };
            PointPerDiv_SWR = new double[8] { 0.1, .2, .5, 1, 2, 5, 10, 20 };
            PointPerDivPreset = new List<double[]> { PointPerDiv_Unassigned, PointPerDiv_LogMag, PointPerDiv_Smith, PointPerDiv_Phase,
                                                     PointPerDiv_Delay, PointPerDiv_Polar, PointPerDiv_LinMag, PointPerDiv_SWR };
            // Two-dimensional [format row, trace] tables. The loop reads PointPerDivPreset[f] for
            // every row and also writes row 7, so TRACE_FORMAT_NUMBER has to equal the eight
            // presets listed above.
            PointPerDivIdx = new IntParameter[TRACE_FORMAT_NUMBER, TRACE_NUMBER];
            RefLevel = new DoubleParameter[TRACE_FORMAT_NUMBER, TRACE_NUMBER];
            RefPosition = new DoubleParameter[TRACE_FORMAT_NUMBER, TRACE_NUMBER];
            for (int i = 0; i < TRACE_NUMBER; i++)
            {
                for (int f = 0; f < TRACE_FORMAT_NUMBER; f++)
                {
                    // The index limit comes from each format's own preset length. For example it
                    // is 7 for the eight-entry SWR table and 4 for the five-entry LogMag table, so
                    // PointPerDivPreset[measId][idx] in InitPlot stays inside that table.
                    PointPerDivIdx[f, i] = new IntParameter(3, 3, 1, PointPerDivPreset[f].Length - 1, 0, 1, 1);
                    RefLevel[f, i] = new DoubleParameter(0, 0, 10, RefLevelDbMax, RefLevelDbMin, 10, 0.1);
                    RefPosition[f, i] = new DoubleParameter(RefPositionDefault, RefPositionDefault, 1, RefPositionMax, RefPositionMin, 1, 1);
                }
                // These SWR and Phase overrides must come after the inner loop, which would
                // otherwise overwrite them with the dB defaults.
                PointPerDivIdx[7, i].UiVal = PointPerDivIdx_SWR_Default;
                RefLevel[3, i] = new DoubleParameter(0, 0, 10, RefLevelDegMax, RefLevelDegMin, 10, 0.1);
                RefLevel[7, i] = new DoubleParameter(0, 0, 1, RefLevelSwrMax, RefLevelSwrMin, 10, 0.1);
            }
            // Step presets for the four frequency parameters. They are in the same unit as those
            // parameters, which InitPlot labels MHz, and they start at MinimumSpan.
            FreqIncrStepPresets = new double[28] { MinimumSpan, 0.000002, 0.000005, 0.00001, 0.00002, 0.00005, 0.0001, 0.0002, 0.0005, 0.001, 0.002, 0.005, 0.01, 0.02, 0.05, 0.1, 0.2, 0.5, 1, 2, 5, 10, 20, 50, 100, 200, 500, 1000 };
            // SweepPointNumberIdx starts at 1, so the initial point count is the
            // SweepPointNDefault entry.
            SweepPointNumberPreset = new int[4] { 201, SweepPointNDefault, 801, 1001 };
            // FilterBwPreset (in Hz) and FilterBwPresetStr are parallel arrays read with the same
            // BwFilterIdx, so they must keep equal length and order.
            FilterBwPreset = new int[17] { 100, 200, 300, 500, 700, 1000, 1500, 2000, 3000, 5000, 7000, 10000, 20000, 50000, 75000, 100000, 150000 };
            FilterBwPresetStr = new string[17] { "100Hz", "200Hz", "300Hz", "500Hz", "700Hz", "1kHz", "1.5kHz", "2kHz", "3kHz", "5kHz", "7kHz", "10kHz", "20kHz", "50kHz", "75kHz", "100kHz", "150kHz" };
            BwFilterIdx = new IntParameter(BwFilterIdxDefault, 0, 1, FilterBwPreset.Length - 1, 0, 1, 1);
            // This stays empty until GetMinMeasTime asks the device for one value per bandwidth
            // preset.
            MinMeasTimeVector = new int[0];
            IdBattery = -1;
            OperatorName = "name";
            Site = "site";
            markers = new Marker[TRACE_NUMBER, MARKER_PER_TRACE];
            CoupledMarkers = new IntParameter(0, 0, 1, 1, 0, 1, 1);
            // Power and attenuation are tied by Power = Power at 0 dB − Attenuation, as InitPlot
            // recomputes it. For example, 5 dBm at 0 dB with 40 dB of attenuation gives a power
            // range of −35..5 dBm.
            OutputPowerAttenuation = new IntParameter(0, -1, 1, DEFAULT_MAX_OUTPUT_POWER_ATTENUATION, 0, 10, 1);
            OutputPower = new IntParameter(DEFAULT_OUTPUT_POWER, -1, 1, DEFAULT_MAX_OUTPUT_POWER_AT0dB, DEFAULT_MAX_OUTPUT_POWER_AT0dB - DEFAULT_MAX_OUTPUT_POWER_ATTENUATION, 10, 1);
            OutputPowerAtAttenuation0dB = DEFAULT_MAX_OUTPUT_POWER_AT0dB;
            MaxOutputPowerAttenuation = DEFAULT_MAX_OUTPUT_POWER_ATTENUATION;
            UserCalS11 = new UserCalibration();
            UserCalS21 = new UserCalibration();
            UIRefreshTime = new IntParameter(1, 1, 1, 10000, 1, 100, 1);
            SettingFilePath = "Settings.xml";
            CalibrationS11Enabled = true;
            CalibrationS21Enabled = true;
            // Filled by CmdGetCalibDiscFrequencies when the VNA thread starts. While it is empty,
            // calibration-mode tables get no extra points.
            CalibDiscFrequencies = new uint[0];
            UIAlcCalibrationPoint = new AlcCalibrationPoint();
            HWAlcCalibrationPoint = new AlcCalibrationPoint();
            // Replaced with a fresh array by FillTrace for the selected trace. Readers keep
            // whatever array they already hold.
            GlobalMeasData = new float[0];
            InitializeComponent();

            CmdGetDeviceInfoHw(ref DeviceInfoHw);

            StartFrequency = new DoubleParameter(StartFrequencyDefault, 0, 0.1, MaxFreqVna, MinFreqVna, FreqIncrStepPresets);
            StopFrequency = new DoubleParameter(StopFrequencyDefault, 0, 0.1, MaxFreqVna, MinFreqVna, FreqIncrStepPresets);
            CenterFrequency = new DoubleParameter(CenterFrequencyDefault, 0, 0.1, MaxFreqVna, MinFreqVna, FreqIncrStepPresets);
            FrequencySpan = new DoubleParameter(FrequencySpanDefault, 0, 0.1, MaxFreqVna - MinFreqVna, MinimumSpan, FreqIncrStepPresets);
            SweepTime = new IntParameter(SweepTimeDefault, SweepTimeDefault, 1, SweepTimeMax, SweepTimeMin, 100, 1);
            MeasPointTime = new IntParameter(MeasPointTimeDefault, MeasPointTimeDefault, 10, 1000000, 1, 100000, 1);
            SweepPointN = new IntParameter(SweepPointNDefault, 0, 1, SweepPointNMax, SweepPointNMin, 1, 1);
            SweepPointNumberIdx = new IntParameter(1, 0, 1, SweepPointNumberPreset.Length - 1, 0, 1, 1);
            CwStopPointIdx = new UshortParameter(50, 0, 1, 1000, 0, 100, 1);
            // Save and preset folders sit under the user's Documents folder, then company, then
            // product. Path.Combine throws if either device name is null.
            string devDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), DeviceInfoHw.Company, DeviceInfoHw.NameProduct);
            DefaultPrintScreenDir = Path.Combine(devDir, "Saves", "Printscreen");
            DefaultTraceDir = Path.Combine(devDir, "Saves", "Trace");
            DefaultReportDir = Path.Combine(devDir, "Saves", "Report");
            PrintScreenDir = DefaultPrintScreenDir;
            TraceDir = DefaultTraceDir;
            ReportDir = DefaultReportDir;
            DefaultPresetDir = Path.Combine(devDir, "Presets");
            LoadLogo();
        }

        #region Vna Thread
        /// <summary>
        /// RunVnaThread is set before Start so the loop's first check sees true.
        /// </summary>
        private void StartVnaThread()
        {
            VnaThread = new Thread(VnaThreadLoop);
            RunVnaThread = true;
            VnaThread.Start();
        }

        /// <summary>
        /// Clears the run flag, gives the loop up to 100 ms to finish its current pass, then aborts
        /// it. A pass can sleep for as long as UIRefreshTime, which allows values up to 10000.
        /// </summary>
        private void StopVnaThread()
        {
            if (VnaThread != null)
            {
                RunVnaThread = false;
                if (VnaThread.IsAlive)
                {
                    VnaThread.Join(100);
                    VnaThread.Abort();
                }
            }
        }

        /// <summary>
        /// Each pass must run in this order: rebuild the table, snap markers, sync parameters and
        /// send the table, send one-shot commands, read the data, fill the traces, then refresh.
        /// The flags the UI sets are cleared here only after their command has been sent, so each
        /// request goes out once.
        /// </summary>
        private void VnaThreadLoop()
        {
            int status = 0, lastMeasIdx = 0, measCount = 0;
            float[] SweepDatas = new float[0];

            FreqTable = GenerateFreqTable();
            CmdGetCalibDiscFreq();

            while (RunVnaThread)
            {
                // These comparisons have to run before UpdateHwVariables, which makes every pair
                // equal. Start, stop, point count or a calibration-mode change alters the table's
                // points, so it is rebuilt from the UI values.
                if (StartFrequency.HwVal != StartFrequency.UiVal ||
                    StopFrequency.HwVal != StopFrequency.UiVal ||
                    SweepPointN.HwVal != SweepPointN.UiVal ||
                    HWCalibMode != UICalibMode)
                {
                    FreqTable = GenerateFreqTable();
                }
                // In calibration mode the table is left as generated, so marker frequencies cannot
                // replace the inserted discontinuity points.
                if (!UICalibMode)
                    CheckFreqTablePoints(ref FreqTable);

                if (CheckHwVariables())
                {
                    // This is re-tested because only start, stop and point count change the
                    // calibrated range. A bandwidth or power change alone skips UpdateCalStatus
                    // but still resends the table.
                    if (StartFrequency.HwVal != StartFrequency.UiVal ||
                        StopFrequency.HwVal != StopFrequency.UiVal ||
                        SweepPointN.HwVal != SweepPointN.UiVal)
                        UpdateCalStatus(StartFrequency.UiVal, StopFrequency.UiVal, SweepPointN.UiVal);
                    UpdateHwVariables();
                    CmdSendSweepTable(FreqTable);
                }

                // CmdStartCalib zeroes the parameter it is passed, so CalStartParamS11 and
                // CalStartParamS21 are cleared as well as the flags.
                if (StartCalFlagS11)
                {
                    CmdStartCalib(ref CalStartParamS11);
                    StartCalFlagS11 = false;
                }
                if (StartCalFlagS21)
                {
                    CmdStartCalib(ref CalStartParamS21);
                    StartCalFlagS21 = false;
                }
                if (SetMeasFlag)
                {
                    CmdSendSetMeas();
                    SetMeasFlag = false;
                }
                // The HW side takes a copy of the UI point before sending, so it records what the
                // device was last given.
                if (UIAlcCalibrationPoint != HWAlcCalibrationPoint)
                {
                    HWAlcCalibrationPoint = new AlcCalibrationPoint(UIAlcCalibrationPoint);
                    CmdSetFreqAndLevel(UIAlcCalibrationPoint);
                }

                // Trace data is only handled after a successful read that returned samples.
                // Without hardware CmdReadSweepData returns −1, so this block is skipped and only
                // the refresh runs.
                if (CmdReadSweepData(ref status, ref lastMeasIdx, ref measCount, ref SweepDatas) >= 0 && measCount > 0)
                {
                    // n is the current table length, which in calibration mode can exceed
                    // SweepPointN. Every data block is 2n floats.
                    int n = FreqTable.Length;
                    for (int t = 0; t < TRACE_NUMBER; t++)
                    {
                        if (TraceStateVector[t] == TraceState.ON)
                        {
                            try
                            {
                                FillTrace(t, SweepDatas, GetTraceDataOffset(t, n), n);
                                SetMksInMainLoop(t, IsCoupledMks());
                            }
                            catch
                            {
                                // trace re-initialised by the UI meanwhile
                            }
                        }
                    }
                    // The overload label is shown while either overload bit is set in the status
                    // word.
                    SetLblVisibleCb(lblOvl, (status & (VNA_STATUS_OVERLOAD_R | VNA_STATUS_OVERLOAD_M)) != 0);

                    // On calibration end the device flag is cleared and UICalibMode goes false. On
                    // the next pass HWCalibMode ≠ UICalibMode, which rebuilds the table without
                    // discontinuity points and resends it.
                    if ((status & VNA_STATUS_CAL_TERM_FLG) != 0)
                    {
                        CmdResetStatus(VNA_STATUS_CAL_TERM_FLG);
                        SetLblVisibleCb(lblCalibration, false);
                        UICalibMode = false;
                    }
                    if (SaveDataToReferenceFlg)
                    {
                        // TraceSelected is 1-based, while trace arrays are 0-based.
                        SaveDataToReferenceTrace(TraceSelected - 1);
                        SaveDataToReferenceFlg = false;
                    }
                    if (ResetReferenceFlg)
                    {
                        ResetReferenceFlg = false;
                    }
                }
                // The plot is refreshed on every pass, even when no data arrived. The sleep then
                // sets the loop period in milliseconds.
                RefreshPlotCb();
                Thread.Sleep(UIRefreshTime.UiVal);
            }
        }

        /// <summary>
        /// Gives the float index where a trace's (magnitude, phase) pairs begin. Blocks of 2n
        /// floats lie in the order S11, S21, S22, S12, Ref, Meas. For example, with n = 201, S22
        /// starts at 804 and Meas at 2010. An advanced option overrides the S-parameter choice, and
        /// any unlisted value reads from 0.
        /// </summary>
        private int GetTraceDataOffset(int t, int n)
        {
            switch (TraceAdvOptionVector[t])
            {
                case TraceAdvOption.Ref: return 8 * n;
                case TraceAdvOption.Meas: return 10 * n;
            }
            switch (TraceMeasVector[t])
            {
                case TraceMeas.S21: return 2 * n;
                case TraceMeas.S22: return 4 * n;
                case TraceMeas.S12: return 6 * n;
            }
            return 0;
        }

        // One trace of the sweep: (linear magnitude, phase) pairs from offset, in the trace's format and display mode
        private void FillTrace(int t, float[] data, int offset, int n)
        {
            BasicCplx[] y = plotter1.YdataList[t];
            BasicCplx[] r = plotter1.YrefList[t];
            TraceDisplayMode mode = TraceDisplayModeVector[t];
            // Reference and difference modes need a reference as long as the data array. When it
            // is missing or sized for an older table, one is captured first. r is then fetched
            // again so the loop uses what that call left in the list.
            if (mode != TraceDisplayMode.Data && (r == null || r.Length != y.Length))
            {
                SaveDataToReferenceTrace(t);
                r = plotter1.YrefList[t];
            }
            // Only the selected trace's raw pairs are published, and not while the save-trace path
            // has its busy flag set. The VNA flag marks the swap while it happens. A new array is
            // built and then assigned, so a reader never sees a half-filled one.
            if (t == TraceSelected - 1 && !flagGlobalMeasBusy_SaveTrace)
            {
                flagGlobalMeasBusy_VnaThread = true;
                float[] raw = new float[2 * n];
                Array.Copy(data, offset, raw, 0, raw.Length);
                GlobalMeasData = raw;
                flagGlobalMeasBusy_VnaThread = false;
            }
            // The loop is bounded by both n and y.Length. That way a table that changed size since
            // InitPlot cannot write past the plot array.
            for (int i = 0; i < n && i < y.Length; i++)
            {
                float mag = data[offset + 2 * i], phase = data[offset + 2 * i + 1];
                // Smith fills both parts of the value. Phase converts radians to degrees, SWR uses
                // the linear magnitude, and every other format (LogMag, Delay and so on) gets log
                // magnitude with Imag left untouched.
                switch (TraceFormatVector[t])
                {
                    case TraceFormat.Smith:
                        BasicCplx g = ToSmithChartFormat(mag, phase);
                        y[i].Real = g.Real;
                        y[i].Imag = g.Imag;
                        break;
                    case TraceFormat.Phase:
                        y[i].Real = RadianToDegree(phase);
                        break;
                    case TraceFormat.SWR:
                        y[i].Real = ToVSWR(mag);
                        break;
                    default:
                        y[i].Real = ToLogMag(mag);
                        break;
                }
                // Reference mode shows the stored reference in place of the live data. Difference
                // mode subtracts the real part, and the imaginary part only for Smith, the one
                // format that writes Imag.
                if (mode == TraceDisplayMode.Reference)
                {
                    y[i].Real = r[i].Real;
                    y[i].Imag = r[i].Imag;
                }
                else if (mode == TraceDisplayMode.DataMinusReference)
                {
                    y[i].Real -= r[i].Real;
                    if (TraceFormatVector[t] == TraceFormat.Smith)
                        y[i].Imag -= r[i].Imag;
                }
            }
        }

        /// <summary>
        /// Returns true when any synced parameter differs between UI and hardware, when calibration
        /// mode changed, or when a completed calibration forced a resend. UpdateHwVariables must
        /// copy exactly the same set, or the loop would resend forever or miss a change.
        /// </summary>
        private bool CheckHwVariables()
        {
            return StartFrequency.HwVal != StartFrequency.UiVal ||
                StopFrequency.HwVal != StopFrequency.UiVal ||
                CenterFrequency.HwVal != CenterFrequency.UiVal ||
                FrequencySpan.HwVal != FrequencySpan.UiVal ||
                CwStopPointIdx.HwVal != CwStopPointIdx.UiVal ||
                SweepPointN.HwVal != SweepPointN.UiVal ||
                BwFilterIdx.HwVal != BwFilterIdx.UiVal ||
                MeasPointTime.HwVal != MeasPointTime.UiVal ||
                SweepTime.HwVal != SweepTime.UiVal ||
                OutputPowerAttenuation.HwVal != OutputPowerAttenuation.UiVal ||
                HWCalibMode != UICalibMode ||
                ForceSendSweepTable;
        }

        /// <summary>
        /// Marks the current UI values as sent and clears the forced-resend flag. It is called just
        /// before CmdSendSweepTable.
        /// </summary>
        private void UpdateHwVariables()
        {
            StartFrequency.HwVal = StartFrequency.UiVal;
            StopFrequency.HwVal = StopFrequency.UiVal;
            CenterFrequency.HwVal = CenterFrequency.UiVal;
            FrequencySpan.HwVal = FrequencySpan.UiVal;
            CwStopPointIdx.HwVal = CwStopPointIdx.UiVal;
            SweepPointN.HwVal = SweepPointN.UiVal;
            BwFilterIdx.HwVal = BwFilterIdx.UiVal;
            MeasPointTime.HwVal = MeasPointTime.UiVal;
            SweepTime.HwVal = SweepTime.UiVal;
            OutputPowerAttenuation.HwVal = OutputPowerAttenuation.UiVal;
            HWCalibMode = UICalibMode;
            ForceSendSweepTable = false;
        }

        private uint[] GenerateFreqTable()
        {
            return GenerateFreqTable(StartFrequency.UiVal, StopFrequency.UiVal, SweepPointN.UiVal);
        }

        private uint[] GenerateFreqTableFromFile()
        {
            return GenerateFreqTable(StartFrequencyFromFile, StopFrequencyFromFile, (int)numberOfPointsFromFile);
        }

        // Linear table; in calibration mode the band-switch discontinuities are added (disc - 1 and disc)
        private uint[] GenerateFreqTable(double start, double stop, int points)
        {
            uint[] fa = new uint[points];
            double freq_step = (stop - start) / (points - 1) * freqDivisor;
            for (int i = 0; i < points - 1; i++)
            {
                fa[i] = Convert.ToUInt32(start * freqDivisor + i * freq_step);
            }
            // The last point is taken straight from stop, so accumulated rounding in the step
            // cannot leave the table's end short of stop.
            fa[points - 1] = Convert.ToUInt32(stop * freqDivisor);
            if (!UICalibMode)
                return fa;

            List<uint> tmp = new List<uint>(fa);
            // Each discontinuity lying strictly inside the sweep adds both f − 1 and f, skipping
            // values already present. Sorting restores ascending order, and the result can be
            // longer than points.
            foreach (uint f in CalibDiscFrequencies)
            {
                uint disc = f - 1;
                if (fa[0] < disc && fa[points - 1] > f)
                {
                    if (!tmp.Contains(disc)) tmp.Add(disc);
                    if (!tmp.Contains(f)) tmp.Add(f);
                }
            }
            tmp.Sort();
            return tmp.ToArray();
        }

        /// <summary>
        /// Moves the nearest table point onto each enabled marker of every active trace. The marker
        /// frequency is converted to device units. FindMkIdx gives the index and says whether that
        /// entry should become the marker's exact frequency, and the index is stored in the marker.
        /// The table is edited in place through ref, so the VNA loop's FreqTable keeps these points
        /// until it is rebuilt.
        /// </summary>
        private void CheckFreqTablePoints(ref uint[] inFreqTable)
        {
            bool MkChanged = false;
            for (int i = 0; i < TRACE_NUMBER; i++)
            {
                if (TraceStateVector[i] == TraceState.ON)
                {
                    for (int j = 0; j < MARKER_PER_TRACE; j++)
                    {
                        if (markers[i, j].Enabled)
                        {
                            bool outNewPointFreq = false;
                            uint mkHz = Convert.ToUInt32(markers[i, j].AbscissaValue * freqDivisor);
                            int idx = FindMkIdx(mkHz, inFreqTable, inFreqTable.Length, ref outNewPointFreq);
                            if (outNewPointFreq)
                            {
                                inFreqTable[idx] = mkHz;
                            }
                            markers[i, j].FreqVectorIdx.UiVal = idx;
                            MkChanged = MkChanged || outNewPointFreq;
                        }
                    }
                }
            }
            if (MkChanged)
            {
                // When any point moved, the plotter's frequency axis and its start and stop are
                // updated. The copy is limited to the shorter array.
                Array.Copy(inFreqTable, plotter1.FrequencyVector, Math.Min(inFreqTable.Length, plotter1.FrequencyVector.Length));
                plotter1.FreqStart = inFreqTable[0];
                plotter1.FreqStop = inFreqTable[inFreqTable.Length - 1];
            }
        }
        #endregion

        #region VNA CMDs
        /// <summary>
        /// Sends an 8-byte payload holding the freshly recomputed MeasurementConfig and then
        /// TracesStatus. BitConverter writes them in machine byte order. A negative library result
        /// becomes −1, and without hardware nothing is sent and 0 is returned.
        /// </summary>
        private int CmdSendSetMeas()
        {
            int dataLen = 8;
            UpdateMeasStatus();
            UpdateTracesStatus();
            byte[] data = new byte[dataLen];
            Array.Copy(BitConverter.GetBytes(MeasurementConfig), 0, data, 0, 4);
            Array.Copy(BitConverter.GetBytes(TracesStatus), 0, data, 4, 4);
            if (UseHW)
                return PNA4500DllInterfaceClass.DecodeCmdVNALib(CMD_SET_MEAS, ref data, ref dataLen) < 0 ? -1 : 0;
            return 0;
        }

        /// <summary>
        /// The payload is seven 4-byte ints (28 bytes), one calibration-status byte, a 4-byte point
        /// count, then 4 bytes per frequency: 33 + 4n. For example, 201 points make 837 bytes. The
        /// bandwidth is sent as its Hz value, not as the preset index.
        /// </summary>
        private int CmdSendSweepTable(uint[] inFreqTable)
        {
            int dataLen = 33 + 4 * inFreqTable.Length;
            int idx = 0;
            UpdateMeasStatus();
            UpdateTracesStatus();
            byte[] data = new byte[dataLen];
            Array.Copy(BitConverter.GetBytes(MeasurementConfig), 0, data, idx, 4); idx += 4;
            Array.Copy(BitConverter.GetBytes(TracesStatus), 0, data, idx, 4); idx += 4;
            Array.Copy(BitConverter.GetBytes(SweepTime.UiVal), 0, data, idx, 4); idx += 4;
            Array.Copy(BitConverter.GetBytes(MeasPointTime.UiVal), 0, data, idx, 4); idx += 4;
            Array.Copy(BitConverter.GetBytes(OutputPowerAttenuation.UiVal), 0, data, idx, 4); idx += 4;
            Array.Copy(BitConverter.GetBytes(OutputPower.UiVal), 0, data, idx, 4); idx += 4;
            Array.Copy(BitConverter.GetBytes(FilterBwPreset[BwFilterIdx.UiVal]), 0, data, idx, 4); idx += 4;
            data[idx] = CalcCalStatusByte(); idx += 1;
            Array.Copy(BitConverter.GetBytes(inFreqTable.Length), 0, data, idx, 4); idx += 4;
            for (int i = 0; i < inFreqTable.Length; i++)
            {
                Array.Copy(BitConverter.GetBytes(inFreqTable[i]), 0, data, idx, 4); idx += 4;
            }
            if (UseHW)
                return PNA4500DllInterfaceClass.DecodeCmdVNALib(CMD_SWEEP_TABLE, ref data, ref dataLen) < 0 ? -1 : 0;
            return 0;
        }

        /// <summary>
        /// The library replaces the 1-byte buffer with its reply, which holds status, last index
        /// and count as ints, followed by MeasCount float pairs. MeasData is reallocated on each
        /// call to 2 × MeasCount floats. The ref arguments are untouched when the call fails.
        /// </summary>
        private int CmdReadSweepData(ref int VnaStatus, ref int LastMeasidx, ref int MeasCount, ref float[] MeasData)
        {
            byte[] data = new byte[1];
            int len = 1;
            if (!UseHW)
                return -1;
            if (PNA4500DllInterfaceClass.DecodeCmdVNALib(CMD_RECV_DATA, ref data, ref len) < 0)
                return -1;
            int idx = 0;
            VnaStatus = BitConverter.ToInt32(data, idx); idx += 4;
            LastMeasidx = BitConverter.ToInt32(data, idx); idx += 4;
            MeasCount = BitConverter.ToInt32(data, idx); idx += 4;
            MeasData = new float[MeasCount * 2];
            Buffer.BlockCopy(data, idx, MeasData, 0, MeasData.Length * 4);
            return 0;
        }

        /// <summary>
        /// The low two bits of the parameter select the command. When they report a finished
        /// calibration, a sweep-table resend is forced so the new calibration-status byte reaches
        /// the device, even if the call failed. The caller's variable is zeroed either way.
        /// </summary>
        private int CmdStartCalib(ref int StartCalParam)
        {
            int retVal = 0;
            byte[] data = BitConverter.GetBytes(StartCalParam);
            int len = data.Length;
            if (UseHW && PNA4500DllInterfaceClass.DecodeCmdVNALib(CMD_START_CAL, ref data, ref len) < 0)
                retVal = -1;
            if ((StartCalParam & 3) == CAL_DONE || (StartCalParam & 3) == CAL_DONE_FACTORY)
                ForceSendSweepTable = true;
            StartCalParam = 0;
            return retVal;
        }

        /// <summary>
        /// Sends the bit mask of status flags to clear on the device. The VNA loop uses it for the
        /// calibration-terminated bit.
        /// </summary>
        private int CmdResetStatus(int Mask)
        {
            byte[] data = BitConverter.GetBytes(Mask);
            int len = data.Length;
            if (UseHW && PNA4500DllInterfaceClass.DecodeCmdVNALib(CMD_RESET_FLG_CAL_TERM, ref data, ref len) < 0)
                return -1;
            return 0;
        }

        /// <summary>
        /// Sends one bandwidth in Hz and reads back the minimum measuring time as a uint from the
        /// reply. Unlike the other commands, it calls the library regardless of UseHW.
        /// </summary>
        private int CmdGetMinMeasTime(int BwPresetIdx, out uint MinMeasTime)
        {
            byte[] data = BitConverter.GetBytes(FilterBwPreset[BwPresetIdx]);
            int len = data.Length;
            MinMeasTime = 0;
            if (PNA4500DllInterfaceClass.DecodeCmdVNALib(CMD_GET_MIN_MEAS_TIME, ref data, ref len) < 0)
                return -1;
            MinMeasTime = BitConverter.ToUInt32(data, 0);
            return 0;
        }

        /// <summary>
        /// Sizes the vector to the bandwidth presets and queries each one in turn. Any entry whose
        /// query fails stays 0.
        /// </summary>
        private void GetMinMeasTime()
        {
            MinMeasTimeVector = new int[FilterBwPreset.Length];
            uint getVal;
            for (int i = 0; i < FilterBwPreset.Length; i++)
            {
                if (CmdGetMinMeasTime(i, out getVal) == 0)
                    MinMeasTimeVector[i] = (int)getVal;
            }
        }

        /// <summary>
        /// The 9-byte payload is the calibration type byte, then 4 bytes of frequency at offset 1,
        /// 2 bytes of DDS at 5 and 2 bytes of DAC at 7.
        /// </summary>
        private int CmdSetFreqAndLevel(AlcCalibrationPoint CalPoint)
        {
            byte[] data = new byte[9];
            int len = data.Length;
            data[0] = CalPoint.CalibrationType;
            Array.Copy(BitConverter.GetBytes(CalPoint.Frequency), 0, data, 1, 4);
            Array.Copy(BitConverter.GetBytes(CalPoint.DDS), 0, data, 5, 2);
            Array.Copy(BitConverter.GetBytes(CalPoint.DAC), 0, data, 7, 2);
            if (UseHW && PNA4500DllInterfaceClass.DecodeCmdVNALib(CMD_SET_FREQ_AND_LEVEL, ref data, ref len) < 0)
                return -1;
            return 0;
        }

        /// <summary>
        /// The list is cleared first, so a failed or skipped query leaves it empty and
        /// GenerateFreqTable adds no points. The reply is an int count followed by that many 8-byte
        /// values. Convert.ToUInt32 throws if any value exceeds the uint range.
        /// </summary>
        private int CmdGetCalibDiscFreq()
        {
            byte[] data = new byte[0];
            int len = 0;
            CalibDiscFrequencies = new uint[0];
            if (!UseHW || PNA4500DllInterfaceClass.DecodeCmdVNALib(VNA_CMD_GET_CALIB_DISC_FREQ, ref data, ref len) < 0)
                return -1;
            int size = BitConverter.ToInt32(data, 0);
            CalibDiscFrequencies = new uint[size];
            for (int i = 0; i < size; i++)
                CalibDiscFrequencies[i] = Convert.ToUInt32(BitConverter.ToUInt64(data, 4 + 8 * i));
            return 0;
        }

        /// <summary>
        /// Reads the 0 dB output level and the maximum attenuation, then resets the power and
        /// attenuation limits to match. Power is reassigned to itself so its setter runs against
        /// the new limits, and attenuation is recomputed from it. For example, 5 dBm at 0 dB with
        /// power −10 gives 15 dB.
        /// </summary>
        private int CmdGetOutputPowerParam()
        {
            byte[] data = new byte[0];
            int len = 0;
            if (!UseHW || PNA4500DllInterfaceClass.DecodeCmdVNALib(VNA_CMD_GET_OUTPUT_LEVEL_PARAM, ref data, ref len) < 0)
                return -1;
            OutputPowerAtAttenuation0dB = BitConverter.ToInt32(data, 0);
            MaxOutputPowerAttenuation = BitConverter.ToInt32(data, 4);
            OutputPowerAttenuation.MaxVal = MaxOutputPowerAttenuation;
            OutputPower.MaxVal = OutputPowerAtAttenuation0dB;
            OutputPower.MinVal = OutputPowerAtAttenuation0dB - MaxOutputPowerAttenuation;
            OutputPower.UiVal = OutputPower.UiVal;
            OutputPowerAttenuation.UiVal = OutputPowerAtAttenuation0dB - OutputPower.UiVal;
            return 0;
        }

        /// <summary>
        /// DeviceInfoHw is only filled when the library call returns 0. Otherwise the error code is
        /// returned and the object is left as it was.
        /// </summary>
        private int CmdGetDeviceInfoHw(ref DeviceInfoHwClass device)
        {
            byte[] data = new byte[0];
            int len = 0;
            int ret = PNA4500DllInterfaceClass.DecodeCmdVNALib(VNA_CMD_GET_INFO_DEV, ref data, ref len);
            if (ret == 0)
                ret = device.InitializeDeviceInfoHw(data, len);
            return ret;
        }
        #endregion

        #region Knob thread
        /// <summary>
        /// No thread is started unless the encoder is already known to be connected.
        /// </summary>
        private void StartKnobThread()
        {
            if (KnobConnected)
            {
                KnobThread = new Thread(KnobThreadLoop);
                RunKnobThread = true;
                KnobThread.Start();
            }
        }

        private void StopKnobThread()
        {
            if (KnobThread != null)
            {
                RunKnobThread = false;
                if (KnobThread.IsAlive)
                {
                    KnobThread.Join(100);
                    KnobThread.Abort();
                }
            }
        }

        /// <summary>
        /// Polls the encoder every 100 ms, and a failed read marks it disconnected and ends the
        /// loop. The first reading sets the baseline. Raw counts are divided by four with integer
        /// division, so moves of under four counts build up until they register. For example, going
        /// from 0 to 9 gives a diff of 2, and the extra count is dropped when prev becomes 9. With
        /// a ratio of 10, the menu receives 0.2.
        /// </summary>
        private void KnobThreadLoop()
        {
            int prevKnobValue = 0, knobValue = 0, buttonVal = 0;
            bool firstRead = true;
            while (RunKnobThread)
            {
                if (PNA4500EncoderInterfaceClass.ReadKnob(ref knobValue, ref buttonVal) < 0)
                {
                    KnobConnected = false;
                    RunKnobThread = false;
                    break;
                }
                if (firstRead)
                {
                    prevKnobValue = knobValue;
                    firstRead = false;
                }
                int diff = (knobValue - prevKnobValue) / 4;
                if (diff != 0)
                {
                    prevKnobValue = knobValue;
                    CurrentMenu.KnobFunction(diff > 0 ? IncrDirection.Up : IncrDirection.Down, Math.Abs(diff) / StepKnobRatio.UiVal);
                }
                Thread.Sleep(100);
            }
        }
        #endregion

        #region Callbacks
        /// <summary>
        /// Invoke runs the refresh on the UI thread and blocks the VNA thread until it finishes.
        /// Invoke failures are swallowed so the worker loop keeps running.
        /// </summary>
        private void RefreshPlotCb()
        {
            if (plotter1.InvokeRequired)
            {
                try { plotter1.Invoke(new PlotDel(RefreshPlotCb)); }
                catch (Exception) { }
            }
            else
            {
                plotter1.Refresh();
            }
        }

        /// <summary>
        /// Same marshalling pattern as RefreshPlotCb, passing the flag through to InitPlot.
        /// </summary>
        private void InitPlotCb(bool ReInitAmplVector)
        {
            if (plotter1.InvokeRequired)
            {
                try { plotter1.Invoke(new PlotInitDel(InitPlotCb), new object[] { ReInitAmplVector }); }
                catch (Exception) { }
            }
            else
            {
                InitPlot(ReInitAmplVector);
            }
        }

        /// <summary>
        /// Uses btn1 to decide whether the caller is on the UI thread, then runs the menu loader
        /// there with val.
        /// </summary>
        private void InvokeMenu(LoadMenuDelegate menu, int val)
        {
            if (btn1.InvokeRequired)
            {
                try { btn1.Invoke(menu, new object[] { val }); }
                catch (Exception) { }
            }
            else
            {
                menu(val);
            }
        }

        private void LoadMenuSetupCb(int val) { InvokeMenu(LoadMenuSetup, val); }
        private void LoadMenuSetup2Cb(int val) { InvokeMenu(LoadMenuSetup2, val); }
        private void LoadMenuPowerCb(int val) { InvokeMenu(LoadMenuPower, val); }
        private void LoadMenuFreqCb(int val) { InvokeMenu(LoadMenuFreq, val); }
        private void LoadScaleMenuCb(int val) { InvokeMenu(LoadMenuScale, val); }
        private void LoadMenuCwCb(int val) { InvokeMenu(v => LoadMenuCw(v), val); }
        private void LoadMkMenuCb(int val) { InvokeMenu(LoadMenuSingleMarker, val); }
        /// <summary>
        /// val is ignored. The marker frequency is shown and focus moves to the parameter edit box.
        /// </summary>
        private void LoadMkSelFreqCb(int val)
        {
            InvokeMenu(v => { DisplaySelMarkerFreq(); ActiveControl = txtParamEdit; }, val);
        }
        #endregion

        #region Plot
        /// <summary>
        /// Every slot gets its own zero value, so FillTrace can write Real and Imag in place.
        /// </summary>
        private static BasicCplx[] CreateBasicCplxArray(int ArrayLength)
        {
            BasicCplx[] ret = new BasicCplx[ArrayLength];
            for (int i = 0; i < ArrayLength; i++)
                ret[i] = new BasicCplx(0.0, 0.0);
            return ret;
        }

        /// <summary>
        /// Rebuilds the plotter state from the UI values. The frequency vector comes from
        /// GenerateFreqTable, so in calibration mode it includes the discontinuity points. When
        /// asked, the data arrays are recreated at the new length and mismatched references are
        /// dropped, which FillTrace later captures again when it needs them.
        /// </summary>
        private void InitPlot(bool ReInitAmplVector)
        {
            plotter1.FrequencyVector = GenerateFreqTable();
            plotter1.FreqStart = Convert.ToUInt32(StartFrequency.UiVal * freqDivisor);
            plotter1.FreqStop = Convert.ToUInt32(StopFrequency.UiVal * freqDivisor);

            if (ReInitAmplVector)
            {
                List<BasicCplx[]> ydata = new List<BasicCplx[]>();
                for (int i = 0; i < TRACE_NUMBER; i++)
                {
                    ydata.Add(CreateBasicCplxArray(plotter1.FrequencyVector.Length));
                    if (plotter1.YrefList[i] != null && plotter1.YrefList[i].Length != plotter1.FrequencyVector.Length)
                        plotter1.YrefList[i] = null;
                }
                plotter1.YdataList = ydata;
            }

            for (int i = 0; i < TRACE_NUMBER; i++)
            {
                // The format's row selects this trace's reference level, position and divisions
                // from the [format, trace] tables.
                int measId = GetTraceMeasId(TraceFormatVector[i]);
                plotter1.RefLevel[i] = RefLevel[measId, i].UiVal;
                plotter1.PointPerDiv[i] = PointPerDivPreset[measId][PointPerDivIdx[measId, i].UiVal];
                plotter1.RefPosition[i] = RefPosition[measId, i].UiVal;
                plotter1.MeasUnitStr[i] = GetTraceFormatUnit(TraceFormatVector[i]);
                plotter1.TraceDescriptionVector[i] = GetPlotTraceDescription(i);
            }
            Array.Copy(TraceStateVector, plotter1.TraceStatusVector, 4);
            Array.Copy(TraceDisplayModeVector, plotter1.TraceDisplayModeVector, 4);
            Array.Copy(TraceFormatVector, plotter1.TraceFormatVector, 4);
            Array.Copy(TraceMeasVector, plotter1.TraceMeasVector, 4);

            if (FreqMode == 0)
            {
                plotter1.StartFreqString = string.Format("Start {0}MHz", StartFrequency.UiVal.ToString("##0.######"));
                plotter1.StopFreqString = string.Format("Stop {0}MHz", StopFrequency.UiVal.ToString("##0.######"));
            }
            else
            {
                plotter1.StartFreqString = string.Format("Center {0}MHz", CenterFrequency.UiVal.ToString("##0.######"));
                plotter1.StopFreqString = string.Format("Span {0}MHz", FrequencySpan.UiVal.ToString("##0.######"));
            }
            // The axis step is the UI span over the plotter's horizontal divisions. For example,
            // 100 to 600 MHz across 10 divisions gives 50MHz/div.
            double mhzPerDiv = (StopFrequency.UiVal - StartFrequency.UiVal) / plotter1.DivX;
            plotter1.MHzPerDivString = string.Format("{0}MHz/div", mhzPerDiv.ToString("##0.########"));
            // Power is derived from attenuation here, so the label matches what CmdSendSweepTable
            // sends.
            OutputPower.UiVal = OutputPowerAtAttenuation0dB - OutputPowerAttenuation.UiVal;
            plotter1.PowerString = FormatPowerLevelForPlot(OutputPower.UiVal);
            plotter1.FilterBwString = FormatFilterBwt();
            plotter1.FilterBwAvgString = FormatFilterBwtAvg();
            plotter1.CalibrationS11Enabled = CalibrationS11Enabled;
            plotter1.CalibrationS21Enabled = CalibrationS21Enabled;
            plotter1.RedrawGrid();
            plotter1.Refresh();
        }

        /// <summary>
        /// Smith and any other unlisted format get an empty unit bracket.
        /// </summary>
        private string GetTraceFormatUnit(TraceFormat format)
        {
            switch (format)
            {
                case TraceFormat.LogMag: return "[dB]";
                case TraceFormat.Phase: return "[°]";
                case TraceFormat.SWR: return "[SWR]";
                case TraceFormat.Delay: return "[s]";
            }
            return "[]";
        }

        private string FormatPowerLevelForPlot(int Level)
        {
            return "Pwr: " + FormatPowerLevel(Level);
        }

        /// <summary>
        /// Zero and positive levels get an explicit plus sign. For example, 0 gives "+0dBm" and −5
        /// gives "-5dBm".
        /// </summary>
        private string FormatPowerLevel(int Level)
        {
            return (Level >= 0 ? Level.ToString("+##0") : Level.ToString("##0")) + "dBm";
        }

        private string GetFormatName(TraceFormat traceFormat)
        {
            switch (traceFormat)
            {
                case TraceFormat.LogMag: return "Log. magnitude";
                case TraceFormat.Smith: return "Smith chart";
                case TraceFormat.Phase: return "Phase";
                case TraceFormat.Delay: return "Group delay";
                case TraceFormat.SWR: return "SWR";
            }
            return "---";
        }
        #endregion

        #region static functions
        /// <summary>
        /// Converts a reflection coefficient to impedance with a 50-ohm reference: Z =
        /// 50(1+Γ)/(1−Γ). For example, Γ = 0 gives 50 Ω and Γ = 0.2 gives 75 Ω.
        /// </summary>
        private static BasicCplx CalculateZ(BasicCplx Gamma)
        {
            System.Numerics.Complex g = new System.Numerics.Complex(Gamma.Real, Gamma.Imag);
            System.Numerics.Complex z = 50 * (1 + g) / (1 - g);
            return new BasicCplx(z.Real, z.Imaginary);
        }

        /// <summary>
        /// Takes the linear reflection magnitude. For example, 0.5 gives (1.5)/(0.5) = 3.
        /// </summary>
        private static double ToVSWR(double S11Mag)
        {
            return (1 + S11Mag) / (1 - S11Mag);
        }

        // Group delay needs the phase slope between points: a single sample gives none
        private static double ToDelay(float LinMag)
        {
            return 0;
        }

        /// <summary>
        /// The about dialog is shown modally with the device's identity fields and disposed when it
        /// closes.
        /// </summary>
        private void OpenAbout()
        {
            using (AboutForm form = new AboutForm("1.0.11", DeviceInfoHw.Company, DeviceInfoHw.NameProduct, DeviceInfoHw.SerialNumber, DeviceInfoHw.option1, DeviceInfoHw.option2))
                form.ShowDialog();
        }
        #endregion

        #region cpu counter functions
        /// <summary>
        /// Creates a per-process counter and a total-CPU counter when the Processor category and
        /// counter exist. If they are missing it returns without changing PerfCounterOk. Any
        /// exception shows an error box and turns CPU display off.
        /// </summary>
        private void InitProcessCounter()
        {
            try
            {
                if (!PerformanceCounterCategory.Exists("Processor") ||
                    !PerformanceCounterCategory.CounterExists("% Processor Time", "Processor"))
                    return;
                // CoreCount is stored because the per-process counter adds up time across all
                // cores and can exceed 100%.
                CoreCount = Environment.ProcessorCount;
                VNACpuCounter = new PerformanceCounter("Process", "% Processor Time", Process.GetCurrentProcess().ProcessName);
                TotalCpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
                PerfCounterOk = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Init perfomance counter error:\n{0}\n\nCPU usage not available.", ex.Message), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                PerfCounterOk = false;
            }
        }

        /// <summary>
        /// Writes lblCpu directly, so it must run on the UI thread. The process value is divided by
        /// the core count; for example, 200% on 4 cores shows 50.0%. Counter exceptions are ignored
        /// and the label keeps its previous text.
        /// </summary>
        private void GetCpuLoad()
        {
            try
            {
                if (PerfCounterOk)
                {
                    string total = TotalCpuCounter.NextValue().ToString("##0.0") + '%';
                    string app = (VNACpuCounter.NextValue() / CoreCount).ToString("##0.0") + '%';
                    lblCpu.Text = string.Format("CPU: {0}/{1}", app, total);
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
    }
}
