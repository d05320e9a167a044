/*
 * Manages sweep setup (filter bandwidth, number of sweep points, sweep time, per-point measurement
 * time), a second setup page (UI refresh time and knob step ratio), and the S11 (open/short/load)
 * and S21 (through) calibration steps. Sweep time and per-point time are tied by SweepTime =
 * MeasPointTime × SweepPointN / 1000. Per-point time may not go below the MinMeasTimeVector entry
 * for the current filter index, so changing the filter or the point count resets per-point time to
 * that minimum and recomputes sweep time. Each calibration step sets a bit in CalPerformedStatus,
 * ORs a command into CalStartParamS11 or CalStartParamS21 and raises a start flag. The Done
 * methods act only once the required bits are set, and the resulting plotter status feeds
 * CalcCalStatusByte.
 */
using System;
using System.Windows.Forms;
using FTD2XX_NET;
using System.IO.Ports;
using System.Xml.Serialization;


namespace VECTOR
{
    public partial class DTFForm : Form
    {

        //==============================================================================
        private string FormatFilterBwt()
        {
            // Reads the label text from the filter string table at the current filter index.
            string lbl = "";            
            lbl = string.Format("filter: {0}", FilterBwPresetStr[BwFilterIdx.UiVal]);
            return lbl;
        }

        //==============================================================================
        private string FormatFilterBwtAvg()
        {
            string lbl = "";
            // The average count in this label is the fixed number 1.
            lbl = string.Format("avg {0}  filter: {1}", 1, FilterBwPresetStr[BwFilterIdx.UiVal]);
            return lbl;
        }

        //==============================================================================
        private int SetFilterBwtIncr(IncrDirection IncrDir, double IncrCount)
        {

            // After the filter index changes, both plotter labels are rebuilt, per-point time is
            // reset to the new filter's minimum and sweep time is recomputed from it. Any longer
            // sweep time set earlier is replaced.
            BwFilterIdx.Incr(IncrDir, IncrCount);
            plotter1.FilterBwString = FormatFilterBwt();
            plotter1.FilterBwAvgString = FormatFilterBwtAvg();

            MeasPointTime.UiVal = MinMeasTimeVector[BwFilterIdx.UiVal];
            ReCalcSweepTime();

            LoadMenuSetupCb(LBL_LOAD_SETUP_FILTER_BWT); 
            InitPlotCb(kKeepGrid);
            return 0;
        }

        //==============================================================================
        private int SetSweepPointIncr(IncrDirection IncrDir, double IncrCount)
        {
            // The point count always comes from the preset table, so it stays one of the preset
            // values. The order matters: frequencies are adjusted for the new count before marker
            // indexes are updated, the plot is rebuilt without the grid, and active markers are
            // checked last.
            SweepPointNumberIdx.Incr(IncrDir, IncrCount);
            SweepPointN.UiVal = SweepPointNumberPreset[SweepPointNumberIdx.UiVal];


            MeasPointTime.UiVal = MinMeasTimeVector[BwFilterIdx.UiVal];
            ReCalcSweepTime();
            DTF_AdjustFrequencies();

            UpdateMkFreqIdx();

            InitPlotCb(kNoGrid);
            LoadMenuSetupCb(LBL_LOAD_SETUP_SWEEP_POINT);
            ChkActiveMkFreq();

            return 0;
        }

        //==============================================================================
        private int SetSweepTimeIncr(IncrDirection IncrDir, double IncrCount)
        {
            // Steps the sweep time and lets CheckAndSetSweepTime fit it to the limits and derive
            // per-point time. This path does not redraw the plot.
            SweepTime.Incr(IncrDir, IncrCount);            
            CheckAndSetSweepTime();

            LoadMenuSetupCb(LBL_LOAD_SETUP_SWEEP_TIME);
            return 0;
        }


