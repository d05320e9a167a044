/*
 * Builds the soft-key menu pages for markers, marker layout, trace units and scale, and
 * power-meter setup on the PMForm, and keeps the marker readouts in step with the plotted data. A
 * LoadMenu... method fills a Menu with six label/value pairs, six button handlers and ten further
 * delegates, records SelectedMenu and hands the Menu to LoadMenu. When a soft key is pressed, its
 * handler gets the button number 1–6 and either changes form state (markers, plotter layout, trace
 * units, selected power meter) or loads another page. Many pages reserve button 6 for moving to
 * the next page or going back. State shared across these methods includes the markers array, the
 * 1-based SelectedMarker (0 means none), CurrentMenu, txtParamEdit/lblParamName and
 * plotterPM.Ydata, which SetMksInMainLoop reads on each timer pass.
 */
using System;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection.Emit;
using PNA4500DllInterface;

namespace VECTOR
{
    public partial class PMForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Shows on soft keys 1–4 the on/off state of the markers at array indices 4 to 7, so the
        /// second group of markers uses the same four buttons. Underlines a button only when it is
        /// the pressed button, its marker is selected and SelectedMarker is 4 or more. All four
        /// fonts are built from btn1.Font1, so the buttons share its family and size.
        /// </summary>
        private void UpdateMarkerButtons_2(int btn)
        {
            bool enabled1 = false;
            bool enabled2 = false;
            bool enabled3 = false;
            bool enabled4 = false;
            bool selected1 = false;
            bool selected2 = false;
            bool selected3 = false;
            bool selected4 = false;
            // Only indices 4, 5, 6 and 7 set a flag. Any index the loop reaches outside that
            // range, including 0–3, leaves all eight flags unchanged.
            for (int ii = 0; ii < MARKER_PER_TRACE; ii++)
            {
                switch (ii)
                {
                    case 4:
                        {
                            if (markers[ii].Enabled == true)
                            {
                                enabled1 = true;
                            }
                            if (markers[ii].Selected == true)
                            {
                                selected1 = true;
                            }
                            break;
                        }
                    case 5:
                        {
                            if (markers[ii].Enabled == true)
                            {
                                enabled2 = true;
                            }
                            if (markers[ii].Selected == true)
                            {
                                selected2 = true;
                            }
                            break;
                        }
                    case 6:
                        {
                            if (markers[ii].Enabled == true)
                            {
                                enabled3 = true;
                            }
                            if (markers[ii].Selected == true)
                            {
                                selected3 = true;
                            }
                            break;
                        }
                    case 7:
                        {
                            if (markers[ii].Enabled == true)
                            {
                                enabled4 = true;
                            }
                            if (markers[ii].Selected == true)
                            {
                                selected4 = true;
                            }
                            break;
                        }
                }
            }

            // The B strings are written into CurrentMenu before LoadMenu runs, so the redraw shows
            // the new on/off text.
            if (enabled1 == true)
            {
                CurrentMenu.Btn1BStr = STR_MARKER_ON;
            }
            else
            {
                CurrentMenu.Btn1BStr = STR_MARKER_OFF;
            }

            if (enabled2 == true)
            {
                CurrentMenu.Btn2BStr = STR_MARKER_ON;
            }
            else
            {
                CurrentMenu.Btn2BStr = STR_MARKER_OFF;
            }

            if (enabled3 == true)
            {
                CurrentMenu.Btn3BStr = STR_MARKER_ON;
            }
            else
            {
                CurrentMenu.Btn3BStr = STR_MARKER_OFF;
            }

            if (enabled4 == true)
            {
                CurrentMenu.Btn4BStr = STR_MARKER_ON;
            }
            else
            {
                CurrentMenu.Btn4BStr = STR_MARKER_OFF;
            }

            // LoadMenu runs before the font changes below, so the underline set here is not
            // overwritten by the redraw.
            LoadMenu(CurrentMenu);

            // Below 4, none of the markers mapped to these buttons can be the current one, so all
            // four keys are drawn plain bold.
            if (SelectedMarker >= 4)
            {
                if ((btn == 1) && (selected1 != false))
                {
                    this.btn1.Font1 = new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline);
                }
                else
                {
                    this.btn1.Font1 = new Font(btn1.Font1, FontStyle.Bold);
                }

                if ((btn == 2) && (selected2 != false))
                {
                    this.btn2.Font1 = new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline);
                }
                else
                {
                    this.btn2.Font1 = new Font(btn1.Font1, FontStyle.Bold);
                }

