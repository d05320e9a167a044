/*
 * Tests a running VnaForm end to end by pressing its function keys, calling its private soft-key
 * and menu handlers by name, and reading its private fields through FormDriver. Each test starts
 * the form with Run<Form>(0, …), acts, then waits for or asserts on the plotter data, labels and
 * field arrays. The sweep runs on its own thread, so checks on sweep results use Wait or Pump
 * instead of asserting at once. Some tests change static settings on the encoder and DLL interface
 * classes, or files in Folder, and restore them in finally blocks so later tests start from the
 * defaults.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PNA4500DllInterface;
using PNA4500EncoderInterface;
using Xunit;
using static VECTOR.Tests.FormDriver;

namespace VECTOR.Tests
{
    // VnaForm created by the launcher and driven through its own keys, soft keys and handlers against the stand-ins
    public class VnaFormTests
    {
        /// <summary>
        /// Reads the real part of one point of one trace from the plotter's Y data; trace and point
        /// are zero-based, so Y(f, 0, 400) is the last point of trace 1 in the default sweep.
        /// </summary>
        static double Y(Form f, int trace, int point)
        {
            return Get<EVRIVEX_FastPlotterControl>(f, "plotter1").YdataList[trace][point].Real;
        }

        [Fact]
        public void StartsInModeZeroWithTheLiveSweepBatteryAndCpu()
        {
            Run<Form>(0, f => {
                Assert.IsType<VnaForm>(f);
                Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), x => x is LoadingForm && x.Visible);   // the splash has gone
                // The first point stays at zero until a sweep has reached the plotter, so the
                // readings below wait for it.
                Wait(() => Y(f, 0, 0) != 0);
                // A reflection coefficient of 0.5 gives 20·log10(0.5) ≈ −6.02 dB, inside the −6.3
                // to −5.9 window.
                Assert.InRange(Y(f, 0, 0), -6.3, -5.9);     // S11 of the 0.5 mismatch at 1 MHz
                Assert.True(Y(f, 0, 400) < Y(f, 0, 0));     // cable loss grows with frequency
                // The battery label is filled in by a later update, so it is polled rather than
                // read at once.
                Wait(() => Get<Label>(f, "labelLevelBatt").Text == "80%");
                Assert.StartsWith("CPU", Get<Label>(f, "lblCpu").Text);
            });
        }

        [Fact]
        public void KnobFailureClosesTheFormBeforeTheSweepStarts()
        {
            // An open result of 1 makes the knob encoder fail to open; it is a static setting, so
            // the finally block must reset it or every later test would fail the same way.
            PNA4500EncoderInterfaceClass.OpenResult = 1;
            try
            {
                // The error dialog is answered up front so that Run is not left waiting on it.
                Answer(null, null);                            // "Keyboard error"
                Form f = Run<Form>(0, x => { });
                // A null sweep thread shows the form closed before the sweep was started.
                Assert.Null(Get<Thread>(f, "VnaThread"));
                Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), x => x is LoadingForm && x.Visible);
            }
            finally
            {
                PNA4500EncoderInterfaceClass.OpenResult = 0;
            }
        }

        [Fact]
        public void FrequenciesTypedWithUnitKeysAndSteppedByKnobAndArrows()
        {
            Run<Form>(0, f => {
                VnaForm v = (VnaForm)f;
                v.ManageKeyShortcut(Keys.F2);
                // F2 selects the start parameter; Enter takes the typed value in MHz, so start
                // becomes 5.
                Enter(f, "5", Keys.Enter);
                Assert.Equal(5, Ui(f, "StartFrequency"));
                v.ManageKeyShortcut(Keys.F3);
                // Ctrl+G is the GHz unit key: 0.5 GHz is stored as 500 MHz.
                Enter(f, "0.5", Keys.Control | Keys.G);
                Assert.Equal(500, Ui(f, "StopFrequency"));
                // Center is derived from start and stop: (5 + 500) / 2 = 252.5.
                Assert.Equal(252.5, Ui(f, "CenterFrequency"));
                Call(f, "btn4_Click", null, EventArgs.Empty);
                // With btn4 selected, 100 MHz with the MHz key is taken as the span around the
                // center, giving 252.5 ± 50 = 202.5 to 302.5.
                Enter(f, "100", Keys.Control | Keys.M);
                Assert.Equal(202.5, Ui(f, "StartFrequency"));
                Assert.Equal(302.5, Ui(f, "StopFrequency"));

                Call(f, "btn1_Click", null, EventArgs.Empty);
                double start = Ui(f, "StartFrequency");
                // The knob turn reaches the form asynchronously, hence the wait for start to rise.
                PNA4500EncoderInterfaceClass.Turn(10);
                Wait(() => Ui(f, "StartFrequency") > start);
                start = Ui(f, "StartFrequency");
                Message m = new Message();
                // The Down arrow goes through ProcessCmdKey and steps start downward.
                Call(f, "ProcessCmdKey", m, Keys.Down);
                Assert.True(Ui(f, "StartFrequency") < start);
                // The plotter holds start in Hz as an unsigned integer, so the MHz value is scaled
                // by 1e6 and rounded before comparing; the wait covers the delay until the next
                // sweep reaches the plotter.
                Wait(() => Get<EVRIVEX_FastPlotterControl>(f, "plotter1").FreqStart == (uint)Math.Round(Ui(f, "StartFrequency") * 1e6));
            });
        }

        [Fact]
        public void TracesMeasureAndDisplayModes()
        {
            Run<Form>(0, f => {
                Call(f, "btnTrace2_Click", null, EventArgs.Empty);
                // Trace menu item 1 opens Measure, and Measure item 2 switches the selected trace
                // 2 to S21.
                Call(f, "MenuTraceButton", 1);
                Call(f, "MenuMeasureButton", 2);
                // Trace 2 still holds old data until an S21 sweep arrives; a value just below 0 dB
                // marks the cable's transmission.
                Wait(() => Y(f, 1, 0) < 0 && Y(f, 1, 0) > -1);
                Assert.InRange(Y(f, 1, 0), -0.2, 0);          // S21 of the cable at 1 MHz
                Assert.InRange(Y(f, 0, 0), -6.3, -5.9);       // trace 1 still S11
                Call(f, "MenuTraceButton", 4);                 // data to reference
                Wait(() => Get<EVRIVEX_FastPlotterControl>(f, "plotter1").YrefList[1] != null);
                Call(f, "MenuTraceButton", 5);
                // With the reference taken from the same data, data minus reference should come
                // out close to 0 dB at every point.
                Call(f, "MenuTraceDisplayModeButton", 4);      // data - reference
                Pump(400);
                // Pump lets a few sweeps run first so the subtracted trace has been redrawn.
                Assert.InRange(Y(f, 1, 0), -0.01, 0.01);
                Call(f, "MenuTraceDisplayModeButton", 6);
                Call(f, "MenuTraceButton", 6);                 // hide trace 2
                Assert.Equal(TraceState.OFF, Get<TraceState[]>(f, "TraceStateVector")[1]);
            });
        }

        [Fact]
        public void SmithAndSwrOnlyForS11AndAutoscale()
        {
            Run<Form>(0, f => {
                // Waits for the full sweep so that autoscale sees the final data, not zeros.
                Wait(() => Y(f, 0, 400) < -6.2);
                Call(f, "MenuTraceButton", 3);
                Call(f, "MenuScaleButton", 4);                 // autoscale of the log magnitude
                // Autoscale on a trace near −6 dB puts the reference level at that value.
                Assert.InRange(Get<EVRIVEX_FastPlotterControl>(f, "plotter1").RefLevel[0], -6.3, -5.9);
                Call(f, "MenuScaleButton", 6);
                Call(f, "MenuTraceButton", 2);
                Call(f, "MenuFormatButton", 4);                // SWR on S11
                Pump(400);
                Wait(() => Y(f, 0, 0) > 1);
                // SWR of a 0.5 reflection is (1 + 0.5) / (1 − 0.5) = 3; the window down to 2.8
                // allows for cable loss lowering the reflection.
                Assert.InRange(Y(f, 0, 0), 2.8, 3.0);
                Call(f, "MenuFormatButton", 6);
                Call(f, "MenuTraceButton", 3);
                Call(f, "MenuScaleButton", 4);                 // autoscale
                Assert.InRange(Get<EVRIVEX_FastPlotterControl>(f, "plotter1").RefLevel[0], 2.8, 3.0);

                Call(f, "btnTrace2_Click", null, EventArgs.Empty);
                Call(f, "MenuTraceButton", 1);
                Call(f, "MenuMeasureButton", 2);               // S21
                Call(f, "MenuTraceButton", 2);
                // Refusing Smith format for S21 opens a message box, so it is answered before the
                // call.
                Answer("MessageBoxForm", null);
                Call(f, "MenuFormatButton", 3);                // Smith refused
                // The refused format leaves trace 2 in log magnitude.
                Assert.Equal(TraceFormat.LogMag, Get<TraceFormat[]>(f, "TraceFormatVector")[1]);
            });
        }

        [Fact]
        public void MarkersSearchDeltaAndSmithReadout()
        {
            Run<Form>(0, f => {
                Wait(() => Y(f, 0, 400) < -6.2);
                Call(f, "LoadMenuNormalMarker_1");
                Call(f, "MenuMarkerNormal_Button_1", 1);
                Call(f, "MenuMarkerNormal_Button_1", 2);
                Call(f, "MenuMarkerNormal_Button_1", 5);
                // S11 falls with frequency, so the minimum search lands on the stop frequency, 30
                // in the default sweep.
                Call(f, "MenuMarkerSingle_Button", 2);         // minimum: the far end of the sweep
                Marker[,] mk = Get<Marker[,]>(f, "markers");
                Assert.Equal(30, mk[0, 1].AbscissaValue, 3);
                // Turning marker 2 into a delta marker relative to marker 1 changes its readout to
                // carry a "D:" prefix.
                Call(f, "MenuMarkerSingle_Button", 1);         // delta to marker 1
                Pump(400);
                Wait(() => mk[0, 1].DisplayString.Contains("D:"));
                Assert.True(mk[0, 0].Enabled && mk[0, 1].Selected);

                Call(f, "MenuTraceButton", 2);
                Call(f, "MenuFormatButton", 3);                // Smith
                Pump(400);
                // In Smith format the marker readout shows impedance, so the Ω sign appears once
                // the redraw is done.
                Wait(() => mk[0, 0].DisplayString.Contains("Ω"));
                Assert.Equal(PlotTypeEnum.SmithChart, Get<EVRIVEX_FastPlotterControl>(f, "plotter1").PlotType);
            });
        }

        [Fact]
        public void CoupledMarkersFollowTheSelectedTraceAndLayoutsMove()
        {
            Run<Form>(0, f => {
                Call(f, "btnTrace2_Click", null, EventArgs.Empty);
                Call(f, "LoadMenuNormalMarker_1");
                // Markers are indexed [trace, marker], so this is markers[1, 0].
                Call(f, "MenuMarkerNormal_Button_1", 1);       // marker 1 on trace 2
                Call(f, "btnTrace1_Click", null, EventArgs.Empty);
                Call(f, "MenuMarkerNormal_Button_1", 1);       // and on trace 1
                Call(f, "LoadMenuNormalMarker_3");
                // Coupling makes a marker move on one trace carry over to the same marker on the
                // other traces.
                Call(f, "MenuMarkerMain_Button", 2);           // coupled
                Call(f, "LoadMenuNormalMarker_1");
                Enter(f, "20", Keys.Enter);
                Marker[,] mk = Get<Marker[,]>(f, "markers");
                // The frequency was typed for marker 1 on trace 1, and the check is on trace 2,
                // which only moves through the coupling.
                Wait(() => Math.Abs(mk[1, 0].AbscissaValue - 20) < 0.1);
                Call(f, "MenuMarkerMain_Button", 1);
                Call(f, "MenuMkLayout1Button", 3);
                Assert.Equal(EVRIVEX_FastPlotterControl.MarkerLayouts.OneColumnBottomLeft, Get<EVRIVEX_FastPlotterControl>(f, "plotter1").MarkerLayout);
            });
        }

        [Fact]
        public void CalibrationS11OpenShortLoadAndS21Through()
        {
            Run<Form>(0, f => {
                // Setup item 5 opens Calibration and item 1 the S11 kit.
                Call(f, "LoadMenuSetup", 0);
                Call(f, "MenuSetupButton", 5);
                Call(f, "MenuCalibrationButton", 1);
                Label busy = Get<Label>(f, "lblCalibration");
                // Standards 1 to 3 are measured in turn; each shows the busy label while it runs
                // and must finish before the next one is started.
                foreach (int std in new[] { 1, 2, 3 })
                {
                    Call(f, "MenuCalibrationS11Button", std);
                    Assert.True(busy.Visible);
                    Wait(() => !busy.Visible);
                }
                // Item 5 ends the calibration and sets the S11 status to calibrated.
                Call(f, "MenuCalibrationS11Button", 5);
                EVRIVEX_FastPlotterControl p = Get<EVRIVEX_FastPlotterControl>(f, "plotter1");
                Assert.Equal(CalibrationStatus.Cal, p.CalStatusS11);

                Call(f, "MenuCalibrationButton", 2);
                // Finishing S21 before the through standard has been measured leaves it
                // uncalibrated.
                Call(f, "MenuCalibrationS21Button", 5);        // done before through: refused
                Assert.Equal(CalibrationStatus.Uncal, p.CalStatusS21);
                Call(f, "MenuCalibrationS21Button", 1);
                Wait(() => !busy.Visible);
                Call(f, "MenuCalibrationS21Button", 5);
                Assert.Equal(CalibrationStatus.Cal, p.CalStatusS21);
                // Trace 1 must still be on after calibrating.
                Assert.Equal(TraceState.ON, Get<TraceState[]>(f, "TraceStateVector")[0]);
            });
        }

        [Fact]
        public void SetupPointsAndOutputPower()
        {
            Run<Form>(0, f => {
                ((VnaForm)f).ManageKeyShortcut(Keys.F4);
                // F4 edits output power; −10 dBm is kept as an attenuation of 10, the same number
                // with opposite sign.
                Enter(f, "-10", Keys.Enter);
                EVRIVEX_FastPlotterControl p = Get<EVRIVEX_FastPlotterControl>(f, "plotter1");
                Assert.Equal(10, Ui(f, "OutputPowerAttenuation"));
                Assert.Equal("Pwr: -10dBm", p.PowerString);
                ((VnaForm)f).ManageKeyShortcut(Keys.F7);
                Call(f, "MenuSetupButton", 2);
                // The new point count resizes the plotter's frequency vector at once and the
                // form's frequency table at the next sweep, hence the wait.
                Enter(f, "201", Keys.Enter);
                Assert.Equal(201, p.FrequencyVector.Length);
                Wait(() => Get<uint[]>(f, "FreqTable").Length == 201);
            });
        }

        [Fact]
        public void PresetsPngTraceAndReport()
        {
            string png = Path.Combine(Path.GetTempPath(), "vna-plot.png");
            File.Delete(png);
            File.Delete(Path.Combine(Folder, "Presets", "VnaTest.xml"));
            Run<Form>(0, f => {
                // SetFreqStart reads txtParamEdit and scales it by the given multiplier; with the
                // edit box empty, start stays as it was.
                Call(f, "SetFreqStart", 1.0);                  // 1 MHz typed nothing: start stays
                Get<TextBox>(f, "txtParamEdit").Text = "7";
                Call(f, "SetFreqStart", 1.0);
                // The name dialog is filled in before the save opens it, so the preset is written
                // as VnaTest.xml.
                Answer("PresetNameForm", d => d.Controls.OfType<TextBox>().First().Text = "VnaTest");
                Call(f, "MenuPresetButton", 2);
                Assert.True(File.Exists(Path.Combine(Folder, "Presets", "VnaTest.xml")));
                Get<TextBox>(f, "txtParamEdit").Text = "9";
                Call(f, "SetFreqStart", 1.0);
                Answer("PresetLoadForm", d => d.Controls.OfType<ListBox>().First().SelectedItem = "VnaTest.xml");
                Call(f, "MenuPresetButton", 1);
                // Loading the preset brings back the start of 7 saved earlier, not the 9 typed
                // since.
                Assert.Equal(7, Ui(f, "StartFrequency"));

                Call(f, "GenerateGraphics", png);
                using (var b = new System.Drawing.Bitmap(png))
                    Assert.Equal(1024, b.Width);
                EVRIVEX_FastPlotterControl p = Get<EVRIVEX_FastPlotterControl>(f, "plotter1");
                Assert.Equal(640, p.Width);
                System.Drawing.Color bkg = p.BkgColor;
                bool told = false;
                Answer("MessageBoxForm", d => told = true);
                // A write to an unwritable path must report the error and still restore the
                // plotter's width and background colour.
                Call(f, "GenerateGraphics", "/proc/vna-plot.png");                                       // not writable
                Assert.True(told);
                Assert.Equal(640, p.Width);
                Assert.Equal(bkg, p.BkgColor);

                Answer("ReportViewerForm", null);
                Call(f, "MenuSaveButton", 3);
                // The report writes its plot image into Folder as g00.png.
                Assert.True(File.Exists(Path.Combine(Folder, "g00.png")));
            });
        }

        [Fact]
        public void SavedTraceLoadsBackAsReference()
        {
            string s1p = Path.Combine(Path.GetTempPath(), "vna-trace.s1p");
            File.Delete(s1p);
            Run<Form>(0, f => {
                // Saving needs measured data, so the test waits until the sweep has filled
                // GlobalMeasData.
                Wait(() => Get<float[]>(f, "GlobalMeasData").Length > 0);
                FileDialog(s1p);
                Call(f, "MenuSaveButton", 2);
                // The Touchstone option line: frequency in Hz, S-parameters, dB and angle, 50 Ω
                // reference.
                Assert.Contains("# Hz  S  DB  R 50", File.ReadAllText(s1p));
                FileDialog(s1p);
                Call(f, "MenuUtilityButton", 3);
                // Loading a trace file under Utility puts trace 1 into reference display mode.
                Assert.Equal(TraceDisplayMode.Reference, Get<TraceDisplayMode[]>(f, "TraceDisplayModeVector")[0]);
                // The loaded reference matches the S11 level at the first point that was saved.
                Assert.InRange(Get<EVRIVEX_FastPlotterControl>(f, "plotter1").YrefList[0][0].Real, -6.3, -5.9);
            });
        }

        [Fact]
        public void TouchstoneColumnsSplitBySingleSpacesAndReadWithPoints()
        {
            string s1p = Path.Combine(Path.GetTempPath(), "vna-single.s1p");
            // Columns here are split by single spaces, and each row holds frequency, dB and angle.
            File.WriteAllText(s1p, "# Hz S DB R 50\n1000000 -3.5 10.25\n2000000 -7 20\n");
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // German culture uses a comma as decimal separator, so this checks that the file's
            // points are still read as decimals.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // LoadFileS11 returns all rows flattened into one array, three values per row.
                Run<Form>(0, f => Assert.Equal(new[] { 1e6, -3.5, 10.25, 2e6, -7, 20 }, (double[])Call(f, "LoadFileS11", s1p)));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                File.Delete(s1p);
            }
        }

        [Fact]
        public void ModeKeysSwitchOnlyWithTheirOption()
        {
            Run<Form>(0, f => {
                ((VnaForm)f).ManageKeyShortcut(Keys.F1);
                Call(f, "MenuModeButton", 2);                  // DTF without its option
                // Without the option, mode button 2 is disabled and the form stays open with no
                // dialog result.
                Assert.Equal(DialogResult.None, f.DialogResult);
                Assert.False(Get<DualFontButton>(f, "btn2").Enabled);
                Call(f, "MenuModeButton", 3);
                // An allowed mode closes the form with OK and records the new mode id.
                Assert.Equal(DialogResult.OK, f.DialogResult);
                Assert.Equal(3, ((VnaForm)f).NewInstrumentModeId);
            });
            // Setting bit 0x01 of Option1 enables mode button 2, which then reports mode id 5; it
            // is static, so it is reset afterwards.
            PNA4500DllInterfaceClass.Option1 = 0x01;
            try
            {
                Run<Form>(0, f => {
                    Call(f, "MenuModeButton", 2);
                    Assert.Equal(5, ((VnaForm)f).NewInstrumentModeId);
                });
            }
            finally
            {
                PNA4500DllInterfaceClass.Option1 = 0;
            }
        }

        [Fact]
        public void SettingsSavedOnCloseAreLoadedOnTheNextStart()
        {
            // Closing the first form saves start, trace states and markers; the second Run checks
            // that they were loaded again.
            Run<Form>(0, f => {
                Get<TextBox>(f, "txtParamEdit").Text = "12";
                Call(f, "SetFreqStart", 1.0);
                Call(f, "btnTrace3_Click", null, EventArgs.Empty);
                Get<Marker[,]>(f, "markers")[2, 0].Enabled = true;
            });
            Run<Form>(0, f => {
                Assert.Equal(12, Ui(f, "StartFrequency"));
                Assert.Equal(TraceState.ON, Get<TraceState[]>(f, "TraceStateVector")[2]);
                // markers[2, 0] is marker 1 on trace 3.
                Assert.True(Get<Marker[,]>(f, "markers")[2, 0].Enabled);
            }, true);
        }

        [Fact]
        public void AboutAndExit()
        {
            Run<Form>(0, f => {
                Answer("AboutForm", null);
                Call(f, "MenuSetupButton3", 1);
                ((VnaForm)f).ManageKeyShortcut(Keys.F12);
                // F12 sets the close flag and hides the form.
                Assert.True(((VnaForm)f).FlagCloseSoftware);
                Assert.False(f.Visible);
            });
        }

        [Fact]
        public void WebCommandsDriveTheKeysAndAnswerWithTheSoftKeys()
        {
            Run<Form>(0, f => {
                string resp = "";
                // ParseWebCmd's response comes back through the args array, so args[1] holds the
                // reply after the call.
                object[] args = { "KEYSTART", resp };
                Assert.True((bool)Call(f, "ParseWebCmd", args));
                args = new object[] { "ENTERPARAM;12;6", resp };
                Call(f, "ParseWebCmd", args);
                Assert.Equal(12, Ui(f, "StartFrequency"));
                // The reply lists the soft key captions separated by semicolons, 12 fields in all.
                Assert.Equal(12, ((string)args[1]).Split(';').Length);
                Assert.Contains("Start", (string)args[1]);
                // Here the reply is not read; only the menu label switching to MARKER is checked.
                Call(f, "ParseWebCmd", "KEYMKR", resp);
                Assert.Equal("MARKER", Get<Label>(f, "labelMM").Text);
            });
        }

        [Fact]
        public void BadEntriesKeepTheFrequenciesInRange()
        {
            Run<Form>(0, f => {
                ((VnaForm)f).ManageKeyShortcut(Keys.F2);
                // Text that is not a number leaves start at its default of 1.
                Enter(f, "abc", Keys.Enter);
                Assert.Equal(1, Ui(f, "StartFrequency"));
                // Start is not allowed above stop, so stop is moved above 50.
                Enter(f, "50", Keys.Enter);                    // above stop: stop follows
                Assert.True(Ui(f, "StopFrequency") > 50);
                ((VnaForm)f).ManageKeyShortcut(Keys.F3);
                Enter(f, "9", Keys.Control | Keys.G);          // 9 GHz: clamped to the VNA's top
                // 9 GHz is limited to the upper frequency limit of 3000 MHz.
                Assert.Equal(3000, Ui(f, "StopFrequency"));
            });
        }

        // Srv01.xml carrying the service password puts the form in service mode: Setup > Calibration > ALC
        [Fact]
        public void ServiceModeSendsEachAlcPointToTheDevice()
        {
            string srv = Path.Combine(Folder, "Srv01.xml");
            // Frequencies here are in Hz: 1000.5 MHz entered in the dialog is 1000500000.
            AlcCalibrationPoint[] sent = {
                new AlcCalibrationPoint { CalibrationType = 1, Frequency = 1000500000, DDS = 100, DAC = 200 },
                new AlcCalibrationPoint { CalibrationType = 1, Frequency = 3000000000, DDS = 100, DAC = 65535 } };
            File.WriteAllText(srv, "<xml_config><ServiceStatus value=\"&lt;SERVICE_PASSWORD&gt;\" /></xml_config>");
            try
            {
                Run<Form>(0, f => {
                    bool done = false;
                    // The dialog handler sends two points and waits for each to reach the form's
                    // field before going on, then closes with Cancel.
                    Answer("AlcCalibration", d => {
                        Get<NumericUpDown>(d, "numType").Value = 1;
                        Get<NumericUpDown>(d, "numFreq").Value = 1000.5m;
                        Get<NumericUpDown>(d, "numDDS").Value = 100;
                        Get<NumericUpDown>(d, "numDAC").Value = 200;
                        Get<Button>(d, "btnSend").PerformClick();
                        Wait(() => Get<AlcCalibrationPoint>(f, "HWAlcCalibrationPoint") == sent[0]);
                        Get<NumericUpDown>(d, "numFreq").Value = 3000;
                        Get<NumericUpDown>(d, "numDAC").Value = 65535;
                        Get<Button>(d, "btnSend").PerformClick();
                        Wait(() => Get<AlcCalibrationPoint>(f, "HWAlcCalibrationPoint") == sent[1]);
                        done = true;
                    }, DialogResult.Cancel);
                    Key(f, Keys.F7, 5, 5);
                    Assert.True(done);
                });
            }
            finally
            {
                // The file is reset so that later starts are not in service mode.
                File.WriteAllText(srv, "<xml_config><ServiceStatus value=\"None\" /></xml_config>");
            }
        }
    }
}