        //==============================================================================
        private void CheckAndSetSweepTime()
        {
            // The shortest sweep is points × minimum per-point time / 1000, using integer
            // division. With 201 points and a minimum of 150, that is 30150 / 1000 = 30. A request
            // of 30 or less sets per-point time back to 150 and sweep time to 30.
            int SweepTimeInMilisec = SweepPointN.UiVal * MinMeasTimeVector[BwFilterIdx.UiVal] / 1000;

            if (SweepTime.UiVal <= SweepTimeInMilisec)
            {
                MeasPointTime.UiVal = MinMeasTimeVector[BwFilterIdx.UiVal];                
                ReCalcSweepTime();
                return;
            }

            // At or above SweepTimeMax the sweep time is clamped to the maximum, and per-point
            // time is derived from the clamped value.
            if (SweepTime.UiVal >= SweepTimeMax)
            {
                SweepTime.UiVal = SweepTimeMax;
                MeasPointTime.UiVal = SweepTime.UiVal * 1000 / SweepPointN.UiVal;

                return;
            }

            // Within range, per-point time follows from the requested sweep. With 201 points, a
            // sweep time of 100 gives 100000 / 201 = 497.
            MeasPointTime.UiVal = SweepTime.UiVal * 1000 / SweepPointN.UiVal;
            return;
        }

        //==============================================================================
        private int SetMeasPointTimeIncr(IncrDirection IncrDir, double IncrCount)
        {
            // Per-point time is floored at the current filter's minimum but has no upper clamp
            // here. Sweep time is then recomputed from it, and the plot is not redrawn.
            MeasPointTime.Incr(IncrDir, IncrCount);
            if(MeasPointTime.UiVal < MinMeasTimeVector[BwFilterIdx.UiVal])
                MeasPointTime.UiVal = MinMeasTimeVector[BwFilterIdx.UiVal];

            ReCalcSweepTime();
            LoadMenuSetupCb(LBL_LOAD_SETUP_MEAS_POINT_TIME);
            return 0;
        }

        //==============================================================================
        private void ReCalcSweepTime()
        {
            // Multiplying before dividing keeps precision: 150 × 201 / 1000 gives 30, whereas
            // dividing first would lose the fraction earlier.
            SweepTime.UiVal = MeasPointTime.UiVal * SweepPointN.UiVal / 1000;
        }

        //==============================================================================
        private void ReCalcMeasPointTime()
        {
            // This is the inverse of ReCalcSweepTime, so a round trip through both can drift by
            // the truncated remainders.
            MeasPointTime.UiVal = SweepTime.UiVal *  1000 / SweepPointN.UiVal;
        }

        //==============================================================================
        private bool SearchInBWArray(int freq)
        {
            // Looks for an exact match of the integer frequency in the filter preset table. The
            // first match sets the filter index. With no match the index is unchanged and false is
            // returned.
            for (int i = 0; i < FilterBwPreset.Length; i++)
            {
                if (freq == FilterBwPreset[i])
                {
                    BwFilterIdx.UiVal = i;
                    return true;
                }
            }
            return false;
        }

        //==============================================================================
        private int SetFilterBwt(double coeff)
        {
            // The typed number is scaled by coeff, rounded to six decimals, multiplied by
            // freqDivisor and truncated to int before it is matched against the filter table. A
            // value with no match leaves the filter unchanged, but the menu and plot are still
            // refreshed.
            string StrNum = "";
            double filterBwtInHz = 0;
            int filterBwtInt = 0;


            if (ExtractNumFromString(txtParamEdit.Text, out StrNum))
            {                
                try
                {
                    filterBwtInHz = Convert.ToDouble(StrNum);
                    filterBwtInHz *= coeff;
                    // Rounding removes floating-point noise such as 28.999999999999996, which
                    // would otherwise truncate to 28 instead of 29 in the int cast below.
                    filterBwtInHz = Math.Round(filterBwtInHz,6);
                }
                catch (Exception ex)
                {
                    LoadMenuSetupCb(LBL_LOAD_SETUP_FILTER_BWT);
                    InitPlot(kKeepGrid);                    
                    return 0;
                }
                
                filterBwtInt = (int)(filterBwtInHz * freqDivisor);

                if (SearchInBWArray(filterBwtInt))                    
                {
                    MeasPointTime.UiVal = MinMeasTimeVector[BwFilterIdx.UiVal];
                    ReCalcSweepTime();
                }
            }

            LoadMenuSetupCb(LBL_LOAD_SETUP_FILTER_BWT);
            InitPlot(kKeepGrid);

            return 0;
        }
        //==============================================================================
        private bool SearchInPointNumberArray(int PointNumber)
        {
            // On an exact match, the method sets both the preset index and the point count, then
            // resets per-point time to the filter minimum and recomputes sweep time, the same
            // steps SetSweepPointIncr takes.
            for (int i = 0; i < SweepPointNumberPreset.Length; i++)
            {
                if (PointNumber == SweepPointNumberPreset[i])
                {                    
                    SweepPointNumberIdx.UiVal = i;
                    SweepPointN.UiVal = SweepPointNumberPreset[SweepPointNumberIdx.UiVal];
                    MeasPointTime.UiVal = MinMeasTimeVector[BwFilterIdx.UiVal];
                    ReCalcSweepTime();
                    return true;
                }
            }
            return false;
        }
        //==============================================================================
        private int SetSweepPoint(double coeff)
        {
            // AllowThousands accepts the current culture's group separator, so "1,601" parses
            // under a culture that groups with commas. A count not in the preset table changes
            // nothing, but DTF_AdjustFrequencies still runs. The parse-failure path refreshes the
            // menu, markers and plot but skips ChkActiveMkFreq.
            string StrNum = "";
            int PointNumber = 0;


            if (ExtractNumFromString(txtParamEdit.Text, out StrNum))
            {                
                try
                {
                    PointNumber = int.Parse(StrNum, System.Globalization.NumberStyles.AllowThousands);
                }
                catch (Exception ex)
                {
                    LoadMenuSetupCb(LBL_LOAD_SETUP_SWEEP_POINT);
                    UpdateMkFreqIdx();
                    InitPlot(kNoGrid);
                    return 0;
                }

                SearchInPointNumberArray(PointNumber);
                DTF_AdjustFrequencies();
            }

            LoadMenuSetupCb(LBL_LOAD_SETUP_SWEEP_POINT);
            UpdateMkFreqIdx();
            InitPlot(kNoGrid);
            ChkActiveMkFreq();
            return 0;
        }

