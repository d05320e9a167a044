/*
 * Builds the soft-key menus that drive marker and trace settings for the selected trace, and turns
 * the per-trace arrays into status bit masks. Each LoadMenu* method builds a Menu from six
 * label/sub-label pairs, six button handlers and ten further delegates. It then stores CurrentMenu
 * and SelectedMenu, calls LoadMenu and resets the underline and edit fields. Each button handler
 * gets a button number from 1 to 6 and changes shared state: TraceMeasVector, TraceFormatVector,
 * TraceStateVector, TraceDisplayModeVector, TraceAdvOptionVector, or markers[trace, marker]. That
 * state is indexed by TraceSelected - 1 and SelectedMarker - 1, both of which are 1-based. The
 * handler usually reloads a menu afterwards so the labels it computes show the new state. The
 * three marker pages link 1 to 2 to 3 and back to 1 through button 6, and the single-marker,
 * layout, display-mode and measure menus return to their parent the same way.
 */
using System;
using System.Windows.Forms;

using System.Runtime.InteropServices;	

namespace VECTOR  
{
    public partial class VnaForm
    {
        /// <summary>
        /// Returns the S-parameter name shown under the Measure button; any TraceMeas value other
        /// than the four S-parameters gives "---".
        /// </summary>
        private string GetCurrentMeasure(int selectedTrace)
        {
            string strCurrentMeasure = "";

            switch (TraceMeasVector[selectedTrace])
            {
                case TraceMeas.S11:
                    strCurrentMeasure = "S11";
                    break;

                case TraceMeas.S21:
                    strCurrentMeasure = "S21";
                    break;

                case TraceMeas.S12:
                    strCurrentMeasure = "S12";
                    break;

                case TraceMeas.S22:
                    strCurrentMeasure = "S22";
                    break;
                default:
                    strCurrentMeasure = "---";
                    break;
            }
            return strCurrentMeasure;
        }

        /// <summary>
        /// Delegates to GetFormatName, so the sub-label under the Format button is whatever that
        /// method returns for the trace's TraceFormat.
        /// </summary>
        private string GetCurrentFormat(int selectedTrace)
        {
            string strCf = "";

            strCf = GetFormatName(TraceFormatVector[selectedTrace]);
            return strCf;
        }

        /// <summary>
        /// Gives the label for trace-menu button 6, which names the action the button will take
        /// rather than the current state. A visible (ON) trace reads "Hide", and every other state
        /// reads "Show".
        /// </summary>
        private string HideShow_TraceMenuItem(int traceIndex)
        {
            string strTrace = "";

            if (TraceStateVector[traceIndex] == TraceState.ON)
            { strTrace = "Hide"; }
            else
            { strTrace = "Show"; }

            return strTrace;
        }

        /// <summary>
        /// Text shown under the Display Mode button; a TraceDisplayMode value not matched below
        /// leaves the empty string.
        /// </summary>
        private string GetDisplayModeDescr(int traceIdx)
        {    
            string description = "";
            switch (TraceDisplayModeVector[traceIdx])
            {
                case TraceDisplayMode.Data  :
                    description= "Data";
                    break;
                case TraceDisplayMode.DataAndReference  :
                    description= "Data & Ref.";
                    break;
                case TraceDisplayMode.DataMinusReference :
                    description= "Data - Ref.";
                    break;
                case TraceDisplayMode.Reference :
                    description= "Reference";
                    break;
            }
            return description;
        }

        /// <summary>
        /// Snapshots the current data trace into the reference slot with the same length, building
        /// new BasicCplx entries. Later changes made through YdataList entries therefore do not
        /// reach the reference. YdataList[TraceIdx] must not be null, because its Length sizes the
        /// new array.
        /// </summary>
        private void SaveDataToReferenceTrace( int TraceIdx)
        {
            plotter1.YrefList[TraceIdx] = new BasicCplx[plotter1.YdataList[TraceIdx].Length];
            for (int i = 0; i < plotter1.YdataList[TraceIdx].Length; i++)
            {
                // Each reference point is created fresh and then filled, rather than sharing the
                // data-point object.
                plotter1.YrefList[TraceIdx][i] = new BasicCplx(0.0, 0.0);
                plotter1.YrefList[TraceIdx][i].Real = plotter1.YdataList[TraceIdx][i].Real;
                plotter1.YrefList[TraceIdx][i].Imag = plotter1.YdataList[TraceIdx][i].Imag;
            }
        }

        /// <summary>
        /// Setting the slot to null drops the reference for this trace; anything that reads
        /// YrefList must cope with null.
        /// </summary>
        private void ResetReferenceTrace(int TraceIdx)
        {
            plotter1.YrefList[TraceIdx] = null;
        }

        #region MenuMarkerNormal_1

