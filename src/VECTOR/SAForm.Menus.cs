/*
 * Builds the soft-key menus of the spectrum analyzer form (frequency, level, file, CW debug) plus
 * marker search and autoscale helpers. Each LoadMenu method sets the title, makes a Menu binding
 * the six keys and the knob and up/down slots to handlers, stores it in CurrentMenu and
 * SelectedMenu, then marks the key in use. Key handlers swap CurrentMenu's EnterFunction and
 * KnobFunction so Enter and the knob act on the field being edited. Frequency setters share
 * ReadFreqParam and end in FreqChanged, which rebuilds the plot and reloads the menu.
 */
using System;
using System.Windows.Forms;

namespace VECTOR
{
    public partial class SAForm
    {
        private const double Mega = 1e6;
        private const int TraceCount = 4;

        /// <summary>
        /// SelectedMenu holds one of these to name the menu on screen.
        /// </summary>
        enum MenuList { MODE, FREQ, POWER, TRACE, SCALE, FORMAT, MEASURE, UTILITY, SETUP, SETUP2, MEASSETUPS, CAL, MARKER_MAIN, MARKER_NORMAL_1, MARKER_NORMAL_2, MARKER_SEARCH, CW_DBG }
        /// <summary>
        /// NI_VNA, NI_SA, PrireRen_PM and DTF carry the numbers 0, 2, 3 and 5 that
        /// Program.CreateForm maps to forms.
        /// </summary>
        enum VnaMode { NI_VNA = 0, ARP = 1, NI_SA = 2, PrireRen_PM = 3, GPSMap = 4, DTF = 5 }

        private delegate void PlotDel();
        private delegate void ReloadMenuDel(int val);

        private static double RadianToDegree(float angle)
        {
            // E.g. pi/2 gives 90.
            return angle * (180d / Math.PI);
        }

        private static double ToLogMag(float LinMag)
        {
            // Amplitude ratio to dB: 0.1 gives -20, and 0 gives negative infinity from Math.Log10.
            return 20 * Math.Log10(LinMag);
        }

        private void OpenAbout()
        {
            AboutForm form = new AboutForm("1.0.11", DeviceInfoHw.Company, DeviceInfoHw.NameProduct, DeviceInfoHw.SerialNumber, DeviceInfoHw.option1, DeviceInfoHw.option2);
            form.ShowDialog();
        }

        #region FREQUENCY
        void LoadMenuFreq(int SelectedParameter)
        {
            labelMM.Text = "FREQUENCY";

            DimmedButton(0);
            // Keys 1 to 5 all go to MenuFreqButton, which tells them apart by number; key 6 is
            // blank.
            CurrentMenu = new Menu("Start", StartFrequency.UiVal.ToString(FREQ_FORMAT_MARKER) + "MHz", "Stop", StopFrequency.UiVal.ToString(FREQ_FORMAT_MARKER) + "MHz",
                "Center", CenterFrequency.UiVal.ToString(FREQ_FORMAT_MARKER) + "MHz", "Span", FrequencySpan.UiVal.ToString(FREQ_FORMAT_MARKER) + "MHz",
                "Default", "", "", "",
                MenuFreqButton, MenuFreqButton, MenuFreqButton, MenuFreqButton, MenuFreqButton, Fnull,
                Fnull, Fnull,
                Fnull, Fnull, Fnull, FreqParamUp, FreqParamDown, Fnull, Fnull, Fnull);
            SelectedMenu = MenuList.FREQ;
            LoadMenu(CurrentMenu);

            // Prepares the edit field for the requested key; with 5 this resets defaults, and
            // FreqChanged(1) reloads the menu with key 1, so the nesting stops there.
            MenuFreqButton(SelectedParameter);
        }