        //==============================================================================
        private int SetSweepTime(double coeff)
        {
            string StrNum = "";
            double SweepTimeD = 0;
            double divider = 0;

            // The multiplier is chosen by exact equality on coeff. Only 0.001 scales the number,
            // by 1000, so typing 2 with that coeff gives 2000. Every other coeff leaves the number
            // as typed.
            if (coeff == 0.000001)
                divider = 1;
            else if (coeff == 0.001)
                divider = 1000;
            else if (coeff == 1000)
                divider = 1;
            else
                divider = 1;


            if (ExtractNumFromString(txtParamEdit.Text, out StrNum))
            {                
                try
                {
                    SweepTimeD = double.Parse(StrNum) * divider;
                }
                catch (Exception ex)
                {
                    LoadMenuSetupCb(LBL_LOAD_SETUP_SWEEP_TIME);
                    InitPlot(kKeepGrid);
                    return 0;
                }

                // Convert.ToInt32 rounds to the nearest integer, with halves going to the even
                // neighbour, before CheckAndSetSweepTime fits the value to the limits.
                SweepTime.UiVal = Convert.ToInt32(SweepTimeD);
                CheckAndSetSweepTime();
            }

            LoadMenuSetupCb(LBL_LOAD_SETUP_SWEEP_TIME);
            InitPlot(kKeepGrid);

            return 0;
        }

        //==============================================================================
        private int SetMeasPointTime(double coeff)
        {
            string StrNum = "";
            double MeasTimeD = 0;
            double divider;

            // Here 0.000001 scales by 1000 and 0.001 by 1,000,000, while other coeffs leave the
            // number unscaled. For example, 5 with coeff 0.000001 becomes 5000.
            if (coeff == 0.000001)
                divider = 1000;
            else if (coeff == 0.001)
                divider = 1000000;
            else if (coeff == 1000)
                divider = 1;
            else
                divider = 1;

            if (ExtractNumFromString(txtParamEdit.Text, out StrNum))
            {                
                try
                {
                    MeasTimeD = double.Parse(StrNum) * divider;
                }
                catch (Exception ex)
                {
                    LoadMenuSetupCb(LBL_LOAD_SETUP_MEAS_POINT_TIME);
                    InitPlot(kKeepGrid);
                    return 0;
                }
                
                MeasPointTime.UiVal = Convert.ToInt32(MeasTimeD);
                // A value below the filter's minimum is raised to it, and sweep time is then
                // recomputed from the result.
                if(MeasPointTime.UiVal < MinMeasTimeVector[BwFilterIdx.UiVal])
                    MeasPointTime.UiVal = MinMeasTimeVector[BwFilterIdx.UiVal];
                ReCalcSweepTime();
            }

            LoadMenuSetupCb(LBL_LOAD_SETUP_MEAS_POINT_TIME);
            InitPlot(kKeepGrid);

            return 0;
        }


