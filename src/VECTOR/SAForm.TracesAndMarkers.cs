/*
 * Drives the form's soft-key menus for setup values, trace display and markers. Each `LoadMenu*`
 * method builds a `Menu` of button labels and delegates, stores it in `CurrentMenu`, records
 * `SelectedMenu` and calls `LoadMenu`. The button callbacks then record `SelectedButton` and act
 * on shared form state: the 1-based `TraceSelected`, the marker index `SelectedMarker` (0–7, split
 * over two pages of four), the `markers[trace, marker]` grid, and the per-trace state,
 * measurement, format and display-mode vectors. The marker callbacks rewire `CurrentMenu`'s enter,
 * knob and arrow delegates after a menu is loaded, so those inputs edit marker frequency only
 * while a marker is selected. Other helpers turn trace state into button captions, plot legends
 * and report lines, and copy plotted data into a reference trace.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing.Printing;
namespace VECTOR
{
    public partial class SAForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Parses the number in `txtParamEdit` into `MeasPointTime.UiVal`, then refreshes setup
        /// page 1 and the plot. If `ExtractNumFromString` finds no number, the stored value is left
        /// as it is, but the refresh and `SendSweepTableFlag` still happen. A conversion failure
        /// takes the early return instead, which never raises the flag.
        /// </summary>
        private int SetMeasPointTime(double coeff)
        {
            string param;
            int val = 0;

            if (ExtractNumFromString(txtParamEdit.Text, out param))
            {
                //Extract val from string
                try
                {
                    // `Convert.ToInt32(string)` throws on text such as "1.5" or "abc" and on
                    // values outside the int range. Any of these lands in the catch below.
                    val = System.Convert.ToInt32(param);
                }
                catch (System.Exception)
                {
                    // The failure path refreshes the menu with argument 3 instead of 4 and returns
                    // before `SendSweepTableFlag` is set, so a bad entry leaves the sweep table
                    // request untouched.
                    LoadMenuSetupCb(3);
                    InitPlot();
                    return 0;
                }

                MeasPointTime.UiVal = val;
            }

            LoadMenuSetupCb(4);

            InitPlot();

            // Raised after the menu and plot refresh. It is raised even when no number was
            // extracted, in which case the unchanged `MeasPointTime` goes out with the table.
            SendSweepTableFlag = true;
  
            return 0;
        }


       #region Menu Button callbacks
        /// <summary>
        /// Up-arrow handler for setup page 1. It dispatches on `SelectedButton`, the last soft key
        /// pressed: 1 steps filter bandwidth, 2 steps sweep points and 3 steps sweep time, each by
        /// one step upward. Button 4 and any other value change nothing.
        /// </summary>
        private int SetupParamUp(double coeff)
        {
            switch (SelectedButton)
            {
                case 1:
   
                    SetFilterBwtIncr(IncrDirection.Up, 1);
                    // After a step, the whole edit text is selected so the next typed entry
                    // replaces it. An existing partial selection is left alone because the check
                    // requires `SelectionLength` to be zero.
                    if (txtParamEdit.SelectionLength == 0)
                    {
                        txtParamEdit.SelectAll();
                    }
                    break;

                case 2:
          
                    SetSweepPointIncr(IncrDirection.Up, 1);

                    if (txtParamEdit.SelectionLength == 0)
                    {
                        txtParamEdit.SelectAll();
                    }
                    break;

                case 3:
        
                    SetSweepTimeIncr(IncrDirection.Up, 1);
                    if (txtParamEdit.SelectionLength == 0)
                    {
                        txtParamEdit.SelectAll();
                    }
                    break;

                case 4:
                    break;
            }

            return 0;

        }
        /// <summary>
        /// Down-arrow counterpart of `SetupParamUp`, using the same button-to-parameter mapping
        /// with `IncrDirection.Down`. It does not touch the text selection.
        /// </summary>
        private int SetupParamDown(double coeff)
        {
            switch (SelectedButton)
            {
                case 1:
                    SetFilterBwtIncr(IncrDirection.Down, 1);
                    break;

                case 2:
                    SetSweepPointIncr(IncrDirection.Down, 1);
                    break;

                case 3:
                    SetSweepTimeIncr(IncrDirection.Down, 1);
                    break;

                case 4:
                    break;
            }
            return 0;
        }
        /// <summary>
        /// Steps `UIRefreshTime` by the rounded `IncCount`, then clamps it to 1..10000. Rounding
        /// adds 0.5 and then uses `Convert.ToInt32`, which rounds halves to even. So `IncCount` 1
        /// becomes 1.5 and then 2, and `IncCount` 2 becomes 2.5 and then 2.
        /// </summary>
        private int SetUITimeIncr(IncrDirection IncrDir, double IncCount)
        {
            this.UIRefreshTime += (IncrDir == IncrDirection.Up ? 1 : -1) * Convert.ToInt32(IncCount + 0.5);

            // Lower clamp: stepping down from 1 gives a negative or zero value, which is pulled
            // back to 1.
            if (this.UIRefreshTime < 1)
            {
                this.UIRefreshTime = 1;
            }

            // Upper clamp: stepping up from 9999 by 2 gives 10001, which is held at 10000.
            if (this.UIRefreshTime > 10000)
            {
                this.UIRefreshTime = 10000;
            }

            // Refreshes setup page 2 so the new refresh time is displayed.
            LoadMenuSetup2Cb(1);

            return 0;

        }
        /// <summary>
        /// Typed entry of the UI refresh time, with the same parse path as `SetMeasPointTime`. A
        /// conversion failure refreshes page 2 with argument 0 and keeps the old value. A
        /// successful parse is clamped, so "0" stores 1 and "20000" stores 10000.
        /// </summary>
        private int SetUITime(double coeff)
        {
            string param;
            int val = 0;

            if (ExtractNumFromString(txtParamEdit.Text, out param))
            {
                //Extract val from string
                try
                {
                    val = System.Convert.ToInt32(param);
                }
                catch (System.Exception)
                {
                    LoadMenuSetup2Cb(0);
                    return 0;
                }
                this.UIRefreshTime = val;

                if (this.UIRefreshTime < 1)
                {
                    this.UIRefreshTime = 1;
                }

                if (this.UIRefreshTime > 10000)
                {
                    this.UIRefreshTime = 10000;
                }
            }

            LoadMenuSetup2Cb(1);

            return 0;


        }




        /// <summary>
        /// Up-arrow handler for setup page 2. Only button 1 (UI refresh time) responds; buttons 2–4
        /// have no action here.
        /// </summary>
        private int Setup2ParamUp(double coeff)
        {
            switch (SelectedButton)
            {
                case 1:

                    SetUITimeIncr(IncrDirection.Up, 1);
                    break;

                case 2:
                        break;

                case 3:
                        break;

                case 4:
                    break;
            }

            return 0;

        }
        /// <summary>
        /// Down-arrow handler for setup page 2, mirroring `Setup2ParamUp`: only button 1 decrements
        /// the UI refresh time.
        /// </summary>
        private int Setup2ParamDown(double coeff)
        {
            switch (SelectedButton)
            {
                case 1:

                    SetUITimeIncr(IncrDirection.Down, 1);
                    break;
                case 2:
                    break;

                case 3:
                    break;

                case 4:
                    break;
            }

            return 0;
        }


        #endregion

        #region Methods
        /// <summary>
        /// Maps a trace format to the first index of the `PointPerDiv` and `RefLevel` arrays:
        /// LogMag is 0, Phase is 1, and every other format (Unassigned included) falls back to row
        /// 0.
        /// </summary>
        private int GetTraceMeasId(TraceFormat f)
        {
            int measId;

            switch (f)
            {
                case TraceFormat.LogMag: measId = 0; break;
                case TraceFormat.Phase: measId = 1; break;
                default: measId = 0; break;
            }
            return measId; 
        }
        /// <summary>
        /// Converts the 1-based `TraceSelected` to a 0-based index. Even indices (traces 1 and 3)
        /// are written to the plotter's left-axis selection, odd ones (traces 2 and 4) to the
        /// right. For example, `TraceSelected` 3 gives index 2, which goes to the left axis. The
        /// trace state itself is changed by the caller before this runs.
        /// </summary>
        private void HideTrace()
        {
            int traceIndex = TraceSelected - 1;

            if (traceIndex % 2 == 0)
            {
                plotter1.CurveSelectedLeftIdx = traceIndex; 
            }
            else
            {
                plotter1.CurveSelectedRightIdx = traceIndex;
            }

            InitPlot();
        }

        /// <summary>
        /// Same axis selection and redraw as `HideTrace`, then attaches marker readout labels. X is
        /// always labelled "MHz"; Y is labelled according to the trace's current format.
        /// </summary>
        private void ShowTrace()
        {
            int traceIndex = TraceSelected - 1;

            if (traceIndex % 2 == 0)
            {
                plotter1.CurveSelectedLeftIdx = traceIndex;
            }
            else
            {
                plotter1.CurveSelectedRightIdx = traceIndex;
            }

            InitPlot();

            AssignTraceMkXlabel(traceIndex, "MHz");
            // Only LogMag and Phase get a Y label. A trace whose format is Unassigned keeps
            // whatever label it had.
            if (TraceFormatVector[traceIndex] == TraceFormat.LogMag)
                AssignTraceMkYlabel(traceIndex, "dBm", Marker.FormatTypeEnum.LOG_MAG);

            if (TraceFormatVector[traceIndex] == TraceFormat.Phase)
                AssignTraceMkYlabel(traceIndex, "deg", Marker.FormatTypeEnum.PHASE);
        }
        /// <summary>
        /// Refreshes the four trace soft keys and the plotter's four legend strings. Indices 0–3
        /// are fixed, so this assumes exactly four traces.
        /// </summary>
        private void UpdateTraceButtonText()
        {
      

            btnTrace1.Text = this.GetTraceDescription(0);
            btnTrace2.Text = this.GetTraceDescription(1);
            btnTrace3.Text = this.GetTraceDescription(2);
            btnTrace4.Text = this.GetTraceDescription(3);

            plotter1.TraceDescriptionVector[0] = this.GetPlotTraceDescription(0);
            plotter1.TraceDescriptionVector[1] = this.GetPlotTraceDescription(1);
            plotter1.TraceDescriptionVector[2] = this.GetPlotTraceDescription(2);
            plotter1.TraceDescriptionVector[3] = this.GetPlotTraceDescription(3);
        }
        /// <summary>
        /// Button caption for one trace. The non-short-circuit `|` evaluates all three tests, and
        /// if any holds (trace off, or measurement or format unassigned) the caption is "---".
        /// Otherwise it is the measurement, a line break and the format, e.g. "S21\n\rLogMag".
        /// </summary>
        private string GetTraceDescription(int traceIndex)
        {
            string description = "";
            if (this.TraceStateVector[traceIndex] == TraceState.OFF | this.TraceMeasVector[traceIndex] == TraceMeas.Unassigned | this.TraceFormatVector[traceIndex] == TraceFormat.Unassigned)
            {
                description = "---";
                return description;
            }
            description = this.TraceMeasVector[traceIndex].ToString();
            // The break is written LF then CR, the reverse of the usual "\r\n" order.
            description += "\n\r";
            description += this.TraceFormatVector[traceIndex].ToString();
            return description;
        }

        /// <summary>
        /// One-line report text such as "Trace 2: S21 - Phase". For an inactive trace,
        /// `description` is reassigned, so the result is just "---" without the "Trace n: " prefix.
        /// </summary>
        private string GetTraceDescriptionForReport(int traceIndex)
        {
            string description = string.Format("Trace {0}: ",(traceIndex + 1).ToString()); 
            
            if (TraceStateVector[traceIndex] == TraceState.OFF | TraceMeasVector[traceIndex] == TraceMeas.Unassigned | TraceFormatVector[traceIndex] == TraceFormat.Unassigned)
            {
                description = "---";
                return description;
            }
            description += TraceMeasVector[traceIndex].ToString();
            description += " - ";
            description += TraceFormatVector[traceIndex].ToString();
            return description;
        }

        /// <summary>
        /// Builds the plot legend for one trace from its measurement, format, scale per division
        /// and reference level. For example, S21 LogMag with `PointPerDiv` 10 and `RefLevel` -20
        /// gives "S21 LogMag 10dB/div -20dBm". An inactive trace gets an empty string, so the
        /// plotter shows no legend for it.
        /// </summary>
        private string GetPlotTraceDescription(int traceIndex)
        {
            string description = "";
            // `measId` is computed before the state check. It selects the LogMag or Phase row so
            // each trace's scale and reference values are read for its current format.
            int measId = GetTraceMeasId(this.TraceFormatVector[traceIndex]);

            if (this.TraceStateVector[traceIndex] == TraceState.OFF | this.TraceMeasVector[traceIndex] == TraceMeas.Unassigned | this.TraceFormatVector[traceIndex] == TraceFormat.Unassigned)
            {
                description = "";
                return description;
            }
            description = TraceMeasVector[traceIndex].ToString();
            description += " " + TraceFormatVector[traceIndex].ToString();
            // The "##0.#" pattern drops trailing zeros and keeps at most one decimal: 10 prints
            // "10", 2.5 prints "2.5", 0 prints "0" and 0.25 prints "0.3".
            description += " " + this.PointPerDiv[measId, traceIndex].UiVal.ToString("##0.#");

            // Unit suffixes exist only for LogMag and Phase. Any other format leaves the number
            // without a unit.
            if (this.TraceFormatVector[traceIndex] == TraceFormat.LogMag)
            {
                description += "dB/div";
            }

            if (this.TraceFormatVector[traceIndex] == TraceFormat.Phase)
            {
                description += "deg/div";
            }

            description += " " + this.RefLevel[measId, traceIndex].UiVal.ToString("##0.#");

            if (this.TraceFormatVector[traceIndex] == TraceFormat.LogMag)
            {
                description += "dBm";
            }

            if (this.TraceFormatVector[traceIndex] == TraceFormat.Phase)
            {
                description += "deg";
            }
            return description;
        }
        /// <summary>
        /// Returns the measurement name of the given 0-based trace. Unassigned and any value
        /// outside the four S-parameters both give "---".
        /// </summary>
        private string GetCurrentMeasure(int selectedTrace)
        {
            string measure = "";
            switch (this.TraceMeasVector[selectedTrace])
            {
                case TraceMeas.Unassigned:
                    measure = "---";
                    break;
                case TraceMeas.S11:
                    measure = "S11";
                    break;
                case TraceMeas.S12:
                    measure = "S12";
                    break;
                case TraceMeas.S21:
                    measure = "S21";
                    break;
                case TraceMeas.S22:
                    measure = "S22";
                    break;
                default:
                    measure = "---";
                    break;
            }
            return measure;
        }
        /// <summary>
        /// Delegates to `GetFormatName`, so format naming lives in one place.
        /// </summary>
        private string GetCurrentFormat(int selectedTrace)
        {
            return GetFormatName(this.TraceFormatVector[selectedTrace]);
        }
        /// <summary>
        /// The menu item names the action opposite to the current state: an ON trace offers "Hide",
        /// and any other state offers "Show".
        /// </summary>
        private string HideShow_TraceMenuItem(int traceIndex)
        {
            string itemText = "";

            if (TraceStateVector[traceIndex] == TraceState.ON)
            {
                itemText = "Hide";
            }
            else
            {
                itemText = "Show";
            }
            return itemText;
        }
        /// <summary>
        /// Short text for the trace's display mode, shown on the Trace menu. A mode outside the
        /// four listed cases yields an empty string.
        /// </summary>
        private string GetDisplayModeDescr(int traceIdx)
        {
            string str = "";

            switch (TraceDisplayModeVector[traceIdx])
            {
                case TraceDisplayMode.Data:
                    str = "Data";
                    break;
                case TraceDisplayMode.DataAndReference:
                    str = "Data & Ref.";
                    break;
                case TraceDisplayMode.DataMinusReference:
                    str = "Data - Ref.";
                    break;
                case TraceDisplayMode.Reference:
                    str = "Reference";
                    break;
            }

            return str;
        }
        /// <summary>
        /// Replaces the reference array with a new one of the data's length and builds a fresh
        /// `BasicCplx` for every point, copying `Real` and `Imag`. Because each point is a new
        /// object, later writes to the data points do not reach the stored reference. Empty data
        /// gives a zero-length reference; a null data array throws on `.Length`.
        /// </summary>
        private void SaveDataToReferenceTrace(int TraceIdx)
        {
            plotter1.YrefList[TraceIdx] = new BasicCplx[plotter1.YdataList[TraceIdx].Length];
            for (int i = 0; i < plotter1.YdataList[TraceIdx].Length; i++)
            {
                plotter1.YrefList[TraceIdx][i] = new BasicCplx(0.0, 0.0);
                plotter1.YrefList[TraceIdx][i].Real = plotter1.YdataList[TraceIdx][i].Real;
                plotter1.YrefList[TraceIdx][i].Imag = plotter1.YdataList[TraceIdx][i].Imag;
            }
        }

        /// <summary>
        /// Clearing the slot to null drops this trace's stored reference.
        /// </summary>
        private void ResetReferenceTrace(int TraceIdx)
        {
            plotter1.YrefList[TraceIdx] = null;
        }

        #endregion
      
        /// <summary>
        /// Updates page 1 of the marker menu (markers 0–3 of the current trace). It reads each
        /// marker's `Enabled` and `Selected` flags, sets the second line of buttons 1–4 to ON or
        /// OFF, and reloads the menu. Then it underlines button `btn` only if that marker is
        /// selected; `btn` 0 underlines nothing. For example, with `btn` 2 and marker 1 selected,
        /// button 2 is underlined.
        /// </summary>
        private void UpdateMarkerButtons_1(int btn)
        {
            bool mk1 = false;
            bool mk2 = false;
            bool mk3 = false;
            bool mk4 = false;
            bool mk1_sel = false;
            bool mk2_sel = false;
            bool mk3_sel = false;
            bool mk4_sel = false;

            // Select current trace
            int currentTrace = this.TraceSelected - 1;

            // Readout enabled and selected markers
            for (int mkIt = 0; mkIt < MARKER_PER_TRACE; mkIt++)
            {
                // The switch covers only marker indices 0–3. Higher indices reached by the loop
                // fall to `default` and are ignored on this page.
                switch (mkIt)
                {
                    case 0:
                        if (this.markers[currentTrace,mkIt].Enabled)
                        {
                            mk1 = true;
                        }
                        if (this.markers[currentTrace, mkIt].Selected)
                        {
                            mk1_sel= true;
                        }
                        break;

                    case 1:
                        if (this.markers[currentTrace, mkIt].Enabled)
                        {
                            mk2 = true;
                        }
                        if (this.markers[currentTrace, mkIt].Selected)
                        {
                            mk2_sel = true;
                        }
                        break;

                    case 2:
                        if (this.markers[currentTrace, mkIt].Enabled)
                        {
                            mk3 = true;
                        }
                        if (this.markers[currentTrace, mkIt].Selected)
                        {
                            mk3_sel = true;
                        }
                        break;
                    case 3:
                        if (this.markers[currentTrace, mkIt].Enabled)
                        {
                            mk4 = true;
                        }
                        if (this.markers[currentTrace, mkIt].Selected)
                        {
                            mk4_sel = true;
                        }
                        break;
                    default:
                        break;
                }
            }

            if (mk1)
            {
                this.CurrentMenu.Btn1BStr = SAForm.STR_MARKER_ON;
            }
            else
            {
                this.CurrentMenu.Btn1BStr = SAForm.STR_MARKER_OFF;
            }
            if (mk2)
            {
                this.CurrentMenu.Btn2BStr = SAForm.STR_MARKER_ON;
            }
            else
            {
                this.CurrentMenu.Btn2BStr = SAForm.STR_MARKER_OFF;
            }
            if (mk3)
            {
                this.CurrentMenu.Btn3BStr = SAForm.STR_MARKER_ON;
            }
            else
            {
                this.CurrentMenu.Btn3BStr = SAForm.STR_MARKER_OFF;
            }
            if (mk4)
            {
                this.CurrentMenu.Btn4BStr = SAForm.STR_MARKER_ON;
            }
            else
            {
                this.CurrentMenu.Btn4BStr = SAForm.STR_MARKER_OFF;
            }
            // The menu is reloaded after all four state strings are set, and the fonts are
            // assigned after the reload.
            this.LoadMenu(this.CurrentMenu);

            // Underline last selected marker
            this.btn1.Font1 = (btn == 1 && mk1_sel) ? new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
            // Each font is derived from `btn1.Font1` with its style replaced, not combined, so all
            // four buttons take btn1's family and size with either Bold or Bold+Underline.
            this.btn2.Font1 = (btn == 2 && mk2_sel) ? new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
            this.btn3.Font1 = (btn == 3 && mk3_sel) ? new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
            this.btn4.Font1 = (btn == 4 && mk4_sel) ? new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
        }
        /// <summary>
        /// Page-2 counterpart of `UpdateMarkerButtons_1`: markers 4–7 map to buttons 1–4, so marker
        /// 4 is button 1 and marker 7 is button 4. Underlining is applied only when
        /// `SelectedMarker` is 4 or more, meaning the selected marker is on this page.
        /// </summary>
        private void UpdateMarkerButtons_2(int btn)
        {
            bool mk1_enabled = false;
            bool mk2_enabled = false;
            bool mk3_enabled = false;
            bool mk4_enabled = false;
            bool mk1_sel = false;
            bool mk2_sel = false;
            bool mk3_sel = false;
            bool mk4_sel = false;

            // Select current trace
            int currentTrace = this.TraceSelected - 1;

            // Readout enabled and selected markers
            for (int mkIt = 0; mkIt < MARKER_PER_TRACE; mkIt++)
            {
                switch (mkIt)
                {
                    case 4:
                        if (this.markers[currentTrace, mkIt].Enabled)
                        {
                            mk1_enabled = true;
                        }
                        if (this.markers[currentTrace, mkIt].Selected)
                        {
                            mk1_sel = true;
                        }
                        break;

                    case 5:
                        if (this.markers[currentTrace, mkIt].Enabled)
                        {
                            mk2_enabled = true;
                        }
                        if (this.markers[currentTrace, mkIt].Selected)
                        {
                            mk2_sel = true;
                        }
                        break;

                    case 6:
                        if (this.markers[currentTrace, mkIt].Enabled)
                        {
                            mk3_enabled = true;
                        }
                        if (this.markers[currentTrace, mkIt].Selected)
                        {
                            mk3_sel = true;
                        }
                        break;
                    case 7:
                        if (this.markers[currentTrace, mkIt].Enabled)
                        {
                            mk4_enabled = true;
                        }
                        if (this.markers[currentTrace, mkIt].Selected)
                        {
                            mk4_sel = true;
                        }
                        break;
                    default:
                        break;
                }
            }

            if (mk1_enabled)
            {
                this.CurrentMenu.Btn1BStr = SAForm.STR_MARKER_ON;
            }
            else
            {
                this.CurrentMenu.Btn1BStr = SAForm.STR_MARKER_OFF;
            }
            if (mk2_enabled)
            {
                this.CurrentMenu.Btn2BStr = SAForm.STR_MARKER_ON;
            }
            else
            {
                this.CurrentMenu.Btn2BStr = SAForm.STR_MARKER_OFF;
            }
            if (mk3_enabled)
            {
                this.CurrentMenu.Btn3BStr = SAForm.STR_MARKER_ON;
            }
            else
            {
                this.CurrentMenu.Btn3BStr = SAForm.STR_MARKER_OFF;
            }
            if (mk4_enabled)
            {
                this.CurrentMenu.Btn4BStr = SAForm.STR_MARKER_ON;
            }
            else
            {
                this.CurrentMenu.Btn4BStr = SAForm.STR_MARKER_OFF;
            }
            this.LoadMenu(this.CurrentMenu);

            // For example, `SelectedMarker` 6 with `btn` 3 and marker 6 selected underlines button
            // 3. With `SelectedMarker` below 4, all four buttons are plain bold whatever `btn` is.
            if (this.SelectedMarker >= 4)
            {
                this.btn1.Font1 = (btn == 1 && mk1_sel) ? new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
                this.btn2.Font1 = (btn == 2 && mk2_sel) ? new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
                this.btn3.Font1 = (btn == 3 && mk3_sel) ? new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
                this.btn4.Font1 = (btn == 4 && mk4_sel) ? new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
            }
            else
            {
                this.btn1.Font1 = new Font(btn1.Font1, FontStyle.Bold);
                this.btn2.Font1 = new Font(btn1.Font1, FontStyle.Bold);
                this.btn3.Font1 = new Font(btn1.Font1, FontStyle.Bold);
                this.btn4.Font1 = new Font(btn1.Font1, FontStyle.Bold);
            }
        }
        /// <summary>
        /// Top-level marker menu. Button 1 ("Marker") and button 2 ("Marker search") are the
        /// meaningful keys, and all six keys route to `MenuMarkerMain_Button`. Knob, enter and
        /// arrow delegates are all `Fnull`, so those inputs do nothing here.
        /// </summary>
        private void LoadMenuMainMarker(int SelectedParameter)
        {

            this.labelMM.Text = "MARKER";
            this.DimmedButton(0);

            // The `Menu` arguments are twelve strings (main text and second line for six buttons),
            // six button delegates, then ten input delegates. In `LoadMenuNormalMarker_1` the
            // first, sixth and seventh of those ten slots hold `SetMkFreqIncr`, `MkFreqUp` and
            // `MkFreqDown`.
            CurrentMenu = new Menu("Marker", "", "Marker search", "", "", "", "", "", "", "", "", "",
                                  new Func<int, int>(MenuMarkerMain_Button), new Func<int, int>(MenuMarkerMain_Button), new Func<int, int>(MenuMarkerMain_Button), new Func<int, int>(MenuMarkerMain_Button), new Func<int, int>(MenuMarkerMain_Button), new Func<int, int>(MenuMarkerMain_Button),
                                   new Func<IncrDirection, double, int>(Fnull), new Func<int>(Fnull), new Func<double, int>(Fnull), new Func<double, int>(Fnull), new Func<double, int>(Fnull), new Func<double, int>(Fnull), new Func<double, int>(Fnull), new Func<double, int>(Fnull), new Func<double, int>(Fnull), new Func<double, int>(Fnull));

            this.SelectedMenu = MenuList.MARKER_MAIN;


            this.LoadMenu(CurrentMenu);
            this.ClearButtonUnderline();
            this.lblParamName.Text = "";
            this.txtParamEdit.Text = "";
            this.lblParamName.Focus();
        }

   
        private int MenuMarkerMain_Button(int btn)
        {

            // `SelectedButton` is stored before acting so the knob and arrow handlers can read
            // which soft key was pressed last.
            SelectedButton = btn;

            switch (btn)
            {
                case 1:
                    // Button 1 opens the page holding the first enabled marker of the current
                    // trace, and `(selMarkerId % 4) + 1` gives its button on that page. For
                    // example, marker 5 is on page 2 and maps to button 5 % 4 + 1 = 2. With no
                    // marker enabled, page 1 opens with nothing underlined and the edit inputs
                    // bound to `Fnull`.
                    if (this.AtLeastOneMarkerEnabled(this.TraceSelected - 1))
                    {
                        int selMarkerId = this.FirstEnabledMarker(this.TraceSelected - 1);
                        if (selMarkerId < 4)
                        {
                            LoadMenuNormalMarker_1();

                            this.UpdateMarkerButtons_1((selMarkerId % 4) + 1);
                            this.DisplaySelMarkerFreq();

                            // The input delegates are replaced on `CurrentMenu` after the page is
                            // loaded, so the knob, arrows and Enter edit the marker frequency.
                            // Focus moves to the edit box for typed entry.
                            this.CurrentMenu.EnterFunction = new Func<double, int>(SetMkFreq);
                            this.CurrentMenu.KnobFunction = new Func<IncrDirection, double, int>(SetMkFreqIncr);
                            this.CurrentMenu.UpArrFunction = new Func<double, int>(MkFreqUp);
                            this.CurrentMenu.DownArrFunction = new Func<double, int>(MkFreqDown);
                            this.ActiveControl = this.txtParamEdit;
                        }
                        else
                        {
                            LoadMenuNormalMarker_2();

                            this.UpdateMarkerButtons_2((selMarkerId % 4) + 1);
                            this.DisplaySelMarkerFreq();

                            this.CurrentMenu.EnterFunction = new Func<double, int>(SetMkFreq);
                            this.CurrentMenu.KnobFunction = new Func<IncrDirection, double, int>(SetMkFreqIncr);
                            this.CurrentMenu.UpArrFunction = new Func<double, int>(MkFreqUp);
                            this.CurrentMenu.DownArrFunction = new Func<double, int>(MkFreqDown);
                            this.ActiveControl = this.txtParamEdit;
                        }
                    }
                    else
                    {
                        LoadMenuNormalMarker_1();
                        this.UpdateMarkerButtons_1(0);

                        this.CurrentMenu.EnterFunction = new Func<double, int>(Fnull);
                        this.CurrentMenu.KnobFunction = new Func<IncrDirection, double, int>(Fnull);
                        this.CurrentMenu.UpArrFunction = new Func<double, int>(Fnull);
                        this.CurrentMenu.DownArrFunction = new Func<double, int>(Fnull);
                    }
                    break;

                case 2:
                    // Button 2 switches to the marker search menu.
                    LoadMenuSearchMarker(1000);
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Page 1 of the marker menu, with the second line of buttons 1–4 taken from
        /// `GetMarkerState` for markers 0–3 of the current trace. Button 5 is blank and bound to
        /// `Fnull`; button 6 ("- Marker -", "1/2") switches pages. Unlike page 2, the knob and
        /// arrows are wired to marker frequency as soon as the page loads.
        /// </summary>
        private void LoadMenuNormalMarker_1()
        {

            this.labelMM.Text = "MARKER";
            this.DimmedButton(0);
            string str1 = this.GetMarkerState(this.TraceSelected - 1, 0);
            string str2 = this.GetMarkerState(this.TraceSelected - 1, 1);
            string str3 = this.GetMarkerState(this.TraceSelected - 1, 2);
            string str4 = this.GetMarkerState(this.TraceSelected - 1, 3);

            CurrentMenu = new Menu("Marker 1",str1,
                                   "Marker 2", str2, 
                                   "Marker 3", str3,
                                   "Marker 4", str4,
                                  "", "", "- Marker -", "1/2",
                                  new Func<int, int>(MenuMarkerNormal_Button_1), new Func<int, int>(MenuMarkerNormal_Button_1), new Func<int, int>(MenuMarkerNormal_Button_1), new Func<int, int>(MenuMarkerNormal_Button_1), new Func<int, int>(Fnull), new Func<int, int>(MenuMarkerNormal_Button_1),
                                  new Func<IncrDirection, double, int>(SetMkFreqIncr), new Func<int>(Fnull), new Func<double, int>(Fnull), new Func<double, int>(Fnull), new Func<double, int>(Fnull), new Func<double, int>(MkFreqUp), new Func<double, int>(MkFreqDown), new Func<double, int>(Fnull), new Func<double, int>(Fnull), new Func<double, int>(Fnull));

            this.SelectedMenu = MenuList.MARKER_NORMAL_1;
            this.LoadMenu(CurrentMenu);
            this.lblParamName.Text = "";
            this.txtParamEdit.Text = "";
            this.ClearButtonUnderline();
            this.lblParamName.Focus();

        }

        /// <summary>
        /// Handles a press of marker buttons 1–4 on page 1. Nothing happens while the current trace
        /// is OFF. Otherwise `SelectedMarker` becomes `btn - 1`, and `UpdateMarkersState` updates
        /// the marker's flags. Both branches then underline the same key: for `btn` 3,
        /// `SelectedMarker` is 2 and 2 % 4 + 1 = 3.
        /// </summary>
        private int MenuMarkerNormal_Button_1(int btn)
        {
            SelectedButton = btn;

            switch (btn)
            {
                case 1:
                case 2:
                case 3:
                case 4:
                    if (this.TraceStateVector[this.TraceSelected - 1] != TraceState.OFF)
                    {
                        this.SelectedMarker = (btn - 1);

                        if (this.UpdateMarkersState(this.TraceSelected - 1, btn - 1))
                        {
                            this.UpdateMarkerButtons_1(btn);
                        }
                        else
                        {
                            this.UpdateMarkerButtons_1((this.SelectedMarker % 4) + 1);
                        }

                        this.lblParamName.Text = "";
                        this.txtParamEdit.Text = "";

                        // The marker's `Selected` flag after the update decides the inputs. A
                        // selected marker gets its frequency shown and the knob, arrows and Enter
                        // bound to it; otherwise those inputs fall back to `Fnull`, so they cannot
                        // move a marker that is not selected.
                        if (markers[this.TraceSelected - 1, this.SelectedMarker].Selected)
                        {
                            this.DisplaySelMarkerFreq();

                            this.CurrentMenu.EnterFunction = new Func<double, int>(SetMkFreq);
                            this.CurrentMenu.KnobFunction = new Func<IncrDirection, double, int>(SetMkFreqIncr);
                            this.CurrentMenu.UpArrFunction = new Func<double, int>(MkFreqUp);
                            this.CurrentMenu.DownArrFunction = new Func<double, int>(MkFreqDown);
                            this.ActiveControl = this.txtParamEdit;
                        }
                        else
                        {
                            this.CurrentMenu.EnterFunction = new Func<double, int>(Fnull);
                            this.CurrentMenu.KnobFunction = new Func<IncrDirection, double, int>(Fnull);
                            this.CurrentMenu.UpArrFunction = new Func<double, int>(Fnull);
                            this.CurrentMenu.DownArrFunction = new Func<double, int>(Fnull);
                        }
                    }
                    break;

                // Button 6 switches to page 2 and passes `SelectedMarker - 3` as the button to
                // underline. For example, marker 5 gives button 2. When the selected marker is on
                // page 1, the value is 0 or less and matches no button, and `ClearButtonUnderline`
                // also clears any underline.
                case 6:
                    if (this.SelectedMarker >= 4)
                    {
                        LoadMenuNormalMarker_2();
                        this.UpdateMarkerButtons_2(this.SelectedMarker + 1 - 4);
                    }
                    else
                    {
                        LoadMenuNormalMarker_2();
                        this.UpdateMarkerButtons_2(this.SelectedMarker + 1 - 4);
                        this.ClearButtonUnderline();
                    }
                    break;
            }

            return 0;
        }

        /// <summary>
        /// Builds one line per marker of the current trace, showing its index and its enabled and
        /// selected flags, and displays the result in a message box.
        /// </summary>
        private void debugFunction()
        {
            string s = "";
            for (int i = 0; i < MARKER_PER_TRACE; i++)
            {
                s = s + i.ToString() + ": ";
                s = s + "enabled:" + this.markers[this.TraceSelected - 1, i].Enabled.ToString();
                s = s + " selected:" + this.markers[this.TraceSelected - 1, i].Selected.ToString();
                s += "\n\r";
            }
            MessageBox.Show(s);
        }
        /// <summary>
        /// Page 2 of the marker menu for markers 4–7, laid out like page 1 with "2/2" on the page
        /// key. All input delegates start as `Fnull` and are wired only once a marker button press
        /// or the main-menu entry selects a marker.
        /// </summary>
        private void LoadMenuNormalMarker_2()
        {

            string str5 = this.GetMarkerState(this.TraceSelected - 1, 4);
            string str6 = this.GetMarkerState(this.TraceSelected - 1, 5);
            string str7 = this.GetMarkerState(this.TraceSelected - 1, 6);
            string str8 = this.GetMarkerState(this.TraceSelected - 1, 7);

            this.labelMM.Text = "MARKER";
            this.DimmedButton(0);
            CurrentMenu = new Menu("Marker 5", str5,
                                    "Marker 6", str6,
                                    "Marker 7", str7, 
                                    "Marker 8", str8,
                                  "", "", "- Marker -", "2/2",
                                  new Func<int, int>(MenuMarkerNormal_Button_2), new Func<int, int>(MenuMarkerNormal_Button_2), new Func<int, int>(MenuMarkerNormal_Button_2), new Func<int, int>(MenuMarkerNormal_Button_2), new Func<int, int>(Fnull), new Func<int, int>(MenuMarkerNormal_Button_2),
                                  new Func<IncrDirection, double, int>(Fnull), new Func<int>(Fnull), new Func<double, int>(Fnull), new Func<double, int>(Fnull), new Func<double, int>(Fnull), new Func<double, int>(Fnull), new Func<double, int>(Fnull), new Func<double, int>(Fnull), new Func<double, int>(Fnull), new Func<double, int>(Fnull));

            this.SelectedMenu = MenuList.MARKER_NORMAL_2;
            this.LoadMenu(CurrentMenu);
            this.lblParamName.Text = "";
            this.txtParamEdit.Text = "";
            this.ClearButtonUnderline();
            this.lblParamName.Focus();

        }

        /// <summary>
        /// Page-2 counterpart of `MenuMarkerNormal_Button_1`: button `btn` selects marker `btn +
        /// 3`, so button 2 selects marker 5. The fallback underline index is 5 % 4 + 1 = 2, the
        /// same button.
        /// </summary>
        private int MenuMarkerNormal_Button_2(int btn)
        {
            SelectedButton = btn;

            switch (btn)
            {
                case 1:
                case 2:
                case 3:
                case 4:
                    if (this.TraceStateVector[this.TraceSelected - 1] != TraceState.OFF)
                    {
                        this.SelectedMarker = (btn - 1) + 4;

                        if (this.UpdateMarkersState(TraceSelected - 1, (btn - 1) + 4))
                        {
                            this.UpdateMarkerButtons_2(btn);
                        }
                        else
                        {
                            this.UpdateMarkerButtons_2((this.SelectedMarker % 4) + 1);
                        }

                        this.lblParamName.Text = "";
                        this.txtParamEdit.Text = "";

                        if (markers[this.TraceSelected - 1, this.SelectedMarker].Selected)
                        {
                            this.DisplaySelMarkerFreq();

                            this.CurrentMenu.EnterFunction = new Func<double, int>(SetMkFreq);
                            this.CurrentMenu.KnobFunction = new Func<IncrDirection, double, int>(SetMkFreqIncr);
                            this.CurrentMenu.UpArrFunction = new Func<double, int>(MkFreqUp);
                            this.CurrentMenu.DownArrFunction = new Func<double, int>(MkFreqDown);
                            this.ActiveControl = this.txtParamEdit;
                        }
                        else
                        {
                            this.CurrentMenu.EnterFunction = new Func<double, int>(Fnull);
                            this.CurrentMenu.KnobFunction = new Func<IncrDirection, double, int>(Fnull);
                            this.CurrentMenu.UpArrFunction = new Func<double, int>(Fnull);
                            this.CurrentMenu.DownArrFunction = new Func<double, int>(Fnull);
                        }
                    }
                    break;

                // Button 6 returns to page 1 and underlines button `SelectedMarker + 1`. When the
                // selected marker is on page 2, that gives 5–8, which matches no page-1 button,
                // and `ClearButtonUnderline` also clears any underline.
                case 6:
                    if (this.SelectedMarker < 4)
                    {
                        LoadMenuNormalMarker_1();
                        this.UpdateMarkerButtons_1(this.SelectedMarker + 1);
                    }
                    else
                    {
                        LoadMenuNormalMarker_1();
                        this.UpdateMarkerButtons_1(this.SelectedMarker + 1);

                        this.ClearButtonUnderline();
                    }
                    break;
            }

            return 0;
        }




        /// <summary>
        /// Marker search menu. Buttons 1–3 are labelled Delta, Max and Min with fixed second lines;
        /// all six keys route to `MenuMarkerSearch_Button`, and every input delegate is `Fnull`.
        /// </summary>
        private void LoadMenuSearchMarker(int SelectedParameter)
        {
            this.labelMM.Text = "SEARCH MKR";
            CurrentMenu = new Menu("Delta", "ON/off", 
                                   "Max", "on/OFF", 
                                   "Min", "on/OFF", 
                                   "", "", "", "", "", "", 
                                   new Func<int, int>(MenuMarkerSearch_Button), new Func<int, int>(MenuMarkerSearch_Button), new Func<int, int>(MenuMarkerSearch_Button), new Func<int, int>(MenuMarkerSearch_Button), new Func<int, int>(MenuMarkerSearch_Button), new Func<int, int>(MenuMarkerSearch_Button),
                                   new Func<IncrDirection, double, int>(Fnull), new Func<int>(Fnull), new Func<double, int>(Fnull), new Func<double, int>(Fnull), new Func<double, int>(Fnull), new Func<double, int>(Fnull), new Func<double, int>(Fnull), new Func<double, int>(Fnull), new Func<double, int>(Fnull), new Func<double, int>(Fnull));

            this.SelectedMenu = MenuList.MARKER_SEARCH;
            this.LoadMenu(CurrentMenu);
        }

        /// <summary>
        /// Acts on the marker at `SelectedMarker` of the current trace. Button 1 toggles its delta
        /// mode; buttons 2 and 3 call `FindMaxMinMK` with 1 for Max or -1 for Min. Each action
        /// requires the marker to be enabled; a disabled marker is left unchanged.
        /// </summary>
        private int MenuMarkerSearch_Button(int btn)

        {
            SelectedButton = btn;

            Marker mk = markers[TraceSelected - 1, SelectedMarker];
            switch (btn)
            {
                case 1:
                    if (mk.Enabled) mk.DeltaEnable = !mk.DeltaEnable;
                    break;

                case 2:
                    if (mk.Enabled) FindMaxMinMK(TraceSelected - 1, SelectedMarker, 1);
                    break;

                case 3:
                    if (mk.Enabled) FindMaxMinMK(TraceSelected - 1, SelectedMarker, -1);
                    break;

                case 4:

                    break;

                case 5:

                    break;

                case 6:

                    break;

            }

            // The pressed key is underlined and the rest set to plain bold, even for keys 4–6 and
            // for a disabled marker where no action ran.
            this.btn1.Font1 = (btn == 1) ? new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
            this.btn2.Font1 = (btn == 2) ? new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
            this.btn3.Font1 = (btn == 3) ? new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
            this.btn4.Font1 = (btn == 4) ? new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
            this.btn5.Font1 = (btn == 5) ? new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
            this.btn6.Font1 = (btn == 6) ? new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);

            return 0;
        }

        /// <summary>
        /// Trace menu for the current trace, with the second line of button 5 showing that trace's
        /// display mode. Knob, enter and arrow delegates are all `Fnull`.
        /// </summary>
        private void LoadMenuTrace(int SelectedParameter)
        {
            this.labelMM.Text = "TRACE";
            int traceId = this.TraceSelected - 1;

            this.DimmedButton(0);

            CurrentMenu = new Menu("Units", "dBm", 
                                    "", "", 
                                    "Scale", "",
                                    "Data To Ref", "", 
                                    "Display Mode", this.GetDisplayModeDescr(traceId), "", "",
                                    new Func<int, int>(MenuTraceButton), new Func<int, int>(MenuTraceButton), new Func<int, int>(MenuTraceButton), new Func<int, int>(MenuTraceButton), new Func<int, int>(MenuTraceButton), new Func<int, int>(MenuTraceButton),
                                    new Func<IncrDirection, double, int>(Fnull), new Func<int>(Fnull), new Func<double, int>(Fnull), new Func<double, int>(Fnull), new Func<double, int>(Fnull), new Func<double, int>(Fnull), new Func<double, int>(Fnull), new Func<double, int>(Fnull), new Func<double, int>(Fnull), new Func<double, int>(Fnull));

            this.SelectedMenu = MenuList.TRACE;
            this.LoadMenu(CurrentMenu);
            this.ClearButtonUnderline();
            this.lblParamName.Text = "";
            this.txtParamEdit.Text = "";
            this.lblParamName.Focus();
        }

        /// <summary>
        /// Button 3 opens the scale menu, button 4 requests a data-to-reference copy, button 5
        /// opens the display-mode menu and button 6 toggles the trace between ON and OFF. Buttons 1
        /// and 2 have no action here.
        /// </summary>
        private int MenuTraceButton(int SelectedParameter)
        {
            SelectedButton = SelectedParameter;

            switch (SelectedParameter)
            {

                case 1:
                    break;

                case 2:
                    break;

                case 3:
                    //Scale
                    LoadMenuScale(1);
                    break;

                case 4:
                    //Data-To_Ref
                    this.SaveDataToReferenceFlg = true;

                    break; 

                case 5:
                    //Display mode
                    this.LoadMenuTraceDisplayMode(0);
                    break;

                case 6:
                    //Trace State (Hide / Show)
                    if (this.TraceStateVector[this.TraceSelected - 1] == TraceState.ON)
                    {
                        this.TraceStateVector[this.TraceSelected - 1] = TraceState.OFF;
                        this.HideTrace();
                    }
                    else
                    {
                        this.TraceStateVector[this.TraceSelected - 1] = TraceState.ON;
                        this.ShowTrace();
                    }
                    this.LoadMenuTrace(0);
                    this.UpdateTraceButtonText();
                    this.SetTraceBtns();
                    this.SetMeasFlag = true;
                    break;


            }
            return 0;


        }

    }
}
