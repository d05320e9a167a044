/*
 * Holds the event handlers and helper routines of the distance-to-fault form. Form1_Load runs the
 * startup sequence: it opens the battery device, starts the timer, sets default traces, loads the
 * cable list and settings, and starts the optional knob and the hardware before the VNA thread
 * begins. Keyboard input arrives through three routes: ProcessCmdKey takes the arrow keys,
 * ProcessDialogKey passes keys to ManageKeyShortcut, and Form1_KeyDown handles Ctrl combinations
 * and Enter. Marker menus chain into each other through CurrentMenu, whose button callbacks
 * rebuild the next page. Most routines share the form's trace vectors, TraceSelected (1-based) and
 * the markers array, indexed by trace and then by marker.
 */
namespace VECTOR
{
	using System.IO;
	using System;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Timers;
    using System.Threading;

    /// <summary>
    /// Description of DtfFrm.
    /// </summary>
    public partial class DTFForm : Form
    {
        /// <summary>
        /// Brings the stored settings of trace i back into valid ranges, for example after loading
        /// a settings file. An index outside 0..NumOfTrace-1 is ignored. Enum values are checked
        /// first, then Unassigned is replaced by S11 or LogMag, and any format other than LogMag,
        /// Phase, Smith or SWR falls back to LogMag. After that, the reference level, reference
        /// position and points-per-division index are checked against the limits of the resulting
        /// format.
        /// </summary>
        void CheckTraces(int i)
        {
            // The (i < 0 || i >= NumOfTrace) guard keeps the array lookups below inside bounds.
            if (i < 0 || i >= NumOfTrace) return;
            //
            int TraceMeasType = GetTraceMeasId(TraceFormatVector[i]);
            //
            if (!Enum.IsDefined(typeof(TraceState), TraceStateVector[i]))
            {
                // Enum.IsDefined catches integer values that were cast into the enum but have no
                // named member, such as a corrupt value read from a file.
                TraceStateVector[i] = TraceState.OFF;
            }
            //
            if (!Enum.IsDefined(typeof(TraceMeas), TraceMeasVector[i]))
            {
                TraceMeasVector[i] = TraceMeas.Unassigned;
            }
            //
            if (!Enum.IsDefined(typeof(TraceFormat), TraceFormatVector[i]))
            {
                TraceFormatVector[i] = TraceFormat.Unassigned;
            }
            //
            if (TraceMeasVector[i] == TraceMeas.Unassigned) TraceMeasVector[i] = TraceMeas.S11;
            // Unassigned is first produced by the IsDefined checks above, so an undefined format
            // ends up as LogMag too.
            if (TraceFormatVector[i] == TraceFormat.Unassigned) TraceFormatVector[i] = TraceFormat.LogMag;
            //
            if (TraceFormatVector[i] != TraceFormat.LogMag &&
                TraceFormatVector[i] != TraceFormat.Phase &&
                TraceFormatVector[i] != TraceFormat.Smith &&
                TraceFormatVector[i] != TraceFormat.SWR)
            {
                // Smith stays accepted here, but it has no reference-level or points-per-division
                // check below.
                TraceFormatVector[i] = TraceFormat.LogMag;
            }
            //
            if (TraceFormatVector[i] == TraceFormat.LogMag)
            {
                // The LogMag limits apply only in LogMag format. Each format uses its own min/max
                // pair, but they all share the same RefLevelDefault.
                if (RefLevel[TraceMeasType, i].UiVal < RefLevelDbMin || RefLevel[TraceMeasType, i].UiVal > RefLevelDbMax)
                {
                    RefLevel[TraceMeasType, i].UiVal = RefLevelDefault;
                }
            }
            if (TraceFormatVector[i] == TraceFormat.Phase)
            {
                if (RefLevel[TraceMeasType, i].UiVal < RefLevelDegMin || RefLevel[TraceMeasType, i].UiVal > RefLevelDegMax)
                {
                    RefLevel[TraceMeasType, i].UiVal = RefLevelDefault;
                }
            }
            if (TraceFormatVector[i] == TraceFormat.SWR)
            {
                if (RefLevel[TraceMeasType, i].UiVal < RefLevelSwrMin || RefLevel[TraceMeasType, i].UiVal > RefLevelSwrMax)
                {
                    RefLevel[TraceMeasType, i].UiVal = RefLevelDefault;
                }
            }
            //
            if (RefPosition[TraceMeasType, i].UiVal < RefPositionMin || RefPosition[TraceMeasType, i].UiVal > RefPositionMax)
            {
                // The reference position has one range for every format, so it is checked without
                // regard to TraceFormatVector.
                RefPosition[TraceMeasType, i].UiVal = RefPositionDefault;
            }
            //
            if (TraceFormatVector[i] == TraceFormat.LogMag)
            {
                if (PointPerDivIdx[TraceMeasType, i].UiVal < 0 ||
                    PointPerDivIdx[TraceMeasType, i].UiVal > PointPerDiv_LogMag.Length - 1)
                {
                    // An index out of range is set to the last entry of the table rather than to
                    // 0. For example, with a 5-entry PointPerDiv_LogMag, a value of 7 or -1
                    // becomes 4.
                    PointPerDivIdx[TraceMeasType, i].UiVal = PointPerDiv_LogMag.Length - 1;
                }
            }
            if (TraceFormatVector[i] == TraceFormat.Phase)
            {
                if (PointPerDivIdx[TraceMeasType, i].UiVal < 0 ||
                    PointPerDivIdx[TraceMeasType, i].UiVal > PointPerDiv_Phase.Length - 1)
                {
                    PointPerDivIdx[TraceMeasType, i].UiVal = PointPerDiv_Phase.Length - 1;
                }
            }
            if (TraceFormatVector[i] == TraceFormat.SWR)
            {
                if (PointPerDivIdx[TraceMeasType, i].UiVal < 0 ||
                    PointPerDivIdx[TraceMeasType, i].UiVal > PointPerDiv_SWR.Length - 1)
                {
                    PointPerDivIdx[TraceMeasType, i].UiVal = PointPerDiv_SWR.Length - 1;
                }
            }
        }
        /// <summary>
        /// Makes sure the selected trace is displayed. It needs TraceSelected in 1..NumOfTrace,
        /// because it reads TraceStateVector[TraceSelected - 1]. If that trace is OFF, the first
        /// trace that isn't OFF becomes selected. For example, with trace 1 OFF and trace 3 not
        /// OFF, TraceSelected becomes 3.
        /// </summary>
        void SwSettingsAdjust()
        {
            // se tutte le tracce sono OFF, ne viene attivata una
            if (TraceStateVector[TraceSelected - 1] == TraceState.OFF)
            {
                // 0 marks "not found" for the search below, because valid selections start at 1.
                TraceSelected = 0;
                for (int i = 0; i < NumOfTrace; i++)
                {
                    if (TraceStateVector[i] != TraceState.OFF)
                    {
                        TraceSelected = i + 1;
                        break;
                    }
                }
                //
                if (TraceSelected == 0)
                {
                    // When all traces are OFF, trace 1 is selected and the trace menu is opened.
                    TraceSelected = 1;
                    LoadMenuTrace(0);
                }
                //
                TraceStateVector[TraceSelected - 1] = TraceState.ON;
            }
        }
        /// <summary>
        /// Packs one marker into six fields split by ';': enabled, selected, format type,
        /// frequency, abscissa unit and ordinate unit. LoadMkStatusFromString reads them back in
        /// the same order.
        /// </summary>
        string GenerateMkStatusString(int TraceIdx, int MkIdx)
        {
            string TmpStr = "";
            Marker Mk = markers[TraceIdx, MkIdx];
            // Convert.ToUInt32 rounds to the nearest integer and throws OverflowException if the
            // product is negative or too large for a uint.
            uint freq = Convert.ToUInt32(Mk.AbscissaValue * freqDivisor);
            TmpStr = Mk.Enabled.ToString() + ";" + Mk.Selected.ToString() + ";" + Mk.FormatType.ToString() + ";" + freq.ToString() + ";" + Mk.AbscissaUnit + ";" + Mk.OrdinateUnit;
            return TmpStr;
        }
        /// <summary>
        /// Reverses GenerateMkStatusString for markers[TraceIdx, MkIdx]. There is no catch here:
        /// fewer than six fields, or a field that can't be parsed, throws to the caller, and
        /// markers earlier in the parse may already be changed by then.
        /// </summary>
        void LoadMkStatusFromString(string MkStatusStr, int TraceIdx, int MkIdx)
        {
            Marker Mk = markers[TraceIdx, MkIdx];
            string[] substr = MkStatusStr.Split(';');
            Mk.Enabled = Convert.ToBoolean(substr[0]);
            Mk.Selected = Convert.ToBoolean(substr[1]);
            // The format name is matched without regard to case, because the ignoreCase argument
            // is true.
            Mk.FormatType = (Marker.FormatTypeEnum)Enum.Parse(typeof(Marker.FormatTypeEnum), substr[2], true);
            // The stored integer is scaled by the fixed factor 0.000001, while the saving side
            // multiplies by freqDivisor.
            Mk.AbscissaValue = Convert.ToDouble(substr[3]) * 0.000001;
            Mk.AbscissaUnit = substr[4];
            Mk.OrdinateUnit = substr[5];
        }
        TraceDisplayMode GetTraceDisplayMode(int val)
        {
            // The cast does no range check, so any int comes back as a TraceDisplayMode value,
            // named or not.
            TraceDisplayMode TraceDisplayMode = (TraceDisplayMode)val;
            return TraceDisplayMode;
        }
        /// <summary>
        /// Serializes the reference curve of trace TraceIdx as real;imag; pairs, and every value is
        /// followed by ';'. For example, two points give "r0;i0;r1;i1;". A null curve gives an
        /// empty string.
        /// </summary>
        string GenerateRefCurveString(int TraceIdx)
        {
            string TmpStr = "";
            BasicCplx[] curva = plotter1.YrefList[TraceIdx];
            if (plotter1.YrefList[TraceIdx] != null)
            {
                try
                {
                    for (int i = 0; i < curva.Length; i++)
                    {
                        //
                        TmpStr = TmpStr + curva[i].Real.ToString() + ";";
                        TmpStr = TmpStr + curva[i].Imag.ToString() + ";";
                    }
                }
                catch (SystemException)
                {
                    // Any SystemException thrown while building the string gives an empty string,
                    // never a partial one.
                    return "";
                }
            }
            return TmpStr;
        }
        /// <summary>
        /// Parses the output of GenerateRefCurveString back into a curve. If any value is outside
        /// -1000..1000, or if parsing fails, it returns null.
        /// </summary>
        BasicCplx[] LoadRefCurveFromString(string str)
        {
            bool loadError = false;
            //
            string[] values = str.Split(';');
            //
            int valIndx = 0;
            // The trailing ';' yields one empty last element, which is dropped here. For example,
            // "1;2;3;4;" splits into 5 parts, so (5-1)/2 = 2 points. An empty input splits into 1
            // part, giving a 0-length curve rather than null.
            int curvaLngt = (values.Length - 1) / 2;
            //
            BasicCplx[] curva;
            curva = new BasicCplx[curvaLngt];
            for (int i = 0; i < curvaLngt; i++)
            {
                // Every element is created before parsing, so the loop below can assign Real and
                // Imag to it directly.
                curva[i] = new BasicCplx(0.0, 0.0);
            }
            //
            try
            {
                for (int i = 0; i < curva.Length; i++)
                {
                    curva[i].Real = Convert.ToDouble(values[valIndx]);
                    valIndx++;
                    curva[i].Imag = Convert.ToDouble(values[valIndx]);
                    valIndx++;
                    // The range check runs after both parts are parsed, and the first bad point
                    // stops the loop.
                    if (curva[i].Real < -1000.0 || curva[i].Real > 1000.0)
                    {
                        loadError = true;
                        break;
                    }
                    if (curva[i].Imag < -1000.0 || curva[i].Imag > 1000.0)
                    {
                        loadError = true;
                        break;
                    }
                }
            }
            catch (SystemException)
            {
                // A FormatException or IndexOutOfRangeException from the parse is caught here, so
                // callers only need to test for null.
                return null;
            }
            if (loadError) return null;
            return curva;
        }