        /// <summary>
        /// First marker page, covering markers 1 to 4 of the selected trace; each icon text comes
        /// from GetMarkerState for marker indices 0 to 3. The trailing delegates attach
        /// marker-frequency editing (SetMkFreqIncr, SetMkFreq, MkFreqUp, MkFreqDown) to the
        /// non-button slots, with Fnull in the rest.
        /// </summary>
        private void LoadMenuNormalMarker_1()
        {
            labelMM.Text = "MARKER";
            DimmedButton(0);
            CurrentMenu = new Menu(
                "Marker 1", GetMarkerState(TraceSelected - 1, 0),
                "Marker 2", GetMarkerState(TraceSelected - 1, 1),
                "Marker 3", GetMarkerState(TraceSelected - 1, 2),
                "Marker 4", GetMarkerState(TraceSelected - 1, 3),
                "Edit", "",
                "- Marker -", "1/3",
                MenuMarkerNormal_Button_1,
                MenuMarkerNormal_Button_1,
                MenuMarkerNormal_Button_1,
                MenuMarkerNormal_Button_1,
                MenuMarkerNormal_Button_1,
                MenuMarkerNormal_Button_1,
                SetMkFreqIncr,
                Fnull,
                SetMkFreq,
                Fnull,
                Fnull,
                MkFreqUp,
                MkFreqDown,
                Fnull,
                Fnull,
                Fnull
            );
            // SelectedMenu has to be set before LoadMenu so the rest of the form can tell which
            // page is showing.
            SelectedMenu = MenuList.MARKER_NORMAL_1;
            LoadMenu(CurrentMenu);
            // Resyncs SelectedMarker from the marker state. GetSelectedMarker returns a 0-based
            // index, so + 1 converts it to the 1-based numbering used everywhere here. With no
            // marker enabled the edit box is cleared rather than showing a stale frequency.
            if (AtLeastOneMarkerEnabled(TraceSelected - 1) == true)
            {
                SelectedMarker = GetSelectedMarker(TraceSelected - 1) + 1;
                DisplaySelMarkerFreq();
            }
            else
            {
                txtParamEdit.Text = "";
            }
            ClearButtonUnderline();
            // Focus goes to the label first and then ActiveControl moves it to txtParamEdit, so
            // typing lands in the edit box.
            lblParamName.Focus();
            ActiveControl = txtParamEdit;
        }

        /// <summary>
        /// Handler for all six buttons on marker page 1. Buttons 1 to 4 pick markers 1 to 4, button
        /// 5 opens the single-marker menu for SelectedMarker, and button 6 moves to page 2. It
        /// always returns 0.
        /// </summary>
        private int MenuMarkerNormal_Button_1(int btn)
        {
            SelectedButton = btn;

            switch (btn)
            {
                case 1: // Markers 1..4
                case 2:
                case 3:
                case 4:
                    {
                        // Marker selection is ignored while the trace is OFF, so hidden traces
                        // keep their marker state unchanged.
                        if (TraceStateVector[TraceSelected - 1] != TraceState.OFF)
                        {
                            SelectedMarker = btn;
                            // UpdateMarkersState receives the 0-based marker index, so button 3
                            // passes index 2.
                            UpdateMarkersState(TraceSelected - 1, SelectedMarker - 1);
                            // The page is rebuilt so the marker icons reflect the new state. The
                            // rebuild resets SelectedMarker from GetSelectedMarker, which means
                            // the value from the line above survives only if that call agrees.
                            LoadMenuNormalMarker_1();
                            lblParamName.Text = "";
                            // Both fields are cleared before DisplaySelMarkerFreq refills them for
                            // the newly chosen marker.
                            txtParamEdit.Text = "";
                            DisplaySelMarkerFreq();
                            ActiveControl = txtParamEdit;
                        }
                    }
                    break;

                case 5:
                    LoadMenuSingleMarker(SelectedMarker);
                    DisplaySelMarkerFreq();
                    break;

                case 6:
                    LoadMenuNormalMarker_2();
                    break;
            }
            return 0;
        }
        #endregion

		#region debug
		/// <summary>
		/// Shows the Enabled and Selected flags of all eight markers of the selected trace in a
		/// message box, one line per marker index 0 to 7, separated by "\n\r".
		/// </summary>
		private void debugFunction()
		{
			string strOutput = "";
			for (int i=0; i<8; i++)
			{
				strOutput += i + ": ";
				strOutput += "enabled:"+ markers[TraceSelected-1,i].Enabled;
				strOutput += " selected:"+ markers[TraceSelected-1,i].Selected;
				strOutput +="\n\r";
			}
			MessageBox.Show(strOutput);
		}
		#endregion

        #region MenuMarkerNormal_2

        /// <summary>
        /// Second marker page, identical in layout to page 1 but for markers 5 to 8 (indices 4 to
        /// 7), with page indicator "2/3".
        /// </summary>
        private void LoadMenuNormalMarker_2()
        {
            labelMM.Text = "MARKER";
            DimmedButton(0);
            CurrentMenu = new Menu(
                "Marker 5", GetMarkerState(TraceSelected - 1, 4), //Voce di menu  - Testo di menu icona
                "Marker 6", GetMarkerState(TraceSelected - 1, 5),
                "Marker 7", GetMarkerState(TraceSelected - 1, 6),
                "Marker 8", GetMarkerState(TraceSelected - 1, 7),
                "Edit", "",
                "- Marker -", "2/3",
                MenuMarkerNormal_Button_2,
                MenuMarkerNormal_Button_2,
                MenuMarkerNormal_Button_2,
                MenuMarkerNormal_Button_2,
                MenuMarkerNormal_Button_2,
                MenuMarkerNormal_Button_2,
                SetMkFreqIncr,
                Fnull,
                SetMkFreq,
                Fnull,
                Fnull,
                MkFreqUp,
                MkFreqDown,
                Fnull,
                Fnull,
                Fnull
            );
            // Page 2 has its own SelectedMenu value so the form can tell it apart from page 1.
            SelectedMenu = MenuList.MARKER_NORMAL_2;
            LoadMenu(CurrentMenu);
            if (AtLeastOneMarkerEnabled(TraceSelected - 1) == true)
            {
                SelectedMarker = GetSelectedMarker(TraceSelected - 1) + 1;
                DisplaySelMarkerFreq();
            }
            else
            {
                txtParamEdit.Text = "";
            }
            ClearButtonUnderline();
            lblParamName.Focus();
            ActiveControl = txtParamEdit;
        }

