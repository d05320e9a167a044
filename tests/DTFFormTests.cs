/*
 * These tests open DTFForm in launcher mode 5 against the simulated PNA4500 analyzer, whose 5 m
 * cable (velocity factor 0.66) ending in a 0.5 reflection gives one strong return near 5 m that
 * most tests wait for. Each test drives the form through FormDriver's Key, Enter, Answer and
 * FileDialog helpers, then reads private fields and controls by name with Get. Sweeps keep
 * replacing the plotter's trace data, so checks of live data go through Wait rather than a single
 * read. Static analyzer options and the settings and preset files in FormDriver.Folder outlast a
 * single Run; tests that change them put them back in finally blocks or at their end.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PNA4500DllInterface;
using PNA4500EncoderInterface;
using Xunit;
using static VECTOR.Tests.FormDriver;

namespace VECTOR.Tests
{
    // DTFForm created by the launcher (mode 5) and shown modally; keys, soft keys and the knob as the user drives them
    public class DTFFormTests
    {
        /// <summary>
        /// All tests that write files share this folder and create it first.
        /// FilePresetSaveAndLoadAndPngScreenshot deletes it entirely at its end.
        /// </summary>
        static readonly string Tmp = Path.Combine(Path.GetTempPath(), "dtf-tests");

        static EVRIVEX_FastPlotterControl Plot(Form f) { return Get<EVRIVEX_FastPlotterControl>(f, "plotter1"); }
        /// <summary>
        /// meterResolution is read by name as the metres per bin that Peak multiplies by.
        /// </summary>
        static double Res(Form f) { return Get<double>(f, "meterResolution"); }

        // distance of the strongest return on trace 1
        static double Peak(Form f, double res)
        {
            // BasicCplx must be a reference type, because the tests assign c.Real inside foreach.
            // That is how they overwrite the plotted points in place.
            BasicCplx[] d = Plot(f).YdataList[0];
            int k = 0;
            // A strict comparison keeps the first of equal maxima, and an empty trace gives bin 0.
            // At 0.125 m per bin, the cable end at bin 40 gives 5 m.
            for (int i = 0; i < d.Length; i++) if (d[i].Real > d[k].Real) k = i;
            return k * res;
        }

        [Fact]
        public void LiveSweepShowsTheCableEndAtFiveMetresAndRefreshesEachSweep()
        {
            Run<Form>(5, f => {
                Wait(() => Math.Abs(Peak(f, Res(f)) - 5) < 0.5);
                // 100.00m is the range the form starts with.
                Assert.Equal("100.00m", Plot(f).StopFreqString);
                // Only a newer sweep can bring the peak back after every point is forced to -200
                // dB, so the second Wait proves the display refreshes.
                foreach (BasicCplx c in Plot(f).YdataList[0]) c.Real = -200;
                Wait(() => Math.Abs(Peak(f, Res(f)) - 5) < 0.5);
            });
        }

        [Fact]
        public void DtfMenuSetsRangeWindowDielectricFromTheCableListAndSingleShot()
        {
            Run<Form>(5, f => {
                Key(f, Keys.F2, 2);
                Enter(f, "50m");
                Assert.Equal(50, Get<DoubleParameter>(f, "Range").UiVal);
                Assert.Equal("50.00m", Plot(f).StopFreqString);
                // A 50 m range spread over the 400 steps of 401 points gives 50 / 400 = 0.125 m
                // per bin.
                Wait(() => Res(f) == 0.125 && Math.Abs(Peak(f, Res(f)) - 5) < 0.3);
                Key(f, 3);
                // One detent is 4 counts. A single step moves the window from None to Hamming, the
                // next entry in the window order.
                PNA4500EncoderInterfaceClass.Turn(1);
                Wait(() => Get<TextBox>(f, "txtParamEdit").Text == "Hamming");
                Key(f, 1, 1);
                Enter(f, "0.8");
                Assert.Equal(0.8, Get<DoubleParameter>(f, "Dielectric").UiVal);
                Key(f, 1);
                // The label text is compared exactly as the form spells it.
                Assert.Equal("DIELETRIC MODE", Get<Label>(f, "labelMM").Text);
                Assert.Equal("RG-58", Get<DualFontButton>(f, "btn2").Text1);
                Key(f, 2);
                // RG-58 sets 0.66, the same velocity factor as the simulated cable.
                Assert.Equal(0.66, Get<DoubleParameter>(f, "Dielectric").UiVal);
                Key(f, Keys.F2, 4);
                Assert.Equal("SingleShot", Get<DualFontButton>(f, "btn6").Text2);
                // The single shot is done once singleShotFlag clears, and the trace is overwritten
                // only after that.
                Wait(() => !Get<bool>(f, "singleShotFlag"));
                Pump(200);
                foreach (BasicCplx c in Plot(f).YdataList[0]) c.Real = -200;
                // A sweep takes about 50 ms, so 300 ms would hold several sweeps. The points still
                // reading -200 show that no sweep runs after the single shot.
                Pump(300);
                Assert.All(Plot(f).YdataList[0], c => Assert.Equal(-200, c.Real));
                Key(f, 6, 6);
                Assert.Equal("Auto", Get<DualFontButton>(f, "btn6").Text2);
                // Going back to Auto restarts sweeping, so the real cable return reappears.
                Wait(() => Math.Abs(Peak(f, Res(f)) - 5) < 0.3);
            });
        }

        [Fact]
        public void TraceSavedAsS1pCarriesTheMeasuredPointsAndLoadsBackAsItsDtf()
        {
            Directory.CreateDirectory(Tmp);
            // TickCount keeps file names of separate runs apart.
            string s1p = Path.Combine(Tmp, "t" + Environment.TickCount + ".s1p");
            Run<Form>(5, f => {
                Wait(() => Math.Abs(Peak(f, Res(f)) - 5) < 0.5);
                Key(f, Keys.F6, 2);
                FileDialog(s1p);
                Key(f, 2);
                string[] rows = File.ReadAllLines(s1p);
                // The company, product and serial number come from the device-info reply of the
                // analyzer library.
                Assert.Equal("!RENSARA ,PNA4500 ,PNA4500-0001 ,1.0.11", rows[0]);
                Assert.Contains("!Dielectric: 0.660", rows);
                string[] p0 = rows[rows.ToList().IndexOf("# Hz  S  DB  R 50") + 1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // The option line "# Hz  S  DB  R 50" comes just before the data, and each of the
                // 401 rows after it is one measured point.
                Assert.Equal(401, rows.Length - rows.ToList().IndexOf("# Hz  S  DB  R 50") - 1);
                double f0 = double.Parse(p0[0]);
                // S11 phase is twice the one-way cable phase, -4*pi*f*5/(0.66*c), wrapped into
                // -pi..pi the way the analyzer library wraps it. At 1 MHz this is about -18.19
                // degrees.
                double deg = Math.IEEERemainder(-4 * Math.PI * f0 * 5 / (0.66 * 299792458d), 2 * Math.PI) * 180 / Math.PI;
                // The phase is compared to one decimal place.
                Assert.Equal(deg, double.Parse(p0[2], System.Globalization.CultureInfo.InvariantCulture), 1);
                Key(f, Keys.F2, 2);
                // Changing the range before loading shows that the loaded file, not the current
                // setting, decides what is plotted.
                Enter(f, "50");
                FileDialog(s1p);
                Key(f, 5);
                Assert.Equal("FromFile", Get<DualFontButton>(f, "btn6").Text2);
                Assert.Equal(5, Peak(f, Get<double>(f, "meterResolutionFromFile")), 0);
                Pump(300);
                // After 300 ms of pumping, the file trace still peaks at 5 m, so live sweeps do
                // not replace data shown FromFile.
                Assert.Equal(5, Peak(f, Get<double>(f, "meterResolutionFromFile")), 0);
                // The stop label shows the 100 m span saved in the file, not the 50 typed before
                // loading.
                Assert.Equal("100.00m", Plot(f).StopFreqString);
            });
            File.Delete(s1p);
        }

        [Fact]
        public void TraceWithAnEmptySiteAndABlankLastLineLoadsBackUnderACommaDecimalCulture()
        {
            Directory.CreateDirectory(Tmp);
            string s1p = Path.Combine(Tmp, "e" + Environment.TickCount + ".s1p");
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // de-DE writes decimals with a comma. Loading must still read the saved file, and the
            // original culture is restored in finally.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                Run<Form>(5, f => {
                    Wait(() => Math.Abs(Peak(f, Res(f)) - 5) < 0.5);
                    Key(f, Keys.F6, 2, 5);
                    // An empty entry leaves the site blank, which the file records as "!Site: "
                    // with nothing after it.
                    Enter(f, "");
                    FileDialog(s1p);
                    Key(f, 2);
                    Assert.Contains("!Site: ", File.ReadAllLines(s1p));
                    // An extra blank line at the end must not break loading.
                    File.AppendAllText(s1p, Environment.NewLine);
                    Key(f, Keys.F2);
                    FileDialog(s1p);
                    Key(f, 5);
                    Assert.Equal("FromFile", Get<DualFontButton>(f, "btn6").Text2);
                    Assert.Equal(5, Peak(f, Get<double>(f, "meterResolutionFromFile")), 0);
                });
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
                File.Delete(s1p);
            }
        }

        [Fact]
        public void MarkersReadDistancesMaxFindsTheCableEndDeltaAndLayouts()
        {
            Run<Form>(5, f => {
                Wait(() => Math.Abs(Peak(f, Res(f)) - 5) < 0.5);
                Key(f, Keys.F8, 1, 2);
                Enter(f, "20m");
                Assert.Equal("20.00m", Get<TextBox>(f, "txtParamEdit").Text);
                Enter(f, "500m");
                // A marker distance beyond the 100 m range is clamped to 100.00m.
                Assert.Equal("100.00m", Get<TextBox>(f, "txtParamEdit").Text);
                Key(f, 5, 2, 2);
                Assert.Equal("Max", Get<DualFontButton>(f, "btn2").Text2);
                Marker mk2 = Get<Marker[,]>(f, "markers")[0, 1];
                // The Max search moves this marker onto the cable end. DisplayString can be null
                // until the marker is first drawn.
                Wait(() => mk2.DisplayString != null && mk2.DisplayString.Contains(" 5.00m"));
                Key(f, 1);
                // Delta mode adds "D:" to the same marker's text.
                Wait(() => mk2.DisplayString.Contains("D:"));
                Key(f, 6, 6, 6, 1, 4);
                Assert.Equal(EVRIVEX_FastPlotterControl.MarkerLayouts.OneColumnBottomRight, Plot(f).MarkerLayout);
            });
        }

        [Fact]
        public void TraceHideShowScaleAutoscaleAndServiceS11View()
        {
            Run<Form>(5, f => {
                Wait(() => Math.Abs(Peak(f, Res(f)) - 5) < 0.5);
                Key(f, Keys.F5, 3);
                Enter(f, "-10");
                Assert.Equal(-10, Plot(f).RefLevel[0]);
                double max = Plot(f).YdataList[0].Max(c => c.Real);
                Key(f, 4);
                // Autoscale sets the reference level to the trace maximum, to within one decimal.
                Assert.Equal(max, Plot(f).RefLevel[0], 1);
                Key(f, 5);
                // The scale reset gives reference level 0, position 10 and 10 per division.
                Assert.Equal(new[] { 0.0, 10, 10 }, new[] { Plot(f).RefLevel[0], Plot(f).RefPosition[0], Plot(f).PointPerDiv[0] });
                Key(f, 3);                                     // per division, as the key and the plot
                Assert.Equal("10.0", Get<TextBox>(f, "txtParamEdit").Text);
                Key(f, 6, 5, 2);
                Assert.True(Get<Label>(f, "lblService").Visible);
                // The first point is 1 MHz, where the loss is 0.1 dB/m * 5 m * sqrt(0.01) = 0.05
                // dB each way. So S11 = 20*log10(0.5) - 0.1 = about -6.12 dB, the raw reflection
                // rather than its distance transform.
                Wait(() => Math.Abs(Plot(f).YdataList[0][0].Real - 20 * Math.Log10(0.5 * Math.Pow(10, -0.1 * 0.1 * 5 / 10))) < 0.05);
                Assert.Equal("SCALE", Get<Label>(f, "labelMM").Text);
                Key(f, 6, 6);
                Assert.Equal("TRACE", Get<Label>(f, "labelMM").Text);
                Key(f, 6);
                Assert.Equal(TraceState.OFF, Plot(f).TraceStatusVector[0]);
                Key(f, 6);
                Assert.Equal(TraceState.ON, Plot(f).TraceStatusVector[0]);
            });
        }

        [Fact]
        public void CalibrationS11OpenShortLoadDoneAndReset()
        {
            Run<Form>(5, f => {
                Key(f, Keys.F7, 5, 1);
                Assert.Equal("", Get<DualFontButton>(f, "btn5").Text1);
                for (int i = 1; i <= 3; i++)
                {
                    // The handler is called without pumping messages, so the label is still
                    // visible when checked right after. The calibration thread hides it later
                    // through the UI. Each of the three steps must finish before the next starts.
                    Call(f, "btn" + i + "_Click", f, EventArgs.Empty);   // unpumped: the thread hides the label through the UI
                    Assert.True(Get<Label>(f, "lblCalibration").Visible);
                    Wait(() => !Get<Label>(f, "lblCalibration").Visible && !Get<bool>(f, "UICalibMode"));
                }
                Assert.Equal("Done", Get<DualFontButton>(f, "btn5").Text1);
                Key(f, 5);
                // Applying the finished calibration marks S11 as calibrated.
                Assert.Equal(CalibrationStatus.Cal, Plot(f).CalStatusS11);
                Assert.Equal("SETUP", Get<Label>(f, "labelMM").Text);
                // The form must clear StartCalFlagS11 before the reset keys are pressed.
                Wait(() => !Get<bool>(f, "StartCalFlagS11"));
                Key(f, 5, 1, 4);
                Assert.Equal(CalibrationStatus.Uncal, Plot(f).CalStatusS11);
                Assert.Equal("", Get<DualFontButton>(f, "btn5").Text1);
                // FACTORY CAL is reached only with ServiceMode set, so the field is written
                // directly.
                Set(f, "ServiceMode", true);
                Key(f, 6, 3);
                Assert.Equal("FACTORY CAL", Get<Label>(f, "labelMM").Text);
                Key(f, 4);
                Assert.False(Plot(f).CalibrationS11Enabled);
            });
        }

        [Fact]
        public void CalibrationStartedOnTraceTwoWhileItIsOffShowsTraceTwoOnly()
        {
            Run<Form>(5, f => {
                Call(f, "btnTrace2_Click", f, EventArgs.Empty);
                Key(f, Keys.F7, 5, 1, 1);
                // Turning trace 2 on by its click handler and calibrating it leaves only trace 2
                // on.
                Assert.Equal(new[] { TraceState.OFF, TraceState.ON, TraceState.OFF, TraceState.OFF }, Plot(f).TraceStatusVector);
            });
        }

        [Fact]
        public void CalibrationSweepTableWithAPointOnTheDiscontinuityStartsAtTheFirstPoint()
        {
            Run<Form>(5, f => {
                Key(f, Keys.F2, 1, 1);
                // Velocity factor 0.626 and range 15.9 m give a step of 400*c*0.626/(2*15.9)/400,
                // about 5.9016 MHz. Starting at 1 MHz, point 254 is then 1 MHz + 254 * 5.9016 MHz,
                // about 1500 MHz.
                Enter(f, "0.626");
                Key(f, Keys.F2, 2);
                Enter(f, "15.9m");                              // point 254 lies on the stand-in's 1500 MHz
                Key(f, Keys.F7, 5, 1);
                Call(f, "btn1_Click", f, EventArgs.Empty);      // unpumped: calibration mode until the step ends
                uint[] table = (uint[])Call(f, "GenerateFreqTable");
                // The table splits the point at the 1500 MHz calibration discontinuity into
                // 1499999999 and 1500000000. That adds one entry, 402 instead of 401, and table[0]
                // stays the 1 MHz start.
                Assert.Equal(new uint[] { 1000000, 1499999999, 1500000000 }, new[] { table[0], table[254], table[255] });
                Assert.Equal(402, table.Length);
            });
        }

        [Fact]
        public void SetupPagesAndOutputPower()
        {
            Run<Form>(5, f => {
                Key(f, Keys.F7);
                Assert.Equal("Filter BW", Get<Label>(f, "lblParamName").Text);
                Key(f, Keys.Up);
                Assert.Equal("filter: 200Hz", Plot(f).FilterBwString);
                Key(f, 2, Keys.Up);
                Assert.Equal(801, Plot(f).FrequencyVector.Length);
                // The new trace length and a peak within 0.3 m confirm that a sweep with the new
                // point count was measured.
                Wait(() => Plot(f).YdataList[0].Length == 801 && Math.Abs(Peak(f, Res(f)) - 5) < 0.3);
                Key(f, 6);
                Enter(f, "3");
                Assert.Equal("3/1", Get<DualFontButton>(f, "btn1").Text2);
                Key(f, Keys.Up);
                Assert.Equal("4/1", Get<DualFontButton>(f, "btn1").Text2);
                Key(f, 6, 2);
                Assert.True(Get<PictureBox>(f, "pictureBoxKeyboard").Visible);
                Key(f, Keys.F4);
                Enter(f, "-10dBm");
                Assert.Equal("Pwr: -10dBm", Plot(f).PowerString);
                // The analyzer reports 0 dBm at 0 dB attenuation, so -10 dBm needs 0 - (-10) = 10
                // dB of attenuation.
                Assert.Equal(10, Get<IntParameter>(f, "OutputPowerAttenuation").UiVal);
            });
        }

        [Fact]
        public void SweepPointsTypedSpreadThePlotOverTheWholeRange()
        {
            Run<Form>(5, f => {
                Key(f, Keys.F7, 2);
                Enter(f, "801");
                Assert.Equal(801, Plot(f).FrequencyVector.Length);
                // The last frequency point falls exactly on FreqStop, so the typed count spans the
                // whole range.
                Assert.Equal(Plot(f).FreqStop, Plot(f).FrequencyVector[800]);
            });
        }

        [Fact]
        public void FilePresetSaveAndLoadAndPngScreenshot()
        {
            Directory.CreateDirectory(Tmp);
            string png = Path.Combine(Tmp, "g" + Environment.TickCount + ".png");
            string name = "Preset_T" + Environment.TickCount;
            Run<Form>(5, f => {
                Key(f, Keys.F2, 2);
                Enter(f, "30");
                Key(f, Keys.F6, 1);
                // The preset name includes TickCount so runs do not collide. The form saves the
                // preset to Folder/Presets as name.xml, which is removed at the end.
                Answer(null, d => { Get<TextBox>(d, "txtName").Text = name; Get<Button>(d, "btnOk").PerformClick(); });
                Key(f, 2, Keys.F2, 2);
                Enter(f, "70");
                Key(f, Keys.F6, 1);
                // Loading the preset after changing the range to 70 must bring back 30.
                Answer(null, d => { ListBox l = Get<ListBox>(d, "lstPresets"); l.SelectedItem = name + ".xml"; Get<Button>(d, "btnOk").PerformClick(); });
                Key(f, 1);
                Assert.Equal(30, Get<DoubleParameter>(f, "Range").UiVal);
                Assert.Equal("30.00m", Plot(f).StopFreqString);
                Key(f, 6, 2);
                FileDialog(png);
                Key(f, 1);
                // The screenshot is rendered at 1024x768, and afterwards the plotter must return
                // to its 680x400 on-screen size.
                using (Bitmap b = new Bitmap(png)) Assert.Equal(new Size(1024, 768), b.Size);
                Assert.Equal(new Size(680, 400), Plot(f).Size);
                bool told = false;
                Answer("MessageBoxForm", d => told = true);
                // Saving into a folder that does not exist must show MessageBoxForm and still
                // restore the plot size.
                Call(f, "GenerateGraphics", Path.Combine(Tmp, "none", "g.png"));   // no such folder
                Assert.True(told);
                Assert.Equal(new Size(680, 400), Plot(f).Size);
            });
            File.Delete(Path.Combine(Folder, "Presets", name + ".xml"));
            Directory.Delete(Tmp, true);
        }

        // File > Report: what the report the form shows lists (labels, plot image or none, columns, marker rows)
        static string[] Report(Form f)
        {
            string[] shown = null;
            // The answer handler is registered before the keys that open the report. It copies
            // what the dialog shows and closes it, and shown stays null if no report appears.
            Answer("ReportViewerFormDTF", d => {
                Control panel = Get<Control>(d, "panelReport");
                ListView lv = Get<ListView>(d, "lvMarkers");
                shown = panel.Controls.OfType<Label>().Select(l => l.Text)
                    .Concat(panel.Controls.OfType<PictureBox>().Select(p => p.Image == null ? "no image" : "image"))
                    .Concat(lv.Columns.Cast<ColumnHeader>().Select(c => c.Text))
                    .Concat(lv.Items.Cast<ListViewItem>().Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(x => x.Text))))
                    .ToArray();
                d.Close();
            });
            Key(f, Keys.F6, 2, 3);
            // Making the report also writes g00.png into Folder.
            Assert.True(File.Exists(Path.Combine(FormDriver.Folder, "g00.png")));
            return shown;
        }

        [Fact]
        public void ReportListsOperatorSiteTheTraceAndEachMarkerOnOrAnEmptyTable()
        {
            Run<Form>(5, f => {
                Wait(() => Math.Abs(Peak(f, Res(f)) - 5) < 0.5);
                Key(f, Keys.F6, 2, 4);
                Enter(f, "Ann");
                Key(f, 5);
                Enter(f, "Tower 7");
                string[] shown = Report(f);
                // The first label and the third of the following ones are skipped, so only the
                // title, a blank label, operator and site are compared.
                Assert.Equal(new[] { "REPORT Distance To Fault", "", "Operator: Ann", "Site: Tower 7" }, shown.Skip(1).Where((x, i) => i != 2).Take(4));
                Assert.StartsWith("Trace 1: S11", shown[6]);
                // With no marker on, the list holds only the two picture entries and the five
                // column headers: seven entries after the trace line.
                Assert.Equal(new[] { "no image", "image", "Trace", "Marker", "Frequency", "Distance", "Value" }, shown.Skip(7));
                Key(f, Keys.F8, 1, 2);
                Enter(f, "5m");
                shown = Report(f);
                // Sixteen entries means the 14 fixed entries plus one row for each of the two
                // markers on.
                Assert.Equal(16, shown.Length);
                Assert.StartsWith("Trace 1|Mk1|", shown[14]);
                // The value must be signed with two decimals.
                Assert.Matches(@"^Trace 1\|Mk2\|[^|]+\|5\.00m\|[-+]\d+\.\d\d", shown[15]);
            });
        }

        [Fact]
        public void ModeKeysSwitchToVnaAndPmAndRefuseOptionsNotInstalled()
        {
            int id = -1;
            // The mode keys pressed first leave the form open. Only the final key closes it with
            // OK and mode 0.
            Assert.Equal(DialogResult.OK, Run<Form>(5, f => { Key(f, Keys.F1, 5, 6, 4); Assert.True(f.Visible); Key(f, 1); id = Get<int>(f, "NewInstrumentModeId"); }).DialogResult);
            Assert.Equal(0, id);
            Assert.Equal(DialogResult.OK, Run<Form>(5, f => { Key(f, Keys.F1, 3); id = Get<int>(f, "NewInstrumentModeId"); }).DialogResult);
            Assert.Equal(3, id);
            // Option1 is static in the analyzer library and would leak into later tests, so
            // finally sets it back to 0.
            PNA4500DllInterfaceClass.Option1 = 0x10;
            try { Run<Form>(5, f => { Key(f, Keys.F1, 5); id = Get<int>(f, "NewInstrumentModeId"); }); }
            finally { PNA4500DllInterfaceClass.Option1 = 0; }
            // With option bit 0x10 reported, the same soft key that was refused gives mode 2.
            Assert.Equal(2, id);
        }

        [Fact]
        public void ShortcutsAboutAndExit()
        {
            bool flag = false;
            string about = null;
            Run<Form>(5, f => {
                Key(f, Keys.F3, 2, Keys.PageUp);
                Assert.Equal("Range Step", Get<Label>(f, "lblParamName").Text);
                Get<TextBox>(f, "txtParamEdit").Text = "10";
                // With a Range Step of 10, one Down from the 100 m default range gives 90.
                Key(f, Keys.Control | Keys.K, Keys.PageUp);
                Assert.Equal("Range", Get<Label>(f, "lblParamName").Text);
                Key(f, Keys.Down);
                Assert.Equal(90, Get<DoubleParameter>(f, "Range").UiVal);
                Key(f, Keys.F5);
                Assert.Equal("TRACE", Get<Label>(f, "labelMM").Text);
                Key(f, Keys.F8);
                Assert.Equal("MARKER", Get<Label>(f, "labelMM").Text);
                Key(f, Keys.F7, 6, 6);
                Answer(null, d => { about = Get<Label>(d, "SerialNumberText").Text; d.Close(); });
                // F12 sets FlagCloseSoftware, which is read after the form has closed.
                Key(f, 1, Keys.F12);
                flag = Get<bool>(f, "FlagCloseSoftware");
            });
            Assert.True(flag);
            // The About dialog shows the serial number from the device-info reply.
            Assert.Contains("PNA4500-0001", about);
        }

        [Fact]
        public void SettingsSavedOnCloseAreLoadedOnTheNextStart()
        {
            Run<Form>(5, f => {
                Key(f, Keys.F2, 2);
                Enter(f, "42");
                // One Up on the window key gives Hamming, the entry after None.
                Key(f, 3, Keys.Up, Keys.F6, 2, 4);
                Enter(f, "Ann");
            });
            Run<Form>(5, f => {
                // The second Run starts a fresh form, which must read the range, window and
                // operator saved when the first one closed.
                Assert.Equal(42, Get<DoubleParameter>(f, "Range").UiVal);
                Assert.Equal("Hamming", Get<DualFontButton>(f, "btn3").Text2);
                Assert.Equal("Ann", Get<string>(f, "OperatorName"));
            }, true);
        }

        [Fact]
        public void UnreadableStatusDielectricAndKnobFilesAreSavedOnceAndTheFormComesUp()
        {
            string[] names = { "Srv01.xml", "Dieletric.xml", "Kn01.xml", "Kn00.xml" };
            // A folder with the name of each settings file makes reading and writing that file
            // fail.
            foreach (string n in names.Take(3)) { File.Delete(Path.Combine(Folder, n)); Directory.CreateDirectory(Path.Combine(Folder, n)); }
            try
            {
                // Three nested answers dismiss one message per failed save, one for each file made
                // unreadable.
                Answer(null, a => Answer(null, b => Answer(null, c => { })));   // one failed save each while loading
                Run<Form>(5, f => {
                    Assert.False(Get<bool>(f, "ServiceMode"));
                    Assert.True(Get<bool>(f, "UseHW"));
                    File.Delete(Path.Combine(Folder, names[3]));
                    Directory.CreateDirectory(Path.Combine(Folder, names[3]));
                    Answer(null, null);
                    // With Kn00.xml also turned into a folder, LoadUseKnobStatus must still return
                    // true.
                    Assert.True((bool)Call(f, "LoadUseKnobStatus", true));
                });
            }
            finally
            {
                // Only the folders the test created are removed, and no file is deleted here.
                foreach (string n in names) if (Directory.Exists(Path.Combine(Folder, n))) Directory.Delete(Path.Combine(Folder, n));
            }
        }

        [Fact]
        public void BatteryAndCpuStatusAreShown()
        {
            Run<Form>(5, f => {
                // The battery report gives 80 % with the on-battery bit set and the charging bit
                // clear. So the battery picture shows and the charge picture stays hidden.
                Wait(() => Get<Label>(f, "labelLevelBatt").Text == "80%" && Get<Label>(f, "lblCpu").Text.StartsWith("CPU: "));
                Assert.True(Get<PictureBox>(f, "pictureBatt").Visible);
                Assert.False(Get<PictureBox>(f, "pictureCharge").Visible);
            });
        }
    }
}
