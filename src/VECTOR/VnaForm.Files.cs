/*
 * Builds the FILE and SAVE soft-key menus and carries out what they start: PNG images of the plot,
 * Touchstone-style .s1p exports of the selected trace, a report shown in a ReportViewerForm, XML
 * presets and the main settings file. Each menu builder assigns CurrentMenu and SelectedMenu
 * before LoadMenu applies them, and each key handler gets the 1-based key number and either opens
 * another menu, runs a save, or starts a text edit whose accept callback stores the text. Settings
 * and presets share one reader and one writer, SwSettingsLoad and SwSettingsSave, which must use
 * the same keys. After a preset load, SwSettingsCheck and a fixed chain of recalculations run
 * before the plot is rebuilt. Small status files in the device folder go through ReadStatusFile,
 * which recreates them with a default when they can't be read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace VECTOR
{
    public partial class VnaForm
    {
        #region File menus
        /// <summary>
        /// Menu takes six pairs of strings, one pair per key from top to bottom, then six key
        /// handlers and ten more callbacks. Here only keys 1 to 3 have labels, and all six keys
        /// route to MenuUtilityButton. The parameter is not used.
        /// </summary>
        private void LoadMenuUtility(int SelectedParameter)
        {
            labelMM.Text = "FILE";
            DimmedButton(0);
            CurrentMenu = new Menu("Preset", "", "Save", "", "Load", ".s1p", "", "", "", "", "", "",
                MenuUtilityButton, MenuUtilityButton, MenuUtilityButton, MenuUtilityButton, MenuUtilityButton, MenuUtilityButton,
                Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull);
            SelectedMenu = MenuList.UTILITY;
            // LoadMenu applies CurrentMenu, so the menu must be assigned first. The edit box and
            // parameter label are then cleared so no value from the previous menu stays on screen.
            LoadMenu(CurrentMenu);
            ClearButtonUnderline();
            txtParamEdit.Text = "";
            lblParamName.Text = "";
            lblParamName.Focus();
        }

        /// <summary>
        /// Records the pressed key in SelectedButton, then branches on it. Keys 4 to 6 have no
        /// label and match no case, so they do nothing more. Always returns 0.
        /// </summary>
        private int MenuUtilityButton(int SelectedParameter)
        {
            SelectedButton = SelectedParameter;
            switch (SelectedParameter)
            {
                case 1: LoadMenuPreset(0); break;
                case 2: LoadMenuSave(0); break;
                case 3: VNA_LoadFile(); break;
            }
            return 0;
        }

        /// <summary>
        /// Keys 4 and 5 show the current OperatorName and Site as their second text, so this menu
        /// is rebuilt whenever either changes. Key 6 returns to FILE.
        /// </summary>
        private void LoadMenuSave(int SelectedParameter)
        {
            labelMM.Text = "SAVE";
            DimmedButton(0);
            CurrentMenu = new Menu("Print screen", "", "Trace", "", "Report", "", "Operator", OperatorName, "Site", Site, "- Back -", "",
                MenuSaveButton, MenuSaveButton, MenuSaveButton, MenuSaveButton, MenuSaveButton, MenuSaveButton,
                Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull);
            SelectedMenu = MenuList.SAVE;
            LoadMenu(CurrentMenu);
            ClearButtonUnderline();
            txtParamEdit.Text = "";
            lblParamName.Text = "";
            lblParamName.Focus();
        }

        /// <summary>
        /// Print screen and Trace open the on-screen keyboard before their file dialog; Report does
        /// not. Operator and Site start a parameter edit whose accept callback is SaveOperator or
        /// SaveSite, then open the keyboard.
        /// </summary>
        private int MenuSaveButton(int SelectedParameter)
        {
            SelectedButton = SelectedParameter;
            switch (SelectedParameter)
            {
                case 1:
                    StartOsk(true);
                    SaveGraphics();
                    break;
                case 2:
                    StartOsk(true);
                    SaveTrace();
                    break;
                case 3:
                    SaveReport();
                    break;
                case 4:
                    SetupParam("Operator", OperatorName, SaveOperator, Fnull, SelectedParameter);
                    StartOsk(true);
                    break;
                case 5:
                    SetupParam("Site", Site, SaveSite, Fnull, SelectedParameter);
                    StartOsk(true);
                    break;
                case 6:
                    LoadMenuUtility(0);
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Accept callback for the Operator edit. The numeric argument is ignored and the edit-box
        /// text is stored as it is, an empty string included. Reloading SAVE shows the new name on
        /// key 4 and clears the edit box.
        /// </summary>
        private int SaveOperator(double coeff)
        {
            OperatorName = txtParamEdit.Text;
            LoadMenuSave(0);
            return 0;
        }

        /// <summary>
        /// Same as SaveOperator, for Site on key 5.
        /// </summary>
        private int SaveSite(double coeff)
        {
            Site = txtParamEdit.Text;
            LoadMenuSave(0);
            return 0;
        }
        #endregion

        #region Saves
        /// <summary>
        /// Directory.CreateDirectory does nothing for a folder that already exists, so this can run
        /// on every start. It throws only when a path can't be created.
        /// </summary>
        private void CheckSavesDirectory()
        {
            Directory.CreateDirectory(DefaultPrintScreenDir);
            Directory.CreateDirectory(DefaultTraceDir);
            Directory.CreateDirectory(DefaultReportDir);
        }

        /// <summary>
        /// Returns the chosen full path, or null when the dialog is cancelled or closed; callers
        /// test for null before writing. If the remembered folder no longer exists, the dialog
        /// opens in the default print-screen folder, for traces too.
        /// </summary>
        private string AskSaveFile(string filter, string name, string dir)
        {
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.Filter = filter;
                dlg.FileName = name;
                dlg.InitialDirectory = Directory.Exists(dir) ? dir : DefaultPrintScreenDir;
                return dlg.ShowDialog() == DialogResult.OK ? dlg.FileName : null;
            }
        }

        /// <summary>
        /// On success the chosen file's folder becomes PrintScreenDir, so the next dialog opens
        /// there. A cancel leaves it unchanged and renders nothing. The 150 ms wait comes before
        /// rendering.
        /// </summary>
        private void SaveGraphics()
        {
            string picturePath = AskSaveFile("png files (*.png)|*.png", "graphics", PrintScreenDir);
            if (picturePath != null)
            {
                Thread.Sleep(150);
                GenerateGraphics(picturePath);
                PrintScreenDir = Path.GetDirectoryName(picturePath);
            }
        }

        // The plot in print colours at 1024x768, then the screen plot as it was
        private void GenerateGraphics(string ImgPath)
        {
            // Every plotter property changed below is captured first, the colours through
            // BackupColorInfo. The finally block restores them all and redraws, so the screen plot
            // gets back its size and style even when rendering or saving throws. A property added
            // to the print set-up needs a matching save and restore here.
            int borderTop = plotter1.BorderTop, width = plotter1.Width, height = plotter1.Height, labelBorder = plotter1.LabelBorder;
            bool refMk = plotter1.DisplayRefMarkers, legend = plotter1.DisplayTraceLegend, dateTime = plotter1.DisplayDateTime, rect = plotter1.DisplayBorderRectangle;
            PlotterColorInfo colors = BackupColorInfo(plotter1);

            try
            {
                // Print layout: a wider top border, and the legend, date and time, reference
                // markers and border rectangle forced on, whatever the screen shows.
                plotter1.BorderTop = 50;
                plotter1.Width = 1024;
                plotter1.Height = 768;
                plotter1.DisplayRefMarkers = true;
                plotter1.DisplayTraceLegend = true;
                plotter1.DisplayDateTime = true;
                plotter1.LabelBorder = 10;
                plotter1.DisplayBorderRectangle = true;
                SetPrintColors(plotter1);
                // RedrawGrid and Refresh repaint the control at 1024x768 before DrawToBitmap
                // copies it into a bitmap of that same size.
                plotter1.RedrawGrid();
                plotter1.Refresh();
                using (Bitmap bmp = new Bitmap(plotter1.Width, plotter1.Height))
                {
                    plotter1.DrawToBitmap(bmp, plotter1.ClientRectangle);
                    bmp.Save(ImgPath, System.Drawing.Imaging.ImageFormat.Png);
                }
            }
            catch (Exception ex)
            {
                // The error is shown and not rethrown. SaveReport therefore goes on to use
                // whatever file exists at the path.
                MessageBox.Show(ex.Message, "GenerateGraphics", MessageBoxButtons.OK);
            }
            finally
            {
                plotter1.BorderTop = borderTop;
                plotter1.Width = width;
                plotter1.Height = height;
                plotter1.DisplayRefMarkers = refMk;
                plotter1.DisplayTraceLegend = legend;
                plotter1.DisplayDateTime = dateTime;
                plotter1.LabelBorder = labelBorder;
                plotter1.DisplayBorderRectangle = rect;
                RestorePlotterColor(plotter1, colors);
                plotter1.RedrawGrid();
                plotter1.Refresh();
            }
        }

        /// <summary>
        /// Color is a struct, so the record holds copies, and later writes to the plotter's colour
        /// vectors don't change it. Only the first four entries of each vector are saved, the same
        /// four that SetPrintColors overwrites.
        /// </summary>
        private PlotterColorInfo BackupColorInfo(EVRIVEX_FastPlotterControl plotter)
        {
            PlotterColorInfo info = new PlotterColorInfo();
            info.BkgColor = plotter.BkgColor;
            info.GridColor = plotter.GridColor;
            info.RefLineColor = plotter.RefLineColor;
            info.DataDrawColor1 = plotter.DataDrawColorVector[0];
            info.DataDrawColor2 = plotter.DataDrawColorVector[1];
            info.DataDrawColor3 = plotter.DataDrawColorVector[2];
            info.DataDrawColor4 = plotter.DataDrawColorVector[3];
            info.RefDrawColor1 = plotter.RefDrawColorVector[0];
            info.RefDrawColor2 = plotter.RefDrawColorVector[1];
            info.RefDrawColor3 = plotter.RefDrawColorVector[2];
            info.RefDrawColor4 = plotter.RefDrawColorVector[3];
            info.NoteColor = plotter.NoteColor;
            return info;
        }

        /// <summary>
        /// Each reference colour is its data colour at half intensity, by integer division. Blue
        /// (0,0,255) gives (0,0,127), and Green (0,128,0) gives (0,64,0). FromArgb with three
        /// values makes the colour fully opaque.
        /// </summary>
        private void SetPrintColors(EVRIVEX_FastPlotterControl plotter)
        {
            plotter.BkgColor = Color.White;
            plotter.GridColor = Color.Gray;
            plotter.RefLineColor = Color.Gray;
            Color[] print = { Color.Blue, Color.Red, Color.Green, Color.Fuchsia };
            for (int i = 0; i < 4; i++)
            {
                plotter.DataDrawColorVector[i] = print[i];
                plotter.RefDrawColorVector[i] = Color.FromArgb(print[i].R / 2, print[i].G / 2, print[i].B / 2);
            }
            plotter.NoteColor = Color.Black;
        }

        /// <summary>
        /// Writes back exactly the fields BackupColorInfo read. The caller redraws afterwards.
        /// </summary>
        private void RestorePlotterColor(EVRIVEX_FastPlotterControl plotter, PlotterColorInfo info)
        {
            plotter.BkgColor = info.BkgColor;
            plotter.GridColor = info.GridColor;
            plotter.RefLineColor = info.RefLineColor;
            plotter.DataDrawColorVector[0] = info.DataDrawColor1;
            plotter.DataDrawColorVector[1] = info.DataDrawColor2;
            plotter.DataDrawColorVector[2] = info.DataDrawColor3;
            plotter.DataDrawColorVector[3] = info.DataDrawColor4;
            plotter.RefDrawColorVector[0] = info.RefDrawColor1;
            plotter.RefDrawColorVector[1] = info.RefDrawColor2;
            plotter.RefDrawColorVector[2] = info.RefDrawColor3;
            plotter.RefDrawColorVector[3] = info.RefDrawColor4;
            plotter.NoteColor = info.NoteColor;
        }

        // The selected trace's measure as .s1p: Hz, dB, degrees
        private void SaveTrace()
        {
            // TraceSelected is 1-based, so trace 1 is index 0. A trace that is OFF is refused with
            // a warning before any data is read.
            int t = TraceSelected - 1;
            if (TraceStateVector[t] == TraceState.OFF)
            {
                MessageBox.Show("Trace disabled", "Trace saving", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            try
            {
                // Waits in 25 ms steps until the measurement thread's busy flag clears. It then
                // raises this method's own flag while it takes references to the current
                // measurement and frequency arrays. The rows below are built from those
                // references.
                while (flagGlobalMeasBusy_VnaThread)
                    Thread.Sleep(25);
                flagGlobalMeasBusy_SaveTrace = true;
                float[] meas = GlobalMeasData;
                uint[] freqs = FreqTable;
                flagGlobalMeasBusy_SaveTrace = false;

                DateTime now = DateTime.Now;
                System.Text.StringBuilder st = new System.Text.StringBuilder();
                // Lines starting with "!" are comments in Touchstone files. The "#" option line
                // declares frequencies in Hz, S-parameters as dB and angle pairs, and a 50 ohm
                // reference.
                st.AppendLine("!" + DeviceInfoHw.Company + " ," + DeviceInfoHw.NameProduct + " ," + DeviceInfoHw.SerialNumber + " ,1.0.11");
                st.AppendLine("!Date: " + now.ToString("yyyy/MM/dd, HH:mm:ss", CultureInfo.InvariantCulture));
                st.AppendLine("!S1P File: " + TraceMeasVector[t] + ", " + TraceFormatVector[t]);
                st.AppendLine("!Operator: " + OperatorName);
                st.AppendLine("!Site: " + Site);
                st.AppendLine("# Hz  S  DB  R 50");
                // meas holds two floats per point: a value passed to ToLogMag, then a phase in
                // radians, so point i uses meas[2i] and meas[2i+1]. The loop stops at whichever
                // array runs out first; 201 frequencies with 400 values give 200 rows. Frequencies
                // are padded to ten digits (1000000 becomes 0001000000), and values use the
                // invariant "E" format, such as -1.234560E+001.
                for (int i = 0; i < freqs.Length && 2 * i + 1 < meas.Length; i++)
                {
                    st.AppendLine(freqs[i].ToString("D10") + "  " + ToLogMag(meas[2 * i]).ToString("E", CultureInfo.InvariantCulture) + "  " +
                                  RadianToDegree(meas[2 * i + 1]).ToString("E", CultureInfo.InvariantCulture) + " ");
                }

                // The text is built before the dialog opens, so a cancel simply drops it. The
                // suggested name joins "Trace", the trace number, the measure and the format,
                // separated by dashes.
                string fileName = AskSaveFile("s1p files (*.s1p)|*.s1p", "Trace" + TraceSelected + "-" + TraceMeasVector[t] + "-" + TraceFormatVector[t], TraceDir);
                if (fileName != null)
                {
                    File.WriteAllText(fileName, st.ToString());
                    TraceDir = Path.GetDirectoryName(fileName);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "SaveTrace", MessageBoxButtons.OK);
            }
        }

        private void SaveReport()
        {
            string ImgPath = Path.Combine(DeviceInfoHw.FolderPath, "g00.png");
            GenerateGraphics(ImgPath);
            string logoImgPath = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "logo.jpg");
            ReportParam rp = new ReportParam(DeviceInfoHw.NameProduct + "  Report Ver 1.00", @"file:///" + logoImgPath, "REPORT", "",
                DateTime.Now.ToLongDateString(), @"file:///" + ImgPath,
                TraceStateVector[0] == TraceState.ON, TraceStateVector[1] == TraceState.ON,
                TraceStateVector[2] == TraceState.ON, TraceStateVector[3] == TraceState.ON,
                GetTraceDescriptionForReport(0), GetTraceDescriptionForReport(1), GetTraceDescriptionForReport(2), GetTraceDescriptionForReport(3));
            // The viewer is shown modally and disposed when it closes. The keyboard setting is
            // passed on to it.
            using (ReportViewerForm report = new ReportViewerForm(rp, GetTraceMkForReport(), EnableOnScreenKeyboard))
                report.ShowDialog();
        }

        /// <summary>
        /// Adds one MarkerReport for each enabled marker of each trace that is ON, in trace order
        /// and then marker order. The four booleans flag the owning trace, and labels count from 1,
        /// so x = 0 gives Mk1.
        /// </summary>
        private List<MarkerReport> GetTraceMkForReport()
        {
            List<MarkerReport> list = new List<MarkerReport>();
            for (int i = 0; i < TRACE_NUMBER; i++)
            {
                if (TraceStateVector[i] != TraceState.ON)
                    continue;
                for (int x = 0; x < MARKER_PER_TRACE; x++)
                {
                    Marker mk = markers[i, x];
                    if (mk.Enabled)
                    {
                        // Smith format uses the marker's DisplayString; other formats print the
                        // real part with AMPL_FORMAT_MARKER plus the unit. The abscissa format
                        // "##0.######" drops trailing zeros, so 12.500000 prints as 12.5.
                        string meas = TraceFormatVector[i] == TraceFormat.Smith ? mk.DisplayString :
                            mk.OrdinateValue.Real.ToString(AMPL_FORMAT_MARKER) + mk.OrdinateUnit;
                        list.Add(new MarkerReport(i == 0, i == 1, i == 2, i == 3, string.Format("Mk{0}", x + 1),
                            mk.AbscissaValue.ToString("##0.######") + mk.AbscissaUnit, meas));
                    }
                }
            }
            return list;
        }
        #endregion

        #region Presets
        private void CheckPresetDirectory()
        {
            // Like CheckSavesDirectory, this does nothing if the preset folder already exists.
            Directory.CreateDirectory(DefaultPresetDir);
        }

        /// <summary>
        /// Returns only the file names, not paths, of *.xml files directly in the preset folder;
        /// callers combine them with DefaultPresetDir. EnumerateFiles throws if the folder is
        /// missing, so CheckPresetDirectory must have run.
        /// </summary>
        private List<string> GetPresetFileList()
        {
            List<string> list = new List<string>();
            foreach (FileInfo fileInfo in new DirectoryInfo(DefaultPresetDir).EnumerateFiles("*.xml"))
                list.Add(fileInfo.Name);
            return list;
        }

        /// <summary>
        /// The dialog is centred on the form and disposed after either result. On OK the preset is
        /// loaded with SaveOnLoadException false, so a bad file only shows a message and nothing is
        /// rewritten. The steps that follow are ordered: values are range-checked first, then
        /// markers, centre and span, derived settings, trace keys, marker indexes and the grid are
        /// worked out from them. The plot is rebuilt, and SetMeasFlag is raised last.
        /// </summary>
        private void LoadPreset()
        {
            PresetLoadForm presetLoad = new PresetLoadForm(GetPresetFileList(), DefaultPresetDir);
            presetLoad.SetPosition(new Point(Width / 2 - presetLoad.Width / 2, Height / 2 - presetLoad.Height / 2));
            if (presetLoad.ShowDialog() == DialogResult.OK)
            {
                SwSettingsLoad(Path.Combine(DefaultPresetDir, presetLoad.SelectedPresetFname), false, true);
                SwSettingsCheck();
                ChkActiveMkFreq();
                AdjustCenterSpanFrequencies();
                SwSettingsAdjust();
                UpdateTraceButtonText();
                SetTraceBtns();
                UpdateMkFreqIdx();
                SetPlotGridType();
                InitPlot(true);
                SetMeasFlag = true;
            }
            presetLoad.Dispose();
        }

        /// <summary>
        /// The default name counts existing files that start with "Preset"; with three of them it
        /// suggests Preset_0003. The entered name gets ".xml" appended and goes through
        /// SwSettingsSave, the same writer used for the main settings file.
        /// </summary>
        private void SavePreset()
        {
            int count = GetPresetFileList().FindAll(f => f.StartsWith("Preset")).Count;
            PresetNameForm dlg = new PresetNameForm(DefaultPresetDir, string.Format("Preset_{0}", count.ToString("0000")));
            dlg.SetPosition(new Point(Width / 2 - dlg.Width / 2, Height / 2 - dlg.Height / 2));
            if (dlg.ShowDialog() == DialogResult.OK)
                SwSettingsSave(Path.Combine(DefaultPresetDir, dlg.PresetName + ".xml"));
            dlg.Dispose();
        }
        #endregion

        #region Settings
        /// <summary>
        /// Must run before a load with SaveOnLoadException true, because that fallback writes to
        /// the SettingFilePath set here.
        /// </summary>
        private void CheckSettingsDirectory()
        {
            Directory.CreateDirectory(DeviceInfoHw.FolderPath);
            SettingFilePath = Path.Combine(DeviceInfoHw.FolderPath, "Settings.xml");
        }

        private static int EncodeMkLayout(EVRIVEX_FastPlotterControl.MarkerLayouts MkLayout)
        {
            return (int)MkLayout;
        }

        /// <summary>
        /// An integer that MarkerLayouts doesn't define, for example from an edited file, falls
        /// back to TwoColumnsTop instead of becoming an undefined enum value.
        /// </summary>
        private static EVRIVEX_FastPlotterControl.MarkerLayouts DecodeMkLayout(int MkLayout)
        {
            return Enum.IsDefined(typeof(EVRIVEX_FastPlotterControl.MarkerLayouts), MkLayout) ?
                (EVRIVEX_FastPlotterControl.MarkerLayouts)MkLayout : EVRIVEX_FastPlotterControl.MarkerLayouts.TwoColumnsTop;
        }

        /// <summary>
        /// Reads each key in turn and assigns it straight into the form's state. If any step
        /// throws, reading stops there and the values already assigned stay. With
        /// SaveOnLoadException true, the current state is written to SettingFilePath, not FilePath,
        /// and read back once with the flag false, so the retry can't recurse again. Nothing is
        /// range-checked here; SwSettingsCheck does that.
        /// </summary>
        private void SwSettingsLoad(string FilePath, bool SaveOnLoadException, bool LoadPresetFlg)
        {
            try
            {
                Xmlconfig pConfig = new Xmlconfig(FilePath, false);
                ConfigSetting vna = pConfig.Settings["VNA"];

                TraceSelected = vna["TRACE"]["ACTIVETRACE"].intValue;
                StartFrequency.LoadFromString(vna["FREQ"]["START"].Value);
                StopFrequency.LoadFromString(vna["FREQ"]["STOP"].Value);
                CenterFrequency.LoadIncrStepFromString(vna["FREQ"]["CENTER"].Value);
                FrequencySpan.LoadIncrStepFromString(vna["FREQ"]["SPAN"].Value);
                FreqMode = vna["FREQ"]["FREQMODE"].intValue;

                for (int i = 0; i < TRACE_NUMBER; i++)
                {
                    ConfigSetting trace = vna["TRACE"][string.Format("TRACE{0}", i + 1)];
                    TraceStateVector[i] = trace["STATE"].boolValue ? TraceState.ON : TraceState.OFF;
                    TraceMeasVector[i] = GetTraceMeasure(trace["MEASURENB"].intValue);
                    TraceFormatVector[i] = GetTraceFormat(trace["FORMATNB"].intValue);
                    // Each trace keeps one reference level, position and scale index per format j,
                    // under keys such as REFLEVEL0, POSITION0 and SCALEIDX0, so each format has
                    // its own scale.
                    for (int j = 0; j < TRACE_FORMAT_NUMBER; j++)
                    {
                        RefLevel[j, i].UiVal = Convert.ToDouble(trace["REFLEVEL" + j].floatValue);
                        RefPosition[j, i].UiVal = Convert.ToDouble(trace["POSITION" + j].floatValue);
                        PointPerDivIdx[j, i].UiVal = trace["SCALEIDX" + j].intValue;
                    }
                    TraceDisplayModeVector[i] = GetTraceDisplayMode(trace["DISPLAYMODE"].intValue);
                    // A trace that shows a stored reference curve needs REFDATA. If that text
                    // gives no curve (null), the trace falls back to plain data display.
                    if (TraceDisplayModeVector[i] != TraceDisplayMode.Data)
                    {
                        plotter1.YrefList[i] = LoadRefCurveFromString(trace["REFDATA"].Value);
                        if (plotter1.YrefList[i] == null)
                            TraceDisplayModeVector[i] = TraceDisplayMode.Data;
                    }
                }

                ConfigSetting setup = vna["SETUP"];
                BwFilterIdx.UiVal = setup["BANDWIDTHINDEX"].intValue;
                SweepPointN.UiVal = setup["SWEEPPOINTS"].intValue;
                // The point count is looked up and the sweep time is recalculated only after
                // MEASTIME is read, so the recalculation uses the loaded values.
                SearchInPointNumberArray(SweepPointN.UiVal);
                MeasPointTime.UiVal = setup["MEASTIME"].intValue;
                ReCalcSweepTime();
                for (int i = 0; i < TRACE_NUMBER; i++)
                    for (int j = 0; j < MARKER_PER_TRACE; j++)
                        LoadMkStatusFromString(setup[string.Format("MK{0}{1}", i, j)].Value, i, j);
                CoupledMarkers.UiVal = setup["COUPLEDMK"].intValue;
                UIRefreshTime.UiVal = setup["REFRESHTIME"].intValue;

                UserCalS11.StartFreq = Convert.ToDouble(setup["CALS11FREQSTART"].floatValue);
                UserCalS11.StopFreq = Convert.ToDouble(setup["CALS11FREQSTOP"].floatValue);
                UserCalS11.PointNumber = setup["CALS11POINT"].intValue;
                UserCalS21.StartFreq = Convert.ToDouble(setup["CALS21FREQSTART"].floatValue);
                UserCalS21.StopFreq = Convert.ToDouble(setup["CALS21FREQSTOP"].floatValue);
                UserCalS21.PointNumber = setup["CALS21POINT"].intValue;
                // Calibration ranges are restored, but the S11 and S21 status is forced to Uncal,
                // so loading never marks the plot as calibrated.
                plotter1.CalStatusS11 = CalibrationStatus.Uncal;
                plotter1.CalStatusS21 = CalibrationStatus.Uncal;

                plotter1.MarkerLayout = DecodeMkLayout(setup["MKLAYOUT"].intValue);
                PrintScreenDir = setup["PRINTSCREENDIR"].Value;
                TraceDir = setup["TRACEDIR"].Value;
                ReportDir = setup["REPORTDIR"].Value;

                StepKnobRatio.LoadFromString(vna["FREQ"]["STEPKNOBRATIO"].Value);
                OutputPower.LoadFromString(vna["FREQ"]["POWERLEVEL"].Value);
                // Attenuation is not stored; it is the output power at 0 dB attenuation minus the
                // chosen power. For example, 5 and -5 give 10.
                OutputPowerAttenuation.UiVal = OutputPowerAtAttenuation0dB - OutputPower.UiVal;

                // Only the exact text "on" enables the on-screen keyboard, and the keyboard icon's
                // visibility follows it.
                EnableOnScreenKeyboard = setup["SCREENKEYBOARD"].Value == "on";
                pictureBoxKeyboard.Visible = EnableOnScreenKeyboard;
                OperatorName = setup["OPERATOR"].Value;
                Site = setup["SITE"].Value;
            }
            catch (Exception ex)
            {
                if (SaveOnLoadException)
                {
                    SwSettingsSave(SettingFilePath);
                    SwSettingsLoad(SettingFilePath, false, LoadPresetFlg);
                }
                else
                    MessageBox.Show(ex.Message, "SwSettingsLoad", MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Writes the same keys SwSettingsLoad reads. Doubles are narrowed to float, so stored
        /// values round to about seven significant digits. Errors are shown, not rethrown.
        /// </summary>
        private void SwSettingsSave(string FilePath)
        {
            try
            {
                Xmlconfig pConfig = new Xmlconfig(FilePath, true);
                ConfigSetting vna = pConfig.Settings["VNA"];

                vna["TRACE"]["ACTIVETRACE"].intValue = TraceSelected;
                vna["FREQ"]["START"].Value = StartFrequency.GetSettingsString();
                vna["FREQ"]["STOP"].Value = StopFrequency.GetSettingsString();
                vna["FREQ"]["CENTER"].Value = CenterFrequency.GetSettingsString();
                vna["FREQ"]["SPAN"].Value = FrequencySpan.GetSettingsString();
                vna["FREQ"]["FREQMODE"].intValue = FreqMode;

                for (int i = 0; i < TRACE_NUMBER; i++)
                {
                    ConfigSetting trace = vna["TRACE"][string.Format("TRACE{0}", i + 1)];
                    trace["STATE"].boolValue = TraceStateVector[i] == TraceState.ON;
                    trace["MEASURENB"].intValue = GetMeasureNumber(TraceMeasVector[i]);
                    trace["FORMATNB"].intValue = GetFormatNumber(TraceFormatVector[i]);
                    for (int j = 0; j < TRACE_FORMAT_NUMBER; j++)
                    {
                        trace["REFLEVEL" + j].floatValue = (float)RefLevel[j, i].UiVal;
                        trace["POSITION" + j].floatValue = (float)RefPosition[j, i].UiVal;
                        trace["SCALEIDX" + j].intValue = PointPerDivIdx[j, i].UiVal;
                    }
                    trace["DISPLAYMODE"].intValue = (int)TraceDisplayModeVector[i];
                    // REFDATA is written for every trace, whatever its display mode.
                    trace["REFDATA"].Value = GenerateRefCurveString(i);
                }

                ConfigSetting setup = vna["SETUP"];
                setup["BANDWIDTHINDEX"].intValue = BwFilterIdx.UiVal;
                setup["SWEEPPOINTS"].intValue = SweepPointN.UiVal;
                setup["MEASTIME"].intValue = MeasPointTime.UiVal;
                for (int i = 0; i < TRACE_NUMBER; i++)
                    for (int j = 0; j < MARKER_PER_TRACE; j++)
                        setup[string.Format("MK{0}{1}", i, j)].Value = GenerateMkStatusString(i, j);
                setup["COUPLEDMK"].intValue = CoupledMarkers.UiVal;
                setup["REFRESHTIME"].intValue = UIRefreshTime.UiVal;
                setup["CALS11FREQSTART"].floatValue = (float)UserCalS11.StartFreq;
                setup["CALS11FREQSTOP"].floatValue = (float)UserCalS11.StopFreq;
                setup["CALS11POINT"].intValue = UserCalS11.PointNumber;
                setup["CALS21FREQSTART"].floatValue = (float)UserCalS21.StartFreq;
                setup["CALS21FREQSTOP"].floatValue = (float)UserCalS21.StopFreq;
                setup["CALS21POINT"].intValue = UserCalS21.PointNumber;
                setup["MKLAYOUT"].intValue = EncodeMkLayout(plotter1.MarkerLayout);
                setup["PRINTSCREENDIR"].Value = PrintScreenDir;
                setup["TRACEDIR"].Value = TraceDir;
                setup["REPORTDIR"].Value = ReportDir;
                // STEPKNOBRATIO and POWERLEVEL go in the FREQ section even though they are written
                // among the SETUP keys. The loader reads them from FREQ as well.
                vna["FREQ"]["STEPKNOBRATIO"].Value = StepKnobRatio.GetSettingsString();
                vna["FREQ"]["POWERLEVEL"].Value = OutputPower.GetSettingsString();
                setup["SCREENKEYBOARD"].Value = EnableOnScreenKeyboard ? "on" : "off";
                setup["OPERATOR"].Value = OperatorName;
                setup["SITE"].Value = Site;

                // An exception at any earlier line skips this Save call.
                pConfig.Save(FilePath);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "SwSettingsSave", MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Resets out-of-range values to their defaults. Start and stop are checked one by one,
        /// then as a pair: start 3e9 with stop 1e9, both in range, resets both to defaults instead
        /// of swapping them. The filter index must index FilterBwPreset, and each trace is checked
        /// by CheckTraces.
        /// </summary>
        private void SwSettingsCheck()
        {
            if ((TraceSelected <= 0) || (TraceSelected > TRACE_NUMBER))
                TraceSelected = 1;
            if ((StartFrequency.UiVal < MinFreq) || (StartFrequency.UiVal > MaxFreq))
                StartFrequency.UiVal = StartFrequencyDefault;
            if ((StopFrequency.UiVal < MinFreq) || (StopFrequency.UiVal > MaxFreq))
                StopFrequency.UiVal = StopFrequencyDefault;
            if (StartFrequency.UiVal >= StopFrequency.UiVal)
            {
                StartFrequency.UiVal = StartFrequencyDefault;
                StopFrequency.UiVal = StopFrequencyDefault;
            }
            for (int i = 0; i < TRACE_NUMBER; i++)
                CheckTraces(i);
            if ((BwFilterIdx.UiVal < 0) || (BwFilterIdx.UiVal >= FilterBwPreset.Length))
                BwFilterIdx.UiVal = BwFilterIdxDefault;
            if ((SweepPointN.UiVal < SweepPointNMin) || (SweepPointN.UiVal > SweepPointNMax))
                SweepPointN.UiVal = SweepPointNDefault;
        }

        // Kn00.xml / Kn01.xml / Srv01.xml in the device folder, created with their default when missing
        private string ReadStatusFile(string name, string key, string defaultValue)
        {
            // If reading fails for any reason, the file is recreated holding only this key with
            // the default. If that write fails too, the error is shown. Either way the caller gets
            // defaultValue, so a string is always returned.
            string path = Path.Combine(DeviceInfoHw.FolderPath, name);
            try
            {
                return new Xmlconfig(path, false).Settings[key].Value;
            }
            catch (Exception)
            {
                try
                {
                    Xmlconfig pConfig = new Xmlconfig(path, true);
                    pConfig.Settings[key].Value = defaultValue;
                    pConfig.Save(path);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(string.Format("Save {0} error:\n{1}", name, ex.Message));
                }
                return defaultValue;
            }
        }

        private bool LoadUseKnobStatus()
        {
            // A missing or unreadable Kn00.xml counts as "1", so knob use is on by default; any
            // other stored text turns it off.
            return ReadStatusFile("Kn00.xml", "USEKNOB", "1") == "1";
        }

        private bool LoadUseHwStatus()
        {
            // Same rule as the knob status: the default "1" gives true, and any other stored text
            // gives false.
            return ReadStatusFile("Kn01.xml", "USEHW", "1") == "1";
        }

        private bool LoadServiceStatus()
        {
            // Returns true only when the stored ServiceStatus equals this fixed string exactly.
            // The default "None", written when the file is missing, gives false.
            return ReadStatusFile("Srv01.xml", "ServiceStatus", "None") == "<SERVICE_PASSWORD>";
        }
        #endregion
    }
}
