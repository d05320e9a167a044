/*
 * Builds each soft-key menu page of the analyzer form and handles its buttons: frequency, output
 * power, trace format and scale, three setup pages, calibration and instrument mode. Each page
 * loader sets the title label, calls DimmedButton(0), and constructs a Menu from six label/value
 * text pairs, six button handlers and ten further function slots. It stores that Menu in
 * CurrentMenu, sets SelectedMenu and passes the Menu to LoadMenu. Button handlers record
 * SelectedButton. For editable values they point CurrentMenu.EnterFunction and KnobFunction at a
 * setter that either reads txtParamEdit or steps the value. Setters clamp the new value, re-derive
 * the values that depend on it, then call the page's reload and plot-initialisation routines.
 */
using System;
using System.Windows.Forms;

namespace VECTOR
{
    public partial class VnaForm
    {
        #region Frequency
        /// <summary>
        /// Rebuilds the frequency page from the current UiVal of start, stop, center and span. Only
        /// the sixth and seventh of the ten trailing function slots are set, to FreqParamUp and
        /// FreqParamDown. A SelectedParameter of 1 to 4 reselects that entry through MenuFreqButton
        /// after the underline is cleared. Any other value, such as 0, leaves no entry selected.
        /// </summary>
        private void LoadMenuFreq(int SelectedParameter)
        {
            labelMM.Text = "FREQUENCY";
            DimmedButton(0);
            CurrentMenu = new Menu(
                "Start", string.Format("{0}MHz", StartFrequency.UiVal.ToString(FREQ_FORMAT)),
                "Stop", string.Format("{0}MHz", StopFrequency.UiVal.ToString(FREQ_FORMAT)),
                "Center", string.Format("{0}MHz", CenterFrequency.UiVal.ToString(FREQ_FORMAT)),
                "Span", string.Format("{0}MHz", FrequencySpan.UiVal.ToString(FREQ_FORMAT)),
                "Default", "",
                "Zoom", "",
                MenuFreqButton, MenuFreqButton, MenuFreqButton, MenuFreqButton, MenuFreqButton, MenuFreqButton,
                Fnull, Fnull, Fnull, Fnull, Fnull, FreqParamUp, FreqParamDown, Fnull, Fnull, Fnull);
            SelectedMenu = MenuList.FREQ;
            LoadMenu(CurrentMenu);
            ClearButtonUnderline();
            if (SelectedParameter >= 1 && SelectedParameter <= 4)
                MenuFreqButton(SelectedParameter);
        }

        /// <summary>
        /// FreqParamUp and FreqParamDown ignore coeff and step the selected entry by one increment
        /// in their direction.
        /// </summary>
        private int FreqParamUp(double coeff)
        {
            return FreqParamStep(IncrDirection.Up);
        }

        private int FreqParamDown(double coeff)
        {
            return FreqParamStep(IncrDirection.Down);
        }

        /// <summary>
        /// Steps only while one of the four frequency entries is selected, by calling whatever
        /// KnobFunction the current menu holds with a count of 1. It then reselects the edit box
        /// text so that a typed value replaces it. Buttons 5 and 6, or no selection, do nothing.
        /// </summary>
        private int FreqParamStep(IncrDirection dir)
        {
            if (SelectedButton >= 1 && SelectedButton <= 4)
            {
                CurrentMenu.KnobFunction(dir, 1);
                txtParamEdit.SelectAll();
            }
            return 0;
        }