        //==============================================================================
        private int SetupParamUp(double coeff)
            
        {
            // SelectedButton 1 steps the filter, 2 the point count and 3 the sweep time. Button 4
            // steps per-point time only in ServiceMode and otherwise does nothing. After a step,
            // if no text is selected, all of it is selected so the next typed entry replaces it.
            switch (SelectedButton)
            {
                case 1:
                    SetFilterBwtIncr(IncrDirection.Up, 1);
                    if (txtParamEdit.SelectionLength == 0)
                        txtParamEdit.SelectAll();
                    break;
                case 2:
                    SetSweepPointIncr(IncrDirection.Up, 1);
                    if (txtParamEdit.SelectionLength == 0)
                        txtParamEdit.SelectAll();
                    break;
                case 3:
                    SetSweepTimeIncr(IncrDirection.Up, 1);
                    if (txtParamEdit.SelectionLength == 0)
                        txtParamEdit.SelectAll();
                    break;
                case 4:
                    if(ServiceMode)
                    {
                        SetMeasPointTimeIncr(IncrDirection.Up, 1);
                        if (txtParamEdit.SelectionLength == 0)
                            txtParamEdit.SelectAll();
                    }
                    break;
            }

            return 0;
        }

        //==============================================================================
        private int SetupParamDown(double coeff)
        {
            // Uses the same button mapping as SetupParamUp, stepping each value down. Button 4
            // again acts only in ServiceMode.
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
                    if (ServiceMode)
                    {
                        SetMeasPointTimeIncr(IncrDirection.Down, 1);
                        if (txtParamEdit.SelectionLength == 0)
                            txtParamEdit.SelectAll();
                    }
                    break;
            }

            return 0;
        }

        //==============================================================================
        private int SetUITimeIncr(IncrDirection IncrDir, double IncrCount)
        {
            // No range check is made here beyond what Incr applies itself. Only the second setup
            // menu's label is refreshed.
            UIRefreshTime.Incr(IncrDir, IncrCount);
            LoadMenuSetup2Cb(LBL_LOAD_SETUP2_UI_TIME);
            return 0;
        }

        //==============================================================================
        private int SetUITime(double coeff)
        {            
            // The parsed value is stored without a range check. On a parse failure, the second
            // setup menu is loaded with its normal label rather than the UI-time label.
            string StrNum = "";
            int UIRefreshTimeInMilisec = 0;

            if (ExtractNumFromString(txtParamEdit.Text, out StrNum))
            {                
                try
                {
                    UIRefreshTimeInMilisec = int.Parse(StrNum, System.Globalization.NumberStyles.AllowThousands);
                }
                catch (Exception ex)
                {
                    LoadMenuSetup2Cb(LBL_LOAD_SETUP2_NORMAL);
                    return 0;
                }
                UIRefreshTime.UiVal = UIRefreshTimeInMilisec;
            }
            
            LoadMenuSetup2Cb(LBL_LOAD_SETUP2_UI_TIME);
            return 0;
        }

        //==============================================================================
        private int Setup2ParamUp(double coeff)
        {
            
            // On the second setup page, button 1 steps the knob ratio and button 2 the UI refresh
            // time. Buttons 3 and 4 do nothing.
            switch (SelectedButton)
            {
                case 2:
                    SetUITimeIncr(IncrDirection.Up, 1);
                    break;
                case 1:
                    SetStepKnobRatioIncr(IncrDirection.Up, 1);
                    break;
                case 3:
                    break;
                case 4:
                    break;
            }

            return 0;
        }

        //==============================================================================
        private int Setup2ParamDown(double coeff)
        {
            
            switch (SelectedButton)
            {
                case 2:
                    SetUITimeIncr(IncrDirection.Down, 1);
                    break;
                case 1:
                    SetStepKnobRatioIncr(IncrDirection.Down, 1);
                    break;
                case 3:
                    break;
                case 4:
                    break;
            }

            return 0;
        }

        //==============================================================================
        private int SetStepKnobRatioIncr(IncrDirection IncrDir, double IncrCount)
        {
            // Steps the knob ratio and refreshes only its menu label.
            StepKnobRatio.Incr(IncrDir, IncrCount);
            LoadMenuSetup2Cb(LBL_LOAD_SETUP2_STEP_KNOB_RATIO);
            return 0;
        }

