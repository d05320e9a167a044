/*
 * Applies the values typed into txtParamEdit, or stepped with up/down actions, to the form's
 * scale, sweep and UI settings, then reloads the matching menu and redraws the plot. Scale
 * settings are stored per trace, in arrays indexed by the format row from GetTraceMeasId and the
 * 0-based selected trace. Sweep settings are linked: the bandwidth index picks a minimum per-point
 * time, and sweep time equals per-point time times point count divided by 1000, unless a requested
 * sweep time sets the per-point time instead. Calibration methods switch one trace to a LogMag
 * view and OR request fields into CalStartParamS11/S21 with a start flag. They track finished
 * steps in CalPerformedStatus and restore the saved trace layout on Done.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.IO.Ports;
using System.Windows.Forms;
using System.Xml.Serialization;

using PNA4500DllInterface;

namespace VECTOR
{
    public partial class VnaForm : Form
    {
        #region RefLevel management
        /// <summary>
        /// Reads the number extracted from txtParamEdit and stores it as the selected trace's
        /// reference level. The value is rounded to one decimal with midpoints away from zero, so
        /// 3.25 becomes 3.3 and -3.25 becomes -3.3. Whether or not the text holds a number, scale
        /// menu entry 1 is reloaded and the plot is reinitialised, so the editor then shows the
        /// stored value.
        /// </summary>
        private int SetRefLevel(double coeff)
        {
            string val;
            double newVal = 0.0;

            // TraceSelected is 1-based and must lie within the trace arrays, or indexing throws.
            // The row comes from the trace's format, so each format keeps its own reference level
            // per trace.
            int n = TraceSelected - 1;
            int measId = GetTraceMeasId(TraceFormatVector[n]);

            if (ExtractNumFromString(txtParamEdit.Text, out val))
            {
                // A parse failure leaves the stored level untouched and only refreshes the
                // display.
                try
                {
                    newVal = Convert.ToDouble(val);
                }
                catch (Exception)
                {
                    LoadMenuScale(1);
                    InitPlot(false);
                    return 0;
                }
                RefLevel[measId, n].UiVal = newVal;
                RefLevel[measId, n].UiVal = Math.Round(RefLevel[measId, n].UiVal, 1, MidpointRounding.AwayFromZero);
                // CheckRefLevel runs on the value already rounded and written into RefLevel.
                CheckRefLevel(n);
            }

            LoadMenuScale(1);
            InitPlot(false);
            return 0;
        }

        #endregion
        #region RefPosition management
        /// <summary>
        /// Same flow as SetRefLevel, for reference position and scale menu entry 2. The parsed
        /// value is cast to int, which truncates toward zero: 2.9 stores 2 and -2.9 stores -2.
        /// CheckRefPosition(n) runs after that.
        /// </summary>
        private int SetRefPosition(double coeff)
        {
            string val;
            double newVal = 0.0;

            int n = TraceSelected - 1;
            int measId = GetTraceMeasId(TraceFormatVector[n]);

            if (ExtractNumFromString(txtParamEdit.Text, out val))
            {
                try
                {
                    newVal = Convert.ToDouble(val);
                }
                catch (Exception)
                {
                    LoadMenuScale(2);
                    InitPlot(false);
                    return 0;
                }
                RefPosition[measId, n].UiVal = (int)(newVal);
                CheckRefPosition(n);
            }

            LoadMenuScale(2);
            InitPlot(false);
            return 0;
        }

        #endregion
        #region PointPerDivIdx management
        /// <summary>
        /// Selects a per-division preset by value. The typed number must equal one entry of the
        /// format's preset row exactly, because SearchInPointPerDivArray compares doubles with ==.
        /// Only a match refreshes scale menu entry 3 and the plot. A non-matching number, or text
        /// without a number, returns with nothing redrawn, while a parse failure does refresh.
        /// </summary>
        private int SetPointPerDivIdx(double coeff)
        {
            string val;
            double newVal = 0.0;

            int n = TraceSelected - 1;
            int measId = GetTraceMeasId(TraceFormatVector[n]);

            if (ExtractNumFromString(txtParamEdit.Text, out val))
            {
                try
                {
                    newVal = Convert.ToDouble(val);
                }
                catch (Exception)
                {
                    LoadMenuScale(3);
                    InitPlot(false);
                    return 0;
                }
                if (SearchInPointPerDivArray(measId, n, newVal))
                {
                    LoadMenuScale(3);
                    InitPlot(false);
                }
            }
            return 0;
        }

        #endregion
        #region SearchInPointPerDivArray
        /// <summary>
        /// Scans the preset row for the first entry equal to PointPerDiv and, on a hit, stores that
        /// entry's index, not its value. The first argument is used as the row of
        /// PointPerDivPreset, the same index GetTraceMeasId returns.
        /// </summary>
        private bool SearchInPointPerDivArray(int TraceFormatId, int TraceIndex, double PointPerDiv)
        {
            double[] PointPerDivVector;

            PointPerDivVector = PointPerDivPreset[TraceFormatId];
            for (int i = 0; i < PointPerDivVector.Length; i++)
            {
                if (PointPerDiv == PointPerDivVector[i])
                {
                    PointPerDivIdx[TraceFormatId, TraceIndex].UiVal = i;
                    return true;
                }
            }
            return false;
        }

        #endregion
        #region FindNearPointPerDivValue
        /// <summary>
        /// Snaps PointPerDiv to the nearest entry of the preset row and stores its index. The row
        /// must be non-empty and sorted ascending: values below the first entry give 0 and values
        /// above the last give the last index. Between two entries the closer wins and a tie goes
        /// to the upper one. With {1, 2, 5, 10}, 3 gives index 1, and 3.5, which is 1.5 from both,
        /// gives index 2.
        /// </summary>
        private bool FindNearPointPerDivValue(int TraceFormatId, int TraceIndex, double PointPerDiv)
        {
            int SearchResultId = -1;
            double dist_a, dist_b;

            double[] PointPerDivVector;
            PointPerDivVector = PointPerDivPreset[TraceFormatId];

            if (PointPerDiv < PointPerDivVector[0])
            {
                SearchResultId = 0;
            }
            else if (PointPerDiv > PointPerDivVector[PointPerDivVector.Length - 1])
            {
                SearchResultId = PointPerDivVector.Length - 1;
            }
            else
            {
                for (int i = 0; i < PointPerDivVector.Length; i++)
                {
                    if (PointPerDiv == PointPerDivVector[i])
                    {
                        SearchResultId = i;
                        break;
                    }
                    if ((i < PointPerDivVector.Length - 1) && (PointPerDiv > PointPerDivVector[i]) && (PointPerDiv < PointPerDivVector[i + 1]))
                    {
                        dist_a = PointPerDiv - PointPerDivVector[i];
                        dist_b = PointPerDivVector[i + 1] - PointPerDiv;
                        if (dist_a < dist_b) SearchResultId = i;
                        else SearchResultId = i + 1;
                        break;
                    }
                }
            }
            // SearchResultId stays -1 only when no check matched, as for NaN, where every
            // comparison is false, or for an unsorted row. The stored index is then left
            // unchanged.
            if (SearchResultId >= 0)
            {
                PointPerDivIdx[TraceFormatId, TraceIndex].UiVal = SearchResultId;
                return true;
            }
            return false;
        }
        #endregion
        #region ScaleParamUp management
        /// <summary>
        /// Applies an up step to the scale parameter behind the selected menu button: 1 reference
        /// level, 2 reference position, 3 per-division preset; other numbers do nothing. If nothing
        /// in the editor is selected afterwards, its whole text is selected, so typing replaces the
        /// shown value.
        /// </summary>
        private int ScaleParamUp(double coeff)
        {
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
                    SetPointPerDivIdxIncr(IncrDirection.Up, 1);
                    if (txtParamEdit.SelectionLength == 0)
                    {
                        txtParamEdit.SelectAll();
                    }
                    break;
            }
            return 0;
        }

        #endregion
        #region ScaleParamDown management
        /// <summary>
        /// Mirror of ScaleParamUp with downward steps and the same select-all of the editor text.
        /// </summary>
        private int ScaleParamDown(double coeff)
        {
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
                    SetPointPerDivIdxIncr(IncrDirection.Down, 1);
                    if (txtParamEdit.SelectionLength == 0)
                    {
                        txtParamEdit.SelectAll();
                    }
                    break;
            }
            return 0;
        }
        #endregion

        #region Filter BW management
        private string FormatFilterBwt()
        {
            string tmpStr = "";

            // Indexes FilterBwPresetStr with BwFilterIdx, so the string table needs an entry for
            // every index the bandwidth can take.
            tmpStr = string.Format("filter: {0}", FilterBwPresetStr[BwFilterIdx.UiVal]);

            return tmpStr;
        }
        private string FormatFilterBwtAvg()
        {
            string tmpStr = "";

            // The average count in this label is the constant 1.
            tmpStr = string.Format("avg {0}  filter: {1}", 1, FilterBwPresetStr[BwFilterIdx.UiVal]);

            return tmpStr;
        }
        /// <summary>
        /// Steps the bandwidth index and then updates everything derived from it. Both plot labels
        /// are rebuilt, per-point time is reset to the new bandwidth's minimum, and sweep time is
        /// recalculated, so any per-point time chosen earlier is lost. Setup menu entry 1 and the
        /// plot are refreshed last, so they show the new values.
        /// </summary>
        private int SetFilterBwtIncr(IncrDirection IncrDir, double IncrCount)
        {
            BwFilterIdx.Incr(IncrDir, IncrCount);
            plotter1.FilterBwString = FormatFilterBwt();
            plotter1.FilterBwAvgString = FormatFilterBwtAvg();
            MeasPointTime.UiVal = MinMeasTimeVector[BwFilterIdx.UiVal];
            ReCalcSweepTime();
            LoadMenuSetupCb(1);
            InitPlotCb(false);
            return 0;
        }

        #endregion
        #region Sweep Point management
        /// <summary>
        /// Steps the point-count index, takes the count from SweepPointNumberPreset, resets
        /// per-point time to the bandwidth minimum and recalculates sweep time. UpdateMkFreqIdx
        /// runs after the new count is set and before the plot is rebuilt. A SystemException from
        /// any step is caught and dropped: steps already done stay applied, the rest are skipped,
        /// and the method still returns 0.
        /// </summary>
        private int SetSweepPointIncr(IncrDirection IncrDir, double IncrCount)
        {
            try
            {
                SweepPointNumberIdx.Incr(IncrDir, IncrCount);
                SweepPointN.UiVal = SweepPointNumberPreset[SweepPointNumberIdx.UiVal];
                MeasPointTime.UiVal = MinMeasTimeVector[BwFilterIdx.UiVal];
                ReCalcSweepTime();
                UpdateMkFreqIdx();
                LoadMenuSetupCb(2);
                InitPlotCb(true);
            }
            catch (SystemException)
            {
            }

            return 0;
        }
        #endregion
        #region Sweep time management
        /// <summary>
        /// Steps sweep time and lets CheckAndSetSweepTime bring it into range and derive the
        /// per-point time before setup menu entry 3 is reloaded.
        /// </summary>
        private int SetSweepTimeIncr(IncrDirection IncrDir, double IncrCount)
        {
            SweepTime.Incr(IncrDir, IncrCount);
            CheckAndSetSweepTime();
            LoadMenuSetupCb(3);
            return 0;
        }
        /// <summary>
        /// Keeps the requested sweep time between the shortest possible sweep and SweepTimeMax, and
        /// derives the per-point time from it. The lower bound is integer arithmetic: point count
        /// times the bandwidth's minimum per-point time, divided by 1000 and truncated. With 200
        /// points and a minimum of 150 the bound is 30. A request of 30 or less resets per-point
        /// time to 150 and sweep time to 30, while 60 stays 60 with per-point time 60 * 1000 / 200
        /// = 300. Point count must be nonzero.
        /// </summary>
        private void CheckAndSetSweepTime()
        {
            int tmpSweepTime;
            tmpSweepTime = SweepPointN.UiVal * MinMeasTimeVector[BwFilterIdx.UiVal] / 1000;

            if (SweepTime.UiVal <= tmpSweepTime)
            {
                MeasPointTime.UiVal = MinMeasTimeVector[BwFilterIdx.UiVal];
                ReCalcSweepTime();
            }
            else if (SweepTime.UiVal >= SweepTimeMax)
            {
                SweepTime.UiVal = SweepTimeMax;
                MeasPointTime.UiVal = SweepTime.UiVal * 1000 / SweepPointN.UiVal;
            }
            else
            {
                MeasPointTime.UiVal = SweepTime.UiVal * 1000 / SweepPointN.UiVal;
            }
        }
        /// <summary>
        /// Steps per-point time and applies only a lower bound, the current bandwidth's minimum.
        /// Sweep time then follows from it, so SweepTimeMax is not applied on this path.
        /// </summary>
        private int SetMeasPointTimeIncr(IncrDirection IncrDir, double IncrCount)
        {
            MeasPointTime.Incr(IncrDir, IncrCount);
            if (MeasPointTime.UiVal < MinMeasTimeVector[BwFilterIdx.UiVal])
            {
                MeasPointTime.UiVal = MinMeasTimeVector[BwFilterIdx.UiVal];
            }
            ReCalcSweepTime();
            LoadMenuSetupCb(4);
            return 0;
        }
        /// <summary>
        /// Derives sweep time from per-point time: 300 per point with 200 points gives 300 * 200 /
        /// 1000 = 60. The paths that change per-point time, point count or bandwidth call this
        /// afterwards.
        /// </summary>
        private void ReCalcSweepTime()
        {
            SweepTime.UiVal = MeasPointTime.UiVal * SweepPointN.UiVal / 1000;
        }
        #endregion

        #region Filter BW management
        /// <summary>
        /// Looks for an exact match of freq in FilterBwPreset and, on a hit, sets the bandwidth
        /// index to that position. A value between presets is not snapped and returns false.
        /// </summary>
        private bool SearchInBWArray(int freq)
        {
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
        /// <summary>
        /// Parses the edited bandwidth, multiplies it by coeff, rounds to 6 decimals, multiplies by
        /// freqDivisor and truncates to int. The result must land exactly on a preset: 999.9999
        /// truncates to 999 and would not match 1000. A match resets per-point time to the new
        /// minimum and recalculates sweep time. Either way, setup menu entry 1 and the plot are
        /// refreshed.
        /// </summary>
        private int SetFilterBwt(double coeff)
        {
            string val;
            double newVal = 0.0;
            int newBw = 0;

            if (ExtractNumFromString(txtParamEdit.Text, out val))
            {
                try
                {
                    newVal = Convert.ToDouble(val);
                    newVal = newVal * coeff;
                    newVal = Math.Round(newVal, 6);
                }
                catch (Exception)
                {
                    LoadMenuSetupCb(1);
                    InitPlot(false);
                    return 0;
                }
                newBw = (int)(newVal * freqDivisor);
                if (SearchInBWArray(newBw))
                {
                    MeasPointTime.UiVal = MinMeasTimeVector[BwFilterIdx.UiVal];
                    ReCalcSweepTime();
                }
            }
            LoadMenuSetupCb(1);
            InitPlot(false);

            return 0;
        }

        #endregion
        #region Sweep point management
        /// <summary>
        /// Exact-match search in SweepPointNumberPreset. A hit sets the index and the point count
        /// together and reapplies the per-point minimum and sweep time, so all of them stay
        /// consistent. An unlisted count returns false with nothing changed.
        /// </summary>
        private bool SearchInPointNumberArray(int PointNumber)
        {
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
        /// <summary>
        /// Parses the point count allowing only thousands separators of the current culture: with a
        /// comma separator, 1,601 gives 1601, while a sign, surrounding spaces or a decimal point
        /// make Int32.Parse throw. Both paths reload setup menu entry 2, update marker frequency
        /// indices and rebuild the plot, even when nothing changed.
        /// </summary>
        private int SetSweepPoint(double coeff)
        {
            string val;
            int newVal = 0;

            if (ExtractNumFromString(txtParamEdit.Text, out val))
            {
                try
                {
                    newVal = Int32.Parse(val, System.Globalization.NumberStyles.AllowThousands);
                }
                catch (Exception)
                {
                    LoadMenuSetupCb(2);
                    UpdateMkFreqIdx();
                    InitPlot(true);
                    return 0;
                }
                // The search result is ignored: a count that is not a preset leaves the setting as
                // it was.
                SearchInPointNumberArray(newVal);
            }
            LoadMenuSetupCb(2);
            UpdateMkFreqIdx();
            InitPlot(true);

            return 0;
        }

        #endregion
        #region Sweep Time management
        /// <summary>
        /// Picks a multiplier by comparing coeff exactly with three constants: only 0.001 gives
        /// 1000, and any other coeff, including 0.000001 and 1000.0, gives 1. Text 2.5 with coeff
        /// 0.001 becomes 2500. Convert.ToInt32 rounds halves to even, so 2.5 with multiplier 1
        /// gives 2. The value is stored as sweep time and then passed through CheckAndSetSweepTime.
        /// </summary>
        private int SetSweepTime(double coeff)
        {
            string val;
            double newVal = 0.0;
            double mult;

            if (coeff == 0.000001)
                mult = 1.0;
            else if (coeff == 0.001)
                mult = 1000.0;
            else if (coeff == 1000.0)
                mult = 1;
            else
                mult = 1;

            if (ExtractNumFromString(txtParamEdit.Text, out val))
            {
                try
                {
                    newVal = Double.Parse(val) * mult;
                }
                catch (Exception)
                {
                    LoadMenuSetupCb(3);
                    InitPlot(false);
                    return 0;
                }
                SweepTime.UiVal = Convert.ToInt32(newVal);
                CheckAndSetSweepTime();
            }
            LoadMenuSetupCb(3);
            InitPlot(false);

            return 0;
        }
        #endregion
        /// <summary>
        /// Same parsing as SetSweepTime, with its own multipliers: 0.000001 gives 1000, 0.001 gives
        /// 1000000, anything else gives 1, so text 0.5 with coeff 0.001 becomes 500000. The result
        /// is raised to the bandwidth minimum if lower, and sweep time is recalculated. No upper
        /// bound is applied.
        /// </summary>
        private int SetMeasPointTime(double coeff)
        {
            string val;
            double newVal = 0.0;
            double mult;

            if (coeff == 0.000001)
                mult = 1000.0;
            else if (coeff == 0.001)
                mult = 1000000.0;
            else if (coeff == 1000.0)
                mult = 1;
            else
                mult = 1;

            if (ExtractNumFromString(txtParamEdit.Text, out val))
            {
                try
                {
                    newVal = Double.Parse(val) * mult;
                }
                catch (Exception)
                {
                    LoadMenuSetupCb(4);
                    InitPlot(false);
                    return 0;
                }
                MeasPointTime.UiVal = Convert.ToInt32(newVal);
                if (MeasPointTime.UiVal < MinMeasTimeVector[BwFilterIdx.UiVal])
                {
                    MeasPointTime.UiVal = MinMeasTimeVector[BwFilterIdx.UiVal];
                }
                ReCalcSweepTime();
            }
            LoadMenuSetupCb(4);
            InitPlot(false);

            return 0;
        }

        #region SetupParamUp management
        /// <summary>
        /// Dispatches an up step for the setup menu: 1 bandwidth, 2 point count, 3 sweep time, 4
        /// per-point time, the last only in ServiceMode. Each step selects the whole editor text
        /// when nothing is selected.
        /// </summary>
        private int SetupParamUp(double coeff)
        {
            switch (SelectedButton)
            {
                case 1:
                    SetFilterBwtIncr(IncrDirection.Up, 1);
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
                    if (ServiceMode)
                    {
                        SetMeasPointTimeIncr(IncrDirection.Up, 1);
                        if (txtParamEdit.SelectionLength == 0)
                        {
                            txtParamEdit.SelectAll();
                        }
                    }
                    break;
            }
            return 0;
        }
        #endregion
        #region SetupParamDown management
        /// <summary>
        /// Down-step counterpart of SetupParamUp. Only the per-point time case, again limited to
        /// ServiceMode, selects the editor text.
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
                    if (ServiceMode)
                    {
                        SetMeasPointTimeIncr(IncrDirection.Down, 1);
                        if (txtParamEdit.SelectionLength == 0)
                        {
                            txtParamEdit.SelectAll();
                        }
                    }
                    break;
            }
            return 0;
        }
        #endregion

        #region UI Resfresh Time management
        /// <summary>
        /// Steps the UI refresh time and reloads setup2 menu entry 1, with no range check here.
        /// </summary>
        private int SetUITimeIncr(IncrDirection IncrDir, double IncrCount)
        {
            UIRefreshTime.Incr(IncrDir, IncrCount);
            LoadMenuSetup2Cb(1);
            return 0;
        }
        #endregion
        #region UI Resfresh Time management
        /// <summary>
        /// Parses an integer under the same thousands-only rule as SetSweepPoint and stores it with
        /// no range check. A parse failure reloads the setup2 menu with argument 0 instead of 1 and
        /// returns early.
        /// </summary>
        private int SetUITime(double coeff)
        {
            string val;
            int newVal = 0;

            if (ExtractNumFromString(txtParamEdit.Text, out val))
            {
                try
                {
                    newVal = Int32.Parse(val, System.Globalization.NumberStyles.AllowThousands);
                }
                catch (Exception)
                {
                    LoadMenuSetup2Cb(0);
                    return 0;
                }
                UIRefreshTime.UiVal = newVal;
            }
            LoadMenuSetup2Cb(1);

            return 0;
        }
        #endregion

        #region SetupParamUp management
        /// <summary>
        /// Dispatches an up step for the second setup menu: 1 UI refresh time, 2 knob step ratio;
        /// buttons 3 and 4 have no action.
        /// </summary>
        private int Setup2ParamUp(double coeff)
        {
            switch (SelectedButton)
            {
                case 1:
                    SetUITimeIncr(IncrDirection.Up, 1);
                    break;
                case 2:
                    SetStepKnobRatioIncr(IncrDirection.Up, 1);
                    break;
                case 3:
                    break;
                case 4:
                    break;
            }
            return 0;
        }
        #endregion
        #region SetupParamDown management
        /// <summary>
        /// Down-step counterpart of Setup2ParamUp with the same button mapping.
        /// </summary>
        private int Setup2ParamDown(double coeff)
        {
            switch (SelectedButton)
            {
                case 1:
                    SetUITimeIncr(IncrDirection.Down, 1);
                    break;
                case 2:
                    SetStepKnobRatioIncr(IncrDirection.Down, 1);
                    break;
                case 3:
                    break;
                case 4:
                    break;
            }
            return 0;
        }
        #endregion

        #region StepKnobRatio management
        private int SetStepKnobRatioIncr(IncrDirection IncrDir, double IncrCount)
        {
            StepKnobRatio.Incr(IncrDir, IncrCount);
            LoadMenuSetup2Cb(2);
            return 0;
        }
        #endregion
        #region StepKnobRatio management
        /// <summary>
        /// Same parse-and-store flow as SetUITime, for StepKnobRatio, refreshing setup2 menu entry
        /// 2 on success or when the text holds no number.
        /// </summary>
        private int SetStepKnobRatio(double coeff)
        {
            string val;
            int newVal = 0;

            if (ExtractNumFromString(txtParamEdit.Text, out val))
            {
                try
                {
                    newVal = Int32.Parse(val, System.Globalization.NumberStyles.AllowThousands);
                }
                catch (Exception)
                {
                    LoadMenuSetup2Cb(0);
                    return 0;
                }
                StepKnobRatio.UiVal = newVal;
            }
            LoadMenuSetup2Cb(2);
            return 0;
        }
        #endregion

        #region Calibration management
        /// <summary>
        /// Maps each path's compatibility result to the plotter's calibration status: Incompatible
        /// shows Uncal, Interpolate shows CalInterp, Matching shows Cal. A disabled path keeps
        /// whatever status the plotter already had, as does any result value not listed.
        /// </summary>
        private void UpdateCalStatus(CalCompatibleResult CalResultS11, CalCompatibleResult CalResultS21)
        {
            if (CalibrationS11Enabled == true)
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
            if (CalibrationS21Enabled == true)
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
        /// <summary>
        /// Asks both user calibrations how they fit a proposed start, stop and point count. Both
        /// results are computed even for a disabled path, but only enabled paths change the
        /// plotter.
        /// </summary>
        private void UpdateCalStatus(double NewStartFreq, double NewStopFreq, int NewSweepPointNumber)
        {
            CalCompatibleResult CalResultS11, CalResultS21;

            CalResultS11 = UserCalS11.CalcCompatibleResult(NewStartFreq, NewStopFreq, NewSweepPointNumber);
            CalResultS21 = UserCalS21.CalcCompatibleResult(NewStartFreq, NewStopFreq, NewSweepPointNumber);

            UpdateCalStatus(CalResultS11, CalResultS21);
        }

        /// <summary>
        /// Prepares one trace for a calibration step. If no trace is on, trace 0 is used and
        /// entries 0 to 3 are set explicitly, so the state array needs at least four entries.
        /// Otherwise the selected trace is switched on, even if it was off, and every other trace
        /// is switched off: with indexes 1 and 2 on and TraceSelected 3, only index 2 stays on.
        /// That trace then shows meas as LogMag data with no advanced option.
        /// </summary>
        private void ActivateTraceForCalib(TraceMeas meas)
        {
            bool AtLeastOneTraceON = false;
            int newTrace = -1;

            for (int k = 0; k < TraceStateVector.Length; k++)
            {
                if (TraceStateVector[k] == TraceState.ON)
                {
                    AtLeastOneTraceON = true;
                    break;
                }
            }
            if (AtLeastOneTraceON == false)
            {
                newTrace = 0;
                TraceStateVector[0] = TraceState.ON;
                TraceStateVector[1] = TraceState.OFF;
                TraceStateVector[2] = TraceState.OFF;
                TraceStateVector[3] = TraceState.OFF;
            }
            else
            {
                newTrace = TraceSelected - 1;
                for (int j = 0; j < TraceStateVector.Length; j++)
                {
                    if (j != newTrace)
                        TraceStateVector[j] = TraceState.OFF;

                }
                TraceStateVector[newTrace] = TraceState.ON;
            }

            TraceMeasVector[newTrace] = meas;
            TraceFormatVector[newTrace] = TraceFormat.LogMag;
            TraceDisplayModeVector[newTrace] = TraceDisplayMode.Data;
            TraceAdvOptionVector[newTrace] = TraceAdvOption.None;

            UICalibMode = true;
            InitPlot(true);
            UpdateTraceButtonText();
        }

        /// <summary>
        /// Merges a calibration request into CalStartParamS11: CalType in bits 0 to 7, MeasMask in
        /// bits 8 to 15 and Cal from bit 16 up, so 1, 2 and 3 give 0x030201. Fields are only ORed
        /// in, so a new request needs the value to be zero beforehand. A CalType or MeasMask wider
        /// than 8 bits spills into the next field.
        /// </summary>
        private void UpdateStartCalParamS11(int CalType, int MeasMask, int Cal)
        {
            CalStartParamS11 |= CalType;
            CalStartParamS11 |= MeasMask << 8;
            CalStartParamS11 |= Cal << 16;
        }
        /// <summary>
        /// Same packing as UpdateStartCalParamS11, into CalStartParamS21.
        /// </summary>
        private void UpdateStartCalParamS21(int CalType, int MeasMask, int Cal)
        {
            CalStartParamS21 |= CalType;
            CalStartParamS21 |= MeasMask << 8;
            CalStartParamS21 |= Cal << 16;
        }

        /// <summary>
        /// Packs both paths' calibration status into one byte: S11 in the low nibble and S21 in the
        /// high nibble. Each is 0 when that path is disabled, 1 for Uncal, and 2 for Cal or
        /// CalInterp. S11 calibrated with S21 uncalibrated gives 0x12.
        /// </summary>
        private byte CalcCalStatusByte()
        {
            int CalResultS11 = 0;
            int CalResultS21 = 0;

            if (CalibrationS11Enabled == true)
            {
                if (plotter1.CalStatusS11 == CalibrationStatus.Uncal)
                {
                    CalResultS11 = 1;
                }
                else if ((plotter1.CalStatusS11 == CalibrationStatus.CalInterp) || (plotter1.CalStatusS11 == CalibrationStatus.Cal))
                {
                    CalResultS11 = 2;
                }
            }
            if (CalibrationS21Enabled == true)
            {
                if (plotter1.CalStatusS21 == CalibrationStatus.Uncal)
                {
                    CalResultS21 = 1;
                }
                else if ((plotter1.CalStatusS21 == CalibrationStatus.CalInterp) || (plotter1.CalStatusS21 == CalibrationStatus.Cal))
                {
                    CalResultS21 = 2;
                }
            }
            byte msg = 0;
            msg |= (byte)CalResultS11;
            msg |= (byte)(CalResultS21 << 4);

            return msg;
        }

        #region Calibration S11 management
        /// <summary>
        /// Switches to the calibration trace view, queues a three-term request for this standard,
        /// raises StartCalFlagS11, and marks the step in CalPerformedStatus when it is requested.
        /// </summary>
        private void StartOpenCalS11()
        {
            ActivateTraceForCalib(TraceMeas.S11);
            UpdateStartCalParamS11(CAL_3TERMS, MEAS_STATUS_MASK_S11, CAL_3TERMS_OPEN);
            StartCalFlagS11 = true;
            CalPerformedStatus |= CAL_OPEN_OK;
            lblCalibration.Visible = true;
            plotter1.RedrawGrid();
        }
        /// <summary>
        /// Short step, same sequence as StartOpenCalS11.
        /// </summary>
        private void StartShortCalS11()
        {
            ActivateTraceForCalib(TraceMeas.S11);
            UpdateStartCalParamS11(CAL_3TERMS, MEAS_STATUS_MASK_S11, CAL_3TERMS_SHORT);
            StartCalFlagS11 = true;
            CalPerformedStatus |= CAL_SHORT_OK;
            lblCalibration.Visible = true;
            plotter1.RedrawGrid();
        }
        /// <summary>
        /// Load step, same sequence as StartOpenCalS11.
        /// </summary>
        private void StartLoadCalS11()
        {
            ActivateTraceForCalib(TraceMeas.S11);
            UpdateStartCalParamS11(CAL_3TERMS, MEAS_STATUS_MASK_S11, CAL_3TERMS_LOAD);
            StartCalFlagS11 = true;
            CalPerformedStatus |= CAL_LOAD_OK;
            lblCalibration.Visible = true;
            plotter1.RedrawGrid();
        }
        /// <summary>
        /// Clears the low three bits of CalPerformedStatus, the same 0x7 mask DoneCalS11 requires.
        /// It also shows S11 as uncalibrated and raises ForceSendSweepTable.
        /// </summary>
        private void ResetCalS11()
        {
            CalPerformedStatus &= ~0x7;
            plotter1.CalStatusS11 = CalibrationStatus.Uncal;
            ForceSendSweepTable = true;
            plotter1.RedrawGrid();
        }
        /// <summary>
        /// Resets the step bits and status, then discards the stored S11 user calibration.
        /// </summary>
        private void InvalidateCalS11()
        {
            ResetCalS11();
            UserCalS11.Discard();
        }
        /// <summary>
        /// Completes S11 calibration only when all three bits of 0x7 are set in CalPerformedStatus;
        /// otherwise nothing happens. On success it queues the done request, marks S11 calibrated
        /// and restores the saved trace layout. It then records the current start, stop and point
        /// count in UserCalS11, which UpdateCalStatus later compares with new sweeps.
        /// </summary>
        private void DoneCalS11()
        {
            int FactoryMask = 0x7;
            if ((CalPerformedStatus & FactoryMask) == FactoryMask)
            {
                UpdateStartCalParamS11(CAL_DONE, MEAS_STATUS_MASK_S11, 0);
                StartCalFlagS11 = true;
                plotter1.CalStatusS11 = CalibrationStatus.Cal;
                RestorePreCalibrationTraceStatus();
                UserCalS11.Done(StartFrequency.UiVal, StopFrequency.UiVal, SweepPointN.UiVal);
            }
        }
        /// <summary>
        /// Same gate and sequence as DoneCalS11, but it queues the factory done request and leaves
        /// the S11 status at Uncal; UserCalS11 still records the sweep.
        /// </summary>
        private void DoneCalFactoryS11()
        {
            int FactoryMask = 0x7;
            if ((CalPerformedStatus & FactoryMask) == FactoryMask)
            {
                UpdateStartCalParamS11(CAL_DONE_FACTORY, MEAS_STATUS_MASK_S11, 0);
                StartCalFlagS11 = true;
                plotter1.CalStatusS11 = CalibrationStatus.Uncal;
                RestorePreCalibrationTraceStatus();
                UserCalS11.Done(StartFrequency.UiVal, StopFrequency.UiVal, SweepPointN.UiVal);
            }
        }
        /// <summary>
        /// Keeps the form flag and the plotter flag in step. While disabled, S11 is ignored by
        /// UpdateCalStatus and reported as 0 by CalcCalStatusByte.
        /// </summary>
        private void EnableCalibrationS11(bool CalibEnabled)
        {
            CalibrationS11Enabled = CalibEnabled;
            plotter1.CalibrationS11Enabled = CalibrationS11Enabled;
            plotter1.RedrawGrid();
        }
        #endregion
        #region Calibration S21 management
        /// <summary>
        /// Through step for S21, with the same sequence as the S11 start steps and CAL_THROUGH_OK
        /// as its mark.
        /// </summary>
        private void StartThroughCalS21()
        {
            ActivateTraceForCalib(TraceMeas.S21);
            UpdateStartCalParamS21(CAL_3TERMS, MEAS_STATUS_MASK_S21, CAL_3TERMS_THROUGH);
            StartCalFlagS21 = true;
            CalPerformedStatus |= CAL_THROUGH_OK;
            lblCalibration.Visible = true;
            plotter1.RedrawGrid();
        }
        private void ResetCalS21()
        {
            // Clears only CAL_THROUGH_OK, so the S11 step bits survive an S21 reset.
            CalPerformedStatus &= ~CAL_THROUGH_OK;
            plotter1.CalStatusS21 = CalibrationStatus.Uncal;
            ForceSendSweepTable = true;
            plotter1.RedrawGrid();
        }
        private void InvalidateCalS21()
        {
            ResetCalS21();
            UserCalS21.Discard();
        }
        private void DoneCalS21()
        {
            // S21 needs only the through step; on success it does what DoneCalS11 does, for
            // UserCalS21.
            if ((CalPerformedStatus & CAL_THROUGH_OK) == CAL_THROUGH_OK)
            {
                UpdateStartCalParamS21(CAL_DONE, MEAS_STATUS_MASK_S21, 0);
                StartCalFlagS21 = true;
                plotter1.CalStatusS21 = CalibrationStatus.Cal;
                RestorePreCalibrationTraceStatus();
                UserCalS21.Done(StartFrequency.UiVal, StopFrequency.UiVal, SweepPointN.UiVal);
            }
        }
        /// <summary>
        /// Factory variant for S21: same gate, factory done request, status left at Uncal.
        /// </summary>
        private void DoneCalFactoryS21()
        {
            if ((CalPerformedStatus & CAL_THROUGH_OK) == CAL_THROUGH_OK)
            {
                UpdateStartCalParamS21(CAL_DONE_FACTORY, MEAS_STATUS_MASK_S21, 0);
                StartCalFlagS21 = true;
                plotter1.CalStatusS21 = CalibrationStatus.Uncal;
                RestorePreCalibrationTraceStatus();
                UserCalS21.Done(StartFrequency.UiVal, StopFrequency.UiVal, SweepPointN.UiVal);
            }
        }
        private void EnableCalibrationS21(bool CalibEnabled)
        {
            CalibrationS21Enabled = CalibEnabled;
            plotter1.CalibrationS21Enabled = CalibrationS21Enabled;
            plotter1.RedrawGrid();
        }
        #endregion

        #region Pre/Post calibration trace status management
        /// <summary>
        /// Copies the five per-trace arrays into new four-element arrays. The Done methods restore
        /// from these, so this must run before a calibration completes; otherwise
        /// RestorePreCalibrationTraceStatus copies from null arrays and Array.Copy throws.
        /// </summary>
        private void SavePreCalibrationTraceStatus()
        {
            OldTraceStateVector = new TraceState[4];
            OldTraceMeasVector = new TraceMeas[4];
            OldTraceFormatVector = new TraceFormat[4];
            OldTraceDisplayModeVector = new TraceDisplayMode[4];
            OldTraceAdvOptionVector = new TraceAdvOption[4];

            Array.Copy(TraceStateVector, OldTraceStateVector, OldTraceStateVector.Length);
            Array.Copy(TraceMeasVector, OldTraceMeasVector, OldTraceStateVector.Length);
            Array.Copy(TraceFormatVector, OldTraceFormatVector, OldTraceFormatVector.Length);
            Array.Copy(TraceDisplayModeVector, OldTraceDisplayModeVector, OldTraceDisplayModeVector.Length);
            Array.Copy(TraceAdvOptionVector, OldTraceAdvOptionVector, OldTraceAdvOptionVector.Length);

            InitPlot(true);
        }
        /// <summary>
        /// Copies the saved arrays back into the live ones, raises SetMeasFlag, rebuilds the plot
        /// and relabels the trace buttons.
        /// </summary>
        private void RestorePreCalibrationTraceStatus()
        {
            Array.Copy(OldTraceStateVector, TraceStateVector, TraceStateVector.Length);
            Array.Copy(OldTraceMeasVector, TraceMeasVector, TraceStateVector.Length);
            Array.Copy(OldTraceFormatVector, TraceFormatVector, TraceFormatVector.Length);
            Array.Copy(OldTraceDisplayModeVector, TraceDisplayModeVector, TraceDisplayModeVector.Length);
            Array.Copy(OldTraceAdvOptionVector, TraceAdvOptionVector, TraceAdvOptionVector.Length);

            SetMeasFlag = true;
            InitPlot(true);
            UpdateTraceButtonText();
        }
        #endregion
        #endregion

        private void ReloadCal3Term()
        {
        }

        #region SetLblVisibleCb management
        /// <summary>
        /// Sets label visibility from any thread. Off the UI thread it calls itself through Invoke,
        /// which blocks the caller until the UI thread has run it. Any exception from Invoke, such
        /// as when the form has no window handle, is dropped and the label stays as it was.
        /// </summary>
        private void SetLblVisibleCb(Label lbl, bool val)
        {
            if (lbl.InvokeRequired)
            {
                SetLblVisibleDel d = new SetLblVisibleDel(SetLblVisibleCb);
                try
                {
                    this.Invoke(d, new object[] { lbl, val });
                }
                catch
                {
                }
            }
            else
            {
                lbl.Visible = val;
            }
        }
        /// <summary>
        /// Same thread marshalling, applied to label text.
        /// </summary>
        private void SetLblText(Label lbl, string txt)
        {
            if (lbl.InvokeRequired)
            {
                SetLblTextDel d = new SetLblTextDel(SetLblText);
                try
                {
                    this.Invoke(d, new object[] { lbl, txt });
                }
                catch
                {
                }
            }
            else
            {
                lbl.Text = txt;
            }
        }
        #endregion
        #region AlcCalibrationPoint management
        /// <summary>
        /// Callback handed to the ALC dialog: it stores a new AlcCalibrationPoint built from
        /// CalPoint and returns 0.
        /// </summary>
        private int SetAlcCalibrationPoint(AlcCalibrationPoint CalPoint)
        {
            UIAlcCalibrationPoint = new AlcCalibrationPoint(CalPoint);
            return 0;
        }
        /// <summary>
        /// Shows the ALC calibration dialog modally with the device company and product names, then
        /// raises ForceSendSweepTable whatever the dialog's outcome.
        /// </summary>
        private void OpenAlcCalibration()
        {
            AlcCalibration frm;

            frm = new AlcCalibration(SetAlcCalibrationPoint, DeviceInfoHw.Company, DeviceInfoHw.NameProduct);
            frm.ShowDialog();
            ForceSendSweepTable = true;
        }
        #endregion
        #region GetTraceMeasId management
        /// <summary>
        /// Maps a trace format to the row used by RefLevel, RefPosition, PointPerDivIdx and
        /// PointPerDivPreset: Unassigned 0, LogMag 1, Smith 2, Phase 3, Delay 4, Polar 5, LinMag 6,
        /// SWR 7. Any other value falls back to 0 and shares the Unassigned row.
        /// </summary>
        private int GetTraceMeasId(TraceFormat f)
        {
            int measIndex = 0;
            switch (f)
            {
                case TraceFormat.Unassigned:
                    measIndex = 0;
                    break;
                case TraceFormat.LogMag:
                    measIndex = 1;
                    break;
                case TraceFormat.Smith:
                    measIndex = 2;
                    break;
                case TraceFormat.Phase:
                    measIndex = 3;
                    break;
                case TraceFormat.Delay:
                    measIndex = 4;
                    break;
                case TraceFormat.Polar:
                    measIndex = 5;
                    break;
                case TraceFormat.LinMag:
                    measIndex = 6;
                    break;
                case TraceFormat.SWR:
                    measIndex = 7;
                    break;
            }
            return measIndex;
        }
        #endregion

        #region Trace management
        /// <summary>
        /// Picks the plot side by index parity: even indexes set the left selection and odd ones
        /// the right, so TraceSelected 3 gives index 2 and the left side.
        /// </summary>
        private void HideTrace()
        {
            int traceIndex = TraceSelected - 1;
            if ((traceIndex % 2) == 0)
            {
                plotter1.CurveSelectedLeftIdx = traceIndex;
            }
            else
            {
                plotter1.CurveSelectedRightIdx = traceIndex;
            }
            InitPlot(false);
        }
        /// <summary>
        /// Same side selection as HideTrace, then sets the marker X label. For LogMag, Phase, SWR
        /// and Smith it also sets the marker Y label and format; Delay, Polar and LinMag get no Y
        /// label call.
        /// </summary>
        private void ShowTrace()
        {
            int traceIndex = TraceSelected - 1;
            if ((traceIndex % 2) == 0)
            {
                plotter1.CurveSelectedLeftIdx = traceIndex;
            }
            else
            {
                plotter1.CurveSelectedRightIdx = traceIndex;
            }
            InitPlot(false);
            AssignTraceMkXlabel(traceIndex, "MHz");
            if (TraceFormatVector[traceIndex] == TraceFormat.LogMag)
            {
                AssignTraceMkYlabel(traceIndex, "dB", Marker.FormatTypeEnum.LOG_MAG);
            }
            if (TraceFormatVector[traceIndex] == TraceFormat.Phase)
            {
                AssignTraceMkYlabel(traceIndex, "°", Marker.FormatTypeEnum.PHASE);
            }
            if (TraceFormatVector[traceIndex] == TraceFormat.SWR)
            {
                AssignTraceMkYlabel(traceIndex, "SWR", Marker.FormatTypeEnum.SWR);
            }
            if (TraceFormatVector[traceIndex] == TraceFormat.Smith)
            {
                AssignTraceMkYlabel(traceIndex, "", Marker.FormatTypeEnum.SMITH);
            }
        }
        /// <summary>
        /// Refreshes the four button captions and the plotter's four trace descriptions, both at
        /// fixed indexes 0 to 3.
        /// </summary>
        private void UpdateTraceButtonText()
        {
            btnTrace1.Text = GetTraceDescription(0);
            btnTrace2.Text = GetTraceDescription(1);
            btnTrace3.Text = GetTraceDescription(2);
            btnTrace4.Text = GetTraceDescription(3);

            plotter1.TraceDescriptionVector[0] = GetPlotTraceDescription(0);
            plotter1.TraceDescriptionVector[1] = GetPlotTraceDescription(1);
            plotter1.TraceDescriptionVector[2] = GetPlotTraceDescription(2);
            plotter1.TraceDescriptionVector[3] = GetPlotTraceDescription(3);
        }
        /// <summary>
        /// Builds a button caption. It is "---" when the trace is off or its meas or format is
        /// unassigned. Otherwise it is the meas name, followed in ServiceMode by (M/R), (M) or (R),
        /// then the format name, joined by \n\r (line feed before carriage return), e.g.
        /// S11\n\rLogMag.
        /// </summary>
        private string GetTraceDescription(int traceIndex)
        {
            string tmpStr = "";

            if ((TraceStateVector[traceIndex] == TraceState.OFF) || (TraceMeasVector[traceIndex] == TraceMeas.Unassigned) || (TraceFormatVector[traceIndex] == TraceFormat.Unassigned))
            {
                return tmpStr = "---";
            }

            tmpStr = TraceMeasVector[traceIndex].ToString();
            if (ServiceMode)
            {
                switch (TraceAdvOptionVector[traceIndex])
                {
                    case TraceAdvOption.None:
                        tmpStr += "(M/R)";
                        break;
                    case TraceAdvOption.Meas:
                        tmpStr += "(M)";
                        break;
                    case TraceAdvOption.Ref:
                        tmpStr += "(R)";
                        break;
                }
            }
            tmpStr = tmpStr + "\n\r" + TraceFormatVector[traceIndex].ToString();

            return tmpStr;
        }
        /// <summary>
        /// Builds a report label such as Trace 2: S21 - LogMag; an off or unassigned trace returns
        /// "---" alone, without the Trace prefix.
        /// </summary>
        private string GetTraceDescriptionForReport(int traceIndex)
        {
            string tmpStr = string.Format("Trace {0}: ", (traceIndex + 1).ToString());

            if ((TraceStateVector[traceIndex] == TraceState.OFF) || (TraceMeasVector[traceIndex] == TraceMeas.Unassigned) || (TraceFormatVector[traceIndex] == TraceFormat.Unassigned))
            {
                return tmpStr = "---";
            }

            tmpStr = tmpStr + TraceMeasVector[traceIndex].ToString();
            tmpStr = tmpStr + " - " + TraceFormatVector[traceIndex].ToString();

            return tmpStr;
        }
        /// <summary>
        /// Builds the plot label from meas, format, the selected per-division preset and the
        /// reference level, each number formatted with ##0.#, which drops a zero fraction. Units
        /// are added only for LogMag (dB/div and dB), Phase (°/div and °) and SWR (SWR after the
        /// level only). S11 LogMag with 10 per division and level 0 gives S11 LogMag 10dB/div 0dB.
        /// An off or unassigned trace gives an empty string.
        /// </summary>
        private string GetPlotTraceDescription(int traceIndex)
        {
            string tmpStr = "";
            int TraceFormatId;

            TraceFormatId = GetTraceMeasId(TraceFormatVector[traceIndex]);

            if ((TraceStateVector[traceIndex] == TraceState.OFF) || (TraceMeasVector[traceIndex] == TraceMeas.Unassigned) || (TraceFormatVector[traceIndex] == TraceFormat.Unassigned))
            {
                return tmpStr = "";
            }
            tmpStr = TraceMeasVector[traceIndex].ToString();
            tmpStr = tmpStr + " " + TraceFormatVector[traceIndex].ToString();
            tmpStr = tmpStr + " " + PointPerDivPreset[TraceFormatId][PointPerDivIdx[TraceFormatId, traceIndex].UiVal].ToString("##0.#");
            if (TraceFormatVector[traceIndex] == TraceFormat.LogMag) tmpStr += "dB/div";
            if (TraceFormatVector[traceIndex] == TraceFormat.Phase) tmpStr += "°/div";
            tmpStr = tmpStr + " " + RefLevel[TraceFormatId, traceIndex].UiVal.ToString("##0.#");
            if (TraceFormatVector[traceIndex] == TraceFormat.LogMag) tmpStr += "dB";
            if (TraceFormatVector[traceIndex] == TraceFormat.Phase) tmpStr += "°";
            if (TraceFormatVector[traceIndex] == TraceFormat.SWR) tmpStr += "SWR";

            return tmpStr;
        }
        #endregion
    }
}
