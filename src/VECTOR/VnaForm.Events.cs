/*
 * Handles the main form's startup, shutdown, keyboard, button and timer events, and converts
 * trace, marker and reference-curve settings to and from semicolon-separated strings. Form1_Load
 * writes defaults, opens the battery HID device, the optional knob and the hardware, loads and
 * checks saved settings, configures plotter1 and then starts the worker threads. Form1_FormClosing
 * saves the settings and stops the knob, the VNA thread, the pipe server and the hardware. Keys
 * reach the current menu object three ways: ProcessCmdKey for arrows, ProcessDialogKey through
 * ManageKeyShortcut for function keys and Ctrl+H, and Form1_KeyDown for Ctrl letters, Ctrl+F keys,
 * Enter and PageUp; the on-screen buttons call the same menu functions. timer1 polls CPU load and
 * battery status and can close the form when the battery reports shutdown, while the thread
 * culture is en-US whenever the window is not minimized.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;
using System.IO.Ports;
using PNA4500DllInterface;
using PNA4500batteryInteface;
using System.Threading;
using System.Diagnostics;
using System.Drawing;
using System.Net.NetworkInformation;
using PNA4500EncoderInterface;
using System.Security.Cryptography;

namespace VECTOR
{
    public partial class VnaForm : Form
    {
        /// <summary>
        /// Sanitises the stored settings of trace i (0 to 3) in place: undefined enum values are
        /// reset, an unassigned measurement or format becomes S11 or LogMag, and the reference
        /// level, reference position and per-division index are brought back into range for the
        /// trace's format. Indices outside 0..3 are ignored.
        /// </summary>
        private void CheckTraces(int i)
        {
            //Called at start
            int traceMeasId;

            if ((i < 0) || (i >= 4))
            {
                return;
            }

            // The row index into RefLevel, RefPosition and PointPerDivIdx comes from the format as
            // stored on entry, before the checks below may change that format.
            traceMeasId = GetTraceMeasId(TraceFormatVector[i]);

            // Enum.IsDefined catches stored integers that have no matching member, so later
            // comparisons only see real enum values.
            if(!Enum.IsDefined(typeof(TraceState), TraceStateVector[i]))
            {
                TraceStateVector[i] = TraceState.OFF;
            }

            if (!Enum.IsDefined(typeof(TraceMeas), TraceMeasVector[i]))
            {
                TraceMeasVector[i] = TraceMeas.Unassigned;
            }

            if (!Enum.IsDefined(typeof(TraceFormat), TraceFormatVector[i]))
            {
                TraceFormatVector[i] = TraceFormat.Unassigned;
            }

            //-------------
            if (TraceMeasVector[i] == TraceMeas.Unassigned)
            {
                TraceMeasVector[i] = TraceMeas.S11;
            }

            if (TraceFormatVector[i] == TraceFormat.Unassigned)
            {
                TraceFormatVector[i] = TraceFormat.LogMag;
            }

            // Only LogMag, Phase, Smith and SWR are kept; any other defined format is replaced by
            // LogMag.
            if ((TraceFormatVector[i] != TraceFormat.LogMag) && (TraceFormatVector[i] != TraceFormat.Phase) && (TraceFormatVector[i] != TraceFormat.Smith) && (TraceFormatVector[i] != TraceFormat.SWR))
            {
                TraceFormatVector[i] = TraceFormat.LogMag;
            }

            // Each format has its own reference-level limits, and a value outside them becomes
            // RefLevelDefault; Smith has no level check.
            if (TraceFormatVector[i] == TraceFormat.LogMag)
            {
                if ((RefLevel[traceMeasId, i].UiVal < RefLevelDbMin) || (RefLevel[traceMeasId, i].UiVal > RefLevelDbMax))
                {
                    RefLevel[traceMeasId, i].UiVal = RefLevelDefault;
                }
            }

            if (TraceFormatVector[i] == TraceFormat.Phase)
            {
                if ((RefLevel[traceMeasId, i].UiVal < RefLevelDegMin) || (RefLevel[traceMeasId, i].UiVal > RefLevelDegMax))
                {
                    RefLevel[traceMeasId, i].UiVal = RefLevelDefault;
                }
            }

            if (TraceFormatVector[i] == TraceFormat.SWR)
            {
                if ((RefLevel[traceMeasId, i].UiVal < RefLevelSwrMin) || (RefLevel[traceMeasId, i].UiVal > RefLevelSwrMax))
                {
                    RefLevel[traceMeasId, i].UiVal = RefLevelDefault;
                }
            }

            // The reference position uses one range for every format.
            if ((RefPosition[traceMeasId, i].UiVal < RefPositionMin) || (RefPosition[traceMeasId, i].UiVal > RefPositionMax))
            {
                RefPosition[traceMeasId, i].UiVal = RefPositionDefault;
            }

            // An out-of-range per-division index is clamped to the last entry of that format's
            // table; e.g. with a 10-entry table, an index of 12 or -1 becomes 9.
            if (TraceFormatVector[i] == TraceFormat.LogMag)
            {
                if ((PointPerDivIdx[traceMeasId, i].UiVal < 0) || (PointPerDivIdx[traceMeasId, i].UiVal > PointPerDiv_LogMag.Length - 1))
                {
                    PointPerDivIdx[traceMeasId, i].UiVal = PointPerDiv_LogMag.Length - 1;
                }
            }

            if (TraceFormatVector[i] == TraceFormat.Phase)
            {
                if ((PointPerDivIdx[traceMeasId, i].UiVal < 0) || (PointPerDivIdx[traceMeasId, i].UiVal > PointPerDiv_Phase.Length - 1))
                {
                    PointPerDivIdx[traceMeasId, i].UiVal = PointPerDiv_Phase.Length - 1;
                }
            }

            if (TraceFormatVector[i] == TraceFormat.SWR)
            {
                if ((PointPerDivIdx[traceMeasId, i].UiVal < 0) || (PointPerDivIdx[traceMeasId, i].UiVal > PointPerDiv_SWR.Length - 1))
                {
                    PointPerDivIdx[traceMeasId, i].UiVal = PointPerDiv_SWR.Length - 1;
                }
            }
        }

        /// <summary>
        /// Makes sure the selected trace (1-based TraceSelected) is on. If it is OFF, the first
        /// trace that is not OFF is chosen; e.g. states OFF, OFF, ON, OFF with TraceSelected 2 give
        /// TraceSelected 3. When all four are OFF, trace 1 is chosen and the trace menu is loaded.
        /// </summary>
        private void SwSettingsAdjust()
        {
            //Called at start
            int i;

            //Trace state correction
            if (TraceStateVector[TraceSelected - 1] == TraceState.OFF)
            {
                //Se non è stata trovata nessuna traccia attivata tra 1-2-3-4 allora entra
                TraceSelected = 0;

                for (i = 0; i < 4; i++)
                {
                    if (TraceStateVector[i] != TraceState.OFF)
                    {
                        TraceSelected = i + 1;
                        break;
                    }
                }

                //Se non se ne trova nessuna, attiva la 1
                if (TraceSelected == 0)
                {
                    TraceSelected = 1;
                    LoadMenuTrace(0);
                }

                // Also covers the all-OFF case, where trace 1 was chosen while still OFF.
                TraceStateVector[TraceSelected - 1] = TraceState.ON;
            }
        }

        /// <summary>
        /// Builds the six-field string
        /// Enabled;Selected;FormatType;abscissa;AbscissaUnit;OrdinateUnit that
        /// LoadMkStatusFromString reads back.
        /// </summary>
        private string GenerateMkStatusString (int TraceIdx, int MkIdx)
        {
            string str = "";
            Marker _mk = markers[TraceIdx, MkIdx];
            uint abscissaValue;
            
            // The abscissa times freqDivisor is stored as an unsigned integer. Convert.ToUInt32
            // rounds to the nearest integer and throws OverflowException for negative results or
            // results above UInt32.MaxValue.
            abscissaValue = System.Convert.ToUInt32(_mk.AbscissaValue * freqDivisor);
            str = _mk.Enabled + ";" + _mk.Selected + ";" + _mk.FormatType + ";" + abscissaValue + ";" + _mk.AbscissaUnit + ";" + _mk.OrdinateUnit;
            
            return str;
        }

        /// <summary>
        /// Restores a marker from a GenerateMkStatusString string, writing each field straight into
        /// markers[TraceIdx, MkIdx]. Nothing is caught: fewer than six fields, a non-boolean flag,
        /// an unknown format name or a non-numeric abscissa throw to the caller.
        /// </summary>
        private void LoadMkStatusFromString(string MkStatusStr, int TraceIdx, int MkIdx)
        {
            Marker _mk = markers[TraceIdx, MkIdx];
            string[] str = new string[6];
            // Split returns a new array that replaces the one allocated above, and its length
            // depends only on the input.
            str = MkStatusStr.Split(';');
            _mk.Enabled = System.Convert.ToBoolean( str[0] );
            _mk.Selected = System.Convert.ToBoolean( str[1] );
            // Parsing ignores case, so "log_mag" matches LOG_MAG.
            _mk.FormatType = (Marker.FormatTypeEnum)Enum.Parse(typeof(Marker.FormatTypeEnum), str[2], true);
            // Scales the stored integer by 1E-06; e.g. "1000000" gives an AbscissaValue of 1.
            _mk.AbscissaValue = System.Convert.ToDouble(str[3]) * 1E-06;
            _mk.AbscissaUnit = str[4]; 
            _mk.OrdinateUnit = str[5];
        }

        /// <summary>
        /// A plain cast, so integers with no TraceDisplayMode member pass through unchanged.
        /// </summary>
        private TraceDisplayMode GetTraceDisplayMode (int val)
        {
            TraceDisplayMode DisplayMode;

            DisplayMode = (TraceDisplayMode)val;
            return DisplayMode;
        }

        /// <summary>
        /// Serialises a trace's reference curve as Real;Imag pairs, each value followed by ';', so
        /// points (1,2) and (3,4) give "1;2;3;4;". A null curve, or an exception while formatting,
        /// gives an empty string. Numbers use the current culture.
        /// </summary>
        private string GenerateRefCurveString (int TraceIdx)
        {
            string str = "";
            BasicCplx[] Curve = plotter1.YrefList[TraceIdx];

            if (plotter1.YrefList[TraceIdx] != null)
            {
                try
                {
                    for (int i = 0; i < Curve.Length; i++)
                    {
                        str = str + Curve[i].Real.ToString() + ";";
                        str = str + Curve[i].Imag.ToString() + ";";
                    }
                }
                catch (SystemException err)
                {
                    string errStr = err.Message;
                    return "";
                }
            }

            return str;

        }

        /// <summary>
        /// Parses a GenerateRefCurveString string back into a curve. The point count is (fields -
        /// 1) / 2, which relies on the trailing ';': "1;2;3;4;" splits into five fields and gives
        /// two points, while "1;2;3" gives one point and drops the 3. An empty string gives an
        /// empty array.
        /// </summary>
        private BasicCplx[] LoadRefCurveFromString (string str)
        {
            bool error = false;
            BasicCplx[] Curve;
            string[] data = new string[501*2+1];
            int j = 0;

            int Nmeas;
            data = str.Split(';');
            Nmeas = (data.Length - 1) / 2;
            
            Curve = new BasicCplx[Nmeas];

            // Every element is created before parsing so that Real and Imag can be assigned
            // directly.
            for (int i = 0; i < Curve.Length; i++)
            {
                Curve[i] = new BasicCplx(0, 0);
            }

            try
            {
                for (int i = 0; i < Curve.Length; i++)
                {
                    Curve[i].Real = System.Convert.ToDouble(data[j]);
                    j++;
                    Curve[i].Imag = System.Convert.ToDouble(data[j]);
                    j++;

                    // A value outside -1000..1000 stops the loop and makes the method return null
                    // for the whole curve, not a truncated one.
                    if ((Curve[i].Real < -1000) || (Curve[i].Real > 1000))
                    {
                        error = true;
                        break;
                    }

                    if ((Curve[i].Imag < -1000) || (Curve[i].Imag > 1000))
                    {
                        error = true;
                        break;
                    }
                }
            }
            catch (SystemException err)
            {
                string errStr = err.Message;
                return null;
            }

            if (error == true)
            {
                return null;
            }
            
            return Curve;
        }
        //B1_S
        protected override bool ProcessDialogKey(Keys keyData)
        {
            // Keys are offered to ManageKeyShortcut first, and only keys it reports as unhandled
            // reach the default dialog processing.
            bool tasto_gestito;
            tasto_gestito = ManageKeyShortcut(keyData);
            if (tasto_gestito)
            {
                return tasto_gestito;
            }
            
            return base.ProcessDialogKey(keyData);
        }
        //B1_S
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // The mask drops modifier bits, so Up and Down move in the current menu even with
            // Ctrl, Shift or Alt held. Returning true ends processing, so these keys never reach
            // ProcessDialogKey or the focused control.
            if ((keyData & Keys.KeyCode) == Keys.Up)
            {
                CurrentMenu.UpArrFunction(1);
                return true;
            }

            if ((keyData & Keys.KeyCode) == Keys.Down)
            {
                CurrentMenu.DownArrFunction(1);
                return true;
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        //B1_S
        public bool ManageKeyShortcut(Keys keyData)
        {
            // Returns true when the key was consumed. keyData is compared with modifiers included,
            // so Ctrl+F2 matches no case here; Form1_KeyDown handles the Ctrl variants.
            bool gestito = false;
            int keyCode = Convert.ToInt32(keyData);
            // Ctrl+H enters the edited value with a scale of 0.000001. When the edit box holds
            // text, focus moves to it with the text selected, so the next keystrokes replace it.
            if (keyCode == (int)(Keys.Control | Keys.H))
            {
                CurrentMenu.EnterFunction(0.000001);
                if (txtParamEdit.Text != "")
                {
                    this.ActiveControl = this.txtParamEdit;
                    this.txtParamEdit.SelectAll();
                }
                gestito = true;
            }
            switch (keyData)
            {
                // F1 loads the mode menu but leaves gestito false, so the key still goes on to the
                // base dialog processing.
                case Keys.F1:
                    LoadMenuMode(0);
                    break;
                case Keys.F2:
                    LoadMenuFreq(1);
                    CurrentMenu.Btn1Function(1);
                    gestito = true;
                    break;
                case Keys.F3:
                    LoadMenuFreq(2);
                    CurrentMenu.Btn2Function(2);
                    gestito = true;
                    break;
                // F4 runs the power menu's second button with argument 1, whereas F2 and F3 pass
                // the button's own number.
                case Keys.F4:
                    LoadMenuPower(1);
                    CurrentMenu.Btn2Function(1);
                    gestito = true;
                    break;
                case Keys.F5:
                    LoadMenuTrace(0);
                    gestito = true;
                    break;
                case Keys.F6:
                    LoadMenuUtility(0);
                    gestito = true;
                    break;
                case Keys.F7:
                    LoadMenuSetup(1);
                    CurrentMenu.Btn1Function(1);
                    gestito = true;
                    break;
                case Keys.F8:
                    LoadMenuNormalMarker_1();
                    gestito = true;
                    break;
                case Keys.F12:
                    SoftClose();
                    gestito = true;
                    break;
                // These cases act only when ManageKeyShortcut is called directly, because
                // ProcessCmdKey consumes Up and Down first.
                case Keys.Up:
                    CurrentMenu.UpArrFunction(1);
                    gestito = true;
                    break;
                case Keys.Down:
                    CurrentMenu.DownArrFunction(1);
                    gestito = true;
                    break;
                // Right and F9 to F11 do nothing and leave the key unhandled.
                case Keys.Right:
                    break;
                case Keys.F9:
                    break;
                case Keys.F10:
                    break;
                case Keys.F11:
                    break;
                default:
                    break;
            }
            return gestito;
        }

        /// <summary>
        /// Startup order matters: defaults are written first and then overwritten by
        /// SwSettingsLoad, so the steps after it see the loaded values. A knob failure closes the
        /// form and returns at once. A hardware failure calls SoftClose, but the method carries on
        /// with HwConnected false, which skips StartVnaThread.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            int interval = timer1.Interval;
            Thread.Sleep(interval);

            // The battery handle opens only when exactly one HID device is found and HIDOpen on
            // index 0 returns 1. Otherwise timer1 still runs but skips battery reads.
            if (!IsBatteryDevHandleOpened)
            {
                IdBattery = GetIdDeviceForBattery();
                if (IdBattery == 1)
                {
                    if (OpenBattery(0) == 1)
                    {
                        IsBatteryDevHandleOpened = true;
                    }
                }
            }
            // timer1 starts here, so CPU and battery polling run while the rest of the setup
            // continues.
            timer1.Enabled = true;

            LoadForm = new LoadingForm();
            LoadForm.Show(this);
            LoadForm.SetLblMsg(DeviceInfoHw.NameProduct, "Init performace Monitor", DeviceInfoHw.Company);

            InitProcessCounter();
            this.Location = new Point(0, 0);

            // In service mode the frequency range runs from 0 to MaxFreqServ.
            ServiceMode = LoadServiceStatus();
            if (ServiceMode == true)
            {
                MinFreq = 0;
                MaxFreq = MaxFreqServ;
            }

            // Built-in defaults: only trace 1 on, every trace S11, trace 3 Phase and the others
            // LogMag.
            TraceStateVector[0] = TraceState.ON;
            TraceStateVector[1] = TraceState.OFF;
            TraceStateVector[2] = TraceState.OFF;
            TraceStateVector[3] = TraceState.OFF;
            TraceMeasVector[0] = TraceMeas.S11;
            TraceMeasVector[1] = TraceMeas.S11;
            TraceMeasVector[2] = TraceMeas.S11;
            TraceMeasVector[3] = TraceMeas.S11;
            TraceFormatVector[0] = TraceFormat.LogMag;
            TraceFormatVector[1] = TraceFormat.LogMag;
            TraceFormatVector[2] = TraceFormat.Phase;
            TraceFormatVector[3] = TraceFormat.LogMag;

            CreateMarkers();

            SetScaleDefaultParameter();

            //Common settings
            TraceSelected = 1;

            LoadForm.SetLblMsg(DeviceInfoHw.NameProduct, "Start UI Management", DeviceInfoHw.Company);

            int errEncoderKnob;
            // The knob is optional. When it is enabled and OpenKnobConnection returns a non-zero
            // code, the code is shown, both forms close, and startup ends before settings load or
            // threads start.
            if (LoadUseKnobStatus() == true)
            {
                errEncoderKnob = PNA4500EncoderInterfaceClass.OpenKnobConnection();
                KnobConnected = (errEncoderKnob == 0);

                if (KnobConnected == false)
                {
                    MessageBox.Show("VNA_KnobOpenConnection() returns " + errEncoderKnob.ToString(), "Keyboard error");
                    Close();
                    LoadForm.Close();
                    return;
                }
                else
                {
                    StartKnobThread();
                }
            }

            int errValue;
            String msgStr;
            String infoMsg;
            Boolean HwConnected = false;
            LoadForm.SetLblMsg(DeviceInfoHw.NameProduct, "Configuring Hardware", DeviceInfoHw.Company);

            // With UseHW false the hardware step is skipped and HwConnected is set true, so the
            // VNA thread still starts below.
            UseHW = LoadUseHwStatus();
            if (UseHW)
            {
                errValue = PNA4500DllInterfaceClass.StartHwManagemt();
                msgStr = "VNA StartHwManagemt ";
                infoMsg = "";
                infoMsg = DeviceInfoHw.DecodingDeviceInfoHwError(errValue);
                msgStr += infoMsg;
                if (errValue == 0)
                {
                    HwConnected = true;
                }

                if (HwConnected == false)
                {
                    MessageBox.Show(msgStr, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    SoftClose();
                }
            }
            else
            {
                HwConnected = true;
            }

            LoadForm.SetLblMsg(DeviceInfoHw.NameProduct, "LoadSettings", DeviceInfoHw.Company);
            GetMinMeasTime();

            CmdGetOutputPowerParam();

            CheckSettingsDirectory();
            // The settings file is read after its directory is checked and before the check and
            // adjustment calls that follow.
            SwSettingsLoad(SettingFilePath, true, false);

            SwSettingsCheck();

            ChkActiveMkFreq();

            AdjustCenterSpanFrequencies();
            FreqMode = 0;
            LoadMenuFreq(1);

            // Ensures the selected trace is on before the trace buttons are labelled and set.
            SwSettingsAdjust();
            UpdateTraceButtonText();
            SetTraceBtns();

            CheckSavesDirectory();

            CheckPresetDirectory();

            // Even zero-based indices go to the plot's left curve slot and odd ones to the right,
            // so traces 1 and 3 use left and traces 2 and 4 use right; e.g. TraceSelected 2 gives
            // curveType 1 and sets CurveSelectedRightIdx.
            int curveType = TraceSelected - 1;

            //Assegna le vere tracce di plotter1
            if ((curveType % 2) == 0)
            {
                plotter1.CurveSelectedLeftIdx = curveType;
            }
            else
            {
                plotter1.CurveSelectedRightIdx = curveType;
            }

            InitPlot(true);
            SetPlotGridType();
            plotter1.DisplayCalStatus = true;
            plotter1.DisplayPowerOutputLevel = true;
            plotter1.RedrawGrid();

            if (HwConnected == true)
            {
                StartVnaThread();
            }

            // The web path and pipe server are set up only when CheckWebServerActive reports
            // "8081" active.
            if (CheckWebServerActive("8081"))
            {
                CheckPlotWebPath();
                LoadForm.SetLblMsg(DeviceInfoHw.NameProduct, "Starting Web Server", DeviceInfoHw.Company);
                StartPipeServer();
            }

            // Arrays are reference types, so plotter1 and the form share one markers array.
            plotter1.markers = this.markers;

            // Every trace gets MHz as its marker X unit and a Y unit that matches its format;
            // Smith gets an empty unit.
            for (int i = 0; i < 4; i++)
            {
                AssignTraceMkXlabel(i, "MHz");
               
                if (TraceFormatVector[i] == TraceFormat.LogMag)
                {
                    AssignTraceMkYlabel(i, "dB", Marker.FormatTypeEnum.LOG_MAG);
                }

                if (TraceFormatVector[i] == TraceFormat.Phase)
                {
                    AssignTraceMkYlabel(i, "°", Marker.FormatTypeEnum.PHASE);
                }

                if (TraceFormatVector[i] == TraceFormat.SWR)
                {
                    AssignTraceMkYlabel(i, "SWR", Marker.FormatTypeEnum.SWR);
                }
                if (TraceFormatVector[i] == TraceFormat.Smith)
                {
                    AssignTraceMkYlabel(i, "", Marker.FormatTypeEnum.SMITH);
                }
            }

            LoadForm.SetLblMsg(DeviceInfoHw.NameProduct, "", DeviceInfoHw.Company);
            LoadForm.Close();
            this.Activate();

        }

        /// <summary>
        /// FlagCloseSoftware is set before Close, so it is already true while the closing handlers
        /// run.
        /// </summary>
        private void SoftClose()
        {
            FlagCloseSoftware = true;
            Close();
        }

        //B1_S
        private void btnTrace1_Click(object sender, EventArgs e)
        {
            // Trace buttons set the 1-based TraceSelected and let SetTraceControl apply it.
            TraceSelected = 1;
            SetTraceControl();
        }
        //B1_S
        private void btnTrace2_Click(object sender, EventArgs e)
        {
            TraceSelected = 2;
            SetTraceControl();
        }
        //B1_S
        private void btnTrace3_Click(object sender, EventArgs e)
        {
            TraceSelected = 3;
            SetTraceControl();
        }
        //B1_S
        private void btnTrace4_Click(object sender, EventArgs e)
        {
            TraceSelected = 4;
            SetTraceControl();
        }
        //B1_S
        private void btn6_Click(object sender, EventArgs e)
        {
            // Each soft button stores its number in SelectedButton, then calls the current menu's
            // matching function with that same number.
            SelectedButton = 6;
            CurrentMenu.Btn6Function(6);
        }
        //B1_S
        private void btn5_Click(object sender, EventArgs e)
        {
            SelectedButton = 5;
            CurrentMenu.Btn5Function(5);
        }
        //B1_S
        private void btn4_Click(object sender, EventArgs e)
        {
            SelectedButton = 4;
            CurrentMenu.Btn4Function(4);
        }
        //B1_S
        private void btn3_Click(object sender, EventArgs e)
        {
            SelectedButton = 3;
            CurrentMenu.Btn3Function(3);
        }
        //B1_S
        private void btn2_Click(object sender, EventArgs e)
        {
            SelectedButton = 2;
            CurrentMenu.Btn2Function(2);
        }
        //B1_S
        private void btn1_Click(object sender, EventArgs e)
        {
            SelectedButton = 1;
            CurrentMenu.Btn1Function(1);
        }

        //B1_S
        private void timer1_Tick(object sender, EventArgs e)
        {
            // CPU load is sampled on every tick, and battery status only when the HID handle is
            // open. The display updates only when a status packet arrives (result 0), and a set
            // shutdown flag closes the software.
            int level = 0;
            Boolean charge;
            Boolean batt;
            int batteryRes;

            GetCpuLoad();

            charge = false;
            batt = false;
            batteryRes = -1;

            if (IsBatteryDevHandleOpened == true)
            {
                batteryRes = ReadBatteryInfos(ref batt, ref level, ref charge, ref shutdownPC);
            }

            if (batteryRes == 0)
            {
                GestioneBatt(batt, level, charge);
                // shutdownPC is a field written by reference in ReadBatteryInfos and read again in
                // Form1_FormClosing to skip its waits.
                if (shutdownPC == true)
                {
                    SoftClose();
                }
            }
        }
        //B1_S
        private void Form1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Control)
            {
                int keyCode = (int)e.KeyCode;
                switch (keyCode)
                {
                    case (int)('I'):
                        break;
                    case (int)('G'):
                        CurrentMenu.EnterFunction(1000);
                        if (txtParamEdit.Text != "")
                        {
                            this.ActiveControl = this.txtParamEdit;
                            this.txtParamEdit.SelectAll();
                        }
                        return;
                    case (int)('M'):
                        CurrentMenu.EnterFunction(1);
                        if (txtParamEdit.Text != "")
                        {
                            this.ActiveControl = this.txtParamEdit;
                            this.txtParamEdit.SelectAll();
                        }
                        return;
                    case (int)('K'):
                        CurrentMenu.EnterFunction(0.001);
                        if (txtParamEdit.Text != "")
                        {
                            this.ActiveControl = this.txtParamEdit;
                            this.txtParamEdit.SelectAll();
                        }
                        return;
                    case (int)('H'):
                        CurrentMenu.EnterFunction(0.000001);
                        if (txtParamEdit.Text != "")
                        {
                            this.ActiveControl = this.txtParamEdit;
                            this.txtParamEdit.SelectAll();
                        }
                        return;

                    case (int)(Keys.F1):
                        LoadMenuMode(0);
                        return;
                    case (int)(Keys.F2):
                        LoadMenuFreq(1);
                        CurrentMenu.Btn1Function(1);
                        return;
                    case (int)(Keys.F3):
                        LoadMenuFreq(2);
                        CurrentMenu.Btn2Function(2);
                        return;
                    case (int)(Keys.F4):
                        LoadMenuPower(1);
                        CurrentMenu.Btn2Function(1);
                        return;
                    case (int)(Keys.F5):
                        LoadMenuTrace(0);
                        return;
                    case (int)(Keys.F6):
                        LoadMenuUtility(0);
                        return;
                    case (int)(Keys.F7):
                        LoadMenuSetup(1);
                        CurrentMenu.Btn1Function(1);
                        return;
                    case (int)(Keys.F8):
                        LoadMenuNormalMarker_1();
                        return;
                }
            }
            else
            {
                // Without Ctrl, Enter confirms the current menu entry with a scale of 1, PageUp
                // calls UpRightFunction, and other keys are ignored here.
                switch (e.KeyValue)
                {
                    case (int)(Keys.Enter):
                        CurrentMenu.EnterFunction(1);
                        if (txtParamEdit.Text != "")
                        {
                            this.ActiveControl = this.txtParamEdit;
                            this.txtParamEdit.SelectAll();
                        }
                        break;
                    case (int)(Keys.PageUp):
                        CurrentMenu.UpRightFunction(1);
                        break;
                    
                }
            }
        }

        /// <summary>
        /// Settings are saved before anything is stopped. The knob thread stops before its
        /// connection closes, then the VNA thread, pipe server and hardware management stop, and
        /// the culture is restored last.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            SwSettingsSave(SettingFilePath);

            if (KnobConnected == true)
            {
                StopKnobThread();
                PNA4500EncoderInterfaceClass.CloseKnobConnection();
                
                if(shutdownPC == false)
                {
                    // The 1 s pause runs only on a normal close and is skipped when the battery
                    // reported shutdown.
                    System.Threading.Thread.Sleep(1000);
                }
            }

            StopVnaThread();
            StopPipeServer();

            PNA4500DllInterfaceClass.StopHwManagemt();

            timer1.Enabled = false;
            if (shutdownPC == false)
            {
                // Waits one timer interval after disabling timer1, again only when no shutdown was
                // reported.
                System.Threading.Thread.Sleep(timer1.Interval);
            }
            
            ResetEnUsCulture();
        }
        //B1_S
        private void GestioneBatt(Boolean batt, int level, Boolean charge)
        {

            // Updates the battery icon, percentage label and charging icon. Levels map to four
            // images: above 98 full, 51 to 98 medium, 11 to 50 low, and 10 or less battlow2; e.g.
            // 50 gives i = 1 and battlow. With no battery, both battery controls are hidden.
            int i = 0;
            Bitmap boll;
            Bitmap charg;
            ResourceManager rm;

            // A new ResourceManager is created on each call and looks up images by name in
            // VECTOR.Resource1.
            rm = new ResourceManager("VECTOR.Resource1", Assembly.GetExecutingAssembly());

            boll = (Bitmap)rm.GetObject("battfull");
            charg = (Bitmap)rm.GetObject("charge");

            if (batt == true)
            {
                labelLevelBatt.Text = level.ToString() + "%";

                if (level > 98)
                    i = 3;
                else if (level > 50)
                    i = 2;
                else if (level > 10)
                    i = 1;
                else
                    i = 0;

                switch (i)
                {
                    case 3:
                        boll = (Bitmap)rm.GetObject("battfull");
                        break;
                    case 2:
                        boll = (Bitmap)rm.GetObject("battmed");
                        break;
                    case 1:
                        boll = (Bitmap)rm.GetObject("battlow");
                        break;
                    case 0:
                        boll = (Bitmap)rm.GetObject("battlow2");
                        break;
                }
                // The old background image is disposed only after the new one is assigned, so the
                // control never holds a disposed bitmap.
                Image oldBatt = pictureBatt.BackgroundImage;
                pictureBatt.BackgroundImage = boll;
                oldBatt?.Dispose();

                pictureBatt.Visible = true;
                labelLevelBatt.Visible = true;
            }
            else
            {

                pictureBatt.Visible = false;
                labelLevelBatt.Visible = false;
            }

            // The charging image is reassigned on every call and the old one disposed; only its
            // visibility follows the charge flag.
            Image oldCharge = pictureCharge.BackgroundImage;
            pictureCharge.BackgroundImage = charg;
            oldCharge?.Dispose();
            if (charge == true)
                pictureCharge.Visible = true;
            else
                pictureCharge.Visible = false;
        }

        /// <summary>
        /// Initialises the HID layer and returns the number of battery devices found; Form1_Load
        /// accepts only 1. A count of 0, a count outside 0..1, or an exception shows an error and
        /// uninitialises the HID layer. After an exception the value held at that point is
        /// returned, which is -1 if HIDFindDevices had not returned.
        /// </summary>
        private int GetIdDeviceForBattery()
        {

            int risposta=-1;

            try
            {
                PNA4500batteryIntefaceClass.HIDInit();
                risposta = PNA4500batteryIntefaceClass.HIDFindDevices();
                if (risposta < 0 || risposta > 1)
                {
                    PNA4500batteryIntefaceClass.HIDUnInit();
                    MessageBox.Show("Battery Device Error (id error)", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return risposta;
                }
                if (risposta == 0)
                {
                    PNA4500batteryIntefaceClass.HIDUnInit();
                    MessageBox.Show("Battery Device Error (device not found)","Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return risposta;
                }
            }
            catch (SystemException err)
            {
                PNA4500batteryIntefaceClass.HIDUnInit();
                MessageBox.Show("Battery Device Error: " + err.Message , "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return risposta;
            }

            return risposta;
        }

        /// <summary>
        /// Returns HIDOpen's result for device index devIdx; Form1_Load treats 1 as opened.
        /// </summary>
        private int OpenBattery(int devIdx)
        {
            int opened = 0;
            opened = PNA4500batteryIntefaceClass.HIDOpen(devIdx);
            return opened;
        }

        /// <summary>
        /// Reads two HID feature reports 50 ms apart and dispatches on byte 1. A type 0x00 report
        /// fills the outputs: level from byte 8, charge from bit 0x04 and battery presence from bit
        /// 0x08 of byte 6, and shutdown from bit 0x08 of byte 37. Returns 0 only if at least one
        /// report was type 0x00; otherwise returns -1 and leaves the ref arguments as passed.
        /// </summary>
        private int ReadBatteryInfos(ref Boolean bat, ref int valore, ref Boolean charge, ref Boolean shutdown)
        {
            int risposta = -1;

            // Passed by ref so that HIDGetFeatures can supply the packet buffer.
            byte[] datiHidByte = new byte[0];

            for (int j = 0; j < 2; j++)
            {
                if (PNA4500batteryIntefaceClass.HIDGetFeatures(ref datiHidByte, USB_PACKET_SIZE) == 1)
                {
                    switch (datiHidByte[1])
                    {
                        case 0x00:
                            risposta = 0;

                            valore = datiHidByte[8];
                            charge = (((datiHidByte[6] & 0x04) == 0) ? false : true);
                            bat = (((datiHidByte[6] & 0x08) == 0) ? false : true);
                            shutdown = (((datiHidByte[37] & 0x08) == 0) ? false : true);

                            // With plotter1.NoGraph set, type 0x00 reports are copied into the
                            // first USB_PACKET_SIZE bytes of plotter1.InfoBatteria, and types 0x01
                            // to 0x08 into the next USB_PACKET_SIZE bytes, where each later one
                            // overwrites the last.
                            if (plotter1.NoGraph == true)
                            {
                                Array.Copy(datiHidByte, plotter1.InfoBatteria, USB_PACKET_SIZE);
                            }

                            break;
                        case 0x01:
                        case 0x02:
                        case 0x03:
                        case 0x04:
                        case 0x05:
                        case 0x06:
                        case 0x07:
                        case 0x08:
                            if (plotter1.NoGraph == true)
                            {
                                Array.Copy(datiHidByte, 0, plotter1.InfoBatteria, USB_PACKET_SIZE, USB_PACKET_SIZE);
                            }
                            break;
                        default:
                            break;
                    }
                }
                Thread.Sleep(50);
            }
            return risposta;
        }

        /// <summary>
        /// Switches this thread to en-US. The original cultures are saved only on the first switch,
        /// because the IsEnUsCulture flag stops a repeated call from saving en-US over them.
        /// </summary>
        private void SetEnUsCulture ()
        {
            if (IsEnUsCulture == false)
            {
                curr_Culture = System.Threading.Thread.CurrentThread.CurrentCulture;
                curr_UICulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
                System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-US");
                IsEnUsCulture = true;
            }
        }

        /// <summary>
        /// Restores the cultures saved by SetEnUsCulture, and does nothing when no switch is
        /// active.
        /// </summary>
        private void ResetEnUsCulture ()
        {
            if (IsEnUsCulture == true)
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = this.curr_Culture;
                System.Threading.Thread.CurrentThread.CurrentUICulture = this.curr_UICulture;
                IsEnUsCulture = false;
            }
        }

        /// <summary>
        /// Minimising restores the original culture, and every other window state switches to
        /// en-US, so the Convert and ToString calls in the string converters above use '.' as
        /// decimal separator while the window is shown.
        /// </summary>
        private void Form1_Resize(object sender, EventArgs e)
        {
            if (this.WindowState == System.Windows.Forms.FormWindowState.Minimized)
            {
                ResetEnUsCulture();
            }
            else
            {
                SetEnUsCulture();
            }
        }

        /// <summary>
        /// Designer-created components are disposed only on an explicit Dispose call, not from a
        /// finaliser, and the base form then releases its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
