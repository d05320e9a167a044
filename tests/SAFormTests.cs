/*
 * Tests that run the spectrum analyzer form in mode 2 through the FormDriver helpers. Function
 * keys, soft keys, typed entries, arrow keys and knob turns drive the form, and Pump is called
 * before results are read so that the sweep can refresh the trace. Each test reads the plotter's
 * data and reference lists, the markers and the soft key labels. Together they cover tuning,
 * setup, scaling, display modes, marker search, files, mode switching, saved settings and error
 * handling. The encoder and device option values are static and shared, so tests that change them
 * set them back afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PNA4500DllInterface;
using PNA4500EncoderInterface;
using Xunit;
using static VECTOR.Tests.FormDriver;

namespace VECTOR.Tests
{
    // The spectrum analyzer as the launcher starts it (mode 2), driven by its keys, soft keys and knob
    public class SAFormTests : IDisposable
    {
        public void Dispose()
        {
            // xUnit calls Dispose after each test on that test's own instance, so an Option1 set
            // by the mode test does not carry into the next test.
            PNA4500DllInterfaceClass.Option1 = 0;
        }

        /// <summary>
        /// Trace 1's data list as the plotter holds it.
        /// </summary>
        static BasicCplx[] Trace1(SAForm f) { return Get<EVRIVEX_FastPlotterControl>(f, "plotter1").YdataList[0]; }
        static string Label(SAForm f, int n) { return Get<DualFontButton>(f, "btn" + n).Text2; }

        // F2/F3 and typed values: 900..1100 MHz around the stand-in's tone
        static void TuneToTone(SAForm f)
        {
            // The stop is typed before the start, and Pump then lets the sweep refresh the trace
            // before the tests read it.
            f.ManageKeyShortcut(Keys.F3);
            Enter(f, "1100");
            f.ManageKeyShortcut(Keys.F2);
            Enter(f, "900");
            Pump(600);
        }

        static int Peak(BasicCplx[] y)
        {
            // Returns the index of the largest real part; ties keep the lowest index because
            // OrderByDescending is stable.
            return Enumerable.Range(0, y.Length).OrderByDescending(i => y[i].Real).First();
        }

        [Fact]
        public void LiveSpectrumShowsToneAtItsFrequencyAndLevel()
        {
            Run<SAForm>(2, f => {
                TuneToTone(f);
                EVRIVEX_FastPlotterControl plot = Get<EVRIVEX_FastPlotterControl>(f, "plotter1");
                int i = Peak(Trace1(f));
                // The peak must sit exactly on the 1000 MHz table entry at about −30 dBm, with the
                // first point down in the noise near −90 dBm.
                Assert.Equal(1000e6, plot.FrequencyVector[i], 0);
                Assert.InRange(Trace1(f)[i].Real, -31, -29);
                Assert.InRange(Trace1(f)[0].Real, -95, -85);
                Assert.Equal("Start 900MHz", plot.StartFreqString);
            });
        }

        [Fact]
        public void CenterAndSpanAreTypedWithUnitKeysAndSteppedByKnobAndArrows()
        {
            Run<SAForm>(2, f => {
                f.ManageKeyShortcut(Keys.F2);
                Key(f, 3);
                Enter(f, "0.5", Keys.Control | Keys.G);
                Key(f, 4);
                Enter(f, "10000", Keys.Control | Keys.K);
                // 0.5 with Ctrl+G is a 500 MHz center, and 10000 with Ctrl+K is a 10 MHz span, so
                // 500 ± 5 gives 495 and 505.
                Assert.Equal(new[] { 495.0, 505.0 }, new[] { Ui(f, "StartFrequency"), Ui(f, "StopFrequency") });
                PNA4500EncoderInterfaceClass.Turn(2);
                Pump(500);
                // Two knob steps widen the span from 10 to 12 MHz around the same center, so the
                // start moves to 494 and the stop to 506.
                Assert.Equal(12, Ui(f, "FrequencySpan"), 6);
                Assert.Equal(494, Ui(f, "StartFrequency"), 6);
                Key(f, 2);
                Call(f, "ProcessCmdKey", Unused, Keys.Down);
                // With soft key 2 selected, the Down arrow brings the stop from 506 back to 505,
                // and the label shows three decimals.
                Assert.Equal(505, Ui(f, "StopFrequency"), 6);
                Assert.Equal("505.000MHz", Label(f, 2));
                Enter(f, "abc");
                // Text that is not a number leaves the stop alone, and 5000 is clamped to 3000
                // MHz.
                Assert.Equal(505, Ui(f, "StopFrequency"), 6);
                Enter(f, "5000");
                Assert.Equal(3000, Ui(f, "StopFrequency"), 6);
            });
        }

        /// <summary>
        /// Default message passed to ProcessCmdKey when it is called by reflection with an arrow
        /// key.
        /// </summary>
        static Message Unused;

        [Fact]
        public void SetupKeysSetRbwPointsAndTimeAndLevelKeysStepThePresets()
        {
            Run<SAForm>(2, f => {
                TuneToTone(f);
                f.ManageKeyShortcut(Keys.F7);
                Enter(f, "10", Keys.Control | Keys.K);
                Key(f, 2);
                Enter(f, "1601");
                Key(f, 3);
                Enter(f, "200");
                Pump(500);
                // 10 with Ctrl+K is a 10 kHz RBW; each label shows its value with its unit.
                Assert.Equal(new[] { "10kHz", "1601", "200ms" }, new[] { Label(f, 1), Label(f, 2), Label(f, 3) });
                // The data list follows the number of points, and the tone stays on the 1000 MHz
                // entry.
                Assert.Equal(1601, Trace1(f).Length);
                Assert.Equal(1000e6, Get<EVRIVEX_FastPlotterControl>(f, "plotter1").FrequencyVector[Peak(Trace1(f))], 0);
                Key(f, 2);
                Enter(f, "101");
                Pump(500);
                Assert.Equal(101, Trace1(f).Length);
                f.ManageKeyShortcut(Keys.F4);
                Call(f, "ProcessCmdKey", Unused, Keys.Down);
                Call(f, "ProcessCmdKey", Unused, Keys.Down);
                // Two Down presses in the F4 menu step the level preset to −20 dBm.
                Assert.Equal("-20dBm", Label(f, 1));
            });
        }

        [Fact]
        public void ScaleRefLevelAndAutoscaleFollowTheTrace()
        {
            Run<SAForm>(2, f => {
                TuneToTone(f);
                EVRIVEX_FastPlotterControl plot = Get<EVRIVEX_FastPlotterControl>(f, "plotter1");
                f.ManageKeyShortcut(Keys.F5);
                Key(f, 3);
                Enter(f, "-20");
                // The reference level is set at once, before any sweep runs.
                Assert.Equal(-20, plot.RefLevel[0]);
                Pump(300);
                Key(f, 4);
                // Soft key 4 autoscales from the last sweep. The reference follows the −30 dBm
                // peak and moves to the top row, 10. The scale per division spreads the range down
                // to the noise at about 6 to 7 dB per division.
                Assert.InRange(plot.RefLevel[0], -31, -29);
                Assert.Equal(10, plot.RefPosition[0]);
                Assert.InRange(plot.PointPerDiv[0], 6, 7);
                Key(f, 2);                                     // Ref. Position
                // Pressing this soft key fills the edit box with the current reference position.
                Assert.Equal("10", Get<TextBox>(f, "txtParamEdit").Text);
            });
        }

        [Fact]
        public void DisplayModesShowDataMinusReferenceAndKeepTheReference()
        {
            Run<SAForm>(2, f => {
                TuneToTone(f);
                EVRIVEX_FastPlotterControl plot = Get<EVRIVEX_FastPlotterControl>(f, "plotter1");
                f.ManageKeyShortcut(Keys.F5);
                Key(f, 4);
                Pump(300);
                // The peak index is taken from the copied reference, so the same point is checked
                // in the difference.
                int peak = Peak(plot.YrefList[0]);
                Key(f, 5);
                Key(f, 4);
                Pump(300);
                Assert.Equal(TraceDisplayMode.DataMinusReference, plot.TraceDisplayModeVector[0]);
                // Live data minus the reference is about 0 dB at the peak.
                Assert.InRange(Trace1(f)[peak].Real, -1, 1);
                Key(f, 2);
                Pump(300);
                Key(f, 1);
                Pump(300);
                // After soft keys 2 and 1, the reference still holds the −30 dBm peak, and data
                // point 0 no longer equals the reference.
                Assert.InRange(plot.YrefList[0][peak].Real, -31, -29);
                Assert.NotEqual(plot.YrefList[0][0].Real, Trace1(f)[0].Real);
            });
        }

        [Fact]
        public void ReferenceIsTakenAgainWhenThePointsChange()
        {
            Run<SAForm>(2, f => {
                TuneToTone(f);
                EVRIVEX_FastPlotterControl plot = Get<EVRIVEX_FastPlotterControl>(f, "plotter1");
                Key(f, Keys.F5, 4, 5, 4);                      // data to reference, display Data - Ref
                Key(f, Keys.F7, 2);
                Enter(f, "1601");
                // The test waits until the reference has been taken again at 1601 points; the
                // sweep thread must still be alive after the change.
                Wait(() => plot.YrefList[0] != null && plot.YrefList[0].Length == 1601);
                Pump(500);
                Assert.True(Get<System.Threading.Thread>(f, "SAThread").IsAlive);
            });
        }

        [Fact]
        public void MarkerSearchFindsMaxAndMinAndShowsDelta()
        {
            Run<SAForm>(2, f => {
                TuneToTone(f);
                Marker[,] mk = Get<Marker[,]>(f, "markers");
                f.ManageKeyShortcut(Keys.F8);
                Key(f, 1);
                Key(f, 1);
                Key(f, 2);
                f.ManageKeyShortcut(Keys.F8);
                Key(f, 2);
                Key(f, 2);
                Key(f, 1);
                Pump(300);
                // The two F8 sequences put marker 2 of trace 1 on the maximum at 1000 MHz. Its
                // string shows about −30 dBm and a delta of +40 to +69.99 dB.
                Assert.Equal(1000, mk[0, 1].AbscissaValue, 6);
                Assert.Matches(@"^Mk2 1000\.000MHz -(29|30)\.\d\ddBm D:\+[4-6]\d\.\d\ddBm$", mk[0, 1].DisplayString);
                Key(f, 3);
                Pump(300);
                // Soft key 3 moves the marker to the minimum, below −80 dBm in the noise.
                Assert.True(mk[0, 1].OrdinateValue.Real < -80);
            });
        }

        [Fact]
        public void FileKeysWriteTheReportPlotAndPrintScreen()
        {
            string shot = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            string report = null;
            Run<SAForm>(2, f => {
                // The dialog that opens is recorded by type name and closed so that the run goes
                // on.
                Answer(null, d => { report = d.GetType().Name; d.Close(); });
                Key(f, Keys.F6, 3);
                // F6 then soft key 3 writes g00.png into the device folder.
                Assert.True(File.Exists(f.DeviceInfoHw.FolderPath + "\\g00.png"));
                FileDialog(shot);
                // With the shot path supplied to the file dialog, soft key 1 saves the print
                // screen there; the file is checked once the form has closed.
                Key(f, 1);
            });
            Assert.Equal("ReportViewerForm", report);
            Assert.True(new FileInfo(shot).Length > 0);
        }

        [Fact]
        public void PlotIsRestoredWhenTheGraphicsFileCannotBeWritten()
        {
            Run<SAForm>(2, f => {
                EVRIVEX_FastPlotterControl plot = Get<EVRIVEX_FastPlotterControl>(f, "plotter1");
                // Width, height and background color are captured so they can be compared after
                // the failed write.
                object[] shown = { plot.Width, plot.Height, plot.BkgColor };
                bool told = false;
                Answer("MessageBoxForm", d => told = true);
                // The path runs through a "none" directory so the write fails, and the message box
                // answer records that the user was told.
                Call(f, "GenerateGraphics", Path.Combine(Folder, "none", "g.png"));
                Assert.True(told);
                Assert.Equal(shown, new object[] { plot.Width, plot.Height, plot.BkgColor });
            });
        }

        [Fact]
        public void ModeKeysSwitchOnlyToPurchasedModesAndF12ExitsTheProgram()
        {
            SAForm f = Run<SAForm>(2, s => {
                s.ManageKeyShortcut(Keys.F1);
                Key(s, 2);
                // Without option 1, soft key 2 leaves the form open; soft key 3 then closes it
                // with OK and mode 3.
                Assert.Equal(DialogResult.None, s.DialogResult);
                Key(s, 3);
            });
            Assert.Equal(DialogResult.OK, f.DialogResult);
            Assert.Equal(3, f.NewInstrumentModeId);
            PNA4500DllInterfaceClass.Option1 = 1;
            // With Option1 at 1, soft key 2 switches to mode 5, and a run ended by F12 sets
            // FlagCloseSoftware.
            Assert.Equal(5, Run<SAForm>(2, s => { s.ManageKeyShortcut(Keys.F1); Key(s, 2); }).NewInstrumentModeId);
            Assert.True(Run<SAForm>(2, s => s.ManageKeyShortcut(Keys.F12)).FlagCloseSoftware);
        }

        [Fact]
        public void SettingsAreSavedOnCloseAndLoadedOnTheNextStart()
        {
            Run<SAForm>(2, f => {
                TuneToTone(f);
                // The Trace 4 button's click handler is called directly to select trace 4.
                Call(f, "btnTrace4_Click", f, EventArgs.Empty);
                Key(f, 6);
            });
            Run<SAForm>(2, f => {
                // The second run, with true as its last argument, must find the 900 to 1100 MHz
                // span and trace 4 as the first run left them.
                Assert.Equal(new[] { 900.0, 1100.0 }, new[] { Ui(f, "StartFrequency"), Ui(f, "StopFrequency") });
                Assert.Equal(4, Get<int>(f, "TraceSelected"));
            }, true);
        }

        [Fact]
        public void ReferenceCurveIsLoadedWholeOnTheNextStart()
        {
            double[] saved = null;
            Run<SAForm>(2, f => {
                TuneToTone(f);
                Key(f, Keys.F5, 4, 5, 4);                      // data to reference, display Data - Ref
                saved = Get<EVRIVEX_FastPlotterControl>(f, "plotter1").YrefList[0].Select(c => c.Real).ToArray();
            });
            Run<SAForm>(2, f => {
                double[] loaded = Get<EVRIVEX_FastPlotterControl>(f, "plotter1").YrefList[0].Select(c => c.Real).ToArray();
                Assert.Equal(saved.Length, loaded.Length);
                // The whole curve comes back: the same length and the same last point to 6
                // decimals.
                Assert.Equal(saved[saved.Length - 1], loaded[loaded.Length - 1], 6);
            }, true);
        }

        // the knob and hardware files unreadable and not writable: one error box, then the reload's answer is taken
        [Fact]
        public void UnreadableKnobAndHardwareFilesAreSavedAndReadOnce()
        {
            string knob = Path.Combine(Folder, "Kn00.xml"), hw = Path.Combine(Folder, "Kn01.xml");
            // Each load replaces the file with a directory of the same name, so it can be neither
            // read nor written. Answering the message box removes the directory and writes a file
            // with value 0, so the reload reads false.
            Func<SAForm, string, string, string, bool> load = (f, path, key, method) => {
                File.Delete(path);
                Directory.CreateDirectory(path);
                Answer("MessageBoxForm", d => { Directory.Delete(path); File.WriteAllText(path, "<xml_config><" + key + " value=\"0\" /></xml_config>"); });
                // Each load method is called with true, and its result must be the false just
                // written.
                return (bool)Call(f, method, true);
            };
            try
            {
                Run<SAForm>(2, f => {
                    Assert.False(load(f, knob, "USEKNOB", "LoadUseKnobStatus"));
                    Assert.False(load(f, hw, "USEHW", "LoadUseHwStatus"));
                });
            }
            finally
            {
                // Whatever the test left at each path, a directory or a file, is removed so that
                // later runs find neither.
                foreach (string path in new[] { knob, hw })
                    if (Directory.Exists(path)) Directory.Delete(path); else File.Delete(path);
            }
        }

        [Fact]
        public void KnobThatDoesNotConnectClosesTheFormWithNoSweepLeftRunning()
        {
            // With the encoder's open result at −3, the form shows a message box and closes, and
            // its sweep thread field is still null.
            PNA4500EncoderInterfaceClass.OpenResult = -3;
            try
            {
                Answer("MessageBoxForm", null);
                Assert.Null(Get<System.Threading.Thread>(Run<SAForm>(2, f => { }), "SAThread"));
            }
            finally
            {
                // Reset so that later tests open the knob normally.
                PNA4500EncoderInterfaceClass.OpenResult = 0;
            }
        }

        [Fact]
        public void StatusLineShowsBatteryAndCpu()
        {
            Run<SAForm>(2, f => {
                Pump(800);
                // After 800 ms, the status line shows 80% battery and a CPU reading.
                Assert.Equal("80%", Get<Label>(f, "labelLevelBatt").Text);
                Assert.StartsWith("CPU: ", Get<Label>(f, "lblCpu").Text);
            });
        }
    }
}
