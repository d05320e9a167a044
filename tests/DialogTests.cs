using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace VECTOR.Tests
{
    // The dialogs driven directly, shown modally as their forms show them
    public class DialogTests
    {
        static T Get<T>(object o, string name)
        {
            for (Type t = o.GetType(); ; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
                if (f != null) return (T)f.GetValue(o);
            }
        }

        // The action runs once the dialog is up; a dialog it leaves open is closed (Cancel), a failure is rethrown
        static DialogResult Run(Form f, Action act)
        {
            Exception err = null;
            f.Shown += delegate {
                try { act(); } catch (Exception x) { err = x; }
                if (f.DialogResult == DialogResult.None) f.Close();
            };
            DialogResult r = f.ShowDialog();
            if (err != null) throw err;
            return r;
        }

        static string[] Report(ReportViewerForm f)
        {
            string[] shown = null;
            Run(f, delegate {
                Control panel = Get<Control>(f, "panelReport");
                shown = panel.Controls.OfType<Label>().Select(l => l.Text)
                    .Concat(panel.Controls.OfType<PictureBox>().Select(p => p.Image == null ? "no image" : "image"))
                    .Concat(Get<ListView>(f, "lvMarkers").Columns.Cast<ColumnHeader>().Select(c => c.Text))
                    .Concat(Get<ListView>(f, "lvMarkers").Items.Cast<ListViewItem>().Select(i =>
                        string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text)))).ToArray();
            });
            f.Dispose();
            return shown;
        }

        static string Plot()
        {
            string plot = Path.GetTempFileName();
            new Bitmap(20, 10).Save(plot);
            return "file:///" + plot;
        }

        [Fact]
        public void ReportShowsPlotActiveTracesAndEachMarker()
        {
            ReportParam rp = new ReportParam("PNA4500  Report Ver 1.00", "file:///nologo.jpg", "REPORT", "", "today", Plot(),
                                             true, false, true, false, "Trace 1: S11 - LogMag", "---", "Trace 3: S21 - Phase", "---");
            string[] shown = Report(new ReportViewerForm(rp, new List<MarkerReport> {
                new MarkerReport(true, false, false, false, "Mk1", "1000MHz", "-30.00dBm"),
                new MarkerReport(false, false, true, false, "Mk2", "1500MHz", "+12.00deg") }, false));
            Assert.Equal(new[] { "PNA4500  Report Ver 1.00", "REPORT", "", "today", "Trace 1: S11 - LogMag", "Trace 3: S21 - Phase",
                                 "no image", "image", "Trace", "Marker", "Frequency", "Value",
                                 "Trace 1|Mk1|1000MHz|-30.00dBm", "Trace 3|Mk2|1500MHz|+12.00deg" }, shown);
        }

        [Fact]
        public void DtfReportWithoutMarkersShowsOperatorSiteAndEmptyTable()
        {
            ReportParamDTF rp = new ReportParamDTF("V", "file:///nologo.jpg", "REPORT Distance To Fault", "", "today", Plot(),
                                                   true, false, false, false, "Trace 1: S11 - LogMag", "---", "---", "---", "Ann", "Tower 7");
            string[] shown = Report(new ReportViewerForm3(rp, new List<MarkerReportDTF>(), false));
            Assert.Equal(new[] { "V", "REPORT Distance To Fault", "", "today", "Operator: Ann", "Site: Tower 7", "Trace 1: S11 - LogMag",
                                 "no image", "image", "Trace", "Marker", "Frequency", "Distance", "Value" }, shown);
        }

        [Fact]
        public void DtfReportPutsDistanceBeforeValue()
        {
            ReportParamDTF rp = new ReportParamDTF("V", "", "R", "", "today", "", false, true, false, false, "---", "Trace 2: S11 - LogMag", "---", "---", "", "");
            string[] shown = Report(new ReportViewerForm3(rp, new List<MarkerReportDTF> {
                new MarkerReportDTF(false, true, false, false, "Mk1", "1000MHz", "5.00m", "-20.00dB") }, false));
            Assert.Equal("Trace 2|Mk1|1000MHz|5.00m|-20.00dB", shown.Last());
        }

        [Fact]
        public void PresetNameHandsBackTheNameOrCancels()
        {
            PresetNameForm f = new PresetNameForm(Path.GetTempPath(), "Preset_0000");
            Assert.Equal(DialogResult.OK, Run(f, delegate {
                Get<TextBox>(f, "txtName").Text = " My_Preset ";
                Get<Button>(f, "btnOk").PerformClick();
            }));
            Assert.Equal("My_Preset", f.PresetName);
            f.Dispose();

            f = new PresetNameForm(Path.GetTempPath(), "Preset_0000");
            DialogResult afterBadName = DialogResult.Abort;
            Assert.Equal(DialogResult.Cancel, Run(f, delegate {
                Get<TextBox>(f, "txtName").Text = "a/b";
                Get<Button>(f, "btnOk").PerformClick();
                afterBadName = f.DialogResult;
                Get<Button>(f, "btnCancel").PerformClick();
            }));
            Assert.Equal(DialogResult.None, afterBadName);
            f.Dispose();
        }

        [Fact]
        public void PresetLoadHandsBackTheFileChosen()
        {
            PreseLoadForm f = new PreseLoadForm(new List<string> { "Preset_0000.xml", "Preset_0001.xml" }, "/presets");
            bool okBeforeChoice = true;
            Assert.Equal(DialogResult.OK, Run(f, delegate {
                okBeforeChoice = Get<Button>(f, "btnOk").Enabled;
                Get<ListBox>(f, "lstPresets").SelectedIndex = 1;
                Get<Button>(f, "btnOk").PerformClick();
            }));
            Assert.False(okBeforeChoice);
            Assert.Equal("Preset_0001.xml", f.SelectedPresetFname);
            f.Dispose();
        }

        [Fact]
        public void SelectPortOffersTheMetersFoundAndHandsBackTheOneChosen()
        {
            SelectPort f = new SelectPort(new string[] { "00001", "00002", null }, "00002");
            string[] offered = null;
            Assert.Equal(DialogResult.OK, Run(f, delegate {
                ListBox lst = Get<ListBox>(f, "lstPorts");
                offered = lst.Items.Cast<string>().Concat(new[] { (string)lst.SelectedItem }).ToArray();
                lst.SelectedIndex = 0;
                Get<Button>(f, "btnOk").PerformClick();
            }));
            Assert.Equal(new[] { "00001", "00002", "00002" }, offered);
            Assert.Equal("00001", f.ComPortName);
            f.Dispose();
        }

        [Fact]
        public void AlcCalibrationSendsEachPointThroughTheSetter()
        {
            List<AlcCalibrationPoint> sent = new List<AlcCalibrationPoint>();
            AlcCalibration f = new AlcCalibration(p => { sent.Add(p); return 0; }, "RENSARA", "PNA4500");
            Run(f, delegate {
                Get<NumericUpDown>(f, "numType").Value = 1;
                Get<NumericUpDown>(f, "numFreq").Value = 1000.5m;
                Get<NumericUpDown>(f, "numDDS").Value = 100;
                Get<NumericUpDown>(f, "numDAC").Value = 200;
                Get<Button>(f, "btnSend").PerformClick();
                Get<NumericUpDown>(f, "numFreq").Value = 3000;
                Get<NumericUpDown>(f, "numDAC").Value = 65535;
                Get<Button>(f, "btnSend").PerformClick();
            });
            f.Dispose();
            Assert.Equal(2, sent.Count);
            Assert.True(sent[0] == new AlcCalibrationPoint { CalibrationType = 1, Frequency = 1000500000, DDS = 100, DAC = 200 });
            Assert.True(sent[1] == new AlcCalibrationPoint { CalibrationType = 1, Frequency = 3000000000, DDS = 100, DAC = 65535 });
        }
    }
}
