using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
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
    // DTFForm created by the launcher (mode 5) and shown modally; keys, soft keys and the knob as the user drives them
    public class DTFFormTests
    {
        const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
        static readonly string Tmp = Path.Combine(Path.GetTempPath(), "dtf-tests");
        static readonly string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "RENSARA", "PNA4500");

        static T Get<T>(object o, string name)
        {
            FieldInfo f = o.GetType().GetField(name, Any);
            if (f != null) return (T)f.GetValue(o);
            return (T)o.GetType().GetProperty(name, Any).GetValue(o, null);
        }
        static void Set(object o, string name, object v) { o.GetType().GetField(name, Any).SetValue(o, v); }
        static object Call(object o, string name, params object[] args)
        {
            return o.GetType().GetMethods(Any).First(m => m.Name == name && m.GetParameters().Length == args.Length).Invoke(o, args);
        }

        static void Wait(Func<bool> cond, int ms = 5000, [System.Runtime.CompilerServices.CallerLineNumber] int line = 0)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!cond())
            {
                Assert.True(sw.ElapsedMilliseconds < ms, "timed out at line " + line);
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        static void Pump(int ms)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < ms) { Application.DoEvents(); Thread.Sleep(10); }
        }

        // The form as the launcher makes it, shown modally; act runs once it is up, the form is closed afterwards
        static DialogResult Run(Action<Form> act, bool keepSettings = false)
        {
            Directory.CreateDirectory(Folder);
            if (!keepSettings) File.Delete(Path.Combine(Folder, "Settings.xml"));
            File.WriteAllText(Path.Combine(Folder, "Kn00.xml"), "<xml_config><USEKNOB value=\"1\" /></xml_config>");
            Form f = (Form)typeof(DTFForm).Assembly.GetType("VECTOR.Program")
                .GetMethod("CreateForm", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { 5 });
            Exception err = null;
            f.Shown += delegate {
                try { act(f); } catch (Exception x) { err = x; }
                if (f.Visible && f.DialogResult == DialogResult.None) f.Close();
            };
            DialogResult r = f.ShowDialog();
            f.Dispose();
            if (err != null) throw err;
            return r;
        }

        static void Key(Form f, Keys k)
        {
            if (!(bool)Call(f, "ManageKeyShortcut", k))
                Call(f, "Form1_KeyDown", f, new KeyEventArgs(k));
        }
        static void Btn(Form f, int n) { Get<Button>(f, "btn" + n).PerformClick(); }
        static void Enter(Form f, string text) { Get<TextBox>(f, "txtParamEdit").Text = text; Key(f, Keys.Enter); }
        static EVRIVEX_FastPlotterControl Plot(Form f) { return Get<EVRIVEX_FastPlotterControl>(f, "plotter1"); }
        static double Res(Form f) { return Get<double>(f, "meterResolution"); }

        // distance of the strongest return on trace 1
        static double Peak(Form f, double res)
        {
            BasicCplx[] d = Plot(f).YdataList[0];
            int k = 0;
            for (int i = 0; i < d.Length; i++) if (d[i].Real > d[k].Real) k = i;
            return k * res;
        }

        // The next dialog the form opens (any form but itself) gets act; a file dialog gets the path typed and confirmed
        static void OnDialog(Form owner, Action<Form> act)
        {
            System.Windows.Forms.Timer t = new System.Windows.Forms.Timer { Interval = 100 };
            t.Tick += delegate {
                Form d = Application.OpenForms.Cast<Form>().LastOrDefault(x => x != owner && x.Visible && !(x is LoadingForm));
                if (d == null) return;
                t.Stop();
                act(d);
            };
            t.Start();
        }
        static void FileDialog(Form owner, string path)
        {
            OnDialog(owner, d => {
                d.Controls.OfType<ComboBox>().First(c => !c.Text.Contains("(*.")).Text = path;
                d.Controls.OfType<Button>().First(b => b.Text == "Save" || b.Text == "Open").PerformClick();
            });
        }

        [Fact]
        public void LiveSweepShowsTheCableEndAtFiveMetresAndRefreshesEachSweep()
        {
            Run(f => {
                Wait(() => Math.Abs(Peak(f, Res(f)) - 5) < 0.5);
                Assert.Equal("100.00m", Plot(f).StopFreqString);
                foreach (BasicCplx c in Plot(f).YdataList[0]) c.Real = -200;
                Wait(() => Math.Abs(Peak(f, Res(f)) - 5) < 0.5);
            });
        }

        [Fact]
        public void DtfMenuSetsRangeWindowDielectricFromTheCableListAndSingleShot()
        {
            Run(f => {
                Key(f, Keys.F2);
                Btn(f, 2);
                Enter(f, "50m");
                Assert.Equal(50, Get<DoubleParameter>(f, "Range").UiVal);
                Assert.Equal("50.00m", Plot(f).StopFreqString);
                Wait(() => Res(f) == 0.125 && Math.Abs(Peak(f, Res(f)) - 5) < 0.3);
                Btn(f, 3);
                PNA4500EncoderInterfaceClass.Turn(1);
                Wait(() => Get<TextBox>(f, "txtParamEdit").Text == "Hamming");
                Btn(f, 1);
                Btn(f, 1);
                Enter(f, "0.8");
                Assert.Equal(0.8, Get<DoubleParameter>(f, "Dielectric").UiVal);
                Btn(f, 1);
                Assert.Equal("DIELETRIC MODE", Get<Label>(f, "labelMM").Text);
                Assert.Equal("RG-58", Get<DualFontButton>(f, "btn2").Text1);
                Btn(f, 2);
                Assert.Equal(0.66, Get<DoubleParameter>(f, "Dielectric").UiVal);
                Key(f, Keys.F2);
                Btn(f, 4);
                Assert.Equal("SingleShot", Get<DualFontButton>(f, "btn6").Text2);
                Wait(() => !Get<bool>(f, "singleShotFlag"));
                Pump(200);
                foreach (BasicCplx c in Plot(f).YdataList[0]) c.Real = -200;
                Pump(300);
                Assert.All(Plot(f).YdataList[0], c => Assert.Equal(-200, c.Real));
                Btn(f, 6);
                Btn(f, 6);
                Assert.Equal("Auto", Get<DualFontButton>(f, "btn6").Text2);
                Wait(() => Math.Abs(Peak(f, Res(f)) - 5) < 0.3);
            });
        }

        [Fact]
        public void TraceSavedAsS1pCarriesTheMeasuredPointsAndLoadsBackAsItsDtf()
        {
            Directory.CreateDirectory(Tmp);
            string s1p = Path.Combine(Tmp, "t" + Environment.TickCount + ".s1p");
            Run(f => {
                Wait(() => Math.Abs(Peak(f, Res(f)) - 5) < 0.5);
                Key(f, Keys.F6);
                Btn(f, 2);
                FileDialog(f, s1p);
                Btn(f, 2);
                string[] rows = File.ReadAllLines(s1p);
                Assert.Equal("!RENSARA ,PNA4500 ,PNA4500-0001 ,1.0.11", rows[0]);
                Assert.Contains("!Dielectric: 0.660", rows);
                string[] p0 = rows[rows.ToList().IndexOf("# Hz  S  DB  R 50") + 1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                Assert.Equal(401, rows.Length - rows.ToList().IndexOf("# Hz  S  DB  R 50") - 1);
                double f0 = double.Parse(p0[0]);
                double deg = Math.IEEERemainder(-4 * Math.PI * f0 * 5 / (0.66 * 299792458d), 2 * Math.PI) * 180 / Math.PI;
                Assert.Equal(deg, double.Parse(p0[2], System.Globalization.CultureInfo.InvariantCulture), 1);
                Key(f, Keys.F2);
                Btn(f, 2);
                Enter(f, "50");
                FileDialog(f, s1p);
                Btn(f, 5);
                Assert.Equal("FromFile", Get<DualFontButton>(f, "btn6").Text2);
                Assert.Equal(5, Peak(f, Get<double>(f, "meterResolutionFromFile")), 0);
                Pump(300);
                Assert.Equal(5, Peak(f, Get<double>(f, "meterResolutionFromFile")), 0);
                Assert.Equal("100.00m", Plot(f).StopFreqString);
            });
        }

        [Fact]
        public void MarkersReadDistancesMaxFindsTheCableEndDeltaAndLayouts()
        {
            Run(f => {
                Wait(() => Math.Abs(Peak(f, Res(f)) - 5) < 0.5);
                Key(f, Keys.F8);
                Btn(f, 1);
                Btn(f, 2);
                Enter(f, "20m");
                Assert.Equal("20.00m", Get<TextBox>(f, "txtParamEdit").Text);
                Enter(f, "500m");
                Assert.Equal("100.00m", Get<TextBox>(f, "txtParamEdit").Text);
                Btn(f, 5);
                Btn(f, 2);
                Btn(f, 2);
                Assert.Equal("Max", Get<DualFontButton>(f, "btn2").Text2);
                Marker mk2 = Get<Marker[,]>(f, "markers")[0, 1];
                Wait(() => mk2.DisplayString != null && mk2.DisplayString.Contains(" 5.00m"));
                Btn(f, 1);
                Wait(() => mk2.DisplayString.Contains("D:"));
                Btn(f, 6);
                Btn(f, 6);
                Btn(f, 6);
                Btn(f, 1);
                Btn(f, 4);
                Assert.Equal(EVRIVEX_FastPlotterControl.MarkerLayouts.OneColumnBottomRight, Plot(f).MarkerLayout);
            });
        }

        [Fact]
        public void TraceHideShowScaleAutoscaleAndServiceS11View()
        {
            Run(f => {
                Wait(() => Math.Abs(Peak(f, Res(f)) - 5) < 0.5);
                Key(f, Keys.F5);
                Btn(f, 3);
                Enter(f, "-10");
                Assert.Equal(-10, Plot(f).RefLevel[0]);
                double max = Plot(f).YdataList[0].Max(c => c.Real);
                Btn(f, 4);
                Assert.Equal(max, Plot(f).RefLevel[0], 1);
                Btn(f, 5);
                Assert.Equal(new[] { 0.0, 10, 10 }, new[] { Plot(f).RefLevel[0], Plot(f).RefPosition[0], Plot(f).PointPerDiv[0] });
                Btn(f, 6);
                Btn(f, 5);
                Btn(f, 2);
                Assert.True(Get<Label>(f, "lblService").Visible);
                Wait(() => Math.Abs(Plot(f).YdataList[0][0].Real - 20 * Math.Log10(0.5 * Math.Pow(10, -0.1 * 0.1 * 5 / 10))) < 0.05);
                Assert.Equal("SCALE", Get<Label>(f, "labelMM").Text);
                Btn(f, 6);
                Btn(f, 6);
                Assert.Equal("TRACE", Get<Label>(f, "labelMM").Text);
                Btn(f, 6);
                Assert.Equal(TraceState.OFF, Plot(f).TraceStatusVector[0]);
                Btn(f, 6);
                Assert.Equal(TraceState.ON, Plot(f).TraceStatusVector[0]);
            });
        }

        [Fact]
        public void CalibrationS11OpenShortLoadDoneAndReset()
        {
            Run(f => {
                Key(f, Keys.F7);
                Btn(f, 5);
                Btn(f, 1);
                Assert.Equal("", Get<DualFontButton>(f, "btn5").Text1);
                for (int i = 1; i <= 3; i++)
                {
                    Btn(f, i);
                    Assert.True(Get<Label>(f, "lblCalibration").Visible);
                    Wait(() => !Get<Label>(f, "lblCalibration").Visible && !Get<bool>(f, "UICalibMode"));
                }
                Assert.Equal("Done", Get<DualFontButton>(f, "btn5").Text1);
                Btn(f, 5);
                Assert.Equal(CalibrationStatus.Cal, Plot(f).CalStatusS11);
                Assert.Equal("SETUP", Get<Label>(f, "labelMM").Text);
                Wait(() => !Get<bool>(f, "StartCalFlagS11"));
                Btn(f, 5);
                Btn(f, 1);
                Btn(f, 4);
                Assert.Equal(CalibrationStatus.Uncal, Plot(f).CalStatusS11);
                Assert.Equal("", Get<DualFontButton>(f, "btn5").Text1);
                Set(f, "ServiceMode", true);
                Btn(f, 6);
                Btn(f, 3);
                Assert.Equal("FACTORY CAL", Get<Label>(f, "labelMM").Text);
                Btn(f, 4);
                Assert.False(Plot(f).CalibrationS11Enabled);
            });
        }

        [Fact]
        public void SetupPagesAndOutputPower()
        {
            Run(f => {
                Key(f, Keys.F7);
                Assert.Equal("Filter BW", Get<Label>(f, "lblParamName").Text);
                Key(f, Keys.Up);
                Assert.Equal("filter: 200Hz", Plot(f).FilterBwString);
                Btn(f, 2);
                Key(f, Keys.Up);
                Assert.Equal(801, Plot(f).FrequencyVector.Length);
                Wait(() => Plot(f).YdataList[0].Length == 801 && Math.Abs(Peak(f, Res(f)) - 5) < 0.3);
                Btn(f, 6);
                Enter(f, "3");
                Assert.Equal("3/1", Get<DualFontButton>(f, "btn1").Text2);
                Key(f, Keys.Up);
                Assert.Equal("4/1", Get<DualFontButton>(f, "btn1").Text2);
                Btn(f, 6);
                Btn(f, 2);
                Assert.True(Get<PictureBox>(f, "pictureBoxKeyboard").Visible);
                Key(f, Keys.F4);
                Enter(f, "-10dBm");
                Assert.Equal("Pwr: -10dBm", Plot(f).PowerString);
                Assert.Equal(10, Get<IntParameter>(f, "OutputPowerAttenuation").UiVal);
            });
        }
    }
}