        //==============================================================================
        private int SetStepKnobRatio(double coeff)
        {
            // Parses an integer the same way SetUITime does and stores it without a range check. A
            // parse failure loads the normal second-page label.
            string StrNum = "";
            int stepKnobRatioValue = 0;

            if (ExtractNumFromString(txtParamEdit.Text, out StrNum))
            {                
                try
                {
                    stepKnobRatioValue = int.Parse(StrNum, System.Globalization.NumberStyles.AllowThousands);
                }
                catch (Exception ex)
                {
                    LoadMenuSetup2Cb(LBL_LOAD_SETUP2_NORMAL);
                    return 0;
                }
                StepKnobRatio.UiVal = stepKnobRatioValue;
            }

            LoadMenuSetup2Cb(LBL_LOAD_SETUP2_STEP_KNOB_RATIO);
            return 0;
        }

        //==============================================================================
        private void UpdateCalStatus(CalCompatibleResult CalResultS11, CalCompatibleResult CalResultS21)
        {
            // Copies a compatibility result into the plotter's status only for calibrations that
            // are enabled. A disabled calibration, or a result not listed, leaves the plotter's
            // status unchanged.
            if (CalibrationS11Enabled)
            {
                switch (CalResultS11)
                {
                    case CalCompatibleResult.Incompatible:
                        plotter1.CalStatusS11 = CalibrationStatus.Uncal;
                        break;
                    case CalCompatibleResult.Interpolate:
                        plotter1.CalStatusS11 = CalibrationStatus.CalInterp;
                        break;
                    case CalCompatibleResult.Matching:
                        plotter1.CalStatusS11 = CalibrationStatus.Cal;
                        break;
                }

            }

            if (CalibrationS21Enabled)
            {
                switch (CalResultS21)
                {
                    case CalCompatibleResult.Incompatible:
                        plotter1.CalStatusS21 = CalibrationStatus.Uncal;
                        break;
                    case CalCompatibleResult.Interpolate:
                        plotter1.CalStatusS21 = CalibrationStatus.CalInterp;
                        break;
                    case CalCompatibleResult.Matching:
                        plotter1.CalStatusS21 = CalibrationStatus.Cal;
                        break;
                }
            }
        }

        //==============================================================================
        private void UpdateCalStatus(double NewStartFreq, double NewStopFreq, int NewSweepPointNumber)
        {
            // Both stored user calibrations are asked how well they fit the given start, stop and
            // point count. Their results then drive the status update.
            CalCompatibleResult CalResultS11 = UserCalS11.CalcCompatibleResult(NewStartFreq, NewStopFreq, NewSweepPointNumber);
            CalCompatibleResult CalResultS21 = UserCalS21.CalcCompatibleResult(NewStartFreq, NewStopFreq, NewSweepPointNumber);

            UpdateCalStatus(CalResultS11, CalResultS21);
        }

        //==============================================================================
        private void ActivateTraceForCalib(TraceMeas meas)
        {
            // If no trace is on, trace 0 is used and traces 0 to 3 are written directly, so
            // TraceStateVector needs at least four entries. Otherwise the selected trace stays on
            // and every other trace is turned off.
            bool TraceIsON = false;

            Int32 tracetoActivate;
            for (int i = 0; i < TraceStateVector.Length; i++)
            {
                if (TraceStateVector[i] == TraceState.ON)
                {
                    TraceIsON = true;
                    break;
                }
            }

            if (!TraceIsON)
            {
                tracetoActivate = 0;
                TraceStateVector[0] = TraceState.ON;
                TraceStateVector[1] = TraceState.OFF;
                TraceStateVector[2] = TraceState.OFF;
                TraceStateVector[3] = TraceState.OFF;
            }
            else
            {
                tracetoActivate = TraceSelected - 1;
                for (int i = 0; i < TraceStateVector.Length; i++)
                {
                    if (i != tracetoActivate)
                    {
                        TraceStateVector[i] = TraceState.OFF;
                    }
                }
                TraceStateVector[tracetoActivate] = TraceState.ON;
            }

            // The chosen trace is set to the requested measurement in LogMag with plain data
            // display, whichever case picked it.
            TraceMeasVector[tracetoActivate] = meas;
            TraceFormatVector[tracetoActivate] = TraceFormat.LogMag;
            TraceDisplayModeVector[tracetoActivate] = TraceDisplayMode.Data;
            TraceAdvOptionVector[tracetoActivate] = TraceAdvOption.None;

            
            // UICalibMode is set before the plot is rebuilt and the trace buttons are relabelled.
            UICalibMode = true;


            InitPlot(kNoGrid);
            UpdateTraceButtonText();
        }

