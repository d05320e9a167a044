/*
 * Manages the per-trace display scale of the DTF form: the reference level, the reference position
 * and the index of the per-division step. Each value is kept in a two-dimensional array indexed by
 * [traceMeasId, traceIndex], with traceMeasId taken from GetTraceMeasId for the trace's current
 * format, so switching a trace's format shows the settings stored for that format.
 * ScaleParamUp/ScaleParamDown step the selected value through the Set*Incr methods, which clamp it
 * and then call InitPlotCb and LoadScaleMenuCb. SetRefLevel, SetRefPosition and SetPointPerDivIdx
 * parse txtParamEdit, store and clamp the value, then call LoadMenuScale and InitPlot. The
 * per-division figure shown on labels is a lookup of the stored index into a format-specific
 * table.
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
        private void CheckRefLevel(int traceIndex)
        {
            // Clamps the reference level of one trace to the range for its current format, then
            // rounds it to one decimal. For Smith, and for any format the switch does not list,
            // both limits stay 0, so the two tests force the value to 0.
            double limitMin = 0;
            double limitMax = 0;

            switch (TraceFormatVector[traceIndex])
            {
                case TraceFormat.LogMag:
                    limitMin = RefLevelDbMin;
                    limitMax = RefLevelDbMax;
                    break;
                case TraceFormat.Phase:
                    limitMin = RefLevelDegMin;
                    limitMax = RefLevelDegMax;
                    break;
                case TraceFormat.SWR:
                    limitMin = RefLevelSwrMin;
                    limitMax = RefLevelSwrMax;
                    break;
                case TraceFormat.Smith:
                    break;
            }


            // Only the slot belonging to the format now shown is checked; the stored levels of the
            // trace's other formats are left as they are.
            int traceMeasId = GetTraceMeasId(TraceFormatVector[traceIndex]);
            if (RefLevel[traceMeasId, traceIndex].UiVal < limitMin)
                RefLevel[traceMeasId, traceIndex].UiVal = limitMin;

            if (RefLevel[traceMeasId, traceIndex].UiVal > limitMax)
                RefLevel[traceMeasId, traceIndex].UiVal = limitMax;

            // Rounding runs after the clamp, so the stored value never has more than one decimal.
            // For example, 2.25 becomes 2.3 because midpoints round away from zero.
            RefLevel[traceMeasId, traceIndex].UiVal = Math.Round(RefLevel[traceMeasId, traceIndex].UiVal, 1, MidpointRounding.AwayFromZero);
        }

        //==============================================================================
        private void CheckRefPosition(int traceIndex)
        {
            // The same RefPositionMin..RefPositionMax bounds apply to every format; only the slot
            // of the current format is clamped.
            int traceMeasId = GetTraceMeasId(TraceFormatVector[traceIndex]);

            if (RefPosition[traceMeasId, traceIndex].UiVal < RefPositionMin)
                RefPosition[traceMeasId, traceIndex].UiVal = RefPositionMin;

            if (RefPosition[traceMeasId, traceIndex].UiVal > RefPositionMax)
                RefPosition[traceMeasId, traceIndex].UiVal = RefPositionMax;
        }

        //==============================================================================
        private void CheckPointPerDivIdx(int traceIndex)
        {
            // Despite its name, ArrayLength holds the highest valid index of the format's table
            // (Length - 1). For Smith it stays 0, so the index is forced to 0.
            int ArrayLength = 0;


            int traceMeasId = GetTraceMeasId(TraceFormatVector[traceIndex]);

            switch (TraceFormatVector[traceIndex])
            {
                case TraceFormat.LogMag:                    
                    ArrayLength = PointPerDiv_LogMag.Length - 1;
                    break;
                case TraceFormat.Phase:
                    ArrayLength = PointPerDiv_Phase.Length - 1;
                    break;
                case TraceFormat.SWR:
                    ArrayLength = PointPerDiv_SWR.Length - 1;
                    break;
                case TraceFormat.Smith:
                    break;
            }

            // This clamp keeps the index usable by FormatScaleString, which reads the table at
            // this index without a check of its own.
            if (PointPerDivIdx[traceMeasId, traceIndex].UiVal < 0)
                PointPerDivIdx[traceMeasId, traceIndex].UiVal = 0;

            if (PointPerDivIdx[traceMeasId, traceIndex].UiVal > ArrayLength)
                PointPerDivIdx[traceMeasId, traceIndex].UiVal = ArrayLength;
        }

        //==============================================================================
        private void SetScaleDefaultParameter()
        {
            // Restores defaults for the LogMag and Phase slots of every trace. The SWR slots are
            // not touched here. Both formats get the same RefLevelDefault and RefPositionDefault,
            // but each has its own default per-division index.
            int traceMeasId = 0;

            for (int i = 0; i < NumOfTrace; i++)
            {
                traceMeasId = GetTraceMeasId(TraceFormat.LogMag);
                RefLevel[traceMeasId, i].UiVal = RefLevelDefault;                
                RefPosition[traceMeasId, i].UiVal = RefPositionDefault;
                PointPerDivIdx[traceMeasId, i].UiVal = PointPerDivIdx_dB_Default;

                traceMeasId = GetTraceMeasId(TraceFormat.Phase);
                RefLevel[traceMeasId, i].UiVal = RefLevelDefault;
                RefPosition[traceMeasId, i].UiVal = RefPositionDefault;
                PointPerDivIdx[traceMeasId, i].UiVal = PointPerDivIdx_Deg_Default;
            }

        }

        //==============================================================================
        private void SetPointPerDivDefaultValue(int traceIndex)
        {
            // Resets only the per-division index of the trace's current format to that format's
            // default. Smith leaves the value unchanged.
            int traceMeasId = GetTraceMeasId(TraceFormatVector[traceIndex]);

            switch (TraceFormatVector[traceIndex])
            {
                case TraceFormat.LogMag:
                    PointPerDivIdx[traceMeasId, traceIndex].UiVal = PointPerDivIdx_dB_Default;
                    break;
                case TraceFormat.Phase:
                    PointPerDivIdx[traceMeasId, traceIndex].UiVal = PointPerDivIdx_Deg_Default;
                    break;
                case TraceFormat.SWR:
                    PointPerDivIdx[traceMeasId, traceIndex].UiVal = PointPerDivIdx_SWR_Default;
                    break;
                case TraceFormat.Smith:
                    break;
            }

            if (TraceFormatVector[traceIndex] == TraceFormat.LogMag)
                PointPerDivIdx[traceMeasId, traceIndex].UiVal = PointPerDivIdx_dB_Default;

            if (TraceFormatVector[traceIndex] == TraceFormat.Phase)
                PointPerDivIdx[traceMeasId, traceIndex].UiVal = PointPerDivIdx_Deg_Default;
        }

        //==============================================================================
        private void SetRefLevelDefaultValue(int traceIndex)
        {
            // Applies the same RefLevelDefault whatever the format is, and does no clamping.
            // Callers that need the format's range must run CheckRefLevel afterwards.
            int traceMeasId = GetTraceMeasId(TraceFormatVector[traceIndex]);

            RefLevel[traceMeasId, traceIndex].UiVal = RefLevelDefault;                
        }

        //==============================================================================
        private void SetRefPositionForCalibrationDefaultValue(int traceIndex)
        {
            // Uses the calibration default position rather than the normal one.
            // SetRefPositionFromDefaultValue chooses between this method and the next.
            int traceMeasId = GetTraceMeasId(TraceFormatVector[traceIndex]);

            RefPosition[traceMeasId, traceIndex].UiVal = RefPositionForCalibrationDefault;
        }

        //==============================================================================
        private void SetRefPositionDefaultValue(int traceIndex)
        {
            int traceMeasId = GetTraceMeasId(TraceFormatVector[traceIndex]);

            RefPosition[traceMeasId, traceIndex].UiVal = RefPositionDefault;
        }
    

        //==============================================================================
        private string FormatScaleString(int traceIndex)
        {
            // Builds a label such as "10dB/div" by reading the format's table at the stored index.
            // The index must already be in range, or the array access throws. For Smith the value
            // text and unit both stay empty, so the result is "".
            string lbl = "";
            string format = "";
            string formattedString = "";
            double doubleValue = 0;

            int traceMeasId = GetTraceMeasId(TraceFormatVector[traceIndex]);

            switch (TraceFormatVector[traceIndex])
            {
                case TraceFormat.Phase:
                    format = "°/div";
                    doubleValue = PointPerDiv_Phase[PointPerDivIdx[traceMeasId, traceIndex].UiVal];
                    // "##0" prints a whole number. The SWR case below keeps one decimal instead,
                    // so a step of 0.5 shows as "0.5SWR/div".
                    formattedString = doubleValue.ToString("##0");
                    break;
                case TraceFormat.LogMag:
                    format = "dB/div";
                    doubleValue = PointPerDiv_LogMag[PointPerDivIdx[traceMeasId, traceIndex].UiVal];
                    formattedString = doubleValue.ToString("##0");                    
                    break;
                case TraceFormat.SWR:
                    format = "SWR/div";
                    doubleValue = PointPerDiv_SWR[PointPerDivIdx[traceMeasId, traceIndex].UiVal];                    
                    formattedString = doubleValue.ToString("##0.0");                    
                    break;
                case TraceFormat.Smith:
                    break;
            }
            
            lbl = string.Format("{0}{1}", formattedString, format);

            return lbl;
        }

        //==============================================================================
        private string FormatScaleUnit(int traceIndex)
        {
            // Returns the same unit suffix FormatScaleString appends, without the number. Smith
            // gives "".
            string lbl = "";

            switch (TraceFormatVector[traceIndex])
            {
                case TraceFormat.Phase:
                    lbl = "°/div";
                    break;
                case TraceFormat.LogMag:
                    lbl = "dB/div";
                    break;
                case TraceFormat.SWR:
                    lbl = "SWR/div";
                    break;
                case TraceFormat.Smith:
                    break;
            }

            return lbl;
        }    

        //==============================================================================
        private string FormatRefLevel(int traceIndex)
        {
            // Formats the reference level with one decimal followed by its unit, so -20 in LogMag
            // reads "-20.0dB". For Smith no branch matches and the result is "".
            string lbl = "";
            string format = "";
            string formattedString = "";
            int traceMeasId = GetTraceMeasId(TraceFormatVector[traceIndex]);

            if (TraceFormatVector[traceIndex] == TraceFormat.Phase)
            {
                format = "°";                
                double localDouble = RefLevel[traceMeasId, traceIndex].UiVal;
                formattedString = localDouble.ToString("##0.0");
            }
            
            if (TraceFormatVector[traceIndex] == TraceFormat.LogMag)
            {
                format = "dB";                
                double localDouble = RefLevel[traceMeasId, traceIndex].UiVal;
                formattedString = localDouble.ToString("##0.0");
            }
            
            if (TraceFormatVector[traceIndex] == TraceFormat.SWR)
            {
                format = "SWR";
                formattedString = RefLevel[traceMeasId, traceIndex].UiVal.ToString("##0.0");
            }
            
            lbl = string.Format("{0}{1}", formattedString, format);
            return lbl;
        }

        //==============================================================================
        private string FormatRefLevelUnit(int traceIndex)
        {
            // Returns the unit alone, matching the suffix FormatRefLevel appends. Any other format
            // gives "".
            string lbl = "";

            if (TraceFormatVector[traceIndex] == TraceFormat.Phase)
                lbl = "°";
            

            if (TraceFormatVector[traceIndex] == TraceFormat.LogMag)
                lbl = "dB";
            

            if (TraceFormatVector[traceIndex] == TraceFormat.SWR)
                lbl = "SWR";

            return lbl;
        }

        //==============================================================================
        private string FormatRefPos(int traceIndex)
        {
            // Gives the stored reference position as plain text with no unit and no fixed
            // decimals.
            string lbl = "";
            int traceMeasId = GetTraceMeasId(TraceFormatVector[traceIndex]);

            lbl = RefPosition[traceMeasId, traceIndex].UiVal.ToString();

            return lbl;
        }

        //==============================================================================
        private int SetRefLevelIncr(IncrDirection IncrDir, double IncrCount)
        {
            // TraceSelected is 1-based, so subtracting one gives the array index. The step size
            // comes from the value's own Incr. The result is rounded, then clamped by
            // CheckRefLevel, which rounds again after the clamp. Last, the plot is redrawn keeping
            // the grid and the menu label is refreshed. The method always returns 0.
            int traceIndex = TraceSelected - 1;

            int traceMeasId = GetTraceMeasId(TraceFormatVector[traceIndex]);

            RefLevel[traceMeasId, traceIndex].Incr(IncrDir, IncrCount);


            RefLevel[traceMeasId, traceIndex].UiVal = Math.Round(RefLevel[traceMeasId, traceIndex].UiVal, 1, MidpointRounding.AwayFromZero);
            CheckRefLevel(traceIndex);
            InitPlotCb(kKeepGrid);
            LoadScaleMenuCb(LBL_LOAD_SCL_REF_LEVEL);
            return 0;
        }

        //==============================================================================
        private int SetRefPosIncr(IncrDirection IncrDir, double IncrCount)
        {
            // Steps the reference position of the selected trace, clamps it to the shared position
            // bounds, then redraws and refreshes the menu label.
            int traceIndex = TraceSelected - 1;
            int traceMeasId = GetTraceMeasId(TraceFormatVector[traceIndex]);

            RefPosition[traceMeasId, traceIndex].Incr(IncrDir, IncrCount);
            // TraceSelected - 1 is the same index as traceIndex above.
            CheckRefPosition(TraceSelected - 1);

            InitPlotCb(kKeepGrid);
            LoadScaleMenuCb(LBL_LOAD_SCL_REF_POS);

            return 0;
        }

        //==============================================================================
        private int SetPointPerDivIdxIncr(IncrDirection IncrDir, double IncrCount)
        {
            // Steps the index into the per-division table, not the per-division value itself. The
            // clamp that follows keeps the index inside the current format's table.
            int traceIndex = TraceSelected - 1;
            int traceMeasId = GetTraceMeasId(TraceFormatVector[traceIndex]);

            PointPerDivIdx[traceMeasId, traceIndex].Incr(IncrDir, IncrCount);
            CheckPointPerDivIdx(traceIndex);
            InitPlotCb(kKeepGrid);
            LoadScaleMenuCb(LBL_LOAD_SCL_POINT_PER_DIV_IDX);

            return 0;
        }

        //==============================================================================
        private int SetRefLevel(double coeff)
        {            
            // Reads a number from txtParamEdit. If ExtractNumFromString finds none, nothing is
            // stored, but the menu and plot are still refreshed. If the text cannot be converted,
            // the catch refreshes them and returns early.
            string StrNum = "";
            double RefLevelInDouble = 0;

            int traceIndex = TraceSelected - 1;
            int traceMeasId = GetTraceMeasId(TraceFormatVector[traceIndex]);

            if (ExtractNumFromString(txtParamEdit.Text,out StrNum))
            {
                try
                {
                    RefLevelInDouble = Convert.ToDouble(StrNum);
                }
                catch (Exception ex)
                {
                    LoadMenuScale(LBL_LOAD_SCL_REF_LEVEL);
                    InitPlot(kKeepGrid);
                    return 0;
                }
                // The typed value is stored, rounded to one decimal and then clamped, so typing
                // 3.25 gives 3.3 before the range check.
                RefLevel[traceMeasId, traceIndex].UiVal = RefLevelInDouble;

                RefLevel[traceMeasId, traceIndex].UiVal = Math.Round(RefLevel[traceMeasId, traceIndex].UiVal, 1, MidpointRounding.AwayFromZero);
                CheckRefLevel(traceIndex);
            }
            
            LoadMenuScale(LBL_LOAD_SCL_REF_LEVEL);
            InitPlot(kKeepGrid);
            return 0;
        }

        //==============================================================================
        private void SetRefPositionFromDefaultValue(bool isShowS11)
        {

            // When isShowS11 is true, the calibration default is applied and the scale menu is not
            // reloaded. In both cases the position is clamped and the plot redrawn with the grid
            // kept.
            int traceIndex = TraceSelected - 1;  

                if (isShowS11)
                    SetRefPositionForCalibrationDefaultValue(traceIndex);
                else
                    SetRefPositionDefaultValue(traceIndex);

                CheckRefPosition(traceIndex);
                if (!isShowS11)
                    LoadMenuScale(LBL_LOAD_SCL_REF_POS);
                InitPlot(kKeepGrid);

        }

        //==============================================================================
        private int SetRefPosition(double coeff)
        {
            string StrNum = "";
            double RefPosInDouble = 0;

            int traceIndex = TraceSelected - 1;
            int traceMeasId = GetTraceMeasId(TraceFormatVector[traceIndex]);

            if (ExtractNumFromString(txtParamEdit.Text, out StrNum))
            {
                try
                {
                    RefPosInDouble = Convert.ToDouble(StrNum);
                }
                catch (Exception ex)
                {
                    LoadMenuScale(LBL_LOAD_SCL_REF_POS);
                    InitPlot(kKeepGrid);
                    return 0;
                }
                // Casting to int truncates toward zero, so 3.9 is stored as 3 and -2.7 as -2
                // before clamping.
                this.RefPosition[traceMeasId, traceIndex].UiVal = (int)RefPosInDouble;
                CheckRefPosition(traceIndex);
            }

            LoadMenuScale(LBL_LOAD_SCL_REF_POS);
            InitPlot(kKeepGrid);

            return 0;
        }


        //==============================================================================
        private int SetPointPerDivIdx(double coeff)
        {
            // The typed number must equal an entry of the format's preset table exactly. Only then
            // does the stored index change. Either way the menu and plot are refreshed.
            string StrNum = "";
            double PointPerDiv = 0;

            int traceIndex = TraceSelected - 1;
            int traceMeasId = GetTraceMeasId(TraceFormatVector[traceIndex]);
            
            if (ExtractNumFromString(txtParamEdit.Text, out StrNum))
            {                
                try
                {
                    PointPerDiv = Convert.ToDouble(StrNum);
                }
                catch (Exception ex)
                {
                    LoadMenuScale(LBL_LOAD_SCL_POINT_PER_DIV_IDX);
                    InitPlot(kKeepGrid);
                    return 0;
                }

                if (SearchInPointPerDivArray(traceMeasId, traceIndex, PointPerDiv))
                {
                    LoadMenuScale(LBL_LOAD_SCL_POINT_PER_DIV_IDX);
                    InitPlot(kKeepGrid);
                    return 0;
                }
            }

            LoadMenuScale(LBL_LOAD_SCL_POINT_PER_DIV_IDX);
            InitPlot(kKeepGrid);

            return 0;
        }

        //==============================================================================
        private bool SearchInPointPerDivArray(int TraceFormatId, int TraceIndex, double PointPerDiv)
        {
            // PointPerDivPreset is indexed by the same trace measurement id as PointPerDivIdx.
            // Exact double equality is used, so the first matching entry sets the index. With no
            // match, the method returns false and nothing changes.
            double[] selectedArray = PointPerDivPreset[TraceFormatId];
            for (int i = 0; i < selectedArray.Length; i++)
            {
                if (PointPerDiv == selectedArray[i])
                {
                    PointPerDivIdx[TraceFormatId, TraceIndex].UiVal = i;
                    return true;
                }
            }
            return false;
        }

        //==============================================================================
        private bool FindNearPointPerDivValue(int TraceFormatId, int TraceIndex, double PointPerDiv)
        {
            // Maps any value to the nearest table entry. Values below the first entry map to index
            // 0 and values above the last map to the last index. The search treats the table as
            // ascending. A NaN fails every comparison, leaves MatchedIdx at -1 and returns false.
            int MatchedIdx = -1;
            double minimum, maximum;

            double[] selectedArray = PointPerDivPreset[TraceFormatId];

            if (PointPerDiv < selectedArray[0])
            {
                MatchedIdx = 0;
            }
            else if (PointPerDiv > selectedArray[selectedArray.Length - 1])
            { 
                MatchedIdx = selectedArray.Length - 1;
            }
            else
            {
                for (int i = 0; i < selectedArray.Length; i++)
                {
                    if (PointPerDiv == selectedArray[i])
                    {
                        MatchedIdx = i;
                        break;
                    }
                    else if ((i < selectedArray.Length - 1) && (PointPerDiv > selectedArray[i]) && (PointPerDiv < selectedArray[i + 1]))
                    {
                        // With table [1, 2, 5, 10], a value of 3 lies 1 above 2 and 2 below 5, so
                        // index 1 is chosen. A value of 3.5 is equally far from both, and because
                        // the test is strict the tie goes to the upper index 2.
                        minimum = PointPerDiv - selectedArray[i];
                        maximum = selectedArray[i + 1] - PointPerDiv;

                        if (minimum < maximum)
                        {
                            MatchedIdx = i;
                        }
                        else
                        {
                            MatchedIdx = i + 1;
                        }
                        break;
                    }
                }
            }

            if (MatchedIdx >= 0)
            {
                PointPerDivIdx[TraceFormatId, TraceIndex].UiVal = MatchedIdx;
                return true;
            }

            return false;
        }

        //==============================================================================
        private int ScaleParamUp(double coeff)
        {
            // SelectedButton 1 steps the reference level, 2 the reference position and 3 the
            // per-division index, each by one step. Any other value does nothing. If no text is
            // selected afterwards, all of it is selected so the next typed entry replaces it.
            switch (SelectedButton)
            {
                case 1:
                    SetRefLevelIncr(IncrDirection.Up, 1);
                    if (txtParamEdit.SelectionLength == 0)
                        txtParamEdit.SelectAll();
                    break;
                case 2:
                    SetRefPosIncr(IncrDirection.Up, 1);
                    if (txtParamEdit.SelectionLength == 0)
                        txtParamEdit.SelectAll();
                    break;
                case 3:
                    SetPointPerDivIdxIncr(IncrDirection.Up, 1);
                    if (txtParamEdit.SelectionLength == 0)
                        txtParamEdit.SelectAll();
                    break;
            }

            return 0;
        }

        //==============================================================================
        private int ScaleParamDown(double coeff)
        {
            // Same button mapping as ScaleParamUp, stepping each value down by one.
            switch (SelectedButton)
            {
                case 1:
                    SetRefLevelIncr(IncrDirection.Down, 1);
                    if (txtParamEdit.SelectionLength == 0)
                        txtParamEdit.SelectAll();                    
                    break;
                case 2:
                    SetRefPosIncr(IncrDirection.Down, 1);
                    if (txtParamEdit.SelectionLength == 0)
                        txtParamEdit.SelectAll();                    
                    break;
                case 3:
                    SetPointPerDivIdxIncr(IncrDirection.Down, 1);
                    if (txtParamEdit.SelectionLength == 0)
                        txtParamEdit.SelectAll();                    
                    break;
            }

            return 0;
        }
    }
}