        #region dielectric

        /// <summary>
        /// Reads the cable list from the XML file in DeviceInfoHw.FolderPath: NCABLE entries, each
        /// with a name CABLEi and a velocity factor VFi. On any failure it writes a one-cable
        /// default file and tries once more. The retry flag is false on that second call, so the
        /// recursion stops after one round.
        /// </summary>
        void LoadDielectrics(bool retry = true)
        {
            string oneString;

            String FolderString_UFD = DeviceInfoHw.FolderPath;
            String dielectricFilePath = Path.Combine(FolderString_UFD, "Dieletric.xml");

            try
            {
                Xmlconfig DielectricPar = new Xmlconfig(dielectricFilePath, false);
                NCable = DielectricPar.Settings["NCABLE"].intValue;
                // The arrays are replaced before the loop. If a later read throws, NCable and the
                // arrays keep what has been set up to that point.
                CABLENAME = new string[NCable];
                CABLEVAL = new Double[NCable];

                for (int i = 0; i < NCable; i++)
                {
                    //AclParamNames
                    oneString = "CABLE" + i.ToString();
                    CABLENAME[i] = DielectricPar.Settings[oneString].Value;
                    //AclParamVals
                    oneString = "VF" + i.ToString();
                    CABLEVAL[i] = DielectricPar.Settings[oneString].floatValue;
                }

                // Integer division gives one page more than NCable/3. For example, NCable 2 gives
                // 1 page, NCable 3 gives 2 pages, and NCable 7 gives 3 pages.
                TotPageDielectric = NCable / 3 + 1;
            }

            catch (Exception)
            {
                // If the second attempt also fails, the error is swallowed and no message is
                // shown.
                if (retry) { SaveDielectrics(); LoadDielectrics(false); }
            }
        }

