/*
 * Handles the power meter window's input and lifecycle: form load, keyboard shortcuts, soft
 * buttons, plot zoom and pan, and closing. Key presses and button clicks are passed on to whatever
 * menu object `CurrentMenu` holds, so a menu must be loaded (Form1_Load loads the frequency menu)
 * before any key or button event can use it. The zoom and pan handlers share `ZoomEnable`,
 * `StartPoint`, `StartPointZoom` and `PlotPointN` with the plot callbacks, and rebuild
 * `plotterPM.Ydata` from the trigger buffers. Closing signals the measurement thread, stops the
 * knob, restores the saved thread culture, then saves settings and stops the thread.
 */
namespace VECTOR
{
    using System;
    using System.Drawing;
    using System.Threading;
    using System.Windows.Forms;

    public partial class PMForm : Form
    {
        /// <summary>
        /// Packs one marker into seven ';'-separated fields, in the order that
        /// LoadMkStatusFromString reads back. The abscissa is stored as a rounded integer in
        /// hundredths: 123.456 becomes 12346, so a round trip yields 123.46. Example result:
        /// "True;False;LOG_MAG;12346;MHz;dBm;5".
        /// </summary>
        private string GenerateMkStatusString(int MkIdx)
        {
            Marker marker = this.markers[MkIdx];
            int abscissaHundredths = Convert.ToInt32(marker.AbscissaValue * 100.0);
            return (marker.Enabled.ToString() + ";" + marker.Selected.ToString() + ";" + marker.FormatType.ToString() + ";" + abscissaHundredths.ToString() + ";" + marker.AbscissaUnit + ";" + marker.OrdinateUnit + ";" + marker.FreqVectorIdx.UiVal);
        }

        private void LoadMkStatusFromString(string MkStatusStr, int MkIdx)
        {
            Marker marker = this.markers[MkIdx];
            // Needs at least seven fields; a shorter string throws IndexOutOfRangeException before
            // any later field is set, leaving the earlier fields already assigned.
            string[] parts = MkStatusStr.Split(new char[] { ';' });
            marker.Enabled = Convert.ToBoolean(parts[0]);
            marker.Selected = Convert.ToBoolean(parts[1]);
            // The format name is matched case-insensitively, so "log_mag" parses the same as
            // "LOG_MAG".
            marker.FormatType = (Marker.FormatTypeEnum) Enum.Parse(typeof(Marker.FormatTypeEnum), parts[2], true);
            marker.AbscissaValue = Convert.ToDouble(parts[3]) / 100.0;
            marker.AbscissaUnit = parts[4];
            marker.OrdinateUnit = parts[5];
            marker.FreqVectorIdx.UiVal = Convert.ToInt32(parts[6]);
        }

        /// <summary>
        /// Plain cast with no range check: an int outside the enum's defined values is returned
        /// unchanged as a TraceDisplayMode.
        /// </summary>
        private TraceDisplayMode GetTraceDisplayMode(int val)
        {
            return (TraceDisplayMode) val;
        }

        private string GenerateRefCurveString(int TraceIdx)
        {
            string refCurve = "";
            return refCurve;
        }

        /// <summary>
        /// Runs before the focused control sees the key. Up and Down therefore always step the
        /// current menu's value and never move focus between controls.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Masking with KeyCode drops modifier bits, so Shift+Up or Ctrl+Down also count as
            // plain arrows here.
            if ((keyData & Keys.KeyCode) == Keys.Up)
            {
                this.CurrentMenu.UpArrFunction(1f);
                return true;
            }
            if ((keyData & Keys.KeyCode) == Keys.Down)
            {
                this.CurrentMenu.DownArrFunction(1f);
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Gives the function-key shortcuts first claim on dialog keys; only keys that
        /// ManageKeyShortcut does not consume reach the default handling.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            bool handled = this.ManageKeyShortcut(keyData);
            if (handled)
            {
                return handled;
            }
            return base.ProcessDialogKey(keyData);
        }