        /// <summary>
        /// Same as MenuMarkerNormal_Button_1 except for the offset on buttons 1 to 4 and button 6
        /// leading to page 3.
        /// </summary>
        private int MenuMarkerNormal_Button_2(int btn)
        {
            SelectedButton = btn;

            switch (btn)
            {
                case 1: // Button1Text_ 5th marker
                case 2:
                case 3:
                case 4:
                    {
                        if (TraceStateVector[TraceSelected - 1] != TraceState.OFF)
                        {
                            // The + 4 offset maps page-2 buttons onto markers 5 to 8: button 3
                            // becomes SelectedMarker 7, which is marker index 6.
                            SelectedMarker = btn + 4;
                            UpdateMarkersState(TraceSelected - 1, SelectedMarker - 1);
                            LoadMenuNormalMarker_2();
                            lblParamName.Text = "";
                            txtParamEdit.Text = "";
                            DisplaySelMarkerFreq();
                            ActiveControl = txtParamEdit;
                        }
                    }
                    break;

                case 5:
                    LoadMenuSingleMarker(SelectedMarker);
                    DisplaySelMarkerFreq();
                    break;

                case 6:
                    LoadMenuNormalMarker_3();
                    break;
            }
            return 0;
        }

        #endregion

        #region MenuMarkerNormal_3

        /// <summary>
        /// Third marker page with layout, coupling and all-off actions. Every non-button slot is
        /// Fnull here, so frequency editing is not attached while this page is shown.
        /// </summary>
        private void LoadMenuNormalMarker_3()
        {
            labelMM.Text = "MARKER";
            DimmedButton(0);
            CurrentMenu = new Menu(
                "Marker Layout", "",
                "Markers Coupled", GetCoupledMksState(),
                "All Off", "",
                "", "",
                "", "",
                "- Marker -", "3/3",
                MenuMarkerMain_Button,
                MenuMarkerMain_Button,
                MenuMarkerMain_Button,
                MenuMarkerMain_Button,
                MenuMarkerMain_Button,
                MenuMarkerMain_Button,
                Fnull,
                Fnull,
                Fnull,
                Fnull,
                Fnull,
                Fnull,
                Fnull,
                Fnull,
                Fnull,
                Fnull
            );
            SelectedMenu = MenuList.MARKER_MAIN;
            LoadMenu(CurrentMenu);
            ClearButtonUnderline();
            // Unlike pages 1 and 2, the underline is cleared before the marker resync, and focus
            // is not moved to txtParamEdit.
            if (AtLeastOneMarkerEnabled(TraceSelected - 1) == true)
            {
                SelectedMarker = GetSelectedMarker(TraceSelected - 1) + 1;
                DisplaySelMarkerFreq();
            }
            else
            {
                txtParamEdit.Text = "";
            }
            lblParamName.Focus();
        }

        /// <summary>
        /// Button handler for marker page 3; buttons 4 and 5 fall through the switch and only
        /// record SelectedButton.
        /// </summary>
        private int MenuMarkerMain_Button(int btn)
        {
            SelectedButton = btn;

            switch (btn)
            {
                case 1: //Button1Text_
                    LoadMenuMkLayout1(0);
                    break;

                case 2: //Button1Text_
                    ActiveControl = txtParamEdit;

                    // Toggles between 0 and 1; any other stored value is also switched to 0.
                    if (CoupledMarkers.UiVal == 0)
                    {
                        CoupledMarkers.UiVal = 1;
                    }
                    else CoupledMarkers.UiVal = 0;

                    lblParamName.Text = "Markers coupled";
                    txtParamEdit.Text = GetCoupledMksState();
                    // Updates only button 2's sub-label in place instead of reloading the page,
                    // which keeps the underline that SetButtonUnderline sets below.
                    btn2.Text2 = GetCoupledMksState();

                    // The entry, knob and arrow handlers are replaced with Fnull while the
                    // coupling setting is displayed.
                    CurrentMenu.EnterFunction = Fnull;
                    CurrentMenu.KnobFunction = Fnull;
                    CurrentMenu.UpArrFunction = Fnull;
                    CurrentMenu.DownArrFunction = Fnull;

                    SetButtonUnderline(SelectedButton);

                    break;

                case 3: //Button1Text_
                    // AllMkOff acts on the selected trace only; the edit fields are cleared
                    // because no marker frequency remains to show.
                    AllMkOff(TraceSelected - 1);
                    lblParamName.Text = "";
                    txtParamEdit.Text = "";
                    break;

                case 6:
                    // Button 6 wraps back to page 1, closing the 1 to 2 to 3 cycle.
                    LoadMenuNormalMarker_1();
                    break;
            }
            return 0;
        }

        #endregion

