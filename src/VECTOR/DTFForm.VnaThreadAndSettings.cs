/*
 * Runs the background measurement loop that keeps the instrument's sweep table and requests in
 * step with the UI-side values. Each pass reads one sweep and turns the first trace's data into
 * either raw log-magnitude, phase or SWR points or a distance-to-fault result, then refreshes
 * markers and the plot. The loop and the UI share state through paired UiVal/HwVal properties and
 * one-shot flags that the loop clears after sending the matching command, and GlobalMeasData is
 * handed over through two busy flags shared with the trace-saving code. The rest of the file saves
 * and loads GUI settings as XML, reads or creates small single-value XML files for the knob,
 * hardware and service switches, and clamps loaded settings to valid ranges.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Drawing.Printing;
using System.Numerics;


namespace VECTOR
{
    /// <summary>
    /// Implements the GUI operations.
    /// </summary>
    public partial class DTFForm : Form
    {
        #region Vna Thread
        /// <summary>
        /// The thread body builds the first frequency table and requests the calibration
        /// frequencies once, then repeats until RunVnaThread is cleared. Each pass pushes changed
        /// sweep setup and pending requests to the hardware, reads one sweep, processes it if the
        /// mode allows, refreshes the plot and sleeps UIRefreshTime.UiVal milliseconds, so a pass
        /// lasts at least that long plus the hardware calls.
        /// </summary>
        private void VnaThreadLoop()
        {
            // Kept across passes and filled by CmdReadSweepData through ref: status1 holds status
            // bits tested against VNA_STATUS_CAL_TERM_FLG, measPhase1Samples drives the trace
            // cursor, and expectedPhase1Samples must be above zero for a sweep to be used.
            int status1 = 0, measPhase1Samples = 0, expectedPhase1Samples = 0;
            // Starts empty; CmdReadSweepData receives it by ref and can replace it with the sweep
            // buffer.
            float[] SweepDatas = new float[0];

            //Initialize the sweep table
            FreqTable = GenerateFreqTable();

            // Issued once before the loop starts, after the first frequency table exists.
            CmdGetCalibDiscFreq();

            while (RunVnaThread)
            {

                // In FromFile mode the sweep setup comes from values loaded from a file, and none
                // of the hardware updates, calibration starts, measurement requests or ALC updates
                // below are sent.
                if (DtfMode == DTFMode.FromFile)
                {
                    // The table is rebuilt only when the hardware-side start, stop or point count
                    // differs from the file's values.
                    if (StartFrequency.HwVal != StartFrequencyFromFile ||
                        StopFrequency.HwVal != StopFrequencyFromFile ||
                        SweepPointN.HwVal != numberOfPointsFromFile)
                    {
                        FreqTable = GenerateFreqTableFromFile();
                    }
                    // While UICalibMode is set the table is kept exactly as generated, without the
                    // point check.
                    if (!UICalibMode)
                        CheckFreqTablePointsFromFile(ref FreqTable);
                }
                else
                {
                    // The calibration-mode comparison means that entering or leaving calibration
                    // also rebuilds the table, even when the frequencies and point count are
                    // unchanged.
                    if (StartFrequency.HwVal != StartFrequency.UiVal ||
                        StopFrequency.HwVal != StopFrequency.UiVal ||
                        SweepPointN.UiVal != SweepPointN.HwVal ||
                        HWCalibMode != UICalibMode)
                    {
                        FreqTable = GenerateFreqTable();
                    }

                    // This frequency comparison runs before UpdateHwVariables, so it still sees
                    // the hardware values from before this pass. The calibration status is updated
                    // only when the sweep range or point count itself changed, not when
                    // CheckHwVariables returns true for another reason.
                    if (CheckHwVariables() == true)
                    {
                        if (StartFrequency.HwVal != StartFrequency.UiVal ||
                            StopFrequency.HwVal != StopFrequency.UiVal ||
                            SweepPointN.HwVal != SweepPointN.UiVal)
                            UpdateCalStatus(StartFrequency.UiVal, StopFrequency.UiVal, SweepPointN.UiVal);
                        UpdateHwVariables();
                        // Sends the table built earlier in this pass, which was generated from the
                        // UI values now being applied.
                        CmdSendSweepTable(FreqTable);
                    }
                    if (!UICalibMode)
                        CheckFreqTablePoints(ref FreqTable);

                    // Each calibration request is handled once: the command is sent with its
                    // stored start parameters and the flag is then cleared, so it is not repeated
                    // on the next pass.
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

                    // Same one-shot pattern for the measurement setting request.
                    if (SetMeasFlag)
                    {
                        CmdSendSetMeas();
                        SetMeasFlag = false;
                    }

                    if (UIAlcCalibrationPoint != HWAlcCalibrationPoint)
                    {
                        // The hardware copy is a new AlcCalibrationPoint built from the UI point,
                        // so a later change to the UI point makes the two differ again and
                        // triggers another CmdSetFreqAndLevel.
                        HWAlcCalibrationPoint = new AlcCalibrationPoint(UIAlcCalibrationPoint);
                        CmdSetFreqAndLevel(UIAlcCalibrationPoint);
                    }
                }

                int SweepDataAvailable = 0;
                // Called on every pass in every mode, even when the result is then ignored; a
                // negative return value keeps the sweep from being processed.
                SweepDataAvailable = CmdReadSweepData(ref status1, ref measPhase1Samples, ref expectedPhase1Samples, ref SweepDatas);

                // && binds tighter than ||, so the inner condition reads Auto or (SingleShot and
                // singleShotFlag). A sweep is used on every pass in Auto mode, once per request in
                // SingleShot mode, and in no other mode.
                if (SweepDataAvailable >= 0 && expectedPhase1Samples > 0 && (
                    DtfMode == DTFMode.Auto || DtfMode == DTFMode.SingleShot && singleShotFlag == true))
                {
                    if (DtfMode == DTFMode.SingleShot && singleShotFlag)
                    {
                        // Clearing the flag here sends the following passes into the else branch
                        // until a new single shot is requested.
                        singleShotFlag = false;
                    } 
                    // update cursors
                    SetTraceCursor(measPhase1Samples);

                    // Only trace index 0 is processed from the sweep data in this branch.
                    int traceIndex = 0;

                    if (TraceStateVector[traceIndex] == TraceState.ON)
                    {
                        // compute the offset of the good trace in the datas receive from the SAO
                        int tmpOffset = 0;
                        // SweepDatas holds consecutive blocks of 2 × FreqTable.Length floats, two
                        // per frequency point, and the block is chosen by the measured parameter.
                        // For example, with 101 points S21 starts at index 202 and S12 at 606.
                        if (TraceAdvOptionVector[traceIndex] == TraceAdvOption.Meas)
                        {
                            switch (TraceMeasVector[traceIndex])
                            {
                                case TraceMeas.S11: tmpOffset = 0 * FreqTable.Length; break;
                                case TraceMeas.S21: tmpOffset = 2 * FreqTable.Length; break;
                                case TraceMeas.S22: tmpOffset = 4 * FreqTable.Length; break;
                                case TraceMeas.S12: tmpOffset = 6 * FreqTable.Length; break;
                            }
                        }
                        else
                        {
                            // Non-Meas options pick a later block: Ref starts at 8 ×
                            // FreqTable.Length.
                            switch (TraceAdvOptionVector[traceIndex])
                            {
                                case TraceAdvOption.Ref: tmpOffset = 8 * FreqTable.Length; break;
                                case TraceAdvOption.Meas: tmpOffset = 10 * FreqTable.Length; break;
                            }
                        }

                        // get value depending of the format
                        int sdIndex = 0;

                        // Within each point's pair, LogMag, Smith and SWR start on the first float
                        // and Phase on the second; any other format leaves sdIndex at 0.
                        if (TraceFormatVector[traceIndex] == TraceFormat.LogMag || TraceFormatVector[traceIndex] == TraceFormat.Smith || TraceFormatVector[traceIndex] == TraceFormat.SWR)
                            sdIndex = tmpOffset;
                        if (TraceFormatVector[traceIndex] == TraceFormat.Phase)
                            sdIndex = tmpOffset + 1;

                        // An exception anywhere in this trace processing, including plot or marker
                        // indexing, ends it for this pass without stopping the thread.
                        try
                        {
                            // Smith is not in this test, so for Smith an offset is computed but no
                            // plot or marker update happens here.
                            if (TraceFormatVector[traceIndex] == TraceFormat.LogMag || TraceFormatVector[traceIndex] == TraceFormat.Phase || TraceFormatVector[traceIndex] == TraceFormat.SWR)
                            {
                                switch (TraceDisplayModeVector[traceIndex])
                                {
                                    case TraceDisplayMode.Data:
                                        // update data fields
                                        flagGlobalMeasBusy_VnaThread = true;

                                        // GlobalMeasData is replaced by a fresh array only when
                                        // the save-trace code is not busy. Otherwise the existing
                                        // array is left untouched and this sweep's raw values are
                                        // not stored.
                                        bool update_GlobalMeasData = false;
                                        if (flagGlobalMeasBusy_SaveTrace == false)
                                        {
                                            // Two floats per point, interleaved as in SweepDatas.
                                            GlobalMeasData = new float[FreqTable.Length * 2];
                                            update_GlobalMeasData = true;
                                        }

                                        // Inputs for DTF_Calculation: per point, the log-magnitude
                                        // and the phase in degrees.
                                        float[] Hx_LogMag = new float[FreqTable.Length];
                                        float[] Hx_Phase = new float[FreqTable.Length];

                                        for (int i = 0; i < FreqTable.Length; i++)
                                        {
                                            // With the DTF algorithm on, each point reads both
                                            // floats of its pair and advances sdIndex by 2 in two
                                            // steps. With it off, only the float for the chosen
                                            // format is converted straight into the trace's plot
                                            // data, and the index also jumps by 2.
                                            if (EnableDTFalgorithm)
                                            {
                                                Hx_LogMag[i] = (float)ToLogMag(SweepDatas[sdIndex]);
                                                sdIndex++;
                                                Hx_Phase[i] = (float)RadianToDegree(SweepDatas[sdIndex]);
                                                sdIndex++;

                                                if (update_GlobalMeasData)
                                                {
                                                    // sdIndex has already moved past the pair, so -2 and
                                                    // -1 address the two raw floats just converted.
                                                    GlobalMeasData[i * 2] = SweepDatas[sdIndex - 2];
                                                    GlobalMeasData[i * 2 + 1] = SweepDatas[sdIndex - 1];
                                                }
                                            }
                                            else // if user has de-selected the DTF algorithm, he is interested only in the Hx data
                                            {
                                                if (TraceFormatVector[traceIndex] == TraceFormat.LogMag)
                                                {
                                                    plotter1.YdataList[traceIndex][i].Real = ToLogMag(SweepDatas[sdIndex]);
                                                    sdIndex += 2;
                                                }
                                                if (TraceFormatVector[traceIndex] == TraceFormat.Phase)
                                                {
                                                    plotter1.YdataList[traceIndex][i].Real = RadianToDegree(SweepDatas[sdIndex]);
                                                    sdIndex += 2;
                                                }
                                                if (TraceFormatVector[traceIndex] == TraceFormat.SWR)
                                                {
                                                    plotter1.YdataList[traceIndex][i].Real = ToVSWR(SweepDatas[sdIndex]);
                                                    sdIndex += 2;
                                                }
                                            }
                                        }

                                        // Cleared before the DTF step, which works only on the
                                        // local arrays.
                                        flagGlobalMeasBusy_VnaThread = false;

                                        // update DTF results
                                        int error = 0;
                                        double[] dist = new double[FreqTable.Length];

                                        // DTF_Calculation runs even when the DTF algorithm is off.
                                        // Its out result replaces dist, but it is copied into the
                                        // plot only when the algorithm is on; otherwise the raw
                                        // values written above stay in the plot.
                                        error = DTF_Calculation(Window.UiVal, Hx_LogMag, Hx_Phase, out dist, false);

                                        for (int i = 0; i < FreqTable.Length; i++)
                                        {
                                            if (EnableDTFalgorithm)
                                            {
                                                // An out-of-range index here throws into the catch
                                                // below, which also skips this pass's marker update.
                                                plotter1.YdataList[0][i].Real = dist[i];
                                            }
                                        }
                                        break;
                                }

                                // Markers: Update OrdinateValue and DisplayString
                                for (int j = 0; j < MARKER_PER_TRACE; j++)
                                {
                                    // For a tracking marker, FindMinMK is called when MaxMinEnable
                                    // is 1 and FindMaxMK when it is 2. The ordinate and text are
                                    // then read from the plotted value at the marker's index, and
                                    // an index outside 0..FreqTable.Length-1 leaves both
                                    // unchanged.
                                    if (markers[traceIndex, j].Selected || markers[traceIndex, j].Enabled)
                                    {
                                        if (markers[traceIndex, j].MaxMinEnable == 1 && markers[traceIndex, j].TrackEnable)
                                            FindMinMK(traceIndex, j);
                                        if (markers[traceIndex, j].MaxMinEnable == 2 && markers[traceIndex, j].TrackEnable)
                                            FindMaxMK(traceIndex, j);
                                        if (markers[traceIndex, j].FreqVectorIdx.UiVal < FreqTable.Length && markers[traceIndex, j].FreqVectorIdx.UiVal >= 0)
                                        {
                                            markers[traceIndex, j].OrdinateValue.Real = plotter1.YdataList[traceIndex][markers[traceIndex, j].FreqVectorIdx.UiVal].Real;
                                            markers[traceIndex, j].DisplayString = GenerateMkString(traceIndex, j);
                                        }
                                    }
                                }
                            }
                        }
                        catch
                        {
                            // could be error when moving trace (invalidate issue) - pass                                            
                        }
                    }

                    // Tested by mask, so other bits in status1 do not matter. Clearing UICalibMode
                    // also re-enables the point check and makes the next pass rebuild the table if
                    // the hardware calibration mode differs.
                    if ((status1 & VNA_STATUS_CAL_TERM_FLG) == VNA_STATUS_CAL_TERM_FLG)
                    {   // The calibration is done, we can reset the soft trigger
                        CmdResetStatus(VNA_STATUS_CAL_TERM_FLG);
                        SetLblVisibleCb(lblCalibration, false);
                        UICalibMode = false;
                    }
                    if (SaveDataToReferenceFlg == true)
                    {
                        // TraceSelected counts traces from 1, so subtracting 1 gives the 0-based
                        // trace index.
                        SaveDataToReferenceTrace(TraceSelected - 1);
                        SaveDataToReferenceFlg = false;
                    }
                    if (ResetReferenceFlg == true)
                    {
                        ResetReferenceFlg = false;
                    }
                }
                else //no data was available, but we still update markers if 'tracking' enabled
                {
                    // Without new data, trace 0's markers are still refreshed from what is already
                    // plotted, so tracking markers follow it.
                    int i = 0;
                    for (int j = 0; j < MARKER_PER_TRACE; j++)
                    {
                        if (markers[i, j].Selected || markers[i, j].Enabled)
                        {
                            if (markers[i, j].MaxMinEnable == 1 && markers[i, j].TrackEnable)
                                FindMinMK(i, j);
                            if (markers[i, j].MaxMinEnable == 2 && markers[i, j].TrackEnable)
                                FindMaxMK(i, j);
                            if (markers[i, j].FreqVectorIdx.UiVal < FreqTable.Length && markers[i, j].FreqVectorIdx.UiVal >= 0)
                            {
                                markers[i, j].OrdinateValue.Real = plotter1.YdataList[i][markers[i, j].FreqVectorIdx.UiVal].Real;
                                markers[i, j].DisplayString = GenerateMkString(i, j);
                            }
                        }
                    }
                    // ONLY if DEMO, update YdataList for DEMO - update markers
                    if (!UseHW)
                    {
                        // In demo mode, every trace that is ON gets its markers read from its
                        // existing plot data. The bound is that trace's own array length rather
                        // than FreqTable.Length, and an exception on one trace is ignored so the
                        // remaining traces still update.
                        for (int traceIndex = 0; traceIndex < TraceMeasVector.Length; ++traceIndex)
                        {
                            if (TraceStateVector[traceIndex] == TraceState.ON)
                            {
                                try
                                {
                                    BasicCplx[] inDataDemo = plotter1.YdataList[traceIndex];
                                    for (int j = 0; j < MARKER_PER_TRACE; j++)
                                    {
                                        if (markers[traceIndex, j].Selected || markers[traceIndex, j].Enabled)
                                        {
                                            if (markers[traceIndex, j].FreqVectorIdx.UiVal < inDataDemo.Length && markers[traceIndex, j].FreqVectorIdx.UiVal >= 0)
                                            {
                                                markers[traceIndex, j].OrdinateValue.Real = inDataDemo[markers[traceIndex, j].FreqVectorIdx.UiVal].Real;
                                                markers[traceIndex, j].DisplayString = GenerateMkString(traceIndex, j);
                                            }
                                        }
                                    }
                                }
                                catch
                                {

                                }
                            }
                        }
                    }
                }
                // The plot is refreshed on every pass, whether or not a sweep was processed.
                RefreshPlotCb();

                // Wait a certain time
                Thread.Sleep(UIRefreshTime.UiVal);
            }
        }

        /// <summary>
        /// Linear phase ramp in radians, from 0 at index 0 up to 3π/2 at idx = SweepPointN.UiVal;
        /// for example, with 200 points idx 100 gives 3π/4 ≈ 2.356. The division is done in double,
        /// so a point count of zero yields infinity or NaN rather than an exception.
        /// </summary>
        private double DemoPhase(int idx)
        {
            double val = 0;
            val = 3 * Math.PI / 2 * ((double)idx / SweepPointN.UiVal);
            return val;
        }
        #endregion
        #region Load and Save local settings

        /// <summary>
        /// Set the SettingFilePath variable according to the device serial number. If the directory doesn't exist, it will be created.
        /// </summary>
        private void CheckSettingsDirectory()
        {
            // The folder is created if missing (CreateDirectory also creates missing parent
            // folders). Only the path is stored here; no settings file is written.
            string basePath = DeviceInfoHw.FolderPath;
            if (!Directory.Exists(basePath))
                Directory.CreateDirectory(basePath);
            SettingFilePath = Path.Combine(basePath, "Settings.xml");
        }

        /// <summary>
        /// Encode a MarkerLayouts value into an int.
        /// </summary>
        /// <param name="MkLayout">The MarkerLayouts input value.</param>
        /// <returns>The encoded output integer.</returns>
        private static int EncodeMkLayout(EVRIVEX_FastPlotterControl.MarkerLayouts MkLayout)
        {
            // Layouts not listed fall through and encode as 0, the same code as TwoColumnsTop.
            int result = 0;
            switch (MkLayout)
            {
                case EVRIVEX_FastPlotterControl.MarkerLayouts.TwoColumnsTop: result = 0; break;
                case EVRIVEX_FastPlotterControl.MarkerLayouts.TwoColumnsBottom: result = 1; break;
                case EVRIVEX_FastPlotterControl.MarkerLayouts.OneColumnTopLeft: result = 2; break;
                case EVRIVEX_FastPlotterControl.MarkerLayouts.OneColumnTopRight: result = 3; break;
                case EVRIVEX_FastPlotterControl.MarkerLayouts.OneColumnBottomLeft: result = 4; break;
                case EVRIVEX_FastPlotterControl.MarkerLayouts.OneColumnBottomRight: result = 5; break;
            }
            return result;
        }

        /// <summary>
        /// Decode an int into the right EVRIVEX_FastPlotterControl.MarkerLayouts object.
        /// </summary>
        /// <param name="MkLayoutId">The int value to decode.</param>
        /// <returns>The decoded EVRIVEX_FastPlotterControl.MarkerLayouts output value.</returns>
        private static EVRIVEX_FastPlotterControl.MarkerLayouts DecodeMkLayout(int MkLayoutId)
        {
            // Any id outside 0..5 decodes to TwoColumnsTop, so a damaged MKLAYOUT value still
            // gives a usable layout; with EncodeMkLayout, each listed layout round-trips.
            EVRIVEX_FastPlotterControl.MarkerLayouts result = EVRIVEX_FastPlotterControl.MarkerLayouts.TwoColumnsTop;
            switch (MkLayoutId)
            {
                case 0: result = EVRIVEX_FastPlotterControl.MarkerLayouts.TwoColumnsTop; break;
                case 1: result = EVRIVEX_FastPlotterControl.MarkerLayouts.TwoColumnsBottom; break;
                case 2: result = EVRIVEX_FastPlotterControl.MarkerLayouts.OneColumnTopLeft; break;
                case 3: result = EVRIVEX_FastPlotterControl.MarkerLayouts.OneColumnTopRight; break;
                case 4: result = EVRIVEX_FastPlotterControl.MarkerLayouts.OneColumnBottomLeft; break;
                case 5: result = EVRIVEX_FastPlotterControl.MarkerLayouts.OneColumnBottomRight; break;
            }
            return result;
        }

        /// <summary>
        /// Reads every setting from the XML file at FilePath into the UI-side values, using the
        /// same key layout SwSettingsSave writes. An exception stops the load at that point, and
        /// values already read stay applied. With SaveOnLoadException true, the current settings
        /// are written to SettingFilePath (not FilePath) and that file is loaded again with the
        /// flag false, so the retry happens only once; with it false, the error message is shown.
        /// </summary>
        private void SwSettingsLoad(string FilePath, bool SaveOnLoadException, bool LoadPresetFlg)
        {
            try
            {
                Xmlconfig pConfig = new Xmlconfig(FilePath, false);

                /*<..TRACE..>*/
                TraceSelected = pConfig.Settings["DTF"]["TRACE"]["ACTIVETRACE"].intValue;

                /*<..FREQ..>*/
                StartFrequency.LoadFromString(pConfig.Settings["DTF"]["FREQ"]["START"].Value);

                StopFrequency.LoadFromString(pConfig.Settings["DTF"]["FREQ"]["STOP"].Value);

                // For center and span only LoadIncrStepFromString is used, unlike the full
                // LoadFromString for start and stop.
                CenterFrequency.LoadIncrStepFromString(pConfig.Settings["DTF"]["FREQ"]["CENTER"].Value);


                FrequencySpan.LoadIncrStepFromString(pConfig.Settings["DTF"]["FREQ"]["SPAN"].Value);

                /*<..TRACE..>*/
                for (int i = 0; i < NumOfTrace; i++)
                {
                    // Trace keys are 1-based: trace index 0 reads TRACE1.
                    string subPath = string.Format("TRACE{0}", (i + 1).ToString());
                    TraceStateVector[i] = pConfig.Settings["DTF"]["TRACE"][subPath]["STATE"].boolValue ? TraceState.ON : TraceState.OFF;
                    TraceMeasVector[i] = GetTraceMeasure(pConfig.Settings["DTF"]["TRACE"][subPath]["MEASURENB"].intValue);
                    TraceFormatVector[i] = GetTraceFormat(pConfig.Settings["DTF"]["TRACE"][subPath]["FORMATNB"].intValue);
                    // One reference level, position and scale index is stored per format and
                    // trace, keyed by the format number. For example, REFLEVEL2 under TRACE1 fills
                    // RefLevel[2, 0]; the arrays are indexed [format, trace].
                    for (int j = 0; j < TRACE_FORMAT_NUMBER; j++)
                    {
                        string RefLevelText = string.Format("REFLEVEL{0}", j.ToString());
                        string PositionText = string.Format("POSITION{0}", j.ToString());
                        string ScaleIdxText = string.Format("SCALEIDX{0}", j.ToString());
                        RefLevel[j, i].UiVal = Convert.ToDouble(pConfig.Settings["DTF"]["TRACE"][subPath][RefLevelText].floatValue);
                        RefPosition[j, i].UiVal = Convert.ToDouble(pConfig.Settings["DTF"]["TRACE"][subPath][PositionText].intValue);
                        PointPerDivIdx[j, i].UiVal = pConfig.Settings["DTF"]["TRACE"][subPath][ScaleIdxText].intValue;
                    }
                    TraceDisplayModeVector[i] = GetTraceDisplayMode(pConfig.Settings["DTF"]["TRACE"][subPath]["DISPLAYMODE"].intValue);

                    // Reference data is loaded only for traces not in Data mode. If parsing
                    // returns null, the trace falls back to Data mode so its mode never refers to
                    // a missing reference curve.
                    if (TraceDisplayModeVector[i] != TraceDisplayMode.Data)
                    {
                        plotter1.YrefList[i] = LoadRefCurveFromString(pConfig.Settings["DTF"]["TRACE"][subPath]["REFDATA"].Value);
                        if (plotter1.YrefList[i] == null)
                        {
                            TraceDisplayModeVector[i] = TraceDisplayMode.Data;
                        }
                    }
                }
                /*<..SETUP..>*/
                BwFilterIdx.UiVal = pConfig.Settings["DTF"]["SETUP"]["BANDWIDTHINDEX"].intValue;
                SweepPointN.UiVal = pConfig.Settings["DTF"]["SETUP"]["SWEEPPOINTS"].intValue;
                // SearchInPointNumberArray gets the loaded point count. The sweep time is
                // recomputed only after both the point count and the per-point time are loaded.
                SearchInPointNumberArray(SweepPointN.UiVal);
                MeasPointTime.UiVal = pConfig.Settings["DTF"]["SETUP"]["MEASTIME"].intValue;
                ReCalcSweepTime();

                /*<..SETUP..>*/
                for (int i = 0; i < NumOfTrace; i++)
                {       //i is as for TraceState []
                    string MkSettingName = "";
                    for (int j = 0; j < MARKER_PER_TRACE; j++)
                    {	//j is 0 to 7 for the Marker number
                        // The key is the trace and marker digits run together; for example, trace
                        // 1 marker 3 gives MK13. With single-digit indices every key is distinct.
                        MkSettingName = string.Format("MK{0}{1}", i, j);
                        LoadMkStatusFromString(pConfig.Settings["DTF"]["SETUP"][MkSettingName].Value, i, j);
                    }
                }

                UIRefreshTime.UiVal = pConfig.Settings["DTF"]["SETUP"]["REFRESHTIME"].intValue;

                // Stored as floats and widened back to double here.
                UserCalS11.StartFreq = Convert.ToDouble(pConfig.Settings["DTF"]["SETUP"]["CALS11FREQSTART"].floatValue);
                UserCalS11.StopFreq = Convert.ToDouble(pConfig.Settings["DTF"]["SETUP"]["CALS11FREQSTOP"].floatValue);
                UserCalS11.PointNumber = pConfig.Settings["DTF"]["SETUP"]["CALS11POINT"].intValue;

                UserCalS21.StartFreq = Convert.ToDouble(pConfig.Settings["DTF"]["SETUP"]["CALS21FREQSTART"].floatValue);
                UserCalS21.StopFreq = Convert.ToDouble(pConfig.Settings["DTF"]["SETUP"]["CALS21FREQSTOP"].floatValue);
                UserCalS21.PointNumber = pConfig.Settings["DTF"]["SETUP"]["CALS21POINT"].intValue;

                //Set Uncal when Loading
                plotter1.CalStatusS11 = CalibrationStatus.Uncal;
                // Both calibration states are set to Uncal on every load, whatever CALS11STATUS
                // and CALS21STATUS hold in the file.
                plotter1.CalStatusS21 = CalibrationStatus.Uncal;


                plotter1.MarkerLayout
                        = DecodeMkLayout(pConfig.Settings["DTF"]["SETUP"]["MKLAYOUT"].intValue);

                // Directory paths are taken as stored, without checking that they exist.
                PrintScreenDir = pConfig.Settings["DTF"]["SETUP"]["PRINTSCREENDIR"].Value;
                TraceDir = pConfig.Settings["DTF"]["SETUP"]["TRACEDIR"].Value;
                ReportDir = pConfig.Settings["DTF"]["SETUP"]["REPORTDIR"].Value;

                //Knob Setting
                StepKnobRatio.LoadFromString(pConfig.Settings["DTF"]["FREQ"]["STEPKNOBRATIO"].Value);

                //Output Power
                OutputPower.LoadFromString(pConfig.Settings["DTF"]["FREQ"]["POWERLEVEL"].Value);
                // Attenuation is derived, not stored: it is the gap between the power at 0 dB
                // attenuation and the requested power. For example, a constant of 10 and a
                // requested -20 give 30.
                OutputPowerAttenuation.UiVal = OutputPowerAtAttenuation0dB - OutputPower.UiVal;

                // DTF Settings
                Dielectric.UiVal = Convert.ToDouble(pConfig.Settings["DTF"]["DTF"]["DIELECTRIC"].floatValue);
                Range.UiVal = Convert.ToDouble(pConfig.Settings["DTF"]["DTF"]["RANGE"].floatValue);
                Window.UiVal = pConfig.Settings["DTF"]["DTF"]["WINDOW"].intValue;

                // Only the exact string "on" enables the on-screen keyboard; any other value
                // disables it and hides its picture box.
                if (pConfig.Settings["DTF"]["SETUP"]["SCREENKEYBOARD"].Value == "on")
                {
                    EnableOnScreenKeyboard = true;
                    pictureBoxKeyboard.Visible = true;
                }
                else
                {
                    EnableOnScreenKeyboard = false;
                    pictureBoxKeyboard.Visible = false;
                }
                OperatorName = pConfig.Settings["DTF"]["SETUP"]["OPERATOR"].Value;
                Site = pConfig.Settings["DTF"]["SETUP"]["SITE"].Value;
            }
            catch (Exception ex)
            {
                //If Settings could not be loaded, SwSettingsSave in SettingsFile.xml.
                if (SaveOnLoadException)
                {
                    SwSettingsSave(SettingFilePath);
                    SwSettingsLoad(SettingFilePath, false, LoadPresetFlg);
                }
                else //If Preset file could not be loaded, show the reason.
                    MessageBox.Show(ex.Message, "SwSettingsLoad", MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Writes the keys SwSettingsLoad reads, plus the two calibration statuses, and saves to
        /// FilePath only after every key is set. If any step throws, a message is shown and
        /// pConfig.Save is not reached. Saving can also change live state: a trace whose reference
        /// string comes back empty is switched to Data mode and its reference curve is cleared.
        /// </summary>
        private void SwSettingsSave(string FilePath)
        {
            try
            {

                Xmlconfig pConfig = new Xmlconfig(FilePath, true);

                /*<..TRACE..>*/
                pConfig.Settings["DTF"]["TRACE"]["ACTIVETRACE"].intValue = TraceSelected;
                pConfig.Settings["DTF"]["FREQ"]["START"].Value = StartFrequency.GetSettingsString();
                pConfig.Settings["DTF"]["FREQ"]["STOP"].Value = StopFrequency.GetSettingsString();
                pConfig.Settings["DTF"]["FREQ"]["CENTER"].Value = CenterFrequency.GetSettingsString();
                pConfig.Settings["DTF"]["FREQ"]["SPAN"].Value = FrequencySpan.GetSettingsString();


                for (int i = 0; i < NumOfTrace; i++)
                {
                    string subPath = string.Format("TRACE{0}", (i + 1).ToString());
                    pConfig.Settings["DTF"]["TRACE"][subPath]["STATE"].boolValue = TraceStateVector[i] == TraceState.ON ? true : false;
                    pConfig.Settings["DTF"]["TRACE"][subPath]["MEASURENB"].intValue = GetMeasureNumber(TraceMeasVector[i]);
                    pConfig.Settings["DTF"]["TRACE"][subPath]["FORMATNB"].intValue = GetFormatNumber(TraceFormatVector[i]);
                    for (int j = 0; j < TRACE_FORMAT_NUMBER; j++)
                    {
                        string RefLevelText = string.Format("REFLEVEL{0}", j.ToString());
                        string PositionText = string.Format("POSITION{0}", j.ToString());
                        string ScaleIdxText = string.Format("SCALEIDX{0}", j.ToString());

                        // Values are narrowed to the stored types: RefPosition is cast to int,
                        // which drops any fraction, and RefLevel is cast to float.
                        pConfig.Settings["DTF"]["TRACE"][subPath][RefLevelText].floatValue = (float)RefLevel[j, i].UiVal;
                        pConfig.Settings["DTF"]["TRACE"][subPath][PositionText].intValue = (int)RefPosition[j, i].UiVal;
                        pConfig.Settings["DTF"]["TRACE"][subPath][ScaleIdxText].intValue = PointPerDivIdx[j, i].UiVal;
                    }
                    pConfig.Settings["DTF"]["TRACE"][subPath]["DISPLAYMODE"].intValue = Convert.ToInt32(TraceDisplayModeVector[i]);

                    if (TraceDisplayModeVector[i] != TraceDisplayMode.Data)
                    {
                        // An empty string from GenerateRefCurveString means there is no reference
                        // to store, so the trace is reset to Data mode and DISPLAYMODE is
                        // rewritten to match.
                        pConfig.Settings["DTF"]["TRACE"][subPath]["REFDATA"].Value = GenerateRefCurveString(i);
                        if (pConfig.Settings["DTF"]["TRACE"][subPath]["REFDATA"].Value == "")
                        {
                            TraceDisplayModeVector[i] = TraceDisplayMode.Data;
                            plotter1.YrefList[i] = null;
                            pConfig.Settings["DTF"]["TRACE"][subPath]["DISPLAYMODE"].intValue = Convert.ToInt32(TraceDisplayModeVector[i]);
                        }
                    }
                    else
                        pConfig.Settings["DTF"]["TRACE"][subPath]["REFDATA"].Value = "";
                }
                /*<..SETUP..>*/
                pConfig.Settings["DTF"]["SETUP"]["BANDWIDTHINDEX"].intValue = BwFilterIdx.UiVal;
                pConfig.Settings["DTF"]["SETUP"]["SWEEPPOINTS"].intValue = SweepPointN.UiVal;
                pConfig.Settings["DTF"]["SETUP"]["MEASTIME"].intValue = MeasPointTime.UiVal;

                for (int i = 0; i < NumOfTrace; i++)
                {       //i is as TraceState []
                    string MkSettingName = "";
                    for (int j = 0; j < MARKER_PER_TRACE; j++)
                    {	//j is 0 to 7 for the 8 available Markers
                        MkSettingName = string.Format("MK{0}{1}", i, j);
                        pConfig.Settings["DTF"]["SETUP"][MkSettingName].Value = GenerateMkStatusString(i, j);
                    }
                }
                pConfig.Settings["DTF"]["SETUP"]["REFRESHTIME"].intValue = UIRefreshTime.UiVal;

                // Calibration ranges are stored as float, so digits beyond float precision (about
                // seven significant digits) are not kept.
                pConfig.Settings["DTF"]["SETUP"]["CALS11FREQSTART"].floatValue = (float)UserCalS11.StartFreq;
                pConfig.Settings["DTF"]["SETUP"]["CALS11FREQSTOP"].floatValue = (float)UserCalS11.StopFreq;
                pConfig.Settings["DTF"]["SETUP"]["CALS11POINT"].intValue = UserCalS11.PointNumber;

                pConfig.Settings["DTF"]["SETUP"]["CALS21FREQSTART"].floatValue = (float)UserCalS21.StartFreq;
                pConfig.Settings["DTF"]["SETUP"]["CALS21FREQSTOP"].floatValue = (float)UserCalS21.StopFreq;
                pConfig.Settings["DTF"]["SETUP"]["CALS21POINT"].intValue = UserCalS21.PointNumber;

                //Save Calibration Status As Calibrated if it is Custom Calibrated on the next restart
                CalibrationStatus cal11 = CalibrationStatus.Uncal, cal21 = CalibrationStatus.Uncal;
                // Preset calibration states are written as their non-preset counterparts:
                // CalPreset as Cal and CalPresetInterp as CalInterp. Any state not listed stays
                // Uncal.
                switch (plotter1.CalStatusS11)
                {
                    case CalibrationStatus.Uncal: cal11 = CalibrationStatus.Uncal; break;
                    case CalibrationStatus.Cal: cal11 = CalibrationStatus.Cal; break;
                    case CalibrationStatus.CalInterp: cal11 = CalibrationStatus.CalInterp; break;
                    case CalibrationStatus.CalPreset: cal11 = CalibrationStatus.Cal; break;
                    case CalibrationStatus.CalPresetInterp: cal11 = CalibrationStatus.CalInterp; break;
                }
                switch (plotter1.CalStatusS21)
                {
                    case CalibrationStatus.Uncal: cal21 = CalibrationStatus.Uncal; break;
                    case CalibrationStatus.Cal: cal21 = CalibrationStatus.Cal; break;
                    case CalibrationStatus.CalInterp: cal21 = CalibrationStatus.CalInterp; break;
                    case CalibrationStatus.CalPreset: cal21 = CalibrationStatus.Cal; break;
                    case CalibrationStatus.CalPresetInterp: cal21 = CalibrationStatus.CalInterp; break;
                }
                // Stored as the enum's integer value.
                pConfig.Settings["DTF"]["SETUP"]["CALS11STATUS"].intValue = (int)cal11;
                pConfig.Settings["DTF"]["SETUP"]["CALS21STATUS"].intValue = (int)cal21;

                pConfig.Settings["DTF"]["SETUP"]["MKLAYOUT"].intValue
                    = EncodeMkLayout(plotter1.MarkerLayout);

                pConfig.Settings["DTF"]["SETUP"]["PRINTSCREENDIR"].Value = PrintScreenDir;
                pConfig.Settings["DTF"]["SETUP"]["TRACEDIR"].Value = TraceDir;
                pConfig.Settings["DTF"]["SETUP"]["REPORTDIR"].Value = ReportDir;

                //Knob Setting
                pConfig.Settings["DTF"]["FREQ"]["STEPKNOBRATIO"].Value = StepKnobRatio.GetSettingsString();

                //Output Power
                pConfig.Settings["DTF"]["FREQ"]["POWERLEVEL"].Value = OutputPower.GetSettingsString();

                // DTF Settings
                pConfig.Settings["DTF"]["DTF"]["DIELECTRIC"].floatValue = (float)Dielectric.UiVal;
                pConfig.Settings["DTF"]["DTF"]["RANGE"].floatValue = (float)Range.UiVal;
                pConfig.Settings["DTF"]["DTF"]["WINDOW"].intValue = Window.UiVal;

                // Written as "on" or "off", the strings SwSettingsLoad tests for.
                if (EnableOnScreenKeyboard)
                    pConfig.Settings["DTF"]["SETUP"]["SCREENKEYBOARD"].Value = "on";
                else
                    pConfig.Settings["DTF"]["SETUP"]["SCREENKEYBOARD"].Value = "off";

                pConfig.Settings["DTF"]["SETUP"]["OPERATOR"].Value = OperatorName;
                pConfig.Settings["DTF"]["SETUP"]["SITE"].Value = Site;

                // Nothing reaches the file until this call.
                pConfig.Save(FilePath);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "SwSettingsSave", MessageBoxButtons.OK);
            }
        }
        /// <summary>
        /// Reads USEKNOB from Kn00.xml in the device folder; only a value of 1 gives true. If
        /// reading throws, a default file with USEKNOB = 1 is written and read once more with retry
        /// false, so there is at most one retry. If that read also fails, the initial default true
        /// is returned.
        /// </summary>
        private bool LoadUseKnobStatus(bool retry = true)
        {
            bool f_Use_Knob = true;
            string basePath = DeviceInfoHw.FolderPath;

            //Check for Kn00.xml File / If not exists, create one, if exists, load the value 
            string UseKnobSettingsPath = Path.Combine(basePath, "Kn00.xml");

            try
            {
                Xmlconfig pConfig = new Xmlconfig(UseKnobSettingsPath, false);
                f_Use_Knob = pConfig.Settings["USEKNOB"].intValue == 1;
            }
            catch (Exception)
            {
                //If Settings could not be loaded, save the default value.
                if (retry) { SaveUseKeyboardStatus(); f_Use_Knob = LoadUseKnobStatus(false); }
            }
            return f_Use_Knob;
        }
        /// <summary>
        /// Same pattern as LoadUseKnobStatus, for USEHW in Kn01.xml, with true as the default.
        /// </summary>
        private bool LoadUseHwStatus(bool retry = true)
        {
            bool f_Use_HW = true;
            string basePath = DeviceInfoHw.FolderPath;

            //Check for Kn01.xml File / If not exists, create one, if exists, load the value 
            string UseHwSettingsPath = Path.Combine(basePath, "Kn01.xml");

            try
            {
                Xmlconfig pConfig = new Xmlconfig(UseHwSettingsPath, false);
                f_Use_HW = pConfig.Settings["USEHW"].intValue == 1;
            }
            catch (Exception)
            {
                //If Settings could not be loaded, save the default value.
                if (retry) { SaveUseHwStatus(); f_Use_HW = LoadUseHwStatus(false); }
            }
            return f_Use_HW;
        }

        /// <summary>
        /// Writes Kn00.xml with USEKNOB = 1. A failure is shown in a message box and not rethrown,
        /// so the retry in LoadUseKnobStatus then ends with its default.
        /// </summary>
        private void SaveUseKeyboardStatus()
        {
            string basePath = DeviceInfoHw.FolderPath;

            //Create the Kn00.xml File with the default value 
            string UseKeyboardSettingsPath = Path.Combine(basePath, "Kn00.xml");

            try
            {
                Xmlconfig pConfig = new Xmlconfig(UseKeyboardSettingsPath, true);

                //Save Files
                pConfig.Settings["USEKNOB"].intValue = 1;
                pConfig.Save(UseKeyboardSettingsPath);
            }
            catch (Exception ex)
            {
                string msg = string.Format("SaveUseKeyboardStatus error:\n{0}", ex.Message);
                MessageBox.Show(msg);
            }

        }
        /// <summary>
        /// Writes Kn01.xml with USEHW = 1. Errors are shown and not rethrown, so LoadUseHwStatus
        /// falls back to its default.
        /// </summary>
        private void SaveUseHwStatus()
        {
            string basePath = DeviceInfoHw.FolderPath;

            //Create the Kn01.xml File with the default value 
            string UseHwSettingsPath = Path.Combine(basePath, "Kn01.xml");

            try
            {
                Xmlconfig pConfig = new Xmlconfig(UseHwSettingsPath, true);

                //Save Files
                pConfig.Settings["USEHW"].intValue = 1;
                pConfig.Save(UseHwSettingsPath);
            }
            catch (Exception ex)
            {
                string msg = string.Format("SaveUseHwStatus error:\n{0}", ex.Message);
                MessageBox.Show(msg);
            }

        }
        /// <summary>
        /// Reads ServiceStatus from Srv01.xml and returns true only when it equals the fixed string
        /// compared here; the default is false. On a read failure, SaveServiceStatus writes a
        /// default file and the read is tried once more.
        /// </summary>
        private bool LoadServiceStatus(bool retry = true)
        {
            bool f_Service = false;
            string basePath = DeviceInfoHw.FolderPath;

            //Check for Srv01.xml File / If not exists, create one, if exists, load the value 
            string ServiceStatusPath = Path.Combine(basePath, "Srv01.xml");

            try
            {
                Xmlconfig pConfig = new Xmlconfig(ServiceStatusPath, false);
                f_Service =  pConfig.Settings["ServiceStatus"].Value == "<SERVICE_PASSWORD>";
            }
            catch (Exception)
            {
                //If Settings could not be loaded, save the default value.
                if (retry) { SaveServiceStatus(); f_Service = LoadServiceStatus(false); }
            }
            return f_Service;
        }
        /// <summary>
        /// Writes Srv01.xml with ServiceStatus set to None. Errors are shown in a message box, not
        /// rethrown.
        /// </summary>
        private void SaveServiceStatus()
        {
            string basePath = DeviceInfoHw.FolderPath;

            //Create the Srv01.xml File with the default value 
            string ServiceStatusPath = Path.Combine(basePath, "Srv01.xml");

            try
            {
                Xmlconfig pConfig = new Xmlconfig(ServiceStatusPath, true);

                //Save Files
                pConfig.Settings["ServiceStatus"].Value = "None";
                pConfig.Save(ServiceStatusPath);
            }
            catch (Exception ex)
            {
                string msg = string.Format("SaveServiceStatus error:\n{0}", ex.Message);
                MessageBox.Show(msg);
            }
        }
        /// <summary>
        /// Check the values of the GUI settings read from the local file.
        /// </summary>
        private void SwSettingsCheck()
        {
            // Keeps TraceSelected within 1..3; it is overwritten with 1 further down anyway.
            if ((TraceSelected <= 0) || (TraceSelected >= 4))
                TraceSelected = 1;

            // Each frequency outside MinFreq..MaxFreq is reset on its own. If the pair is then not
            // strictly increasing, both are reset; for example, start 3000 and stop 1000, both in
            // range, give the two defaults.
            if ((StartFrequency.UiVal < MinFreq) || (StartFrequency.UiVal > MaxFreq))
                StartFrequency.UiVal = StartFrequencyDefault;
            if ((StopFrequency.UiVal < MinFreq) || (StopFrequency.UiVal > MaxFreq))
                StopFrequency.UiVal = StopFrequencyDefault;
            if (StartFrequency.UiVal >= StopFrequency.UiVal)
            {
                StartFrequency.UiVal = StartFrequencyDefault;
                StopFrequency.UiVal = StopFrequencyDefault;
            }

            // Each of the four traces is checked before its state is set to fixed values below.
            CheckTraces(0);
            CheckTraces(1);
            CheckTraces(2);
            CheckTraces(3);

            // BwFilterIdx must be a valid index into FilterBwPreset.
            if ((BwFilterIdx.UiVal < 0) || (BwFilterIdx.UiVal >= FilterBwPreset.Length))
                BwFilterIdx.UiVal = 0;

            if ((SweepPointN.UiVal < SweepPointNMin) || (SweepPointN.UiVal > SweepPointNMax))
                SweepPointN.UiVal = SweepPointNDefault;

            // DTF_AdjustFrequencies runs once after the dielectric check and again after range and
            // window are checked, so the final frequencies are computed from the corrected range
            // and window.
            CheckDielectric();
            DTF_AdjustFrequencies();
            CheckRange();
            CheckWindow();
            DTF_AdjustFrequencies();

            // After the checks, the trace setup is reset unconditionally, whatever was loaded:
            // trace 1 selected, only the first trace ON, and all traces S11, LogMag and Data mode.
            TraceSelected = 1;

            TraceStateVector[0] = TraceState.ON;
            TraceStateVector[1] = TraceState.OFF;
            TraceStateVector[2] = TraceState.OFF;
            TraceStateVector[3] = TraceState.OFF;

            TraceMeasVector[0] = TraceMeas.S11;
            TraceMeasVector[1] = TraceMeas.S11;
            TraceMeasVector[2] = TraceMeas.S11;
            TraceMeasVector[3] = TraceMeas.S11;

            TraceFormatVector[0] = TraceFormat.LogMag;
            TraceFormatVector[1] = TraceFormat.LogMag;
            TraceFormatVector[2] = TraceFormat.LogMag;
            TraceFormatVector[3] = TraceFormat.LogMag;

            TraceDisplayModeVector[0] = TraceDisplayMode.Data;
            TraceDisplayModeVector[1] = TraceDisplayMode.Data;
            TraceDisplayModeVector[2] = TraceDisplayMode.Data;
            TraceDisplayModeVector[3] = TraceDisplayMode.Data;

            // The default scale, point-per-division, reference level and reference position
            // setters are then called for trace indices 0..3, after the formats are fixed above.
            SetScaleDefaultParameter();
            SetPointPerDivDefaultValue(0);
            SetPointPerDivDefaultValue(1);
            SetPointPerDivDefaultValue(2);
            SetPointPerDivDefaultValue(3);
            SetRefLevelDefaultValue(0);
            SetRefLevelDefaultValue(1);
            SetRefLevelDefaultValue(2);
            SetRefLevelDefaultValue(3);
            SetRefPositionDefaultValue(0);
            SetRefPositionDefaultValue(1);
            SetRefPositionDefaultValue(2);
            SetRefPositionDefaultValue(3);
        }

        #endregion
    }
}
