using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace VECTOR.Tests
{
    // PMForm started as the launcher starts mode 3, driven through its keys and softkeys
    public class PMFormTests
    {
        const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        static object Call(object o, string name, params object[] args)
        {
            MethodInfo m = o.GetType().GetMethods(All).First(x => x.Name == name && x.GetParameters().Length == args.Length);
            return m.Invoke(o, args);
        }

        static T Get<T>(object o, string name) { return (T)o.GetType().GetField(name, All).GetValue(o); }

        static void Pump(int ms)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < end) { Application.DoEvents(); Thread.Sleep(10); }
        }

        static bool WaitFor(Func<bool> cond, int ms = 6000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (!cond() && DateTime.Now < end) { Application.DoEvents(); Thread.Sleep(10); }
            return cond();
        }

        static PMForm Start()
        {
            Form f = (Form)typeof(PMForm).Assembly.GetType("VECTOR.Program").GetMethod("CreateForm", All).Invoke(null, new object[] { 3 });
            f.Show();   // Form1_Load
            Pump(300);
            return (PMForm)f;
        }

        static void Stop(PMForm f)
        {
            f.Close();
            Pump(200);
            f.Dispose();
        }

        static void Btn(PMForm f, int n) { Call(f, "btn" + n + "_Click", null, EventArgs.Empty); Pump(50); }

        static void Key(PMForm f, Keys k) { f.ManageKeyShortcut(k); Pump(50); }

        static void Enter(PMForm f, string text)
        {
            Get<TextBox>(f, "txtParamEdit").Text = text;
            Call(f, "Form1_KeyDown", f, new KeyEventArgs(Keys.Return));
            Pump(50);
        }

        // acts on the next dialog of type T once the form has opened it
        static void Answer<T>(Action<T> act) where T : Form
        {
            System.Windows.Forms.Timer t = new System.Windows.Forms.Timer { Interval = 100 };
            t.Tick += delegate {
                T d = Application.OpenForms.OfType<T>().FirstOrDefault();
                if (d == null || !d.Visible) return;
                t.Stop();
                act(d);
            };
            t.Start();
        }

        static string Text(PMForm f, string label) { return Get<Control>(f, label).Text; }

        static double Power(PMForm f) { return double.Parse(Text(f, "lblPower"), System.Globalization.CultureInfo.InvariantCulture); }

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
            Key(f, Keys.F7);
            Btn(f, btn);
            Assert.True(WaitFor(() => Text(f, "lblSensor").Contains(sensorText)), Text(f, "lblSensor"));
        }

        [Fact]
        public void MiniCircuitsReadsThePowerAtTheEnteredFrequency()
        {
            PMForm f = Start();
            Sensor(f, 1, "Mini-Circuits");
            Key(f, Keys.F2);
            Enter(f, "1000MHz");
            Assert.Equal("1000.000MHz", Text(f, "lblFreq"));
            Pump(500);
            Assert.InRange(Power(f), -20.36, -20.24);       // the sensor source falls 0.3 dB/GHz
            Assert.InRange(LastPoint(f), -20.36, -20.24);
            Stop(f);
        }

        [Fact]
        public void ArrowDownStepsTheFrequencyDown()
        {
            PMForm f = Start();
            Key(f, Keys.F2);
            Enter(f, "1000");
            Get<Menu>(f, "CurrentMenu").DownArrFunction(1);
            Assert.Equal(999, Get<DoubleParameter>(f, "MeasuringFrequency").UiVal, 3);
            Stop(f);
        }

        [Fact]
        public void KnobStepsTheFrequency()
        {
            PMForm f = Start();
            Key(f, Keys.F2);
            Enter(f, "1000");
            PNA4500EncoderInterface.PNA4500EncoderInterfaceClass.Turn(2);
            Assert.True(WaitFor(() => Get<DoubleParameter>(f, "MeasuringFrequency").UiVal > 1001.5));
            Stop(f);
        }

        [Fact]
        public void OwnUsbMeterStreamsIntoReadoutAndPlot()
        {
            PMForm f = Start();
            Sensor(f, 2, "EL3012");
            Key(f, Keys.F3);                               // Continue
            Assert.True(WaitFor(() => Text(f, "lblInfoSampling").EndsWith("pnt")));
            Get<EVRIVEX_PwrPlotterControl>(f, "plotterPM").Ydata[0] = 0;
            Assert.True(WaitFor(() => Math.Abs(Get<EVRIVEX_PwrPlotterControl>(f, "plotterPM").Ydata[0] - Source(f)) < 0.06));
            Assert.InRange(Power(f), Source(f) - 0.06, Source(f) + 0.06);
            Stop(f);
        }

        [Fact]
        public void UnitsMilliwattShowTheStreamInMilliwatt()
        {
            PMForm f = Start();
            Sensor(f, 2, "EL3012");
            Key(f, Keys.F3);
            Key(f, Keys.F5);
            Btn(f, 1);                                     // Units
            Btn(f, 2);                                     // mW
            double mW = Math.Pow(10, Source(f) / 10);
            Assert.True(WaitFor(() => Text(f, "lblUnits") == "mW" && Math.Abs(LastPoint(f) - mW) < 0.0002));
            Assert.InRange(Power(f), mW - 0.0006, mW + 0.0006);
            Key(f, Keys.F5);
            Btn(f, 1);
            Btn(f, 1);                                     // back to dBm
            Stop(f);
        }

        static void SingleCapture(PMForm f)
        {
            Sensor(f, 2, "EL3012");
            Key(f, Keys.F7);
            Btn(f, 6);                                     // Setup 2/3
            Btn(f, 2);                                     // Trigger Setting
            Btn(f, 1);
            Enter(f, "-25");
            Assert.Equal(IncrDirection.Up, Get<IncrDirection>(f, "TrigDir"));
            Key(f, Keys.F3);
            Btn(f, 3);                                     // Single
            Btn(f, 5);                                     // Start
            Assert.True(Get<Control>(f, "lblTrigOn").Visible);
            Assert.True(WaitFor(() => f.PMThreadCurrentStatus == PMForm.PMThreadStatus.AnalyzeTrig));
        }

        [Fact]
        public void SingleCaptureStopsAfterTheTriggerWithPretrigger()
        {
            PMForm f = Start();
            SingleCapture(f);
            double[] capture = Get<double[]>(f, "TrigPlotBuffer");
            Assert.InRange(capture[capture.Length - 1], Source(f) - 0.06, Source(f) + 0.06);
            Assert.False(Get<Control>(f, "lblTrigOn").Visible);
            Assert.True(Get<EVRIVEX_PwrPlotterControl>(f, "plotterPM").ZoomEnabled);
            Stop(f);
        }

        [Fact]
        public void ShiftDragZoomsIntoTheCapture()
        {
            PMForm f = Start();
            SingleCapture(f);
            EVRIVEX_PwrPlotterControl p = Get<EVRIVEX_PwrPlotterControl>(f, "plotterPM");
            Call(f, "plotterPM_MouseDown", p, new MouseEventArgs(MouseButtons.Left, 1, 300, 100, 0));
            Call(f, "plotterPM_MouseUp", p, new MouseEventArgs(MouseButtons.Left, 1, 250, 100, 0));
            Assert.True(Get<int>(f, "StartPoint") > 0);  // dragged left: later samples
            Call(f, "plotterPM_KeyDown", p, new KeyEventArgs(Keys.Shift | Keys.ShiftKey));
            Call(f, "plotterPM_MouseDown", p, new MouseEventArgs(MouseButtons.Left, 1, 100, 100, 0));
            Call(f, "plotterPM_MouseUp", p, new MouseEventArgs(MouseButtons.Left, 1, 250, 100, 0));
            Assert.InRange(Get<int>(f, "PlotPointN"), 11, 200);
            Assert.EndsWith("ms", p.stopFreqString);
            Stop(f);
        }

        [Fact]
        public void SetupPageSelectsMeterSerialAndRefreshTime()
        {
            PMForm f = Start();
            Sensor(f, 2, "EL3012");
            Answer<SelectPort>(d => { Get<ListBox>(d, "lstPorts").SelectedIndex = 0; d.AcceptButton.PerformClick(); });
            Btn(f, 3);                                     // Serial Port
            Assert.Equal("00001", Get<DualFontButton>(f, "btn3").Text2);
            Btn(f, 5);                                     // UI Refresh time
            Enter(f, "50");
            Assert.Equal(50, Get<int>(f, "UIResfreshTime"));
            Enter(f, "100");
            Stop(f);
        }

        [Fact]
        public void SetupPage3TogglesKeyboardIconAndPowerMonitor()
        {
            PMForm f = Start();
            Key(f, Keys.F7);
            Btn(f, 6);
            Btn(f, 6);                                     // Setup 3/3
            bool osk = Get<Control>(f, "pictureBoxKeyboard").Visible;
            Btn(f, 2);
            Assert.NotEqual(osk, Get<Control>(f, "pictureBoxKeyboard").Visible);
            Btn(f, 2);
            Btn(f, 3);                                     // Power Monitor on
            Assert.True(Get<EVRIVEX_PwrPlotterControl>(f, "plotterPM").NoGraph);
            Assert.False(Get<Control>(f, "panel3").Visible);
            Btn(f, 3);
            Assert.True(Get<Control>(f, "panel3").Visible);
            Stop(f);
        }

        [Fact]
        public void SamplingPresetSetsTheTimeBase()
        {
            PMForm f = Start();
            Sensor(f, 2, "EL3012");
            Key(f, Keys.F7);
            Btn(f, 6);
            Btn(f, 1);                                     // Sampling Setting
            Btn(f, 3);                                     // preset "5ms"
            Assert.Equal(500, Get<int>(f, "NSample_Continue"));
            Assert.Equal("2.5s", Get<EVRIVEX_PwrPlotterControl>(f, "plotterPM").stopFreqString);
            Btn(f, 2);                                     // preset "2ms"
            Stop(f);
        }

        [Fact]
        public void AutoscaleFitsTheTrace()
        {
            PMForm f = Start();
            Sensor(f, 1, "Mini-Circuits");
            Key(f, Keys.F5);
            Btn(f, 2);                                     // Scale
            EVRIVEX_PwrPlotterControl p = Get<EVRIVEX_PwrPlotterControl>(f, "plotterPM");
            double max = p.Ydata.Max();
            Btn(f, 4);                                     // Autoscale
            Assert.InRange(p.RefLevel, max - 0.2, max + 0.2);
            Assert.Equal(10, p.RefPosition);
            Btn(f, 5);                                     // Default
            Assert.Equal(0, p.RefLevel);
            Stop(f);
        }

        [Fact]
        public void MarkerMinSearchAndLayout()
        {
            PMForm f = Start();
            Sensor(f, 1, "Mini-Circuits");
            Key(f, Keys.F8);
            Btn(f, 1);                                     // Marker 1 on
            Btn(f, 5);                                     // Edit
            Btn(f, 2);                                     // Max/Min -> Min
            Marker mk = Get<Marker[]>(f, "markers")[0];
            Assert.Equal(1, mk.MaxMinEnable);
            Assert.True(WaitFor(() => mk.DisplayString.StartsWith("*Mk1")));
            Btn(f, 6);
            Btn(f, 1);                                     // Marker 1 off again
            Assert.False(mk.Enabled);
            Btn(f, 6);                                     // page 2/2
            Btn(f, 1);                                     // Marker Layout
            Btn(f, 2);
            Assert.Equal(EVRIVEX_PwrPlotterControl.MarkerLayouts.OneColumnTopRight, Get<EVRIVEX_PwrPlotterControl>(f, "plotterPM").MarkerLayout);
            Stop(f);
        }

        [Fact]
        public void PlotImageIsWrittenAsPng()
        {
            PMForm f = Start();
            string png = Path.Combine(Path.GetTempPath(), "pm-test.png");
            File.Delete(png);
            Call(f, "GenerateGraphics", png);
            using (Bitmap b = new Bitmap(png))
            {
                Assert.Equal(1024, b.Width);
            }
            Assert.Equal(673, Get<Control>(f, "plotterPM").Width);
            Stop(f);
        }

        [Fact]
        public void PresetSavedAndLoadedBack()
        {
            PMForm f = Start();
            string dir = Get<string>(f, "DefaultPresetDir");
            File.Delete(Path.Combine(dir, "pm-test.xml"));
            Key(f, Keys.F2);
            Enter(f, "1500");
            Key(f, Keys.F6);
            Btn(f, 1);                                     // Preset
            Answer<PresetNameForm>(d => { Get<TextBox>(d, "txtName").Text = "pm-test"; d.AcceptButton.PerformClick(); });
            Btn(f, 2);                                     // Save
            Key(f, Keys.F2);
            Enter(f, "2500");
            Key(f, Keys.F6);
            Btn(f, 1);
            Answer<PreseLoadForm>(d => { Get<ListBox>(d, "lstPresets").SelectedItem = "pm-test.xml"; d.AcceptButton.PerformClick(); });
            Btn(f, 1);                                     // Load
            Assert.Equal(1500, Get<DoubleParameter>(f, "MeasuringFrequency").UiVal, 3);
            Stop(f);
        }

        [Fact]
        public void ReportShowsThePlotAndTheMarkers()
        {
            PMForm f = Start();
            Key(f, Keys.F8);
            Btn(f, 6);
            Btn(f, 2);                                     // All Off
            Key(f, Keys.F8);
            Btn(f, 1);                                     // Marker 1 on
            Key(f, Keys.F6);
            Btn(f, 2);                                     // Save
            int rows = -1;
            Answer<ReportViewerForm>(d => { rows = Get<ListView>(d, "lvMarkers").Items.Count; d.Close(); });
            Btn(f, 3);                                     // Report
            Assert.Equal(1, rows);
            Assert.True(File.Exists(Get<DeviceInfoHwClass>(f, "DeviceInfoHw").FolderPath + "\\g00.png"));
            Key(f, Keys.F8);
            Btn(f, 6);
            Btn(f, 2);
            Stop(f);
        }

        [Fact]
        public void SettingsAreSavedOnExitAndLoadedOnStart()
        {
            PMForm f = Start();
            Key(f, Keys.F2);
            Enter(f, "1234");
            Key(f, Keys.F12);
            Assert.True(f.FlagCloseSoftware);
            Pump(200);
            f.Dispose();
            f = Start();
            Assert.Equal(1234, Get<DoubleParameter>(f, "MeasuringFrequency").UiVal, 3);
            Stop(f);
        }

        [Fact]
        public void ModeMenuSwitchesToVnaAndRefusesDtfWithoutOption()
        {
            PMForm f = Start();
            Key(f, Keys.F1);
            Btn(f, 2);                                     // DTF: option bit 0x01 not set
            Assert.Equal(DialogResult.None, f.DialogResult);
            Btn(f, 1);                                     // VNA
            Assert.Equal(DialogResult.OK, f.DialogResult);
            Assert.Equal(0, f.NewInstrumentModeId);
            Stop(f);
        }

        [Fact]
        public void BatteryAndCpuAreShown()
        {
            PMForm f = Start();
            Assert.True(WaitFor(() => Text(f, "labelLevelBatt") == "80%"));
            Assert.StartsWith("CPU: ", Text(f, "lblCpu"));
            Stop(f);
        }
    }
}
