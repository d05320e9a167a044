/*
 * Exercises PMForm, the form the launcher creates for mode 3, end to end through FormDriver. Each
 * test calls Run, which deletes Settings.xml unless asked to keep it, shows the form modally and
 * runs the test's lambda from the form's Shown handler. The lambda presses function keys, soft
 * keys and typed values, then reads private fields, labels and the plotter by reflection. A dialog
 * the form will open is answered by a timer that Answer arms before the key that opens it. A
 * failure inside an answer is rethrown by Run once the form has closed.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static VECTOR.Tests.FormDriver;

namespace VECTOR.Tests
{
    // PMForm started as the launcher starts mode 3, driven through its keys and softkeys
    public class PMFormTests
    {
        /// <summary>
        /// Get looks for a field first, then a property, up the class chain, and throws
        /// MissingMemberException if the name is found nowhere.
        /// </summary>
        static string Text(PMForm f, string label) { return Get<Control>(f, label).Text; }

        /// <summary>
        /// Parsed with the invariant culture, so the readout must use a dot; under de-DE,
        /// double.Parse would take the dot as a group separator and read "-20.30" as -2030.
        /// </summary>
        static double Power(PMForm f) { return double.Parse(Text(f, "lblPower"), System.Globalization.CultureInfo.InvariantCulture); }

        /// <summary>
        /// Takes the last slot of the plotter's Ydata. Several tests zero this slot and wait for it
        /// to become non-zero, to prove that a new sample was written.
        /// </summary>
        static double LastPoint(PMForm f)
        {
            double[] y = Get<EVRIVEX_PwrPlotterControl>(f, "plotterPM").Ydata;
            return y[y.Length - 1];
        }

        // the stand-ins' source: -20 dBm falling 0.3 dB/GHz
        static double Source(PMForm f) { return -20 - 0.3 * Get<DoubleParameter>(f, "MeasuringFrequency").UiVal / 1000; }

        // F7 SETUP: 1 Mini-Circuits, 2 own USB meter
        static void Sensor(PMForm f, int btn, string sensorText)
        {
            // F7 opens the SETUP page, whose soft keys 1 and 2 pick the sensor.
            Key(f, Keys.F7);
            Key(f, btn);
            // The timeout message of this Wait names this line rather than the calling test,
            // because CallerLineNumber is filled in here.
            Wait(() => Text(f, "lblSensor").Contains(sensorText));
        }

        /// <summary>
        /// With the first sensor, F2 opens the frequency entry, and "1000MHz" ended with Return
        /// sets it to 1000 MHz, which lblFreq shows with three decimals.
        /// </summary>
        [Fact]
        public void MiniCircuitsReadsThePowerAtTheEnteredFrequency()
        {
            Run<PMForm>(3, f => {
                Sensor(f, 1, "Mini-Circuits");
                Key(f, Keys.F2);
                Enter(f, "1000MHz");
                Wait(() => Text(f, "lblFreq") == "1000.000MHz");
                Pump(500);
                // At 1000 MHz Source gives -20 - 0.3 × 1000 / 1000 = -20.3, so both ranges are
                // -20.3 ± 0.06.
                Assert.InRange(Power(f), -20.36, -20.24);       // the sensor source falls 0.3 dB/GHz
                Assert.InRange(LastPoint(f), -20.36, -20.24);
            });
        }

        /// <summary>
        /// The Ctrl+F2 and Ctrl+G combinations go through ManageKeyShortcut before the key handler.
        /// The final 999 implies that Ctrl+G took "1" as 1000 in UiVal's unit and that one down
        /// step removes 1.
        /// </summary>
        [Fact]
        public void CtrlKeysEnterTheFrequencyAndArrowDownStepsItDown()
        {
            Run<PMForm>(3, f => {
                Key(f, Keys.Control | Keys.F2);
                Enter(f, "1", Keys.Control | Keys.G);
                // The menu's down-arrow step is called directly on CurrentMenu, not through a key.
                Get<Menu>(f, "CurrentMenu").DownArrFunction(1);
                Assert.Equal(999, Get<DoubleParameter>(f, "MeasuringFrequency").UiVal, 3);
            });
        }

        [Fact]
        public void KnobStepsTheFrequency()
        {
            Run<PMForm>(3, f => {
                Key(f, Keys.F2);
                Enter(f, "1000");
                // Turn(2) feeds two knob steps. The Wait is needed because the value changes only
                // once the form handles the knob, and passing 1001.5 from 1000 requires both steps
                // to land.
                PNA4500EncoderInterface.PNA4500EncoderInterfaceClass.Turn(2);
                Wait(() => Get<DoubleParameter>(f, "MeasuringFrequency").UiVal > 1001.5);
            });
        }

        /// <summary>
        /// Soft key 2 in SETUP picks the USB meter; F3 starts continuous streaming, which
        /// lblInfoSampling ending in "pnt" confirms.
        /// </summary>
        [Fact]
        public void OwnUsbMeterStreamsIntoReadoutAndPlot()
        {
            Run<PMForm>(3, f => {
                Sensor(f, 2, "EL3012");
                Key(f, Keys.F3);                               // Continue
                Wait(() => Text(f, "lblInfoSampling").EndsWith("pnt"));
                // Zeroing slot 0 keeps the next Wait from passing on an old sample; it passes only
                // once a fresh value within 0.06 dB of Source is written there.
                Get<EVRIVEX_PwrPlotterControl>(f, "plotterPM").Ydata[0] = 0;
                Wait(() => Math.Abs(Get<EVRIVEX_PwrPlotterControl>(f, "plotterPM").Ydata[0] - Source(f)) < 0.06);
                Assert.InRange(Power(f), Source(f) - 0.06, Source(f) + 0.06);
            });
        }

        /// <summary>
        /// Sets DefaultThreadCurrentCulture, which applies to threads that have not set a culture
        /// of their own. The finally block restores it so later tests run under the previous
        /// culture.
        /// </summary>
        [Fact]
        public void SimpleReadOfTheUsbMeterUnderACommaLocale()
        {
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.DefaultThreadCurrentCulture;
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                Run<PMForm>(3, f => {
                    Sensor(f, 2, "EL3012");
                    // The private field is set directly because this mode is reached from a
                    // settings file, not from a soft key.
                    Set(f, "ModeWork", 3);                     // Simple Read (a settings file's mode): RP requests
                    // Setting this status makes the meter thread apply the parameters again, now
                    // in the Simple Read mode.
                    f.PMThreadCurrentStatus = PMForm.PMThreadStatus.SetPowerMeterParameter;
                    double[] y = Get<EVRIVEX_PwrPlotterControl>(f, "plotterPM").Ydata;
                    y[y.Length - 1] = 0;
                    // Passes only once the reply has been parsed under the comma culture into a
                    // value near Source.
                    Wait(() => LastPoint(f) != 0);             // "RP-20.90 0.0081283": dBm and mW written with a dot
                    Assert.InRange(LastPoint(f), Source(f) - 0.06, Source(f) + 0.06);
                    // F5, then 1 (Units), then 2 switches to milliwatts, after which the same slot
                    // is zeroed and awaited again.
                    Key(f, Keys.F5, 1, 2);                     // mW
                    y = Get<EVRIVEX_PwrPlotterControl>(f, "plotterPM").Ydata;
                    y[y.Length - 1] = 0;
                    Wait(() => LastPoint(f) != 0);
                    // Converts dBm to mW as 10^(dBm/10); at -20 dBm this is 10^-2 = 0.01 mW,
                    // checked to ±0.0002.
                    Assert.InRange(LastPoint(f), Math.Pow(10, Source(f) / 10) - 0.0002, Math.Pow(10, Source(f) / 10) + 0.0002);
                });
            }
            finally
            {
                System.Globalization.CultureInfo.DefaultThreadCurrentCulture = culture;
            }
        }

        /// <summary>
        /// At -20.3 dBm the expected value is 10^-2.03 ≈ 0.00933 mW. The plot point must match
        /// within 0.0002 and the readout within 0.0006, and lblUnits must already read "mW".
        /// </summary>
        [Fact]
        public void UnitsMilliwattShowTheStreamInMilliwatt()
        {
            Run<PMForm>(3, f => {
                Sensor(f, 2, "EL3012");
                Key(f, Keys.F3);
                Key(f, Keys.F5);
                Key(f, 1);                                     // Units
                Key(f, 2);                                     // mW
                double mW = Math.Pow(10, Source(f) / 10);
                Wait(() => Text(f, "lblUnits") == "mW" && Math.Abs(LastPoint(f) - mW) < 0.0002);
                Assert.InRange(Power(f), mW - 0.0006, mW + 0.0006);
                // Puts the units back to dBm before Run closes the form.
                Key(f, Keys.F5);
                Key(f, 1);
                Key(f, 1);                                     // back to dBm
            });
        }

        /// <summary>
        /// Shared by the capture tests. It picks the USB meter, enters -25 as the trigger level
        /// through Setup 2/3, checks that the direction defaults to Up, then starts a single
        /// capture from F3. It returns only once the meter thread reaches AnalyzeTrig, so callers
        /// see a finished capture.
        /// </summary>
        static void SingleCapture(PMForm f)
        {
            Sensor(f, 2, "EL3012");
            Key(f, Keys.F7);
            Key(f, 6);                                     // Setup 2/3
            Key(f, 2);                                     // Trigger Setting
            Key(f, 1);
            Enter(f, "-25");
            Assert.Equal(IncrDirection.Up, Get<IncrDirection>(f, "TrigDir"));
            Key(f, Keys.F3);
            Key(f, 3);                                     // Single
            Key(f, 5);                                     // Start
            // lblTrigOn marks the armed state right after Start, before any trigger arrives.
            Assert.True(Get<Control>(f, "lblTrigOn").Visible);
            Wait(() => f.PMThreadCurrentStatus == PMForm.PMThreadStatus.AnalyzeTrig);
        }

        /// <summary>
        /// Once analysed, the capture's last sample lies near Source, the armed label is gone and
        /// zooming on the plotter is allowed.
        /// </summary>
        [Fact]
        public void SingleCaptureStopsAfterTheTriggerWithPretrigger()
        {
            Run<PMForm>(3, f => {
                SingleCapture(f);
                double[] capture = Get<double[]>(f, "TrigPlotBuffer");
                Assert.InRange(capture[capture.Length - 1], Source(f) - 0.06, Source(f) + 0.06);
                Assert.False(Get<Control>(f, "lblTrigOn").Visible);
                Assert.True(Get<EVRIVEX_PwrPlotterControl>(f, "plotterPM").ZoomEnabled);
            });
        }

        /// <summary>
        /// Key(f, 1, item) reopens the trigger menu and selects Trigger Dir or PreTrigger Index.
        /// The "5" typed there must not reach TrigLevel, which keeps the -25 entered first.
        /// </summary>
        [Fact]
        public void EnterOnTriggerDirectionOrPretriggerLeavesTheLevel()
        {
            Run<PMForm>(3, f => {
                Sensor(f, 2, "EL3012");
                Key(f, Keys.F7, 6, 2, 1);                      // Trigger Level
                Enter(f, "-25");
                foreach (int item in new[] { 2, 3 })           // from the level to Trigger Dir, PreTrigger Index
                {
                    Key(f, 1, item);
                    Enter(f, "5");
                    Assert.Equal(-25, Get<DoubleParameter>(f, "TrigLevel").UiVal);
                }
            });
        }

        /// <summary>
        /// Uses a trigger level of 10, above the meter's reading, so the meter's own samples cannot
        /// trigger. After SM0 stops the stream, the test feeds samples straight into
        /// DecodeSerialData.
        /// </summary>
        [Fact]
        public void CaptureThatEndsPastTheBufferEndShowsTheTriggerAtThePretrigger()
        {
            Run<PMForm>(3, f => {
                Sensor(f, 2, "EL3012");
                Key(f, Keys.F7, 6, 2, 1);
                Enter(f, "10");                                // above the stand-in's source: only the fed stream triggers
                Key(f, Keys.F3, 3, 5);                         // Single, Start
                Wait(() => f.PMThreadCurrentStatus == PMForm.PMThreadStatus.ReadPower);
                Call(f, "SendWrCommand", "SM0;");              // the meter's stream stops; the stream below is fed instead
                Pump(300);
                // -30 dBm up to 210 samples before the buffer's end, the trigger (+15 dBm), 450 samples more
                int low = Get<double[]>(f, "TrigMEMbuffer").Length - 1 - 210 - Get<int>(f, "TrigPnt_buffer");
                Call(f, "DecodeSerialData", string.Concat(Enumerable.Repeat("PW-3000;", low)) + "PW+1500;"
                                            + string.Concat(Enumerable.Repeat("PW-3000;", 450)));
                double[] capture = Get<double[]>(f, "TrigPlotBuffer");
                // The assertions show the trigger copied to index 51 of TrigPlotBuffer, with every
                // earlier sample at -30.
                Assert.Equal(15, capture[51]);                 // pretrigger index 1: one division of 50 samples before it
                Assert.Equal(-30, capture[50]);
                Assert.Equal(-30, capture[0]);
            });
        }

        /// <summary>
        /// A plain left drag from x 300 to 250 pans: StartPoint moves above 0. Shift must be sent
        /// through plotterPM_KeyDown before the next drag, because that drag (100 to 250) zooms,
        /// leaving 11 to 200 points and a span in ms.
        /// </summary>
        [Fact]
        public void ShiftDragZoomsIntoTheCapture()
        {
            Run<PMForm>(3, f => {
                SingleCapture(f);
                EVRIVEX_PwrPlotterControl p = Get<EVRIVEX_PwrPlotterControl>(f, "plotterPM");
                Call(f, "plotterPM_MouseDown", p, new MouseEventArgs(MouseButtons.Left, 1, 300, 100, 0));
                Call(f, "plotterPM_MouseUp", p, new MouseEventArgs(MouseButtons.Left, 1, 250, 100, 0));
                Assert.True(Get<int>(f, "StartPoint") > 0);  // dragged left: later samples
                Call(f, "plotterPM_KeyDown", p, new KeyEventArgs(Keys.Shift | Keys.ShiftKey));
                Call(f, "plotterPM_MouseDown", p, new MouseEventArgs(MouseButtons.Left, 1, 100, 100, 0));
                Call(f, "plotterPM_MouseUp", p, new MouseEventArgs(MouseButtons.Left, 1, 250, 100, 0));
                Assert.InRange(Get<int>(f, "PlotPointN"), 11, 200);
                Assert.EndsWith("ms", p.stopTimeString);
            });
        }

        /// <summary>
        /// Answer(null, null) is armed before the drag, so the "Zoom limit reached!" message is
        /// closed with OK. The drag ending at x 670 is refused, and both the 501 points and the
        /// span string stay as before.
        /// </summary>
        [Fact]
        public void ZoomPastThePlotEndIsRefusedAndChangesNothing()
        {
            Run<PMForm>(3, f => {
                SingleCapture(f);
                EVRIVEX_PwrPlotterControl p = Get<EVRIVEX_PwrPlotterControl>(f, "plotterPM");
                string span = p.stopTimeString;
                Answer(null, null);                            // "Zoom limit reached!"
                Call(f, "plotterPM_KeyDown", p, new KeyEventArgs(Keys.Shift | Keys.ShiftKey));
                Call(f, "plotterPM_MouseDown", p, new MouseEventArgs(MouseButtons.Left, 1, 300, 100, 0));
                Call(f, "plotterPM_MouseUp", p, new MouseEventArgs(MouseButtons.Left, 1, 670, 100, 0));   // past the grid
                Assert.Equal(501, Get<int>(f, "PlotPointN"));
                Assert.Equal(span, p.stopTimeString);
            });
        }

        /// <summary>
        /// The SelectPort answer is armed before soft key 3 opens the dialog. It records the listed
        /// ports followed by the selected one, picks the first and accepts.
        /// </summary>
        [Fact]
        public void SetupPageSelectsMeterSerialAndRefreshTime()
        {
            Run<PMForm>(3, f => {
                Sensor(f, 2, "EL3012");
                string[] offered = null;
                Answer<SelectPort>(d => {
                    ListBox l = Get<ListBox>(d, "lstPorts");
                    offered = l.Items.Cast<string>().Append((string)l.SelectedItem).ToArray();
                    l.SelectedIndex = 0;
                    d.AcceptButton.PerformClick();
                });
                Key(f, 3);                                     // Serial Port
                Assert.Equal(new[] { "00001", "00001" }, offered);   // the stand-in's meter, the current one chosen
                // After the choice, btn3's second line shows the chosen serial.
                Assert.Equal("00001", Get<DualFontButton>(f, "btn3").Text2);
                Key(f, 5);                                     // UI Refresh time
                Enter(f, "50");
                Assert.Equal(50, Get<int>(f, "UIRefreshTime"));
                // Entering 100 after the check restores the refresh time.
                Enter(f, "100");
            });
        }

        /// <summary>
        /// Setup page 3 is reached by pressing soft key 6 twice. Each toggle is pressed a second
        /// time, so the keyboard icon and power monitor end as they began.
        /// </summary>
        [Fact]
        public void SetupPage3TogglesKeyboardIconAndPowerMonitor()
        {
            Run<PMForm>(3, f => {
                Key(f, Keys.F7);
                Key(f, 6);
                Key(f, 6);                                     // Setup 3/3
                bool osk = Get<Control>(f, "pictureBoxKeyboard").Visible;
                Key(f, 2);
                Assert.NotEqual(osk, Get<Control>(f, "pictureBoxKeyboard").Visible);
                Key(f, 2);
                Key(f, 3);                                     // Power Monitor on
                // In power monitor mode the plotter draws no graph and panel3 is hidden.
                Assert.True(Get<EVRIVEX_PwrPlotterControl>(f, "plotterPM").NoGraph);
                Assert.False(Get<Control>(f, "panel3").Visible);
                Key(f, 3);
                Assert.True(Get<Control>(f, "panel3").Visible);
            });
        }

        [Fact]
        public void SamplingPresetSetsTheTimeBase()
        {
            Run<PMForm>(3, f => {
                Sensor(f, 2, "EL3012");
                Key(f, Keys.F7);
                Key(f, 6);
                Key(f, 1);                                     // Sampling Setting
                Key(f, 3);                                     // preset "5ms"
                Assert.Equal(500, Get<int>(f, "NSample_Continue"));
                // 500 samples at 5 ms each make the 2.5 s span shown at the plot's end. Preset 2
                // is then chosen to leave the time base changed back.
                Assert.Equal("2.5s", Get<EVRIVEX_PwrPlotterControl>(f, "plotterPM").stopTimeString);
                Key(f, 2);                                     // preset "2ms"
            });
        }

        /// <summary>
        /// For each unit, Scale &gt; Default resets RefLevel to 0, and the test waits for more than
        /// three trace points. The held samples are snapshotted before Autoscale because the trace
        /// keeps growing. For example, with RefLevel -15 and 1 per division, every sample must lie
        /// in -25..-15 and the maximum in -17..-15.
        /// </summary>
        [Fact]
        public void AutoscaleFitsTheTraceInDbmAndMilliwatt()
        {
            Run<PMForm>(3, f => {
                Sensor(f, 1, "Mini-Circuits");
                EVRIVEX_PwrPlotterControl p = Get<EVRIVEX_PwrPlotterControl>(f, "plotterPM");
                foreach (int units in new[] { 1, 2 })           // dBm, mW
                {
                    Key(f, Keys.F5, 1, units);
                    Pump(300);
                    Key(f, Keys.F5, 2, 5);                     // Scale, Default: a new plot in these units
                    Assert.Equal(0, p.RefLevel);
                    Wait(() => p.TraceLength - p.TraceStartIndex > 3);
                    double[] held = p.Ydata.Skip(p.TraceStartIndex).Take(p.TraceLength - p.TraceStartIndex).ToArray();
                    Key(f, 4);                                 // Autoscale on these samples
                    Assert.Equal(10, p.RefPosition);
                    Assert.InRange(held.Min(), p.RefLevel - 10 * p.PointPerDiv, p.RefLevel);
                    Assert.InRange(held.Max(), p.RefLevel - 2 * p.PointPerDiv, p.RefLevel);
                }
            });
        }

        [Fact]
        public void MiniCircuitsMarkerIsPlacedAtTheTypedTime()
        {
            Run<PMForm>(3, f => {
                Sensor(f, 1, "Mini-Circuits");
                EVRIVEX_PwrPlotterControl p = Get<EVRIVEX_PwrPlotterControl>(f, "plotterPM");
                Wait(() => p.TraceLength > p.TraceStartIndex);  // a point each refresh period, 100 ms
                Key(f, Keys.F8, 1);                            // Marker 1
                Enter(f, "500");
                // At one point per 100 ms, 500 ms is trace index 500 / 100 = 5.
                Assert.Equal(5, Get<Marker[]>(f, "markers")[0].FreqVectorIdx.UiVal);
                Key(f, Keys.F8);
                // Pressing F8 again loads the marker's time into the edit box as "500ms".
                Assert.Equal("500ms", Text(f, "txtParamEdit"));
            });
        }

        /// <summary>
        /// With no marker on, the typed time and Edit change nothing: the menu title stays "MARKER"
        /// and marker 1 stays at index 0.
        /// </summary>
        [Fact]
        public void MarkerMenuWithNoMarkerOnIgnoresATimeAndEdit()
        {
            Run<PMForm>(3, f => {
                Key(f, Keys.F8);                               // no marker on
                Enter(f, "500");
                Key(f, 5);                                     // Edit
                Assert.Equal("MARKER", Text(f, "labelMM"));
                Assert.Equal(0, Get<Marker[]>(f, "markers")[0].FreqVectorIdx.UiVal);
            });
        }

        [Fact]
        public void MarkerMinSearchAndLayout()
        {
            Run<PMForm>(3, f => {
                Sensor(f, 1, "Mini-Circuits");
                Key(f, Keys.F8);
                Key(f, 1);                                     // Marker 1 on
                Key(f, 5);                                     // Edit
                Key(f, 2);                                     // Max/Min -> Min
                Marker mk = Get<Marker[]>(f, "markers")[0];
                // Soft key 2 under Edit switches the marker to minimum search (MaxMinEnable 1);
                // the Wait holds until its label begins "*Mk1".
                Assert.Equal(1, mk.MaxMinEnable);
                Wait(() => mk.DisplayString.StartsWith("*Mk1"));
                Key(f, 6);
                Key(f, 1);                                     // Marker 1 off again
                Assert.False(mk.Enabled);
                Key(f, 6);                                     // page 2/2
                // Page 2/2 is reached with soft key 6, and Layout item 2 sets the one-column,
                // top-right layout.
                Key(f, 1);                                     // Marker Layout
                Key(f, 2);
                Assert.Equal(EVRIVEX_PwrPlotterControl.MarkerLayouts.OneColumnTopRight, Get<EVRIVEX_PwrPlotterControl>(f, "plotterPM").MarkerLayout);
            });
        }

        [Fact]
        public void PlotImageIsWrittenAsPng()
        {
            Run<PMForm>(3, f => {
                string png = Path.Combine(Path.GetTempPath(), "pm-test.png");
                // The file is deleted first, so Bitmap can only read what GenerateGraphics writes
                // now.
                File.Delete(png);
                Call(f, "GenerateGraphics", png);
                using (Bitmap b = new Bitmap(png))
                {
                    // The image is 1024 pixels wide while the plotter on screen stays 673 wide, so
                    // the export leaves the control's size unchanged.
                    Assert.Equal(1024, b.Width);
                }
                Assert.Equal(673, Get<Control>(f, "plotterPM").Width);
            });
        }

        /// <summary>
        /// Saves a preset at 1500 MHz, moves to 2500 and loads the preset back. The load dialog's
        /// OK must stay disabled until a preset is chosen.
        /// </summary>
        [Fact]
        public void PresetSavedAndLoadedBackAndANameCancelledWritesNone()
        {
            Run<PMForm>(3, f => {
                string dir = Get<string>(f, "DefaultPresetDir");
                File.Delete(Path.Combine(dir, "pm-test.xml"));
                Key(f, Keys.F2);
                Enter(f, "1500");
                Key(f, Keys.F6);
                Key(f, 1);                                     // Preset
                Answer<PresetNameForm>(d => { Get<TextBox>(d, "txtName").Text = "pm-test"; d.AcceptButton.PerformClick(); });
                Key(f, 2);                                     // Save
                Key(f, Keys.F2);
                Enter(f, "2500");
                Key(f, Keys.F6);
                Key(f, 1);
                bool okBeforeChoice = true;
                Answer<PresetLoadForm>(d => {
                    okBeforeChoice = ((Button)d.AcceptButton).Enabled;
                    Get<ListBox>(d, "lstPresets").SelectedItem = "pm-test.xml";
                    d.AcceptButton.PerformClick();
                });
                Key(f, 1);                                     // Load
                Assert.False(okBeforeChoice);
                Assert.Equal(1500, Get<DoubleParameter>(f, "MeasuringFrequency").UiVal, 3);
                // a name with a '/' keeps the dialog open; cancelled, no preset is written
                string[] presets = Directory.GetFiles(dir);
                DialogResult afterBadName = DialogResult.Abort;
                Answer<PresetNameForm>(d => {
                    Get<TextBox>(d, "txtName").Text = "a/b";
                    d.AcceptButton.PerformClick();
                    // Read straight after the click: a name with '/' leaves DialogResult at None,
                    // keeping the dialog open until Cancel.
                    afterBadName = d.DialogResult;
                    d.CancelButton.PerformClick();
                });
                Key(f, Keys.F6, 1, 2);
                Assert.Equal(DialogResult.None, afterBadName);
                Assert.Equal(presets, Directory.GetFiles(dir));
            });
        }

        /// <summary>
        /// All markers are cleared first, so exactly marker 1 reaches the report. F6 then Save
        /// writes the plot image that the report uses. The answer closes the viewer itself, and the
        /// markers are cleared again at the end.
        /// </summary>
        [Fact]
        public void ReportShowsThePlotAndTheMarkers()
        {
            Run<PMForm>(3, f => {
                Key(f, Keys.F8);
                Key(f, 6);
                Key(f, 2);                                     // All Off
                Key(f, Keys.F8);
                Key(f, 1);                                     // Marker 1 on
                Key(f, Keys.F6);
                Key(f, 2);                                     // Save
                int rows = -1;
                Answer<ReportViewerForm>(d => { rows = Get<ListView>(d, "lvMarkers").Items.Count; d.Close(); });
                Key(f, 3);                                     // Report
                Assert.Equal(1, rows);
                Assert.True(File.Exists(Get<DeviceInfoHwClass>(f, "DeviceInfoHw").FolderPath + "\\g00.png"));
                Key(f, Keys.F8);
                Key(f, 6);
                Key(f, 2);
            });
        }

        /// <summary>
        /// F12 ends the program and writes the settings. The second Run passes true so Settings.xml
        /// is not deleted and 1234 is read back at start.
        /// </summary>
        [Fact]
        public void SettingsAreSavedOnExitAndLoadedOnStart()
        {
            Run<PMForm>(3, f => {
                Key(f, Keys.F2);
                Enter(f, "1234");
                Key(f, Keys.F12);
                Assert.True(f.FlagCloseSoftware);
            });
            Run<PMForm>(3, f => Assert.Equal(1234, Get<DoubleParameter>(f, "MeasuringFrequency").UiVal, 3), true);
        }

        [Fact]
        public void UnreadablePresetTableIsReplacedOnceAtStart()
        {
            string table = Path.Combine(Folder, "PresetPM.xml");
            File.Delete(table);
            // A directory under the table's name makes both reading and writing it fail.
            Directory.CreateDirectory(table);                  // a folder of its name: neither read nor written
            bool again = false;
            System.Windows.Forms.Timer next = null;
            try
            {
                // the save error; a second one ends the retries (the table can be written again)
                Answer(null, d => next = Answer(d.GetType().Name, e => { again = true; Directory.Delete(table); }));
                Run<PMForm>(3, f => Assert.False(again));
            }
            finally
            {
                // Disposing the second timer withdraws its answer if no dialog took it, so it
                // cannot act on a later test's dialog.
                next?.Dispose();
                if (Directory.Exists(table)) Directory.Delete(table);
            }
        }

        [Fact]
        public void F12EndsTheProgramWhileTheUsbMeterStreams()
        {
            Thread listener = null;
            Run<PMForm>(3, f => {
                // The handler only records the thread that calls it, to find the meter's listener
                // thread.
                Set(f, "DataReadHandler", new EventHandler(delegate { listener = Thread.CurrentThread; }));
                Sensor(f, 2, "EL3012");
                Key(f, Keys.F3);                               // Continue
                Wait(() => listener != null);
                // The listener must be a background thread, because a foreground one would keep
                // the process alive after F12.
                Assert.True(listener.IsBackground);            // blocked on the closed form, it holds no process
                Key(f, Keys.F12);
                Assert.True(f.FlagCloseSoftware);
            });
        }

        /// <summary>
        /// The first listener blocks in the handler until hold is set, while F7 then 2 opens the
        /// meter again and a second listener delivers data. Releasing hold must then let the first
        /// thread end within the Wait's 6000 ms.
        /// </summary>
        [Fact]
        public void MeterOpenedAgainEndsTheListenerThatWasBusy()
        {
            Thread first = null, current = null;
            ManualResetEvent hold = new ManualResetEvent(false);
            Run<PMForm>(3, f => {
                Set(f, "DataReadHandler", new EventHandler(delegate {
                    if (first == null) first = Thread.CurrentThread;
                    if (Thread.CurrentThread == first) hold.WaitOne();   // the first listener is busy with its data
                    else current = Thread.CurrentThread;
                }));
                Sensor(f, 2, "EL3012");
                Wait(() => first != null);
                Key(f, Keys.F7, 2);                            // the meter is opened again
                Wait(() => current != null);
                hold.Set();
                Wait(() => !first.IsAlive);
            });
        }

        [Fact]
        public void KnobThatFailsToConnectClosesTheFormBeforeTheMeterStarts()
        {
            PMForm form = null;
            // -1 makes the knob's open fail. The finally block sets it back to 0 for later tests
            // and clears RunPMThread on the form Run returned.
            PNA4500EncoderInterface.PNA4500EncoderInterfaceClass.OpenResult = -1;
            try
            {
                // Armed before Run, so the "Keyboard error" raised during start-up is closed with
                // OK. The form then closes with PMThread still null.
                Answer(null, null);                            // "Keyboard error"
                form = Run<PMForm>(3, f => { });
                Assert.Null(Get<Thread>(form, "PMThread"));
            }
            finally
            {
                PNA4500EncoderInterface.PNA4500EncoderInterfaceClass.OpenResult = 0;
                if (form != null) Set(form, "RunPMThread", false);
            }
        }

        [Fact]
        public void ModeMenuSwitchesToVnaAndRefusesDtfWithoutOption()
        {
            Run<PMForm>(3, f => {
                Key(f, Keys.F1);
                // Without the DTF option, soft key 2 leaves DialogResult at None and the form
                // stays open. VNA closes it with OK and mode id 0, for the launcher to act on.
                Key(f, 2);                                     // DTF: option bit 0x01 not set
                Assert.Equal(DialogResult.None, f.DialogResult);
                Key(f, 1);                                     // VNA
                Assert.Equal(DialogResult.OK, f.DialogResult);
                Assert.Equal(0, f.NewInstrumentModeId);
            });
        }

        [Fact]
        public void BatteryAndCpuAreShown()
        {
            Run<PMForm>(3, f => {
                // Waits up to 6000 ms for the battery label to read 80%, then checks that the CPU
                // label starts with "CPU: ".
                Wait(() => Text(f, "labelLevelBatt") == "80%");
                Assert.StartsWith("CPU: ", Text(f, "lblCpu"));
            });
        }
    }
}
