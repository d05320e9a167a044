/*
 * Handles the marker, power, frequency-range, preset, report and plot-scaling logic of the
 * distance-to-fault form, all working on state shared across the partial class. Markers sit in a
 * trace-by-marker grid; each keeps a sweep-point index that, multiplied by a meter resolution,
 * gives its distance, and a frequency abscissa read from FreqTable. Most steps check DtfMode
 * first: in FromFile mode they swap in the file-based resolution, range, point count and frequency
 * limits. Edit handlers parse txtParamEdit, clamp the value, write it to a UiVal-backed parameter
 * and then refresh the menu and the plot. Loading a preset runs a fixed chain of check, clamp and
 * redraw steps, in order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;
using FTD2XX_NET;
using PNA4500DllInterface;
using PNA4500EncoderInterface;
using PNA4500batteryInteface;
namespace VECTOR
{
    public partial class DTFForm : Form
    {
        #region Report
        private void SaveReport()
        {
            // The graph image and the report are built from the device folder, so the PNG below is
            // written there under a fixed name each time.
            string sourceDirPath = DeviceInfoHw.FolderPath;

            string FileNameGraph = Path.Combine(sourceDirPath, "g00.png"); ;
            // The image has to exist on disk before the viewer opens, because the report params
            // refer to it by a file URI and not by the image data.
            GenerateGraphics(FileNameGraph);

            // display in report viewer
            string ReportHeaderDescription = DeviceInfoHw.NameProduct + @"  Report Ver 1.00";
            string logoURL = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "logo.jpg");
            // Only trace slots 0 to 3 are read here, so TraceStateVector and the trace-description
            // lookups need at least four entries.
            ReportParamDTF ReportParam = new ReportParamDTF(ReportHeaderDescription,
                                                "file:///" + logoURL,
                                                "REPORT Distance To Fault",
                                                "",
                                                DateTime.Now.ToLongDateString(),
                                                "file:///"+FileNameGraph,
                                                  TraceStateVector[0] == TraceState.ON,
                                                  TraceStateVector[1] == TraceState.ON,
                                                  TraceStateVector[2] == TraceState.ON,
                                                  TraceStateVector[3] == TraceState.ON,
                                                  GetTraceDescriptionForReport(0),
                                                  GetTraceDescriptionForReport(1),
                                                   GetTraceDescriptionForReport(2),
                                                   GetTraceDescriptionForReport(3),
                                                   OperatorName,
                                                   Site);
            // The marker rows are collected after the header params, and both go to the modal
            // viewer, which blocks until the user closes it.
            List<MarkerReportDTF> TraceMkVector = GetTraceMkForReport();
            ReportViewerFormDTF report = new ReportViewerFormDTF(ReportParam, TraceMkVector, EnableOnScreenKeyboard);
            report.ShowDialog();
        }

        /// <summary>
        /// Builds one report row per enabled marker on each trace that is ON, in trace order and
        /// then marker order. Example: enabled marker j = 2 on trace 1 gives label "Mk3" and flags
        /// (false, true, false, false).
        /// </summary>
        private List<MarkerReportDTF> GetTraceMkForReport()
        {
            // Pass marker description also
            List<MarkerReportDTF> TraceMkVector = new List<MarkerReportDTF>();
            for (int i = 0; i < NumOfTrace; i++)
            {
                if (TraceStateVector[i] == TraceState.ON)
                {
                    for (int j = 0; j < MARKER_PER_TRACE; j++)
                    {
                        Marker marker = markers[i, j];

                        if (marker.Enabled == true)
                        {
                            // Marker labels are 1-based for display while j is 0-based.
                            string m = string.Format("Mk{0}", (j + 1).ToString());
                            string f = string.Format("{0}{1}", marker.AbscissaValue.ToString("##0.######"), marker.AbscissaUnit);
                            // Distance comes from the sweep-point index, not from AbscissaValue;
                            // in FromFile mode the file resolution replaces the live one.
                            double v = marker.FreqVectorIdx.UiVal * meterResolution;
                            if (DtfMode == DTFMode.FromFile)
                            {
                                v = marker.FreqVectorIdx.UiVal * meterResolutionFromFile;
                            }
                            string val = string.Format(STR_FMT__RANGE, v.ToString(TO_STR__RANGE));
                            string valAmpli = "";
                            // The amplitude column is filled only for LogMag and Phase traces;
                            // every other format leaves it as an empty string.
                            switch(TraceFormatVector[i])
                            {
                                case TraceFormat.LogMag:
                                case TraceFormat.Phase:
                                    valAmpli = string.Format("{0}{1}", marker.OrdinateValue.Real.ToString(AMPL_FORMAT_MARKER), marker.OrdinateUnit);
                                    break;
                            }
                            // The four booleans tell the report which of the first four traces the
                            // row belongs to; a trace index of 4 or above would set none of them.
                            TraceMkVector.Add(new MarkerReportDTF((i == 0), (i == 1), (i == 2), (i == 3), m, f, val, valAmpli));
                        }
                    }
                }
            }
            return TraceMkVector;
        }
        #endregion

        #region Hardkeys Soft key control
        /// <summary>
        /// Builds the plot caption for the output power. Level 5 gives "Pwr: +5dBm", 0 gives "Pwr:
        /// +0dBm" and -10 gives "Pwr: -10dBm"; the "+##0" pattern is what adds the plus sign to
        /// zero and positive values.
        /// </summary>
        private string FormatPowerLevelForPlot(int Level)
        {
            string PwrString = "Pwr: ";
            string valString = (Level >= 0 ? Level.ToString("+##0") : Level.ToString("##0"));
            string unitString = "dBm";

            string outStr = string.Format("{0}{1}{2}", PwrString, valString, unitString);
            return outStr;
        }

        /// <summary>
        /// Same sign rule as the plot caption but without the "Pwr: " prefix, so -3 gives "-3dBm".
        /// </summary>
        private string FormatPowerLevel(int Level)
        {
            string valString = (Level >= 0 ? Level.ToString("+##0") : Level.ToString("##0"));
            string unitString = "dBm";

            string outStr = string.Format("{0}{1}", valString, unitString);
            return outStr;
        }

        /// <summary>
        /// Applies the typed power value and keeps the attenuation in step: attenuation is
        /// OutputPowerAtAttenuation0dB minus the power. If that reference were 10, typing -5 would
        /// give an attenuation of 15.
        /// </summary>
        private int SetPowerLevel(double coeff)
        {
            double PowerTmp;
            string strOut = "";
            // When no number can be taken from the text, nothing is changed, but the menu and plot
            // below are still refreshed.
            if (ExtractNumFromString(txtParamEdit.Text, out strOut))
            {
                try
                {
                    PowerTmp = Convert.ToDouble(strOut);
                    // Convert.ToInt32 rounds to the nearest integer with halves going to even, so
                    // -2.5 becomes -2 and 3.5 becomes 4.
                    OutputPower.UiVal = Convert.ToInt32(PowerTmp);
                    OutputPowerAttenuation.UiVal = OutputPowerAtAttenuation0dB - Convert.ToInt32(PowerTmp);
                }
                catch (Exception)
                {
                    // A failed conversion returns at once, skipping the menu and plot refresh.
                    return 0;
                }
            }
            LoadMenuPower(1);
            InitPlot(false);
            return 0;
        }

        /// <summary>
        /// Steps the power by IncrCount and then recomputes the attenuation from the new power, so
        /// the two never drift apart after arrow keys.
        /// </summary>
        private int SetPowerLevelIncr(IncrDirection IncrDir, double IncrCount)
        {
            OutputPower.Incr(IncrDir, IncrCount);
            OutputPowerAttenuation.UiVal = OutputPowerAtAttenuation0dB - OutputPower.UiVal;
            InitPlotCb(false);
            LoadMenuPowerCb(1);
            return 0;
        }

        /// <summary>
        /// The arrow key only acts when soft button 1 is selected; every path returns 0.
        /// </summary>
        private int PowerParamUp(double coeff)
        {
            switch (SelectedButton)
            {
                case 1:
                    SetPowerLevelIncr(IncrDirection.Up, 1);
                    if (txtParamEdit.SelectionLength == 0)
                    {
                        // Selecting the whole text makes the next typed digit replace the value
                        // instead of adding to it.
                        txtParamEdit.SelectAll();
                    }
                    return 0;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Mirror of PowerParamUp for the down direction, with the same button-1 gate and text
        /// selection.
        /// </summary>
        private int PowerParamDw(double coeff)
        {
            switch (SelectedButton)
            {
                case 1:
                    SetPowerLevelIncr(IncrDirection.Down, 1);
                    if (txtParamEdit.SelectionLength == 0)
                    {
                        txtParamEdit.SelectAll();
                    }
                    return 0;
                default:
                    return 0;
            }
        }

        #endregion Hardkeys

        #region Params
        /// <summary>
        /// Derives center and span from start and stop, so it must run after start or stop change.
        /// Example: start 100, stop 300 gives center 200 and span 200.
        /// </summary>
        private void AdjustCenterSpanFrequencies()
        {
            try
            {
                CenterFrequency.UiVal = (StopFrequency.UiVal + StartFrequency.UiVal) / 2;
                FrequencySpan.UiVal = StopFrequency.UiVal - StartFrequency.UiVal;
            }
            catch (Exception)
            {
                // If either assignment throws, both derived values are reset to 0 together, so
                // center and span are never left half-updated.
                CenterFrequency.UiVal = 0;
                FrequencySpan.UiVal = 0;
            }
        }

        /// <summary>
        /// Keeps start below stop and at least MinFreq. When start has reached or passed stop, stop
        /// is moved to start plus MinimumSpan; for example start 500, stop 400 and MinimumSpan 1
        /// give stop 501.
        /// </summary>
        private void CheckStartFrequency()
        {
            if (StartFrequency.UiVal >= StopFrequency.UiVal)
            {
                double tempStop = StartFrequency.UiVal + MinimumSpan;
                if (tempStop <= MaxFreq)
                {
                    StopFrequency.UiVal = tempStop;
                }
                else
                {
                    // When start plus MinimumSpan would pass MaxFreq, the pair is reset to fixed
                    // values: start to this literal and stop to MaxFreq.
                    StartFrequency.UiVal = 2999.999999;
                    StopFrequency.UiVal = MaxFreq;
                }
            }
            // The lower clamp runs after the span fix, so a start below MinFreq is raised without
            // stop being changed again.
            if (StartFrequency.UiVal < MinFreq)
            {
                StartFrequency.UiVal = MinFreq;
            }
        }

        /// <summary>
        /// Mirror of CheckStartFrequency: start is pulled down to stop minus MinimumSpan, unless
        /// that would drop below MinFreq.
        /// </summary>
        private void CheckStopFrequency()
        {
            if (StopFrequency.UiVal <= StartFrequency.UiVal)
            {
                double tempStart = StopFrequency.UiVal - MinimumSpan;
                if (tempStart >= MinFreq)
                {
                    StartFrequency.UiVal = tempStart;
                }
                else
                {
                    StartFrequency.UiVal = MinFreq;
                    // In this fallback the span is a fixed 0.000001 above MinFreq, not
                    // MinimumSpan.
                    StopFrequency.UiVal = MinFreq + 0.000001;
                }
            }
            if (StopFrequency.UiVal > MaxFreq)
            {
                StopFrequency.UiVal = MaxFreq;
            }
        }

        /// <summary>
        /// Forces center strictly inside the MinFreq to MaxFreq range and then shrinks the span so
        /// that center ± span/2 fits. Example: MinFreq 1, center 10, span 40 gives 10 - 20 &lt; 1,
        /// so span becomes (10 - 1) × 2 = 18.
        /// </summary>
        private void CheckCenterFrequency()
        {
            if (CenterFrequency.UiVal <= MinFreq)
            {
                CenterFrequency.UiVal = MinFreq + 0.000001;
                FrequencySpan.UiVal = (CenterFrequency.UiVal - MinFreq) * 2.0;
            }
            if (CenterFrequency.UiVal >= MaxFreq)
            {
                CenterFrequency.UiVal = 2999.999999;
                FrequencySpan.UiVal = (MaxFreq - CenterFrequency.UiVal) * 2.0;
            }
            // The edge checks run after the center clamps, so a span set by the clamps is trimmed
            // again if it still overflows either side.
            if ((CenterFrequency.UiVal - FrequencySpan.UiVal / 2.0) < MinFreq)
            {
                FrequencySpan.UiVal = (CenterFrequency.UiVal - MinFreq) * 2.0;
            }
            if ((CenterFrequency.UiVal + FrequencySpan.UiVal / 2.0) > MaxFreq)
            {
                FrequencySpan.UiVal = (MaxFreq - CenterFrequency.UiVal) * 2.0;
            }
        }

        /// <summary>
        /// Raises the span to MinimumSpan first and then trims it to the frequency limits; because
        /// the trim runs last, a center close to an edge can still leave a span below MinimumSpan.
        /// </summary>
        private void CheckSpanFrequency()
        {
            if (FrequencySpan.UiVal < MinimumSpan)
            {
                FrequencySpan.UiVal = MinimumSpan;
            }
            if ((CenterFrequency.UiVal - FrequencySpan.UiVal / 2.0) < MinFreq)
            {
                FrequencySpan.UiVal = (CenterFrequency.UiVal - MinFreq) * 2.0;
            }
            if ((CenterFrequency.UiVal + FrequencySpan.UiVal / 2.0) > MaxFreq)
            {
                FrequencySpan.UiVal = (MaxFreq - CenterFrequency.UiVal) * 2.0;
            }
        }

        #region Preset
        /// <summary>
        /// Creates the preset folder when it is missing, so the enumerations below have a directory
        /// to read.
        /// </summary>
        private void CheckPresetDirectory()
        {
            if (Directory.Exists(DefaultPresetDir) == false)
            {
                Directory.CreateDirectory(DefaultPresetDir);
            }
        }
        /// <summary>
        /// Counts only ".xml" files whose names begin with "Preset"; this count is used to propose
        /// the next default preset name.
        /// </summary>
        private int GetPresetCount()
        {
            int presetCount = 0;
            DirectoryInfo dir_info = new DirectoryInfo(DefaultPresetDir);
            foreach (FileInfo fileInfo in dir_info.EnumerateFiles("*.xml"))
            {
                if (fileInfo.Name.StartsWith("Preset"))
                {
                    presetCount++;
                }
            }
            return presetCount;
        }

        /// <summary>
        /// Unlike GetPresetCount, lists every ".xml" file name (without its folder path), whatever
        /// its prefix.
        /// </summary>
        private List<string> GetPresetFileList()
        {
            List<string> presetFileList = new List<string>();
            DirectoryInfo dir_info = new DirectoryInfo(DefaultPresetDir);
            foreach (FileInfo fileInfo in dir_info.EnumerateFiles("*.xml"))
            {
                presetFileList.Add(fileInfo.Name);
            }
            return presetFileList;
        }

        private void LoadPreset()
        {
            PresetLoadForm presetLoad = new PresetLoadForm(GetPresetFileList(), DefaultPresetDir);
            // Centers the dialog over this form using the form's own width and height.
            presetLoad.SetPosition(new Point(Width / 2 - presetLoad.Width / 2, Height / 2 - presetLoad.Height / 2));
            if (presetLoad.ShowDialog() == DialogResult.OK)
            {
                // The dialog returns only a file name, so the preset folder is joined back on
                // before loading.
                string fileName = Path.Combine(DefaultPresetDir, presetLoad.SelectedPresetFname);
                // The order of these calls matters: settings are loaded and checked first, marker
                // abscissas are clamped to the new start/stop, center and span are derived, and
                // only then are the buttons, marker indices and plot refreshed.
                SwSettingsLoad(fileName, false, true);
                SwSettingsCheck();
                ChkActiveMkFreq();
                AdjustCenterSpanFrequencies();
                SwSettingsAdjust();
                UpdateTraceButtonText();
                SetTraceBtns();
                UpdateMkFreqIdx();
                InitPlot(true);
                plotter1.RedrawGrid();
            }
        }

        private void SavePreset()
        {
            // Example: with three "Preset*.xml" files present, the suggested name is
            // "Preset_0003". The name comes from the count alone and is not compared with existing
            // file names.
            int presetCount = GetPresetCount();
            string defaultName = string.Format("Preset_{0}", presetCount.ToString("0000"));
            PresetNameForm presetNameDialog = new PresetNameForm(DefaultPresetDir, defaultName);
            presetNameDialog.SetPosition(new Point(Width / 2 - presetNameDialog.Width / 2, Height / 2 - presetNameDialog.Height / 2));
            if (presetNameDialog.ShowDialog() == DialogResult.OK)
            {
                // ".xml" is added to the typed name, so GetPresetFileList and GetPresetCount will
                // find the file later.
                string fileName = Path.Combine(DefaultPresetDir, presetNameDialog.PresetName + ".xml");
                SwSettingsSave(fileName);
            }
        }
        #endregion
        #endregion
        #region Markers
        /// <summary>
        /// Fills every slot of the marker grid with a new Marker; the other marker methods index
        /// markers[] directly, so this must run before any of them.
        /// </summary>
        private void CreateMarkers()
        {
            for (int i = 0; i < NumOfTrace; i++)
            {
                for (int j = 0; j < MARKER_PER_TRACE; j++)
                {
                    markers[i, j] = new Marker();
                }
            }
        }

        /// <summary>
        /// Gives the menu text for one marker: the selected-marker string, the plain on string, or
        /// "-" when the marker is disabled or either index is past its upper limit.
        /// </summary>
        private string GetMarkerState(int traceNumber, int markerNumber)
        {
            string strOut = "-";
            if (traceNumber < NumOfTrace && markerNumber < MARKER_PER_TRACE)
            {
                if (markers[traceNumber, markerNumber].Enabled == true)
                {
                    if (markers[traceNumber, markerNumber].Selected == true)
                    {
                        strOut = STR_MARKER_ON_SELECT;

                    }
                    else
                    {
                        strOut = STR_MARKER_ON;
                    }
                }
                else
                {
                    strOut = "-";
                }
            }
            return strOut;
        }
        /// <summary>
        /// Returns the 0-based index of the first selected marker on the trace, or 0 when none is
        /// selected; callers tell these apart by checking that marker's Selected flag.
        /// </summary>
        private int GetSelectedMarker(int trace)
        {
            for (int i = 0; i < MARKER_PER_TRACE; i++)
            {
                if (markers[trace, i].Selected == true)
                {
                    return i;
                }
            }
            return 0;
        }
        private void DeselectAllMarkers(int trace)
        {
            for (int i = 0; i < MARKER_PER_TRACE; i++)
            {
                markers[trace, i].Selected = false;
            }
        }
        /// <summary>
        /// Disables and deselects every marker on the trace.
        /// </summary>
        private void AllMkOff(int traceIndex)
        {
            for (int imk = 0; imk < MARKER_PER_TRACE; imk++)
            {
                markers[traceIndex, imk].Enabled = false;
            }
            DeselectAllMarkers(traceIndex);
        }
        private bool AtLeastOneMarkerEnabled(int traceIndex)
        {
            for (int i = 0; i < MARKER_PER_TRACE; i += 1)
            {
                if (markers[traceIndex, i].Enabled == true)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns the 0-based index of the first enabled marker, or 0 both when none is enabled
        /// and when traceIndex is outside 0 to 7.
        /// </summary>
        private int FirstEnabledMarker(int traceIndex)
        {
            int NothingFound = 0;
            if (traceIndex < 0 || traceIndex >= 8)
            {
                return NothingFound;
            }
            for (int i = 0; i < MARKER_PER_TRACE; i += 1)
            {
                if (markers[traceIndex, i].Enabled == true)
                {
                    NothingFound = i;
                    break;
                }
            }
            return NothingFound;
        }

        /// <summary>
        /// Toggles a marker from its menu key. A disabled marker becomes enabled and the only
        /// selected one. An enabled marker is switched off, and selection passes to the first other
        /// enabled marker, in which case the method returns false. It returns true when a marker
        /// was turned on or when no other marker was left to select.
        /// </summary>
        private bool UpdateMarkersState(int traceNumber, int markerNumber)
        {
            //not enable ---> enable, selected
            if (markers[traceNumber, markerNumber].Enabled == false)
            {
                markers[traceNumber, markerNumber].Enabled = true;
                DeselectAllMarkers(traceNumber);
                markers[traceNumber, markerNumber].Selected = true;
            }
            // enable, selected --> not enable, not selected, select first enabled marker
            else if (markers[traceNumber, markerNumber].Enabled == true && markers[traceNumber, markerNumber].Selected == true)
            {
                markers[traceNumber, markerNumber].Enabled = false;
                markers[traceNumber, markerNumber].Selected = false;
                DeselectAllMarkers(traceNumber);

                for (int j = 0; j < MARKER_PER_TRACE; j++)
                {
                    if (j != markerNumber && markers[traceNumber, j].Enabled == true)
                    {
                        markers[traceNumber, j].Selected = true;
                        return false;
                    }
                }
            }
            // enable, not selected --> not enable, not selected, select first enabled marker
            else if (markers[traceNumber, markerNumber].Enabled == true && markers[traceNumber, markerNumber].Selected == false)
            {
                markers[traceNumber, markerNumber].Enabled = false;
                DeselectAllMarkers(traceNumber);
                markers[traceNumber, markerNumber].Selected = false;
                for (int j = 0; j < MARKER_PER_TRACE; j++)
                {
                    if (j != markerNumber && markers[traceNumber, j].Enabled == true)
                    {
                        markers[traceNumber, j].Selected = true;
                        return false;
                    }
                }
            }
            else
            {
                markers[traceNumber, markerNumber].Enabled = false;
                DeselectAllMarkers(traceNumber);
                markers[traceNumber, markerNumber].Selected = false;
            }
            return true;
        }
        /// <summary>
        /// SelectedMarker is 1-based, and 0 means no marker is active, which clears the editor.
        /// Example: index 40 with a step of 0.25 shows 10.
        /// </summary>
        private void DisplaySelMarkerFreq()
        {
            int trace = (TraceSelected - 1);
            double step = meterResolution;
            double range = Range.UiVal;

            if (SelectedMarker>0)
            {
                if (DtfMode == DTFMode.FromFile)
                {
                    step = meterResolutionFromFile;
                    range = RangeFromFile.UiVal;
                }

                // Distance is the sweep index times the step for the current mode. Values outside
                // 0 to range are clamped, and the clamped value is also written back to
                // AbscissaValue.
                double val = markers[trace, SelectedMarker - 1].FreqVectorIdx.UiVal * step;
                if (val < 0)
                {
                    val = 0;
                    markers[trace, SelectedMarker - 1].AbscissaValue = val;
                }
                if (val > range)
                {
                    val = range;
                    markers[trace, SelectedMarker - 1].AbscissaValue = val;
                }

                lblParamName.Text = string.Format("Mk{0}", SelectedMarker);
                txtParamEdit.Text = string.Format(STR_FMT__RANGE, val.ToString(TO_STR__RANGE));
                // The text is selected so the next typed value replaces it.
                txtParamEdit.SelectAll();
            }
            else
            {
                lblParamName.Text = "";
                txtParamEdit.Text = "";
            }
        }

        /// <summary>
        /// For each trace that is ON, clamps enabled markers' AbscissaValue into the start/stop
        /// range of the current mode. FreqVectorIdx is left as it is.
        /// </summary>
        private void UpdateMkFreqIdx()
        {
            for (int i = 0; i < NumOfTrace; i++)
            {
                if (TraceStateVector[i] == TraceState.ON)
                {
                    for (int j = 0; j < MARKER_PER_TRACE; j++)
                    {
                        Marker mk = markers[i, j];
                        double startFreq = StartFrequency.UiVal;
                        double stopFreq = StopFrequency.UiVal;
                        switch (DtfMode)
                        {
                            case DTFMode.FromFile:
                                startFreq = StartFrequencyFromFile;
                                stopFreq = StopFrequencyFromFile;
                                break;
                            default:
                                break;
                        }
                        if (mk.Enabled == true)
                        {
                            if (mk.AbscissaValue < startFreq)
                            {
                                mk.AbscissaValue = startFreq;
                            }
                            if (mk.AbscissaValue > stopFreq)
                            {
                                mk.AbscissaValue = stopFreq;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clamps a distance in meters into the range from 0 to Range (or RangeFromFile in FromFile
        /// mode). Example: with range 50, -3 becomes 0 and 72 becomes 50.
        /// </summary>
        private double CheckMkFrequency(double freq)
        {
            double outFreq = freq;
            double startFreq = 0;
            double stopFreq = Range.UiVal;

            switch (DtfMode)
            {
                case DTFMode.FromFile:
                    stopFreq = RangeFromFile.UiVal;
                    break;
                default:
                    break;
            }
            if (freq < startFreq)
            {
                outFreq = startFreq;
            }
            if (freq > stopFreq)
            {
                outFreq = stopFreq;
            }
            return outFreq;
        }

        /// <summary>
        /// Moves the selected marker of the selected trace to a typed distance. The typed value is
        /// multiplied by coeff, clamped, turned into a sweep index and then mapped back to an
        /// abscissa through FreqTable.
        /// </summary>
        private int SetMkFreq(double coeff)
        {
            string strOut = "";
            double FreqTmp = 0;
            double FreqMtsTmp = 0;
            int SelTrace0 = TraceSelected - 1;
            int SelectedMk0 = GetSelectedMarker(SelTrace0);

            // GetSelectedMarker returns 0 when nothing is selected, so this check stops marker 0
            // from being moved when it isn't really selected.
            if (markers[SelTrace0, SelectedMk0].Selected)
            {
                if (ExtractNumFromString(txtParamEdit.Text, out strOut))
                {
                    try
                    {
                        FreqTmp = Convert.ToDouble(strOut);
                        FreqMtsTmp = FreqTmp * coeff; /*de la Hz trec in Mts*/
                    }
                    catch (Exception)
                    {
                        return 0;
                    }
                    FreqMtsTmp = this.CheckMkFrequency(FreqMtsTmp);

                    // Convert.ToInt16 rounds to the nearest integer with halves to even. If the
                    // resolution were 0.1, a distance of 12.34 would give index 123. The FromFile
                    // branch then overwrites the index using the file resolution.
                    markers[SelTrace0, SelectedMk0].FreqVectorIdx.UiVal = Convert.ToInt16(FreqMtsTmp / meterResolution);
                    if (DtfMode == DTFMode.FromFile)
                    {
                        markers[SelTrace0, SelectedMk0].FreqVectorIdx.UiVal = Convert.ToInt16(FreqMtsTmp / meterResolutionFromFile);
                    }
                    // The abscissa is taken from FreqTable at the new index and scaled by 1e-6, so
                    // the index must fall inside FreqTable.
                    markers[SelTrace0, SelectedMk0].AbscissaValue = Convert.ToDouble(FreqTable[markers[SelTrace0, SelectedMk0].FreqVectorIdx.UiVal]) * 1.0e-6;
                }
                DisplaySelMarkerFreq();
                // set focus on last pressed key
                this.ActiveControl = this.txtParamEdit;
            }
            return 0;
        }

        /// <summary>
        /// Steps the selected marker by IncrCount sweep points. Only the upper end is clamped here,
        /// to the point count minus one (file point count in FromFile mode); the lower end is left
        /// to Incr.
        /// </summary>
        private int SetMkFreqIncr(IncrDirection IncrDir, double IncrCount)
        {
            int Npoints = SweepPointN.UiVal;
            switch (DtfMode)
            {
                case DTFMode.FromFile:
                    Npoints = (int)numberOfPointsFromFile;
                    break;
                default:
                    break;
            }
            int SelTrace0 = TraceSelected - 1;
            int SelectedMk0 = GetSelectedMarker(SelTrace0);
            if (markers[SelTrace0, SelectedMk0].Selected)
            {
                markers[SelTrace0, SelectedMk0].FreqVectorIdx.Incr(IncrDir, IncrCount);
                if (markers[SelTrace0, SelectedMk0].FreqVectorIdx.UiVal > Npoints - 1)
                {
                    markers[SelTrace0, SelectedMk0].FreqVectorIdx.UiVal = Npoints - 1;
                }
                // As in SetMkFreq, the abscissa is looked up again from FreqTable at the new index
                // and scaled by 1e-6.
                markers[SelTrace0, SelectedMk0].AbscissaValue = Convert.ToDouble(FreqTable[markers[SelTrace0, SelectedMk0].FreqVectorIdx.UiVal]) * 1.0e-6;

                LoadMkSelFreqCb(0); /*This is default 0 code, this is the first menu*/
            }
            return 0;
        }
        private int MkFreqUp(double coeff)
        {
            SetMkFreqIncr(IncrDirection.Up, 1);
            return 0;
        }
        private int MkFreqDown(double coeff)
        {
            SetMkFreqIncr(IncrDirection.Down, 1);
            return 0;
        }
        /// <summary>
        /// Moves the 1-based SelectedMarker to the next enabled marker in the given direction,
        /// wrapping from MARKER_PER_TRACE to 1 and from 1 to MARKER_PER_TRACE. Example with four
        /// markers, at 4 going up, with only marker 2 enabled: 4 → 1 (disabled) → 2 (stop).
        /// </summary>
        private int MKnext(IncrDirection IncrDir, double IncrCount)
        {
            int Trace0 = TraceSelected - 1;
            int nrevIt = 0; // so it does not fall into a permanent loop
            do
            {
                if (IncrDir == IncrDirection.Up)
                {
                    SelectedMarker++;
                }
                else
                {
                    SelectedMarker--;
                }
                if (SelectedMarker > MARKER_PER_TRACE)
                {
                    SelectedMarker = 1;
                }
                if (SelectedMarker < 1)
                {
                    SelectedMarker = MARKER_PER_TRACE;
                }
                nrevIt++;
            }
            while ((markers[Trace0, SelectedMarker - 1].Enabled == false) && (nrevIt < MARKER_PER_TRACE));

            LoadMkMenuCb(SelectedMarker);
            return 0;
        }
        private int MKnextUp(double coeff)
        {
            MKnext(IncrDirection.Up, 1);
            return 0;
        }
        private int MKnextDown(double coeff)
        {
            MKnext(IncrDirection.Down, 1);
            return 0;
        }
        #region Markers Routines

        #region Exchange
        /// <summary>
        /// Finds where a marker frequency sits in the sweep table. An exact match returns that
        /// index and clears PointChanged. A value between two entries returns the nearer one, with
        /// ties going to the upper entry, and sets PointChanged. Anything else returns -1 and
        /// leaves PointChanged as it was. The bracket test only works when the table is in
        /// ascending order.
        /// </summary>
        private int FindMkIdx(uint MkFreqHz, uint[] inFreqTable, int inSweepPoints, ref bool PointChanged)
        {
            int i = (-1);
            bool found = false;
            if (MkFreqHz == inFreqTable[0])
            {
                i = 0;
                found = true;
                PointChanged = false;
            }
            else
            {
                int j = 1;
                while ((j < inSweepPoints) && (!found))
                {
                    if (MkFreqHz == inFreqTable[j])
                    {
                        found = true;
                        PointChanged = false;
                        i = j;
                    }
                    else if ((MkFreqHz > inFreqTable[j - 1]) && (MkFreqHz < inFreqTable[j]))
                    {
                        // Both differences are non-negative inside the bracket, so the uint
                        // subtraction cannot wrap. Example: table 100, 200, 300: 240 gives
                        // distances 40 and 60 and picks 200, while 250 gives 50 and 50 and picks
                        // 300.
                        uint distToLower = MkFreqHz - inFreqTable[j - 1];
                        uint distToUpper = inFreqTable[j] - MkFreqHz;
                        if (distToUpper <= distToLower)
                        {
                            i = j;
                        }
                        else
                        {
                            i = j - 1;
                        }
                        found = true;
                        PointChanged = true;
                    }
                    j++;
                }
            }
            return i;
        }

        /// <summary>
        /// Sets the unit on every marker of the trace, enabled or not, so a marker turned on later
        /// already has the right label.
        /// </summary>
        private void AssignTraceMkXlabel(int TraceIdx, string Xlabel)
        {
            for (int i = 0; i < MARKER_PER_TRACE; i++)
            {
                markers[TraceIdx, i].AbscissaUnit = Xlabel;
            }
        }

        /// <summary>
        /// Sets the unit text and the format type together on every marker of the trace.
        /// </summary>
        private void AssignTraceMkYlabel(int TraceIdx, string Ylabel, Marker.FormatTypeEnum FormatType)
        {
            for (int i = 0; i < MARKER_PER_TRACE; i++)
            {
                markers[TraceIdx, i].OrdinateUnit = Ylabel;
                markers[TraceIdx, i].FormatType = FormatType;
            }
        }

        /// <summary>
        /// Scales the value by freqDivisor and then picks the largest unit the result reaches.
        /// Example: 1.5e9 after scaling is shown as 1.5 in GHz, and 2500 as 2.5 in kHz. Every
        /// branch sets units, so the initial "MHz" is never used.
        /// </summary>
        private static string FormatMkFreqString(double freq)
        {
            string resStr = "";
            double valF = freq * freqDivisor;
            double valTst = valF;
            string units = "MHz";
            if (valF >= 1.0e+9)/*in GHz*/
            {
                valTst = valF * 1.0e-9;
                units = "GHz";
            }
            else if (valF >= 1.0e+6)/*>= 1.000.000*/
            {
                valTst = valF * 1.0e-6;
                units = "MHz";
            }
            else if (valF >= 1.0e+3)/*>= 1.000*/
            {
                valTst = valF * 1.0e-3;
                units = "kHz";
            }
            else
            {
                valTst = valF * 1.0;
                units = "Hz";
            }
            resStr = valTst.ToString(FREQ_FORMAT_MARKER);
            resStr += units;
            return resStr;
        }
        /// <summary>
        /// The two measurement formatters differ only in their number format; GenerateMkString uses
        /// the second one for the main value of markers at 1 m or less.
        /// </summary>
        private static string FormatMkMeasString(double val, string UnitsVal)
        {
            string resStr = "";
            resStr = val.ToString(AMPL_FORMAT_MARKER);
            resStr += UnitsVal;
            return resStr;
        }
        private static string FormatMkMeasString2(double val, string UnitsVal)
        {
            string resStr = "";
            resStr = val.ToString(AMPL_FORMAT_MARKER2);
            resStr += UnitsVal;
            return resStr;
        }

        /// <summary>
        /// Builds the on-plot text for one marker. The {0,3} width right-aligns "Mk" and "*Mk" so
        /// selected and unselected lines share columns. The delta column, shown only for markers
        /// after the first with DeltaEnable set, is the absolute difference from marker 0 of the
        /// same trace.
        /// </summary>
        private string GenerateMkString(int TraceIdx, int MkIdx)
        {
            string resStr = "";
            const int FREQ_STRING_WIDTH = 11;
            Marker mk = markers[TraceIdx, MkIdx];
            string cap = "Mk";
            double deltaVal = 0;
            if (markers[TraceIdx, MkIdx].Selected)
            {
                cap = "*Mk";
            }
            deltaVal = Math.Abs(markers[TraceIdx, 0].OrdinateValue.Real - mk.OrdinateValue.Real);
            // Without the DTF algorithm the abscissa is shown as a frequency; with it, the
            // distance comes from the sweep index times the resolution for the current mode.
            if (!EnableDTFalgorithm)
            {
                if ((markers[TraceIdx, MkIdx].DeltaEnable) && (MkIdx != 0))
                {
                    resStr = string.Format("{0,3}{1,1} {2," + FREQ_STRING_WIDTH.ToString() + "} {3,8} D:{4,8}",
                                                cap, (MkIdx + 1).ToString(), FormatMkFreqString(mk.AbscissaValue), FormatMkMeasString(mk.OrdinateValue.Real, mk.OrdinateUnit), FormatMkMeasString(deltaVal, mk.OrdinateUnit));
                }
                else
                {
                    resStr = string.Format("{0,3}{1,1} {2," + FREQ_STRING_WIDTH.ToString() + "} {3,8}",
                                                cap, (MkIdx + 1).ToString(), FormatMkFreqString(mk.AbscissaValue), FormatMkMeasString(mk.OrdinateValue.Real, mk.OrdinateUnit));
                }
            }
            else
            {
                double range = (mk.FreqVectorIdx.UiVal)*meterResolution;
                if (DtfMode == DTFMode.FromFile)
                {
                    range = (mk.FreqVectorIdx.UiVal)*meterResolutionFromFile;
                }
                string strRange = string.Format(STR_FMT__RANGE, range.ToString(TO_STR__RANGE));
                // Distances of 1.0 or less use the second amplitude format for the main value,
                // while the delta value keeps the first format.
                if (range <= 1.0)
                {
                    if ((markers[TraceIdx, MkIdx].DeltaEnable) && (MkIdx != 0))
                    {
                        resStr = string.Format("{0,3}{1,1} {2,7} {3,8} D:{4,8}",
                                                    cap, (MkIdx + 1).ToString(), strRange, FormatMkMeasString2(mk.OrdinateValue.Real, mk.OrdinateUnit), FormatMkMeasString(deltaVal, mk.OrdinateUnit));
                    }
                    else
                    {
                        resStr = string.Format("{0,3}{1,1} {2,7} {3,8}",
                                                    cap, (MkIdx + 1).ToString(), strRange, FormatMkMeasString2(mk.OrdinateValue.Real, mk.OrdinateUnit));
                    }
                }
                else
                {
                    if ((markers[TraceIdx, MkIdx].DeltaEnable) && (MkIdx != 0))
                    {
                        resStr = string.Format("{0,3}{1,1} {2,7} {3,8} D:{4,8}",
                                                    cap, (MkIdx + 1).ToString(), strRange, FormatMkMeasString(mk.OrdinateValue.Real, mk.OrdinateUnit), FormatMkMeasString(deltaVal, mk.OrdinateUnit));
                    }
                    else
                    {
                        resStr = string.Format("{0,3}{1,1} {2,7} {3,8}",
                                                    cap, (MkIdx + 1).ToString(), strRange, FormatMkMeasString(mk.OrdinateValue.Real, mk.OrdinateUnit));
                    }
                }
            }
            return resStr;
        }

        /// <summary>
        /// Clamps enabled or selected markers on traces that are ON into the StartFrequency to
        /// StopFrequency range. Unlike UpdateMkFreqIdx it uses these limits in every mode, not the
        /// FromFile ones.
        /// </summary>
        private void ChkActiveMkFreq()
        {
            for (int itrace = 0; itrace < NumOfTrace; itrace += 1)
            {
                if (TraceStateVector[itrace] == TraceState.ON)
                {
                    for (int imk = 0; imk < MARKER_PER_TRACE; imk++)
                    {
                        if (markers[itrace, imk].Enabled || markers[itrace, imk].Selected)
                        {
                            if (markers[itrace, imk].AbscissaValue < StartFrequency.UiVal)
                            {
                                markers[itrace, imk].AbscissaValue = StartFrequency.UiVal;
                            }
                            if (markers[itrace, imk].AbscissaValue > StopFrequency.UiVal)
                            {
                                markers[itrace, imk].AbscissaValue = StopFrequency.UiVal;
                            }
                        }
                    }
                }
            }
        }
        #endregion
        #endregion markers
        #endregion
        #region Format and Meas Selection Routines
        /// <summary>
        /// Maps a menu number to a measurement: 1 to 4 give S11, S21, S12, S22, and anything else
        /// is Unassigned. GetMeasureNumber is its inverse, so the two tables must change together.
        /// </summary>
        private TraceMeas GetTraceMeasure(int measureNumber)
        {
            TraceMeas MeasureType = TraceMeas.Unassigned;
            switch (measureNumber)
            {
                case 0:
                    MeasureType = TraceMeas.Unassigned;
                    break;
                case 1:
                    MeasureType = TraceMeas.S11;
                    break;
                case 2:
                    MeasureType = TraceMeas.S21;
                    break;
                case 3:
                    MeasureType = TraceMeas.S12;
                    break;
                case 4:
                    MeasureType = TraceMeas.S22;
                    break;
                default:
                    MeasureType = TraceMeas.Unassigned;
                    break;
            }
            return MeasureType;
        }

        /// <summary>
        /// Inverse of GetTraceMeasure; Unassigned and unknown values both map to 0.
        /// </summary>
        private int GetMeasureNumber(TraceMeas traceMeas)
        {
            int MeasureNumber = 0;
            switch (traceMeas)
            {
                case TraceMeas.Unassigned:
                    MeasureNumber = 0;
                    break;
                case TraceMeas.S11:
                    MeasureNumber = 1;
                    break;
                case TraceMeas.S21:
                    MeasureNumber = 2;
                    break;
                case TraceMeas.S12:
                    MeasureNumber = 3;
                    break;
                case TraceMeas.S22:
                    MeasureNumber = 4;
                    break;
                default:
                    MeasureNumber = 0;
                    break;
            }
            return MeasureNumber;
        }

        /// <summary>
        /// Maps menu numbers 1 to 11 to trace formats; 0 and any other number give Unassigned.
        /// GetFormatNumber must keep the same numbering.
        /// </summary>
        private TraceFormat GetTraceFormat(int formatNumber)
        {
            TraceFormat FormatType = TraceFormat.Unassigned;
            switch (formatNumber)
            {
                case 0:
                    FormatType = TraceFormat.Unassigned;
                    break;
                case 1:
                    FormatType = TraceFormat.LogMag;
                    break;
                case 2:
                    FormatType = TraceFormat.Smith;
                    break;
                case 3:
                    FormatType = TraceFormat.Phase;
                    break;
                case 4:
                    FormatType = TraceFormat.Delay;
                    break;
                case 5:
                    FormatType = TraceFormat.Polar;
                    break;
                case 6:
                    FormatType = TraceFormat.LinMag;
                    break;
                case 7:
                    FormatType = TraceFormat.SWR;
                    break;
                case 8:
                    FormatType = TraceFormat.Real;
                    break;
                case 9:
                    FormatType = TraceFormat.Imm;
                    break;
                case 10:
                    FormatType = TraceFormat.InvSmith;
                    break;
                case 11:
                    FormatType = TraceFormat.UnPhase;
                    break;
                default:
                    FormatType = TraceFormat.Unassigned;
                    break;
            }
            return FormatType;
        }

        /// <summary>
        /// Inverse of GetTraceFormat; Unassigned and unknown formats give 0.
        /// </summary>
        private int GetFormatNumber(TraceFormat traceFormat)
        {
            int FormatNumber = 0;
            switch (traceFormat)
            {
                case TraceFormat.Unassigned:
                    FormatNumber = 0;
                    break;
                case TraceFormat.LogMag:
                    FormatNumber = 1;
                    break;
                case TraceFormat.Smith:
                    FormatNumber = 2;
                    break;
                case TraceFormat.Phase:
                    FormatNumber = 3;
                    break;
                case TraceFormat.Delay:
                    FormatNumber = 4;
                    break;
                case TraceFormat.Polar:
                    FormatNumber = 5;
                    break;
                case TraceFormat.LinMag:
                    FormatNumber = 6;
                    break;
                case TraceFormat.SWR:
                    FormatNumber = 7;
                    break;
                case TraceFormat.Real:
                    FormatNumber = 8;
                    break;
                case TraceFormat.Imm:
                    FormatNumber = 9;
                    break;
                case TraceFormat.InvSmith:
                    FormatNumber = 10;
                    break;
                case TraceFormat.UnPhase:
                    FormatNumber = 11;
                    break;
                default:
                    FormatNumber = 0;
                    break;
            }
            return FormatNumber;
        }
        #endregion
        #region "plot"

        /// <summary>
        /// Chooses the grid from the formats of the traces that are ON: only Smith gives a Smith
        /// chart, only other formats give a standard grid, and a mix gives both. With no trace ON
        /// it falls back to Standard.
        /// </summary>
        private void SetPlotGridType()
        {
            bool standardplotReg = false;
            bool SmithplotReg = false;
            for (int i = 0; i < NumOfTrace; i++)
            {
                if (TraceStateVector[i] == TraceState.ON)
                {
                    if (TraceFormatVector[i] == TraceFormat.Smith)
                    {
                        SmithplotReg = true;
                    }
                    else
                    {
                        standardplotReg = true;
                    }
                }
            }
            if (standardplotReg && !SmithplotReg)
            {
                plotter1.PlotType = PlotTypeEnum.Standard;
            }
            else if (!standardplotReg && SmithplotReg)
            {
                plotter1.PlotType = PlotTypeEnum.SmithChart;
            }
            else if (standardplotReg && SmithplotReg)
            {
                plotter1.PlotType = PlotTypeEnum.StandardAndSmithChart;
            }
            else
            {
                plotter1.PlotType = PlotTypeEnum.Standard;
            }
        }

        /// <summary>
        /// Autoscales the selected trace from its plotted data. The ±400 start values act as
        /// sentinels, so a sample only counts if it lies inside that range.
        /// </summary>
        private void SetAutoscale()
        {
            int iTrace = (TraceSelected - 1);
            bool maxregistered = false;
            bool minregistered = false;
            BasicCplx maxval = new BasicCplx(-400, -400);
            BasicCplx minval = new BasicCplx(400, 400);

            int genFormatId = -1;
            // The format-derived id selects the row of RefLevel and RefPosition changed below.
            genFormatId = GetTraceMeasId(TraceFormatVector[iTrace]);
            switch (TraceFormatVector[iTrace])
            {
                case TraceFormat.LogMag:
                case TraceFormat.Phase:
                case TraceFormat.SWR:
                    {
                        // Only this scalar loop sets the registered flags; the Smith loop below
                        // tracks both axes but leaves the flags false, so the scaling step after
                        // it runs only for LogMag, Phase and SWR.
                        for (int i = 0; i < plotter1.YdataList[iTrace].Length; i++)
                        {
                            if (maxval.Real < (plotter1.YdataList[iTrace][i].Real))
                            {
                                maxval.Real = plotter1.YdataList[iTrace][i].Real;
                                maxregistered = true;
                            }
                            if (minval.Real > (plotter1.YdataList[iTrace][i].Real))
                            {
                                minval.Real = plotter1.YdataList[iTrace][i].Real;
                                minregistered = true;
                            }
                        }
                        break;
                    }
                case TraceFormat.Smith:
                    {
                        for (int i = 0; i < plotter1.YdataList[iTrace].Length; i++)
                        {
                            if (maxval.Real < (plotter1.YdataList[iTrace][i].Real))
                            {
                                maxval.Real = plotter1.YdataList[iTrace][i].Real;
                            }
                            if (maxval.Imag < (plotter1.YdataList[iTrace][i].Imag))
                            {
                                maxval.Imag = plotter1.YdataList[iTrace][i].Imag;
                            }
                            if (minval.Real > (plotter1.YdataList[iTrace][i].Real))
                            {
                                minval.Real = plotter1.YdataList[iTrace][i].Real;
                            }
                            if (minval.Imag > (plotter1.YdataList[iTrace][i].Imag))
                            {
                                minval.Imag = plotter1.YdataList[iTrace][i].Imag;
                            }
                        }
                        break;
                    }
                default:
                    break;
            }
            double perDiv = 0;
            if (maxregistered && minregistered)
            {
                switch (TraceFormatVector[iTrace])
                {
                    case TraceFormat.Smith:
                        break;
                    case TraceFormat.LogMag:
                    case TraceFormat.SWR:
                        {
                            // For LogMag and SWR the top of the grid follows the data maximum,
                            // rounded to one decimal. Example: max -2.04 and min -42 give a
                            // reference of -2.0 at the top position and a raw scale of 3.996 per
                            // division before FindNearPointPerDivValue picks a nearby step.
                            RefLevel[genFormatId, iTrace].UiVal = maxval.Real;
                            RefLevel[genFormatId, iTrace].UiVal = Math.Round(RefLevel[genFormatId, iTrace].UiVal, 1, MidpointRounding.AwayFromZero);
                            CheckRefLevel(iTrace);
                            RefPosition[genFormatId, iTrace].UiVal = RefPosition[genFormatId, iTrace].MaxVal;
                            CheckRefPosition(iTrace);
                            // Ten divisions are assumed when spreading the data range over the
                            // grid.
                            perDiv = (maxval.Real - minval.Real) / 10.0;
                            FindNearPointPerDivValue(genFormatId, iTrace, perDiv);
                            break;
                        }
                    case TraceFormat.Phase:
                        {
                            // Phase is referenced to 0 and placed at (MaxVal - MinVal)/2 of the
                            // position range, and the scale per division is derived the same way
                            // as for the other formats.
                            RefLevel[genFormatId, iTrace].UiVal = 0;
                            RefLevel[genFormatId, iTrace].UiVal = Math.Round(RefLevel[genFormatId, iTrace].UiVal, 1, MidpointRounding.AwayFromZero);
                            CheckRefLevel(iTrace);
                            RefPosition[genFormatId, iTrace].UiVal = (RefPosition[genFormatId, iTrace].MaxVal - RefPosition[genFormatId, iTrace].MinVal) / 2;
                            CheckRefPosition(iTrace);
                            perDiv = (maxval.Real - minval.Real) / 10.0;
                            FindNearPointPerDivValue(genFormatId, iTrace, perDiv);
                            break;
                        }
                }
            }
        }
        #endregion
    }
}
