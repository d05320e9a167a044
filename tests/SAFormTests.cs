using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using PNA4500DllInterface;
using PNA4500EncoderInterface;
using Xunit;

namespace VECTOR.Tests
{
    // The spectrum analyzer as the launcher starts it (mode 2), driven by its keys, soft keys and knob
    public class SAFormTests : IDisposable
    {
        // each test starts from the defaults: the SA part of the settings file goes (the device's folder is $HOME/RENSARA/PNA4500)
        public SAFormTests()
        {
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "RENSARA", "PNA4500", "Settings.xml");
            XmlDocument doc = new XmlDocument();
            if (!File.Exists(file)) return;
            doc.Load(file);
            foreach (XmlNode sa in doc.DocumentElement.SelectNodes("SA")) doc.DocumentElement.RemoveChild(sa);
            doc.Save(file);
        }

        public void Dispose()
        {
            PNA4500DllInterfaceClass.Option1 = 0;
        }

        static object Call(object o, string name, params object[] args)
        {
            return o.GetType().GetMethods(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)
                .First(m => m.Name == name && m.GetParameters().Length == args.Length).Invoke(o, args);
        }

        static T Get<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o);
        }

        static void Pump(int ms)
        {
            for (Stopwatch w = Stopwatch.StartNew(); w.ElapsedMilliseconds < ms; System.Threading.Thread.Sleep(10))
                Application.DoEvents();
        }

        // the form of mode 2 from the launcher, shown modally; act runs once it is up, then it is closed
        static SAForm Run(Action<SAForm> act)
        {
            Type program = typeof(SAForm).Assembly.GetType("VECTOR.Program");
            SAForm f = (SAForm)program.GetMethod("CreateForm", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { 2 });
            Exception err = null;
            f.Shown += delegate {
                try { Pump(300); act(f); } catch (Exception x) { err = x; }
                if (f.DialogResult == DialogResult.None) f.Close();
            };
            f.ShowDialog();
            f.Dispose();
            if (err != null) throw err;
            return f;
        }

        static void Key(SAForm f, Keys k) { Call(f, "Form1_KeyDown", f, new KeyEventArgs(k)); }
        static void Btn(SAForm f, int n) { Call(f, "btn" + n + "_Click", f, EventArgs.Empty); }
        static void TypeIn(SAForm f, string text, Keys enter = Keys.Return) { Get<TextBox>(f, "txtParamEdit").Text = text; Key(f, enter); }
        static double Ui(SAForm f, string name) { return Get<DoubleParameter>(f, name).UiVal; }
        static BasicCplx[] Trace1(SAForm f) { return Get<EVRIVEX_FastPlotterControl>(f, "plotter1").YdataList[0]; }
        static string Label(SAForm f, int n) { return Get<DualFontButton>(f, "btn" + n).Text2; }

        // F2/F3 and typed values: 900..1100 MHz around the stand-in's tone
        static void TuneToTone(SAForm f)
        {
            f.ManageKeyShortcut(Keys.F3);
            TypeIn(f, "1100");
            f.ManageKeyShortcut(Keys.F2);
            TypeIn(f, "900");
            Pump(600);
        }

        static int Peak(BasicCplx[] y)
        {
            return Enumerable.Range(0, y.Length).OrderByDescending(i => y[i].Real).First();
        }

        [Fact]
        public void LiveSpectrumShowsToneAtItsFrequencyAndLevel()
        {
            Run(f => {
                TuneToTone(f);
                EVRIVEX_FastPlotterControl plot = Get<EVRIVEX_FastPlotterControl>(f, "plotter1");
                int i = Peak(Trace1(f));
                Assert.Equal(1000e6, plot.FrequencyVector[i], 0);
                Assert.InRange(Trace1(f)[i].Real, -31, -29);
                Assert.InRange(Trace1(f)[0].Real, -95, -85);
                Assert.Equal("Start 900MHz", plot.StartFreqString);
            });
        }

        [Fact]
        public void CenterAndSpanAreTypedWithUnitKeysAndSteppedByKnobAndArrows()
        {
            Run(f => {
                f.ManageKeyShortcut(Keys.F2);
                Btn(f, 3);
                TypeIn(f, "0.5", Keys.Control | Keys.G);
                Btn(f, 4);
                TypeIn(f, "10000", Keys.Control | Keys.K);
                Assert.Equal(new[] { 495.0, 505.0 }, new[] { Ui(f, "StartFrequency"), Ui(f, "StopFrequency") });
                PNA4500EncoderInterfaceClass.Turn(2);
                Pump(500);
                Assert.Equal(12, Ui(f, "FrequencySpan"), 6);
                Assert.Equal(494, Ui(f, "StartFrequency"), 6);
                Btn(f, 2);
                Call(f, "ProcessCmdKey", Unused, Keys.Down);
                Assert.Equal(505, Ui(f, "StopFrequency"), 6);
                Assert.Equal("505.000MHz", Label(f, 2));
                TypeIn(f, "abc");
                Assert.Equal(505, Ui(f, "StopFrequency"), 6);
                TypeIn(f, "5000");
                Assert.Equal(3000, Ui(f, "StopFrequency"), 6);
            });
        }

        static Message Unused;

        [Fact]
        public void SetupKeysSetRbwPointsAndTimeAndLevelKeysStepThePresets()
        {
            Run(f => {
                TuneToTone(f);
                f.ManageKeyShortcut(Keys.F7);
                TypeIn(f, "10", Keys.Control | Keys.K);
                Btn(f, 2);
                TypeIn(f, "1601");
                Btn(f, 3);
                TypeIn(f, "200");
                Pump(500);
                Assert.Equal(new[] { "10kHz", "1601", "200ms" }, new[] { Label(f, 1), Label(f, 2), Label(f, 3) });
                Assert.Equal(1601, Trace1(f).Length);
                Assert.Equal(1000e6, Get<EVRIVEX_FastPlotterControl>(f, "plotter1").FrequencyVector[Peak(Trace1(f))], 0);
                Btn(f, 2);
                TypeIn(f, "101");
                Pump(500);
                Assert.Equal(101, Trace1(f).Length);
                f.ManageKeyShortcut(Keys.F4);
                Call(f, "ProcessCmdKey", Unused, Keys.Down);
                Call(f, "ProcessCmdKey", Unused, Keys.Down);
                Assert.Equal("-20dBm", Label(f, 1));
            });
        }

        [Fact]
        public void ScaleRefLevelAndAutoscaleFollowTheTrace()
        {
            Run(f => {
                TuneToTone(f);
                EVRIVEX_FastPlotterControl plot = Get<EVRIVEX_FastPlotterControl>(f, "plotter1");
                f.ManageKeyShortcut(Keys.F5);
                Btn(f, 3);
                TypeIn(f, "-20");
                Assert.Equal(-20, plot.RefLevel[0]);
                Pump(300);
                Btn(f, 4);
                Assert.InRange(plot.RefLevel[0], -31, -29);
                Assert.Equal(10, plot.RefPosition[0]);
                Assert.InRange(plot.PointPerDiv[0], 6, 7);
            });
        }

        [Fact]
        public void DisplayModesShowDataMinusReferenceAndKeepTheReference()
        {
            Run(f => {
                TuneToTone(f);
                EVRIVEX_FastPlotterControl plot = Get<EVRIVEX_FastPlotterControl>(f, "plotter1");
                f.ManageKeyShortcut(Keys.F5);
                Btn(f, 4);
                Pump(300);
                int peak = Peak(plot.YrefList[0]);
                Btn(f, 5);
                Btn(f, 4);
                Pump(300);
                Assert.Equal(TraceDisplayMode.DataMinusReference, plot.TraceDisplayModeVector[0]);
                Assert.InRange(Trace1(f)[peak].Real, -1, 1);
                Btn(f, 2);
                Pump(300);
                Btn(f, 1);
                Pump(300);
                Assert.InRange(plot.YrefList[0][peak].Real, -31, -29);
                Assert.NotEqual(plot.YrefList[0][0].Real, Trace1(f)[0].Real);
            });
        }

        [Fact]
        public void MarkerSearchFindsMaxAndMinAndShowsDelta()
        {
            Run(f => {
                TuneToTone(f);
                Marker[,] mk = Get<Marker[,]>(f, "markers");
                f.ManageKeyShortcut(Keys.F8);
                Btn(f, 1);
                Btn(f, 1);
                Btn(f, 2);
                f.ManageKeyShortcut(Keys.F8);
                Btn(f, 2);
                Btn(f, 2);
                Btn(f, 1);
                Pump(300);
                Assert.Equal(1000, mk[0, 1].AbscissaValue, 6);
                Assert.Matches(@"^Mk2 1000\.000MHz -(29|30)\.\d\ddBm D:\+[4-6]\d\.\d\ddBm$", mk[0, 1].DisplayString);
                Btn(f, 3);
                Pump(300);
                Assert.True(mk[0, 1].OrdinateValue.Real < -80);
            });
        }

        [Fact]
        public void FileKeysWriteTheReportPlotAndPrintScreen()
        {
            string shot = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            string[] seen = new string[2];
            Timer t = new Timer { Interval = 200 };
            t.Tick += delegate {
                foreach (Form d in Application.OpenForms.Cast<Form>().Where(d => !(d is SAForm)).ToArray())
                {
                    seen[d is ReportViewerForm ? 0 : 1] = d.GetType().Name;
                    ComboBox name = All(d).OfType<ComboBox>().FirstOrDefault(c => c.Text == "capture");
                    if (name != null)
                    {
                        name.Text = shot;
                        All(d).OfType<Button>().First(b => b.Text == "Save").PerformClick();
                    }
                    else
                        d.Close();
                }
            };
            Run(f => {
                t.Start();
                f.ManageKeyShortcut(Keys.F6);
                Btn(f, 3);
                Btn(f, 1);
                t.Stop();
                Assert.True(File.Exists(f.DeviceInfoHw.FolderPath + "\\g00.png"));
            });
            Assert.Equal("ReportViewerForm", seen[0]);
            Assert.True(new FileInfo(shot).Length > 0);
        }

        static Control[] All(Control c)
        {
            return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x))).ToArray();
        }

        [Fact]
        public void ModeKeysSwitchOnlyToPurchasedModesAndF12ExitsTheProgram()
        {
            SAForm f = Run(s => {
                s.ManageKeyShortcut(Keys.F1);
                Btn(s, 2);
                Assert.Equal(DialogResult.None, s.DialogResult);
                Btn(s, 3);
            });
            Assert.Equal(DialogResult.OK, f.DialogResult);
            Assert.Equal(3, f.NewInstrumentModeId);
            PNA4500DllInterfaceClass.Option1 = 1;
            Assert.Equal(5, Run(s => { s.ManageKeyShortcut(Keys.F1); Btn(s, 2); }).NewInstrumentModeId);
            Assert.True(Run(s => s.ManageKeyShortcut(Keys.F12)).FlagCloseSoftware);
        }

        [Fact]
        public void SettingsAreSavedOnCloseAndLoadedOnTheNextStart()
        {
            Run(f => {
                TuneToTone(f);
                Call(f, "btnTrace4_Click", f, EventArgs.Empty);
                Btn(f, 6);
            });
            Run(f => {
                Assert.Equal(new[] { 900.0, 1100.0 }, new[] { Ui(f, "StartFrequency"), Ui(f, "StopFrequency") });
                Assert.Equal(4, Get<int>(f, "TraceSelected"));
            });
        }

        [Fact]
        public void StatusLineShowsBatteryAndCpu()
        {
            Run(f => {
                Pump(800);
                Assert.Equal("80%", Get<Label>(f, "labelLevelBatt").Text);
                Assert.StartsWith("CPU: ", Get<Label>(f, "lblCpu").Text);
            });
        }
    }
}