        /// <summary>
        /// Writes a default cable file holding a single RG-58 entry with DefaultDielectric as its
        /// factor. Any error is shown in a message box and not rethrown.
        /// </summary>
        void SaveDielectrics()
        {
            String FolderString_UFD = DeviceInfoHw.FolderPath;
            String dielectricFilePath = Path.Combine(FolderString_UFD, "Dieletric.xml");

            try
            {
                Xmlconfig DielectricPar = new Xmlconfig(dielectricFilePath, true);

                DielectricPar.Settings["NCABLE"].intValue = 1;
                DielectricPar.Settings["CABLE0"].Value = "RG-58";
                DielectricPar.Settings["VF0"].floatValue = (float)DefaultDielectric;

                DielectricPar.Save(dielectricFilePath);
            }
            catch (Exception ex)
            {
                string errMess = string.Format("SaveUseHwStatus error:\n{0}", ex.Message);
                MessageBox.Show(errMess);
            }
        }

        #endregion

        #region Shortcut
        //Function to manages shortcut key pressure
        protected override bool ProcessDialogKey(Keys keyData)
        {
            // Shortcut keys are tried first. Only when ManageKeyShortcut reports the key as
            // unhandled does the base dialog handling (Tab, Enter and similar) run.
            bool success = ManageKeyShortcut(keyData);
            if (success) return success;
            return base.ProcessDialogKey(keyData);
        }

        //Function to manages arrow function key pressure
       protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Masking with Keys.KeyCode drops the modifier bits, so Shift+Up or Ctrl+Down also
            // move the menu. Returning true keeps the key from reaching the focused control.
            if ((keyData & Keys.KeyCode) == Keys.Up)
            {
                CurrentMenu.UpArrFunction(1);
                return true;
            }
            else if ((keyData & Keys.KeyCode) == Keys.Down)
            {
                CurrentMenu.DownArrFunction(1);
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        } 