                if ((btn == 3) && (selected3 != false))
                {
                    this.btn3.Font1 = new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline);
                }
                else
                {
                    this.btn3.Font1 = new Font(btn1.Font1, FontStyle.Bold);
                }

                if ((btn == 4) && (selected4 != false))
                {
                    this.btn4.Font1 = new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline);
                }
                else
                {
                    this.btn4.Font1 = new Font(btn1.Font1, FontStyle.Bold);
                }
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
        /// Page 1 of the marker menu. Keys 1–4 toggle and select markers 1–4, key 5 opens the
        /// per-marker settings and key 6 goes to page 2. After the redraw, the current marker is
        /// taken from the markers array rather than kept from before.
        /// </summary>
        private void LoadMenuNormalMarker_1()
        {
            labelMM.Text = "MARKER";
            DimmedButton(0);
            // The twelve strings are six label/value pairs for keys 1–6, and the value for each
            // marker key comes from GetMarkerState. MenuMarkerNormal_Button_1 handles every key.
            // SetMkFreq, SetMkFreqIncr and MkFreqUp/MkFreqDown fill the trailing delegate slots
            // that the other pages use for their own edit and up/down handlers.
            this.CurrentMenu = new Menu("Marker 1",
                                        GetMarkerState(0), "Marker 2", GetMarkerState(1),
                                        "Marker 3", GetMarkerState(2), "Marker 4", GetMarkerState(3),
                                        "Edit", "",
                                        "- Marker -", "1/2",
                                        MenuMarkerNormal_Button_1,
                                        MenuMarkerNormal_Button_1,
                                        MenuMarkerNormal_Button_1,
                                        MenuMarkerNormal_Button_1,
                                        MenuMarkerNormal_Button_1,
                                        MenuMarkerNormal_Button_1,
                                        SetMkFreqIncr,
                                        Fnull,
                                        SetMkFreq, Fnull, Fnull,
                                        MkFreqUp, MkFreqDown,
                                        Fnull, Fnull, Fnull);
            this.SelectedMenu = MenuList.MARKER_NORMAL_1;
            this.LoadMenu(this.CurrentMenu);

            // GetSelectedMarker returns a 0-based index and SelectedMarker is 1-based, so the +1
            // converts between the two. For example, index 2 gives marker 3. With no marker
            // enabled, only the edit box is cleared and SelectedMarker keeps its previous value.
            if (AtLeastOneMarkerEnabled() == true)
            {
                SelectedMarker = GetSelectedMarker() + 1;
                DisplaySelMarkerFreq();
            }
            else
            {
                txtParamEdit.Text = "";
            }
            // Focus goes to lblParamName first, then ActiveControl moves it to txtParamEdit, so
            // typed input lands in the edit box.
            ClearButtonUnderline();
            lblParamName.Focus();
            this.ActiveControl = txtParamEdit;
        }

        /// <summary>
        /// Handles page 1 of the marker menu. SelectedButton is recorded before the switch so later
        /// code can tell which key was last pressed.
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
                    // Marker keys do nothing while the trace is off, so markers cannot be turned
                    // on or moved without data to sit on.
                    if (TraceStateVector != TraceState.OFF)
                    {
                        SelectedMarker = btn;
                        // UpdateMarkersState receives the 0-based index, for example key 3 passes
                        // 2. The menu is then rebuilt so the key values show the new states. That
                        // rebuild also recomputes SelectedMarker from GetSelectedMarker.
                        UpdateMarkersState(SelectedMarker - 1);
                        LoadMenuNormalMarker_1();
                        lblParamName.Text = "";
                        txtParamEdit.Text = "";
                        DisplaySelMarkerFreq();
                        this.ActiveControl = txtParamEdit;
                        // Selects the whole frequency text only when nothing is already selected,
                        // so typing replaces the displayed value.
                        if (txtParamEdit.SelectionLength == 0)
                        {
                            txtParamEdit.SelectAll();
                        }
                    }
                    break;

                // "Edit" opens the settings page of the current marker only when one is selected
                // (SelectedMarker > 0). The frequency readout is refreshed in either case.
                case 5:
                    if (SelectedMarker > 0)
                        LoadMenuSingleMarker(SelectedMarker);
                    DisplaySelMarkerFreq();
                    break;
                case 6:
                    LoadMenuNormalMarker_3();
                    break;
                default:
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Shows one line per marker with its index and its Enabled and Selected flags in a message
        /// box. The lines are separated by "\n\r".
        /// </summary>
        private void debugFunction()
        {
            string mkinfo = "";
            for (int i = 0; i < MARKER_PER_TRACE; i++)
            {
                mkinfo += i + ": ";
                mkinfo += "enabled:" + markers[i].Enabled.ToString();
                mkinfo += " selected:" + markers[i].Selected.ToString();
                mkinfo += "\n\r";
            }
            MessageBox.Show(mkinfo);
        }

        /// <summary>
        /// Page 2 of the marker menu: key 1 opens the marker layout pages, key 2 turns all markers
        /// off and key 6 returns to page 1. The ten trailing delegates are all Fnull, so this page
        /// sets no edit or up/down handler.
        /// </summary>
        private void LoadMenuNormalMarker_3()
        {
            labelMM.Text = "MARKER";
            DimmedButton(0);
            this.CurrentMenu = new Menu("Marker Layout", "", "All Off",
                                        "", "", "", "", "",
                                        "", "", "- Marker -", "2/2",
                                       MenuMarkerMain_Button,
                                       MenuMarkerMain_Button,
                                       MenuMarkerMain_Button,
                                       MenuMarkerMain_Button,
                                       MenuMarkerMain_Button,
                                       MenuMarkerMain_Button,
                                       Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull);
            this.SelectedMenu = MenuList.MARKER_MAIN;
            this.LoadMenu(this.CurrentMenu);
            ClearButtonUnderline();

            // Same 0-based to 1-based conversion as on page 1. The frequency readout stays current
            // when the user moves between the two marker pages.
            if (AtLeastOneMarkerEnabled() == true)
            {
                SelectedMarker = GetSelectedMarker() + 1;
                DisplaySelMarkerFreq();
            }
            else
            {
                txtParamEdit.Text = "";
            }
            lblParamName.Focus();
        }

        private int MenuMarkerMain_Button(int btn)
        {
            SelectedButton = btn;
            switch (btn)
            {
                case 1:
                    // The 0 argument is not used by LoadMenuMkLayout1 in its shown body.
                    LoadMenuMkLayout1(0);
                    break;
                case 2:
                    // After all markers are switched off there is no current marker value to show,
                    // so the parameter label and the edit box are emptied.
                    AllMkOff();
                    lblParamName.Text = "";
                    txtParamEdit.Text = "";
                    break;
                case 6:
                    LoadMenuNormalMarker_1();
                    break;
                default:
                    break;
            }
            return 0;
        }


        /// <summary>
        /// Joins "Marker" and the number with no space, for example 3 gives "Marker3".
        /// </summary>
        private string GetMKName(int SelectedParameter)
        {
            string ret = "";
            ret = "Marker" + SelectedParameter.ToString();
            return ret;
        }
        /// <summary>
        /// Index 0 (marker 1) gets an empty label because deltas are measured against marker 1 and
        /// it has no delta of its own.
        /// </summary>
        private string GetDeltaEn(int SelectedParameter)
        {
            string ret = "";
            if (SelectedParameter != 0)
            {
                ret = "Delta";
            }
            return ret;
        }
        /// <summary>
        /// Settings page for one marker. Key 1 is Delta, key 2 cycles Max/Min, key 3 is Track and
        /// key 6 goes back. SelectedParameter is the 1-based marker number, and the getters below
        /// receive SelectedMarker - 1. The MKnext delegates let the up/down and knob controls step
        /// between enabled markers while this page is open.
        /// </summary>
        private void LoadMenuSingleMarker(int SelectedParameter)
        {
            this.SelectedMarker = SelectedParameter;
            labelMM.Text = "MARKER" + SelectedMarker;
            DimmedButton(0);
            // For marker 1, both the Delta label and its value come back empty, so key 1 shows as
            // blank.
            this.CurrentMenu = new Menu(GetDeltaEn(SelectedMarker - 1),
                                        GetDeltaState(SelectedMarker - 1),
                                        "Max/Min",
                                        GetMaxMinState(SelectedMarker - 1), "Track",
                                        GetTrackState(SelectedMarker - 1), "", "", "", "",
                                        "- Back -", "",
                                        MenuMarkerSingle_Button,
                                        MenuMarkerSingle_Button,
                                        MenuMarkerSingle_Button,
                                        MenuMarkerSingle_Button,
                                        MenuMarkerSingle_Button,
                                        MenuMarkerSingle_Button,
                                        MKnext,
                                       Fnull,
                                        SetMkFreq, Fnull, Fnull,
                                        MKnextUp, MKnextDown,
                                        Fnull, Fnull, Fnull);
            this.SelectedMenu = MenuList.MARKER_MAIN;
            this.LoadMenu(this.CurrentMenu);
            DisplaySelMarkerFreq();
            ClearButtonUnderline();
            lblParamName.Focus();
            this.ActiveControl = txtParamEdit;
        }
        /// <summary>
        /// Each settings key changes the flag of markers[SelectedMarker - 1] and then reloads the
        /// page so its value text matches. The SelectedMarker &gt; 0 checks keep the index from
        /// becoming -1 when no marker is current.
        /// </summary>
        private int MenuMarkerSingle_Button(int btn)
        {
            SelectedButton = btn;
            switch (btn)
            {
                case 1:
                    if (SelectedMarker > 0)
                    {
                        // Toggles delta mode. GenerateMkString ignores the flag for marker 1
                        // (index 0), so pressing key 1 there has no visible effect.
                        if (markers[SelectedMarker - 1].DeltaEnable == true)
                        {
                            markers[SelectedMarker - 1].DeltaEnable = false;
                        }
                        else
                        {
                            markers[SelectedMarker - 1].DeltaEnable = true;
                        }
                        LoadMenuSingleMarker(SelectedMarker);
                    }
                    break;
                case 2:
                    if (SelectedMarker > 0)
                    {
                        // MaxMinEnable cycles 0 → 1 → 2 → 0, meaning Off, Min, Max. For example, 2
                        // becomes 3 and is wrapped back to 0 (Off), which moves no marker.
                        markers[SelectedMarker - 1].MaxMinEnable++;
                        if (markers[SelectedMarker - 1].MaxMinEnable > 2)
                        {
                            markers[SelectedMarker - 1].MaxMinEnable = 0;
                        }
                        // The marker jumps to the current minimum or maximum once, at the moment
                        // of the press. Later frames move it again only if Track is also on, in
                        // SetMksInMainLoop.
                        if (markers[SelectedMarker - 1].MaxMinEnable == 1)
                        {
                            FindMinMK(SelectedMarker - 1);
                        }
                        if (markers[SelectedMarker - 1].MaxMinEnable == 2)
                        {
                            FindMaxMK(SelectedMarker - 1);
                        }
                        LoadMenuSingleMarker(SelectedMarker);
                    }
                    break;
                // Track decides whether SetMksInMainLoop keeps searching for the min/max on each
                // frame or leaves the marker where the last search put it.
                case 3:
                    if (SelectedMarker > 0)
                    {
                        if (markers[SelectedMarker - 1].TrackEnable == true)
                        {
                            markers[SelectedMarker - 1].TrackEnable = false;
                        }
                        else
                        {
                            markers[SelectedMarker - 1].TrackEnable = true;
                        }
                        LoadMenuSingleMarker(SelectedMarker);
                    }
                    break;
                // ClearButtonUnderline runs after page 1 is built so no key stays underlined from
                // this page.
                case 6:
                    LoadMenuNormalMarker_1();
                    ClearButtonUnderline();
                    break;
                default:
                    break;
            }
            return 0;
        }
        /// <summary>
        /// Steps SelectedMarker up or down to the next enabled marker, wrapping between 1 and
        /// MARKER_PER_TRACE. It then reloads the settings page for that marker through
        /// LoadMkMenuCb.
        /// </summary>
        private int MKnext(IncrDirection IncrDir, double IncrCount)
        {
            // repeatCnt bounds the search to MARKER_PER_TRACE steps. If no marker is enabled, the
            // loop stops after one full lap and SelectedMarker ends where it began.
            int repeatCnt = 0;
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
                // Wrap-around: stepping up from MARKER_PER_TRACE gives 1, and stepping down from 1
                // gives MARKER_PER_TRACE. A starting value of 0 stepped down becomes -1 and is
                // also set to MARKER_PER_TRACE.
                if (SelectedMarker > MARKER_PER_TRACE)
                {
                    SelectedMarker= 1;
                }
                if (SelectedMarker < 1)
                {
                    SelectedMarker = MARKER_PER_TRACE;
                }
                repeatCnt++;
            } while ((markers[SelectedMarker - 1].Enabled == false) && (repeatCnt < MARKER_PER_TRACE));
            // Goes through LoadMkMenuCb so the page reload runs on the UI thread whichever thread
            // called MKnext.
            LoadMkMenuCb(SelectedMarker);
            return 0;
        }

        /// <summary>
        /// Adapter that matches the one-double delegate signature of the menu's up slot. The
        /// coefficient is not passed on, so every call moves one marker.
        /// </summary>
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

        /// <summary>
        /// If called off the UI thread, re-invokes itself through Invoke with the same marker
        /// number, and the second call then takes the else branch. Any exception thrown by Invoke
        /// is caught and discarded, in which case the page is not reloaded.
        /// </summary>
        private void LoadMkMenuCb(int val)
        {
            if (this.btn1.InvokeRequired == true)
            {
                ReloadMenuDel d = new ReloadMenuDel(LoadMkMenuCb);
                try
                {
                    this.Invoke(d, new object[] { val });
                }
                catch (Exception)
                {
                }
            }
            else
            {
                this.LoadMenuSingleMarker(val);
            }
        }
        /// <summary>
        /// Linear search of plotterPM.Ydata for its smallest value. Ydata[0] is read before the
        /// loop, so the array needs at least one sample. The strict &lt; keeps the first index on
        /// ties, for example {3, 1, 1} gives index 1. The index goes into FreqVectorIdx.UiVal, and
        /// the Y value at it is stored in AbscissaValue.
        /// </summary>
        public void FindMinMK(int MKselect)
        {
            // Find minimum
            double v = plotterPM.Ydata[0];
            int idx = 0;

            for (int j = 0; j < plotterPM.Ydata.Length; j++)
            {
                if (plotterPM.Ydata[j] < v)
                {
                    v = plotterPM.Ydata[j];
                    idx = j;
                }
            }

            markers[MKselect].FreqVectorIdx.UiVal = idx;
            markers[MKselect].AbscissaValue = plotterPM.Ydata[idx];
        }
        /// <summary>
        /// Same search as FindMinMK with &gt; in place of &lt;. For example, {2, 5, 5} gives index
        /// 1, and the value at index 1 is written to AbscissaValue.
        /// </summary>
        public void FindMaxMK(int MKselect)
        {
            // Find Peak 
            double v = plotterPM.Ydata[0];
            int idx = 0;

            for (int j = 0; j < plotterPM.Ydata.Length; j++)
            {
                if (plotterPM.Ydata[j] > v)
                {
                    v = plotterPM.Ydata[j];
                    idx = j;
                }
            }

            markers[MKselect].FreqVectorIdx.UiVal = idx;
            markers[MKselect].AbscissaValue = plotterPM.Ydata[idx];
        }
        /// <summary>
        /// Returns "" for index 0 so marker 1 shows no delta state, and "On"/"Off" for the others.
        /// </summary>
        private string GetDeltaState(int mk)
        {
            string ret;
            if (mk == 0)
            {
                ret = "";
            }
            else
            {
                if (this.markers[mk].DeltaEnable == true)
                {
                    ret = "On";
                }
                else
                {
                    ret = "Off";
                }
            }
            return ret;
        }
        /// <summary>
        /// 0 maps to "Off", 1 to "Min", and any other value to "Max". This matches the 0/1/2 cycle
        /// in MenuMarkerSingle_Button.
        /// </summary>
        private string GetMaxMinState(int mk)
        {
            string ret;
            if (this.markers[mk].MaxMinEnable == 0)
            {
                ret = "Off";
            }
            else if (this.markers[mk].MaxMinEnable == 1)
            {
                ret = "Min";
            }
            else
            {
                ret = "Max";
            }
            return ret;
        }
        /// <summary>
        /// Gives the Track value text, "On" or "Off", for key 3 of the single-marker page.
        /// </summary>
        private string GetTrackState(int mk)
        {
            string ret;
            if (this.markers[mk].TrackEnable == true)
            {
                ret = "On";
            }
            else
            {
                ret = "Off";
            }
            return ret;
        }

        /// <summary>
        /// A marker is processed if it is either selected or enabled. Tracking markers are first
        /// moved to the new extreme, and then the Y value at the marker index is copied into
        /// OrdinateValue.Real and the readout text is rebuilt.
        /// </summary>
        private void SetMksInMainLoop()
        {
            //Using MainTimer, write on each frame the data require by the active Markers
            for (int j = 0; j < MARKER_PER_TRACE; j++)
            {
                if ((markers[j].Selected || markers[j].Enabled))
                {
                    //If the max/min flag is on, it is necessary to look for the corrects values of the MKs
                    if ((markers[j].MaxMinEnable == 1) && (markers[j].TrackEnable)) // Min
                    {
                        // Only tracking markers are re-searched. A non-tracking Min/Max marker
                        // keeps the index it got when its key was pressed.
                        FindMinMK(j);
                    }
                    if ((markers[j].MaxMinEnable == 2) && (markers[j].TrackEnable)) // Max
                    {
                        FindMaxMK(j);
                    }
                    // The bounds check skips markers whose index falls outside the current Ydata,
                    // for example after the array shrank. Such a marker keeps its last value and
                    // DisplayString.
                    if ((markers[j].FreqVectorIdx.UiVal >= 0) && (markers[j].FreqVectorIdx.UiVal < plotterPM.Ydata.Length))
                    {
                        markers[j].OrdinateValue.Real = plotterPM.Ydata[markers[j].FreqVectorIdx.UiVal];

                        markers[j].DisplayString = GenerateMkString(j);
                    }
                }
            }
        }
        /// <summary>
        /// Builds the fixed-width readout for one marker: a three-character prefix, where a "*"
        /// marks the selected marker, then the 1-based number and the formatted value. A delta
        /// column follows when delta mode is on and the marker is not marker 1.
        /// </summary>
        private string GenerateMkString(int MkIdx)
        {
            string ret = "";
            Marker rmk = this.markers[MkIdx];
            string PreStr = "Mk";
            double diff = 0;

            if (this.markers[MkIdx].Selected)
            {
                PreStr = "*Mk";
            }

            if ((this.markers[MkIdx].DeltaEnable) && (MkIdx != 0))
            {
                // The delta is the absolute difference from marker 1 (index 0), so it has no sign,
                // and it is shown in this marker's own unit.
                diff = Math.Abs(this.markers[0].OrdinateValue.Real - rmk.OrdinateValue.Real);
                // Worked example: selected marker index 2 at -12.5 dBm, marker 1 at -10.0, unit
                // "dBm". The result is "*Mk3 -12.50dBm D:+2.50dBm". Field widths pad short text on
                // the left but never cut longer text, so "-12.50dBm" keeps all nine characters.
                ret = string.Format("{0,3}{1,1} {2,8} D:{3,8}",
                                    PreStr,
                                    (MkIdx + 1).ToString(),
                                    FormatMkMeasString(rmk.OrdinateValue.Real, rmk.OrdinateUnit),
                                    FormatMkMeasString(diff, rmk.OrdinateUnit));
            }
            else
            {
                ret = string.Format("{0,3}{1,1} {2,8}",
                                    PreStr,
                                    (MkIdx + 1).ToString(),
                                    FormatMkMeasString(rmk.OrdinateValue.Real, rmk.OrdinateUnit));
            }
            return ret;
        }
        /// <summary>
        /// Formats a value with a sign and two decimals, then adds the unit with no space.
        /// </summary>
        static string FormatMkMeasString(double val, string UnitsVal)
        {
            string formattedString = "";
            // The three format sections are positive, negative and zero. For example, 12.3 gives
            // "+12.30", -3.5 gives "-3.50" and 0 gives "+0.00", so a sign is always shown.
            formattedString = val.ToString("+##0.00;-##0.00;+##0.00");
            formattedString += UnitsVal;
            return formattedString;
        }

        #region Marker Layout
        /// <summary>
        /// Layout page 1: keys 1–4 place the marker readouts in one column at one of the four
        /// corners. Key 5 goes to layout page 2 and key 6 returns to marker page 2.
        /// </summary>
        private void LoadMenuMkLayout1(int SelectedParameter)
        {
            labelMM.Text = "MK LAYOUT";
            DimmedButton(0);
            this.CurrentMenu = new Menu("",
                                        "",
                                        "", "", "", "", "", "",
                                        "- Layout -", "1/2", "- Back -", "",
                                      MenuMkLayout1Button, MenuMkLayout1Button, MenuMkLayout1Button, MenuMkLayout1Button, MenuMkLayout1Button, MenuMkLayout1Button,
                                        Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull);
            // Keys 1–4 get picture images in place of text, which is why every label string in
            // this menu is empty.
            this.CurrentMenu.SetButtonImages("Img1UL", "Img1UR", "Img1DL", "Img1DR", "", "");
            this.SelectedMenu = MenuList.MKLAYOUT1;
            this.LoadMenu(this.CurrentMenu);
            ClearButtonUnderline();
            txtParamEdit.Text = "";
            lblParamName.Text = "";
            lblParamName.Focus();
        }

        /// <summary>
        /// The change takes effect by assigning the plotter's MarkerLayout property. No menu reload
        /// is needed because the layout keys have no changing value text.
        /// </summary>
        private int MenuMkLayout1Button(int SelectedParameter)
        {
            this.SelectedButton = SelectedParameter;
            switch (SelectedParameter)
            {
                case 1:
                    plotterPM.MarkerLayout = EVRIVEX_PwrPlotterControl.MarkerLayouts.OneColumnTopLeft;
                    break;
                case 2:
                    plotterPM.MarkerLayout = EVRIVEX_PwrPlotterControl.MarkerLayouts.OneColumnTopRight;
                    break;
                case 3:
                    plotterPM.MarkerLayout = EVRIVEX_PwrPlotterControl.MarkerLayouts.OneColumnBottomLeft;
                    break;
                case 4:
                    plotterPM.MarkerLayout = EVRIVEX_PwrPlotterControl.MarkerLayouts.OneColumnBottomRight;
                    break;
                case 5:
                    LoadMenuMkLayout2(0);
                    break;
                case 6:
                    LoadMenuNormalMarker_3();
                    break;
                default:
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Layout page 2: keys 1 and 2 choose two-column layouts at the top or bottom. Key 5
        /// returns to layout page 1 and key 6 to marker page 2.
        /// </summary>
        private void LoadMenuMkLayout2(int SelectedParameter)
        {
            labelMM.Text = "MK LAYOUT";
            DimmedButton(0);
            this.CurrentMenu = new Menu("",
                                        "",
                                        "", "", "", "", "", "",
                                        "- Layout -", "2/2", "- Back -", "",
                                      MenuMkLayout2Button, MenuMkLayout2Button, MenuMkLayout2Button, MenuMkLayout2Button, MenuMkLayout2Button, MenuMkLayout2Button,
                                        Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull);
            // Only keys 1 and 2 get images, and keys 3 and 4 stay blank and unhandled.
            this.CurrentMenu.SetButtonImages("Img2UP", "Img2DW", "", "", "", "");

            this.SelectedMenu = MenuList.MKLAYOUT2;
            this.LoadMenu(this.CurrentMenu);
            ClearButtonUnderline();
            txtParamEdit.Text = "";
            lblParamName.Text = "";
            lblParamName.Focus();
        }

        private int MenuMkLayout2Button(int SelectedParameter)
        {
            this.SelectedButton = SelectedParameter;
            switch (SelectedParameter)
            {
                case 1:
                    plotterPM.MarkerLayout = EVRIVEX_PwrPlotterControl.MarkerLayouts.TwoColumnsTop;
                    break;
                case 2:
                    plotterPM.MarkerLayout = EVRIVEX_PwrPlotterControl.MarkerLayouts.TwoColumnsBottom;
                    break;
                case 5:
                    LoadMenuMkLayout1(0);
                    break;
                case 6:
                    LoadMenuNormalMarker_3();
                    break;
                default:
                    break;
            }

            return 0;
        }

        #endregion


        #region Trace Menu
        /// <summary>
        /// Trace menu: key 1 shows the current power unit and opens the unit page, and key 2 opens
        /// the scale page. The 0 argument is not read here.
        /// </summary>
        private void LoadMenuTrace(int SelectedParameter)
        {
            labelMM.Text = "TRACE";
            DimmedButton(0);
            this.CurrentMenu = new Menu("Units",
                                         GetFormatName(TracePwrUnitsVector),
                                         "Scale",
                                         "", "", "", "", "", "", "", "", "",
                                         MenuTraceButton,
                                         MenuTraceButton,
                                         MenuTraceButton,
                                         MenuTraceButton,
                                         MenuTraceButton,
                                         MenuTraceButton,
                                        Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull);
            this.SelectedMenu = MenuList.TRACE;
            this.LoadMenu(this.CurrentMenu);
            ClearButtonUnderline();
            lblParamName.Text = "";
            txtParamEdit.Text = "";
            lblParamName.Focus();
        }
        /// <summary>
        /// Keys 3–6 match a case but do nothing, so pressing them only updates SelectedButton.
        /// </summary>
        private int MenuTraceButton(int SelectedParameter)
        {
            this.SelectedButton = SelectedParameter;
            switch (SelectedParameter)
            {
                case 1:
                    LoadMenuFormat(1);
                    break;
                case 2:
                    LoadMenuScale(1);
                    break;
                case 3:
                    break;
                case 4:
                    break;
                case 5:
                    break;
                case 6:
                    break;
                default:
                    break;
            }

            return 0;
        }

        /// <summary>
        /// Maps the units enum to its label. Any value other than dBm or mWatt also shows "dBm".
        /// </summary>
        private string GetFormatName(TracePwrUnits traceFormat)
        {
            string name = "";
            switch (traceFormat)
            {
                case TracePwrUnits.dBm:
                    name = "dBm";
                    break;
                case TracePwrUnits.mWatt:
                    name = "mW";
                    break;
                default:
                    name = "dBm";
                    break;
            }
            return name;
        }
        /// <summary>
        /// Unit page: key 1 chooses dBm, key 2 chooses mW and key 6 goes back to the trace menu.
        /// </summary>
        private void LoadMenuFormat(int SelectedParameter)
        {
            labelMM.Text = "FORMAT";
            DimmedButton(0);
            this.CurrentMenu = new Menu(GetFormatName(TracePwrUnits.dBm),
                                         "",
                                         GetFormatName(TracePwrUnits.mWatt),
                                         "", "", "", "", "", "", "",
                                         "- Back -", "",
                                         MenuFormatButton,
                                         MenuFormatButton,
                                         MenuFormatButton,
                                         MenuFormatButton,
                                         MenuFormatButton,
                                         MenuFormatButton,
                                        Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull);
            this.SelectedMenu = MenuList.FORMAT;
            this.LoadMenu(this.CurrentMenu);
            ClearButtonUnderline();
            lblParamName.Text = "";
            txtParamEdit.Text = "";
            lblParamName.Focus();
        }
        /// <summary>
        /// After choosing a unit, the trace button text and the plot are rebuilt. When the
        /// Mini-Circuits meter is active, the power-meter thread state is set to
        /// SetPowerMeterParameter. SelectedButton is not updated by this handler.
        /// </summary>
        private int MenuFormatButton(int SelectedParameter)
        {
            switch (SelectedParameter)
            {
                case 1:
                    SetButtonUnderline(SelectedParameter);
                    // Index 0 of GetTraceFormat is passed for dBm here and index 1 for mW in case
                    // 2.
                    TracePwrUnitsVector = GetTraceFormat(0);
                    UpdateTraceButtonText();
                    InitPlot();

                    if (PMselect == MINICIRCUIT)
                    {
                        PMThreadCurrentStatus = PMThreadStatus.SetPowerMeterParameter;
                    }
                    
                    break;
                case 2:
                    SetButtonUnderline(SelectedParameter);
                    TracePwrUnitsVector = GetTraceFormat(1);
                    UpdateTraceButtonText();
                    InitPlot();

                    if (PMselect == MINICIRCUIT)
                    {
                        PMThreadCurrentStatus = PMThreadStatus.SetPowerMeterParameter;
                    }
                    
                    break;
                // Going back also resets the points-per-division default and redraws the plot, so
                // the scale fits the unit that was chosen.
                case 6:
                    LoadMenuTrace(0);
                    UpdateTraceButtonText();
                    SetPointPerDivDefaultValue();
                    InitPlot();
                    break;
                default:
                    break;
            }

            // These checks run after the switch for every key, including back and unhandled keys,
            // so the Y label and marker format always match TracePwrUnitsVector. dBm is paired
            // with LOG_MAG and mW with PHASE.
            if (TracePwrUnitsVector == TracePwrUnits.dBm)
            {
                AssignTraceMkYlabel("dBm", Marker.FormatTypeEnum.LOG_MAG);
            }

            if (TracePwrUnitsVector == TracePwrUnits.mWatt)
            {
                AssignTraceMkYlabel("mW", Marker.FormatTypeEnum.PHASE);
            }

            return 0;
        }

        /// <summary>
        /// Scale page: keys 1–3 edit reference level, reference position and scale, key 4 runs
        /// autoscale, key 5 restores defaults and key 6 goes back. The page then calls
        /// MenuScaleButton with SelectedParameter, so the matching entry is opened for editing at
        /// once (LoadMenuTrace passes 1, Reference Level).
        /// </summary>
        private void LoadMenuScale(int SelectedParameter)
        {
            labelMM.Text = "SCALE";
            DimmedButton(0);
            this.CurrentMenu = new Menu("Ref. Level", FormatRefLevel(),
                                         "Ref. Position", FormatRefPos(),
                                         "Scale", FormatScaleString(),
                                         "Autoscale", "", "Default",
                                         "", "- Back -", "",
                                         MenuScaleButton,
                                         MenuScaleButton,
                                         MenuScaleButton,
                                         MenuScaleButton,
                                         MenuScaleButton,
                                         MenuScaleButton,
                                         Fnull, Fnull, Fnull, Fnull, Fnull, ScaleParamUp, ScaleParamDown, Fnull, Fnull, Fnull);
            this.SelectedMenu = MenuList.SCALE;
            this.LoadMenu(this.CurrentMenu);
            MenuScaleButton(SelectedParameter);
        }
        /// <summary>
        /// Keys 1–3 show the current value and route Enter and the knob to that parameter's setter.
        /// The values are read from arrays indexed by GetTraceMeasId(TracePwrUnitsVector), so dBm
        /// and mW keep separate scale settings.
        /// </summary>
        private int MenuScaleButton(int SelectedParameter)
        {
            this.SelectedButton = SelectedParameter;
            this.ActiveControl = txtParamEdit;
            int pMeasID;
            switch (SelectedParameter)
            {
                case 1:
                    lblParamName.Text = string.Format("Ref. Level {0}", FormatRefLevelUnit());
                    // "##0.#" shows at most one decimal and drops a trailing zero. For example,
                    // -20.0 shows as "-20" and 5.25 as "5.3" (exact rounding of a binary double
                    // can vary).
                    txtParamEdit.Text = RefLevel[GetTraceMeasId(TracePwrUnitsVector)].UiVal.ToString("##0.#");
                    CurrentMenu.EnterFunction = SetRefLevel;
                    CurrentMenu.KnobFunction = SetRefLevelIncr;
                    SetButtonUnderline(SelectedParameter);
                    break;
                case 2:
                    pMeasID = GetTraceMeasId(TracePwrUnitsVector);
                    lblParamName.Text = "Ref. Position";
                    txtParamEdit.Text = RefPosition[pMeasID].UiVal.ToString("##0.0");
                    CurrentMenu.EnterFunction = SetRefPosition;
                    CurrentMenu.KnobFunction = SetRefPosIncr;
                    SetButtonUnderline(SelectedParameter);
                    break;
                case 3:
                    lblParamName.Text = string.Format("Scale {0}", FormatScaleUnit());
                    txtParamEdit.Text = PointPerDiv[GetTraceMeasId(TracePwrUnitsVector)].UiVal.ToString("##0.#");
                    CurrentMenu.EnterFunction = SetPointPerDiv;
                    CurrentMenu.KnobFunction = SetPointPerDivIncr;
                    SetButtonUnderline(SelectedParameter);
                    break;
                case 4:
                    lblParamName.Text = "Autoscale";
                    txtParamEdit.Text = "";
                    // Autoscale needs no typed value, so Enter and the knob are disconnected
                    // before it runs.
                    CurrentMenu.EnterFunction = Fnull;
                    CurrentMenu.KnobFunction = Fnull;
                    SetAutoscale();
                    // Reloading with 1 re-enters this method with key 1. That inner call does not
                    // call LoadMenuScale, so the recursion stops after one level and leaves
                    // Reference Level ready to edit.
                    LoadMenuScale(1);
                    InitPlot();
                    break;
                case 5:
                    // All three scale values are reset to their defaults before the page reload
                    // shows them and InitPlot redraws.
                    SetRefLevelDefaultValue();
                    SetRefPositionDefaultValue();
                    SetPointPerDivDefaultValue();
                    LoadMenuScale(1);
                    InitPlot();
                    break;
                case 6:
                    LoadMenuTrace(0);
                    UpdateTraceButtonText();
                    break;
                default:
                    break;
            }
            // Selects the whole value unless part of it is already selected, so typing replaces
            // the shown number.
            if (txtParamEdit.SelectionLength == 0)
            {
                txtParamEdit.SelectAll();
            }
            return 0;
        }
        #endregion


        #region Setup Menu
        /// <summary>
        /// Opens the modal port chooser, starting from SN_USBPM and the current SerialPortName. On
        /// OK it stores the chosen port, restarts the power-meter thread from Init and saves the
        /// settings file. The dialog is disposed whatever the result, and the setup page is then
        /// reloaded.
        /// </summary>
        private void OpenSerialPortSelectionForm()
        {
            // changingCOM is set before the dialog opens and cleared only when the dialog returns
            // OK.
            changingCOM = true;
            SetButtonUnderline(3);
            SelectPort SP = new SelectPort(SN_USBPM, SerialPortName);
            if (SP.ShowDialog() == DialogResult.OK)
            {
                SerialPortName = SP.ComPortName;
                PMThreadCurrentStatus = PMThreadStatus.Init;
                SwSettingsSave(SettingFilePath);
                changingCOM = false; 
            }
            SP.Dispose();
           // With -1, MenuSetupButton matches no case, so the setup page is redrawn without
           // starting any key action.
           LoadMenuSetup(-1);

        }

        /// <summary>
        /// "On" when typePM is the selected meter type, "Off" otherwise. This gives the value text
        /// of the two meter-choice keys.
        /// </summary>
        private string PMenabled(int typePM)
        {
            string pEnString;
            if (PMselect == typePM)
            {
                pEnString = "On";
            }
            else
            {
                pEnString = "Off";
            }
            return pEnString;
        }
        private string PMserial()
        {
            if (PMselect == MINICIRCUIT)
            {
                return "";
            }
            else
            {
                return "Serial Port";
            }
        }
        /// <summary>
        /// The port name is hidden when the Mini-Circuits meter is selected or when
        /// NumberDeviceUSBPM is 0.
        /// </summary>
        private string PMserialport()
        {
            if (PMselect == MINICIRCUIT)
            {
                return "";
            }
            else
            {
                if (NumberDeviceUSBPM == 0)
                {
                    return "";
                }
                else
                {
                    return SerialPortName;
                }

            }
        }
        /// <summary>
        /// Inserts UIRefreshTime into STR_FMT__PERIODSAMPLE with group separators and no decimals.
        /// For example, 1500 gives "1,500" with a comma-separated culture.
        /// </summary>
        private string FormatUIRefreshTime()
        {
            string formattedString = "";
            formattedString = string.Format(STR_FMT__PERIODSAMPLE, UIRefreshTime.ToString("###,##0"));
            return formattedString;
        }

        /// <summary>
        /// Setup page 1: key 1 picks the Mini-Circuits meter and key 2 the USB power meter. Key 3
        /// chooses the serial port, key 5 edits the UI refresh time and key 6 goes to page 2. The
        /// labels depend on PMselect, so callers set PMselect before calling this.
        /// </summary>
        private void LoadMenuSetup(int SelectedParameter)
        {
            labelMM.Text = "SETUP";
            DimmedButton(0);
            this.CurrentMenu = new Menu(
                                        "Mini-Circuits PM", PMenabled(MINICIRCUIT), DeviceInfoHw.Company + " PM",PMenabled(USB_POWERMETER),
                                        PMserial(), PMserialport(),
                                        "", "", "UI Refresh time", FormatUIRefreshTime(),
                                        "Setup", "1/3",
                                         MenuSetupButton,
                                         MenuSetupButton,
                                         MenuSetupButton,
                                         MenuSetupButton,
                                         MenuSetupButton,
                                         MenuSetupButton,
                                        Fnull, Fnull, Fnull, Fnull, Fnull, SetupParamUp, SetupParamDown, Fnull, Fnull, Fnull);
            this.SelectedMenu = MenuList.SETUP;
            this.LoadMenu(this.CurrentMenu);
            // Callers here pass 0 or -1, which match no case in MenuSetupButton. The call then
            // only records SelectedButton and does not loop back into LoadMenuSetup.
            MenuSetupButton(SelectedParameter);
        }
        private int MenuSetupButton(int btn)
        {
            this.SelectedButton = btn;

            switch (btn)
            {
                case 1:
                    // PMselect changes before LoadMenuSetup(0) so the page shows the new On/Off
                    // values. The serial link and timer2 are stopped because the Mini-Circuits
                    // path does not use them.
                    PMselect = MINICIRCUIT;
                    this.StopCOM();
                    this.timer2.Enabled = false;
                    LoadMenuSetup(0);

                    // The plotter's stop-time and points-per-division texts are cleared so none of
                    // the USB meter's values stay on screen.
                    plotterPM.stopTimeString = "";
                    plotterPM.PointDivString = "";
                                      
                    // Setting the thread state to Init makes the power-meter thread start again
                    // for the newly chosen meter.
                    PMThreadCurrentStatus = PMThreadStatus.Init;

                    break;
                case 2:
                    // Turns timer2 back on and recalculates the sampling period before the thread
                    // restarts from Init.
                    PMselect = USB_POWERMETER;
                                       
                    LoadMenuSetup(0);
                    timer2.Enabled = true;
                    CalculatePeriodSampling();
                    PMThreadCurrentStatus = PMThreadStatus.Init;
                    break;
                case 3:
                    // The port chooser is offered only for the USB power meter, and key 3 is blank
                    // on the Mini-Circuits page.
                    if (PMselect == USB_POWERMETER)
                    {
                        OpenSerialPortSelectionForm();
                    }
                    break;
                case 5:
                    lblParamName.Text = "UI Refr. Time";
                    txtParamEdit.Text = FormatUIRefreshTime();
                    // Only Enter is routed to SetUITime here, so the knob keeps whatever handler
                    // was set before.
                    CurrentMenu.EnterFunction = SetUITime;
                    txtParamEdit.SelectAll();
                    SetButtonUnderline(btn);
                    break;
                case 6:
                    LoadMenuSetup2(0);
                    break;
                default:
                    break;
            }
            return 0;
        }
        /// <summary>
        /// Gives "Sampling Setting" as a key label only when the USB power meter is selected,
        /// otherwise an empty string so the key shows blank.
        /// </summary>
        private string SamplingConfig()
        {
            string st = "";
            if (PMselect == USB_POWERMETER)
            {
                st = "Sampling Setting";
            }
            return st;
        }
        /// <summary>
        /// For the USB power meter, par 0 gives "Trigger Setting" and any other value "Mode
        /// Single/Normal". Other meters get an empty label.
        /// </summary>
        private string TrigConfig(int par)
        {
            string st = "";
            if (PMselect == USB_POWERMETER)
            {
                if (par == 0)
                {
                    st = "Trigger Setting";
                }
                else
                {
                    st = "Mode Single/Normal";
                }
            }
            return st;
        }
        
        #endregion

    }
}