        /// <summary>
        /// Returns true when the key was consumed. The switch compares the whole keyData including
        /// modifiers, so only unmodified F-keys match; Ctrl+F-key combinations fall through to
        /// Form1_KeyDown.
        /// </summary>
        public bool ManageKeyShortcut(Keys keyData)
        {
            bool handled = false;
            switch (keyData)
            {
                case Keys.F1:
                    this.LoadMenuMode(0);
                    return true;

                case Keys.F2:
                    this.LoadMenuFreq(1);
                    this.CurrentMenu.Btn1Function(1);
                    return true;

                case Keys.F3:
                    this.LoadMenuFreq(1);
                    this.CurrentMenu.Btn2Function(2);
                    return true;

                case Keys.F4:
                    this.LoadMenuPower(1);
                    this.CurrentMenu.Btn2Function(1);
                    return true;

                case Keys.F5:
                    this.LoadMenuTrace(0);
                    return true;

                case Keys.F6:
                    this.LoadMenuUtility(0);
                    return true;

                case Keys.F7:
                    this.LoadMenuSetup(0);
                    return true;

                case Keys.F8:
                    this.LoadMenuNormalMarker_1();
                    return true;

                // F12 waits half a second, sets FlagCloseSoftware and then calls Close, which
                // raises Form1_FormClosing.
                case Keys.F12:
                    Thread.Sleep(500);
                    this.FlagCloseSoftware = true;
                    this.Close();
                    return true;
            }
            return handled;
        }

        /// <summary>
        /// Startup sequence; each step relies on the ones before it. Markers and scale defaults
        /// exist before settings are loaded, a menu is loaded before any button can use
        /// CurrentMenu, and the plot is set up before the measurement thread starts.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            // Blocks the UI thread for one timer1 interval before anything else is initialised.
            Thread.Sleep(this.timer1.Interval);
            // The battery handle is opened only if not already open, and only when the device id
            // is 1 and OpenBattery returns 1.
            if (!this.IsBatteryDevHandleOpened)
            {
                this.IdBattery = this.GetIdDeviceForBattery();
                if ((this.IdBattery == 1) && (this.OpenBattery(0) == 1))
                {
                    this.IsBatteryDevHandleOpened = true;
                }
            }
            // The timer is enabled before the loading form appears, while the rest of the
            // initialisation is still running.
            this.timer1.Enabled = true;
            // The loading form shows progress text through SetLblMsg and is closed on both the
            // knob-failure path and the success path.
            this.LoadForm = new LoadingForm();
            this.LoadForm.Show();
            this.LoadForm.SetLblMsg(this.DeviceInfoHw.NameProduct, "Init performace Monitor", this.DeviceInfoHw.Company);
            this.InitProcessCounter();
            this.LoadPresetUSB_PM();
            this.Location = new Point(0, 0);
            this.TraceStateVector = TraceState.ON;
            this.TracePwrUnitsVector = TracePwrUnits.dBm;
            this.CreateMarkers();
            this.SetScaleDefaultParameter();
            this.LoadForm.SetLblMsg(this.DeviceInfoHw.NameProduct, "LoadSettings", this.DeviceInfoHw.Company);
            this.CheckSettingsDirectory();
            this.SwSettingsLoad(this.SettingFilePath, true);
            this.SwSettingsCheck();
            this.ChkActiveMkFreq();
            // Loading the frequency menu here gives CurrentMenu a value before any key or button
            // handler can use it.
            this.LoadMenuFreq(1);
            this.SwSettingsAdjust();
            this.UpdateTraceButtonText();
            this.InitPlot();
            this.plotterPM.RedrawGrid();
            this.LoadForm.SetLblMsg(this.DeviceInfoHw.NameProduct, "Start UI Management", this.DeviceInfoHw.Company);
            // The knob connection is attempted only when LoadUseKnobStatus returns true; a return
            // value of 0 from OpenKnobConnection means success.
            if (this.LoadUseKnobStatus())
            {
                int knobStatus = PNA4500EncoderInterface.PNA4500EncoderInterfaceClass.OpenKnobConnection();
                this.KnobConnected = knobStatus == 0;
                // On failure the error code is shown and the form closes. The early return skips
                // StartPMThread, so the measurement thread is never started.
                if (!this.KnobConnected)
                {
                    MessageBox.Show("VNA_KnobOpenConnection() returns " + knobStatus.ToString(), "Keyboard error");
                    this.Close();
                    this.LoadForm.Close();
                    return;
                }
                else
                {
                    this.StartKnobThread();
                }
            }
            this.LoadForm.SetLblMsg(this.DeviceInfoHw.NameProduct, "Configuring Hardware", this.DeviceInfoHw.Company);
            this.StartPMThread();
            // The plot receives the form's own markers array, so marker changes made here show up
            // in the plot without copying.
            this.plotterPM.markers = this.markers;
            this.AssignTraceMkXlabel("MHz");
            // Only dBm and mWatt set a Y label. dBm uses LOG_MAG format and mW uses PHASE; any
            // other unit leaves the labels as they were.
            if (this.TracePwrUnitsVector == TracePwrUnits.dBm)
            {
                this.AssignTraceMkYlabel("dBm", Marker.FormatTypeEnum.LOG_MAG);
            }
            if (this.TracePwrUnitsVector == TracePwrUnits.mWatt)
            {
                this.AssignTraceMkYlabel("mW", Marker.FormatTypeEnum.PHASE);
            }
            this.LoadForm.SetLblMsg(this.DeviceInfoHw.NameProduct, "", this.DeviceInfoHw.Company);
            this.LoadForm.Close();
            // Keeps the UI thread blocked for two seconds after the loading form closes, then
            // brings the main form to the front.
            Thread.Sleep(2000);
            this.Activate();
        }