        //Function to manages function key shortcuts
        public bool ManageKeyShortcut(Keys keyData)
        {
            // Matches keyData as a whole, so a key with a modifier such as Ctrl+F2 matches no case
            // here. Those keys are handled in Form1_KeyDown.
            bool success = false;
            switch (keyData)
            {
                case Keys.F1:	// MODE menu
                    // F1 loads the mode menu but leaves success false, so ProcessDialogKey also
                    // passes the key on to the base handler.
                    LoadMenuMode(0);
                    break;
                case Keys.F2:	// FREQUENCY menu
                    LoadMenuDtf(0);
                    success = true;
                    break;
                case Keys.F3:	// SWEEP menu
                    // F3 opens the same DTF menu as F2.
                    LoadMenuDtf(0);
                    success = true;
                    break;
                case Keys.F4:	// POWER menu
                    LoadMenuPower(1);
                    // The menu is loaded first so that CurrentMenu points to it when its second
                    // button is invoked.
                    CurrentMenu.Btn2Function(1);
                    success = true;
                    break;
                case Keys.F5:	// TRACE menu
                    LoadMenuTrace(0);
                    success = true;
                    break;
                case Keys.F6:	// UTILITY menu
                    LoadMenuUtility(0);
                    success = true;
                    break;
                case Keys.F7:	// SETUP menu
                    LoadMenuSetup(1);
                    CurrentMenu.Btn1Function(1);
                    success = true;
                    break;
                case Keys.F8:	// MARKER menu
                    LoadMenuNormalMarker_1();
                    success = true;
                    break;
                case Keys.F12:	// close software
                    // The flag is set before Close, so it is already true while the form is
                    // closing.
                    FlagCloseSoftware = true;
                    Close();
                    success = true;
                    break;
                case Keys.Up:
                    // ProcessCmdKey consumes plain Up and Down before ProcessDialogKey runs, so
                    // these two cases act only when ManageKeyShortcut is called from elsewhere.
                    CurrentMenu.UpArrFunction(1);
                    success = true;
                    break;
                case Keys.Down:
                    CurrentMenu.DownArrFunction(1);
                    success = true;
                    break;
                case Keys.Right:
                    break;
                case Keys.F9:
                    break;
                case Keys.F10:
                    break;
                case Keys.F11:
                    break;
            }
            return success;
        }
        #endregion
        