        //==============================================================================
        private void UpdateStartCalParamS11(int CalType, int MeasMask, int Cal)
        {
            // Packs CalType into bits 0 to 7, MeasMask into bits 8 to 15 and Cal from bit 16 up.
            // Starting from 0, CalType 1, mask 2 and step 3 give 0x030201. The values are only
            // ORed in, so bits already set in CalStartParamS11 stay set.
            CalStartParamS11 |= CalType;
            CalStartParamS11 |= (MeasMask << 8);
            CalStartParamS11 |= (Cal << 16);
        }

        //==============================================================================
        private void UpdateStartCalParamS21(int CalType, int MeasMask, int Cal)
        {
            // Same packing as UpdateStartCalParamS11, applied to the S21 field.
            CalStartParamS21 |= CalType;
            CalStartParamS21 |= (MeasMask << 8);
            CalStartParamS21 |= (Cal << 16);
        }

        //==============================================================================
        private byte CalcCalStatusByte()
        {
            // The low nibble holds S11 and the high nibble S21. Each is 0 when that calibration is
            // disabled, 1 when uncalibrated and 2 when calibrated or interpolated. With S11
            // calibrated and S21 disabled the byte is 0x02; with both uncalibrated it is 0x11.
            int StatusS11 = 0;
            int StatusS21 = 0;

            if(CalibrationS11Enabled)
            {
                if (plotter1.CalStatusS11 == CalibrationStatus.Uncal)
                    StatusS11 = 1;
                else if (plotter1.CalStatusS11 == CalibrationStatus.CalInterp || plotter1.CalStatusS11 == CalibrationStatus.Cal)
                    StatusS11 = 2;
            }

            if (CalibrationS21Enabled)
            {
                if (plotter1.CalStatusS21 == CalibrationStatus.Uncal)
                    StatusS21 = 1;
                else if (plotter1.CalStatusS21 == CalibrationStatus.CalInterp || plotter1.CalStatusS21 == CalibrationStatus.Cal)
                    StatusS21 = 2;
            }

            byte calStatus = 0;
            calStatus |= (byte)StatusS11;
            calStatus |= (byte)(StatusS21 << 4);

            return calStatus;
        }

        //==============================================================================
        private void StartOpenCalS11()
        {
            // Switches the display to an S11 trace, packs the open step into the S11 command,
            // raises the start flag and records CAL_OPEN_OK so that DoneCalS11 can later test it.
            ActivateTraceForCalib(TraceMeas.S11);

            UpdateStartCalParamS11(CAL_3TERMS, MEAS_STATUS_MASK_S11, CAL_3TERMS_OPEN);
            StartCalFlagS11 = true;
            CalPerformedStatus |= CAL_OPEN_OK;
            lblCalibration.Visible = true;
            plotter1.RedrawGrid();
        }

        //==============================================================================
        private void StartShortCalS11()
        {
            // Same sequence as StartOpenCalS11, packing the short step and recording CAL_SHORT_OK.
            ActivateTraceForCalib(TraceMeas.S11);

            UpdateStartCalParamS11(CAL_3TERMS, MEAS_STATUS_MASK_S11, CAL_3TERMS_SHORT);
            StartCalFlagS11 = true;
            CalPerformedStatus |= CAL_SHORT_OK;
            lblCalibration.Visible = true;
            plotter1.RedrawGrid();
        }

        //==============================================================================
        private void StartLoadCalS11()
        {
            // Same sequence as StartOpenCalS11, packing the load step and recording CAL_LOAD_OK.
            ActivateTraceForCalib(TraceMeas.S11);

            UpdateStartCalParamS11(CAL_3TERMS, MEAS_STATUS_MASK_S11, CAL_3TERMS_LOAD);
            StartCalFlagS11 = true;
            CalPerformedStatus |= CAL_LOAD_OK;
            lblCalibration.Visible = true;
            plotter1.RedrawGrid();
        }