        private void btn6_Click(object sender, EventArgs e)
        {
            this.SelectedButton = 6;
            this.CurrentMenu.Btn6Function(6);
        }

        private void btn5_Click(object sender, EventArgs e)
        {
            this.SelectedButton = 5;
            this.CurrentMenu.Btn5Function(5);
        }

        private void btn4_Click(object sender, EventArgs e)
        {
            this.SelectedButton = 4;
            this.CurrentMenu.Btn4Function(4);
        }

        private void btn3_Click(object sender, EventArgs e)
        {
            this.SelectedButton = 3;
            this.CurrentMenu.Btn3Function(3);
        }

        private void btn2_Click(object sender, EventArgs e)
        {
            this.SelectedButton = 2;
            this.CurrentMenu.Btn2Function(2);
        }

        /// <summary>
        /// Each soft-button handler records its number in SelectedButton before calling the current
        /// menu. The menu code can read SelectedButton, and the same number is also passed as the
        /// argument.
        /// </summary>
        private void btn1_Click(object sender, EventArgs e)
        {
            this.SelectedButton = 1;
            this.CurrentMenu.Btn1Function(1);
        }

        /// <summary>
        /// With Ctrl held, F1–F8 open menus and G, M, K and H confirm the edited value with a
        /// different factor. Any other Ctrl combination is ignored, and the Enter check is skipped.
        /// </summary>
        private void Form1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Control)
            {
                switch ((int)e.KeyCode)
                {
                    case (int)Keys.F1:
                        this.LoadMenuMode(0);
                        return;

                    case (int)Keys.F2:
                        this.LoadMenuFreq(1);
                        this.CurrentMenu.Btn1Function(1);
                        return;

                    case (int)Keys.F3:
                        this.LoadMenuFreq(2);
                        this.CurrentMenu.Btn2Function(2);
                        return;

                    case (int)Keys.F4:
                        this.LoadMenuPower(1);
                        this.CurrentMenu.Btn2Function(1);
                        return;

                    case (int)Keys.F5:
                        this.LoadMenuTrace(0);
                        return;

                    case (int)Keys.F6:
                        this.LoadMenuUtility(0);
                        return;

                    case (int)Keys.F7:
                        this.LoadMenuSetup(0);
                        return;

                    case (int)Keys.F8:
                        this.LoadMenuNormalMarker_1();
                        return;

                    // G passes 1000.0, M 1.0, K 0.001 and H 0.000001 to EnterFunction. Focus then
                    // moves to txtParamEdit with its text selected, but only if the field is not
                    // empty.
                    case (int)Keys.G:
                        this.CurrentMenu.EnterFunction(1000.0);
                        if (this.txtParamEdit.Text != "")
                        {
                            this.ActiveControl = this.txtParamEdit;
                            this.txtParamEdit.SelectAll();
                        }
                        return;

                    case (int)Keys.M:
                        this.CurrentMenu.EnterFunction(1.0);
                        if (this.txtParamEdit.Text != "")
                        {
                            this.ActiveControl = this.txtParamEdit;
                            this.txtParamEdit.SelectAll();
                        }
                        return;

                    case (int)Keys.K:
                        this.CurrentMenu.EnterFunction(0.001);
                        if (this.txtParamEdit.Text != "")
                        {
                            this.ActiveControl = this.txtParamEdit;
                            this.txtParamEdit.SelectAll();
                        }
                        return;

                    case (int)Keys.H:
                        this.CurrentMenu.EnterFunction(0.000001);
                        if (this.txtParamEdit.Text != "")
                        {
                            this.ActiveControl = this.txtParamEdit;
                            this.txtParamEdit.SelectAll();
                        }
                        return;
                }
                return;
            }
            // Plain Enter confirms with a factor of 1.0, the same as Ctrl+M.
            if (e.KeyValue == (int)Keys.Enter)
            {
                this.CurrentMenu.EnterFunction(1.0);
                if (this.txtParamEdit.Text != "")
                {
                    this.ActiveControl = this.txtParamEdit;
                    this.txtParamEdit.SelectAll();
                }
            }
        }

        /// <summary>
        /// Shutdown order: signal the measurement thread, stop the knob thread before closing its
        /// connection, disable the timers, restore the culture, then save and stop in CloseUPM.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Setting this status first lets the measurement thread see the shutdown request while
            // the rest of the cleanup runs.
            this.PMThreadCurrentStatus = PMThreadStatus.CloseSerialSM;
            if (this.KnobConnected)
            {
                this.StopKnobThread();
                PNA4500EncoderInterface.PNA4500EncoderInterfaceClass.CloseKnobConnection();
                // The waits after the knob close and after disabling the timers are skipped when
                // shutdownPC is set, which makes closing faster.
                if (!this.shutdownPC)
                {
                    Thread.Sleep(CONSTTimeout);
                }
            }
            this.timer1.Enabled = false;
            this.timer2.Enabled = false;
            if (!this.shutdownPC)
            {
                Thread.Sleep(this.timer1.Interval);
            }
            // The original culture is restored before CloseUPM, so SwSettingsSave runs under the
            // user's own culture and not under en-US.
            this.ResetEnUsCulture();
            this.CloseUPM();
        }

        private void CloseUPM()
        {
            // Markers are processed by RiposizionaMK before the settings are saved, then the
            // measurement thread is stopped last.
            this.RiposizionaMK();
            this.SwSettingsSave(this.SettingFilePath);
            this.StopPMThread();
        }

        /// <summary>
        /// Saves the thread's current cultures and switches both to en-US. The IsEnUsCulture flag
        /// stops a second call from overwriting the saved cultures with en-US.
        /// </summary>
        private void SetEnUsCulture()
        {
            if (!this.IsEnUsCulture)
            {
                this.curr_Culture = Thread.CurrentThread.CurrentCulture;
                this.curr_UICulture = Thread.CurrentThread.CurrentUICulture;
                Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
                Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-US");
                this.IsEnUsCulture = true;
            }
        }

        /// <summary>
        /// Puts back the cultures saved by SetEnUsCulture. Does nothing if SetEnUsCulture was never
        /// applied, so the stored fields are only read after they have been set.
        /// </summary>
        private void ResetEnUsCulture()
        {
            if (this.IsEnUsCulture)
            {
                Thread.CurrentThread.CurrentCulture = this.curr_Culture;
                Thread.CurrentThread.CurrentUICulture = this.curr_UICulture;
                this.IsEnUsCulture = false;
            }
        }

        /// <summary>
        /// While minimised the thread uses the saved culture; in any other window state it uses
        /// en-US, which affects number formatting and parsing.
        /// </summary>
        private void Form1_Resize(object sender, EventArgs e)
        {
            if (base.WindowState == FormWindowState.Minimized)
            {
                this.ResetEnUsCulture();
            }
            else
            {
                this.SetEnUsCulture();
            }
        }

        private void CalculatePeriodSampling()
        {
            // Milliseconds per plotted point. For example, 1000 Hz sampling with 10 samples per
            // point gives (1/1000)·10·1000 = 10 ms.
            this.Period_Continue = ((1.0 / this.Freq_Sampling_Continue) * this.NSample_Continue) * 1000.0;
            this.plotterPM.msPointPeriod = this.Period_Continue;
            // The time span across the plot is one interval less than the point count. With 501
            // points at 10 ms this is 5000 ms, which CalcPeriod shows as "5.0s".
            int PeriodGraph = (int) ((this.PlotPointN - 1) * this.Period_Continue);
            this.CalcPeriod(PeriodGraph);
        }

        /// <summary>
        /// Builds the plot's time-span label and ms-per-division label from a span given in
        /// milliseconds.
        /// </summary>
        private void CalcPeriod(int PeriodGraph)
        {
            double seconds = PeriodGraph / 1000.0;
            int minutes = (int) (seconds / 60.0);
            int remainingSeconds = ((int) seconds) - (minutes * 60);
            // Below 2000 ms the raw value is shown, for example 1500 gives "1500ms".
            if (PeriodGraph < 2000)
            {
                this.plotterPM.stopTimeString = PeriodGraph.ToString() + "ms";
            }
            else if (PeriodGraph < 60000)
            {
                // From 2 s up to, but not including, 60 s: 45000 ms gives "45.0s". The decimal
                // separator depends on the current culture.
                this.plotterPM.stopTimeString = seconds.ToString("#.0") + "s";
            }
            else
            {
                // From one minute up: 125000 ms gives minutes = 2 and remainingSeconds = 5, which
                // is shown as "2.0min 5s".
                this.plotterPM.stopTimeString = minutes.ToString("#.0") + "min " + remainingSeconds.ToString() + "s";
            }
            // Splits the plot span into NbufferGr divisions, using the point period times the
            // number of intervals per division.
            double msPerDiv = this.Period_Continue * ((this.PlotPointN - 1) / NbufferGr);
            this.plotterPM.PointDivString = msPerDiv.ToString() + "ms/div";
        }

        /// <summary>
        /// Zoom mode is active only while Shift is held and the plot allows zooming. Releasing any
        /// key, or the mouse leaving the plot, turns it off.
        /// </summary>
        private void plotterPM_KeyDown(object sender, KeyEventArgs e)
        {
            if (this.plotterPM.ZoomEnabled)
            {
                this.ZoomEnable = e.Shift;
            }
        }

        private void plotterPM_KeyUp(object sender, KeyEventArgs e)
        {
            this.ZoomEnable = false;
        }

        private void plotterPM_MouseDown(object sender, MouseEventArgs e)
        {
            // Left button starts a zoom rectangle in zoom mode, otherwise it records a drag start
            // when moving the graph is enabled. Right button resets the view.
            if (e.Button == MouseButtons.Left)
            {
                if (this.ZoomEnable)
                {
                    this.plotterPM.DrawZoomRect = true;
                    this.plotterPM.StartZoomPoint = e.Location;
                }
                else if (this.MoveGrEnable)
                {
                    this.startMoveGR = e.Location;
                }
            }
            else if (e.Button == MouseButtons.Right)
            {
                // Right-click reset: markers are processed, the plot is re-initialised, and the
                // first PlotPointN samples of TrigPlotBuffer are redrawn from index 0.
                this.RiposizionaMK();
                this.ReinitPlot();
                this.InitPlotCb();
                for (int i = 0; i < this.PlotPointN; i++)
                {
                    this.plotterPM.Ydata[i] = this.TrigPlotBuffer[i];
                }
                this.RefreshPlotCb();
                this.StartPoint = 0;
            }
        }

        private void plotterPM_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return;
            }
            if (this.ZoomEnable && this.plotterPM.DrawZoomRect)
            {
                this.plotterPM.Refresh();
                this.ZoomEnable = false;
                this.plotterPM.DrawZoomRect = false;
                this.plotterPM.StopZoomPoint = e.Location;
                if (this.CalculateNewGraphZoom() == 1)
                {
                    MessageBox.Show("Zoom limit reached!", "Information", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            }
            else if (this.MoveGrEnable)
            {
                this.stopMoveGR = e.Location;
                // Converts the horizontal drag in pixels into a shift in points. With a 500 px
                // plot, 1000 points and a 50 px drag, pointShift = 100.
                double moveDistance = Math.Abs((double) (this.startMoveGR.X - this.stopMoveGR.X));
                double plotWidth = this.plotterPM.bound_right - this.plotterPM.BorderLeft;
                int pointShift = (int) ((this.PlotPointN * moveDistance) / plotWidth);
                // Dragging to the right lowers StartPoint, which shows earlier samples; dragging
                // to the left raises it.
                if (this.startMoveGR.X < this.stopMoveGR.X)
                {
                    this.StartPoint -= pointShift;
                }
                else
                {
                    this.StartPoint += pointShift;
                }
                // Rebuilds Ydata from TrigMEMbuffer. Whenever a point falls outside the recorded
                // range, StartPoint is stepped back by pointShift and the rebuild starts again.
                while (true)
                {
                    this.InitPlotCb();
                    bool inRange = true;
                    for (int i = 0; i < this.PlotPointN; i++)
                    {
                        // When TrigPnt_buffer is not larger than PlotPointN, no point is copied
                        // and inRange stays true, so the loop ends after one pass.
                        if (this.TrigPnt_buffer > this.PlotPointN)
                        {
                            // Index of sample i: the window ends at TrigPnt_buffer and is offset
                            // by StartPoint.
                            int bufferIdx = (this.TrigPnt_buffer - this.PlotPointN) + this.StartPoint + i;
                            if (this.StartPoint < 0)
                            {
                                if ((bufferIdx > 0) || (bufferIdx > this.TrigMEMbuffer.Length))
                                {
                                    this.plotterPM.Ydata[i] = this.TrigMEMbuffer[bufferIdx];
                                }
                                else if (bufferIdx < 0)
                                {
                                    // A negative index wraps to the end of the buffer. With a
                                    // length of 10000, -20 becomes 9979; if the wrapped index
                                    // lands below TrigPnt_buffer, the window is rejected.
                                    bufferIdx = (this.TrigMEMbuffer.Length - 1) + bufferIdx;
                                    if (bufferIdx < this.TrigPnt_buffer)
                                    {
                                        inRange = false;
                                        break;
                                    }
                                    this.plotterPM.Ydata[i] = this.TrigMEMbuffer[bufferIdx];
                                }
                            }
                            else
                            {
                                // When panning forward, any index past TrigPnt_buffer is beyond
                                // the recorded data and rejects the window.
                                if (bufferIdx > this.TrigPnt_buffer)
                                {
                                    inRange = false;
                                    break;
                                }
                                this.plotterPM.Ydata[i] = this.TrigMEMbuffer[bufferIdx];
                            }
                        }
                    }
                    if (inRange)
                    {
                        break;
                    }
                    if (this.startMoveGR.X < this.stopMoveGR.X)
                    {
                        this.StartPoint += pointShift;
                    }
                    else
                    {
                        this.StartPoint -= pointShift;
                    }
                }
                this.SetMksInMainLoop();
                this.RefreshPlotCb();
            }
        }

        /// <summary>
        /// Returns 0 after applying the zoom and 1 when it is refused, which the caller reports as
        /// "Zoom limit reached!".
        /// </summary>
        private int CalculateNewGraphZoom()
        {
            try
            {
                double plotWidth = this.plotterPM.bound_right - this.plotterPM.BorderLeft;
                double zoomWidth = Math.Abs((double) (this.plotterPM.StopZoomPoint.X - this.plotterPM.StartZoomPoint.X));
                // Scales the rectangle width to a point count. With a 500 px plot, 1000 points and
                // a 100 px rectangle, newPointCount = 200.
                int newPointCount = (int) ((this.PlotPointN * zoomWidth) / plotWidth);
                int zoomOffset = 0;
                // The left edge of the rectangle is used whichever direction it was dragged,
                // measured from the plot's left border.
                if (this.plotterPM.StopZoomPoint.X < this.plotterPM.StartZoomPoint.X)
                {
                    zoomOffset = this.plotterPM.StopZoomPoint.X - this.plotterPM.BorderLeft;
                }
                else
                {
                    zoomOffset = this.plotterPM.StartZoomPoint.X - this.plotterPM.BorderLeft;
                }
                // Offset is relative to the current zoom start. With BorderLeft 50 and a left edge
                // at 150, the offset is 100 px, which gives StartPointZoom + (1000/500)·100 =
                // StartPointZoom + 200.
                int newStart = this.StartPointZoom + ((int) ((this.PlotPointN / plotWidth) * zoomOffset));
                // Refused when the new window would hold NbufferGr points or fewer, start before
                // 0, or run past the end of TrigPlotBuffer; in those cases no state has been
                // changed yet.
                if ((newPointCount <= NbufferGr) || (newStart < 0) || ((newStart + newPointCount) > this.TrigPlotBuffer.Length))
                {
                    return 1;
                }
                // Marker indices are remapped using the new start and count before PlotPointN is
                // changed.
                this.UpdateMkFreqIdx(newStart, newPointCount);
                this.PlotPointN = newPointCount;
                int PeriodGraph = (int) ((this.PlotPointN - 1) * this.Period_Continue);
                this.CalcPeriod(PeriodGraph);
                this.InitPlotCb();
                int i = 0;
                while (i < this.PlotPointN)
                {
                    this.plotterPM.Ydata[i] = this.TrigPlotBuffer[newStart + i];
                    i++;
                }
                this.StartPointZoom = newStart;
                this.SetMksInMainLoop();
                this.RefreshPlotCb();
                return 0;
            }
            catch (SystemException)
            {
                // Any system exception during the zoom calculation is reported as a refused zoom.
                // State changed before the exception is kept.
                return 1;
            }
        }

        /// <summary>
        /// Gives the plot keyboard focus when the mouse enters it, so its KeyDown handler can see
        /// Shift for zooming.
        /// </summary>
        private void plotterPM_MouseEnter(object sender, EventArgs e)
        {
            this.ActiveControl = this.plotterPM;
        }

        /// <summary>
        /// While zooming, the rectangle's far corner follows the mouse; MouseUp sets it to the
        /// final position.
        /// </summary>
        private void plotterPM_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.ZoomEnable)
            {
                this.plotterPM.StopZoomPoint = e.Location;
            }
        }

        /// <summary>
        /// Leaving the plot cancels zoom mode, but DrawZoomRect keeps whatever value it had.
        /// </summary>
        private void plotterPM_MouseLeave(object sender, EventArgs e)
        {
            this.ZoomEnable = false;
        }

        private void label2_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Disposes the form's components container when called from Dispose, then lets the base
        /// Form release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