        private bool ReadFreqParam(double coeff, out double value)
        {
            string str;
            value = 0;
            if (!ExtractNumFromString(txtParamEdit.Text, out str))
                return false;
            try
            {
                value = Convert.ToDouble(str) * coeff;
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Common tail of every frequency setter. It stores which pair drove the change: 0 after
        /// start/stop edits, 1 after center/span edits. It refreshes the marker frequency indexes
        /// and checks the active marker before the plot and the page are reloaded with the given
        /// button selected.
        /// </summary>
        private void FreqChanged(int mode, int button)
        {
            FreqMode = mode;
            UpdateMkFreqIdx();
            ChkActiveMkFreq();
            InitPlotCb(true);
            LoadMenuFreqCb(button);
        }

        private int SetFreqStart(double coeff)
        {
            double value;
            if (ReadFreqParam(coeff, out value))
            {
                StartFrequency.UiVal = value;
                CheckStartFrequency();
                // Start/stop edits clamp the edited edge, then derive center and span from the
                // pair. For example, start 10 and stop 30 give center 20 and span 20.
                AdjustCenterSpanFrequencies();
            }
            // FreqChanged is called even when parsing failed and nothing was changed.
            FreqChanged(0, 1);
            return 0;
        }

        private int SetFreqStop(double coeff)
        {
            double value;
            if (ReadFreqParam(coeff, out value))
            {
                StopFrequency.UiVal = value;
                CheckStopFrequency();
                AdjustCenterSpanFrequencies();
            }
            FreqChanged(0, 2);
            return 0;
        }

        /// <summary>
        /// Center/span edits keep the other value of the pair fixed and recompute the edges; for
        /// example, center 100 with span 50 yields start 75 and stop 125. CheckCenterFrequency also
        /// reruns the span check, so the span may shrink to keep both edges inside
        /// MinFreq..MaxFreq.
        /// </summary>
        private int SetFreqCenter(double coeff)
        {
            double value;
            if (ReadFreqParam(coeff, out value))
            {
                CenterFrequency.UiVal = value;
                CheckCenterFrequency();
                StartFrequency.UiVal = CenterFrequency.UiVal - FrequencySpan.UiVal / 2;
                StopFrequency.UiVal = CenterFrequency.UiVal + FrequencySpan.UiVal / 2;
            }
            FreqChanged(1, 3);
            return 0;
        }

        /// <summary>
        /// Applies the typed span, clamps it around the unchanged center, and places start and stop
        /// at center minus and plus half the span.
        /// </summary>
        private int SetFreqSpan(double coeff)
        {
            double value;
            if (ReadFreqParam(coeff, out value))
            {
                FrequencySpan.UiVal = value;
                CheckSpanFrequency();
                StartFrequency.UiVal = CenterFrequency.UiVal - FrequencySpan.UiVal / 2;
                StopFrequency.UiVal = CenterFrequency.UiVal + FrequencySpan.UiVal / 2;
            }
            FreqChanged(1, 4);
            return 0;
        }

        /// <summary>
        /// Knob and arrow variants of the four setters. The value is stepped by its own Incr with
        /// IncrCount instead of being read from the text box. It is then clamped and propagated the
        /// same way, with the same FreqChanged mode and button as the matching text setter.
        /// </summary>
        private int SetFreqStartIncr(IncrDirection IncrDir, double IncrCount)
        {
            StartFrequency.Incr(IncrDir, IncrCount);
            CheckStartFrequency();
            AdjustCenterSpanFrequencies();
            FreqChanged(0, 1);
            return 0;
        }

        private int SetFreqStopIncr(IncrDirection IncrDir, double IncrCount)
        {
            StopFrequency.Incr(IncrDir, IncrCount);
            CheckStopFrequency();
            AdjustCenterSpanFrequencies();
            FreqChanged(0, 2);
            return 0;
        }

        private int SetCenterFreqIncr(IncrDirection IncrDir, double IncrCount)
        {
            CenterFrequency.Incr(IncrDir, IncrCount);
            CheckCenterFrequency();
            StartFrequency.UiVal = CenterFrequency.UiVal - FrequencySpan.UiVal / 2;
            StopFrequency.UiVal = CenterFrequency.UiVal + FrequencySpan.UiVal / 2;
            FreqChanged(1, 3);
            return 0;
        }

        private int SetFreqSpanIncr(IncrDirection IncrDir, double IncrCount)
        {
            FrequencySpan.Incr(IncrDir, IncrCount);
            CheckSpanFrequency();
            StartFrequency.UiVal = CenterFrequency.UiVal - FrequencySpan.UiVal / 2;
            StopFrequency.UiVal = CenterFrequency.UiVal + FrequencySpan.UiVal / 2;
            FreqChanged(1, 4);
            return 0;
        }

        /// <summary>
        /// Restores the four frequency values from their defaults without clamping or
        /// cross-derivation, so the defaults must already agree with each other. FreqMode returns
        /// to 0.
        /// </summary>
        private void SetFrequenciesDefaultValue()
        {
            StartFrequency.UiVal = StartFrequencyDefault;
            StopFrequency.UiVal = StopFrequencyDefault;
            CenterFrequency.UiVal = CenterFrequencyDefault;
            FrequencySpan.UiVal = FrequencySpanDefault;
            FreqMode = 0;
        }

        /// <summary>
        /// Call only once Start and Stop are final; center and span are overwritten from them.
        /// </summary>
        private void AdjustCenterSpanFrequencies()
        {
            CenterFrequency.UiVal = (StopFrequency.UiVal + StartFrequency.UiVal) / 2;
            FrequencySpan.UiVal = StopFrequency.UiVal - StartFrequency.UiVal;
        }

        /// <summary>
        /// Clamps Start into MinFreq..MaxFreq - MinimumSpan. If Start then reaches or passes Stop,
        /// Stop is pushed to Start + MinimumSpan, which cannot exceed MaxFreq because of the second
        /// clamp. A Start below Stop but closer than MinimumSpan is left as it is.
        /// </summary>
        private void CheckStartFrequency()
        {
            if (StartFrequency.UiVal < MinFreq)
                StartFrequency.UiVal = MinFreq;
            if (StartFrequency.UiVal > MaxFreq - MinimumSpan)
                StartFrequency.UiVal = MaxFreq - MinimumSpan;
            if (StartFrequency.UiVal >= StopFrequency.UiVal)
                StopFrequency.UiVal = StartFrequency.UiVal + MinimumSpan;
        }

        /// <summary>
        /// Mirror of CheckStartFrequency: Stop is clamped into MinFreq + MinimumSpan..MaxFreq. If
        /// Stop reaches or drops below Start, Start is pulled to Stop - MinimumSpan, which stays at
        /// or above MinFreq.
        /// </summary>
        private void CheckStopFrequency()
        {
            if (StopFrequency.UiVal > MaxFreq)
                StopFrequency.UiVal = MaxFreq;
            if (StopFrequency.UiVal < MinFreq + MinimumSpan)
                StopFrequency.UiVal = MinFreq + MinimumSpan;
            if (StopFrequency.UiVal <= StartFrequency.UiVal)
                StartFrequency.UiVal = StopFrequency.UiVal - MinimumSpan;
        }

        /// <summary>
        /// Keeps Center at least MinimumSpan away from both frequency limits, then clamps the span
        /// around the new center.
        /// </summary>
        private void CheckCenterFrequency()
        {
            if (CenterFrequency.UiVal < MinFreq + MinimumSpan)
                CenterFrequency.UiVal = MinFreq + MinimumSpan;
            if (CenterFrequency.UiVal > MaxFreq - MinimumSpan)
                CenterFrequency.UiVal = MaxFreq - MinimumSpan;
            CheckSpanFrequency();
        }

        /// <summary>
        /// Raises the span to at least MinimumSpan, then shrinks it so that neither edge crosses a
        /// limit. For example, if MinFreq were 1, a center of 10 and a span of 30 put the lower
        /// edge at -5, so the span becomes (10 - 1) * 2 = 18. Each later check only shrinks the
        /// span, so the result fits both limits.
        /// </summary>
        private void CheckSpanFrequency()
        {
            if (FrequencySpan.UiVal < MinimumSpan)
                FrequencySpan.UiVal = MinimumSpan;
            if (CenterFrequency.UiVal - FrequencySpan.UiVal / 2.0 < MinFreq)
                FrequencySpan.UiVal = (CenterFrequency.UiVal - MinFreq) * 2.0;
            if (CenterFrequency.UiVal + FrequencySpan.UiVal / 2.0 > MaxFreq)
                FrequencySpan.UiVal = (MaxFreq - CenterFrequency.UiVal) * 2.0;
        }
        #endregion

        #region Power
        /// <summary>
        /// The power page has a single entry; the other five labels are empty strings. Only the
        /// sixth and seventh trailing slots are set, to the power up/down steppers.
        /// SelectedParameter is passed straight to MenuPowerButton, so only 1 selects the entry.
        /// </summary>
        private void LoadMenuPower(int SelectedParameter)
        {
            labelMM.Text = "POWER";
            DimmedButton(0);
            CurrentMenu = new Menu("Output Level", FormatPowerLevel(OutputPower.UiVal), "", "", "", "", "", "", "", "", "", "",
                MenuPowerButton, MenuPowerButton, MenuPowerButton, MenuPowerButton, MenuPowerButton, MenuPowerButton,
                Fnull, Fnull, Fnull, Fnull, Fnull, PowerParamUp, PowerParamDw, Fnull, Fnull, Fnull);
            SelectedMenu = MenuList.POWER;
            LoadMenu(CurrentMenu);
            MenuPowerButton(SelectedParameter);
        }

        /// <summary>
        /// Button 1 makes the text box the active control, fills it with the formatted output
        /// level, and binds Enter and knob to SetPowerLevel and SetPowerLevelIncr. Other buttons
        /// only update SelectedButton.
        /// </summary>
        private int MenuPowerButton(int SelectedParameter)
        {
            SelectedButton = SelectedParameter;
            if (SelectedParameter == 1)
            {
                ActiveControl = txtParamEdit;
                lblParamName.Text = "Output Level";
                txtParamEdit.Text = FormatPowerLevel(OutputPower.UiVal);
                CurrentMenu.EnterFunction = SetPowerLevel;
                CurrentMenu.KnobFunction = SetPowerLevelIncr;
                SetButtonUnderline(SelectedParameter);
                txtParamEdit.SelectAll();
            }
            return 0;
        }

        /// <summary>
        /// Convert.ToInt32 rounds the parsed double to the nearest integer, with halves going to
        /// the even value, so -10.5 becomes -10. The attenuation is kept as
        /// OutputPowerAtAttenuation0dB minus the level, so both values move together. A conversion
        /// exception returns at once without reloading. Unparsable text skips the assignment but
        /// still reloads the page and the plot.
        /// </summary>
        private int SetPowerLevel(double coeff)
        {
            string strOut;
            if (ExtractNumFromString(txtParamEdit.Text, out strOut))
            {
                try
                {
                    OutputPower.UiVal = Convert.ToInt32(Convert.ToDouble(strOut));
                    OutputPowerAttenuation.UiVal = OutputPowerAtAttenuation0dB - OutputPower.UiVal;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
            LoadMenuPower(1);
            InitPlot(false);
            return 0;
        }

        /// <summary>
        /// Steps the level by IncrCount and keeps the attenuation in step with it. It refreshes
        /// through the Cb variants of the plot and page loaders, with button 1 selected.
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
        /// PowerParamUp and PowerParamDw step by one only while the output level entry is selected;
        /// coeff is ignored.
        /// </summary>
        private int PowerParamUp(double coeff)
        {
            if (SelectedButton == 1)
                SetPowerLevelIncr(IncrDirection.Up, 1);
            return 0;
        }

        private int PowerParamDw(double coeff)
        {
            if (SelectedButton == 1)
                SetPowerLevelIncr(IncrDirection.Down, 1);
            return 0;
        }
        #endregion

        #region Format and Scale
        /// <summary>
        /// The format page lists four trace formats for the selected trace; TraceSelected is
        /// 1-based. The format currently held in TraceFormatVector is underlined, and any other
        /// format leaves nothing underlined. The edit fields are blanked and focus moves to the
        /// label, since nothing can be typed on this page.
        /// </summary>
        private void LoadMenuFormat(int SelectedParameter)
        {
            labelMM.Text = "FORMAT";
            DimmedButton(0);
            CurrentMenu = new Menu(
                GetFormatName(TraceFormat.LogMag), "",
                GetFormatName(TraceFormat.Phase), "",
                GetFormatName(TraceFormat.Smith), "S11 only",
                GetFormatName(TraceFormat.SWR), "S11 only",
                "", "",
                "- Back -", "",
                MenuFormatButton, MenuFormatButton, MenuFormatButton, MenuFormatButton, MenuFormatButton, MenuFormatButton,
                Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull);
            SelectedMenu = MenuList.FORMAT;
            LoadMenu(CurrentMenu);
            ClearButtonUnderline();
            switch (TraceFormatVector[TraceSelected - 1])
            {
                case TraceFormat.LogMag: SetBtnUnderline(1, true); break;
                case TraceFormat.Phase: SetBtnUnderline(2, true); break;
                case TraceFormat.Smith: SetBtnUnderline(3, true); break;
                case TraceFormat.SWR: SetBtnUnderline(4, true); break;
            }
            lblParamName.Text = "";
            txtParamEdit.Text = "";
            lblParamName.Focus();
        }

        /// <summary>
        /// The three arrays are indexed by button - 1 and must stay in the same order; for example,
        /// button 2 sets Phase, unit ° and the PHASE marker format. Button 6 returns to the trace
        /// menu and button 5 is ignored. Buttons 3 and 4 are refused with a warning unless the
        /// trace measures S11. After a change, the scale defaults, trace button text, grid type and
        /// plot are reset before the page is rebuilt.
        /// </summary>
        private int MenuFormatButton(int SelectedParameter)
        {
            SelectedButton = SelectedParameter;
            int curr_trace = TraceSelected - 1;
            TraceFormat[] formats = { TraceFormat.LogMag, TraceFormat.Phase, TraceFormat.Smith, TraceFormat.SWR };
            string[] units = { "dB", "°", "", "SWR" };
            Marker.FormatTypeEnum[] mkFormats = { Marker.FormatTypeEnum.LOG_MAG, Marker.FormatTypeEnum.PHASE, Marker.FormatTypeEnum.SMITH, Marker.FormatTypeEnum.SWR };
            if (SelectedParameter == 6)
            {
                LoadMenuTrace(0);
                return 0;
            }
            if (SelectedParameter > 4)
                return 0;
            if (SelectedParameter >= 3 && TraceMeasVector[curr_trace] != TraceMeas.S11)
            {
                MessageBox.Show("Only available for S11 measurement!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return 0;
            }
            TraceFormatVector[curr_trace] = formats[SelectedParameter - 1];
            AssignTraceMkYlabel(curr_trace, units[SelectedParameter - 1], mkFormats[SelectedParameter - 1]);
            SetPointPerDivDefaultValue(curr_trace);
            UpdateTraceButtonText();
            SetPlotGridType();
            InitPlot(true);
            LoadMenuFormat(0);
            return 0;
        }

        /// <summary>
        /// Scale page for the selected trace, with texts taken from its ref level, ref position and
        /// scale. The entry given by SelectedParameter is selected at once through MenuScaleButton.
        /// </summary>
        private void LoadMenuScale(int SelectedParameter)
        {
            labelMM.Text = "SCALE";
            DimmedButton(0);
            int curr_trace = TraceSelected - 1;
            CurrentMenu = new Menu(
                "Ref. Level", FormatRefLevel(curr_trace),
                "Ref. Position", FormatRefPos(curr_trace),
                "Scale", FormatScaleString(curr_trace),
                "Autoscale", "",
                "Default", "",
                "- Back -", "",
                MenuScaleButton, MenuScaleButton, MenuScaleButton, MenuScaleButton, MenuScaleButton, MenuScaleButton,
                Fnull, Fnull, Fnull, Fnull, Fnull, ScaleParamUp, ScaleParamDown, Fnull, Fnull, Fnull);
            SelectedMenu = MenuList.SCALE;
            LoadMenu(CurrentMenu);
            MenuScaleButton(SelectedParameter);
        }

        /// <summary>
        /// measId is derived from the trace's format and picks the row of the ref-level and
        /// points-per-division tables. Per-trace scale settings are therefore looked up by both
        /// measId and trace index.
        /// </summary>
        private int MenuScaleButton(int SelectedParameter)
        {
            SelectedButton = SelectedParameter;
            ActiveControl = txtParamEdit;
            int n = TraceSelected - 1;
            int measId = GetTraceMeasId(TraceFormatVector[n]);
            switch (SelectedParameter)
            {
                case 1:
                    lblParamName.Text = string.Format("Ref. Level {0}", FormatRefLevelUnit(n));
                    txtParamEdit.Text = RefLevel[measId, n].UiVal.ToString("##0.0");
                    CurrentMenu.EnterFunction = SetRefLevel;
                    CurrentMenu.KnobFunction = SetRefLevelIncr;
                    SetButtonUnderline(SelectedParameter);
                    break;
                case 2:
                    lblParamName.Text = "Ref. Position";
                    txtParamEdit.Text = FormatRefPos(n);
                    CurrentMenu.EnterFunction = SetRefPosition;
                    CurrentMenu.KnobFunction = SetRefPosIncr;
                    SetButtonUnderline(SelectedParameter);
                    break;
                case 3:
                    lblParamName.Text = string.Format("Scale {0}", FormatScaleUnit(n));
                    // The box shows the preset value at the trace's stored index, not the index
                    // itself.
                    txtParamEdit.Text = PointPerDivPreset[measId][PointPerDivIdx[measId, n].UiVal].ToString("##0.0");
                    CurrentMenu.EnterFunction = SetPointPerDivIdx;
                    CurrentMenu.KnobFunction = SetPointPerDivIdxIncr;
                    SetButtonUnderline(SelectedParameter);
                    break;
                // Autoscale and Default act immediately, then reload the page with Ref. Level
                // selected. The nested MenuScaleButton(1) call rebinds Enter and knob, replacing
                // the Fnull bindings set here.
                case 4:
                    lblParamName.Text = "Autoscale";
                    txtParamEdit.Text = "";
                    CurrentMenu.EnterFunction = Fnull;
                    CurrentMenu.KnobFunction = Fnull;
                    SetAutoscale();
                    LoadMenuScale(1);
                    InitPlot(true);
                    break;
                case 5:
                    SetRefLevelDefaultValue(n);
                    SetRefPositionDefaultValue(n);
                    SetPointPerDivDefaultValue(n);
                    LoadMenuScale(1);
                    InitPlot(true);
                    break;
                case 6:
                    LoadMenuTrace(0);
                    UpdateTraceButtonText();
                    break;
            }
            // Skipped for Autoscale. After the nested reload in cases 4 and 5, the text is already
            // selected, so the check finds a non-zero selection.
            if (txtParamEdit.SelectionLength == 0 && SelectedParameter != 4)
                txtParamEdit.SelectAll();
            return 0;
        }
        #endregion

        #region Setup
        /// <summary>
        /// Sweep and UI refresh times are shown as whole milliseconds with group separators; for
        /// example, 1500 shows as 1,500ms under a culture that uses commas.
        /// </summary>
        private string FormatSweepTime()
        {
            return string.Format("{0}ms", SweepTime.UiVal.ToString("###,##0"));
        }

        private string FormatUIRefreshTime()
        {
            return string.Format("{0}ms", UIRefreshTime.UiVal.ToString("###,##0"));
        }

        /// <summary>
        /// First of three setup pages. The fourth entry is labelled only in ServiceMode, and the
        /// last entry shows 1/3 and leads to the next page.
        /// </summary>
        private void LoadMenuSetup(int SelectedParameter)
        {
            labelMM.Text = "SETUP";
            DimmedButton(0);
            CurrentMenu = new Menu(
                "Filter BW", FilterBwPresetStr[BwFilterIdx.UiVal],
                "Point", SweepPointN.UiVal.ToString(),
                "Time", FormatSweepTime(),
                ServiceMode ? "Meas. Point Time" : "", ServiceMode ? string.Format("{0}µs", MeasPointTime.UiVal.ToString("###,###,##0")) : "",
                "Calibration", "",
                "Setup", "1/3",
                MenuSetupButton, MenuSetupButton, MenuSetupButton, MenuSetupButton, MenuSetupButton, MenuSetupButton,
                Fnull, Fnull, Fnull, Fnull, Fnull, SetupParamUp, SetupParamDown, Fnull, Fnull, Fnull);
            SelectedMenu = MenuList.SETUP;
            LoadMenu(CurrentMenu);
            MenuSetupButton(SelectedParameter);
        }

        /// <summary>
        /// Buttons 1 to 3 hand an editable value to SetupParam, and button 4 does so only in
        /// ServiceMode. Button 5 opens calibration, and button 6 goes to page 2 with its first
        /// entry selected. Outside ServiceMode, button 4 only records SelectedButton.
        /// </summary>
        private int MenuSetupButton(int btn)
        {
            SelectedButton = btn;
            switch (btn)
            {
                case 1:
                    SetupParam("Filter BW", FilterBwPresetStr[BwFilterIdx.UiVal], SetFilterBwt, SetFilterBwtIncr, btn);
                    break;
                case 2:
                    SetupParam("Sweep point", SweepPointN.UiVal.ToString(), SetSweepPoint, SetSweepPointIncr, btn);
                    break;
                case 3:
                    SetupParam("Sweep time", FormatSweepTime(), SetSweepTime, SetSweepTimeIncr, btn);
                    break;
                case 4:
                    if (ServiceMode)
                        SetupParam("Meas. Time", string.Format("{0}µs", MeasPointTime.UiVal.ToString("###,###,##0")), SetMeasPointTime, SetMeasPointTimeIncr, btn);
                    break;
                case 5:
                    LoadMenuCalibration(0);
                    break;
                case 6:
                    LoadMenuSetup2(1);
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Shared setup for an editable entry: sets the label and text, binds the Enter and knob
        /// handlers, moves focus to the text box and underlines the button. It then selects the
        /// whole text unless part of it is already selected.
        /// </summary>
        private void SetupParam(string name, string value, Func<double, int> enter, Func<IncrDirection, double, int> knob, int btn)
        {
            lblParamName.Text = name;
            txtParamEdit.Text = value;
            CurrentMenu.EnterFunction = enter;
            CurrentMenu.KnobFunction = knob;
            ActiveControl = txtParamEdit;
            SetButtonUnderline(btn);
            if (txtParamEdit.SelectionLength == 0)
                txtParamEdit.SelectAll();
        }

        /// <summary>
        /// Page 2 shows the step knob ratio as N/1. The refresh time and debug entries are labelled
        /// only in ServiceMode.
        /// </summary>
        private void LoadMenuSetup2(int SelectedParameter)
        {
            labelMM.Text = "SETUP";
            DimmedButton(0);
            CurrentMenu = new Menu("Step Knob Ratio", StepKnobRatio.UiVal.ToString() + "/1",
                ServiceMode ? "UI Refresh time" : "", ServiceMode ? FormatUIRefreshTime() : "",
                ServiceMode ? "CW Debug" : "", "", "", "", "", "",
                "Setup", "2/3",
                MenuSetupButton2, MenuSetupButton2, MenuSetupButton2, MenuSetupButton2, MenuSetupButton2, MenuSetupButton2,
                Fnull, Fnull, Fnull, Fnull, Fnull, Setup2ParamUp, Setup2ParamDown, Fnull, Fnull, Fnull);
            SelectedMenu = MenuList.SETUP2;
            LoadMenu(CurrentMenu);
            MenuSetupButton2(SelectedParameter);
        }

        /// <summary>
        /// Buttons 4 and 5 have no action. Buttons 2 and 3 act only in ServiceMode, and button 6
        /// moves to page 3 with nothing selected.
        /// </summary>
        private int MenuSetupButton2(int btn)
        {
            SelectedButton = btn;
            switch (btn)
            {
                case 1:
                    // The edit box gets the bare ratio number, without the /1 shown on the button.
                    SetupParam("Step Knob Ratio", StepKnobRatio.UiVal.ToString(), SetStepKnobRatio, SetStepKnobRatioIncr, btn);
                    break;
                case 2:
                    if (ServiceMode)
                        SetupParam("UI Refr. Time", FormatUIRefreshTime(), SetUITime, SetUITimeIncr, btn);
                    break;
                case 3:
                    if (ServiceMode)
                        LoadMenuCw(0);
                    break;
                case 6:
                    LoadMenuSetup3(0);
                    break;
            }
            return 0;
        }

        private string KeyboardActive()
        {
            return EnableOnScreenKeyboard ? "Enabled" : "Disabled";
        }

        private string PowerActive()
        {
            return ManagementPowerActive ? "On" : "Off";
        }

        /// <summary>
        /// Page 3 holds actions and toggles rather than editable values, so none of the ten
        /// trailing function slots is set.
        /// </summary>
        private void LoadMenuSetup3(int SelectedParameter)
        {
            labelMM.Text = "SETUP";
            DimmedButton(0);
            CurrentMenu = new Menu("About", "",
                "Screen Keyboard", KeyboardActive(),
                "Power Monitor", PowerActive(),
                "System", "", "Exit", "",
                "Setup", "3/3",
                MenuSetupButton3, MenuSetupButton3, MenuSetupButton3, MenuSetupButton3, MenuSetupButton3, MenuSetupButton3,
                Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull);
            SelectedMenu = MenuList.SETUP3;
            LoadMenu(CurrentMenu);
            MenuSetupButton3(SelectedParameter);
        }

        /// <summary>
        /// Every call first clears the edit fields and underlines the pressed button. Each toggle
        /// flips its flag and reloads this page with nothing selected, so the button text shows the
        /// new state. The power toggle also sets the plotter's NoGraph to match, and replaces
        /// InfoBatteria with a new zeroed 128-byte array before redrawing the grid. Button 6 wraps
        /// back to page 1 with Filter BW selected.
        /// </summary>
        private int MenuSetupButton3(int btn)
        {
            SelectedButton = btn;
            lblParamName.Text = "";
            txtParamEdit.Text = "";
            SetButtonUnderline(btn);
            switch (btn)
            {
                case 1:
                    OpenAbout();
                    break;
                case 2:
                    EnableOnScreenKeyboard = !EnableOnScreenKeyboard;
                    pictureBoxKeyboard.Visible = EnableOnScreenKeyboard;
                    LoadMenuSetup3(0);
                    break;
                case 3:
                    ManagementPowerActive = !ManagementPowerActive;
                    plotter1.NoGraph = ManagementPowerActive;
                    plotter1.InfoBatteria = new byte[128];
                    plotter1.RedrawGrid();
                    LoadMenuSetup3(0);
                    break;
                case 4:
                    WindowState = FormWindowState.Minimized;
                    break;
                case 5:
                    SoftClose();
                    break;
                case 6:
                    LoadMenuSetup(1);
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Does nothing unless the keyboard option is enabled. The interface is created on first
        /// use and reused afterwards. If the keyboard process is not running, the keyboard is
        /// shown. Otherwise it is hidden unless force is set, so a non-forced call acts as a
        /// toggle.
        /// </summary>
        private void StartOsk(bool force)
        {
            if (!EnableOnScreenKeyboard)
                return;
            if (OskInterface == null)
                OskInterface = new OnScreenKeyboardInterface();
            if (!OskInterface.ProcessOskRunning())
                OskInterface.SetOnScreenKeyboardVisible(true);
            else if (!force)
                OskInterface.SetOnScreenKeyboardVisible(false);
        }

        /// <summary>
        /// Both click handlers toggle the on-screen keyboard with force off.
        /// </summary>
        private void pictureBoxKeyboard_Click(object sender, EventArgs e)
        {
            StartOsk(false);
        }

        private void lblParamName_Click(object sender, EventArgs e)
        {
            StartOsk(false);
        }
        #endregion

        #region Calibration
        /// <summary>
        /// Opening this page always clears CalPerformedStatus, including on the way back from Done
        /// or Back, so every visit starts with no standards recorded. The factory S11, factory S21
        /// and ALC entries are labelled only in ServiceMode.
        /// </summary>
        private void LoadMenuCalibration(int SelectedParameter)
        {
            labelMM.Text = "CAL";
            DimmedButton(0);
            CurrentMenu = new Menu("S11", "Calibration", "S21", "Calibration",
                ServiceMode ? "S11" : "", ServiceMode ? "Factory Cal" : "",
                ServiceMode ? "S21" : "", ServiceMode ? "Factory Cal" : "",
                ServiceMode ? "ALC" : "", "",
                "- Back -", "",
                MenuCalibrationButton, MenuCalibrationButton, MenuCalibrationButton, MenuCalibrationButton, MenuCalibrationButton, MenuCalibrationButton,
                Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull);
            CalPerformedStatus = 0;
            SelectedMenu = MenuList.CAL;
            LoadMenu(CurrentMenu);
            ClearButtonUnderline();
            lblParamName.Text = "";
            txtParamEdit.Text = "";
        }

        /// <summary>
        /// Each calibration sub-page is entered only after SavePreCalibrationTraceStatus. Back in
        /// those sub-pages restores that saved status, while Done does not. Buttons 3 to 5 act only
        /// in ServiceMode, and button 6 returns to setup page 1 with nothing selected.
        /// </summary>
        private int MenuCalibrationButton(int btn)
        {
            SelectedButton = btn;
            switch (btn)
            {
                case 1:
                    SavePreCalibrationTraceStatus();
                    LoadMenuCalibrationS11(0);
                    break;
                case 2:
                    SavePreCalibrationTraceStatus();
                    LoadMenuCalibrationS21(0);
                    break;
                case 3:
                    if (ServiceMode)
                    {
                        SavePreCalibrationTraceStatus();
                        LoadMenuFactoryCalibrationS11(0);
                    }
                    break;
                case 4:
                    if (ServiceMode)
                    {
                        SavePreCalibrationTraceStatus();
                        LoadMenuFactoryCalibrationS21(0);
                    }
                    break;
                case 5:
                    if (ServiceMode)
                        OpenAlcCalibration();
                    break;
                case 6:
                    LoadMenuSetup(0);
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Shared builder for the four calibration sub-pages. texts holds the five label/value
        /// pairs for buttons 1 to 5, button 6 is always Back, and all four pages use SelectedMenu
        /// CAL3T. The first three buttons are underlined from CalPerformedStatus bits. Button 1
        /// counts as done when either the open or the through bit is set, so one layout serves both
        /// S11 and S21.
        /// </summary>
        private void LoadCalMenu(string title, string[] texts, Func<int, int> handler)
        {
            labelMM.Text = title;
            DimmedButton(0);
            CurrentMenu = new Menu(texts[0], texts[1], texts[2], texts[3], texts[4], texts[5], texts[6], texts[7], texts[8], texts[9],
                "- Back -", "",
                handler, handler, handler, handler, handler, handler,
                Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull);
            SelectedMenu = MenuList.CAL3T;
            LoadMenu(CurrentMenu);
            ClearButtonUnderline();
            SetBtnUnderline(1, (CalPerformedStatus & (CAL_OPEN_OK | CAL_THROUGH_OK)) != 0);
            SetBtnUnderline(2, (CalPerformedStatus & CAL_SHORT_OK) != 0);
            SetBtnUnderline(3, (CalPerformedStatus & CAL_LOAD_OK) != 0);
        }

        /// <summary>
        /// Done is offered only when the three lowest bits of CalPerformedStatus are all set.
        /// </summary>
        private void LoadMenuCalibrationS11(int SelectedParameter)
        {
            bool done = (CalPerformedStatus & 7) == 7;
            LoadCalMenu("CALIBRATION S11", new[] { "Open", "", "Short", "", "Load", "", "Reset", "", done ? "Done" : "", "" }, MenuCalibrationS11Button);
        }

        /// <summary>
        /// Each standard measurement reloads this page so that its underline and the Done label
        /// appear. Done is checked again here, so pressing the blank fifth button before all three
        /// bits are set does nothing. On success the result is applied and the main calibration
        /// page returns.
        /// </summary>
        private int MenuCalibrationS11Button(int btn)
        {
            SelectedButton = btn;
            switch (btn)
            {
                case 1: StartOpenCalS11(); LoadMenuCalibrationS11(0); break;
                case 2: StartShortCalS11(); LoadMenuCalibrationS11(0); break;
                case 3: StartLoadCalS11(); LoadMenuCalibrationS11(0); break;
                case 4: InvalidateCalS11(); LoadMenuCalibrationS11(0); break;
                case 5:
                    if ((CalPerformedStatus & 7) == 7)
                    {
                        DoneCalS11();
                        LoadMenuCalibration(0);
                    }
                    break;
                case 6: RestorePreCalibrationTraceStatus(); LoadMenuCalibration(0); break;
            }
            return 0;
        }

        /// <summary>
        /// Done here depends only on the single CAL_THROUGH_OK bit.
        /// </summary>
        private void LoadMenuCalibrationS21(int SelectedParameter)
        {
            bool done = (CalPerformedStatus & CAL_THROUGH_OK) != 0;
            LoadCalMenu("CALIBRATION S21", new[] { "Through", "", "", "", "", "", "Reset", "", done ? "Done" : "", "" }, MenuCalibrationS21Button);
        }

        /// <summary>
        /// Buttons 2 and 3 are blank and have no case.
        /// </summary>
        private int MenuCalibrationS21Button(int btn)
        {
            SelectedButton = btn;
            switch (btn)
            {
                case 1: StartThroughCalS21(); LoadMenuCalibrationS21(0); break;
                case 4: InvalidateCalS21(); LoadMenuCalibrationS21(0); break;
                case 5:
                    if ((CalPerformedStatus & CAL_THROUGH_OK) != 0)
                    {
                        DoneCalS21();
                        LoadMenuCalibration(0);
                    }
                    break;
                case 6: RestorePreCalibrationTraceStatus(); LoadMenuCalibration(0); break;
            }
            return 0;
        }

        /// <summary>
        /// Same flow as the user S11 page, but every label is marked Factory. Button 4 shows Enable
        /// or Disable for the S11 calibration flag instead of Reset.
        /// </summary>
        private void LoadMenuFactoryCalibrationS11(int SelectedParameter)
        {
            bool done = (CalPerformedStatus & 7) == 7;
            LoadCalMenu("FACTORY CAL S11", new[] { "Open", "Factory", "Short", "Factory", "Load", "Factory",
                CalibrationS11Enabled ? "Disable" : "Enable", "", done ? "Done" : "", done ? "Factory" : "" }, MenuFactoryCalibrationS11Button);
        }

        /// <summary>
        /// Button 4 flips the S11 calibration enable flag rather than invalidating; Done goes
        /// through DoneCalFactoryS11.
        /// </summary>
        private int MenuFactoryCalibrationS11Button(int btn)
        {
            SelectedButton = btn;
            switch (btn)
            {
                case 1: StartOpenCalS11(); LoadMenuFactoryCalibrationS11(0); break;
                case 2: StartShortCalS11(); LoadMenuFactoryCalibrationS11(0); break;
                case 3: StartLoadCalS11(); LoadMenuFactoryCalibrationS11(0); break;
                case 4: EnableCalibrationS11(!CalibrationS11Enabled); LoadMenuFactoryCalibrationS11(0); break;
                case 5:
                    if ((CalPerformedStatus & 7) == 7)
                    {
                        DoneCalFactoryS11();
                        LoadMenuCalibration(0);
                    }
                    break;
                case 6: RestorePreCalibrationTraceStatus(); LoadMenuCalibration(0); break;
            }
            return 0;
        }

        private void LoadMenuFactoryCalibrationS21(int SelectedParameter)
        {
            bool done = (CalPerformedStatus & CAL_THROUGH_OK) != 0;
            LoadCalMenu("FACTORY CAL S21", new[] { "Through", "Factory", "", "", "", "",
                CalibrationS21Enabled ? "Disable" : "Enable", "", done ? "Done" : "", done ? "Factory" : "" }, MenuFactoryCalibrationS21Button);
        }

        /// <summary>
        /// Same pattern as the user S21 page, with button 4 flipping the S21 enable flag and Done
        /// going through DoneCalFactoryS21.
        /// </summary>
        private int MenuFactoryCalibrationS21Button(int btn)
        {
            SelectedButton = btn;
            switch (btn)
            {
                case 1: StartThroughCalS21(); LoadMenuFactoryCalibrationS21(0); break;
                case 4: EnableCalibrationS21(!CalibrationS21Enabled); LoadMenuFactoryCalibrationS21(0); break;
                case 5:
                    if ((CalPerformedStatus & CAL_THROUGH_OK) != 0)
                    {
                        DoneCalFactoryS21();
                        LoadMenuCalibration(0);
                    }
                    break;
                case 6: RestorePreCalibrationTraceStatus(); LoadMenuCalibration(0); break;
            }
            return 0;
        }
        #endregion

        #region Mode
        /// <summary>
        /// Optional modes are dimmed while the Menu arguments are built. Each LoadMenuOption call
        /// runs after DimmedButton(0) and dims its button when option1 lacks the given bit. VNA and
        /// PM need no bit, and VNA on button 1 is always underlined.
        /// </summary>
        private void LoadMenuMode(int SelectedParameter)
        {
            labelMM.Text = "MODE";
            DimmedButton(0);
            CurrentMenu = new Menu("VNA", "Vector Network\n\r     Analyzer", LoadMenuOption("DTF", DeviceInfoHw.option1, 0x01, 2), "Distance To Fault", "PM", "Power Meter",
                LoadMenuOption("GPS", DeviceInfoHw.option1, 0x08, 4), "GPS Map",
                LoadMenuOption("GPS", DeviceInfoHw.option1, 0x10, 5), "GPS Antenna Meas",
                LoadMenuOption("ARP", DeviceInfoHw.option1, 0x04, 6), "Antenna Radiation\n\r         Pattern",
                MenuModeButton, MenuModeButton, MenuModeButton, MenuModeButton, MenuModeButton, MenuModeButton,
                Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull);
            SelectedMenu = MenuList.MODE;
            ClearButtonUnderline();
            LoadMenu(CurrentMenu);
            SetBtnUnderline(1, true);
            txtParamEdit.Text = "";
            lblParamName.Text = "";
            lblParamName.Focus();
        }

        /// <summary>
        /// Returns the label unchanged. Its only effect is to dim btn when option shares no bit
        /// with index.
        /// </summary>
        private string LoadMenuOption(string name, int option, int index, int btn)
        {
            if ((option & index) == 0)
                DimmedButton(btn);
            return name;
        }

        /// <summary>
        /// Both arrays are indexed by btn - 1 and must match the bits used for dimming in
        /// LoadMenuMode; an optionBits entry of 0 means no option is required. For example, btn 2
        /// needs bit 0x01 of option1 and selects mode id 5, while btn 3 always selects 3. Button 1
        /// is outside the accepted range, so choosing VNA does nothing here. A valid choice stores
        /// the id and sets DialogResult to OK, which closes the form when it is shown modally.
        /// </summary>
        private int MenuModeButton(int btn)
        {
            SelectedButton = btn;
            int[] modeIds = { 0, 5, 3, 4, 2, 1 };
            int[] optionBits = { 0, 0x01, 0, 0x08, 0x10, 0x04 };
            if (btn >= 2 && btn <= 6 && (optionBits[btn - 1] == 0 || (DeviceInfoHw.option1 & optionBits[btn - 1]) != 0))
            {
                NewInstrumentModeId = modeIds[btn - 1];
                DialogResult = DialogResult.OK;
            }
            return 0;
        }
        #endregion
    }
}
