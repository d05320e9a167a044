using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PNA4500DllInterface;
using PNA4500EncoderInterface;
using Xunit;

namespace VECTOR.Tests
{
    // VnaForm created by the launcher and driven through its own keys, soft keys and handlers against the stand-ins
    public class VnaFormTests
    {
        const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;
        static readonly string DevDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "RENSARA", "PNA4500");

        static object Call(object o, string name, params object[] args)
        {
            MethodInfo m = o.GetType().GetMethods(Any).First(x => x.Name == name && x.GetParameters().Length == args.Length);
            return m.Invoke(o, args);
        }

        static T Get<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, Any).GetValue(o);
        }

        static double Ui(object o, string name)
        {
            object p = Get<object>(o, name);
            return Convert.ToDouble(p.GetType().GetProperty("UiVal").GetValue(p));
        }

        static Form Launch()
        {
            Type program = typeof(VnaForm).Assembly.GetType("VECTOR.Program");
            return (Form)program.GetMethod("CreateForm", Any).Invoke(null, new object[] { 0 });
        }

        // The launcher's first form, shown modally; act runs once it is up, then the form is closed
        static void Run(Action<Form> act, bool keepSettings = false)
        {
            if (!keepSettings)
                File.Delete(Path.Combine(DevDir, "Settings.xml"));
            Form f = Launch();
            Exception err = null;
            f.Shown += delegate {
                try { act(f); } catch (Exception x) { err = x is TargetInvocationException ? x.InnerException : x; }
                if (f.Visible) f.Close();
            };
            f.ShowDialog();
            f.Dispose();
            if (err != null) throw err;
        }

        static void Wait(Func<bool> cond, int ms = 3000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (!cond() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(cond(), "timed out");
        }

        static void Sweep(Form f)
        {
            DateTime end = DateTime.Now.AddMilliseconds(400);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        static double Y(Form f, int trace, int point)
        {
            return Get<EVRIVEX_FastPlotterControl>(f, "plotter1").YdataList[trace][point].Real;
        }

        // Closes the next dialog of the type named, after act has filled it in
        static void Answer(string typeName, Action<Form> act, DialogResult result = DialogResult.OK)
        {
            System.Windows.Forms.Timer t = new System.Windows.Forms.Timer { Interval = 100 };
            t.Tick += delegate {
                Form d = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.GetType().Name == typeName && x.Visible);
                if (d == null) return;
                t.Stop();
                act?.Invoke(d);
                if (result != DialogResult.None) d.DialogResult = result;
            };
            t.Start();
        }

        static void Enter(Form f, string text, Keys key)
        {
            Get<TextBox>(f, "txtParamEdit").Text = text;
            Call(f, "Form1_KeyDown", f, new KeyEventArgs(key));
        }

        [Fact]
        public void StartsInModeZeroWithTheLiveSweepBatteryAndCpu()
        {
            Run(f => {
                Assert.IsType<VnaForm>(f);
                Wait(() => Y(f, 0, 0) != 0);
                Assert.InRange(Y(f, 0, 0), -6.3, -5.9);     // S11 of the 0.5 mismatch at 1 MHz
                Assert.True(Y(f, 0, 400) < Y(f, 0, 0));     // cable loss grows with frequency
                Wait(() => Get<Label>(f, "labelLevelBatt").Text == "80%");
                Assert.StartsWith("CPU", Get<Label>(f, "lblCpu").Text);
            });
        }

        [Fact]
        public void FrequenciesTypedWithUnitKeysAndSteppedByKnobAndArrows()
        {
            Run(f => {
                VnaForm v = (VnaForm)f;
                v.ManageKeyShortcut(Keys.F2);
                Enter(f, "5", Keys.Enter);
                Assert.Equal(5, Ui(f, "StartFrequency"));
                v.ManageKeyShortcut(Keys.F3);
                Enter(f, "0.5", Keys.Control | Keys.G);
                Assert.Equal(500, Ui(f, "StopFrequency"));
                Assert.Equal(252.5, Ui(f, "CenterFrequency"));
                Call(f, "btn4_Click", null, EventArgs.Empty);
                Enter(f, "100", Keys.Control | Keys.M);
                Assert.Equal(202.5, Ui(f, "StartFrequency"));
                Assert.Equal(302.5, Ui(f, "StopFrequency"));

                Call(f, "btn1_Click", null, EventArgs.Empty);
                double start = Ui(f, "StartFrequency");
                PNA4500EncoderInterfaceClass.Turn(10);
                Wait(() => Ui(f, "StartFrequency") > start);
                start = Ui(f, "StartFrequency");
                Message m = new Message();
                Call(f, "ProcessCmdKey", m, Keys.Down);
                Assert.True(Ui(f, "StartFrequency") < start);
                Wait(() => Get<EVRIVEX_FastPlotterControl>(f, "plotter1").FreqStart == (uint)Math.Round(Ui(f, "StartFrequency") * 1e6));
            });
        }

        [Fact]
        public void TracesMeasureAndDisplayModes()
        {
            Run(f => {
                Call(f, "btnTrace2_Click", null, EventArgs.Empty);
                Call(f, "MenuTraceButton", 1);
                Call(f, "MenuMeasureButton", 2);
                Wait(() => Y(f, 1, 0) < 0 && Y(f, 1, 0) > -1);
                Assert.InRange(Y(f, 1, 0), -0.2, 0);          // S21 of the cable at 1 MHz
                Assert.InRange(Y(f, 0, 0), -6.3, -5.9);       // trace 1 still S11
                Call(f, "MenuTraceButton", 4);                 // data to reference
                Wait(() => Get<EVRIVEX_FastPlotterControl>(f, "plotter1").YrefList[1] != null);
                Call(f, "MenuTraceButton", 5);
                Call(f, "MenuTraceDisplayModeButton", 4);      // data - reference
                Sweep(f);
                Assert.InRange(Y(f, 1, 0), -0.01, 0.01);
                Call(f, "MenuTraceDisplayModeButton", 6);
                Call(f, "MenuTraceButton", 6);                 // hide trace 2
                Assert.Equal(TraceState.OFF, Get<TraceState[]>(f, "TraceStateVector")[1]);
            });
        }

        [Fact]
        public void SmithAndSwrOnlyForS11AndAutoscale()
        {
            Run(f => {
                Call(f, "MenuTraceButton", 2);
                Call(f, "MenuFormatButton", 4);                // SWR on S11
                Sweep(f);
                Wait(() => Y(f, 0, 0) > 1);
                Assert.InRange(Y(f, 0, 0), 2.8, 3.0);
                Call(f, "MenuFormatButton", 6);
                Call(f, "MenuTraceButton", 3);
                Call(f, "MenuScaleButton", 4);                 // autoscale
                Assert.InRange(Get<EVRIVEX_FastPlotterControl>(f, "plotter1").RefLevel[0], 2.8, 3.0);

                Call(f, "btnTrace2_Click", null, EventArgs.Empty);
                Call(f, "MenuTraceButton", 1);
                Call(f, "MenuMeasureButton", 2);               // S21
                Call(f, "MenuTraceButton", 2);
                Answer("MessageBoxForm", null);
                Call(f, "MenuFormatButton", 3);                // Smith refused
                Assert.Equal(TraceFormat.LogMag, Get<TraceFormat[]>(f, "TraceFormatVector")[1]);
            });
        }

        [Fact]
        public void MarkersSearchDeltaAndSmithReadout()
        {
            Run(f => {
                Wait(() => Y(f, 0, 400) < -6.2);
                Call(f, "LoadMenuNormalMarker_1");
                Call(f, "MenuMarkerNormal_Button_1", 1);
                Call(f, "MenuMarkerNormal_Button_1", 2);
                Call(f, "MenuMarkerNormal_Button_1", 5);
                Call(f, "MenuMarkerSingle_Button", 2);         // minimum: the far end of the sweep
                Marker[,] mk = Get<Marker[,]>(f, "markers");
                Assert.Equal(30, mk[0, 1].AbscissaValue, 3);
                Call(f, "MenuMarkerSingle_Button", 1);         // delta to marker 1
                Sweep(f);
                Wait(() => mk[0, 1].DisplayString.Contains("D:"));
                Assert.True(mk[0, 0].Enabled && mk[0, 1].Selected);

                Call(f, "MenuTraceButton", 2);
                Call(f, "MenuFormatButton", 3);                // Smith
                Sweep(f);
                Wait(() => mk[0, 0].DisplayString.Contains("Ω"));
                Assert.Equal(PlotTypeEnum.SmithChart, Get<EVRIVEX_FastPlotterControl>(f, "plotter1").PlotType);
            });
        }

        [Fact]
        public void CoupledMarkersFollowTheSelectedTraceAndLayoutsMove()
        {
            Run(f => {
                Call(f, "btnTrace2_Click", null, EventArgs.Empty);
                Call(f, "LoadMenuNormalMarker_1");
                Call(f, "MenuMarkerNormal_Button_1", 1);       // marker 1 on trace 2
                Call(f, "btnTrace1_Click", null, EventArgs.Empty);
                Call(f, "MenuMarkerNormal_Button_1", 1);       // and on trace 1
                Call(f, "LoadMenuNormalMarker_3");
                Call(f, "MenuMarkerMain_Button", 2);           // coupled
                Call(f, "LoadMenuNormalMarker_1");
                Enter(f, "20", Keys.Enter);
                Marker[,] mk = Get<Marker[,]>(f, "markers");
                Wait(() => Math.Abs(mk[1, 0].AbscissaValue - 20) < 0.1);
                Call(f, "MenuMarkerMain_Button", 1);
                Call(f, "MenuMkLayout1Button", 3);
                Assert.Equal(EVRIVEX_FastPlotterControl.MarkerLayouts.OneColumnBottomLeft, Get<EVRIVEX_FastPlotterControl>(f, "plotter1").MarkerLayout);
            });
        }

        [Fact]
        public void CalibrationS11OpenShortLoadAndS21Through()
        {
            Run(f => {
                Call(f, "LoadMenuSetup", 0);
                Call(f, "MenuSetupButton", 5);
                Call(f, "MenuCalibrationButton", 1);
                Label busy = Get<Label>(f, "lblCalibration");
                foreach (int std in new[] { 1, 2, 3 })
                {
                    Call(f, "MenuCalibrationS11Button", std);
                    Assert.True(busy.Visible);
                    Wait(() => !busy.Visible);
                }
                Call(f, "MenuCalibrationS11Button", 5);
                EVRIVEX_FastPlotterControl p = Get<EVRIVEX_FastPlotterControl>(f, "plotter1");
                Assert.Equal(CalibrationStatus.Cal, p.CalStatusS11);

                Call(f, "MenuCalibrationButton", 2);
                Call(f, "MenuCalibrationS21Button", 5);        // done before through: refused
                Assert.Equal(CalibrationStatus.Uncal, p.CalStatusS21);
                Call(f, "MenuCalibrationS21Button", 1);
                Wait(() => !busy.Visible);
                Call(f, "MenuCalibrationS21Button", 5);
                Assert.Equal(CalibrationStatus.Cal, p.CalStatusS21);
                Assert.Equal(TraceState.ON, Get<TraceState[]>(f, "TraceStateVector")[0]);
            });
        }

        [Fact]
        public void SetupPointsAndOutputPower()
        {
            Run(f => {
                ((VnaForm)f).ManageKeyShortcut(Keys.F4);
                Enter(f, "-10", Keys.Enter);
                EVRIVEX_FastPlotterControl p = Get<EVRIVEX_FastPlotterControl>(f, "plotter1");
                Assert.Equal(10, Ui(f, "OutputPowerAttenuation"));
                Assert.Equal("Pwr: -10dBm", p.PowerString);
                ((VnaForm)f).ManageKeyShortcut(Keys.F7);
                Call(f, "MenuSetupButton", 2);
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
            File.Delete(Path.Combine(DevDir, "Presets", "VnaTest.xml"));
            Run(f => {
                Call(f, "SetFreqStart", 1.0);                  // 1 MHz typed nothing: start stays
                Get<TextBox>(f, "txtParamEdit").Text = "7";
                Call(f, "SetFreqStart", 1.0);
                Answer("PresetNameForm", d => d.Controls.OfType<TextBox>().First().Text = "VnaTest");
                Call(f, "MenuPresetButton", 2);
                Assert.True(File.Exists(Path.Combine(DevDir, "Presets", "VnaTest.xml")));
                Get<TextBox>(f, "txtParamEdit").Text = "9";
                Call(f, "SetFreqStart", 1.0);
                Answer("PreseLoadForm", d => d.Controls.OfType<ListBox>().First().SelectedItem = "VnaTest.xml");
                Call(f, "MenuPresetButton", 1);
                Assert.Equal(7, Ui(f, "StartFrequency"));

                Call(f, "GenerateGraphics", png);
                using (var b = new System.Drawing.Bitmap(png))
                    Assert.Equal(1024, b.Width);
                Assert.Equal(640, Get<EVRIVEX_FastPlotterControl>(f, "plotter1").Width);

                Answer("ReportViewerForm", null);
                Call(f, "MenuSaveButton", 3);
                Assert.True(File.Exists(Path.Combine(DevDir, "g00.png")));
            });
        }

        // Mono's file dialog: the name typed into its combo box, then its Save/Open key
        static void AnswerFile(string path)
        {
            Answer("DialogForm", d => {
                Control[] all = d.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>().Prepend(c)).ToArray();
                all.OfType<ComboBox>().First(c => c.Text.StartsWith("Trace") || c.Text == "").Text = path;
                all.OfType<Button>().First(b => b.Text == "Save" || b.Text == "Open").PerformClick();
            }, DialogResult.None);
        }

        [Fact]
        public void SavedTraceLoadsBackAsReference()
        {
            string s1p = Path.Combine(Path.GetTempPath(), "vna-trace.s1p");
            File.Delete(s1p);
            Run(f => {
                Wait(() => Get<float[]>(f, "GlobalMeasData").Length > 0);
                AnswerFile(s1p);
                Call(f, "MenuSaveButton", 2);
                Assert.Contains("# Hz  S  DB  R 50", File.ReadAllText(s1p));
                AnswerFile(s1p);
                Call(f, "MenuUtilityButton", 3);
                Assert.Equal(TraceDisplayMode.Reference, Get<TraceDisplayMode[]>(f, "TraceDisplayModeVector")[0]);
                Assert.InRange(Get<EVRIVEX_FastPlotterControl>(f, "plotter1").YrefList[0][0].Real, -6.3, -5.9);
            });
        }

        [Fact]
        public void ModeKeysSwitchOnlyWithTheirOption()
        {
            Run(f => {
                ((VnaForm)f).ManageKeyShortcut(Keys.F1);
                Call(f, "MenuModeButton", 2);                  // DTF without its option
                Assert.Equal(DialogResult.None, f.DialogResult);
                Assert.False(Get<DualFontButton>(f, "btn2").Enabled);
                Call(f, "MenuModeButton", 3);
                Assert.Equal(DialogResult.OK, f.DialogResult);
                Assert.Equal(3, ((VnaForm)f).NewInstrumentModeId);
            });
            PNA4500DllInterfaceClass.Option1 = 0x01;
            try
            {
                Run(f => {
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
            Run(f => {
                Get<TextBox>(f, "txtParamEdit").Text = "12";
                Call(f, "SetFreqStart", 1.0);
                Call(f, "btnTrace3_Click", null, EventArgs.Empty);
                Get<Marker[,]>(f, "markers")[2, 0].Enabled = true;
            });
            Run(f => {
                Assert.Equal(12, Ui(f, "StartFrequency"));
                Assert.Equal(TraceState.ON, Get<TraceState[]>(f, "TraceStateVector")[2]);
                Assert.True(Get<Marker[,]>(f, "markers")[2, 0].Enabled);
            }, true);
        }

        [Fact]
        public void AboutAndExit()
        {
            Run(f => {
                Answer("AboutForm", null);
                Call(f, "MenuSetupButton3", 1);
                ((VnaForm)f).ManageKeyShortcut(Keys.F12);
                Assert.True(((VnaForm)f).FlagCloseSoftware);
                Assert.False(f.Visible);
            });
        }

        [Fact]
        public void WebCommandsDriveTheKeysAndAnswerWithTheSoftKeys()
        {
            Run(f => {
                string resp = "";
                object[] args = { "KEYSTART", resp };
                Assert.True((bool)Call(f, "ParseWebCmd", args));
                args = new object[] { "ENTERPARAM;12;6", resp };
                Call(f, "ParseWebCmd", args);
                Assert.Equal(12, Ui(f, "StartFrequency"));
                Assert.Equal(12, ((string)args[1]).Split(';').Length);
                Assert.Contains("Start", (string)args[1]);
            });
        }

        [Fact]
        public void BadEntriesKeepTheFrequenciesInRange()
        {
            Run(f => {
                ((VnaForm)f).ManageKeyShortcut(Keys.F2);
                Enter(f, "abc", Keys.Enter);
                Assert.Equal(1, Ui(f, "StartFrequency"));
                Enter(f, "50", Keys.Enter);                    // above stop: stop follows
                Assert.True(Ui(f, "StopFrequency") > 50);
                ((VnaForm)f).ManageKeyShortcut(Keys.F3);
                Enter(f, "9", Keys.Control | Keys.G);          // 9 GHz: clamped to the VNA's top
                Assert.Equal(3000, Ui(f, "StopFrequency"));
            });
        }
    }
}