        int MenuFreqButton(int SelectedParameter)
        {
            SelectedButton = SelectedParameter;
            ActiveControl = txtParamEdit;
            switch (SelectedParameter)
            {
                // Each field key points Enter and the knob at that field's setter; they stay bound
                // until another key changes them.
                case 1:
                    lblParamName.Text = "Start Freq.";
                    txtParamEdit.Text = string.Format("{0}MHz", StartFrequency.UiVal.ToString(FREQ_FORMAT));
                    CurrentMenu.EnterFunction = SetFreqStart;
                    CurrentMenu.KnobFunction = SetFreqStartIncr;
                    break;
                case 2:
                    lblParamName.Text = "Stop Freq.";
                    txtParamEdit.Text = string.Format("{0}MHz", StopFrequency.UiVal.ToString(FREQ_FORMAT));
                    CurrentMenu.EnterFunction = SetFreqStop;
                    CurrentMenu.KnobFunction = SetFreqStopIncr;
                    break;
                case 3:
                    lblParamName.Text = "Center Freq.";
                    txtParamEdit.Text = string.Format("{0}MHz", CenterFrequency.UiVal.ToString(FREQ_FORMAT));
                    CurrentMenu.EnterFunction = SetFreqCenter;
                    CurrentMenu.KnobFunction = SetCenterFreqIncr;
                    break;
                case 4:
                    lblParamName.Text = "Freq. Span";
                    txtParamEdit.Text = string.Format("{0}MHz", FrequencySpan.UiVal.ToString(FREQ_FORMAT));
                    CurrentMenu.EnterFunction = SetFreqSpan;
                    CurrentMenu.KnobFunction = SetFreqSpanIncr;
                    break;
                case 5:
                    // Returns before the underline below, since FreqChanged has already reloaded
                    // the menu.
                    SetFrequenciesDefaultValue();
                    FreqMode = 0;
                    FreqChanged(1);
                    return 0;
            }
            SetButtonUnderline(SelectedParameter);
            // Selects all only when nothing is selected, so the first keypress replaces the shown
            // value.
            if (txtParamEdit.SelectionLength == 0)
            {
                txtParamEdit.SelectAll();
            }
            return 0;
        }

        private int FreqParamUp(double coeff)
        {
            // coeff is ignored; each press is one knob step on the field chosen in MenuFreqButton.
            return CurrentMenu.KnobFunction(IncrDirection.Up, 1);
        }

        private int FreqParamDown(double coeff)
        {
            return CurrentMenu.KnobFunction(IncrDirection.Down, 1);
        }

        // the typed value in MHz times the unit key's factor; NaN when the text holds no number
        private double ReadFreqParam(double coeff)
        {
            string str;
            double num;
            if (!ExtractNumFromString(txtParamEdit.Text, out str) || !double.TryParse(str.Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out num))
                return double.NaN;
            // Rounded to six decimals; e.g. extracted text 12,5 becomes 12.5, and coeff 1000 gives
            // 12500.
            return Math.Round(num * coeff, 6);
        }

        private int SetFreqStart(double coeff)
        {
            // A NaN leaves every value untouched, yet FreqChanged still reloads the menu and puts
            // the stored value back in the edit field.
            double num = ReadFreqParam(coeff);
            if (!double.IsNaN(num))
            {
                StartFrequency.UiVal = num;
                // Start and stop edits check the edited edge, derive center and span, and set
                // FreqMode 0; center and span edits set FreqMode 1.
                CheckStartFrequency();
                AdjustCenterSpanFrequencies();
                FreqMode = 0;
            }
            return FreqChanged(1);
        }

        private int SetFreqStop(double coeff)
        {
            double num = ReadFreqParam(coeff);
            if (!double.IsNaN(num))
            {
                StopFrequency.UiVal = num;
                CheckStopFrequency();
                AdjustCenterSpanFrequencies();
                FreqMode = 0;
            }
            return FreqChanged(2);
        }

        private int SetFreqCenter(double coeff)
        {
            double num = ReadFreqParam(coeff);
            if (!double.IsNaN(num))
            {
                CenterFrequency.UiVal = num;
                CheckCenterFrequency();
                // Start and stop follow the checked center: center 100 and span 20 give 90 and
                // 110.
                StartFrequency.UiVal = CenterFrequency.UiVal - FrequencySpan.UiVal / 2;
                StopFrequency.UiVal = CenterFrequency.UiVal + FrequencySpan.UiVal / 2;
                FreqMode = 1;
            }
            return FreqChanged(3);
        }