        #region Form start
        /// <summary>
        /// Startup sequence. Each stage updates the loading form's message, and the order matters:
        /// defaults are set before the settings file is read, the menus exist before
        /// SwSettingsAdjust may open the trace menu, and the plot is initialised before the VNA
        /// thread starts.
        /// </summary>
        void Form1_Load(object sender, EventArgs e)
        {
            // load dell'unità batteria
            Thread.Sleep(timer1.Interval);
            // The battery device counts as open only when GetIdDeviceForBattery returns 1 and
            // OpenBattery(0) also returns 1. Otherwise timer1_Tick skips the battery read.
            if (!IsBatteryDevHandleOpened)
            {
                IdBattery = GetIdDeviceForBattery();
                if (IdBattery == 1)
                {
                    int ret = int.MinValue;
                    ret = OpenBattery(0);
                    if (ret == 1)
                    {
                        IsBatteryDevHandleOpened = true;
                    }
                }
            }
            
            // The timer starts after the battery check, so the first tick already sees the final
            // IsBatteryDevHandleOpened.
            timer1.Enabled = true;

            LoadForm = new LoadingForm();
			LoadForm.Show();
			LoadForm.SetLblMsg(DeviceInfoHw.NameProduct, "Init performace Monitor", DeviceInfoHw.Company);
            InitProcessCounter(); // inizializzazione del contatore prestazioni CPU

            Location = new Point(0, 0);
            ServiceMode = LoadServiceStatus();
            //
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
            TraceSelected = 1;
            LoadDielectrics();
			
			LoadForm.SetLblMsg(DeviceInfoHw.NameProduct, "Start UI Management", DeviceInfoHw.Company);
            //
            // attivazione della tastierina
            if (LoadUseKnobStatus())
            {
                //
                int err = PNA4500EncoderInterface.PNA4500EncoderInterfaceClass.OpenKnobConnection();
                //
                KnobConnected = (err == 0);
                // If the knob can't be opened, the form is closed, the loading form is closed, and
                // the rest of startup is skipped.
                if (!KnobConnected)
                {
                    MessageBox.Show("VNA_KnobOpenConnection() returns " + err.ToString(), "Keyboard error");
                    Close();
                    LoadForm.Close();
                    return;
                }
                else
                {
                    //
                    StartKnobThread();
                }
            }
			//
            LoadForm.SetLblMsg(DeviceInfoHw.NameProduct, "Configuring Hardware", DeviceInfoHw.Company);
            //
            // impongo un avvicinamento all'unita di configurazione hardware
            bool startercomplete = false;
            // With hardware disabled, startup counts as complete and the VNA thread is still
            // started.
            UseHW = LoadUseHwStatus();
            if (UseHW)
            {
                int err = PNA4500DllInterface.PNA4500DllInterfaceClass.StartHwManagemt();
                string errS = "DTF StartHwManagemt ";
                string errS2;
                errS2 = DeviceInfoHw.DecodingDeviceInfoHwError(err);
                errS += errS2;
                if (err == 0)
                {
                    startercomplete = true;
                }
                if (!startercomplete)
                {
                    MessageBox.Show(errS, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // SoftClose does not leave this method, so loading continues. Because
                    // startercomplete stays false, StartVnaThread is not called.
                    SoftClose();
                }
            }
            else
            {
                startercomplete = true;
            }
			
			LoadForm.SetLblMsg(DeviceInfoHw.NameProduct, "LoadSettings", DeviceInfoHw.Company);
            //
            GetMinMeasTime();
            CmdGetOutputPowerParam();
            CheckSettingsDirectory();
            SwSettingsLoad(SettingFilePath, true, false);
            SwSettingsCheck();
            ChkActiveMkFreq();
            AdjustCenterSpanFrequencies();
            //
            FreqMode = 0;
            //
            DtfMode = DTFMode.Auto;
            LoadMenuDtf(0);
            //
            SwSettingsAdjust();
            //
            CheckSavesDirectory();
            CheckPresetDirectory();
            //
            int idxCurve = TraceSelected - 1;
            // Even trace indices go on the left curve slot and odd ones on the right. For example,
            // TraceSelected 1 gives index 0 (left), and TraceSelected 2 gives index 1 (right).
            if ((idxCurve % 2) == 0)
            {
                plotter1.CurveSelectedLeftIdx = idxCurve;
            }
            else
            {
                plotter1.CurveSelectedRightIdx = idxCurve;
            }
            InitPlot(true);
            SetPlotGridType();

            plotter1.DisplayCalStatus = true;
            plotter1.DisplayPowerOutputLevel = true;

            plotter1.RedrawGrid();
            //
            if (startercomplete)
            {
                StartVnaThread();
            }
            //
            plotter1.markers = markers;
            //
            for (int i = 0; i < NumOfTrace; i++)
            {
                // Every marker X label is MHz, and the Y label and format follow each trace's
                // format. A format outside these four leaves the Y label unchanged.
                AssignTraceMkXlabel(i, "MHz");
                if (this.TraceFormatVector[i] == TraceFormat.LogMag)
                {
                    AssignTraceMkYlabel(i, "dB", Marker.FormatTypeEnum.LOG_MAG);
                }
                if (this.TraceFormatVector[i] == TraceFormat.Phase)
                {
                    AssignTraceMkYlabel(i, "°", Marker.FormatTypeEnum.PHASE);
                }
                if (this.TraceFormatVector[i] == TraceFormat.SWR)
                {
                    AssignTraceMkYlabel(i, "SWR", Marker.FormatTypeEnum.SWR);
                }
                if (this.TraceFormatVector[i] == TraceFormat.Smith)
                {
                    AssignTraceMkYlabel(i, "", Marker.FormatTypeEnum.SMITH);
                }
            }

            LoadForm.SetLblMsg(DeviceInfoHw.NameProduct, "", DeviceInfoHw.Company);
            LoadForm.Close();
            //
            this.Activate();
        }
        #endregion
        //
        void SoftClose()
        {
            // The flag is set before Close, the same way the F12 shortcut does it.
            FlagCloseSoftware = true;
            this.Close();
        }
        

        #region buttons and shortcut evets
        void btnTrace1_Click(object sender, EventArgs e)
        {
            // TraceSelected is 1-based, so button n selects trace n, which is index n-1 in the
            // trace vectors.
            TraceSelected = 1;
            SetTraceControl();
        }
        void btnTrace2_Click(object sender, EventArgs e)
        {
            TraceSelected = 2;
            SetTraceControl();
        }
        void btnTrace3_Click(object sender, EventArgs e)
        {
            TraceSelected = 3;
            SetTraceControl();
        }
        void btnTrace4_Click(object sender, EventArgs e)
        {
            TraceSelected = 4;
            SetTraceControl();
        }
        
        void btn6_Click(object sender, EventArgs e)
        {
            // The previous button is kept before the new one is recorded. The button number is
            // then passed to the matching callback of CurrentMenu.
            SelectedButton_Old = SelectedButton;
            SelectedButton = 6;
            CurrentMenu.Btn6Function(6);
        }
        void btn5_Click(object sender, EventArgs e)
        {
            SelectedButton_Old = SelectedButton;
            SelectedButton = 5;
            CurrentMenu.Btn5Function(5);
        }
        void btn4_Click(object sender, EventArgs e)
        {
            SelectedButton_Old = SelectedButton;
            SelectedButton = 4;
            CurrentMenu.Btn4Function(4);
        }
        void btn3_Click(object sender, EventArgs e)
        {
            SelectedButton_Old = SelectedButton;
            SelectedButton = 3;
            CurrentMenu.Btn3Function(3);
        }
        void btn2_Click(object sender, EventArgs e)
        {
            SelectedButton_Old = SelectedButton;
            SelectedButton = 2;
            CurrentMenu.Btn2Function(2);
        }
        void btn1_Click(object sender, EventArgs e)
        {
            SelectedButton_Old = SelectedButton;
            SelectedButton = 1;
            CurrentMenu.Btn1Function(1);
        }
        
        #endregion
        //
        #region other events

        void timer1_Tick(object sender, EventArgs e)
        {
            // ret starts at int.MinValue, so when no battery handle is open the ret == 0 branch
            // never runs.
            Int32 remainingCapacity = 0;
            bool flagACconnected = false;
            bool flagOnBattery = false;
            int ret = int.MinValue;
            GetCpuLoad();
            if (IsBatteryDevHandleOpened)
            {
                // shutdownPC is a form field filled by reference. When it comes back true after a
                // successful read, the application closes through SoftClose.
                ret = ReadBatteryInfos(ref flagOnBattery, ref remainingCapacity, ref flagACconnected, ref shutdownPC);
            }
            if (ret == 0)
            {
                GestioneBatt(flagOnBattery, remainingCapacity, flagACconnected);
                if (shutdownPC)
                {
                    SoftClose();
                }
            }
        }

        /// <summary>
        /// In the Ctrl branch, 112 to 119 are the KeyCode values of F1 to F8 and repeat the
        /// function-key shortcuts. Ctrl+G, M, K and H all run the Enter action. I, J and L are
        /// accepted but do nothing.
        /// </summary>
        void Form1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Control)
            {
                int val = (int)e.KeyCode;
                switch (val)
                {
                    case 73://  CTRL + "I"
                        break;
                    case 74://  CTRL + "J"
                        break;
                    case 76:	// CTRL + "L"
                        break;
                    case 112:	// CTRL + "F1"	- MODE menu
                        LoadMenuMode(0);
                        return;
                    case 113:	// CTRL + "F2"	- FREKUENCY menu
                        LoadMenuDtf(0);
                        return;
                    case 114:	// CTRL + "F3"	- SWEEP menu
                        LoadMenuDtf(0);
                        return;
                    case 115:	// CTRL + "F4"	- POWER menu
                        LoadMenuPower(1);
                        CurrentMenu.Btn2Function(1);
                        return;
                    case 116:	// CTRL + "F5"	- TRACE menu
                        LoadMenuTrace(0);
                        return;
                    case 117:	// CTRL + "F6"	- UTILITY menu
                        LoadMenuUtility(0);
                        return;
                    case 118:	// CTRL + "F7"	- SETUP menu
                        LoadMenuSetup(1);
                        CurrentMenu.Btn1Function(1);
                        return;
                    case 119:	// CTRL + "F8"	- MARKER menu
                        LoadMenuNormalMarker_1();
                        return;
                    case 71:// CTRL + "G"
                        // After the Enter action, focus moves to the edit box with its text
                        // selected, but only when the action left text in it.
                        CurrentMenu.EnterFunction(1);
                        if (txtParamEdit.Text != "")
                        {
                            this.ActiveControl = txtParamEdit;
                            txtParamEdit.SelectAll();
                        }
                        return;
                    case 77:// CTRL + "M"
                        CurrentMenu.EnterFunction(1);
                        if (txtParamEdit.Text != "")
                        {
                            this.ActiveControl = txtParamEdit;
                            txtParamEdit.SelectAll();
                        }
                        return;
                    case 75:// CTRL + "K"
                        CurrentMenu.EnterFunction(1);
                        if (txtParamEdit.Text != "")
                        {
                            this.ActiveControl = txtParamEdit;
                            txtParamEdit.SelectAll();
                        }
                        return;
                    case 72://	CTRL + "H"
                        CurrentMenu.EnterFunction(1);
                        if (txtParamEdit.Text != "")
                        {
                            this.ActiveControl = txtParamEdit;
                            txtParamEdit.SelectAll();
                        }
                        return;
                }
            }
            else
            {
                // Without Ctrl, only Enter and Page Up have an effect. The other listed keys are
                // swallowed cases with no action.
                switch (e.KeyValue)
                {
                    case 13:	// ENTER
                        CurrentMenu.EnterFunction(1);
                        if (txtParamEdit.Text != "")
                        {
                            this.ActiveControl = txtParamEdit;
                            txtParamEdit.SelectAll();
                        }
                        break;
                    case 33://	PAGE UP
                        CurrentMenu.UpRightFunction(1);
                        break;
                    case 34://	PAGE DOWN
                        break;
                    case 35://	END
                        break;
                    case 36://	HOME
                        break;
                    case 37://	ARROW LEFT
                        break;
                    case 38://	ARROW UP
                        break;
                    case 39://	ARROW RIGTH
                        break;
                    case 40://	ARROW DOWN
                        break;
                    case 46://	DEL
                        break;
                }
            }
        }
        /// <summary>
        /// Shutdown runs in order: settings are saved first, the knob thread stops before its
        /// connection closes, and the VNA thread stops before StopHwManagemt. StopHwManagemt is
        /// called whether or not hardware was started.
        /// </summary>
        void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            SwSettingsSave(SettingFilePath);
            //
            if (KnobConnected)
            {
                StopKnobThread();
                PNA4500EncoderInterface.PNA4500EncoderInterfaceClass.CloseKnobConnection();
            }
            //
            StopVnaThread();
            //
            PNA4500DllInterface.PNA4500DllInterfaceClass.StopHwManagemt();
            //
            timer1.Enabled = false;

