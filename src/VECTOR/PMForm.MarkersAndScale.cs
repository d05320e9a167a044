/*
 * Handles the power-meter form's soft-key actions: measuring frequency and run modes, trigger
 * arming and analysis, the preset menu, a set of markers placed by sample index, and the vertical
 * scale settings for the dBm and mW trace views. Markers live in the shared markers array, while
 * SelectedMarker holds the chosen one as a 1-based number, with 0 meaning none. Scale values sit
 * in the RefLevel, RefPosition and PointPerDiv arrays, indexed by GetTraceMeasId from
 * TracePwrUnitsVector, so each unit keeps its own settings. Each edit, whether typed and confirmed
 * with Enter or stepped with the knob or arrows, first stores the value and clamps it with the
 * matching Check method. Only then does it redraw the plot and reload the menu, so the edit box
 * shows the stored value.
 */
namespace VECTOR
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Diagnostics;
    using System.Runtime.Serialization.Formatters.Binary;
    using FTD2XX_NET;


    public partial class PMForm : Form
    {
        #region Button functions Menu 2

        /// <summary>
        /// Runs when buttons 1 to 6 of the frequency/mode menu are pressed. It records the button
        /// in SelectedButton, which the knob and arrow handlers read later, and moves focus to the
        /// edit box. Numbers outside 1 to 6 change nothing, and the method always returns 0.
        /// </summary>
        private int MenuFreqButton(int SelectedParameter)
        {

            SelectedButton = SelectedParameter;
            ActiveControl = txtParamEdit;
            switch (SelectedParameter)
            {
                // Button 1 binds the current menu's Enter, knob and arrow handlers to the
                // frequency setters, so later input edits the measuring frequency instead of the
                // previous parameter.
                case 1:
                    lblParamName.Text = "Frequency";
                    txtParamEdit.Text = String.Format("{0}MHz", MeasuringFrequency.UiVal.ToString(FREQ_FORMAT));
                    CurrentMenu.EnterFunction = SetMeasFreq;
                    CurrentMenu.KnobFunction = SetMeasFreqIncr;
                    CurrentMenu.UpArrFunction = FreqParamUp;
                    CurrentMenu.DownArrFunction = FreqParamDown;
                    SetButtonUnderline(SelectedParameter);
                    break;
                case 2:
                    // Continuous mode tells the reading thread to reapply the meter parameters. It
                    // turns off zoom, the trigger view and graph moving before ReinitPlot rebuilds
                    // the plot.
                    ModeWork = MODE_CONTINUE;
                    lblParamName.Text = LoadLabelModeWork();
                    txtParamEdit.Text = LoadLabelModeWorkType(ModeWork);
                    PMThreadCurrentStatus = PMThreadStatus.SetPowerMeterParameter;
                    LoadMenuFreq(0);
                    LblTrigVisibleCb(false);
                    SetButtonUnderline(SelectedParameter);
                    plotterPM.ZoomEnabled = false;
                    plotterPM.ViewTrigger = false;
                    MoveGrEnable = false;
                    ReinitPlot();
                    break;
                case 3:
                    // Single mode parks the reading thread in WaitStartRead, clears the plot with
                    // InitPlot and shows the trigger view. Button 4 below does the same for normal
                    // mode.
                    ModeWork = MODE_SINGLE;
                    lblParamName.Text = LoadLabelModeWork();
                    txtParamEdit.Text = LoadLabelModeWorkType(ModeWork);
                    PMThreadCurrentStatus = PMThreadStatus.WaitStartRead;
                    InitPlot();
                    LoadMenuFreq(0);
                    LblTrigVisibleCb(false);
                    plotterPM.ViewTrigger = true;
                    SetButtonUnderline(SelectedParameter);
                    break;
                case 4:
                    ModeWork = MODE_NORMAL;
                    lblParamName.Text = LoadLabelModeWork();
                    txtParamEdit.Text = LoadLabelModeWorkType(ModeWork);
                    PMThreadCurrentStatus = PMThreadStatus.WaitStartRead;
                    InitPlot();
                    LoadMenuFreq(0);
                    LblTrigVisibleCb(false);
                    plotterPM.ViewTrigger = true;
                    SetButtonUnderline(SelectedParameter);
                    break;
                // Arming the trigger works only with the USB meter in normal or single mode. In
                // any other state the press does nothing, not even moving the underline.
                case 5:
                    if (PMselect == USB_POWERMETER)
                    {
                        if ((ModeWork == MODE_NORMAL) || (ModeWork == MODE_SINGLE))
                        {
                            plotterPM.ZoomEnabled = false;
                            MoveGrEnable = false;
                            ReinitPlot();
                            PMThreadCurrentStatus = PMThreadStatus.SetPowerMeterParameter;
                            TriggerFind = false;
                            // Sets the sample count at which a capture is treated as complete,
                            // from the plot width, the buffer count and the pre-trigger setting,
                            // using integer division. For example, PlotPointN 501, NbufferGr 4 and
                            // pre-trigger 1 give (500 / 4) * (4 - 1) = 375.
                            TrigCounterIndex = ((PlotPointN - 1) / NbufferGr) * (NbufferGr - Trig_PreTrigIndex.UiVal);
                            // Fresh arrays on every arm drop any previous capture. The memory
                            // buffer holds NbufferGr plot widths, the plot buffer holds one, and
                            // the write pointer starts again at 0.
                            TrigMEMbuffer = new double[PlotPointN * NbufferGr];
                            TrigPlotBuffer = new double[PlotPointN];
                            TrigPnt_buffer = 0;
                            LblTrigVisibleCb(true);
                            // The "wait.." text stays on the display until a trigger is found.
                            DisplayMeasCb("wait..");
                            SetButtonUnderline(SelectedParameter);
                        }
                    }
                    break;
                // Button 6 hands the captured data to the reading thread for analysis and turns
                // zoom and graph moving back on. It has the same meter and mode guard as button 5.
                case 6:
                    if (PMselect == USB_POWERMETER)
                    {
                        if ((ModeWork == MODE_NORMAL) || (ModeWork == MODE_SINGLE))
                        {
                            PMThreadCurrentStatus = PMThreadStatus.AnalyzeTrig;
                            SetButtonUnderline(SelectedParameter);
                            LblTrigVisibleCb(false);
                            plotterPM.ZoomEnabled = true;
                            MoveGrEnable = true;
                        }

                    }

                    break;
            }
            // Selecting the whole text lets the next typed value replace it. This runs after every
            // button, including presses the guards ignored.
            if (txtParamEdit.SelectionLength == 0)
            {
                txtParamEdit.SelectAll();
            }
            return 0;

        }
        #endregion
        #region Button functions Menu 1_1 save
        /// <summary>
        /// Builds the preset menu: Load, Save and Back go to MenuPresetButton, and every other slot
        /// gets Fnull. It marks the menu as SAVE, loads it and clears the edit field, its label and
        /// the button underline.
        /// </summary>
        private void LoadMenuPreset(int SelectedParameter)
        {

            labelMM.Text = "PRESET";
            DimmedButton(0);
            // If the strings come two per button, "Load", "Save" and "- Back -" fall on buttons 1,
            // 2 and 6, which are the cases MenuPresetButton handles.
            CurrentMenu = new Menu("Load", "", "Save", "",
                            "", "", "", "",
                            "", "", "- Back -", "",
                            MenuPresetButton,
                            MenuPresetButton,
                            MenuPresetButton,
                            MenuPresetButton,
                            MenuPresetButton,
                            MenuPresetButton,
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
            SelectedMenu = MenuList.SAVE;
            LoadMenu(CurrentMenu);
            ClearButtonUnderline();
            txtParamEdit.Text = "";
            lblParamName.Text = "";
            // Focus goes to the label so that no edit box is active while this menu is showing.
            lblParamName.Focus();

        }

        /// <summary>
        /// Dispatches preset buttons: 1 loads, 2 saves and 6 returns to the utility menu. Any other
        /// number only updates SelectedButton. It always returns 0.
        /// </summary>
        private int MenuPresetButton(int SelectedParameter)
        {
            SelectedButton = SelectedParameter;
            switch (SelectedParameter)
            {
                case 1:
                    LoadPreset();
                    break;
                case 2:
                    SavePreset();
                    break;

                case 6:
                    LoadMenuUtility(0);
                    break;

            }

            return 0;

        }
        #endregion
        #region Marker Control functions
        // convert active trace, channel marker definition
        // to one single abstract trace marker system

        //-------- служебные функции -----------
        // создание меток
        private void CreateMarkers()
        {
            // trace 1
            for (int i = 0; i < MARKER_PER_TRACE; i++)
            {
                // The markers array must already hold at least MARKER_PER_TRACE slots. Each slot
                // gets a new Marker, so any earlier enable, select or position state is lost.
                markers[i] = new Marker();
            }
        }

        // определить, в каком состоянии метка
        private string GetMarkerState(int markerNumber)
        {
            // Marker numbers at or above MARKER_PER_TRACE report the off string rather than
            // indexing past the array.
            string markerState = STR_MARKER_OFF;
            if ((markerNumber < MARKER_PER_TRACE) && markers[markerNumber].Enabled)
            {
                markerState = STR_MARKER_ON;
            }
            return markerState;
        }

        // получить текущую выбранную метку
        private int GetSelectedMarker()
        {
            // The outer loop runs once. It returns the 0-based index of the first selected marker,
            // or 0 when none is selected. Callers therefore must check Selected to tell "marker 0"
            // from "none", as SetMkFreqIncr does.
            for (int traceIdx = 0; traceIdx < 1; traceIdx++)
            {
                for (int mkIdx = 0; mkIdx < MARKER_PER_TRACE; mkIdx++)
                {
                    if (markers[mkIdx].Selected)
                    {
                        return mkIdx;
                    }
                }
            }
            return 0;
        }

        // деселектировать все метки
        private void DeselectAllMarkers()
        {
            // Clears only the Selected flag of every marker; Enabled is left as it was.
            for (int traceIdx = 0; traceIdx < 1; traceIdx++)
            {
                for (int mkIdx = 0; mkIdx < MARKER_PER_TRACE; mkIdx++)
                {
                    markers[mkIdx].Selected = false;
                }
            }
        }

        //-------- реальные функции -------------

        // Check whether at least one marker is on
        private bool AtLeastOneMarkerEnabled()
        {

            // Returns on the first enabled marker; false means every marker is off.
            for (int n1Mk = 0; n1Mk < MARKER_PER_TRACE; n1Mk++)
            {
                if (markers[n1Mk].Enabled)
                {
                    return true;
                }
            }

            return false;

        }

        // Turn all marker off
        private bool AllMkOff()
        {

            // Turns every marker off and deselects all of them. It always returns false.
            for (int n1Mk = 0; n1Mk < MARKER_PER_TRACE; n1Mk++)
            {
                markers[n1Mk].Enabled = false;
            }
            DeselectAllMarkers();
            return false;
        }

        // Find first turned-ON marker
        private int FirstEnabledMarker()
        {

            // Gives the lowest enabled index, and also 0 when nothing is enabled. Use
            // AtLeastOneMarkerEnabled first to tell the two apart.
            int firstEnabledMarker = 0;

            for (int n1Mk = 0; n1Mk < MARKER_PER_TRACE; n1Mk++)
            {
                if (markers[n1Mk].Enabled)
                {
                    firstEnabledMarker = n1Mk;
                    break;
                }
            }

            return firstEnabledMarker;

        }

        // maker state update depending on its current value
        // returns true if update was successful, false if failed
        private bool UpdateMarkersState(int markerNumber)
        {
            // Cycles a marker's state on a button press, with markerNumber 0-based. An off marker
            // becomes on and the only selected one. SelectedMarker is not changed in this branch.
            if ((markers[markerNumber].Enabled == false))
            {

                // marker OFF -> set marker ON and selected, deselect all other markers
                markers[markerNumber].Enabled = true;
                DeselectAllMarkers();
                markers[markerNumber].Selected = true;
            }
            else if (markers[markerNumber].Enabled && markers[markerNumber].Selected)
            {

                // marker ON and selected -> switch marker OFF and select different marker (if possible)
                markers[markerNumber].Enabled = false;
                markers[markerNumber].Selected = false;
                // Clears SelectedMarker first, then hands the selection to the lowest-index marker
                // still enabled and stores it 1-based. For example, turning off index 1 while
                // indexes 0 and 3 are on selects index 0 and sets SelectedMarker to 1. The method
                // then returns false; if no marker is left on it falls through and returns true.
                SelectedMarker = 0;
                for (int n1Mk = 0; n1Mk < MARKER_PER_TRACE; n1Mk++)
                {
                    if (markers[n1Mk].Enabled)
                    {
                        markers[n1Mk].Selected = true;
                        SelectedMarker = n1Mk + 1;
                        return false;
                    }
                }

            }
            else if (markers[markerNumber].Enabled && (markers[markerNumber].Selected == false))
            {

                // marker ON but not selected -> select this marker only
                markers[markerNumber].Enabled = true;
                // An enabled marker that isn't selected becomes the only selected marker and stays
                // enabled.
                DeselectAllMarkers();
                markers[markerNumber].Selected = true;

            }
            else
            {
                // marker OFF but selected -> error, turn off and deselect marker
                markers[markerNumber].Enabled = false;
                DeselectAllMarkers();
                markers[markerNumber].Selected = false;
                SelectedMarker = 0;

            }

            return true;

        }

        // display frequency of selected marker
        private void DisplaySelMarkerFreq()
        {
            // Does nothing when no marker is selected. Otherwise it labels the field "MkN" with
            // the 1-based number and shows the marker's sample index times Period_Continue,
            // truncated to an integer. For example, index 7 with a period of 20 shows 140.
            if (SelectedMarker <= 0) return;
            lblParamName.Text = String.Format("Mk{0}", SelectedMarker);
            int timeMs = (int)(Period_Continue * markers[SelectedMarker - 1].FreqVectorIdx.UiVal);
            txtParamEdit.Text = String.Format(STR_FMT__PERIODSAMPLE, timeMs.ToString());
        }

        // sets marker value given its frequency index
        private void UpdateMkFreqIdx(int minX, int point)
        {
            // Rebases each enabled or selected marker into a view window that starts at sample
            // minX and is point samples wide. OrdinateValue.Imag keeps the absolute index, with 0
            // meaning nothing is saved yet. Indexes below the window go to 0, indexes past minX +
            // point go to point, and the rest become offsets from minX.
            for (int n1Mk = 0; n1Mk < MARKER_PER_TRACE; n1Mk++)
            {
                if (markers[n1Mk].Selected || markers[n1Mk].Enabled)
                {
                    // riposiziona i marker secondo il nuovo intervallo di frequenze
                    if (markers[n1Mk].OrdinateValue.Imag == 0)
                    {
                        // The first rebase saves the absolute index before changing it. For
                        // example, index 150 with minX 100 and point 50 saves 150 and becomes 50.
                        // An absolute index of 0 saves 0, which reads as "not saved" on the next
                        // call.
                        markers[n1Mk].OrdinateValue.Imag = markers[n1Mk].FreqVectorIdx.UiVal;
                        if (markers[n1Mk].FreqVectorIdx.UiVal < minX)
                        {
                            markers[n1Mk].FreqVectorIdx.UiVal = 0;
                        }
                        else if (markers[n1Mk].FreqVectorIdx.UiVal > (minX + point))
                        {
                            markers[n1Mk].FreqVectorIdx.UiVal = point;
                        }
                        else
                        {
                            markers[n1Mk].FreqVectorIdx.UiVal = markers[n1Mk].FreqVectorIdx.UiVal - minX;
                        }
                    }
                    else
                    {
                        // Later rebases start from the saved absolute index, so successive windows
                        // don't stack offsets. For example, the saved 150 with minX 120 and point
                        // 40 becomes 30.
                        if (markers[n1Mk].OrdinateValue.Imag < minX)
                        {
                            markers[n1Mk].FreqVectorIdx.UiVal = 0;
                        }
                        else if (markers[n1Mk].OrdinateValue.Imag > (minX + point))
                        {
                            markers[n1Mk].FreqVectorIdx.UiVal = point;
                        }
                        else
                        {
                            markers[n1Mk].FreqVectorIdx.UiVal = (int)(markers[n1Mk].OrdinateValue.Imag - minX);
                        }
                    }
                }
            }
        }


        // riposiziona i marker secondo il nuovo intervallo di frequenze
        private void RiposizionaMK()
        {
            // Reverses UpdateMkFreqIdx. Each enabled or selected marker with a saved absolute
            // index gets it back, and Imag is reset to 0 so that the next rebase saves afresh.
            for (int n1Mk = 0; n1Mk < MARKER_PER_TRACE; n1Mk++)
            {
                if (markers[n1Mk].Selected || markers[n1Mk].Enabled)
                {
                    if (markers[n1Mk].OrdinateValue.Imag != 0)
                    {
                        markers[n1Mk].FreqVectorIdx.UiVal = (int)markers[n1Mk].OrdinateValue.Imag;
                        markers[n1Mk].OrdinateValue.Imag = 0;
                    }
                }
            }
        }

        // set marker position from the entered time
        private int SetMkFreq(double coeff)
        {
            // Enter handler that places the selected marker from a typed time. The sample index is
            // the time divided by Period_Continue and truncated; for example, 145 with a period of
            // 20 gives 7.
            string timeStr = "";
            double timeMs = 0;
            // convert string to value
            Boolean isOk = ExtractNumFromString(txtParamEdit.Text, out timeStr);
      
            if ((isOk == true) && (SelectedMarker > 0))
            {
                try
                {
                    timeMs = Convert.ToDouble(timeStr);
                }
                catch (Exception) // conversino failed
                {
                    return 0;
                }

                markers[SelectedMarker - 1].FreqVectorIdx.UiVal = (int)(timeMs / Period_Continue);
            }
          
            // Puts focus back on the edit box so the next typed value goes to the marker.
            ActiveControl = txtParamEdit;
            return 0;

        }

        // marker frequency setting up/down
        private int SetMkFreqIncr(IncrDirection IncrDir, double IncrCount)
        {

            // Each call moves the selected marker by exactly one sample, clamped to 0 through
            // PlotPointN - 1. The Selected check makes the method do nothing when
            // GetSelectedMarker fell back to 0 because no marker is selected.
            int selectedMarker = GetSelectedMarker();
            if (markers[selectedMarker].Selected)     // the lookup gives 0 for none too
            {
                if (IncrDir == IncrDirection.Up)
                {
                    markers[selectedMarker].FreqVectorIdx.UiVal += 1;

                    if (markers[selectedMarker].FreqVectorIdx.UiVal > (PlotPointN - 1))
                        markers[selectedMarker].FreqVectorIdx.UiVal = (PlotPointN - 1);

                }
                else if (IncrDir == IncrDirection.Down)
                {
                    markers[selectedMarker].FreqVectorIdx.UiVal -= 1;
                    if (markers[selectedMarker].FreqVectorIdx.UiVal < 0)
                        markers[selectedMarker].FreqVectorIdx.UiVal = 0;

                }

                // Reads the plotter's Ydata at the new index into the marker's AbscissaValue, then
                // refreshes the marker display through LoadMkSelFreqCb.
                markers[selectedMarker].AbscissaValue = plotterPM.Ydata[markers[selectedMarker].FreqVectorIdx.UiVal];
                LoadMkSelFreqCb(0);
            }
            return 0;
        }

        // marker frequency setting up/down
        private int MkFreqUp(double coeff)
        {
            // Arrow-key wrappers step the selected marker by one sample up or down and always
            // return 0.
            SetMkFreqIncr(IncrDirection.Up, 1);
            return 0;

        }

        // marker frequency setting up/down
        private int MkFreqDown(double coeff)
        {
            SetMkFreqIncr(IncrDirection.Down, 1);
            return 0;

        }

        private int FindMkIdx(uint MkFreqHz)
        {
            int idx = -1;

            return idx;
        }
        #endregion

        #region Marker Format functions

        // assign trace marker X-axis label
        private void AssignTraceMkXlabel(string Xlabel)
        {
            // Every marker, enabled or not, gets the same X unit string.
            for (int n1Mk = 0; n1Mk < MARKER_PER_TRACE; n1Mk++)
            {
                markers[n1Mk].AbscissaUnit = Xlabel;

            }
        }

        // assign trace marker Y-axis label
        private void AssignTraceMkYlabel(string Ylabel, Marker.FormatTypeEnum FormatType)
        {
            // Every marker gets the same Y unit and display format, so switching units relabels
            // all markers at once.
            for (int n1Mk = 0; n1Mk < MARKER_PER_TRACE; n1Mk++)
            {
                markers[n1Mk].OrdinateUnit = Ylabel;
                markers[n1Mk].FormatType = FormatType;
            }
        }

        private string GenerateMkString(int TraceIdx, int MkIdx)
        {
            string mkString = "";

            return mkString;
        }

        private void ChkActiveMkFreq()
        {

        }

        #endregion



        #region Trace Menu Methods



        // select trace units by its ID
        private TracePwrUnits GetTraceFormat(int unitId)
        {
            // Maps a button number to a unit: 0 is dBm and 1 is mW. Any other number falls back to
            // dBm.
            TracePwrUnits units = TracePwrUnits.dBm;

            switch (unitId)
            {
                case 0: units = TracePwrUnits.dBm;
                    break;

                case 1: units = TracePwrUnits.mWatt;
                   break;

            }
            return units;
        }

        // convert trace power unit to button number
        private int GetFormatNumber(TracePwrUnits traceUnit)
        {
            // Inverse of GetTraceFormat. Units other than dBm and mW map to button 0.
            int btnNum = 0;

            switch (traceUnit)
            {
                case TracePwrUnits.dBm:
                    btnNum = 0;
                    break;

                case TracePwrUnits.mWatt:
                    btnNum = 1;
                    break;
            }
            return btnNum;
        }

        #endregion


        #region Scale Functions

        // verificatore della Reference Level
        private void CheckRefLevel()
        {
            // Clamps the current unit's reference level to that unit's limits. For a unit other
            // than dBm or mW both bounds stay 0, which forces the value to 0.
            double MinVal = 0;
            double MaxVal = 0;

            switch (TracePwrUnitsVector)
            {
                case TracePwrUnits.dBm:
                    {
                        MinVal = RefLevel_dBm_Min;
                        MaxVal = RefLevel_dBm_Max;
                        break;
                    }

                case TracePwrUnits.mWatt:
                    {
                        MinVal = RefLevel_mW_Min;
                        MaxVal = RefLevel_mW_Max;
                        break;
                    }
            }
            // The index comes from the unit, so dBm and mW keep separate reference levels, and
            // clamping one never touches the other.
            int CurrentTraceIndx = GetTraceMeasId(TracePwrUnitsVector);

            if (RefLevel[CurrentTraceIndx].UiVal < MinVal)
            { RefLevel[CurrentTraceIndx].UiVal = MinVal; }

            if (RefLevel[CurrentTraceIndx].UiVal > MaxVal)
            { RefLevel[CurrentTraceIndx].UiVal = MaxVal; }
        }

        // verificatore della Reference Position
        private void CheckRefPosition()
        {
            // Both units share the same position limits, RefPositionMin and RefPositionMax, unlike
            // level and scale.
            int CurrentTraceIndx = GetTraceMeasId(TracePwrUnitsVector);

            if (RefPosition[CurrentTraceIndx].UiVal < RefPositionMin)
            { RefPosition[CurrentTraceIndx].UiVal = RefPositionMin; }

            if (RefPosition[CurrentTraceIndx].UiVal > RefPositionMax)
            { RefPosition[CurrentTraceIndx].UiVal = RefPositionMax; }
        }

        // verificatore di PointPerDiv
        private void CheckPointPerDiv()
        {
            // Clamps the per-division value with the same per-unit pattern as CheckRefLevel, using
            // the Scale_ limits.
            double MinVal = 0;
            double MaxVal = 0;

            int CurrentTraceIndx = GetTraceMeasId(TracePwrUnitsVector);

            switch (TracePwrUnitsVector)
            {
                case TracePwrUnits.dBm:
                    {
                        MinVal = Scale_dBm_Min;
                        MaxVal = Scale_dBm_Max;
                        break;
                    }

                case TracePwrUnits.mWatt:
                    {
                        MinVal = Scale_mW_Min;
                        MaxVal = Scale_mW_Max;
                        break;
                    }
            }

            if (PointPerDiv[CurrentTraceIndx].UiVal < MinVal)
            { PointPerDiv[CurrentTraceIndx].UiVal = MinVal; }

            if (PointPerDiv[CurrentTraceIndx].UiVal > MaxVal)
            { PointPerDiv[CurrentTraceIndx].UiVal = MaxVal; }
        }

        // setta i valori predefiniti di tutte le tracce
        private void SetScaleDefaultParameter()
        {
            // The loop body runs once and resets both unit entries whatever unit is active.
            // Reference level uses one default for both units, while position and per-division
            // have unit-specific defaults.
            int CurrentTraceIndx = 0;
            for (int i = 0; i < 1; i++)
            {
                CurrentTraceIndx = GetTraceMeasId(TracePwrUnits.dBm);

                RefLevel[CurrentTraceIndx].UiVal = RefLevelDefault;
                RefPosition[CurrentTraceIndx].UiVal = RefPosition_dBm_Default;
                PointPerDiv[CurrentTraceIndx].UiVal = PointPerDiv_dBm_Default;

                CurrentTraceIndx = GetTraceMeasId(TracePwrUnits.mWatt);

                RefLevel[CurrentTraceIndx].UiVal = RefLevelDefault;
                RefPosition[CurrentTraceIndx].UiVal = RefPosition_mW_Default;
                PointPerDiv[CurrentTraceIndx].UiVal = PointPerDiv_mW_Default;
            }

        }
        // setta i valori predefiniti di PointPerDiv
        private void SetPointPerDivDefaultValue()
        {
            // Set PointPerdIV default Value

            int CurrentTraceIndx = GetTraceMeasId(TracePwrUnitsVector);

            // Resets only the active unit's per-division value; units other than dBm and mW are
            // left unchanged.
            switch (TracePwrUnitsVector)
            {
                case TracePwrUnits.dBm:
                    { PointPerDiv[CurrentTraceIndx].UiVal = PointPerDiv_dBm_Default; break; }
                case TracePwrUnits.mWatt:
                    { PointPerDiv[CurrentTraceIndx].UiVal = PointPerDiv_mW_Default; break; }
            }
        }

        // setta i valori predefiniti della RefLevel
        private void SetRefLevelDefaultValue()
        {
            // One reference-level default serves both units.
            int CurrentTraceIndx = GetTraceMeasId(TracePwrUnitsVector);
            RefLevel[CurrentTraceIndx].UiVal = RefLevelDefault;
        }

        // setta i valori predefiniti della RefPosition
        private void SetRefPositionDefaultValue()
        {
            int CurrentTraceIndx = GetTraceMeasId(TracePwrUnitsVector);

            // Resets only the active unit's reference position to its unit default.
            switch (TracePwrUnitsVector)
            {
                case TracePwrUnits.dBm:
                    { RefPosition[CurrentTraceIndx].UiVal = RefPosition_dBm_Default; break; }
                case TracePwrUnits.mWatt:
                    { RefPosition[CurrentTraceIndx].UiVal = RefPosition_mW_Default; break; }
            }
        }

        // formatta la stringa di PointPerdIV (LogMag)
        private string FormatScaleString()
        {
            // Builds the scale text with the unit suffix. dBm shows at most one decimal and mW at
            // most three; '#' drops trailing zeros, so 10 gives "10dB/div" and 2.5 gives
            // "2.5dB/div".
            string ScaleString = "";
            string Label = "";
            string Value = "";

            int CurrentTraceIndx = GetTraceMeasId(TracePwrUnitsVector);

            switch (TracePwrUnitsVector)
            {
                case TracePwrUnits.dBm:
                    {
                        Label = "dB/div";
                        double val = PointPerDiv[CurrentTraceIndx].UiVal;
                        Value = val.ToString("##0.#");
                        break;
                    }
                case TracePwrUnits.mWatt:
                    {
                        Label = "mW/div";
                        Value = PointPerDiv[CurrentTraceIndx].UiVal.ToString("##0.###");
                        break;
                    }
            }
            ScaleString = String.Format("{0}{1}", Value, Label);

            return ScaleString;
        }
        // unit string of PointPerDiv
        private string FormatScaleUnit()
        {
            // Returns just the unit label for the scale, or an empty string for units other than
            // dBm and mW.
            string ScaleString = "";


            switch (TracePwrUnitsVector)
            {
                case TracePwrUnits.dBm:
                    {
                        ScaleString = "dB/div";
                        break;
                    }
                case TracePwrUnits.mWatt:
                    {
                        ScaleString = "mW/div";
                        break;
                    }
            }

            return ScaleString;
        }

        // formatta la stringa 
        private string FormatRefLevel()
        {
            // Formats the reference level the same way: for example, -20 in dBm gives "-20dBm",
            // and 0.125 in mW gives "0.125mW".
            string ScaleString = "";
            string Label = "";
            string Value = "";

            int CurrentTraceIndx = GetTraceMeasId(TracePwrUnitsVector);

            switch (TracePwrUnitsVector)
            {
                case TracePwrUnits.dBm:
                    {
                        Label = "dBm";
                        double val = RefLevel[CurrentTraceIndx].UiVal;
                        Value = val.ToString("##0.#");
                        break;
                    }
                case TracePwrUnits.mWatt:
                    {
                        Label = "mW";
                        Value = RefLevel[CurrentTraceIndx].UiVal.ToString("##0.###");
                        break;
                    }
            }
            ScaleString = String.Format("{0}{1}", Value, Label);

            return ScaleString;
        }
        // unit string of RefLevel
        private string FormatRefLevelUnit()
        {
            // Returns just the unit label for the reference level, or an empty string for other
            // units.
            string ScaleString = "";


            switch (TracePwrUnitsVector)
            {
                case TracePwrUnits.dBm:
                    {
                        ScaleString = "dBm";
                        break;
                    }
                case TracePwrUnits.mWatt:
                    {
                        ScaleString = "mW";
                        break;
                    }
            }

            return ScaleString;
        }

        private string FormatRefPos()
        {
            string ScaleString = "";

            int CurrentTraceIndx = GetTraceMeasId(TracePwrUnitsVector);

            // Formats the position with no decimals and no unit suffix.
            ScaleString = RefPosition[CurrentTraceIndx].UiVal.ToString("##0");
            return ScaleString;
        }
        #region traces up/dn

        // imposta incrementale RefLevel
        private int SetRefLevelIncr(IncrDirection IncrDir, double IncrCount)
        {
            // The knob step changes the active unit's value through Incr, is clamped, and only
            // then redraws, so the plot never uses an out-of-range level. Argument 1 to
            // LoadScaleMenuCb is the same button number ScaleParamUp uses for reference level.
            int CurrentTraceIndx = GetTraceMeasId(TracePwrUnitsVector);

            RefLevel[CurrentTraceIndx].Incr(IncrDir, IncrCount);
            CheckRefLevel();
            InitPlotCb();
            LoadScaleMenuCb(1);

            return 0;
        }

        // imposta incrementale RefPos
        private int SetRefPosIncr(IncrDirection IncrDir, double IncrCount)
        {
            // Same flow as SetRefLevelIncr for the reference position, reloading the menu with
            // button 2.
            int CurrentTraceIndx = GetTraceMeasId(TracePwrUnitsVector);

            RefPosition[CurrentTraceIndx].Incr(IncrDir, IncrCount);
            CheckRefPosition();
            InitPlotCb();
            LoadScaleMenuCb(2);

            return 0;
        }

        // imposta incrementale PointPerDiv
        private int SetPointPerDivIncr(IncrDirection IncrDir, double IncrCount)
        {
            // Same flow for the per-division value, reloading the menu with button 3.
            int CurrentTraceIndx = GetTraceMeasId(TracePwrUnitsVector);

            PointPerDiv[CurrentTraceIndx].Incr(IncrDir, IncrCount);
            CheckPointPerDiv();
            InitPlotCb();
            LoadScaleMenuCb(3);

            return 0;
        }

        #endregion

        #region scale functions

        /// <summary>
        /// Enter handler for the reference level. On every path, whether parsing failed, conversion
        /// failed or the value was stored, it reloads scale menu 1 and redraws. The edit box then
        /// shows the value actually kept.
        /// </summary>
        private int SetRefLevel(double coeff)
        {
            string LVLvalue = "";
            double LVLVal = 0;
            int CurrentTraceIndx = GetTraceMeasId(TracePwrUnitsVector);

            Boolean isOk = ExtractNumFromString(txtParamEdit.Text, out LVLvalue);

            if (isOk == true)
            {
                try
                {
                    LVLVal = Convert.ToDouble(LVLvalue);
                }
                catch (Exception) // conversino failed
                {
                    LoadMenuScale(1);
                    InitPlot();
                    return 0;
                }

                // The typed value is stored first and then clamped. A level above the current
                // unit's maximum ends up at that maximum.
                RefLevel[CurrentTraceIndx].UiVal = LVLVal;
                CheckRefLevel();
            }

            LoadMenuScale(1);

            InitPlot();
            return 0;
        }


        /// <summary>
        /// Enter handler for the reference position, using the same reload-and-redraw flow with
        /// menu 2.
        /// </summary>
        private int SetRefPosition(double coeff)
        {
            string POSvalue = "";
            double POSVal = 0;
            int CurrentTraceIndx = GetTraceMeasId(TracePwrUnitsVector);

            Boolean isOk = ExtractNumFromString(txtParamEdit.Text, out POSvalue);

            if (isOk == true)
            {
                try
                {
                    POSVal = Convert.ToDouble(POSvalue);
                }
                catch (Exception) // conversino failed
                {
                    LoadMenuScale(2);
                    InitPlot();
                    return 0;
                }

                // The cast truncates toward zero before clamping: 12.7 becomes 12 and -3.9 becomes
                // -3.
                RefPosition[CurrentTraceIndx].UiVal = (int)POSVal;
                CheckRefPosition();
            }
            LoadMenuScale(2);
            InitPlot();
            return 0;
        }

        /// <summary>
        /// Enter handler for the per-division value, using the same flow with menu 3.
        /// </summary>
        private int SetPointPerDiv(double coeff)
        {
            string PPDvalue = "";
            double PPDVal = 0;
            int CurrentTraceIndx = GetTraceMeasId(TracePwrUnitsVector);

            Boolean isOk = ExtractNumFromString(txtParamEdit.Text, out PPDvalue);

            if (isOk == true)
            {
                try
                {
                    PPDVal = Convert.ToDouble(PPDvalue);
                }
                catch (Exception) // conversino failed
                {
                    LoadMenuScale(3);
                    InitPlot();
                    return 0;
                }

                // Unlike the position, the per-division value is stored as a double and keeps its
                // decimals before clamping.
                PointPerDiv[CurrentTraceIndx].UiVal = PPDVal;
                CheckPointPerDiv();
            }
            LoadMenuScale(3);
            InitPlot();
            return 0;
        }
        #endregion

        #region Scale Menu (Menu2_1) - Up/Down Knob Methods

        // knob up method
        private int ScaleParamUp(double coeff)
        {
            // Knob-up dispatcher for the scale menu. SelectedButton 1, 2 and 3 step the level,
            // position and per-division value by one, then select the edit text. Other buttons do
            // nothing.
            switch (SelectedButton)
            {
                case 1:
                    SetRefLevelIncr(IncrDirection.Up, 1);
                    if (txtParamEdit.SelectionLength == 0)
                    {
                        txtParamEdit.SelectAll();
                    }
                    break;

                case 2:
                    SetRefPosIncr(IncrDirection.Up, 1);
                    if (txtParamEdit.SelectionLength == 0)
                    {
                        txtParamEdit.SelectAll();
                    }
                    break;

                case 3:
                    SetPointPerDivIncr(IncrDirection.Up, 1);
                    if (txtParamEdit.SelectionLength == 0)
                    {
                        txtParamEdit.SelectAll();
                    }
                    break;
            }
            return 0;
        }

        // knob down method
        private int ScaleParamDown(double coeff)
        {
            // Knob-down counterpart of ScaleParamUp, with the same button mapping.
            switch (SelectedButton)
            {
                case 1:
                    SetRefLevelIncr(IncrDirection.Down, 1);
                    if (txtParamEdit.SelectionLength == 0)
                    {
                        txtParamEdit.SelectAll();
                    }
                    break;

                case 2:
                    SetRefPosIncr(IncrDirection.Down, 1);
                    if (txtParamEdit.SelectionLength == 0)
                    {
                        txtParamEdit.SelectAll();
                    }
                    break;
                case 3:
                    SetPointPerDivIncr(IncrDirection.Down, 1);
                    if (txtParamEdit.SelectionLength == 0)
                    {
                        txtParamEdit.SelectAll();
                    }
                    break;
            }
            return 0;
        }
        #endregion

        #region Setup (Menu4_3)
        private int SetupParamUp(double coeff)
        {

            switch (SelectedButton)
            {
                case 1:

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

        // knob down method
        private int SetupParamDown(double coeff)
        {

            switch (SelectedButton)
            {
                case 1:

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
        /// Adds the step and clamps the refresh time to 1 through 10000. For example, 1 stepped by
        /// -1 becomes 1 again, and 10000 stepped by +1 stays 10000.
        /// </summary>
        private int SetUITimeIncr(int incr)
        {
            UIRefreshTime += incr;
            if (UIRefreshTime < 1)
            {
                UIRefreshTime = 1;
            }

            if (UIRefreshTime > 10000)
            {
                UIRefreshTime = 10000;
            }

            return 0;
        }

        /// <summary>
        /// Enter handler for the UI refresh time. Convert.ToInt32 accepts whole numbers only, so
        /// text such as "12.5" or an out-of-range number throws. The method then returns without
        /// changing the time or reloading the menu.
        /// </summary>
        private int SetUITime(double coeff)
        {
            string timeStr = "";
            int refreshTime = 0;
            bool isOk = ExtractNumFromString(txtParamEdit.Text, out timeStr);
            if (isOk == true)
            {
                try
                {
                    refreshTime = Convert.ToInt32(timeStr);

                }
                catch (Exception) // conversino failed
                {
                    return 0;
                }

                // The parsed value is clamped to 1 through 10000 before setup menu 5 is reloaded.
                UIRefreshTime = refreshTime;

                if (UIRefreshTime < 1)
                {
                    UIRefreshTime = 1;
                }

                if (UIRefreshTime > 10000)
                {
                    UIRefreshTime = 10000;
                }
                LoadMenuSetup1Cb(5);
            }
            return 0;
        }
        /// <summary>
        /// Reloads the setup menu on the UI thread. When called from another thread,
        /// btn1.InvokeRequired is true and the call is marshalled with Invoke, which blocks until
        /// it runs; otherwise LoadMenuSetup runs directly.
        /// </summary>
        private void LoadMenuSetup1Cb(int val)
        {
            // nel thread
            if (btn1.InvokeRequired)
            {
                // crea il delegato da invocare
                ReloadMenuDel del = new ReloadMenuDel(LoadMenuSetup1Cb);
                // Invoke throws if the form's handle is not created yet or the form is gone. The
                // exception is swallowed, so the menu just isn't reloaded.
                try
                {
                    // invoca la funzione delegata
                    this.Invoke(del, new object[] { val });
                }
                catch (Exception)
                {
                    // se il form non è ancora inizializzato, evita la chiamata
                }
            }
            else // nel thread principale
            {
                // Load menu
                LoadMenuSetup(val);
            }
            return;
        }


        /// <summary>
        /// Only button 1 acts here: each knob step adds 1 to the refresh time through
        /// SetUITimeIncr.
        /// </summary>
        private int Setup2ParamUp(double coeff)
        {
            switch (SelectedButton)
            {
                case 1:
                    SetUITimeIncr(+1);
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
        /// Only button 1 acts here too: each knob step subtracts 1, and the time stays at or above
        /// 1.
        /// </summary>
        private int Setup2ParamDown(double coeff)
        {
            switch (SelectedButton)
            {
                case 1:
                    SetUITimeIncr(-1);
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

        // ottieni indice della traccia a partire dall'unità di misura (log/lin) scelta
        private int GetTraceMeasId(TracePwrUnits units)
        {
            // Maps the unit to an index into RefLevel, RefPosition and PointPerDiv: dBm is 0, mW
            // is 1, and anything else is 0. Those arrays therefore need at least two entries.
            int indx = 0;
            switch (units)
            {
                case TracePwrUnits.dBm: indx = 0; break;
                case TracePwrUnits.mWatt: indx = 1; break;
            }
            return indx;
        }
        #endregion


        #region Trace Name And Data Functions
        // nasconde la traccia corrente
        private void HideTrace()
        {
            // Hiding just redraws the plot; the plot code decides what to draw from the trace
            // state.
            InitPlot();
        }

        // mostra la traccia corrente
        private void ShowTrace()
        {
            // Redraws, then sets every marker's X unit to MHz and its Y unit and format from the
            // active unit: LOG_MAG for dBm and LIN_MAG for mW. Other units leave the Y labels as
            // they were.
            InitPlot();
            AssignTraceMkXlabel("MHz");

            if (TracePwrUnitsVector == TracePwrUnits.dBm)
            {
                AssignTraceMkYlabel("dBm", Marker.FormatTypeEnum.LOG_MAG);
            }

            if (TracePwrUnitsVector == TracePwrUnits.mWatt)
            {
                AssignTraceMkYlabel("mW", Marker.FormatTypeEnum.LIN_MAG);
            }
        }

        private void UpdateTraceButtonText()
        {
        }

        // строка описания трассы для экрана (пример: Power)
        private string GetTraceDescription(int traceIndex)
        {
            // Gives "---" while the trace is off and "Power" otherwise.
            string traceDescription = "";
            if (TraceStateVector == TraceState.OFF)
            {
                return traceDescription = "---";
            }

            traceDescription = "Power";

            return traceDescription;
        }

        // строка описания трассы для экрана (пример: Trace 1: Power)
        private string GetTraceDescriptionForReport(int traceIndex)
        {
            // Adds a 1-based "Trace N: " prefix, so index 0 gives "Trace 1: Power". When the trace
            // is off it returns "---" without the prefix.
            string traceDescription = string.Format("Trace {0}: ", (traceIndex + 1).ToString());
            if (TraceStateVector == TraceState.OFF)
            {
                return traceDescription = "---";
            }

            traceDescription += "Power";

            return traceDescription;
        }

        // строка описания трассы (пример: Power 5dB/div 0dBm)
        private string GetPlotTraceDescription()
        {
            // Builds the plot caption as "Power", then the per-division value, then the reference
            // level, each with its unit. For example, dBm with 10 per division and level 0 gives
            // "Power 10dB/div 0dBm". Both numbers use one decimal here even in mW, so 0.125 shows
            // as "0.1".
            string traceDescription = "";

            int CurrentTraceIndx = GetTraceMeasId(TracePwrUnitsVector);

            if (TraceStateVector == TraceState.OFF)
            {
                return traceDescription = "";
            }

            traceDescription = "Power";
            traceDescription = traceDescription + " " + PointPerDiv[CurrentTraceIndx].UiVal.ToString("##0.#");

            if (TracePwrUnitsVector == TracePwrUnits.dBm)
            {
                traceDescription = traceDescription + "dB/div";
            }

            if (TracePwrUnitsVector == TracePwrUnits.mWatt)
            {
                traceDescription = traceDescription + "mW/div";
            }

            traceDescription = traceDescription + " " + RefLevel[CurrentTraceIndx].UiVal.ToString("##0.#");

            if (TracePwrUnitsVector == TracePwrUnits.dBm)
            {
                traceDescription = traceDescription + "dBm";
            }

            if (TracePwrUnitsVector == TracePwrUnits.mWatt)
            {
                traceDescription = traceDescription + "mW";
            }

            return traceDescription;
        }

        // строка параметра трассы
        private string GetCurrentFormat()
        {

            string Paramet = "Power";

            return Paramet;
        }

        // формирует строку состояния трассы ON/OFF
        private string HideShow_TraceMenuItem()
        {
            // Gives the action the menu item will perform: "Hide" while the trace is on, "Show"
            // otherwise.
            string HideShow = "";
            if (TraceStateVector == TraceState.ON)
            {
                HideShow = "Hide";
            }
            else
            {
                HideShow = "Show";
            }
            return HideShow;
        }

        // to string
        private string GetDisplayModeDescr()
        {
            // Names the four display modes; any other value gives an empty string.
            string Mode = "";
            switch (TraceDisplayModeVector)
            {
                case TraceDisplayMode.Data: Mode = "Data"; break;
                case TraceDisplayMode.DataAndReference: Mode = "Data & Ref."; break;
                case TraceDisplayMode.DataMinusReference: Mode = "Data - Ref."; break;
                case TraceDisplayMode.Reference: Mode = "Reference"; break;
            }
            return Mode;

        }
        #endregion





        #region Trace misc
        private void SaveDataToReferenceTrace(int TraceIdx)
        {
        }

        private void ResetReferenceTrace(int TraceIdx)
        {
        }



        #endregion

        #region Update Marker Buttons

        // доопределяет состояние кнопок меню
        private void UpdateMarkerButtons_1(int btn)
        {
            // Collects the enabled and selected flags for the first four markers only. Indexes
            // above 3 don't affect the buttons, and if MARKER_PER_TRACE is under four the missing
            // flags stay false and those buttons show off.
            bool MK1 = false;
            bool MK2 = false;
            bool MK3 = false;
            bool MK4 = false;
            bool MKSel1 = false;
            bool MKSel2 = false;
            bool MKSel3 = false;
            bool MKSel4 = false;
            for (int n1Mk = 0; n1Mk < MARKER_PER_TRACE; n1Mk++)
            {
                {
                    switch (n1Mk)
                    {
                        case 0:
                            if (markers[n1Mk].Enabled)
                            {
                                MK1 = true;
                            }
                            if (markers[n1Mk].Selected)
                            {
                                MKSel1 = true;
                            }
                            break;

                        case 1:
                            if (markers[n1Mk].Enabled)
                            {
                                MK2 = true;
                            }
                            if (markers[n1Mk].Selected)
                            {
                                MKSel2 = true;
                            }
                            break;

                        case 2:
                            if (markers[n1Mk].Enabled)
                            {
                                MK3 = true;
                            }
                            if (markers[n1Mk].Selected)
                            {
                                MKSel3 = true;
                            }
                            break;

                        case 3:
                            if (markers[n1Mk].Enabled)
                            {
                                MK4 = true;
                            }
                            if (markers[n1Mk].Selected)
                            {
                                MKSel4 = true;
                            }
                            break;
                    }
                }
            }

            // Each of the four buttons' second text shows whether its marker is on.
            if (MK1)
            {
                CurrentMenu.Btn1BStr = STR_MARKER_ON;
            } 
            else
            {
                CurrentMenu.Btn1BStr = STR_MARKER_OFF;
            }

            if (MK2)
            {
                CurrentMenu.Btn2BStr = STR_MARKER_ON;
            } 
            else
            {
                CurrentMenu.Btn2BStr = STR_MARKER_OFF;
            }

            if (MK3)
            {
                CurrentMenu.Btn3BStr = STR_MARKER_ON;
            } 
            else
            {
                CurrentMenu.Btn3BStr = STR_MARKER_OFF;
            }

            if (MK4)
            {
                CurrentMenu.Btn4BStr = STR_MARKER_ON;
            }
            else
            {
                CurrentMenu.Btn4BStr = STR_MARKER_OFF;
            }

            LoadMenu(CurrentMenu);
            // Underlines only the pressed button, and only when its marker is selected. All four
            // new fonts derive from btn1.Font1, so they share its family and size, and a new Font
            // is created on every call.
            btn1.Font1 = (btn == 1 && MKSel1 == true) ? new System.Drawing.Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) :
            new System.Drawing.Font(btn1.Font1, FontStyle.Bold);
            btn2.Font1 = (btn == 2 && MKSel2 == true) ? new System.Drawing.Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) :
            new System.Drawing.Font(btn1.Font1, FontStyle.Bold);
            btn3.Font1 = (btn == 3 && MKSel3 == true) ? new System.Drawing.Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) :
            new System.Drawing.Font(btn1.Font1, FontStyle.Bold);
            btn4.Font1 = (btn == 4 && MKSel4 == true) ? new System.Drawing.Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) :
            new System.Drawing.Font(btn1.Font1, FontStyle.Bold);
        }
        #endregion

    }
}
