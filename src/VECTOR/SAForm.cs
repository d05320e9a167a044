/*
 * Holds per-trace marker and display-scale state for a four-trace sweep display, and turns values
 * typed into the parameter text box, or single up/down steps, into updates of that state. Markers
 * live in a trace-by-marker grid; enabling, selecting, clamping to the start/stop span and
 * snapping to sweep points are all done by scanning that grid. Scale values sit in arrays indexed
 * by a measurement id derived from the trace format and by trace index. Each scale setter stores a
 * value, clamps it, redraws the plot and reloads the matching menu row. Sweep setup setters change
 * shared parameters and raise SendSweepTableFlag.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Threading;
using mcl_pm64;

namespace VECTOR
{
    public partial class SAForm : Form
    {
        #region Class constants definition
        private const double StartFrequencyDefault = 1;
        private const double StopFrequencyDefault = 30;
        /// <summary>
        /// Works out to (1 + 30) / 2 = 15.5, the middle of the default span.
        /// </summary>
        private const double CenterFrequencyDefault = (StartFrequencyDefault + StopFrequencyDefault) / 2.0;
        /// <summary>
        /// Works out to 30 - 1 = 29, so the default center and span describe the same range as the
        /// default start and stop.
        /// </summary>
        private const double FrequencySpanDefault = StopFrequencyDefault - StartFrequencyDefault;
        private const double PointPerDivDefault = 5;
        private const double PointPerDivDbDefault = 10;
        /// <summary>
        /// 180 / 10 = 18 degrees per division by default for phase traces.
        /// </summary>
        private const double PointPerDivDegDefault = 180.0 / 10.0;
        private const double RefLevelDefault = 0.0;
        private const double RefPositionDefault = 5;
        private const int SweepTimeDefault = 1000;
        private const int MeasPointTimeDefault = 25;
        private const int SweepPointNDefault = 401;
        private const int BwFilterIdxDefault = 0;
        private const double MinFreq = 0.1;
        private const double MaxFreq = 3000.0f;
        private const int SweepTimeMin = 10;
        private const int SweepTimeMax = 5000;
        private const int SweepPointNMin = 11;
        /// <summary>
        /// 64 * 250 + 1 = 16001 points at most.
        /// </summary>
        private const int SweepPointNMax = USB_PACKET_SIZE * 250 + 1;
        private const double RefLevelDbMin = -100;
        private const double RefLevelDbMax = +100;
        private const double RefLevelDegMin = -180;
        private const double RefLevelDegMax = +180;
        private const double RefPositionMin = 0.0;
        private const double RefPositionMax = 10.0;
        private const double ScaleDbMin = 0.1;
        private const double ScaleDbMax = 50.0;
        private const double ScaleDegMin = 0.5;
        private const double ScaleDegMax = 90.0;
        private const string STR_MARKER_ON = "ON";
        private const string STR_MARKER_OFF = "-";
        /// <summary>
        /// Bit masks, one per S-parameter. S22 is bit 4 and S12 is bit 8, which is a different
        /// order from the 3 and 4 that GetMeasureNumber gives them.
        /// </summary>
        private const int MEAS_STATUS_MASK_S11 = 1;
        private const int MEAS_STATUS_MASK_S21 = 2;
        private const int MEAS_STATUS_MASK_S22 = 4;
        private const int MEAS_STATUS_MASK_S12 = 8;
        private const int MEAS_STATUS_MASK_CWDBG = 1;
        private const int TRACE_NUMBER = 4;
        private const string FREQ_FORMAT = "###0.000000";
        private const string FREQ_FORMAT_MARKER = "###0.000###";
        /// <summary>
        /// Three-section format for positive, negative and zero values, so zero prints as "+0.00"
        /// and the sign is always shown.
        /// </summary>
        private const string AMPL_DB_FORMAT = "+##0.00;-##0.00;+##0.00";
        private const string AMPL_DEG_FORMAT = "+##0.00;-##0.00;+##0.00";
        private const int MARKER_PER_TRACE = 8;
        private const int MARKER_01_INDEX = 0;
        private const int MARKER_02_INDEX = 1;
        private const int MARKER_03_INDEX = 2;
        private const int MARKER_04_INDEX = 3;
        private const int MARKER_05_INDEX = 4;
        private const int MARKER_06_INDEX = 5;
        private const int MARKER_07_INDEX = 6;
        private const int MARKER_08_INDEX = 7;
        private const int VNA_STATUS_CAL_TERM_FLG = 1;
        private const int USB_PACKET_SIZE = 64;
        private const int CMD_SWEEP_TABLE = 4;
        private const int CMD_RECV_DATA = 5;
        private const int CMD_START_CAL = 6;
        private const int CMD_RESET_FLG_CAL_TERM = 7;
        private const int CMD_SET_MEAS = 8;
        private const int VNA_CMD_GET_INFO_DEV = 16;
        #endregion

        private System.ComponentModel.IContainer components;
        private EVRIVEX_FastPlotterControl plotter1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label lblParamName;
        private System.Windows.Forms.Button btnTrace2;
        private System.Windows.Forms.Button btnTrace4;
        private System.Windows.Forms.Button btnTrace3;
        private System.Windows.Forms.Button btnTrace1;
        private DualFontButton btn1;
        private DualFontButton btn2;
        private DualFontButton btn3;
        private DualFontButton btn4;
        private DualFontButton btn5;
        private DualFontButton btn6;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Label labelMM;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.TextBox txtParamEdit;
        private System.Windows.Forms.Label labelMode;
        private System.Windows.Forms.Label lblCalibration;
        private System.Windows.Forms.Label lblCpu;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.Label labelLevelBatt;
        private System.Windows.Forms.PictureBox pictureCharge;
        private System.Windows.Forms.PictureBox pictureBatt;
        private System.Windows.Forms.PictureBox pictureBoxKeyboard;

        private bool UseHw;
        private LoadingForm LoadForm;
        public DeviceInfoHwClass DeviceInfoHw;
        public int NewInstrumentModeId;
        public bool FlagCloseSoftware;
        private bool KnobConnected;
        private System.Threading.Thread KnobThread;
        private bool RunKnobThread;
        private bool IsBatteryDevHandleOpened;
        private int IdBattery;
        private bool EnableOnScreenKeyboard;
        private OnScreenKeyboardInterface OskInterface;
        /// <summary>
        /// One-based trace number; every use here subtracts 1 to index the trace arrays.
        /// </summary>
        private int TraceSelected;
        private TraceState[] TraceStateVector;
        private TraceMeas[] TraceMeasVector;
        private TraceFormat[] TraceFormatVector;
        private TraceDisplayMode[] TraceDisplayModeVector;
        /// <summary>
        /// Indexed [measurement id from GetTraceMeasId(format), trace index], so each trace keeps
        /// separate scale values for each format id.
        /// </summary>
        private DoubleParameter[,] PointPerDiv;
        private DoubleParameter[,] RefLevel;
        private DoubleParameter[,] RefPosition;
        private bool CwDbgFlg;
        private UshortParameter CwStopPointIdx;
        private DoubleParameter StartFrequency;
        private DoubleParameter StopFrequency;
        private DoubleParameter CenterFrequency;
        private DoubleParameter FrequencySpan;
        private int FreqMode;
        /// <summary>
        /// Sweep point frequencies in Hz; marker code multiplies entries by 1e-6 to compare them
        /// with the MHz start and stop values.
        /// </summary>
        private uint[] FreqTable;
        private IntParameter SweepTime;
        private IntParameter MeasPointTime;
        private IntParameter SweepPointN;
        private int[] FilterBwPreset;
        private string[] FilterBwPresetStr;
        private IntParameter BwFilterIdx;
        private Menu CurrentMenu;
        private int SelectedButton;
        private SAForm.MenuList SelectedMenu;
        /// <summary>
        /// Grid of [trace index, marker index], sized TRACE_NUMBER by MARKER_PER_TRACE.
        /// </summary>
        public Marker[,] markers;
        /// <summary>
        /// Zero-based marker index within the selected trace, used with TraceSelected - 1 to
        /// address the grid.
        /// </summary>
        private int SelectedMarker;
        private int[] LevelPreset;
        private string[] LevelPresetStr;
        private int LevelIdx;
        private int MeasurementConfig;
        private int TracesStatus;
        private int ActiveMkNumber;
        private float Power;
        private int RxAtten;
        private bool StartCalFlag;
        private bool SetMeasFlag;
        private bool SaveDataToReferenceFlg;
        private bool ResetReferenceFlg;
        private bool RunSAThread;
        private System.Threading.Thread SAThread;
        private bool PerfCounterOk;
        private System.Diagnostics.PerformanceCounter TotalCpuCounter;
        private System.Diagnostics.PerformanceCounter VNACpuCounter;
        private int CoreCount;
        private System.Random rnd_gen;
        private string SettingFilePath;
        private bool shutdownPC;
        private double IncrFreqStep;
        private double freqOffset;

        /// <summary>
        /// Fills every cell of the already allocated markers grid. It must run before any other
        /// marker method, because those dereference the cells without a null check.
        /// </summary>
        private void CreateMarkers()
        {
            for (int traceNum = 0; traceNum < TRACE_NUMBER; ++traceNum)
            {
                for (int markerNum = 0; markerNum < MARKER_PER_TRACE; ++markerNum)
                {
                    markers[traceNum, markerNum] = new Marker();
                }
            }
        }

        // Returns a string representing the state of the marker
        private string GetMarkerState(int traceNumber, int markerNumber)
        {
            // Indices at or above the trace or marker limits give "-" instead of indexing past the
            // grid.
            string mkState = STR_MARKER_OFF;
            if ((traceNumber < TRACE_NUMBER) && (markerNumber < MARKER_PER_TRACE))
            {
                if (markers[traceNumber, markerNumber].Enabled)
                    mkState = STR_MARKER_ON;
            }
            return mkState;
        }
        // Returns the id of the selected marker
        private int GetSelectedMarker()
        {
            // Scans trace by trace and returns only the marker index, not its trace. A selected
            // marker in a lower trace wins, and 0 comes back both when marker 0 is selected and
            // when nothing is selected.
            for (int trIdx = 0; trIdx < TRACE_NUMBER; trIdx++)
            {
                for (int mkIdx = 0; mkIdx < MARKER_PER_TRACE; mkIdx++)
                {
                    if (markers[trIdx, mkIdx].Selected)
                        return mkIdx;
                }
            }
            return 0;
        }
        // Deselect all the markers
        private void DeselectAllMarkers()
        {
            for (int trIdx = 0; trIdx < TRACE_NUMBER; trIdx++)
            {
                for (int mkIdx = 0; mkIdx < MARKER_PER_TRACE; mkIdx++)
                {
                    markers[trIdx, mkIdx].Selected = false;
                }
            }
        }
        // Return true if at least one marker is enabled
        private bool AtLeastOneMarkerEnabled()
        {
            // Stops at the first enabled marker it finds, so the result is true as soon as any
            // trace has one.
            for (int trIdx = 0; trIdx < TRACE_NUMBER; trIdx++)
            {
                for (int mkIdx = 0; mkIdx < MARKER_PER_TRACE; mkIdx++)
                {
                    if (markers[trIdx, mkIdx].Enabled)
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Return true if at least one marker is enabled for the trace index specified
        /// </summary>
        /// <param name="traceIndex">Identifier of the trace</param>
        /// <returns>True if at least one marker of the trace is enabled otherwise false</returns>
        private bool AtLeastOneMarkerEnabled(int traceIndex)
        {
            for (int mkIdx = 0; mkIdx < MARKER_PER_TRACE; mkIdx++)
            {
                if (markers[traceIndex, mkIdx].Enabled)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Return the number of the first enabled marker of the selected trace
        /// </summary>
        /// <param name="traceIndex">Identifier of the trace</param>
        /// <returns>Marker identifier</returns>
        private int FirstEnabledMarker(int traceIndex)
        {
            int ret = 0;

            // Verify is the identifier received is right
            if ((traceIndex < 0) || (traceIndex >= MARKER_PER_TRACE))
                return ret;

            // Find the marker with the lowest id
            for (int mkIdx = 0; mkIdx < MARKER_PER_TRACE; mkIdx++)
            {
                // Picks the lowest enabled index. For example, with markers 2 and 5 enabled it
                // returns 2. When none are enabled it returns 0, the same as for marker 0.
                if (markers[traceIndex, mkIdx].Enabled)
                {
                    ret = mkIdx;
                    break;
                }
            }

            return ret;
        }
        // One or more marker states updates. Returns true if one or more Marker Status changed.
        private bool UpdateMarkersState(int traceNumber, int markerNumber)
        {
            //If the marker is Off, then Turn on the Marker and make it selected
            if (markers[traceNumber, markerNumber].Enabled == false)
            {
                markers[traceNumber, markerNumber].Enabled = true;
                DeselectAllMarkers();
                markers[traceNumber, markerNumber].Selected = true;
            }

            //If the marker is On and selected, then Turn off the marker and select the Next 
            //Marker on Screen
            else if ((markers[traceNumber, markerNumber].Enabled == true)
            && (markers[traceNumber, markerNumber].Selected == true))
            {
                markers[traceNumber, markerNumber].Enabled = false;
                markers[traceNumber, markerNumber].Selected = false;
                // Reset first, so SelectedMarker stays 0 when no other enabled marker is left in
                // this trace.
                SelectedMarker = 0;
                //Check for any other marker in this trace        
                for (int counter = 0; counter < MARKER_PER_TRACE; ++counter)
                {
                    // Hands the selection to the lowest enabled marker. For example, turning off
                    // selected marker 3 while marker 1 is on selects marker 1, sets SelectedMarker
                    // to 1 and returns false.
                    if (markers[traceNumber, counter].Enabled == true)
                    {
                        markers[traceNumber, counter].Selected = true;
                        SelectedMarker = counter;
                        return false;
                    }
                }
                //No Other Marker Found in this Trace
            }

            //If the Marker is On and Not Selected then simply make the Marker selected            
            else if ((markers[traceNumber, markerNumber].Enabled == true)
            && (markers[traceNumber, markerNumber].Selected == false))
            {
                markers[traceNumber, markerNumber].Enabled = true;
                DeselectAllMarkers();
                markers[traceNumber, markerNumber].Selected = true;
            }

            //Update the Marker Column     
            else
            {
                markers[traceNumber, markerNumber].Enabled = false;
                DeselectAllMarkers();
                markers[traceNumber, markerNumber].Selected = false;
                SelectedMarker = 0;
            }
            return true;
        }

        private void DisplaySelMarkerFreq()
        {
            // TraceSelected is one-based; the grid is zero-based.
            int traceIndex = TraceSelected - 1;

            double freq = markers[traceIndex, SelectedMarker].AbscissaValue; // (in MHz)

            // Must be limited between the increasing start and stop frequency
            if (freq < StartFrequency.UiVal) {
                freq = StartFrequency.UiVal;
                markers[traceIndex, SelectedMarker].AbscissaValue = freq;
            }
            if (freq > StopFrequency.UiVal) {
                freq = StopFrequency.UiVal;
                markers[traceIndex, SelectedMarker].AbscissaValue = freq;
            }
            // Shows the marker number as one-based, so SelectedMarker 0 appears as "Mk1 Freq.".
            lblParamName.Text = string.Format("Mk{0} Freq.", SelectedMarker + 1);
            txtParamEdit.Text = string.Format("{0}MHz", freq.ToString(FREQ_FORMAT));
        }

        /// <summary>
        /// Marker cliped between Start and Stop frequency
        /// </summary>
        private void UpdateMkFreqIdx()
        {
            // Only traces that are ON are touched, and only their enabled markers. Disabled
            // markers keep whatever frequency they had.
            for (int traceIndex = 0; traceIndex < TRACE_NUMBER; traceIndex++)
            {
                if (TraceStateVector[traceIndex] == TraceState.ON)
                {
                    for (int mkIdx = 0; mkIdx < MARKER_PER_TRACE; mkIdx++)
                    {
                        Marker mk = markers[traceIndex, mkIdx];
                        if (mk.Enabled)
                        {
                            if (mk.AbscissaValue < StartFrequency.UiVal)
                            {
                                mk.AbscissaValue = StartFrequency.UiVal;
                            }
                            if (mk.AbscissaValue > StopFrequency.UiVal)
                            {
                                mk.AbscissaValue = StopFrequency.UiVal;
                            }
                        }
                    }
                }
            }
        }



        private double CheckMkFrequency(double freq)
        {
            // Clamps to the span. Stop is checked last, so if start were above stop the result
            // would be the stop frequency.
            double retVal = freq;
            if (freq < StartFrequency.UiVal) retVal = StartFrequency.UiVal;
            if (freq > StopFrequency.UiVal) retVal = StopFrequency.UiVal;
            return retVal;
        }
        private int SetMkFreq(double coeff)
        {
            string str;
            double num, val;
            int traceIdx = TraceSelected - 1;

            // Text that holds no number skips the update but still redisplays the stored marker
            // frequency below.
            if (ExtractNumFromString(txtParamEdit.Text, out str))
            {
                try
                {
                    num = System.Convert.ToDouble(str);
                    // The typed number is scaled by the caller's coeff before clamping. For
                    // example, "1.5" with coeff 1 stores 1.5, and with coeff 1000 stores 1500,
                    // which is then clamped to a stop of 30.
                    val = num * coeff;
                }
                catch (System.Exception)
                {
                    // A parse failure returns at once, without redisplaying or moving focus, so
                    // the box keeps the rejected text.
                    return 0;
                }
                markers[traceIdx, SelectedMarker].AbscissaValue = CheckMkFrequency(val);
            }
            DisplaySelMarkerFreq();
            // Focus goes back to the edit box so the next key press edits the value again.
            this.ActiveControl = txtParamEdit;
            return 0;
        }

        private int SetMkFreqIncr(IncrDirection IncrDir, double IncrCount)
        {
            int traceIndex = TraceSelected - 1;

            // Steps by sweep points, not by frequency. The new index reads FreqTable directly, so
            // it has to stay inside the table's filled range.
            markers[traceIndex, SelectedMarker].FreqVectorIdx.Incr(IncrDir, IncrCount);
            // Hz to MHz; for example, a table entry of 15500000 gives 15.5.
            markers[traceIndex, SelectedMarker].AbscissaValue = System.Convert.ToDouble(FreqTable[markers[traceIndex, SelectedMarker].FreqVectorIdx.UiVal]) * 1e-6; // in MHz;
            LoadMkSelFreqCb(0);
            return 0;
        }

        /// <summary>
        /// coeff is ignored; each call moves the marker up exactly one sweep point.
        /// </summary>
        private int MkFreqUp(double coeff)
        {
            SetMkFreqIncr(IncrDirection.Up, 1);
            return 0;
        }

        /// <summary>
        /// coeff is ignored; each call moves the marker down exactly one sweep point.
        /// </summary>
        private int MkFreqDown(double coeff)
        {
            SetMkFreqIncr(IncrDirection.Down, 1);
            return 0;
        }
        /// <summary>
        /// Finds the sweep point nearest to a frequency in Hz. It expects the first SweepPointN
        /// entries of FreqTable to be ascending. An exact hit clears PointChanged; a frequency
        /// between two points sets it. Below the first entry or above the last it returns -1 and
        /// leaves PointChanged as it was.
        /// </summary>
        private int FindMkIdx(uint MkFreqHz, uint[] FreqTable, ref bool PointChanged)
        {
            int mkIdx = -1;
            bool found = false;
            if (MkFreqHz == FreqTable[0])
            {
                mkIdx = 0;
                found = true;
                PointChanged = false;
            }
            else
            {
                for (int idx = 1; idx < SweepPointN.UiVal && found == false; idx++)
                {
                    if (MkFreqHz == FreqTable[idx])
                    {
                        found = true;
                        PointChanged = false;
                        mkIdx = idx;
                    }
                    else if (MkFreqHz > FreqTable[idx - 1] && MkFreqHz < FreqTable[idx])
                    {
                        // Cannot wrap, because this branch runs only when MkFreqHz lies strictly
                        // between the two entries.
                        uint distance1 = MkFreqHz - FreqTable[idx - 1];
                        uint distance2 = FreqTable[idx] - MkFreqHz;
                        // Ties go to the upper point. For example, with entries 1000000 and
                        // 1100000, a marker at 1040000 (distances 40000 and 60000) gives the lower
                        // index, and 1050000 (a tie) gives the upper one.
                        if (distance2 <= distance1)
                        {
                            mkIdx = idx;
                        }
                        else
                        {
                            mkIdx = idx - 1;
                        }
                        found = true;
                        PointChanged = true;
                    }
                }
            }
            return mkIdx;
        }

        /// <summary>
        /// Applies the same abscissa unit to all eight markers of one trace; GenerateMkString
        /// prints it after the frequency.
        /// </summary>
        private void AssignTraceMkXlabel(int TraceIdx, string Xlabel)
        {
            for (int markerIdx = 0; markerIdx < MARKER_PER_TRACE; markerIdx++)
            {
                markers[TraceIdx, markerIdx].AbscissaUnit = Xlabel;
            }
        }
        /// <summary>
        /// Sets the ordinate unit and the format type for all markers of a trace; the format type
        /// picks the number format in GenerateMkString.
        /// </summary>
        private void AssignTraceMkYlabel(int TraceIdx, string Ylabel, Marker.FormatTypeEnum FormatType)
        {
            for (int markerIdx = 0; markerIdx < MARKER_PER_TRACE; markerIdx++)
            {
                markers[TraceIdx, markerIdx].OrdinateUnit = Ylabel;
                markers[TraceIdx, markerIdx].FormatType = FormatType;
            }
        }
        private string GenerateMkString(int TraceIdx, int MkIdx)
        {
            string mkString = "";
            string formatScale = AMPL_DB_FORMAT;
            Marker mk = markers[TraceIdx, MkIdx];
            // Extract format scale
            if (mk.FormatType == Marker.FormatTypeEnum.LOG_MAG) formatScale = AMPL_DB_FORMAT;
            if (mk.FormatType == Marker.FormatTypeEnum.PHASE) formatScale = AMPL_DEG_FORMAT;
            // For example, marker index 1 at 15.5 with units "MHz" and "dB" and a value of -3.2
            // gives "Mk2 15.500MHz -3.20dB".
            mkString = string.Format("Mk{0} {1}{2} {3}{4}",
                (MkIdx + 1).ToString(),
                mk.AbscissaValue.ToString(FREQ_FORMAT_MARKER),
                mk.AbscissaUnit,
                mk.OrdinateValue.Real.ToString(formatScale),
                mk.OrdinateUnit);
            // The delta is measured against marker 0 of the same trace and is taken as an absolute
            // value. The sign section of the format still adds "+", so -3.2 against -10.0 appends
            // " D:+6.80dB".
            if (mk.DeltaEnable && MkIdx != 0)
                mkString += " D:" + Math.Abs(markers[TraceIdx, 0].OrdinateValue.Real - mk.OrdinateValue.Real).ToString(formatScale) + mk.OrdinateUnit;
            return mkString;
        }
        private void ChkActiveMkFreq()
        {
            // Same clamp as UpdateMkFreqIdx, except that it also moves disabled markers of the
            // traces that are ON.
            for (int traceIndex = 0; traceIndex < TRACE_NUMBER; traceIndex++)
            {
                if (TraceStateVector[traceIndex] == TraceState.ON)
                {
                    for (int mkIdx = 0; mkIdx < MARKER_PER_TRACE; mkIdx++)
                    {
                        if (markers[traceIndex, mkIdx].AbscissaValue < StartFrequency.UiVal)
                        {
                            markers[traceIndex, mkIdx].AbscissaValue = StartFrequency.UiVal;
                        }
                        if (markers[traceIndex, mkIdx].AbscissaValue > StopFrequency.UiVal)
                        {
                            markers[traceIndex, mkIdx].AbscissaValue = StopFrequency.UiVal;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get the trace measure  from the measure identifier received
        /// </summary>
        /// <param name="measureNumber">Identifier of the measure</param>
        /// <returns>Trace measurement</returns>
        private TraceMeas GetTraceMeasure(int measureNumber)
        {
            // Numbers outside 0 to 4 fall through and return Unassigned.
            TraceMeas traceMeas = TraceMeas.Unassigned;
            switch (measureNumber)
            {
                case 0: traceMeas = TraceMeas.Unassigned; break;
                case 1: traceMeas = TraceMeas.S11; break;
                case 2: traceMeas = TraceMeas.S21; break;
                case 3: traceMeas = TraceMeas.S12; break;
                case 4: traceMeas = TraceMeas.S22; break;
            }
            return traceMeas;
        }
        /// <summary>
        /// Get the number of the measure from the trace measured received
        /// </summary>
        /// <param name="traceMeas">Trace measured</param>
        /// <returns>Identifier of the measure</returns>
        private int GetMeasureNumber(TraceMeas traceMeas)
        {
            // Inverse of GetTraceMeasure, so the two round-trip for the five values they share.
            int measNumber = 0;
            switch (traceMeas)
            {
                case TraceMeas.Unassigned: measNumber = 0; break;
                case TraceMeas.S11: measNumber = 1; break;
                case TraceMeas.S21: measNumber = 2; break;
                case TraceMeas.S12: measNumber = 3; break;
                case TraceMeas.S22: measNumber = 4; break;
            }
            return measNumber;
        }
        /// <summary>
        /// Get the format of the trace from the number
        /// </summary>
        /// <param name="formatNumber">Identifier of the trace format</param>
        /// <returns>Format of the trace</returns>
        private TraceFormat GetTraceFormat(int formatNumber)
        {
            // Numbers outside 0 to 11 map to Unassigned. GetFormatNumber gives the inverse
            // mapping.
            TraceFormat traceFormat = TraceFormat.Unassigned;
            switch (formatNumber)
            {
                case 0:  traceFormat = TraceFormat.Unassigned; break;
                case 1:  traceFormat = TraceFormat.LogMag; break;
                case 2:  traceFormat = TraceFormat.Smith; break;
                case 3:  traceFormat = TraceFormat.Phase; break;
                case 4:  traceFormat = TraceFormat.Delay; break;
                case 5:  traceFormat = TraceFormat.Polar; break;
                case 6:  traceFormat = TraceFormat.LinMag; break;
                case 7:  traceFormat = TraceFormat.SWR; break;
                case 8:  traceFormat = TraceFormat.Real; break;
                case 9:  traceFormat = TraceFormat.Imm; break;
                case 10: traceFormat = TraceFormat.InvSmith; break;
                case 11: traceFormat = TraceFormat.UnPhase; break;
            }
            return traceFormat;
        }

        /// <summary>
        /// Get the number of the format from the trace format received
        /// </summary>
        /// <param name="traceFormat">Format of the trace</param>
        /// <returns>Identifier of the trace format</returns>
        private int GetFormatNumber(TraceFormat traceFormat)
        {
            int formatNumber = 0;
            switch (traceFormat)
            {
                case TraceFormat.Unassigned: formatNumber = 0; break;
                case TraceFormat.LogMag: formatNumber = 1; break;
                case TraceFormat.Smith: formatNumber = 2; break;
                case TraceFormat.Phase: formatNumber = 3; break;
                case TraceFormat.Delay: formatNumber = 4; break;
                case TraceFormat.Polar: formatNumber = 5; break;
                case TraceFormat.LinMag: formatNumber = 6; break;
                case TraceFormat.SWR: formatNumber = 7; break;
                case TraceFormat.Real: formatNumber = 8; break;
                case TraceFormat.Imm: formatNumber = 9; break;
                case TraceFormat.InvSmith: formatNumber = 10; break;
                case TraceFormat.UnPhase: formatNumber = 11; break;
            }
            return formatNumber;
        }

        private void CheckRefLevel(int traceIndex)
        {
            // For formats other than LogMag and Phase both limits stay 0, so any reference level
            // for them is forced to 0.
            double refLevelMin = 0.0;
            double refLevelMax = 0.0;

            if (TraceFormatVector[traceIndex] == TraceFormat.LogMag)
            {
                refLevelMin = RefLevelDbMin;
                refLevelMax = RefLevelDbMax;
            }
            if (TraceFormatVector[traceIndex] == TraceFormat.Phase)
            {
                refLevelMin = RefLevelDegMin;
                refLevelMax = RefLevelDegMax;
            }

            int measId = GetTraceMeasId(TraceFormatVector[traceIndex]);
            // Clamps within the format's range; for example, a LogMag level of 120 becomes 100,
            // and a Phase level of -200 becomes -180.
            if (RefLevel[measId, traceIndex].UiVal < refLevelMin)
            {
                RefLevel[measId, traceIndex].UiVal = refLevelMin;
            }
            if (RefLevel[measId, traceIndex].UiVal > refLevelMax)
            {
                RefLevel[measId, traceIndex].UiVal = refLevelMax;
            }
        }
        private void CheckRefPosition(int traceIndex)
        {
            int measId = GetTraceMeasId(TraceFormatVector[traceIndex]);
            // The 0 to 10 range is the same for every format, but the value is clamped in the slot
            // of the current format id.
            if (RefPosition[measId, traceIndex].UiVal < RefPositionMin)
            {
                RefPosition[measId, traceIndex].UiVal = RefPositionMin;
            }
            if (RefPosition[measId, traceIndex].UiVal > RefPositionMax)
            {
                RefPosition[measId, traceIndex].UiVal = RefPositionMax;
            }
        }
        private void CheckPointPerDiv(int traceIndex)
        {
            // Formats other than LogMag and Phase are pinned to exactly 5 per division, because
            // the minimum and maximum are equal.
            double ppDivMin = PointPerDivDefault;
            double ppDivMax = PointPerDivDefault;

            int measId = GetTraceMeasId(TraceFormatVector[traceIndex]);
            if (TraceFormatVector[traceIndex] == TraceFormat.LogMag)
            {
                ppDivMin = ScaleDbMin;
                ppDivMax = ScaleDbMax;
            }
            if (TraceFormatVector[traceIndex] == TraceFormat.Phase)
            {
                ppDivMin = ScaleDegMin;
                ppDivMax = ScaleDegMax;
            }
            // For example, a Phase scale of 100 becomes 90, and a LogMag scale of 0.05 becomes
            // 0.1.
            if (PointPerDiv[measId, traceIndex].UiVal < ppDivMin) PointPerDiv[measId, traceIndex].UiVal = ppDivMin;
            if (PointPerDiv[measId, traceIndex].UiVal > ppDivMax) PointPerDiv[measId, traceIndex].UiVal = ppDivMax;
        }

        private void SetScaleDefaultParameter()
        {
            // Resets the LogMag and Phase slots of every trace whatever format each trace
            // currently shows. Slots for other format ids are left as they are.
            int measId = 0;
            for (int traceIdx = 0; traceIdx < TRACE_NUMBER; traceIdx++)
            {
                measId = GetTraceMeasId(TraceFormat.LogMag);
                this.RefLevel[measId, traceIdx].UiVal = RefLevelDefault;
                this.RefPosition[measId, traceIdx].UiVal = RefPositionDefault;
                this.PointPerDiv[measId, traceIdx].UiVal = PointPerDivDbDefault;
                measId = GetTraceMeasId(TraceFormat.Phase);
                this.RefLevel[measId, traceIdx].UiVal = RefLevelDefault;
                this.RefPosition[measId, traceIdx].UiVal = RefPositionDefault;
                this.PointPerDiv[measId, traceIdx].UiVal = PointPerDivDegDefault;
            }
        }

        private void SetPointPerDivDefaultValue(int traceIndex)
        {
            int measId = GetTraceMeasId(TraceFormatVector[traceIndex]);
            // Formats other than LogMag and Phase leave the value unchanged.
            if (TraceFormatVector[traceIndex] == TraceFormat.LogMag)
            {
                this.PointPerDiv[measId, traceIndex].UiVal = PointPerDivDbDefault;
            }
            if (TraceFormatVector[traceIndex] == TraceFormat.Phase)
            {
                this.PointPerDiv[measId, traceIndex].UiVal = PointPerDivDegDefault;
            }
        }

        private void SetRefLevelDefaultValue(int traceIndex)
        {
            int measId = GetTraceMeasId(TraceFormatVector[traceIndex]);
            this.RefLevel[measId, traceIndex].UiVal = RefLevelDefault;
        }

        private void SetRefPositionDefaultValue(int traceIndex)
        {
            int measId = GetTraceMeasId(TraceFormatVector[traceIndex]);
            this.RefPosition[measId, traceIndex].UiVal = RefPositionDefault;
        }

        private string FormatScaleString(int traceIndex)
        {
            // Gives "" for formats other than LogMag and Phase, because both the value and the
            // unit stay empty.
            string scaleStr = "";
            string scaleUnit = "";
            string scaleVal = "";

            int measId = GetTraceMeasId(TraceFormatVector[traceIndex]);
            if (TraceFormatVector[traceIndex] == TraceFormat.Phase)
            {
                scaleUnit = "deg/div";
                double pointPerDiv = PointPerDiv[measId, traceIndex].UiVal;
                // "##0.#" keeps at most one decimal and drops a zero decimal, so 18 prints "18"
                // and 2.5 prints "2.5", giving "18deg/div".
                scaleVal = pointPerDiv.ToString("##0.#");
            }
            if (TraceFormatVector[traceIndex] == TraceFormat.LogMag)
            {
                scaleUnit = "dB/div";
                scaleVal = PointPerDiv[measId, traceIndex].UiVal.ToString("##0.#");
            }
            scaleStr = string.Format("{0}{1}", scaleVal, scaleUnit);
            return scaleStr;
        }

        private string FormatRefLevel(int traceIndex)
        {
            string refLevelStr = "";
            string refLevelUnit = "";
            string refLevelVal = "";

            int measId = GetTraceMeasId(TraceFormatVector[traceIndex]);
            if (TraceFormatVector[traceIndex] == TraceFormat.Phase)
            {
                refLevelUnit = "deg";
                double refLevel = RefLevel[measId, traceIndex].UiVal;
                refLevelVal = refLevel.ToString("##0.#");
            }
            if (TraceFormatVector[traceIndex] == TraceFormat.LogMag)
            {
                // The default level of 0 prints as "0dBm". As with the scale string, other formats
                // give "".
                refLevelUnit = "dBm";
                refLevelVal = RefLevel[measId, traceIndex].UiVal.ToString("##0.#");
            }
            refLevelStr = string.Format("{0}{1}", refLevelVal, refLevelUnit);
            return refLevelStr;
        }
        private string FormatRefPos(int traceIndex)
        {
            string refPosStr = "";

            int measId = GetTraceMeasId(TraceFormatVector[traceIndex]);
            // Default ToString, so the default position 5 prints as "5".
            refPosStr = RefPosition[measId, traceIndex].UiVal.ToString();
            return refPosStr;
        }

        private int SetRefLevelIncr(IncrDirection IncrDir, double IncrCount)
        {
            int traceIndex = TraceSelected - 1;
            int measId = GetTraceMeasId(TraceFormatVector[traceIndex]);

            // Steps, then clamps, then redraws, then refreshes menu row 1. Row numbers 1, 2 and 3
            // match the SelectedButton cases in ScaleParamUp and ScaleParamDown.
            RefLevel[measId, traceIndex].Incr(IncrDir, IncrCount);
            CheckRefLevel(traceIndex);
            InitPlotCb();
            LoadScaleMenuCb(1);
            return 0;
        }

        private int SetRefPosIncr(IncrDirection IncrDir, double IncrCount)
        {
            int traceIndex = TraceSelected - 1;
            int measId = GetTraceMeasId(TraceFormatVector[traceIndex]);

            RefPosition[measId, traceIndex].Incr(IncrDir, IncrCount);
            // Clamps the same trace as traceIndex, because TraceSelected - 1 is that index.
            CheckRefPosition(TraceSelected - 1);
            InitPlotCb();
            LoadScaleMenuCb(2);
            return 0;
        }

        private int SetPointPerDivIncr(IncrDirection IncrDir, double IncrCount)
        {
            int traceIndex = TraceSelected - 1;
            int measId = GetTraceMeasId(TraceFormatVector[traceIndex]);

            PointPerDiv[measId, traceIndex].Incr(IncrDir, IncrCount);
            CheckPointPerDiv(traceIndex);
            InitPlotCb();
            LoadScaleMenuCb(3);
            return 0;
        }

        private int SetRefLevel(double coeff)
        {
            string str;
            double num;
            int traceIndex = TraceSelected - 1;
            int measId = GetTraceMeasId(TraceFormatVector[traceIndex]);
            // coeff is ignored. Non-numeric text and parse failures both end by reloading the menu
            // row and redrawing, so the box shows the stored level again.
            if (ExtractNumFromString(txtParamEdit.Text, out str))
            {
                try
                {
                    num = System.Convert.ToDouble(str);
                }
                catch (System.Exception)
                {
                    LoadMenuScale(1);
                    InitPlot();
                    return 0;
                }
                // The typed level is stored first and clamped afterwards, so an out-of-range entry
                // ends at the nearest limit.
                RefLevel[measId, traceIndex].UiVal = num;
                CheckRefLevel(traceIndex);
            }
            LoadMenuScale(1);
            InitPlot();
            return 0;
        }

        private int SetRefPosition(double coeff)
        {
            string str;
            double num;
            int traceIndex = TraceSelected - 1;
            int measId = GetTraceMeasId(TraceFormatVector[traceIndex]);
            if (ExtractNumFromString(txtParamEdit.Text, out str))
            {
                try
                {
                    num = System.Convert.ToDouble(str);
                }
                catch (System.Exception)
                {
                    LoadMenuScale(2);
                    InitPlot();
                    return 0;
                }

                // Truncates toward zero before clamping; for example, 3.7 becomes 3, and -0.5
                // becomes 0, which is inside the range.
                RefPosition[measId, traceIndex].UiVal = (int)num;
                CheckRefPosition(TraceSelected - 1);
            }
            LoadMenuScale(2);
            InitPlot();
            return 0;
        }

        private int SetPointPerDiv(double coeff)
        {
            string str;
            double num;
            int traceIndex = TraceSelected - 1;
            int measId = GetTraceMeasId(TraceFormatVector[traceIndex]);

            if (ExtractNumFromString(txtParamEdit.Text, out str))
            {
                try
                {
                    num = System.Convert.ToDouble(str);
                }
                catch (System.Exception)
                {
                    LoadMenuScale(3);
                    InitPlot();
                    return 0;
                }
                // Stored unrounded, then clamped to the per-format limits in CheckPointPerDiv.
                PointPerDiv[measId, traceIndex].UiVal = num;
                CheckPointPerDiv(traceIndex);
            }
            LoadMenuScale(3);
            InitPlot();
            return 0;
        }

        private int ScaleParamUp(double coeff)
        {
            // SelectedButton 1, 2 and 3 step reference level, position and scale. Any other value
            // does nothing.
            switch (SelectedButton)
            {
                case 1:
                    SetRefLevelIncr(IncrDirection.Up, 1);
                    // Selects the refreshed text when nothing is selected, so the next typed digit
                    // replaces the whole value.
                    if (txtParamEdit.SelectionLength == 0) txtParamEdit.SelectAll();
                    break;
                case 2:
                    SetRefPosIncr(IncrDirection.Up, 1);
                    if (txtParamEdit.SelectionLength == 0) txtParamEdit.SelectAll();
                    break;
                case 3:
                    SetPointPerDivIncr(IncrDirection.Up, 1);
                    if (txtParamEdit.SelectionLength == 0) txtParamEdit.SelectAll();
                    break;
            }
            return 0;
        }

        private int ScaleParamDown(double coeff)
        {
            // Mirrors ScaleParamUp, stepping down; coeff is again ignored.
            switch (SelectedButton)
            {
                case 1:
                    SetRefLevelIncr(IncrDirection.Down, 1);
                    if (txtParamEdit.SelectionLength == 0) txtParamEdit.SelectAll();
                    break;
                case 2:
                    SetRefPosIncr(IncrDirection.Down, 1);
                    if (txtParamEdit.SelectionLength == 0) txtParamEdit.SelectAll();
                    break;
                case 3:
                    SetPointPerDivIncr(IncrDirection.Down, 1);
                    if (txtParamEdit.SelectionLength == 0) txtParamEdit.SelectAll();
                    break;
            }
            return 0;
        }

        private int SetFilterBwtIncr(IncrDirection IncrDir, double IncrCount)
        {
            // Steps the index into FilterBwPreset rather than the bandwidth itself.
            BwFilterIdx.Incr(IncrDir, IncrCount);
            LoadMenuSetupCb(1);
            SendSweepTableFlag = true;
            return 0;
        }

        private int SetSweepPointIncr(IncrDirection IncrDir, double IncrCount)
        {
            // Markers are clamped both before the redraw and after the flag is raised.
            SweepPointN.Incr(IncrDir, IncrCount);
            UpdateMkFreqIdx();
            InitPlotCb();
            LoadMenuSetupCb(2);
            SendSweepTableFlag = true;
            UpdateMkFreqIdx();
            return 0;
        }

        private int SetSweepTimeIncr(IncrDirection IncrDir, double IncrCount)
        {
            // The new time takes effect through the flag; the plot and menu row 3 are refreshed
            // straight away.
            SweepTime.Incr(IncrDir, IncrCount);
            SendSweepTableFlag = true;
            InitPlotCb();
            LoadMenuSetupCb(3);
            return 0;
        }

        private int SetMeasPointTimeIncr(IncrDirection IncrDir, double IncrCount)
        {
            // Refreshes menu row 4 and raises the sweep table flag after the step.
            MeasPointTime.Incr(IncrDir, IncrCount);
            InitPlotCb();
            LoadMenuSetupCb(4);
            SendSweepTableFlag = true;
            return 0;
        }
        private bool SearchInBWArray(int freq)
        {
            // Needs an exact match with a preset. On a hit it moves BwFilterIdx; on a miss the
            // index is left unchanged.
            for (int bwArrayIdx = 0; bwArrayIdx < FilterBwPreset.Length; bwArrayIdx++)
            {
                if (freq == FilterBwPreset[bwArrayIdx])
                {
                    BwFilterIdx.UiVal = bwArrayIdx; return true;
                }
            }
            return false;
        }
        private int SetFilterBwt(double coeff)
        {
            string str;
            double num;
            int filter = 0;

            if (ExtractNumFromString(txtParamEdit.Text, out str))
            {
                try
                {
                    num = System.Convert.ToDouble(str);
                    num *= coeff;
                    // Rounding to six decimals first means a product such as 0.9999999999 becomes
                    // 1 before the Mega multiplication and truncation to int.
                    num = System.Math.Round(num, 6);
                }
                catch (System.Exception)
                {
                    LoadMenuSetupCb(1);
                    InitPlot();
                    return 0;
                }
                // The cast truncates; only a result equal to one of the FilterBwPreset entries
                // changes the selected filter.
                filter = (int)(num * Mega);
                if (SearchInBWArray(filter))
                {
                    SendSweepTableFlag = true;
                }
            }
            LoadMenuSetupCb(1);
            InitPlot();
            // Raised whether or not a preset matched, but not on the parse-failure path above.
            SendSweepTableFlag = true;
            return 0;
        }

        private int SetSweepPoint(double coeff)
        {
            string str;
            int num;
            if (ExtractNumFromString(txtParamEdit.Text, out str))
            {
                try
                {
                    // Convert.ToInt32 on a string rejects decimals, so "401.5" throws and takes
                    // the restore path without changing the point count.
                    num = System.Convert.ToInt32(str);
                }
                catch (System.Exception)
                {
                    LoadMenuSetupCb(2);
                    UpdateMkFreqIdx();
                    InitPlot();
                    return 0;
                }
                // Stored as typed; this method applies no range check of its own before raising
                // the sweep table flag.
                SweepPointN.UiVal = num;
            }
            LoadMenuSetupCb(2);
            UpdateMkFreqIdx();
            InitPlot();
            SendSweepTableFlag = true;
            return 0;
        }

        private int SetSweepTime(double coeff)
        {
            string str;
            int num;

            if (ExtractNumFromString(txtParamEdit.Text, out str))
            {
                try
                {
                    // Same integer-only parsing as SetSweepPoint, so fractional times are
                    // rejected.
                    num = System.Convert.ToInt32(str);
                }
                catch (System.Exception)
                {
                    LoadMenuSetupCb(3);
                    InitPlot();
                    return 0;
                }
                SweepTime.UiVal = num;
            }
            LoadMenuSetupCb(3);
            InitPlot();
            // Set only after a successful parse or non-numeric text, not on the failure path.
            SendSweepTableFlag = true;
            return 0;
        }
    }
}