        /// <summary>
        /// Only a UiVal of exactly 1 reads as on (STR_MARKER_ON); 0 or any other value shows "OFF".
        /// </summary>
        private string GetCoupledMksState()
        {
            if(CoupledMarkers.UiVal != 1)
                return "OFF";
            else
                return STR_MARKER_ON;
        }

        /// <summary>
        /// Joins the text and number without a space, so 3 gives "Marker3".
        /// </summary>
        private string GetMKName(int SelectedParameter)
        {
            string MKName = "";

            MKName = "Marker" + SelectedParameter.ToString();

            return MKName;
        }

        /// <summary>
        /// Takes a 0-based marker index: index 0 (marker 1) returns "", leaving button 1 of its
        /// single-marker menu unlabelled, and any other index returns "Delta".
        /// </summary>
        private string GetDeltaEn(int SelectedParameter)
        {
            string DeltaEn = "";

            if (SelectedParameter != 0)
                DeltaEn = "Delta";

            return DeltaEn;
        }

        #region MenuMarkerSingle

        /// <summary>
        /// Opens the per-marker menu and stores the 1-based marker number in SelectedMarker.
        /// Buttons 1 to 3 show the Delta, Max/Min and Track settings of markers[TraceSelected - 1,
        /// SelectedMarker - 1]. The non-button slots attach MKnext, SetMkFreq, MKnextUp and
        /// MKnextDown.
        /// </summary>
        private void LoadMenuSingleMarker(int SelectedParameter)
        {
            SelectedMarker = SelectedParameter;
            // The title carries the number without a space, e.g. "MARKER5".
            labelMM.Text = "MARKER" + SelectedMarker.ToString();
            DimmedButton(0);
            CurrentMenu = new Menu(
                GetDeltaEn(SelectedMarker - 1), GetDeltaState(TraceSelected - 1, SelectedMarker - 1),
                "Max/Min", GetMaxMinState(TraceSelected - 1, SelectedMarker - 1),
                "Track", GetTrackState(TraceSelected - 1, SelectedMarker - 1),
                "", "",
                "", "",
                "- Back -", "",
                MenuMarkerSingle_Button,
                MenuMarkerSingle_Button,
                MenuMarkerSingle_Button,
                MenuMarkerSingle_Button,
                MenuMarkerSingle_Button,
                MenuMarkerSingle_Button,
                MKnext,
                Fnull,
                SetMkFreq,
                Fnull,
                Fnull,
                MKnextUp,
                MKnextDown,
                Fnull,
                Fnull,
                Fnull
                );
            // This menu reuses MARKER_NORMAL_2 as its SelectedMenu value whichever marker is open.
            SelectedMenu = MenuList.MARKER_NORMAL_2;
            LoadMenu(CurrentMenu);
            DisplaySelMarkerFreq();
            ClearButtonUnderline();
            lblParamName.Focus();
            ActiveControl = txtParamEdit;
        }