        private int SetFreqSpan(double coeff)
        {
            double num = ReadFreqParam(coeff);
            if (!double.IsNaN(num))
            {
                FrequencySpan.UiVal = num;
                CheckSpanFrequency();
                // Same rebuild around the unchanged center with the new span.
                StartFrequency.UiVal = CenterFrequency.UiVal - FrequencySpan.UiVal / 2;
                StopFrequency.UiVal = CenterFrequency.UiVal + FrequencySpan.UiVal / 2;
                FreqMode = 1;
            }
            return FreqChanged(4);
        }

        private int FreqChanged(int btn)
        {
            // Marker frequency indexes are updated before the plot is rebuilt; the reload keeps
            // key btn underlined.
            UpdateMkFreqIdx();
            InitPlot();
            LoadMenuFreq(btn);
            SendSweepTableFlag = true;
            ChkActiveMkFreq();
            return 0;
        }
        #endregion

        #region POWER
        void LoadMenuPower(int SelectedParameter)
        {
            labelMM.Text = "LEVEL";

            DimmedButton(0);
            // Every key goes to MenuPowerButton, so the single Level field is the target of
            // SetLevelKnob, LevelUp and LevelDown.
            CurrentMenu = new Menu("Level", LevelPresetStr[LevelIdx], "", "", "", "", "", "", "", "", "", "",
                MenuPowerButton, MenuPowerButton, MenuPowerButton, MenuPowerButton, MenuPowerButton, MenuPowerButton,
                SetLevelKnob, Fnull,
                Fnull, Fnull, Fnull, LevelUp, LevelDown, Fnull, Fnull, Fnull);
            SelectedMenu = MenuList.POWER;
            LoadMenu(CurrentMenu);

            SetButtonUnderline(1);
            lblParamName.Text = "Level";
            txtParamEdit.Text = LevelPresetStr[LevelIdx];
        }

        int MenuPowerButton(int SelectedParameter)
        {
            // Always key 1, whatever key was pressed.
            SelectedButton = 1;
            ActiveControl = txtParamEdit;
            return 0;
        }

        // knob detents to SetLevelIncr's half-steps; the presets run from 0 dBm downwards
        private int SetLevelKnob(IncrDirection IncrDir, double IncrCount)
        {
            // Up becomes a negative step: Up with 3 detents calls SetLevelIncr(-6), Down with 3
            // calls SetLevelIncr(6); a fractional count is truncated.
            return SetLevelIncr((IncrDir == IncrDirection.Up ? -2 : 2) * (int)IncrCount);
        }

        private int LevelUp(double coeff)
        {
            return SetLevelKnob(IncrDirection.Up, 1);
        }

        private int LevelDown(double coeff)
        {
            return SetLevelKnob(IncrDirection.Down, 1);
        }
        #endregion

        #region UTILITY
        void LoadMenuUtility(int SelectedParameter)
        {
            labelMM.Text = "FILE";

            DimmedButton(0);
            // Only keys 1 to 3 have handlers; the edit line is cleared since none of them takes a
            // value.
            CurrentMenu = new Menu("Print screen", "", "Graphics", "", "Report", "", "", "", "", "", "", "",
                MenuUtilityButton, MenuUtilityButton, MenuUtilityButton, Fnull, Fnull, Fnull,
                Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull);
            SelectedMenu = MenuList.UTILITY;
            LoadMenu(CurrentMenu);

            ClearButtonUnderline();
            txtParamEdit.Text = "";
            lblParamName.Text = "";
            // Moves focus off the emptied text box.
            lblParamName.Focus();
        }

        int MenuUtilityButton(int SelectedParameter)
        {
            SelectedButton = SelectedParameter;
            switch (SelectedParameter)
            {
                case 1:
                    PrintScreen();
                    break;
                case 2:
                    SaveGraphics();
                    break;
                case 3:
                    SaveReport();
                    break;
            }
            return 0;
        }
        #endregion

