/*
 * Manages per-trace settings for the DTF plot. It saves and restores the trace state, measurement,
 * format, display-mode and option arrays around an S21 calibration. It builds the four button
 * labels, the plot legends and the report lines from those same arrays, and copies measured points
 * into the plotter's reference list. It also moves label updates onto the UI thread, opens the ALC
 * calibration dialog, and switches the thread culture to en-US while the window is not minimized.
 * RestorePreCalibrationTraceStatus copies from the Old arrays that SavePreCalibrationTraceStatus
 * allocates, so a save has to come first.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Threading;
using Microsoft.Win32;

namespace VECTOR
{
    public partial class DTFForm : Form
    {
        /// <summary>
        /// Per-trace option that only shows up in service mode, where it is appended as "(M)",
        /// "(R)", or "(M/R)" for None.
        /// </summary>
        enum TraceAdvOption
        {
            None = 0,
            Meas,
            Ref
        }
        
        void DoneCalFactoryS21()
        {
            // The mask test passes only when every bit of CAL_THROUGH_OK is set in
            // CalPerformedStatus; otherwise the method changes nothing.
            if ((CalPerformedStatus & CAL_THROUGH_OK) == CAL_THROUGH_OK)
            {
                UpdateStartCalParamS21(CAL_DONE_FACTORY, MEAS_STATUS_MASK_S21, 0);
                StartCalFlagS21 = true;
                plotter1.CalStatusS21 = CalibrationStatus.Uncal;

                // Puts back the trace layout saved before calibration began, then hands the
                // current start, stop and point count to UserCalS21.Done.
                RestorePreCalibrationTraceStatus();

                UserCalS21.Done(StartFrequency.UiVal, StopFrequency.UiVal, SweepPointN.UiVal);
            }
        }

        /// <summary>
        /// Stores the flag, mirrors it to the plotter and redraws the grid so the change shows at
        /// once.
        /// </summary>
        void EnableCalibrationS21(bool CalibEnabled)
        {
             CalibrationS21Enabled = CalibEnabled;

            plotter1.CalibrationS21Enabled = CalibrationS21Enabled;
            plotter1.RedrawGrid();
        }

        void SavePreCalibrationTraceStatus()
        {
            // Each call allocates fresh snapshot arrays of NumOfTrace entries, so a second save
            // replaces the first snapshot rather than stacking on it.
            OldTraceStateVector = new TraceState[NumOfTrace];
            OldTraceMeasVector = new TraceMeas[NumOfTrace];
            OldTraceFormatVector = new TraceFormat[NumOfTrace];
            OldTraceDisplayModeVector = new TraceDisplayMode[NumOfTrace];
            OldTraceAdvOptionVector = new TraceAdvOption[NumOfTrace];

            // Array.Copy copies as many elements as the destination holds, so every live trace
            // array must have at least NumOfTrace entries or the copy throws.
            Array.Copy(TraceStateVector, OldTraceStateVector, OldTraceStateVector.Length);
            Array.Copy(TraceMeasVector, OldTraceMeasVector, OldTraceStateVector.Length);
            Array.Copy(TraceFormatVector, OldTraceFormatVector, OldTraceFormatVector.Length);
            Array.Copy(TraceDisplayModeVector, OldTraceDisplayModeVector, OldTraceDisplayModeVector.Length);
            Array.Copy(TraceAdvOptionVector, OldTraceAdvOptionVector, OldTraceAdvOptionVector.Length);

            InitPlot(true);
        }

        void RestorePreCalibrationTraceStatus()
        {
            // Copies the snapshot back in place, keeping the live arrays' identity; lengths come
            // from the live arrays, so the snapshot must be at least as long.
            Array.Copy(OldTraceStateVector, TraceStateVector, TraceStateVector.Length);
            Array.Copy(OldTraceMeasVector, TraceMeasVector, TraceStateVector.Length) ;
            Array.Copy(OldTraceFormatVector, TraceFormatVector, TraceFormatVector.Length);
            Array.Copy(OldTraceDisplayModeVector, TraceDisplayModeVector, TraceDisplayModeVector.Length);
            Array.Copy(OldTraceAdvOptionVector, TraceAdvOptionVector, TraceAdvOptionVector.Length);

            SetMeasFlag = true;

            InitPlot(true);
            // Button captions are rebuilt last so they reflect the restored arrays rather than the
            // calibration layout.
            UpdateTraceButtonText();
        }

        void ReloadCal3Term()
        { }

        delegate void SetLblVisibleDel(Label lbl, bool val);
        /// <summary>
        /// Off the UI thread, the method re-enters itself through the form's synchronous Invoke;
        /// any exception from Invoke is discarded, so the update is silently dropped.
        /// </summary>
        void SetLblVisibleCb(Label lbl, bool val)
        {
            if (lbl.InvokeRequired)
            {
                SetLblVisibleDel d = new SetLblVisibleDel(SetLblVisibleCb);
                try { this.Invoke(d, new object[] { lbl, val }); }
                catch { }
            }
            else { lbl.Visible = val; }
        }

        delegate void SetLblTextDel(Label lbl, string txt);
        /// <summary>
        /// Same thread marshalling as SetLblVisibleCb, applied to the label text; failures from
        /// Invoke are likewise swallowed.
        /// </summary>
        void SetLblText(Label lbl, string txt)
        {
            if (lbl.InvokeRequired)
            {
                SetLblTextDel d = new SetLblTextDel(SetLblText);
                try { this.Invoke(d, new object[] { lbl, txt }); }
                catch { }
            }
            else { lbl.Text = txt; }
        }

        /// <summary>
        /// Callback passed to the ALC dialog: it keeps its own copy of the point built by the copy
        /// constructor and always returns 0.
        /// </summary>
        int SetAlcCalibrationPoint(AlcCalibrationPoint CalPoint)
        {
            UIAlcCalibrationPoint = new AlcCalibrationPoint(CalPoint);

            return 0;
        }

        void OpenAlcCalibration()
        {
            // The dialog receives the callback plus the device's company and product names.
            AlcCalibration alcCalibration = new AlcCalibration(SetAlcCalibrationPoint
                                                        , DeviceInfoHw.Company
                                                        , DeviceInfoHw.NameProduct);
            alcCalibration.ShowDialog();
            // Set after the modal dialog closes, whatever its result, so the sweep table is sent
            // again.
            ForceSendSweepTable = true;
        }

        /// <summary>
        /// Maps a format to the row used for PointPerDivPreset and RefLevel, for example SWR gives
        /// 7; any format not listed falls back to 0, the same as Unassigned.
        /// </summary>
        private int GetTraceMeasId(TraceFormat f)
        {
            int temp = 0;
            switch (f)
            {
                case TraceFormat.Unassigned: temp = 0; break;
                case TraceFormat.LogMag: temp = 1; break;
                case TraceFormat.Smith: temp = 2; break;
                case TraceFormat.Phase: temp = 3; break;
                case TraceFormat.Delay: temp = 4; break;
                case TraceFormat.Polar: temp = 5; break;
                case TraceFormat.LinMag: temp = 6; break;
                case TraceFormat.SWR: temp = 7; break;
            }
            return temp;
        }

        private void HideTrace()
        {
            // TraceSelected is one-based. Even zero-based indices go to the left selection and odd
            // ones to the right, so TraceSelected 4 gives tSel 3, the right side.
            int tSel = TraceSelected - 1;
            if (tSel % 2 == 0)
            {
                plotter1.CurveSelectedLeftIdx = tSel;
            }
            else
            {
                plotter1.CurveSelectedRightIdx = tSel;
            }
            InitPlot(false);
        }

        private void ShowTrace()
        {
            int tSel = TraceSelected - 1;
            if (tSel % 2 == 0)
            {
                plotter1.CurveSelectedLeftIdx = tSel;
            }
            else
            {
                plotter1.CurveSelectedRightIdx = tSel;
            }
            InitPlot(false);
            // The X marker unit is always MHz. The Y label depends on the format, and Delay, Polar
            // and LinMag get no Y label assignment here.
            AssignTraceMkXlabel(tSel, "MHz");
            if (TraceFormatVector[tSel] == TraceFormat.LogMag) AssignTraceMkYlabel(tSel, "dB", Marker.FormatTypeEnum.LOG_MAG);
            if (TraceFormatVector[tSel] == TraceFormat.Phase) AssignTraceMkYlabel(tSel, "°", Marker.FormatTypeEnum.PHASE);
            if (TraceFormatVector[tSel] == TraceFormat.SWR)  AssignTraceMkYlabel(tSel, "SWR", Marker.FormatTypeEnum.SWR);
            if(TraceFormatVector[tSel] == TraceFormat.Smith) AssignTraceMkYlabel(tSel, "", Marker.FormatTypeEnum.SMITH);
        }
        #region Trace Description Routine

        /// <summary>
        /// Call this after any change to the trace arrays; it refreshes both the four button
        /// captions and the plotter's legend entries from the same data.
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
        
        private string GetTraceDescription(int traceIndex)
        {
            string str = "";

            // A trace that is off, or has no measurement or no format, is shown as "---".
            if ((TraceStateVector[traceIndex] == TraceState.OFF) || (TraceMeasVector[traceIndex] == TraceMeas.Unassigned)
                || (TraceFormatVector[traceIndex] == TraceFormat.Unassigned))
            {
                return (str = "---");
            }

            str = TraceMeasVector[traceIndex].ToString();
            if (ServiceMode)
            {
                switch (TraceAdvOptionVector[traceIndex])
                {
                    case TraceAdvOption.Meas: str += "(M)"; break;
                    case TraceAdvOption.Ref: str += "(R)"; break;
                    case TraceAdvOption.None: str += "(M/R)"; break;
                    default: break;
                }
            }
            // The measurement and format go on separate lines, for example "S11" and "LogMag"
            // outside service mode.
            str += "\n\r" + TraceFormatVector[traceIndex].ToString();
            return str;
        }

        private string GetTraceDescriptionForReport(int traceIndex)
        {
            string str = string.Format("Trace {0}: ", (traceIndex + 1).ToString());

            if ((TraceStateVector[traceIndex] == TraceState.OFF) ||
                (TraceMeasVector[traceIndex] == TraceMeas.Unassigned) ||
                (TraceFormatVector[traceIndex] == TraceFormat.Unassigned))
            {
                // Inactive traces return a bare "---" without the "Trace n:" prefix; otherwise
                // index 1 with S21 and LogMag gives "Trace 2: S21 - LogMag".
                return (str = "---");
            }

            str += TraceMeasVector[traceIndex].ToString();
            str += " - " + TraceFormatVector[traceIndex].ToString() ;
            return str;
        }

        private string GetPlotTraceDescription(int traceIndex)
        {
            string str = "";
            // Computed before the activity check; the format's row picks both the scale preset
            // table and the reference level.
            int TraceMeasId = GetTraceMeasId(TraceFormatVector[traceIndex]);
            if ((TraceStateVector[traceIndex] == TraceState.OFF) 
                || (TraceMeasVector[traceIndex] == TraceMeas.Unassigned)
                || (TraceFormatVector[traceIndex] == TraceFormat.Unassigned))
            {
                return (str = "");
            }

            str = TraceMeasVector[traceIndex].ToString();
            str += " " + TraceFormatVector[traceIndex].ToString();
            // The scale is the preset selected by this trace's index into its format's preset row;
            // "##0.#" keeps at most one decimal, so 10 prints as "10".
            str += " " + PointPerDivPreset[TraceMeasId][PointPerDivIdx[TraceMeasId, traceIndex].UiVal].ToString("##0.#");
            if (TraceFormatVector[traceIndex] == TraceFormat.LogMag) str += "dB/div";
            if (TraceFormatVector[traceIndex] == TraceFormat.Phase) str += "°/div";

            // Only LogMag, Phase and SWR get a unit on the reference level; per-division units are
            // added only for LogMag and Phase.
            str += " " + RefLevel[TraceMeasId, traceIndex].UiVal.ToString("##0.#") ;
            if (TraceFormatVector[traceIndex] == TraceFormat.LogMag) str += "dB";
            if (TraceFormatVector[traceIndex] == TraceFormat.Phase) str += "°";
            if (TraceFormatVector[traceIndex] == TraceFormat.SWR) str += "SWR";
            return str;
        }

        string GetCurrentMeasure(int selectedTrace)
        {
            string str = "";

            switch (TraceMeasVector[selectedTrace])
            {
                case TraceMeas.S11: str = "S11"; break;
                case TraceMeas.S21: str = "S21"; break;
                case TraceMeas.S12: str = "S12"; break;
                case TraceMeas.S22: str = "S22"; break;
                case TraceMeas.Unassigned:
                // Unassigned and any value not listed both give "---".
                default:
                    str = "---"; break;

            }
            return str ;
        }

        string GetCurrentFormat(int selectedTrace)
        {
            string str = "";
            str = GetFormatName(TraceFormatVector[selectedTrace]);
            return str;
        }

        string HideShow_TraceMenuItem(int traceIndex)
        {
            string str = "";
            // The menu offers the opposite action: "Hide" for a trace that is ON and "Show" for
            // any other state.
            if (TraceStateVector[traceIndex] == TraceState.ON)
                str = "Hide";
            else
                str = "Show";
            return str;
        }

        string GetDisplayModeDescr(int traceIdx)
        {
            string str = "";
            switch (TraceDisplayModeVector[traceIdx])
            {
                case TraceDisplayMode.Data: str = "Data"; break;
                case TraceDisplayMode.DataAndReference: str = "Data & Ref."; break;
                case TraceDisplayMode.DataMinusReference: str = "Data - Ref."; break;
                case TraceDisplayMode.Reference: str = "Reference"; break;
                // A display mode that is not listed yields an empty string.
                default: break;
            }
            return str;
        }
        #endregion

        void SaveDataToReferenceTrace(int TraceIdx)
        {
            // Allocates a reference array the same length as the current data; an empty data array
            // gives an empty reference.
            plotter1.YrefList[TraceIdx] = new BasicCplx[plotter1.YdataList[TraceIdx].Length];
            for (int i = 0; i < plotter1.YdataList[TraceIdx].Length; i++)
            {
                // Each point is built fresh and given the data point's Real and Imag, so the
                // reference holds its own values rather than the data entries themselves.
                plotter1.YrefList[TraceIdx][i] = new BasicCplx(0.0, 0.0);
                plotter1.YrefList[TraceIdx][i].Real = plotter1.YdataList[TraceIdx][i].Real;
                plotter1.YrefList[TraceIdx][i].Imag = plotter1.YdataList[TraceIdx][i].Imag;
            }
        }

        void ResetReferenceTrace(int TraceIdx)
        {
            // Clears the stored reference; a later SaveDataToReferenceTrace builds a new one.
            plotter1.YrefList[TraceIdx] = null;
        }

        void SetEnUsCulture()
        {
            // The flag makes repeated calls harmless: the original cultures are saved only on the
            // first switch, so they are never overwritten with en-US. This affects only the
            // current thread.
            if (IsEnUsCulture == false)
            {
                curr_Culture = System.Threading.Thread.CurrentThread.CurrentCulture;
                curr_UICulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
                System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-US");
                IsEnUsCulture = true;
            }
        }

        void ResetEnUsCulture()
        {
            // Restores the saved cultures only if a switch is in effect; otherwise it does
            // nothing.
            if (IsEnUsCulture == true)
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = curr_Culture;
                System.Threading.Thread.CurrentThread.CurrentUICulture = curr_UICulture;
                IsEnUsCulture = false;
            }

        }

        private void Form1_Resize(object sender, EventArgs e)
        {
            // When minimized, the original culture comes back; any other window state switches to
            // en-US, and the paired flags keep the saved cultures correct across repeated resizes.
            if (this.WindowState == FormWindowState.Minimized)
            { ResetEnUsCulture(); return; }
            SetEnUsCulture();
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the designer component container only on an explicit dispose, not from a
            // finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