        /// <summary>
        /// Handler for the single-marker menu. Each toggle writes straight into the markers array
        /// and then reloads this menu so the button sub-labels are recomputed. Button 6 returns to
        /// the marker page that holds SelectedMarker.
        /// </summary>
        private int MenuMarkerSingle_Button(int btn)
        {
            SelectedButton = btn;

            switch (btn)
            {
                case 1:
                    // Each case runs only when SelectedMarker is positive, since SelectedMarker -
                    // 1 must be a valid marker index.
                    if (SelectedMarker > 0)
                    {
                        if (markers[TraceSelected - 1, SelectedMarker - 1].DeltaEnable == true)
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
                    if (SelectedMarker > 0)
                    {
                        // MaxMinEnable cycles 0 (Off), 1 (Min), 2 (Max), then back to 0. From 2,
                        // the increment gives 3, which is reset to 0 and runs no search. From 0 it
                        // becomes 1 and the minimum search runs at once.
                        markers[TraceSelected - 1, SelectedMarker - 1].MaxMinEnable += 1;
                        if (markers[TraceSelected - 1, SelectedMarker - 1].MaxMinEnable > 2)
                        {
                            markers[TraceSelected - 1, SelectedMarker - 1].MaxMinEnable = 0;
                        }
                        if (markers[TraceSelected - 1, SelectedMarker - 1].MaxMinEnable == 1)
                        {
                            FindMinMK(TraceSelected - 1, SelectedMarker - 1);
                        }
                        if (markers[TraceSelected - 1, SelectedMarker - 1].MaxMinEnable == 2)
                        {
                            FindMaxMK(TraceSelected - 1, SelectedMarker - 1);
                        }
                        LoadMenuSingleMarker(SelectedMarker);
                    }
                    break;

                case 3:
                    if (SelectedMarker > 0)
                    {
                        if (markers[TraceSelected - 1, SelectedMarker - 1].TrackEnable == true)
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

                case 6:
                    // Markers 1 to 4 live on page 1 and markers 5 to 8 on page 2, so marker 4
                    // returns to page 1 and marker 5 to page 2.
                    if (SelectedMarker < 5)
                    {
                        LoadMenuNormalMarker_1();
                    }
                    else
                    {
                        LoadMenuNormalMarker_2();
                    }
                    // LoadMenuNormalMarker_1 and _2 already clear the underline; this call repeats
                    // it after the page switch.
                    ClearButtonUnderline();
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Moves the marker to the lowest real part of the trace data. The search is seeded with
        /// point 0, so the trace needs at least one point. The comparison is strict, so the first
        /// of several equal minima wins. For Real values 3, -2, 5, -2 the result is index 1.
        /// </summary>
        public void FindMinMK(int trace, int MKselect)
        {
            double minVal = 0;
            int minIdx = 0;
            minVal = plotter1.YdataList[trace][0].Real;
            for (int i = 0; i < plotter1.YdataList[trace].Length; i++)
            {
                if (plotter1.YdataList[trace][i].Real < minVal)
                {
                    minVal = plotter1.YdataList[trace][i].Real;
                    minIdx = i;
                }
            }
            // The point index is reused to index FreqTable, so the two must line up point for
            // point. The frequency is scaled by 1E-06, so an entry of 2,400,000,000 becomes an
            // AbscissaValue of 2400.
            markers[trace, MKselect].AbscissaValue = Convert.ToDouble(FreqTable[minIdx]) * 1E-06;
        }

        /// <summary>
        /// Mirror of FindMinMK using the largest real part: seeded with point 0, with the first of
        /// equal maxima kept. It gives the same FreqTable lookup and the same 1E-06 scaling.
        /// </summary>
        public void FindMaxMK(int trace, int MKselect)
        {
            double maxVal = 0;
            int maxIdx = 0;
            maxVal = plotter1.YdataList[trace][0].Real;
            for (int i = 0; i < plotter1.YdataList[trace].Length; i++)
            {
                if (plotter1.YdataList[trace][i].Real > maxVal)
                {
                    maxVal = plotter1.YdataList[trace][i].Real;
                    maxIdx = i;
                }
            }
            markers[trace, MKselect].AbscissaValue = Convert.ToDouble(FreqTable[maxIdx]) * 1E-06;
        }
        #endregion

        /// <summary>
        /// Marker index 0 gets an empty state to match its blank Delta label from GetDeltaEn; other
        /// markers read "On" or "Off" from DeltaEnable.
        /// </summary>
        private string GetDeltaState(int trace, int mk)
        {
            string DeltaState;

            if (mk == 0)
            {
                DeltaState = "";
            }
            else if (markers[trace, mk].DeltaEnable == true)
                DeltaState = "On";
            else
                DeltaState = "Off";

            return DeltaState;
        }

        /// <summary>
        /// 0 reads "Off" and 1 reads "Min"; every other value, 2 included, reads "Max".
        /// </summary>
        private string GetMaxMinState(int trace, int mk)
        {
            string MaxMinState;

            if (markers[trace, mk].MaxMinEnable == 0)
                MaxMinState = "Off";
            else if (markers[trace, mk].MaxMinEnable == 1)
                MaxMinState = "Min";
            else
                MaxMinState = "Max";

            return MaxMinState;
        }

        private string GetTrackState(int trace, int mk)
        {
            string TrackState;

            if (markers[trace, mk].TrackEnable == true)
                TrackState = "On";
            else
                TrackState = "Off";

            return TrackState;
        }

        #region MenuMkLayout

        /// <summary>
        /// First layout page, covering single-column marker placement in the four corners. The
        /// buttons carry images instead of text, set by SetButtonImages for buttons 1 to 4. Button
        /// 5 pages to layout 2 and button 6 goes back to marker page 3.
        /// </summary>
        private void LoadMenuMkLayout1(int SelectedParameter)
        {
            labelMM.Text = "MK LAYOUT";
            DimmedButton(0);
            CurrentMenu = new Menu(
                "", "",
                "", "",
                "", "",
                "", "",
                "- Layout -", "1/2",
                "- Back -", "",
                MenuMkLayout1Button,
                MenuMkLayout1Button,
                MenuMkLayout1Button,
                MenuMkLayout1Button,
                MenuMkLayout1Button,
                MenuMkLayout1Button,
                Fnull,
                Fnull,
                Fnull,
                Fnull,
                Fnull,
                Fnull,
                Fnull,
                Fnull,
                Fnull,
                Fnull
                );
            // Image keys are given in button order, so button 1 gets "Img1UL" and button 4 gets
            // "Img1DR"; the two empty keys leave buttons 5 and 6 without images.
            CurrentMenu.SetButtonImages("Img1UL", "Img1UR", "Img1DL", "Img1DR", "", "");
            SelectedMenu = MenuList.MKLAYOUT1;
            LoadMenu(CurrentMenu);
            ClearButtonUnderline();
            txtParamEdit.Text = "";
            lblParamName.Text = "";
            lblParamName.Focus();
        }

        /// <summary>
        /// Writes the chosen placement straight to plotter1.MarkerLayout. The menu is not reloaded,
        /// so the layout page stays open for another choice.
        /// </summary>
        private int MenuMkLayout1Button(int SelectedParameter)
        {
            SelectedButton = SelectedParameter;

            switch (SelectedParameter)
            {
                case 1:  //Img1UL

                    plotter1.MarkerLayout = EVRIVEX_FastPlotterControl.MarkerLayouts.OneColumnTopLeft;
                    break;

                case 2:  //Img1UR
                    plotter1.MarkerLayout = EVRIVEX_FastPlotterControl.MarkerLayouts.OneColumnTopRight;
                    break;

                case 3:  //Img1DL
                    plotter1.MarkerLayout = EVRIVEX_FastPlotterControl.MarkerLayouts.OneColumnBottomLeft;
                    break;

                case 4:  //Img1DR
                    plotter1.MarkerLayout = EVRIVEX_FastPlotterControl.MarkerLayouts.OneColumnBottomRight;
                    break;

                case 5:
                    LoadMenuMkLayout2(0);
                    break;

                case 6:
                    LoadMenuNormalMarker_3();
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Second layout page, for two-column placement at the top or bottom. Only buttons 1 and 2
        /// have images, and button 5 pages back to layout 1.
        /// </summary>
        private void LoadMenuMkLayout2(int SelectedParameter)
        {
            labelMM.Text = "MK LAYOUT";
            DimmedButton(0);
            CurrentMenu = new Menu(
                "", "",
                "", "",
                "", "",
                "", "",
                "- Layout -", "2/2",
                "- Back -", "",
                MenuMkLayout2Button,
                MenuMkLayout2Button,
                MenuMkLayout2Button,
                MenuMkLayout2Button,
                MenuMkLayout2Button,
                MenuMkLayout2Button,
                Fnull,
                Fnull,
                Fnull,
                Fnull,
                Fnull,
                Fnull,
                Fnull,
                Fnull,
                Fnull,
                Fnull
                );
            CurrentMenu.SetButtonImages("Img2UP", "Img2DW", "", "", "", "");
            SelectedMenu = MenuList.MKLAYOUT2;
            LoadMenu(CurrentMenu);
            ClearButtonUnderline();
            txtParamEdit.Text = "";
            lblParamName.Text = "";
            lblParamName.Focus();
        }

        /// <summary>
        /// Buttons 3 and 4 have no case and only record SelectedButton.
        /// </summary>
        private int MenuMkLayout2Button(int SelectedParameter)
        {
            SelectedButton = SelectedParameter;

            switch (SelectedParameter)
            {
                case 1:  //Img2UP
                    plotter1.MarkerLayout = EVRIVEX_FastPlotterControl.MarkerLayouts.TwoColumnsTop;
                    break;

                case 2:  //Img2DW
                    plotter1.MarkerLayout = EVRIVEX_FastPlotterControl.MarkerLayouts.TwoColumnsBottom;
                    break;

                case 5:
                    LoadMenuMkLayout1(0);
                    break;

                case 6:
                    LoadMenuNormalMarker_3();
                    break;
            }
            return 0;
        }

        #endregion

        #region MenuTrace

        /// <summary>
        /// Top-level trace menu for the selected trace. Its sub-labels and the text of button 6 are
        /// computed at build time from the trace arrays, which is why handlers that change those
        /// arrays rebuild this menu.
        /// </summary>
        private void LoadMenuTrace(int SelectedParameter)
        {
            labelMM.Text = "TRACE";
            int i = TraceSelected - 1;
            DimmedButton(0);
            CurrentMenu = new Menu(
                "Measure", GetCurrentMeasure(TraceSelected-1), //voce di menu - testo icona sotto menu
                "Format", GetCurrentFormat(TraceSelected-1),
                "Scale", "",
                "Data To Ref", "",
                "Display Mode", GetDisplayModeDescr(i),
                HideShow_TraceMenuItem(i), "",
                MenuTraceButton,
                MenuTraceButton,
                MenuTraceButton,
                MenuTraceButton,
                MenuTraceButton,
                MenuTraceButton,
                Fnull,
                Fnull,
                Fnull,
                Fnull,
                Fnull,
                Fnull,
                Fnull,
                Fnull,
                Fnull,
                Fnull
            );
            SelectedMenu = MenuList.TRACE;
            LoadMenu(CurrentMenu);
            ClearButtonUnderline();
            lblParamName.Text = "";
            txtParamEdit.Text = "";
            lblParamName.Focus();
        }

        /// <summary>
        /// Buttons 1 to 3 and 5 open submenus, button 4 requests a data-to-reference copy, and
        /// button 6 toggles visibility.
        /// </summary>
        private int MenuTraceButton(int SelectedParameter)
        {
            SelectedButton = SelectedParameter;

            switch (SelectedParameter)
            {
                case 1: // //Button1Text_
                    LoadMenuMeasure(0);
                    break;

                case 2: //Button1Text_
                    LoadMenuFormat(0);
                    break;

                case 3:  //Trace_Scale 
                    LoadMenuScale(1);
                    break;

                case 4:  //Trace_DataToRef 
                     // Only raises SaveDataToReferenceFlg; no data is copied in this handler.
                     SaveDataToReferenceFlg = true;
                    break;

                case 5: //Trace_DisplayMode 
                    LoadMenuTraceDisplayMode(0);
                    break;

                case 6: //Show/Hide 

                    // Flips the trace between ON and OFF and calls the matching HideTrace or
                    // ShowTrace.
                    if (TraceStateVector[TraceSelected - 1] == TraceState.ON)
                    {
                        TraceStateVector[TraceSelected - 1] = TraceState.OFF;
                        HideTrace();
                    }
                    else
                    {
                        TraceStateVector[TraceSelected - 1] = TraceState.ON;
                        ShowTrace();
                    }
                    // The menu is rebuilt so button 6 flips between Hide and Show. SetMeasFlag,
                    // SetPlotGridType and InitPlot(false) then re-set measurement and plot for the
                    // new set of visible traces.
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

        /// <summary>
        /// Lists the four display modes and underlines the current one. The buttons map in order to
        /// Data, Reference, DataAndReference and DataMinusReference.
        /// </summary>
        private void LoadMenuTraceDisplayMode(int SelectedParameter)
        {
            labelMM.Text = "DISPLAY MODE";
            int i = TraceSelected - 1;
            DimmedButton(0);
            
            CurrentMenu = new Menu(
                "Data", "",
                "Reference", "",
                "Data & Ref.", "",
                "Data - Ref", "",
                "", "",
                 "- Back -", "",
                MenuTraceDisplayModeButton,
                MenuTraceDisplayModeButton,
                MenuTraceDisplayModeButton,
                MenuTraceDisplayModeButton,
                MenuTraceDisplayModeButton,
                MenuTraceDisplayModeButton,
                Fnull, 
                Fnull,
                Fnull,
                Fnull,
                Fnull,
                Fnull,
                Fnull,
                Fnull,
                Fnull,
                Fnull
            );
            SelectedMenu = MenuList.TRACE;
            LoadMenu(CurrentMenu);
            ClearButtonUnderline();
            // The underline is the enum's numeric value + 1. It lands on the right button only if
            // the enum values follow the button order, Data 0 through DataMinusReference 3; for
            // example, Reference at 1 underlines button 2.
            SetButtonUnderline(Convert.ToInt32(TraceDisplayModeVector[i]) + 1);
            lblParamName.Text = "";
            txtParamEdit.Text = "";
            lblParamName.Focus();
        }

        /// <summary>
        /// Sets the mode for the selected trace and pushes the whole mode array to the plotter. It
        /// then redraws and rebuilds this menu so the underline moves to the new choice.
        /// </summary>
        private int MenuTraceDisplayModeButton(int SelectedParameter)
        {
            SelectedButton = SelectedParameter;
            int i = TraceSelected - 1;

            switch (SelectedParameter)
            {
                case 1:
                    TraceDisplayModeVector[i] = TraceDisplayMode.Data;
                    // Array.Copy copies the first four trace modes, so both arrays must have at
                    // least four elements or it throws; modes of all four traces are re-sent, not
                    // just the one changed.
                    Array.Copy(TraceDisplayModeVector, plotter1.TraceDisplayModeVector,4);
                    plotter1.RedrawGrid();
                    LoadMenuTraceDisplayMode(1);
                    break;

                case 2:
                    TraceDisplayModeVector[i] = TraceDisplayMode.Reference;
                    Array.Copy(TraceDisplayModeVector, plotter1.TraceDisplayModeVector, 4);
                    plotter1.RedrawGrid();
                    LoadMenuTraceDisplayMode(2);
                    break;

                case 3:
                    TraceDisplayModeVector[i] = TraceDisplayMode.DataAndReference;
                    Array.Copy(TraceDisplayModeVector, plotter1.TraceDisplayModeVector, 4);
                    plotter1.RedrawGrid();
                    LoadMenuTraceDisplayMode(3);
                    break;

                case 4:
                    TraceDisplayModeVector[i] = TraceDisplayMode.DataMinusReference;
                    Array.Copy(TraceDisplayModeVector, plotter1.TraceDisplayModeVector, 4);
                    plotter1.RedrawGrid();
                    LoadMenuTraceDisplayMode(4);
                    break;
          
                case 6:
                    LoadMenuTrace(0);
                    break;
            }
            return 0;
        }
        /// <summary>
        /// Builds MeasurementConfig from scratch on each call. With CwDbgFlg false the result is 0.
        /// Otherwise it ORs MEAS_STATUS_MASK_CWDBG with CwStopPointIdx.UiVal shifted into bits 8
        /// and up, so a UiVal of 5 contributes 0x500.
        /// </summary>
        private void UpdateMeasStatus()
		{
            int measurementConfig = 0;

            if (CwDbgFlg != false)
			{
                measurementConfig |= MEAS_STATUS_MASK_CWDBG;
                measurementConfig |= CwStopPointIdx.UiVal << 8;
			}
            MeasurementConfig = measurementConfig;
        }
        /// <summary>
        /// Combines a bit for each S-parameter measured by a visible trace, plus a REF or MEAS bit
        /// for each visible trace's advanced option, into TracesStatus. Hidden traces add nothing,
        /// and duplicate measures simply set the same bit again.
        /// </summary>
        private void UpdateTracesStatus()
        {
            uint tracesMeas = 0;
            
            // The loop bound comes from TraceMeasVector, so TraceStateVector and
            // TraceAdvOptionVector must be at least as long.
            for (int i = 0; i < TraceMeasVector.Length; i++)
            {
                if (TraceStateVector[i] == TraceState.ON)
                {
                    switch (TraceMeasVector[i])
                    {
                            case TraceMeas.S11:
                            tracesMeas |= MEAS_STATUS_MASK_S11;
                            break;

                            case TraceMeas.S21:
                            tracesMeas |= MEAS_STATUS_MASK_S21;
                            break;

                            case TraceMeas.S12:
                            tracesMeas |= MEAS_STATUS_MASK_S12;
                            break;
                            
                            case TraceMeas.S22:
                            tracesMeas |= MEAS_STATUS_MASK_S22;
                            break;
                    }

                    // TraceAdvOption.None and any other value add no bit.
                    switch (TraceAdvOptionVector[i])
                    {
                        case TraceAdvOption.Ref:
                            tracesMeas |= MEAS_STATUS_MASK_REF;
                            break;
                        case TraceAdvOption.Meas:
                            tracesMeas |= MEAS_STATUS_MASK_MEAS;
                            break;
                    }
                }
            }
            // The mask is built as uint so the bitwise ORs apply directly to the masks, then
            // stored as int.
            TracesStatus = (int)tracesMeas;
        }

        #endregion

        #region MenuMeasure

        /// <summary>
        /// Measure menu: S11 and S21 are always offered. Buttons 3 to 5 choose the advanced option
        /// (standard, measure, reference), but they carry labels only when ServiceMode is on.
        /// </summary>
        private void LoadMenuMeasure(int SelectedParameter)
        {
            labelMM.Text = "MEASURE";
            String label0 = ServiceMode ? "M/R" : "";
            String label1 = ServiceMode ? "M" : "";
            String label2 = ServiceMode ? "R" : "";
            String label3 = ServiceMode ? "Standard" : "";
            String label4 = ServiceMode ? "Measure" : "";
            String label5 = ServiceMode ? "Reference" : "";

            DimmedButton(0);

           CurrentMenu = new Menu(
                "S11", "In reflec. coef.", //voce di menu - testo icona sotto menu
                "S21", "Forward gain",
                label0, label3,
                label1, label4,
                label2, label5,
                 "- Back -", "",
                MenuMeasureButton,
                MenuMeasureButton,
                MenuMeasureButton,
                MenuMeasureButton,
                MenuMeasureButton,
                MenuMeasureButton,
                Fnull,
                Fnull,
                Fnull,
                Fnull,
                Fnull,
                Fnull,
                Fnull,
                Fnull,
                Fnull,
                Fnull
            );
            SelectedMenu = MenuList.MEASURE;
            LoadMenu(CurrentMenu);
            ClearButtonUnderline();

            // Only S11 and S21 have buttons here, so a trace measuring S12 or S22 shows no
            // underline on buttons 1 or 2.
            int tracIdx = TraceSelected - 1;
            switch (TraceMeasVector[tracIdx])
            {
                case TraceMeas.S11:
                    SetBtnUnderline(1, true);
                    break;

                case TraceMeas.S21:
                    SetBtnUnderline(2, true);
                    break;
            }

            // The advanced-option underline is drawn only in service mode, matching the labels on
            // buttons 3 to 5.
            if (ServiceMode)
            {
                switch (TraceAdvOptionVector[tracIdx])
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
        }

        /// <summary>
        /// Applies the chosen measure or advanced option to the selected trace. It then rebuilds
        /// this menu so the underlines follow the arrays, and sets SetMeasFlag and calls InitPlot.
        /// Button 6 returns to the trace menu.
        /// </summary>
        private int MenuMeasureButton(int SelectedParameter)
        {
            SelectedButton = SelectedParameter;
            int trace = TraceSelected - 1;
            switch (SelectedParameter)
            {
                case 1:     //S11
                    SetButtonUnderline(SelectedParameter);
                    // GetTraceMeasure converts the button number into the TraceMeas value stored
                    // for the trace.
                    TraceMeasVector[trace] = GetTraceMeasure(SelectedParameter);
                    UpdateTraceButtonText();
                    SetMeasFlag = true;
                    LoadMenuMeasure(0);
                    InitPlot(false);
                    break;

                case 2:     //S21
                    SetButtonUnderline(SelectedParameter);
                    TraceMeasVector[trace] = GetTraceMeasure(SelectedParameter);
                    
                    // SWR and Smith chart are reflection displays, so when the trace switches to
                    // S21 those formats fall back to LogMag, and the grid type is reset to match.
                    if ((TraceFormatVector[trace] == TraceFormat.SWR) || TraceFormatVector[trace] == TraceFormat.Smith)
                    {
                        TraceFormatVector[trace] = TraceFormat.LogMag;
                        SetPlotGridType();
                    }
                    UpdateTraceButtonText();
                    SetMeasFlag = true;
                    LoadMenuMeasure(0);
                    InitPlot(true);
                    break;

                // Cases 3 to 5 run on button press whether or not ServiceMode is on; outside
                // service mode those buttons just have empty labels.
                case 3:     //Standard measurement
                    TraceAdvOptionVector[trace] = TraceAdvOption.None;
                    SetButtonUnderline(SelectedParameter);
                    UpdateTraceButtonText();
                    SetMeasFlag = true;
                    LoadMenuMeasure(0);
                    InitPlot(false);
                    break;

                case 4:     //Meas.
                    TraceAdvOptionVector[trace] = TraceAdvOption.Meas;
                    SetButtonUnderline(SelectedParameter);
                    UpdateTraceButtonText();
                    SetMeasFlag = true;
                    LoadMenuMeasure(0);
                    InitPlot(false);
                    break;

                case 5:     //Ref.
                    TraceAdvOptionVector[trace] = TraceAdvOption.Ref;
                    SetButtonUnderline(SelectedParameter);
                    UpdateTraceButtonText();
                    SetMeasFlag = true;
                    LoadMenuMeasure(0);
                    InitPlot(false);
                    break;

                case 6:
                    LoadMenuTrace(0);
                    UpdateTraceButtonText();
                    break;
            }
            return 0;
        }

        #endregion
    }

}