        //==============================================================================
        private void ResetCalS11()
        {
            // Clears the bits under mask 0x07, the same mask DoneCalS11 requires, so all three S11
            // steps must be measured again. The stored user calibration is kept.
            CalPerformedStatus &= ~0x07;
            plotter1.CalStatusS11 = CalibrationStatus.Uncal;
            ForceSendSweepTable = true;
            plotter1.RedrawGrid();
        }

        //==============================================================================
        private void InvalidateCalS11()
        {
            // Does what ResetCalS11 does and also discards the stored S11 user calibration.
            ResetCalS11();
            UserCalS11.Discard();
        }

        //==============================================================================
        private void DoneCalS11()
        {
            // Acts only when every bit of 0x07 is set. Otherwise it returns without doing
            // anything. Once all three steps are recorded, it packs the done command, marks S11 as
            // calibrated, restores the traces shown before calibration and passes the current
            // sweep to UserCalS11.Done, then switches the display mode and loads setup menu page
            // 0.
            int calDoneFlag = 0x07;

            if ((CalPerformedStatus & calDoneFlag) == calDoneFlag)
            {
                // perform cal

                UpdateStartCalParamS11(CAL_DONE, MEAS_STATUS_MASK_S11, 0x00);
                StartCalFlagS11 = true;

                plotter1.CalStatusS11 = CalibrationStatus.Cal;
                RestorePreCalibrationTraceStatus();

                UserCalS11.Done(StartFrequency.UiVal, StopFrequency.UiVal, SweepPointN.UiVal);
                MenuTraceDisplayModeButton(6);
                LoadMenuSetup(0);
            }
        }

        //==============================================================================
        private void DoneCalFactoryS11()
        {
            // Uses the same gate as DoneCalS11 but packs the factory-done command and leaves the
            // S11 status as uncalibrated. The menus are not changed.
            int calDoneFlag = 0x07;

            if ((CalPerformedStatus & calDoneFlag) == calDoneFlag)
            {
                // activate factory cal
                UpdateStartCalParamS11(CAL_DONE_FACTORY, MEAS_STATUS_MASK_S11, 0x0);
                StartCalFlagS11 = true;

                plotter1.CalStatusS11 = CalibrationStatus.Uncal;
                RestorePreCalibrationTraceStatus();

                UserCalS11.Done(StartFrequency.UiVal, StopFrequency.UiVal, SweepPointN.UiVal);

            }
        }

        //==============================================================================
        private void EnableCalibrationS11(bool CalibEnabled)
        {           
            // The flag is mirrored into the plotter so that the grid redraw reflects it.
            CalibrationS11Enabled = CalibEnabled;
            plotter1.CalibrationS11Enabled = CalibrationS11Enabled;
            plotter1.RedrawGrid();
        }
        
        //==============================================================================
        private void StartThroughCalS21()
        {
            // Same sequence as the S11 steps, for an S21 trace with the through step, recording
            // CAL_THROUGH_OK.
            ActivateTraceForCalib(TraceMeas.S21);

            UpdateStartCalParamS21(CAL_3TERMS, MEAS_STATUS_MASK_S21, CAL_3TERMS_THROUGH);
            StartCalFlagS21 = true;
            CalPerformedStatus |= CAL_THROUGH_OK;
            lblCalibration.Visible = true;
            plotter1.RedrawGrid();
        }

        //==============================================================================
        private void ResetCalS21()
        {
            // Clears only the through bit, leaving the S11 step bits as they are.
            CalPerformedStatus &= ~CAL_THROUGH_OK;
            plotter1.CalStatusS21 = CalibrationStatus.Uncal;
            ForceSendSweepTable = true;
            plotter1.RedrawGrid();
        }

        //==============================================================================
        private void InvalidateCalS21()
        {
            ResetCalS21();
            UserCalS21.Discard();
        }

        //==============================================================================
        private void DoneCalS21()
        {
            // S21 needs only the through step to be recorded. Once it is, the same completion
            // sequence as S11 runs, without the menu changes.
            if((CalPerformedStatus & CAL_THROUGH_OK) == CAL_THROUGH_OK)
            {
                // perform cal

                UpdateStartCalParamS21(CAL_DONE, MEAS_STATUS_MASK_S21, 0x00);
                StartCalFlagS21 = true;

                plotter1.CalStatusS21 = CalibrationStatus.Cal;
                RestorePreCalibrationTraceStatus();

                UserCalS21.Done(StartFrequency.UiVal, StopFrequency.UiVal, SweepPointN.UiVal);
            }
        }
    }
}
