/*
 * Drives the soft-key menus for the selected trace and its markers: each LoadMenu... method builds
 * a Menu of six label/value text pairs followed by handler delegates and hands it to LoadMenu, and
 * the matching Menu...Button handler receives the pressed button's number (1 to 6 in the shown
 * switches). Handlers change per-trace state kept in vectors indexed by TraceSelected - 1, such as
 * measurement, format, display mode and on/off. Most then rebuild their own menu so labels and
 * underlines reflect the new state, and call InitPlot to redraw. Scale and setup handlers point
 * CurrentMenu.EnterFunction and KnobFunction at the setter for the chosen parameter, so the one
 * edit box and knob act on whatever button was pressed last. A service-mode path switches the plot
 * between a distance axis and a frequency axis, and small helpers turn marker and trace state into
 * display strings and status bit fields.
 */
using System;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;
using System.Numerics;
using System.Text.RegularExpressions;
using FTD2XX_NET;

namespace VECTOR
{
    public partial class DTFForm : Form
    {
        /// <summary>
        /// Handles the single-marker menu. TraceSelected and SelectedMarker are 1-based while
        /// markers is indexed [trace, marker] from zero, hence every "- 1"; SelectedMarker of 0
        /// means no marker is chosen, so buttons 1 to 3 then do nothing. Buttons 4 and 5 have no
        /// case and fall through to return 0.
        /// </summary>
        private int MenuMarkerSingle_Button(int btn)
        {
            // Recorded before the switch so the rest of the form knows which soft key was pressed
            // last, even when the case below does nothing.
            SelectedButton = btn;
            switch (btn)
            {
                case 1:
                    // Delta button
                    if (SelectedMarker > 0)
                    {
                        // Flips the delta flag, then rebuilds the menu so the button's On/Off text
                        // (see GetDeltaState) shows the new value.
                        if (markers[TraceSelected - 1, SelectedMarker - 1].DeltaEnable)
                        {
                            markers[TraceSelected - 1, SelectedMarker - 1].DeltaEnable = false;
                        }
                        else
                        {
                            markers[TraceSelected - 1, SelectedMarker - 1].DeltaEnable = true;
                        }
                        LoadMenuSingleMarker(SelectedMarker);
                    }
                    break;

                case 2:
                    // Max/Min button
                    if (SelectedMarker > 0)
                    {
                        // Cycles the mode 0 → 1 → 2 → 0, where 1 is Min and 2 is Max, matching
                        // GetMaxMinState. For example, a press at 2 gives 3, which is wrapped back
                        // to 0, so neither search below runs and the button reads "Off".
                        markers[TraceSelected - 1, SelectedMarker - 1].MaxMinEnable++;
                        if (markers[TraceSelected - 1, SelectedMarker - 1].MaxMinEnable > 2)
                        {
                            markers[TraceSelected - 1, SelectedMarker - 1].MaxMinEnable = 0;
                        }

                        //the minimum value
                        if (markers[TraceSelected - 1, SelectedMarker - 1].MaxMinEnable == 1)
                        {
                            // The search runs once, at the moment of the press, and moves the
                            // marker to the lowest point of the trace data as it is now.
                            FindMinMK(TraceSelected - 1, SelectedMarker - 1);

                        }

                        //the maximum value
                        if (markers[TraceSelected - 1, SelectedMarker - 1].MaxMinEnable == 2)
                        {
                            // Same as the minimum case, but moves the marker to the highest point
                            // found by FindMaxMK.
                            FindMaxMK(TraceSelected - 1, SelectedMarker - 1);
                        }

                        LoadMenuSingleMarker(SelectedMarker);
                    }
                    break;

                case 3:
                    // Track button
                    if (SelectedMarker > 0)
                    {

                        // Flips the track flag; as with Delta, the menu is reloaded so the On/Off
                        // text follows.
                        if (markers[TraceSelected - 1, SelectedMarker - 1].TrackEnable)
                        {
                            markers[TraceSelected - 1, SelectedMarker - 1].TrackEnable = false;
                        }
                        else
                        {
                            markers[TraceSelected - 1, SelectedMarker - 1].TrackEnable = true;
                        }
                        LoadMenuSingleMarker(SelectedMarker);
                    }
                    break;

                // Returns to the marker list, choosing the page from the marker number: markers 1
                // to 4 are on the first page, 5 and above on the second.
                case 6:
                    // Marker n
                    if (SelectedMarker < 5)
                        LoadMenuNormalMarker_1();
                    else
                        LoadMenuNormalMarker_2();
                    // Clears underlines left by the single-marker menu, since the list pages are
                    // loaded without one.
                    ClearButtonUnderline();
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Moves a marker to the trace's minimum. It scans the real part of every sample of
        /// YdataList[trace] and keeps the first index with the smallest value, because the test is
        /// strict. An empty trace fails on the [0] read. FreqTable is indexed with the same
        /// position, so it must have at least as many entries as the trace.
        /// </summary>
        public void FindMinMK(int trace, int MKselect)
        {
            double Minvalue = plotter1.YdataList[trace][0].Real;
            int Minindex = 0;
            for (int Index = 0; Index < plotter1.YdataList[trace].Length; Index++)
            {
                if (plotter1.YdataList[trace][Index].Real < Minvalue)
                {
                    Minvalue = plotter1.YdataList[trace][Index].Real;
                    Minindex = Index;
                }
            }

            // The frequency entry is converted to double and scaled by 1e-6; for example an entry
            // of 1,500,000,000 gives an abscissa of 1500.
            markers[trace, MKselect].AbscissaValue = Convert.ToDouble(FreqTable[Minindex]) * (1e-6);
            return;
        }

        /// <summary>
        /// Mirror of FindMinMK. It keeps the first index with the largest real part, and the same
        /// length and empty-trace conditions apply.
        /// </summary>
        public void FindMaxMK(int trace, int MKselect)
        {
            double Maxvalue = plotter1.YdataList[trace][0].Real;
            int Maxindex = 0;
            for (int Index = 0; Index < plotter1.YdataList[trace].Length; Index++)
            {
                if (plotter1.YdataList[trace][Index].Real > Maxvalue)
                {
                    Maxvalue = plotter1.YdataList[trace][Index].Real;
                    Maxindex = Index;
                }
            }

            // Same 1e-6 scaling as the minimum: an entry of 250,000,000 becomes 250.
            markers[trace, MKselect].AbscissaValue = Convert.ToDouble(FreqTable[Maxindex])*(1e-6);
            return;
        }

        /// <summary>
        /// Returns the text shown for a marker's Delta setting. Here mk is the zero-based marker
        /// index used straight in markers, so the first marker slot always gets no text, while
        /// every other slot reads "On" or "Off".
        /// </summary>
        private string GetDeltaState(int trace, int mk)
        {
            string deltastate;
            if (mk == 0)
            {
                deltastate = "";
            }
            else
            {
                if (markers[trace, mk].DeltaEnable == true)
                {
                    deltastate = "On";
                }
                else
                { 
                    deltastate = "Off"; 
                }
            }
            return deltastate;   
        }

        /// <summary>
        /// Maps the MaxMinEnable cycle to text: 0 is "Off", 1 is "Min", and any other value,
        /// including 2, is "Max".
        /// </summary>
        private string GetMaxMinState(int trace, int mk)
        {
            string mstate;
            if (markers[trace, mk].MaxMinEnable == 0)
            {
                mstate = "Off";
            }
            else if(markers[trace, mk].MaxMinEnable == 1)
            {
                mstate = "Min";
            }
            else
            {
                mstate = "Max";
            }
            return mstate;
        }

        /// <summary>
        /// Returns "On" or "Off" for the marker's Track flag, for the single-marker menu's button
        /// text.
        /// </summary>
        private string GetTrackState(int trace, int mk)
        {
            string tstate;
            if (markers[trace, mk].TrackEnable == true)
            {
                tstate = "On";
            }
            else
            {
                tstate = "Off";
            }
            return tstate;
        }

        /// <summary>
        /// Builds the top trace menu. The sixth label comes from HideShow_TraceMenuItem for the
        /// current trace, so this must be rebuilt after the trace is switched on or off for the
        /// label to follow.
        /// </summary>
        private void LoadMenuTrace(int SelectedParameter)
        {
            #region BS Version
            labelMM.Text = "TRACE";
            DimmedButton(0);
            int curr_trace = TraceSelected - 1;
            // The twelve strings are six label/value pairs. Next come the handlers for the six
            // buttons, where MenuTraceButton is wired to the third, fifth and sixth slots and
            // Fnull to the rest, then the remaining Fnull delegates.
            CurrentMenu = new Menu
            (
                "",
                "",
                "",
                "",
                "Scale", "",
                "",
                "",
                "Service", "",
                HideShow_TraceMenuItem(curr_trace), "",
                Fnull,
                Fnull,
                MenuTraceButton,
                Fnull,
                MenuTraceButton,
                MenuTraceButton,
                Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull
            );
            SelectedMenu = MenuList.TRACE;
            LoadMenu(CurrentMenu);
            ClearButtonUnderline();
            // Empties the parameter editor and moves focus away from the edit box, since this menu
            // has nothing to edit.
            lblParamName.Text = "";
            txtParamEdit.Text = "";
            lblParamName.Focus();
            #endregion
        }
        
        /// <summary>
        /// Dispatches top trace menu presses by button number and always returns 0.
        /// </summary>
        private int MenuTraceButton(int SelectedParameter)
        {
            SelectedButton = SelectedParameter;
            int curr_trace = TraceSelected - 1;
            switch (SelectedParameter)
            {
                case 1:
                    LoadMenuMeasure(0);
                    break;

                case 2:
                    LoadMenuFormat(0);
                    break;

                case 3:
                    LoadMenuScale(1);
                    break;

                case 4:
                    // Only raises a flag here; whatever reads SaveDataToReferenceFlg does the
                    // actual copy to the reference.
                    SaveDataToReferenceFlg = true;
                    break;

                case 5:
                    // Opens the service menu with the current display mode underlined.
                    // LoadMenuTraceServiceMode underlines SelectedParameter + 1, so 0 marks button
                    // 1 ("Show DTF") and 1 marks button 2 ("Show S11").
                    if (EnableDTFalgorithm)
                    {
                        LoadMenuTraceServiceMode(0);
                    }
                    else
                    {
                        LoadMenuTraceServiceMode(1);
                    }
                    break;

                case 6:
                    // Toggles the selected trace between ON and OFF and hides or shows it to
                    // match.
                    if (TraceStateVector[curr_trace] == TraceState.ON)
                    {
                        TraceStateVector[curr_trace] = TraceState.OFF;
                        HideTrace();
                    }
                    else
                    {
                        TraceStateVector[curr_trace] = TraceState.ON;
                        ShowTrace();
                    }

                    // The state is changed before the menu is rebuilt so HideShow_TraceMenuItem
                    // reads the new value. The trace buttons, plot grid and plot are then
                    // refreshed, and SetMeasFlag is raised because the set of active traces has
                    // changed.
                    LoadMenuTrace(0);
                    UpdateTraceButtonText();
                    SetTraceBtns();
                    SetMeasFlag = true;
                    SetPlotGridType();
                    InitPlot(false);
                    break;

            }
            return 0;
        }
        /* Service mode: Trace Menu */
        private void LoadMenuTraceServiceMode(int SelectedParameter)
        {
            // Builds the service menu with two display choices and a Back button. The handler goes
            // to slots 1, 2 and 6; the caller passes the zero-based index of the active mode, and
            // the +1 below turns it into a button number.
            labelMM.Text = "SERVICE MODE";
            string customerDTF_Item_str = "Show DTF";
            string Service_DTF_Item_str = "Show S11";
            DimmedButton(0);
            CurrentMenu = new Menu
            (
                customerDTF_Item_str, "", Service_DTF_Item_str, "",
                "",
                "",
                "",
                "",
                "",
                "",
                "- Back -", "",
                MenuTraceDisplayModeButton,
                MenuTraceDisplayModeButton,
                Fnull,
                Fnull,
                Fnull,
                MenuTraceDisplayModeButton,
                Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull
            );
            SelectedMenu = MenuList.TRACE;
            LoadMenu(CurrentMenu);
            ClearButtonUnderline();
            SetButtonUnderline(SelectedParameter + 1);
            lblParamName.Text = "";
            txtParamEdit.Text = "";
            lblParamName.Focus();
        }

        /// <summary>
        /// Switches the plot between distance (DTF) and frequency (S11) display. Buttons 1 and 6
        /// set up the same distance view, and 6 then also returns to the top trace menu.
        /// </summary>
        private int MenuTraceDisplayModeButton(int SelectedParameter)
        {
            double startDistance = 0;
            double MHzPerDiv = 0;
            SelectedButton = SelectedParameter;
            int curr_trace = TraceSelected - 1;

            switch (SelectedParameter)
            {
                case 1:
                    // Show DTF
                    if (EnableDTFcalibration)
                    {
                        SetRefPositionFromDefaultValue(false);//set reference position default value
                        EnableDTFcalibration = false;
                    }

                    // Distance axis labels: start is 0, stop is Range.UiVal, and each division is
                    // Range / DivX. For example a range of 100 with 10 divisions gives "10m/div".
                    // The MHzPerDiv variable holds this distance step here.
                    EnableDTFalgorithm = true;

                    //set plotter parameter
                    startDistance = 0;

                    plotter1.StartFreqString = string.Format(STR_FMT__RANGE, startDistance.ToString(TO_STR__RANGE));
                    plotter1.StopFreqString = string.Format(STR_FMT__RANGE, Range.UiVal.ToString(TO_STR__RANGE));
                    MHzPerDiv = (Range.UiVal) / plotter1.DivX;
                    plotter1.MHzPerDivString = string.Format("{0}m/div", MHzPerDiv.ToString(TO_STR__RANGE));
                    plotter1.PowerString = FormatPowerLevelForPlot(OutputPower.UiVal);
                    // The service label is hidden in the distance view and shown in the S11 view
                    // below.
                    lblService.Visible = false;

                    // Either choice puts the selected trace back to showing measured data.
                    TraceDisplayModeVector[curr_trace] = TraceDisplayMode.Data;
                    SetButtonUnderline(SelectedParameter);

                    break;
                case 2:
                    // Show S11
                    if (EnableDTFcalibration)
                    {
                        SetRefPositionFromDefaultValue(true);
                    }
                    else
                    {
                        LoadMenuScale(2);
                    }

                    // Frequency axis labels with six decimals: for example a start of 1 and a stop
                    // of 3001 MHz over 10 divisions gives "300.000000 MHz/div".
                    EnableDTFalgorithm = false;

                    #region DTF fullspan version

                    //set plotter parameter
                    plotter1.StartFreqString = string.Format("Start {0} MHz", StartFrequency.UiVal.ToString("F6"));
                    plotter1.StopFreqString = string.Format("Stop {0} MHz", StopFrequency.UiVal.ToString("F6"));
                    MHzPerDiv = (StopFrequency.UiVal - StartFrequency.UiVal) / plotter1.DivX;
                    plotter1.MHzPerDivString = string.Format("{0} MHz/div", MHzPerDiv.ToString("F6"));
                    lblService.Visible = true;

                    TraceDisplayModeVector[curr_trace] = TraceDisplayMode.Data;
                    SetButtonUnderline(SelectedParameter);
                    // Only this case forces an immediate repaint of the plotter after the labels
                    // change.
                    plotter1.Refresh();

                    #endregion

                    break;
                case 6:
                    //Return
                    if (EnableDTFcalibration)
                    {
                        SetRefPositionFromDefaultValue(false);//set reference position default value
                        EnableDTFcalibration = false;
                    }

                    EnableDTFalgorithm = true;

                    //set plotter parameter
                    startDistance = 0;

                    plotter1.StartFreqString = string.Format(STR_FMT__RANGE, startDistance.ToString(TO_STR__RANGE));
                    plotter1.StopFreqString = string.Format(STR_FMT__RANGE, Range.UiVal.ToString(TO_STR__RANGE));
                    MHzPerDiv = (Range.UiVal) / plotter1.DivX;
                    plotter1.MHzPerDivString = string.Format("{0}m/div", MHzPerDiv.ToString(TO_STR__RANGE));
                    plotter1.PowerString = FormatPowerLevelForPlot(OutputPower.UiVal);
                    lblService.Visible = false;

                    TraceDisplayModeVector[curr_trace] = TraceDisplayMode.Data;

                    SetButtonUnderline(SelectedParameter);
                    // Returns to the top trace menu after the distance view is restored.
                    LoadMenuTrace(0);

                    break;
            }
            return 0;
        }

        /* END Service mode */

        private void UpdateMeasStatus()
        {
            // Packs the measurement setup into one int. With CwDbgFlg set, the CW_DBG_FLG bit is
            // combined with the stop point index shifted left by 8, so index 5 adds 0x500. Without
            // the flag, MeasurementConfig becomes 0.
            int tmpMeasStat = 0;

            if (CwDbgFlg)
            {
                tmpMeasStat |= (int)(MeasurementSetupStatus.CW_DBG_FLG);
                tmpMeasStat |= (CwStopPointIdx.UiVal << 8);
            }
            MeasurementConfig = tmpMeasStat;

        }

        /// <summary>
        /// Builds the trace status bit field from scratch on each call. Only traces switched ON
        /// contribute, each adding the bit for its S-parameter and, if set, a Ref or Meas bit.
        /// Because bits are ORed, two traces measuring the same parameter set that bit once.
        /// TraceStateVector and TraceAdvOptionVector are read with the same index, so they need at
        /// least as many entries as TraceMeasVector.
        /// </summary>
        private void UpdateTracesStatus()
        {
            int tmpTracesStat = 0;
            for (int i = 0; i < TraceMeasVector.Length; i++)
            {
                if (TraceStateVector[i] == TraceState.ON)
                {
                    switch (TraceMeasVector[i])
                    {
                        // S12 maps to the TR4 bit and S22 to the TR3 bit, not in numeric order.
                        case TraceMeas.S11:
                            tmpTracesStat |= (int)(PossibleTracesConfig.TR1_S11);
                            break;
                        case TraceMeas.S21:
                            tmpTracesStat |= (int)(PossibleTracesConfig.TR2_S21);
                            break;
                        case TraceMeas.S12:
                            tmpTracesStat |= (int)(PossibleTracesConfig.TR4_S12);
                            break;
                        case TraceMeas.S22:
                            tmpTracesStat |= (int)(PossibleTracesConfig.TR3_S22);
                            break;
                    }

                    // TraceAdvOption.None adds no bit.
                    switch (TraceAdvOptionVector[i])
                    {
                        case TraceAdvOption.Ref:
                            tmpTracesStat |= (int)(PossibleTracesConfig.TR_REF);
                            break;

                        case TraceAdvOption.Meas:
                            tmpTracesStat |= MEAS_STATUS_MASK_MEAS;
                            break;
                    }
                }
            }
            // The field is written once, after the whole loop.
            TracesStatus = tmpTracesStat;
        }

        /// <summary>
        /// Builds the measure menu. S11 and S21 are always offered. The M/R choices on buttons 3 to
        /// 5 get labels only in service mode and are left blank otherwise.
        /// </summary>
        private void LoadMenuMeasure(int SelectedParameter)
        {
            #region BS Version
            labelMM.Text = "MEASURE";
            string servicestrInOneMenu = ServiceMode ? "M/R" : "";
            string strModeMS = ServiceMode ? "M" : "";
            string strModeRR = ServiceMode ? "R" : "";
            string servicestrMenu = ServiceMode ? "Standard" : "";
            string servicestrMenu1 = ServiceMode ? "Measure" : "";
            string servicestrMenu2 = ServiceMode ? "Reference" : "";
            DimmedButton(0);
            CurrentMenu = new Menu
            (
                "S11", "In reflec. coef.", "S21", "Forward gain", servicestrInOneMenu, servicestrMenu, strModeMS, servicestrMenu1, strModeRR, servicestrMenu2, "- Back -", "",
                MenuMeasureButton, MenuMeasureButton, MenuMeasureButton, MenuMeasureButton, MenuMeasureButton, MenuMeasureButton,
                Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull
            );
            SelectedMenu = MenuList.MEASURE;
            LoadMenu(CurrentMenu);
            ClearButtonUnderline();

            // Underlines the current measurement: S11 gives button 1 and S21 button 2, while any
            // other value leaves both plain.
            int curr_trace = TraceSelected - 1;
            switch (TraceMeasVector[curr_trace])
            {
                case TraceMeas.S11:
                    SetBtnUnderline(1, true);
                    break;
                case TraceMeas.S21:
                    SetBtnUnderline(2, true);
                    break;
            }

            // The Standard, Measure and Reference options are underlined only in service mode,
            // where their labels are visible: None gives 3, Meas 4 and Ref 5.
            if (ServiceMode)
            {
                switch (TraceAdvOptionVector[curr_trace])
                {
                    case TraceAdvOption.None:
                        SetBtnUnderline(3, true);
                        break;
                    case TraceAdvOption.Meas:
                        SetBtnUnderline(4, true);
                        break;
                    case TraceAdvOption.Ref:
                        SetBtnUnderline(5, true);
                        break;
                }
            }
            lblParamName.Text = "";
            txtParamEdit.Text = "";
            lblParamName.Focus();
            #endregion
        }

        /// <summary>
        /// Applies a measure menu choice to the selected trace and always returns 0.
        /// </summary>
        private int MenuMeasureButton(int SelectedParameter)
        {
            SelectedButton = SelectedParameter;
            int curr_trace = TraceSelected - 1;
            switch (SelectedParameter)
            {
                case 1:
                    /* S11 Measurement */
                    SetButtonUnderline(SelectedParameter);
                    // The vector is updated before LoadMenuMeasure runs. That call clears the
                    // underlines and sets them again from the vectors, so the new choice is what
                    // ends up underlined. SetMeasFlag is raised and the plot is reinitialised
                    // without the flag InitPlot(true) gets elsewhere.
                    TraceMeasVector[curr_trace] = GetTraceMeasure(SelectedParameter);
                    UpdateTraceButtonText();
                    SetMeasFlag = true;
                    LoadMenuMeasure(0);
                    InitPlot(false);
                    break;

                case 2:
                    /* S21 Measurement */
                    SetButtonUnderline(SelectedParameter);
                    TraceMeasVector[curr_trace] = GetTraceMeasure(SelectedParameter);
                    UpdateTraceButtonText();
                    SetMeasFlag = true;
                    LoadMenuMeasure(0);
                    InitPlot(false);
                    break;

                case 3:
                    // Buttons 3 to 5 set the advanced option with the same follow-up steps as the
                    // measurement buttons.
                    TraceAdvOptionVector[curr_trace] = TraceAdvOption.None;
                    SetButtonUnderline(SelectedParameter);
                    UpdateTraceButtonText();
                    SetMeasFlag = true;
                    LoadMenuMeasure(0);
                    InitPlot(false);
                    break;
                case 4:
                    TraceAdvOptionVector[curr_trace] = TraceAdvOption.Meas;
                    SetButtonUnderline(SelectedParameter);
                    UpdateTraceButtonText();
                    SetMeasFlag = true;
                    LoadMenuMeasure(0);
                    InitPlot(false);
                    break;

                case 5:
                    TraceAdvOptionVector[curr_trace] = TraceAdvOption.Ref;
                    SetButtonUnderline(SelectedParameter);
                    UpdateTraceButtonText();
                    SetMeasFlag = true;
                    LoadMenuMeasure(0);
                    InitPlot(false);
                    break;


                // Back: returns to the top trace menu and refreshes the trace button text.
                case 6:
                    LoadMenuTrace(0);
                    UpdateTraceButtonText();
                    break;
            }



            return 0;
        }

        /// <summary>
        /// Gives the display name of a trace format. The default branch is listed first but, as
        /// with any C# switch, applies only when no case matches, giving "---".
        /// </summary>
        private string GetFormatName(TraceFormat traceFormat)
        {
            string formatName = "";
            switch (traceFormat)
            {
                default:
                    formatName = "---";
                    break;
                case TraceFormat.LogMag:
                    formatName = "Log. magnitude";
                    break;
                case TraceFormat.Smith:
                    formatName = "Smith chart";
                    break;
                case TraceFormat.Phase:
                    formatName = "Phase";
                    break;
                case TraceFormat.Delay:
                    formatName = "Group delay";
                    break;
                case TraceFormat.Polar:
                    formatName = "Polar chart";
                    break;
                case TraceFormat.LinMag:
                    formatName = "Lin. magnitude";
                    break;
                case TraceFormat.SWR:
                    formatName = "SWR";
                    break;
                case TraceFormat.Real:
                    formatName = "Real part";
                    break;
                case TraceFormat.Imm:
                    formatName = "Immaginary part";
                    break;
                case TraceFormat.InvSmith:
                    formatName = "Inverted Smith chart";
                    break;
                case TraceFormat.UnPhase:
                    formatName = "Unwrapped phase";
                    break;
            }
            return formatName;
        }

        /// <summary>
        /// Builds the format menu with Log magnitude, Phase, Smith chart and SWR on buttons 1 to 4,
        /// button 5 blank and Back on 6.
        /// </summary>
        private void LoadMenuFormat(int SelectedParameter)
        {
            #region BS Version
            labelMM.Text = "FORMAT";

            DimmedButton(0);
            CurrentMenu = new Menu
            (
            GetFormatName(TraceFormat.LogMag), "", 
            GetFormatName(TraceFormat.Phase), "", 
            GetFormatName(TraceFormat.Smith), "",
            GetFormatName(TraceFormat.SWR), "",
            "", "",
            "- Back -", "",
            MenuFormatButton, MenuFormatButton, MenuFormatButton, MenuFormatButton, MenuFormatButton, MenuFormatButton,
            Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull
            );

            SelectedMenu = MenuList.FORMAT;
            LoadMenu(CurrentMenu);
            ClearButtonUnderline();
            lblParamName.Text = "";
            txtParamEdit.Text = "";
            lblParamName.Focus();
            #endregion
        }

        /// <summary>
        /// Sets the selected trace's format from the pressed button. Button numbers are turned into
        /// TraceFormat values through GetTraceFormat with the arguments shown in each case. Each
        /// change redraws the grid and plot with InitPlot(true).
        /// </summary>
        private int MenuFormatButton(int SelectedParameter)
        {
            int curr_trace = TraceSelected - 1;
            switch (SelectedParameter)
            {
                case 1:
                    // LogMag
                    SetButtonUnderline(SelectedParameter);
                    TraceFormatVector[curr_trace] = GetTraceFormat(SelectedParameter);
                    UpdateTraceButtonText();
                    SetPlotGridType();
                    InitPlot(true);
                    break;

                case 2:
                    // Phase
                    SetButtonUnderline(SelectedParameter);
                    TraceFormatVector[curr_trace] = GetTraceFormat(3);
                    UpdateTraceButtonText();
                    SetPlotGridType();
                    InitPlot(true);
                    break;

                case 3:
                    //SWR
                    SetButtonUnderline(SelectedParameter);
                    TraceFormatVector[curr_trace] = GetTraceFormat(2);
                    UpdateTraceButtonText();
                    SetPlotGridType();
                    InitPlot(true);

                    SetPlotGridType();
                    InitPlot(true);
                    break;

                case 4:
                    //SMITH
                    if (TraceMeasVector[curr_trace] == TraceMeas.S11)
                    {
                        SetButtonUnderline(SelectedParameter);
                        TraceFormatVector[curr_trace] = GetTraceFormat(7);
                        UpdateTraceButtonText();
                        SetPlotGridType();
                        InitPlot(true);

                        SetPlotGridType();
                        InitPlot(true);
                    }
                    else
                    {
                        MessageBox.Show("Only available for S11 measurement!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    break;

                // Back: returns to the trace menu and restores the default points-per-division for
                // this trace before redrawing.
                case 6:
                    LoadMenuTrace(0);
                    UpdateTraceButtonText();
                    SetPointPerDivDefaultValue(curr_trace);
                    InitPlot(false);
                    break;
            }

            // Runs after every press, including Back and a refused Smith choice, and sets the
            // marker Y unit and format type from the trace's current format. Formats other than
            // these four leave the marker labels unchanged.
            if (TraceFormatVector[curr_trace] == TraceFormat.LogMag)
            {
                AssignTraceMkYlabel(curr_trace, "dB", Marker.FormatTypeEnum.LOG_MAG);
            }

            if (TraceFormatVector[curr_trace] == TraceFormat.Phase)
            {
                AssignTraceMkYlabel(curr_trace, "°", Marker.FormatTypeEnum.PHASE);
            }

            if (TraceFormatVector[curr_trace] == TraceFormat.SWR)
            {
                AssignTraceMkYlabel(curr_trace, "SWR", Marker.FormatTypeEnum.SWR);
            }

            if (TraceFormatVector[curr_trace] == TraceFormat.Smith)
            {
                AssignTraceMkYlabel(curr_trace, "", Marker.FormatTypeEnum.SMITH);
            }
            return 0;
        }

        /// <summary>
        /// Builds the scale menu with the current reference level, reference position and scale
        /// shown as button values. ScaleParamUp and ScaleParamDown go in the up/down slots. It then
        /// runs MenuScaleButton with the given number, so LoadMenuScale(1) opens with Ref. Level
        /// already being edited.
        /// </summary>
        private void LoadMenuScale(int SelectedParameter)
        {
            #region BS Version
            labelMM.Text = "SCALE";

            DimmedButton(0);
            int curr_trace = TraceSelected - 1;
            CurrentMenu = new Menu
            (
                "Ref. Level", FormatRefLevel(curr_trace), 
                "Ref. Position", FormatRefPos(curr_trace),
                "Scale", FormatScaleString(curr_trace),
                "Autoscale", "",
                "Default", "",
                "- Back -", "",
                MenuScaleButton, MenuScaleButton, MenuScaleButton, MenuScaleButton, MenuScaleButton, MenuScaleButton,
                Fnull, Fnull, Fnull, Fnull, Fnull, ScaleParamUp, ScaleParamDown, Fnull, Fnull, Fnull
            );
            SelectedMenu = MenuList.SCALE;
            LoadMenu(CurrentMenu);
            MenuScaleButton(SelectedParameter);
            #endregion
        }

        /// <summary>
        /// Selects a scale parameter and connects the edit box and knob to its setter through
        /// CurrentMenu.EnterFunction and KnobFunction. Focus moves to the edit box first so typing
        /// goes to the value.
        /// </summary>
        private int MenuScaleButton(int SelectedParameter)
        {
            SelectedButton = SelectedParameter;
            this.ActiveControl = txtParamEdit;

            switch (SelectedParameter)
            {
                case 1:
                    lblParamName.Text = string.Format("Ref. Level {0}", FormatRefLevelUnit(TraceSelected - 1));
                    // Reference levels are stored per [measurement id from the trace format,
                    // trace] and shown with one decimal, so -12.34 displays as "-12.3".
                    txtParamEdit.Text = RefLevel[GetTraceMeasId(TraceFormatVector[TraceSelected - 1]), TraceSelected - 1].UiVal.ToString("##0.0");
                    CurrentMenu.EnterFunction = SetRefLevel;
                    CurrentMenu.KnobFunction = SetRefLevelIncr;
                    SetButtonUnderline(SelectedParameter);
                    break;

                case 2:
                    int currTrace = TraceSelected - 1;

                    lblParamName.Text = "Ref. Position";
                    txtParamEdit.Text = string.Format("{0}", FormatRefPos(currTrace));
                    CurrentMenu.EnterFunction = SetRefPosition;
                    CurrentMenu.KnobFunction = SetRefPosIncr;
                    SetButtonUnderline(SelectedParameter);
                    break;

                case 3:
                    lblParamName.Text = string.Format("Scale {0}", FormatScaleUnit(TraceSelected - 1));
                    int measId = GetTraceMeasId(TraceFormatVector[TraceSelected - 1]);
                    // Shows the preset value at the trace's current preset index, not the index
                    // itself. Enter and the knob change the index through SetPointPerDivIdx and
                    // SetPointPerDivIdxIncr.
                    txtParamEdit.Text = PointPerDivPreset[measId][PointPerDivIdx[measId, TraceSelected - 1].UiVal].ToString("##0.0");
                    CurrentMenu.EnterFunction = SetPointPerDivIdx;
                    CurrentMenu.KnobFunction = SetPointPerDivIdxIncr;
                    SetButtonUnderline(SelectedParameter);
                    break;

                case 4:
                    // Autoscale has nothing to edit, so the Enter and knob functions are cleared
                    // before scaling.
                    lblParamName.Text = "Autoscale";
                    txtParamEdit.Text = "";
                    CurrentMenu.EnterFunction = Fnull;
                    CurrentMenu.KnobFunction = Fnull;
                    SetAutoscale();
                    // Reloading with 1 calls back into this method with button 1, which does not
                    // reload again, so the recursion stops after one level.
                    LoadMenuScale(1);

                    InitPlot(true);
                    break;

                case 5:
                    // Restores defaults for reference level, reference position and scale of the
                    // selected trace, then reloads the menu so the displayed values follow.
                    SetRefLevelDefaultValue(TraceSelected - 1);
                    SetRefPositionDefaultValue(TraceSelected - 1);
                    SetPointPerDivDefaultValue(TraceSelected - 1);
                    LoadMenuScale(1);

                    InitPlot(true);
                    break;

                case 6:
                    // Back goes to the top trace menu in distance mode. Otherwise it goes to the
                    // service menu with "Show S11" underlined, since index 1 marks button 2.
                    if (EnableDTFalgorithm)
                    {
                        LoadMenuTrace(0);
                    }
                    else
                    {
                        LoadMenuTraceServiceMode(1);
                    }

                    UpdateTraceButtonText();
                    break;
            }
            // Preselects the edit text so a typed value replaces it. This is skipped for
            // autoscale, whose edit box is empty.
            if (txtParamEdit.SelectionLength == 0 && SelectedParameter != 4)
            {
                txtParamEdit.SelectAll();
            }
            return 0;
        }

        /// <summary>
        /// Formats the sweep time in milliseconds with digit grouping and up to six decimals, using
        /// the current culture's separators, so 1234.5 gives "1,234.5ms".
        /// </summary>
        private string FormatSweepTime()
        {
            string sweepstr = "";
            sweepstr = string.Format("{0}ms", SweepTime.UiVal.ToString("###,##0.######"));

            return sweepstr;
        }

        /// <summary>
        /// Builds the first setup page and preselects the given button through MenuSetupButton.
        /// Filter BW is shown through FilterBwPresetStr[BwFilterIdx.UiVal], so that index must be
        /// within the table. Only service mode fills the fourth slot with the measure-point time;
        /// otherwise it is blank.
        /// </summary>
        private void LoadMenuSetup(int SelectedParameter)
        {
            if (ServiceMode)
            {
                #region BS Version
                labelMM.Text = "SETUP";
                DimmedButton(0);
                CurrentMenu = new Menu
                (
                    "Filter BW", FilterBwPresetStr[BwFilterIdx.UiVal],
                    "Point", SweepPointN.UiVal.ToString(),
                    "Time", FormatSweepTime(),
                    "Meas. Point Time", string.Format("{0}µs", MeasPointTime.UiVal.ToString("###,###,##0")),
                    "Calibration", "",
                    "Setup", "1/3",
                    MenuSetupButton, MenuSetupButton, MenuSetupButton, MenuSetupButton, MenuSetupButton, MenuSetupButton,
                    Fnull, Fnull, Fnull, Fnull, Fnull, SetupParamUp, SetupParamDown, Fnull, Fnull, Fnull
                );
                SelectedMenu = MenuList.SETUP;
                LoadMenu(CurrentMenu);
                MenuSetupButton(SelectedParameter);
                #endregion
            }
            else
            {
                labelMM.Text = "SETUP";

                DimmedButton(0);
                CurrentMenu = new Menu
                (
                    "Filter BW", FilterBwPresetStr[BwFilterIdx.UiVal],
                    "Point", SweepPointN.UiVal.ToString(),
                    "Time", FormatSweepTime(),                    
                    "", "",
                    "Calibration", "",
                    "Setup", "1/3",
                    MenuSetupButton, MenuSetupButton, MenuSetupButton, MenuSetupButton, MenuSetupButton, MenuSetupButton,
                    Fnull, Fnull, Fnull, Fnull, Fnull, SetupParamUp, SetupParamDown, Fnull, Fnull, Fnull
                );
                SelectedMenu = MenuList.SETUP;
                LoadMenu(CurrentMenu);
                MenuSetupButton(SelectedParameter);

                 SelectedMenu = MenuList.SETUP;
                 LoadMenu(CurrentMenu);
                 MenuSetupButton(SelectedParameter);
                
            }
        }

        /// <summary>
        /// Handles setup page 1 presses and always returns 0. Filter BW, sweep points and, in
        /// service mode, measure-point time are editable through Enter and the knob. Sweep time is
        /// read-only because its functions are set to Fnull.
        /// </summary>
        private int MenuSetupButton(int btn)
        {
            SelectedButton = btn;
            switch (btn)
            {
                case 1:
                    lblParamName.Text = "Filter BW";
                    txtParamEdit.Text = FilterBwPresetStr[BwFilterIdx.UiVal];
                    CurrentMenu.EnterFunction = SetFilterBwt;
                    CurrentMenu.KnobFunction = SetFilterBwtIncr;
                    this.ActiveControl = txtParamEdit;
                    SetButtonUnderline(btn);
                    // Preselects the shown value so typing replaces it instead of appending.
                    if (txtParamEdit.SelectionLength == 0)
                    {
                        txtParamEdit.SelectAll();
                    }
                    break;

                case 2:
                    lblParamName.Text = "Sweep point";
                    txtParamEdit.Text = SweepPointN.UiVal.ToString();
                    CurrentMenu.EnterFunction = SetSweepPoint;
                    CurrentMenu.KnobFunction = SetSweepPointIncr;
                    this.ActiveControl = txtParamEdit;
                    if (txtParamEdit.SelectionLength == 0)
                    {
                        txtParamEdit.SelectAll();
                    }
                    SetButtonUnderline(btn);
                    break;

                case 3:
                    lblParamName.Text = "Sweep time";
                    txtParamEdit.Text = FormatSweepTime();
                    CurrentMenu.EnterFunction = Fnull;
                    CurrentMenu.KnobFunction = Fnull;
                    SetButtonUnderline(btn);
                    break;

                case 4:
                    // Outside service mode this button has no label and the press changes nothing,
                    // not even the underline.
                    if (ServiceMode)
                    {
                        lblParamName.Text = "Meas. Time";
                        txtParamEdit.Text = string.Format("{0}µs", MeasPointTime.UiVal.ToString("###,###,##0"));
                        CurrentMenu.EnterFunction = SetMeasPointTime;
                        CurrentMenu.KnobFunction = SetMeasPointTimeIncr;
                        this.ActiveControl = txtParamEdit;

                        if (txtParamEdit.SelectionLength == 0)
                        {
                            txtParamEdit.SelectAll();
                        }
                        SetButtonUnderline(btn);
                    }
                    break;

                case 5:
                    // Opens the calibration menu with button index 0.
                    LoadMenuCalibration(0);
                    break;

                case 6:
                    // "Setup 1/3" moves on to the second setup page with its first button
                    // preselected.
                    LoadMenuSetup2(1);
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Formats the UI refresh time in milliseconds with digit grouping and no decimals, so 1500
        /// gives "1,500ms".
        /// </summary>
        private string FormatUIRefreshTime()
        {
            string uiRefreshStr = "";

            uiRefreshStr = string.Format("{0}ms", UIRefreshTime.UiVal.ToString("###,##0"));

            return uiRefreshStr;
        }

        /// <summary>
        /// Returns "On" or "Off" from ManagementPowerActive for a menu value field.
        /// </summary>
        private string PowerActive()
        {
            string powerstr = "";
            if (ManagementPowerActive)
            {
                powerstr = "On";
            }
            else
            {
                powerstr = "Off";
            }
            return powerstr;
        }
    }
}
