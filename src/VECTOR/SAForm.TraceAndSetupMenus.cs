/*
 * Builds the soft-key menus for trace display mode, S-parameter measure, format, scale, sweep
 * setup, calibration and instrument mode, and handles their button presses. Each LoadMenu method
 * sets the heading, builds a Menu from six text pairs, six button handlers and knob callbacks,
 * installs it with LoadMenu and refreshes the underline and parameter editor. The matching handler
 * receives the 1-based button number, changes per-trace state indexed by TraceSelected - 1, and
 * often reloads its own menu or a parent menu. Mode buttons store a new instrument mode id and set
 * DialogResult to OK.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;

namespace VECTOR
{
    public partial class SAForm : Form
    {
        /// <summary>
        /// Shows the four display-mode choices for the selected trace. The underline is placed at
        /// the trace's TraceDisplayMode value plus one, so this matches the handler's buttons only
        /// while Data through DataMinusReference convert to 0 through 3.
        /// </summary>
        void LoadMenuTraceDisplayMode(int SelectedParameter)
        {
            labelMM.Text = "DISPLAY MODE";
            // TraceSelected is 1-based, and the per-trace vectors are 0-based.
            int SelectedTrace = TraceSelected - 1;

            DimmedButton(0);
            // Button six is "- Back -", and its handler returns to the trace menu. Button five has
            // no label and no case in the handler.
            CurrentMenu = new Menu("Data", "", "Reference", "", "Data & Ref.", "", "Data - Ref", "", "", "",
                "- Back -", "",
                MenuTraceDisplayModeButton, MenuTraceDisplayModeButton, MenuTraceDisplayModeButton, MenuTraceDisplayModeButton, MenuTraceDisplayModeButton, MenuTraceDisplayModeButton,
                Fnull, Fnull,
                Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull
                );
            SelectedMenu = MenuList.TRACE;
            LoadMenu(CurrentMenu);

            ClearButtonUnderline();
            // Convert.ToInt32 on the enum gives its underlying number. For example, Reference at 1
            // becomes button 2.
            SetButtonUnderline(Convert.ToInt32(TraceDisplayModeVector[SelectedTrace]) + 1);

            lblParamName.Text = "";
            txtParamEdit.Text = "";
            lblParamName.Focus();
        }

        /// <summary>
        /// Writes the chosen mode for the selected trace, pushes all modes to the plotter, redraws,
        /// and then rebuilds this menu so the underline follows the new mode.
        /// </summary>
        int MenuTraceDisplayModeButton(int SelectedParameter)
        {
            SelectedButton = SelectedParameter;
            int SelectedTrace = TraceSelected - 1;

            switch (SelectedParameter)
            {
                case 1:
                    TraceDisplayModeVector[SelectedTrace] = TraceDisplayMode.Data;
                    // The plotter keeps its own array. The whole vector of TRACE_NUMBER entries is
                    // copied on each change, so modes for other traces are also resent.
                    Array.Copy(TraceDisplayModeVector, plotter1.TraceDisplayModeVector, TRACE_NUMBER);
                    plotter1.RedrawGrid();
                    // The argument is not read by LoadMenuTraceDisplayMode. The underline comes
                    // from TraceDisplayModeVector, which was just updated.
                    LoadMenuTraceDisplayMode(1);
                    break;
                case 2:
                    TraceDisplayModeVector[SelectedTrace] = TraceDisplayMode.Reference;
                    Array.Copy(TraceDisplayModeVector, plotter1.TraceDisplayModeVector, TRACE_NUMBER);
                    plotter1.RedrawGrid();
                    LoadMenuTraceDisplayMode(2);
                    break;
                case 3:
                    TraceDisplayModeVector[SelectedTrace] = TraceDisplayMode.DataAndReference;
                    Array.Copy(TraceDisplayModeVector, plotter1.TraceDisplayModeVector, TRACE_NUMBER);
                    plotter1.RedrawGrid();
                    LoadMenuTraceDisplayMode(3);
                    break;
                case 4:
                    TraceDisplayModeVector[SelectedTrace] = TraceDisplayMode.DataMinusReference;
                    Array.Copy(TraceDisplayModeVector, plotter1.TraceDisplayModeVector, TRACE_NUMBER);
                    plotter1.RedrawGrid();
                    LoadMenuTraceDisplayMode(4);
                    break;
                // Button five and any other number fall through the switch with no effect.
                case 6:
                    LoadMenuTrace(0);
                    break;
            }

            return 0;
        }

        // calculate and update the MeasurementConfig variable
        void UpdateMeasStatus()
        {
            int measCfg = (1 << 24);

            if (CwDbgFlg)
            {
                measCfg |= 0x01;
                measCfg |= (CwStopPointIdx.UiVal << 8);
            }
            MeasurementConfig = measCfg;
        }

        // calculate and update the TracesStatus variable
        void UpdateTracesStatus()
        {
            int tracesStatus = 0;

            for (int i = 0; i < TraceMeasVector.Length; i++)
            {
                if (TraceStateVector[i] == VECTOR.TraceState.ON)
                {
                    tracesStatus |= (1 << 1);
                    // One ON trace is enough to set the bit, so the scan stops at the first one.
                    break;
                }
            }

            TracesStatus = tracesStatus;
        }

        /// <summary>
        /// Offers the four S-parameters for the selected trace. No button is underlined on entry.
        /// </summary>
        void LoadMenuMeasure(int SelectedParameter)
        {
            labelMM.Text = "MEASURE";

            DimmedButton(0);
            CurrentMenu = new Menu
                ("S11", "In reflec. coef.", "S21", "Forward gain", "S12", "Reverse gain", "S22", "Out reflec. coef.", "", "",
                "- Back -", "",
                MenuMeasureButton, MenuMeasureButton, MenuMeasureButton, MenuMeasureButton, MenuMeasureButton, MenuMeasureButton,
                Fnull, Fnull,
                Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull
                );
            SelectedMenu = MenuList.MEASURE;
            LoadMenu(CurrentMenu);

            ClearButtonUnderline();
            lblParamName.Text = "";
            txtParamEdit.Text = "";
            lblParamName.Focus();
        }

        /// <summary>
        /// Buttons 1 to 4 share one path. GetTraceMeasure turns the button number into the trace's
        /// measure, the trace buttons are relabelled, and SetMeasFlag is raised for code that
        /// reacts to a measurement change.
        /// </summary>
        int MenuMeasureButton(int SelectedParameter)
        {
            SelectedButton = SelectedParameter;
            switch (SelectedParameter)
            {
                case 1: // M1    S11    In.Refl.Coef.
                case 2: // M2    S21    Forward.Trans.
                case 3: // M3    S12    Reverse.Trans.
                case 4: // M4    S22    Out.Refl.Coef.
                    SetButtonUnderline(SelectedParameter);
                    TraceMeasVector[TraceSelected - 1] = GetTraceMeasure(SelectedParameter);
                    UpdateTraceButtonText();
                    SetMeasFlag = true;

                    break;
                // The trace menu is loaded first, and then the trace labels are refreshed on top
                // of it.
                case 6:
                    LoadMenuTrace(0);
                    UpdateTraceButtonText();
                    break;
            }

            return 0;
        }

        /// <summary>
        /// Turns a trace format into the text shown on buttons. Unassigned and any value without
        /// its own case both give "---".
        /// </summary>
        string GetFormatName(TraceFormat traceFormat)
        {
            string name = "";

            switch (traceFormat)
            {
                case VECTOR.TraceFormat.Unassigned:
                default:
                    name = "---";
                    break;
                case VECTOR.TraceFormat.LogMag:
                    name = "Log. magnitude";
                    break;
                case VECTOR.TraceFormat.Smith:
                    name = "Smith chart";
                    break;
                case VECTOR.TraceFormat.Phase:
                    name = "Phase";
                    break;
                case VECTOR.TraceFormat.Delay:
                    name = "Group delay";
                    break;
                case VECTOR.TraceFormat.Polar:
                    name = "Polar chart";
                    break;
                case VECTOR.TraceFormat.LinMag:
                    name = "Lin. magnitude";
                    break;
                case VECTOR.TraceFormat.SWR:
                    name = "Standing wave ratio";
                    break;
                case VECTOR.TraceFormat.Real:
                    name = "Real part";
                    break;
                case VECTOR.TraceFormat.Imm:
                    name = "Immaginary part";
                    break;
                case VECTOR.TraceFormat.InvSmith:
                    name = "Inverted Smith chart";
                    break;
                case VECTOR.TraceFormat.UnPhase:
                    name = "Unwrapped phase";
                    break;
            }

            return name;
        }

        /// <summary>
        /// Only log magnitude and phase are offered. The other four labelled slots are empty.
        /// </summary>
        void LoadMenuFormat(int SelectedParameter)
        {
            labelMM.Text = "FORMAT";

            DimmedButton(0);
            CurrentMenu = new Menu(
                GetFormatName(TraceFormat.LogMag), "", GetFormatName(TraceFormat.Phase), "", "", "", "", "", "", "",
                "- Back -", "",
                MenuFormatButton, MenuFormatButton, MenuFormatButton, MenuFormatButton, MenuFormatButton, MenuFormatButton,
                Fnull, Fnull,
                Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull
                );
            SelectedMenu = MenuList.FORMAT;
            LoadMenu(CurrentMenu);

            ClearButtonUnderline();
            lblParamName.Text = "";
            txtParamEdit.Text = "";
            lblParamName.Focus();
        }

        /// <summary>
        /// Button 1 stores GetTraceFormat(1) and button 2 stores GetTraceFormat(3), so the argument
        /// is a format code, not the button number. Unlike the other handlers, SelectedButton is
        /// not updated here.
        /// </summary>
        int MenuFormatButton(int SelectedParameter)
        {
            int SelectedTrace = TraceSelected - 1;

            switch (SelectedParameter)
            {
                case 1:
                    SetButtonUnderline(SelectedParameter);
                    TraceFormatVector[SelectedTrace] = GetTraceFormat(1);
                    UpdateTraceButtonText();
                    InitPlot();
                    break;
                case 2:
                    SetButtonUnderline(SelectedParameter);
                    TraceFormatVector[SelectedTrace] = GetTraceFormat(3);
                    UpdateTraceButtonText();
                    InitPlot();
                    break;
                // Going back also resets points-per-division to the default for the trace's
                // current format and replots.
                case 6:
                    LoadMenuTrace(0);
                    UpdateTraceButtonText();
                    SetPointPerDivDefaultValue(SelectedTrace);
                    InitPlot();
                    break;
            }
            // Runs after every press, including Back and unused buttons, so the marker Y unit
            // always matches the trace's format as it now stands.
            if (TraceFormatVector[SelectedTrace] == TraceFormat.LogMag)
            {

                AssignTraceMkYlabel(SelectedTrace, "dBm", Marker.FormatTypeEnum.LOG_MAG);
            }
            if (TraceFormatVector[SelectedTrace] == TraceFormat.Phase)
            {
                AssignTraceMkYlabel(SelectedTrace, "deg", Marker.FormatTypeEnum.PHASE);
            }
            return 0;
        }

        /// <summary>
        /// The subtitles show the current reference level, reference position and scale for the
        /// selected trace. Knob slots four and five get ScaleParamUp and ScaleParamDown.
        /// </summary>
        void LoadMenuScale(int SelectedParameter)
        {
            labelMM.Text = "SCALE";

            DimmedButton(0);
            CurrentMenu = new Menu("Ref. Level", FormatRefLevel(TraceSelected - 1), "Ref. Position", FormatRefPos(TraceSelected - 1),
                "Scale", FormatScaleString(TraceSelected - 1), "Autoscale", "", "Default", "", 
                "- Back -", "",
                MenuScaleButton, MenuScaleButton, MenuScaleButton, MenuScaleButton, MenuScaleButton, MenuScaleButton,
                Fnull, Fnull,
                Fnull, Fnull, Fnull, ScaleParamUp, ScaleParamDown, Fnull, Fnull, Fnull
                );

            SelectedMenu = MenuList.SCALE;
            LoadMenu(CurrentMenu);

            // Forwards the argument to the handler, so the matching parameter opens ready for
            // editing. Callers pass 1 to start on reference level.
            MenuScaleButton(SelectedParameter);
        }

        /// <summary>
        /// Buttons 1 to 3 point the editor at a parameter: they load its text and switch the Enter
        /// and knob callbacks to that parameter's setters. Buttons 4 and 5 change values and
        /// rebuild the menu.
        /// </summary>
        int MenuScaleButton(int SelectedParameter)
        {
            SelectedButton = SelectedParameter;
            // Focus moves to the editor before any branch, so typing goes to the parameter field
            // even after Autoscale or Default.
            ActiveControl = txtParamEdit;
            switch (SelectedParameter)
            {
                case 1:
                    lblParamName.Text = "Ref. Level";
                    txtParamEdit.Text = string.Format("{0}", FormatRefLevel(TraceSelected - 1));
                    CurrentMenu.EnterFunction = SetRefLevel;
                    CurrentMenu.KnobFunction = SetRefLevelIncr;
                    SetButtonUnderline(SelectedParameter);
                    break;
                case 2:
                    {
                        int traceIdx = TraceSelected - 1;
                        // RefPosition is indexed by the id that GetTraceMeasId returns for the
                        // trace's format, then by trace. Each format of a trace therefore has its
                        // own reference position.
                        int measIdx = GetTraceMeasId(TraceFormatVector[traceIdx]);
                        lblParamName.Text = "Ref. Position";
                        txtParamEdit.Text = string.Format("{0}", RefPosition[measIdx, traceIdx].UiVal);
                        CurrentMenu.EnterFunction = SetRefPosition;
                        CurrentMenu.KnobFunction = SetRefPosIncr;
                        SetButtonUnderline(SelectedParameter);
                    }
                    break;
                case 3:
                    lblParamName.Text = "Scale";
                    txtParamEdit.Text = string.Format("{0}", FormatScaleString(TraceSelected - 1));
                    CurrentMenu.EnterFunction = SetPointPerDiv;
                    CurrentMenu.KnobFunction = SetPointPerDivIncr;
                    SetButtonUnderline(SelectedParameter);
                    break;
                case 4:
                    SetAutoscale();
                    // Rebuilding the menu refreshes the subtitles with the autoscaled values. It
                    // also reopens reference level through LoadMenuScale(1), which calls this
                    // method with case 1 and stops there.
                    LoadMenuScale(1);
                    InitPlot();
                    break;
                case 5:
                    // Default resets all three scale values for the selected trace before the menu
                    // and plot are rebuilt.
                    SetRefLevelDefaultValue(TraceSelected - 1);
                    SetRefPositionDefaultValue(TraceSelected - 1);
                    SetPointPerDivDefaultValue(TraceSelected - 1);
                    LoadMenuScale(1);
                    InitPlot();
                    break;
                case 6:
                    LoadMenuTrace(0);
                    UpdateTraceButtonText();
                    break;
            }

            // Text is selected only when nothing is selected yet, so a selection the user already
            // made is kept.
            if (txtParamEdit.SelectionLength == 0)
            {
                txtParamEdit.SelectAll();
            }

            return 0;
        }

        /// <summary>
        /// Values below SweepTimeMin show the fixed text "10ms", and values above SweepTimeMax show
        /// "5.000s". In range, values under 1000 are shown in whole milliseconds, such as "250ms".
        /// Larger values are shown in seconds with three decimals: 2500 becomes "2.500s".
        /// </summary>
        string FormatSweepTime()
        {
            string strSweepTime = "";

            if (SweepTime.UiVal < SweepTimeMin)
            {
                strSweepTime = "10ms";
            }
            else if (SweepTime.UiVal > SweepTimeMax)
            {
                strSweepTime = "5.000s";
            }
            else if (SweepTime.UiVal < 1000)
            {
                strSweepTime = SweepTime.UiVal.ToString() + "ms";
            }
            else if (SweepTime.UiVal >= 1000)
            {
                double strSweepTimeToDouble = SweepTime.UiVal / 1000.0;
                strSweepTime = string.Format("{0:0.000}s", strSweepTimeToDouble);
            }
            else
            {
                strSweepTime = "-";
            }

            return strSweepTime;
        }

        /// <summary>
        /// Page one of setup. Its subtitles show the current filter bandwidth preset, the point
        /// count and the sweep time. Button four gets Fnull. Button six is labelled "Sweep type",
        /// but its handler opens setup page two.
        /// </summary>
        void LoadMenuSetup(int SelectedParameter)
        {
            labelMM.Text = "SETUP";

            DimmedButton(0);
            // FilterBwPresetStr is indexed directly by BwFilterIdx.UiVal, so that index must stay
            // within the preset table.
            CurrentMenu = new Menu("Filter BW", FilterBwPresetStr[BwFilterIdx.UiVal], "Point", SweepPointN.UiVal.ToString(), "Time", FormatSweepTime(), "", "", "About",
                "", "Sweep type", "Linear",
                MenuSetupButton, MenuSetupButton, MenuSetupButton, Fnull, MenuSetupButton, MenuSetupButton,
                Fnull, Fnull,
                Fnull, Fnull, Fnull, SetupParamUp, SetupParamDown, Fnull, Fnull, Fnull);
            SelectedMenu = MenuList.SETUP;
            LoadMenu(CurrentMenu);

            // LoadMenuSetup(0) matches no case, so no parameter is opened for editing. Other
            // callers can pass 1 to 3 to open one directly.
            MenuSetupButton(SelectedParameter);
        }

        /// <summary>
        /// For buttons 1 to 3, the editor text, the Enter and knob callbacks, the focus and the
        /// underline all switch to filter bandwidth, sweep points or sweep time.
        /// </summary>
        int MenuSetupButton(int btn)
        {
            SelectedButton = btn;
            switch (btn)
            {
                case 1:
                    lblParamName.Text = "Filter BW";
                    txtParamEdit.Text = FilterBwPresetStr[BwFilterIdx.UiVal];
                    CurrentMenu.EnterFunction = SetFilterBwt;
                    CurrentMenu.KnobFunction = SetFilterBwtIncr;
                    ActiveControl = txtParamEdit;
                    SetButtonUnderline(1);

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
                    ActiveControl = txtParamEdit;
                    if (txtParamEdit.SelectionLength == 0)
                    {
                        txtParamEdit.SelectAll();
                    }
                    SetButtonUnderline(2);
                    break;
                case 3:
                    lblParamName.Text = "Sweep time";
                    txtParamEdit.Text = FormatSweepTime();
                    CurrentMenu.EnterFunction = SetSweepTime;
                    CurrentMenu.KnobFunction = SetSweepTimeIncr;
                    ActiveControl = txtParamEdit;
                    if (txtParamEdit.SelectionLength == 0)
                    {
                        txtParamEdit.SelectAll();
                    }
                    SetButtonUnderline(3);
                    break;
                case 5:
                    OpenAbout();
                    break;
                case 6:
                    LoadMenuSetup2(1);
                    break;
            }
            return 0;
        }
        /// <summary>
        /// Uses the "###,##0" pattern, so zero still shows as "0" and thousands are grouped. For
        /// example, 1500 gives "1,500ms" with a comma group separator.
        /// </summary>
        string FormatUIRefreshTime()
        {
            string strUIRefreshTime = "";

            strUIRefreshTime = string.Format("{0}ms", UIRefreshTime.ToString("###,##0"));

            return strUIRefreshTime;
        }
        /// <summary>
        /// Page two of setup. Button six shows "Setup 2/2" and returns to page one.
        /// </summary>
        void LoadMenuSetup2(int SelectedParameter)
        {
            labelMM.Text = "SETUP";

            DimmedButton(0);
            CurrentMenu = new Menu("UI Refresh time", FormatUIRefreshTime(), "", "", "", "", "System","", "About",
                "", "Setup", "2/2", 
                MenuSetupButton2, MenuSetupButton2, MenuSetupButton2, MenuSetupButton2, MenuSetupButton2, MenuSetupButton2,
                Fnull, Fnull,
                Fnull, Fnull, Fnull, Setup2ParamUp, Setup2ParamDown, Fnull, Fnull, Fnull);
            SelectedMenu = MenuList.SETUP2;
            LoadMenu(CurrentMenu);

            // Button 1 opens the UI refresh time editor. Other numbers only set SelectedButton and
            // focus.
            MenuSetupButton2(SelectedParameter);
        }

        int MenuSetupButton2(int btn)
        {
            SelectedButton = btn;
            ActiveControl = txtParamEdit;

            switch (btn)
            {
                case 1:
                    lblParamName.Text = "UI Refr. Time";
                    txtParamEdit.Text = FormatUIRefreshTime();
                    CurrentMenu.EnterFunction = SetUITime;
                    CurrentMenu.KnobFunction = SetUITimeIncr;
                    SetButtonUnderline(btn);
                    break;
                case 4:
                    // The "System" button minimizes the form and leaves the menu as it is.
                    WindowState = FormWindowState.Minimized;
                    break;
                case 5:
                    OpenAbout();
                    break;
                case 6:
                    // LoadMenuSetup(0) returns to page one without opening any parameter.
                    LoadMenuSetup(0);
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Only Back does anything in this menu. Knob slots reuse the page-two setup callbacks.
        /// </summary>
        void LoadMenuMeasSetups(int SelectedParameter)
        {
            labelMM.Text = "SETUP";

            DimmedButton(0);
            CurrentMenu = new Menu("Standard", "", "Smith Chart", "", "", "", "", "", "", "",
                "- Back -", "",
                MenuMeasSetupsButton, MenuMeasSetupsButton, MenuMeasSetupsButton, MenuMeasSetupsButton, MenuMeasSetupsButton, MenuMeasSetupsButton,
                Fnull, Fnull,
                Fnull, Fnull, Fnull, Setup2ParamUp, Setup2ParamDown, Fnull, Fnull, Fnull);
            SelectedMenu = MenuList.MEASSETUPS;
            LoadMenu(CurrentMenu);
            ClearButtonUnderline();
        }

        /// <summary>
        /// Buttons 1 to 5 are accepted but change nothing. Button 6 returns to setup page two.
        /// </summary>
        int MenuMeasSetupsButton(int btn)
        {
            SelectedButton = btn;
            switch (btn)
            {
                case 6:
                    LoadMenuSetup2(0);
                    break;
                case 1:
                    break;
                case 2:
                    break;
                case 3:
                    break;
                case 4:
                    break;
                case 5:
                    break;
            }

            return 0;
        }

        /// <summary>
        /// The subtitles "3 Terms" and "12 Terms" are fixed text. The handler only acts on Back.
        /// </summary>
        void LoadMenuCalibration(int SelectedParameter)
        {
            labelMM.Text = "CAL";

            DimmedButton(0);
            CurrentMenu = new Menu("Type 1", "3 Terms", "Type 2", "12 Terms", "", "", "", "", "Reset", "3 Terms",
                "- Back -", "",
                MenuCalibrationButton, MenuCalibrationButton, MenuCalibrationButton, MenuCalibrationButton, MenuCalibrationButton, MenuCalibrationButton,
                Fnull, Fnull,
                Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull
                );
            SelectedMenu = MenuList.CAL;
            LoadMenu(CurrentMenu);
            MenuCalibrationButton(SelectedParameter);
        }

        /// <summary>
        /// Only button 6 navigates, returning to setup page one. The font update below runs after
        /// that navigation, so it applies to whichever buttons are loaded by then.
        /// </summary>
        int MenuCalibrationButton(int btn)
        {
            SelectedButton = btn;
            switch (btn)
            {
                case 6:
                    LoadMenuSetup(0);
                    break;
                case 1:
                    break;
                case 2:
                    break;
                case 3:
                    break;
                case 4:
                    break;
                case 5:
                    break;
            }

            // Each button's font is rebuilt from btn1's current family and size with its style
            // replaced. Only the pressed button ends up bold and underlined, and all the others
            // are bold only.
            btn1.Font1 = btn == 1 ? new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
            btn2.Font1 = btn == 2 ? new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
            btn3.Font1 = btn == 3 ? new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
            btn4.Font1 = btn == 4 ? new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
            btn5.Font1 = btn == 5 ? new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
            btn6.Font1 = btn == 6 ? new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
            ActiveControl = txtParamEdit;
            if (txtParamEdit.SelectionLength == 0)
            {
                txtParamEdit.SelectAll();
            }
            return 0;
        }

        /// <summary>
        /// Shows the instrument modes. DTF, GPS Map, GPS Antenna Meas and ARP are dimmed when their
        /// bit is missing from DeviceInfoHw.option1, while VNA and PM are always available.
        /// </summary>
        void LoadMenuMode(int SelectedParameter)
        {
            labelMM.Text = "MODE";

            DimmedButton(0);
            // The LoadMenuOption calls run while the Menu arguments are evaluated, after
            // DimmedButton(0) and before LoadMenu. The bit-to-button pairs are 1 to button 2, 8 to
            // button 4, 16 to button 5 and 4 to button 6.
            CurrentMenu = new Menu("VNA", "Vector Network\n\r     Analyzer", LoadMenuOption("DTF", DeviceInfoHw.option1, 1, 2), "Distance To Fault",
                "PM", "Power Meter", LoadMenuOption("GPS", DeviceInfoHw.option1, 8, 4), "GPS Map", LoadMenuOption("GPS", DeviceInfoHw.option1, 16, 5), "GPS Antenna Meas",
                LoadMenuOption("ARP", DeviceInfoHw.option1, 4, 6), "Antenna Radiation\n\r         Pattern",
                MenuModeButton, MenuModeButton, MenuModeButton, MenuModeButton, MenuModeButton, MenuModeButton,
                Fnull, Fnull,
                Fnull, Fnull, Fnull, SetupParamUp, SetupParamDown, Fnull, Fnull, Fnull);
            SelectedMenu = MenuList.MODE;
            // The underline is cleared before the menu loads here, while the other menus clear it
            // afterwards.
            ClearButtonUnderline();

            LoadMenu(CurrentMenu);
            txtParamEdit.Text = "";
            lblParamName.Text = "";
            lblParamName.Focus();
        }

        /// <summary>
        /// Returns the label unchanged. Its only effect is to dim button btn when no bit of index
        /// is set in option. For example, option 5 with index 4 gives 4, so nothing is dimmed.
        /// </summary>
        string LoadMenuOption(string name, int option, byte index, int btn)
        {
            if ((option & index) == 0)
                DimmedButton(btn);

            return name;
        }

        /// <summary>
        /// Buttons with an option bit are checked against DeviceInfoHw.option1 again, so pressing a
        /// dimmed button calls Fnull instead of switching mode. Button 5 has no case.
        /// </summary>
        int MenuModeButton(int btn)
        {
            SelectedButton = btn;
            switch (btn)
            {
                case 1:
                    LoadVNAMode();
                    break;
                case 2:
                    if ((DeviceInfoHw.option1 & 1) != 0) LoadDTFMode();
                    else Fnull();
                    break;
                case 3:
                    LoadPMMode();
                    break;
                case 4:
                    if ((DeviceInfoHw.option1 & 8) != 0) LoadGPSMapMode();
                    else Fnull();
                    break;
                case 6:
                    if ((DeviceInfoHw.option1 & 4) != 0) LoadRadPatternMode();
                    else Fnull();
                    break;
            }

            // Same underline scheme as the calibration handler. Only the pressed button is
            // underlined, even when no mode was loaded.
            btn1.Font1 = btn == 1 ? new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
            btn2.Font1 = btn == 2 ? new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
            btn3.Font1 = btn == 3 ? new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
            btn4.Font1 = btn == 4 ? new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
            btn5.Font1 = btn == 5 ? new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
            btn6.Font1 = btn == 6 ? new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);

            return 0;
        }

        /// <summary>
        /// Each Load…Mode method stores the target VnaMode as an int and sets DialogResult to OK.
        /// When the form is shown with ShowDialog, this closes it and returns OK, and the caller
        /// can then read NewInstrumentModeId.
        /// </summary>
        private void LoadVNAMode()
        {
            NewInstrumentModeId = (int)VnaMode.NI_VNA;
            DialogResult = DialogResult.OK;
        }

        private void LoadSAMode()
        {
            NewInstrumentModeId = (int)VnaMode.NI_SA;
            DialogResult = DialogResult.OK;
        }

        private void LoadRadPatternMode()
        {
            NewInstrumentModeId = (int)VnaMode.ARP;
            DialogResult = DialogResult.OK;
        }

        private void LoadPMMode()
        {
            NewInstrumentModeId = (int)VnaMode.PrireRen_PM;
            DialogResult = DialogResult.OK;
        }

        private void LoadGPSMapMode()
        {
            NewInstrumentModeId = (int)VnaMode.GPSMap;
            DialogResult = DialogResult.OK;
        }

        private void LoadDTFMode()
        {
            NewInstrumentModeId = (int)VnaMode.DTF;
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// The designer's component container is disposed only for an explicit dispose with
        /// components present. The base Form dispose always runs afterwards.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