            ResetEnUsCulture();
        }
        #endregion
        //
        #region marker menus
        void LoadMenuNormalMarker_1()
        {
            // Page 1 of 3 covers markers 1 to 4 (indices 0 to 3) of the selected trace. The Menu
            // constructor takes six label/state pairs, then six button callbacks, then ten further
            // handlers in fixed positions, with Fnull filling unused positions.
            labelMM.Text = "MARKER";
            DimmedButton(0);
            CurrentMenu = new Menu(
                "Marker 1", GetMarkerState(TraceSelected - 1, 0),
                "Marker 2", GetMarkerState(TraceSelected - 1, 1),
                "Marker 3", GetMarkerState(TraceSelected - 1, 2),
                "Marker 4", GetMarkerState(TraceSelected - 1, 3),
                "Edit", "",
                "- Marker -", "1/3",
                MenuMarkerNormal_Button_1,
                MenuMarkerNormal_Button_1,
                MenuMarkerNormal_Button_1,
                MenuMarkerNormal_Button_1,
                MenuMarkerNormal_Button_1,
                MenuMarkerNormal_Button_1,
                SetMkFreqIncr,
                Fnull,
                SetMkFreq,
                Fnull,
                Fnull,
                MkFreqUp,
                MkFreqDown,
                Fnull,
                Fnull,
                Fnull
            );
            SelectedMenu = MenuList.MARKER_NORMAL_1;
            LoadMenu(CurrentMenu);
            //
            if (AtLeastOneMarkerEnabled(TraceSelected - 1))
            {
                // GetSelectedMarker gives a 0-based index, and SelectedMarker is 1-based.
                SelectedMarker = GetSelectedMarker(TraceSelected - 1) + 1;
                DisplaySelMarkerFreq();
            }
            else
            {
                txtParamEdit.Text = "";
            }
            ClearButtonUnderline();
            lblParamName.Focus();
            this.ActiveControl = txtParamEdit;
        }
        /// <summary>
        /// Buttons 1 to 4 select marker btn and toggle its state through UpdateMarkersState, but
        /// only while the selected trace is not OFF. The menu is then rebuilt so the button states
        /// refresh. Button 5 opens the single-marker menu, and button 6 moves to page 2.
        /// </summary>
        int MenuMarkerNormal_Button_1(int btn)
        {
            SelectedButton = btn;
            switch (btn)
            {
                case 1: //Marker 1
                case 2: //Marker 2
                case 3: //Marker 3
                case 4: //Marker 4
                    if (TraceStateVector[TraceSelected - 1] != TraceState.OFF)
                    {
                        SelectedMarker = btn;
                        UpdateMarkersState(TraceSelected - 1, SelectedMarker - 1);
                        LoadMenuNormalMarker_1();
                        lblParamName.Text = "";
                        txtParamEdit.Text = "";
                        DisplaySelMarkerFreq();
                        this.ActiveControl = txtParamEdit;
                    }
                    break;
                case 5: //EDIT
                    LoadMenuSingleMarker(SelectedMarker);
                    DisplaySelMarkerFreq();
                    break;
                case 6: //1/3
                    LoadMenuNormalMarker_2();
                    break;
            }
            return 0;
        }
        /// <summary>
        /// Lists the enabled and selected flags of every marker of the selected trace in a message
        /// box.
        /// </summary>
        void debugFunction()
        {
            string mess = "";
            for (int i = 0; i < MARKER_PER_TRACE; i++)
            {
                mess = mess + i.ToString() + ": ";
                mess = mess + "enabled:" + markers[TraceSelected - 1, i].Enabled.ToString();
                mess = mess + " selected:" + markers[TraceSelected - 1, i].Selected.ToString();
                mess = mess + "\n\r";
            }
            MessageBox.Show(mess);
        }
        /// <summary>
        /// Page 2 of 3 covers markers 5 to 8, which are indices 4 to 7, and it uses the same
        /// handler layout as page 1.
        /// </summary>
        void LoadMenuNormalMarker_2()
        {
            labelMM.Text = "MARKER";
            DimmedButton(0);
            CurrentMenu = new Menu(
                "Marker 5", GetMarkerState(TraceSelected - 1, 4),
                "Marker 6", GetMarkerState(TraceSelected - 1, 5),
                "Marker 7", GetMarkerState(TraceSelected - 1, 6),
                "Marker 8", GetMarkerState(TraceSelected - 1, 7),
                "Edit", "",
                "- Marker -", "2/3",
                MenuMarkerNormal_Button_2,
                MenuMarkerNormal_Button_2,
                MenuMarkerNormal_Button_2,
                MenuMarkerNormal_Button_2,
                MenuMarkerNormal_Button_2,
                MenuMarkerNormal_Button_2,
                SetMkFreqIncr,
                Fnull,
                SetMkFreq,
                Fnull,
                Fnull,
                MkFreqUp,
                MkFreqDown,
                Fnull,
                Fnull,
                Fnull
            );
            SelectedMenu = MenuList.MARKER_NORMAL_2;
            LoadMenu(CurrentMenu);
            //
            if (AtLeastOneMarkerEnabled(TraceSelected - 1))
            {
                SelectedMarker = GetSelectedMarker(TraceSelected - 1) + 1;
                DisplaySelMarkerFreq();
            }
            else
            {
                txtParamEdit.Text = "";
            }
            ClearButtonUnderline();
            //
            lblParamName.Focus();
            this.ActiveControl = txtParamEdit;
        }
        int MenuMarkerNormal_Button_2(int btn)
        {
            SelectedButton = btn;
            switch (btn)
            {
                case 1: //Marker 5
                case 2: //Marker 6
                case 3: //Marker 7
                case 4: //Marker 8
                    if (TraceStateVector[TraceSelected - 1] != TraceState.OFF)
                    {
                        // Buttons are offset by 4 on this page. For example, button 2 selects
                        // marker 6, which is index 5 in markers.
                        SelectedMarker = btn + 4;
                        UpdateMarkersState(TraceSelected - 1, SelectedMarker - 1);
                        LoadMenuNormalMarker_2();
                        lblParamName.Text = "";
                        txtParamEdit.Text = "";
                        DisplaySelMarkerFreq();
                        this.ActiveControl = txtParamEdit;
                    }
                    break;
                case 5: //EDIT
                    LoadMenuSingleMarker(SelectedMarker);
                    DisplaySelMarkerFreq();
                    break;
                case 6: //2/3
                    LoadMenuNormalMarker_3();
                    break;
            }
            return 0;
        }
        
        /// <summary>
        /// Gives "Marker" followed directly by the number, with no space. For example, 3 gives
        /// "Marker3".
        /// </summary>
        string GetMKName(int SelectedParameter)
        {
            string MKName = "";
            MKName = "Marker" + SelectedParameter.ToString();
            return MKName;
        }
        /// <summary>
        /// Takes a 0-based marker index. Every marker except index 0 gets the label "Delta", so the
        /// first button of marker 1's single menu has an empty label.
        /// </summary>
        string GetDeltaEn(int SelectedParameter)
        {
            string DeltaState = "";
            if (SelectedParameter != 0)
            {
                DeltaState = "Delta";
            }
            return DeltaState;
        }
        /// <summary>
        /// Page 3 of 3 holds only Layout and All Off. Every knob and edit handler is Fnull, and
        /// this page does not move focus to the edit box.
        /// </summary>
        void LoadMenuNormalMarker_3()
        {
            labelMM.Text = "MARKER";
            DimmedButton(0);
            CurrentMenu = new Menu(
                "Marker Layout", "",
                "All Off", "",
                "", "",
                "", "",
                "", "",
                "- Marker -", "3/3",
                MenuMarkerMain_Button,
                MenuMarkerMain_Button,
                MenuMarkerMain_Button,
                MenuMarkerMain_Button,
                MenuMarkerMain_Button,
                MenuMarkerMain_Button,
                Fnull,
                Fnull,
                Fnull,
                Fnull,
                Fnull,
                Fnull,
                Fnull,
                Fnull,
                Fnull,
                Fnull
            );
            SelectedMenu = MenuList.MARKER_MAIN;
            LoadMenu(CurrentMenu);
            ClearButtonUnderline();
            if (AtLeastOneMarkerEnabled(TraceSelected - 1))
            {
                SelectedMarker = GetSelectedMarker(TraceSelected - 1) + 1;
                DisplaySelMarkerFreq();
            }
            else
            {
                txtParamEdit.Text = "";
            }
            lblParamName.Focus();
        }
        /// <summary>
        /// Button 1 opens the layout menu, and button 2 turns off every marker of the selected
        /// trace and clears the edit fields. Button 6 returns to page 1, and buttons 3 to 5 do
        /// nothing.
        /// </summary>
        int MenuMarkerMain_Button(int btn)
        {
            SelectedButton = btn;
            switch (btn)
            {
                case 1: //Layout
                    LoadMenuMkLayout1(0);
                    break;
                case 2: //All Off
                    AllMkOff(TraceSelected - 1);
                    lblParamName.Text = "";
                    txtParamEdit.Text = "";
                    break;
                case 6: //1/3
                    LoadMenuNormalMarker_1();
                    break;
            }
            return 0;
        }
        /// <summary>
        /// Opens the Delta, Max/Min and Track menu for marker SelectedParameter, which is 1-based.
        /// The state helpers receive 0-based trace and marker indices.
        /// </summary>
        void LoadMenuSingleMarker(int SelectedParameter)
        {
            SelectedMarker = SelectedParameter;
            labelMM.Text = "MARKER" + SelectedMarker.ToString();
            DimmedButton(0);
            CurrentMenu = new Menu(
                GetDeltaEn(SelectedMarker - 1), GetDeltaState(TraceSelected - 1, SelectedMarker - 1),
                "Max/Min", GetMaxMinState(TraceSelected - 1, SelectedMarker - 1),
                "Track", GetTrackState(TraceSelected - 1, SelectedMarker - 1),
                "", "",
                "", "",
                "- Back -", "",
                MenuMarkerSingle_Button,
                MenuMarkerSingle_Button,
                MenuMarkerSingle_Button,
                MenuMarkerSingle_Button,
                MenuMarkerSingle_Button,
                MenuMarkerSingle_Button,
                MKnext,
                Fnull,
                SetMkFreq,
                Fnull,
                Fnull,
                MKnextUp,
                MKnextDown,
                Fnull,
                Fnull,
                Fnull
            );
            // The page identifier is set before LoadMenu displays CurrentMenu, the same order the
            // other marker menus use.
            SelectedMenu = MenuList.MARKER_NORMAL_2;
            LoadMenu(CurrentMenu);
            //
            DisplaySelMarkerFreq();
            ClearButtonUnderline();
            //
            lblParamName.Focus();
            this.ActiveControl = txtParamEdit;
        }

        #endregion
    }
}