        #region CW DEBUG
        int LoadMenuCw(int SelectedParameter)
        {
            labelMM.Text = "CW DEBUG";

            DimmedButton(0);
            // Key 1 toggles the CW flag, key 2 selects the stop point for the knob, key 6 returns
            // to the SETUP2 menu.
            CurrentMenu = new Menu("CW", CwDbgFlg ? "ON" : "OFF", "Stop point", CwStopPointIdx.UiVal.ToString(), "", "", "", "", "", "", "- Back -", "",
                MenuCwButton, MenuCwButton, Fnull, Fnull, Fnull, MenuCwButton,
                SetCwStopPointIdxIncr, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull);
            SelectedMenu = MenuList.CW_DBG;
            LoadMenu(CurrentMenu);
            SetButtonUnderline(SelectedParameter);
            return 0;
        }

        int MenuCwButton(int btn)
        {
            SelectedButton = btn;
            switch (btn)
            {
                case 1:
                    CwDbgFlg = !CwDbgFlg;
                    // Raised both here and when the stop point moves.
                    SetMeasFlag = true;
                    LoadMenuCw(1);
                    break;
                case 2:
                    LoadMenuCw(2);
                    break;
                case 6:
                    LoadMenuSetup2(1);
                    break;
            }
            return 0;
        }

        private int SetCwStopPointIdxIncr(IncrDirection IncrDir, double IncrCount)
        {
            // Incr moves the stop index by IncrCount in IncrDir; reloading through LoadMenuCwCb
            // keeps key 2 underlined.
            CwStopPointIdx.Incr(IncrDir, IncrCount);
            SetMeasFlag = true;
            LoadMenuCwCb(2);
            return 0;
        }
        #endregion

        #region MARKER SEARCH, AUTOSCALE
        private void FindMaxMinMK(int trace, int MKselect, int sign)
        {
            // sign 1 finds the largest real part, -1 the smallest; strict > keeps the first of
            // equal values, e.g. 3, 7, 7, 2 gives index 1 for max and 3 for min.
            BasicCplx[] y = plotter1.YdataList[trace];
            int index = 0;
            for (int i = 1; i < y.Length; i++)
            {
                if (sign * y[i].Real > sign * y[index].Real)
                    index = i;
            }
            // The marker stores both the frequency in MHz (Hz times 1e-6) and the sweep index.
            markers[trace, MKselect].AbscissaValue = Convert.ToDouble(plotter1.FrequencyVector[index]) * (1e-6);
            markers[trace, MKselect].FreqVectorIdx.UiVal = index;
        }

        private void SetAutoscale()
        {
            // TraceSelected counts from 1.
            int iTrace = TraceSelected - 1;
            int measId = GetTraceMeasId(TraceFormatVector[iTrace]);
            double max = double.MinValue, min = double.MaxValue;
            foreach (BasicCplx p in plotter1.YdataList[iTrace])
            {
                max = Math.Max(max, p.Real);
                min = Math.Min(min, p.Real);
            }
            if (TraceFormatVector[iTrace] == TraceFormat.Phase)
            {
                // Phase traces center the reference: level 0 at the middle of the position range.
                RefLevel[measId, iTrace].UiVal = 0;
                RefPosition[measId, iTrace].UiVal = (RefPositionMax - RefPositionMin) / 2;
            }
            else
            {
                // Other formats put the peak, rounded to 0.1 away from zero, at the top position;
                // e.g. -12.35 becomes -12.4.
                RefLevel[measId, iTrace].UiVal = Math.Round(max, 1, MidpointRounding.AwayFromZero);
                RefPosition[measId, iTrace].UiVal = RefPositionMax;
            }
            // Ten divisions cover the range, rounded up: max -12.3 and min -67.8 give 5.55, so 6
            // per division; a flat trace gives 0 before the checks below.
            PointPerDiv[measId, iTrace].UiVal = Math.Ceiling((max - min) / 10.0);
            CheckRefLevel(iTrace);
            CheckRefPosition(iTrace);
            CheckPointPerDiv(iTrace);
        }
        #endregion
    }
}
