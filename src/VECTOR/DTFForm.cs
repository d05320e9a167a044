/*
 * Part of the main distance-to-fault form of a vector network analyzer: constants, the fields that
 * hold trace, sweep, marker and calibration state, and a set of helpers. The helpers convert
 * measured values (radians to degrees, linear to dB, polar to complex, reflection coefficient to
 * impedance or VSWR), read CPU load through Windows performance counters, and poll a battery HID
 * device to refresh the battery icons. They also build sweep frequency tables in Hz and pack
 * commands into byte buffers for DecodeCmdVNALib. Both command senders call UpdateMeasStatus and
 * UpdateTracesStatus first, so MeasurementConfig and TracesStatus are refreshed before they are
 * serialized.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using FTD2XX_NET;
using System.Diagnostics;
using System.Drawing.Printing;
using PNA4500EncoderInterface;
using PNA4500DllInterface;
using PNA4500batteryInteface;

namespace VECTOR
{
    /// <summary>
    /// Main software form class of <b>DTF</b>
    /// </summary>
    public partial class DTFForm : Form
    {
        #region constants

        ///==================================================  constants  ========================

        /// <summary>
        /// Measurement status mask symbol for measurement parameter display on 4 traces
        /// </summary>
        private const int MEAS_STATUS_MASK_S11 = 0x00000001;

        /// <summary>
        /// Measurement status mask symbol for measurement parameter display on 4 traces
        /// </summary>
        private const int MEAS_STATUS_MASK_S21 = 0x00000002;

        /// <summary>
        /// Measurement status mask symbol for measurement parameter display on 4 traces
        /// </summary>
        private const int MEAS_STATUS_MASK_S22 = 0x00000004;

        /// <summary>
        /// Measurement status mask symbol for measurement parameter display on 4 traces
        /// </summary>
        private const int MEAS_STATUS_MASK_S12 = 0x00000008;

        /// <summary>
        /// Measurement status mask symbol for measurement parameter display on 4 traces
        /// </summary>
        private const int MEAS_STATUS_MASK_REF = 0x00000010;

        /// <summary>
        /// Measurement status mask symbol for measurement parameter display on 4 traces
        /// </summary>
        private const int MEAS_STATUS_MASK_MEAS = 0x00000020;

        /// <summary>
        /// Measurement status mask symbol for CwDbgFlg
        /// </summary>
        private const int MEAS_STATUS_MASK_CWDBG = 0x00000001;

        /// <summary>
        /// Maximum trace number
        /// </summary>
        private const int TRACE_NUMBER = 4;

        /// <summary>
        /// Maximum trace format number
        /// </summary>
        private const int TRACE_FORMAT_NUMBER = 8;

        /// <summary>
        /// String formatting symbol for frequency display
        /// </summary>
        private const string FREQ_FORMAT = "###0.000000";

        /// <summary>
        /// String formatting symbol for marker frequency display
        /// </summary>
        private const string FREQ_FORMAT_MARKER = "##0.000000";

        /// <summary>
        /// String formatting symbol for marker amplitude display
        /// </summary>
        private const string AMPL_FORMAT_MARKER = "+##0.00;-##0.00;+##0.00";

        /// <summary>
        /// String formatting symbol for marker amplitude display
        /// </summary>
        private const string AMPL_FORMAT_MARKER2 = "+##0.000;-##0.000;+##0.000";

        /// <summary>
        /// String formatting symbol for amplitude display in dB
        /// </summary>
        private const string AMPL_DB_FORMAT = "+##0.00;-##0.00;+##0.00";

        /// <summary>
        /// String formatting symbol for phase display in degree
        /// </summary>
        private const string AMPL_DEG_FORMAT = "+##0.00;-##0.00;+##0.00";

        /// <summary>
        /// String formatting symbol for the real part of the complex number
        /// </summary>
        private const string AMPL_CPLX_RE_FORMAT = "0.00;-0.00;0.00";

        /// <summary>
        /// String formatting symbol for the imaginary part of the complex number
        /// </summary>
        private const string AMPL_CPLX_IM_FORMAT = "0.00";

        /// <summary>
        /// Number of markers per displayed trace
        /// </summary>
        private const int MARKER_PER_TRACE = 8;

        /// <summary>
        /// Marker 1 array index
        /// </summary>
        private const int MARKER_01_INDEX = 0;

        /// <summary>
        /// Marker 2 array index
        /// </summary>
        private const int MARKER_02_INDEX = 1;

        /// <summary>
        /// Marker 3 array index
        /// </summary>
        private const int MARKER_03_INDEX = 2;

        /// <summary>
        /// Marker 4 array index
        /// </summary>
        private const int MARKER_04_INDEX = 3;

        /// <summary>
        /// Marker 5 array index
        /// </summary>
        private const int MARKER_05_INDEX = 4;

        /// <summary>
        /// Marker 6 array index
        /// </summary>
        private const int MARKER_06_INDEX = 5;

        /// <summary>
        /// Marker 7 array index
        /// </summary>
        private const int MARKER_07_INDEX = 6;

        /// <summary>
        /// Marker 8 array index
        /// </summary>
        private const int MARKER_08_INDEX = 7;

        /// <summary>
        /// Default power offset when internal attenuator is 50dB
        /// </summary>
        private const int DEFAULT_MAX_OUTPUT_POWER_ATTENUATION = 50;

        /// <summary>
        /// Default power offset when internal attenuator is 0dB
        /// </summary>
        private const int DEFAULT_MAX_OUTPUT_POWER_AT0dB = 10;

        /// <summary>
        /// Default output power 
        /// </summary>
        private const int DEFAULT_OUTPUT_POWER = 0;

        /// <summary>
        /// Distinct single-bit values, so several conditions can be tested in one status word with
        /// a bitwise AND.
        /// </summary>
        private const int VNA_STATUS_CAL_TERM_FLG = 0x00000001;
        private const int VNA_STATUS_OVERLOAD_R = 0x00000002;
        private const int VNA_STATUS_OVERLOAD_M = 0x00000004;

        #endregion constants

        #region UI constants
        ///==================================================  UI constants  ================

        #region menu label strings

        ///==================================================  menu label strings  ================

        private const string STR__RANGE = "Range";
        /// <summary>
        /// Labels for the DTF menu buttons; the BUT_NB__ constants below give the button slots they
        /// are tied to.
        /// </summary>
        private const string STR__RANGE_STEP = "Range Step";
        private const string STR__DIELECTRIC = "Dielectric";
        private const string STR__WINDOW = "Window";
        private const string STR__DTF_MODE = "Dtf Mode";

        #endregion menu label strings

        #region value to string formats

        ///==================================================  value to string formats  ================
        private const string TO_STR__RANGE = "F2";
        /// <summary>
        /// Fixed-point formats with two decimals for range and three for dielectric, applied before
        /// the STR_FMT__ templates below.
        /// </summary>
        private const string TO_STR__DIELECTRIC = "F3";

        #endregion value to string formats

        #region value strings formats

        ///==================================================  value strings formats  ================
        private const string STR_FMT__RANGE = "{0}m";
        /// <summary>
        /// Worked example: a dielectric of 0.66 formatted with "F3" gives "0.660", and this
        /// template turns it into "0.660VF". A range of 100 with "F2" and "{0}m" gives "100.00m".
        /// </summary>
        private const string STR_FMT__DIELECTRIC = "{0}VF";

        #endregion value strings formats

        #region Buttons Numbers

        ///==================================================  Buttons Numbers  ================

        private const int BUT_NB__NONE = 0;
        private const int BUT_NB__DIELECTRIC = 1;
        private const int BUT_NB__RANGE = 2;
        private const int BUT_NB__WINDOW = 3;
        /// <summary>
        /// No constant is defined for button number 4.
        /// </summary>
        private const int BUT_NB__DTF_MODE = 5;

        #endregion Buttons Numbers

        #endregion UI constants

        #region marker symbols

        ///==================================================  marker symbols  ================
        private const string STR_MARKER_ON = "ON";
        /// <summary>
        /// Text shown in a marker state cell: "ON" when enabled, "-" when off, "SELECTED" for the
        /// marker being edited.
        /// </summary>
        private const string STR_MARKER_OFF = "-";
        private const string STR_MARKER_ON_SELECT = "SELECTED";

        #endregion marker symbols

        #region DTF constants
        ///==================================================  DTF constants  ========================
        private const double lightSpeed = 299792458d;
        /// <summary>
        /// Multiplier from MHz to Hz, used when building frequency tables. For example, 15.5 MHz *
        /// 1000000 = 15500000 Hz.
        /// </summary>
        private const double freqDivisor = 1000000d; //[MHz]
        #endregion DTF constants

        #region defines to move

        #region VNA parameters constants

        ///==================================================  VNA parameters constants  ================
        // globals
        private const double StartFrequencyDefault = 1.0;   // MHz
        private const double StopFrequencyDefault = 30.0;   // MHz
        /// <summary>
        /// The defaults agree with each other: center (1 + 30) / 2 = 15.5 MHz and span 30 - 1 = 29
        /// MHz.
        /// </summary>
        private const double CenterFrequencyDefault = 15.5; // MHz
        private const double FrequencySpanDefault = 29.00;  // MHz
        private const double StartFrequencyFromFileDefault = 1.0;   // MHz
        private const double StopFrequencyFromFileDefault = 3000.0;   // MHz
        /// <summary>
        /// The from-file defaults follow the same rule: (1 + 3000) / 2 = 1500.5 MHz and 3000 - 1 =
        /// 2999 MHz.
        /// </summary>
        private const double CenterFrequencyFileDefault = 1500.5; // MHz
        private const double FrequencySpanFromFileDefault = 2999.00;  // MHz
        private const int PointPerDivIdx_dB_Default = 3;    // Index 3 <=> 10 dB per div
        private const int PointPerDivIdx_Deg_Default = 3;   // Index 3 <=> 90 deg per div
        private const int PointPerDivIdx_SWR_Default = 0;   // Index 0 <=> 0.2 SWR per div
        private const double RefLevelDefault = 0.0;    // dB/deg
        private const double RefPositionDefault = 10.0;   // full scale
        private const double RefPositionForCalibrationDefault = 5.0;   // full scale
        private const double RefPositionSwrDefault = 0.0;    // full scale
        /// <summary>
        /// Sweep time is in milliseconds and point time in microseconds. Both are sent to the
        /// instrument as 4-byte integers in the sweep table command.
        /// </summary>
        private const int SweepTimeDefault = 1000;   // ms
        private const int MeasPointTimeDefault = 25;     // us
        /// <summary>
        /// 401 points give 400 equal steps. With the default 29 MHz span, each step is 29 / 400 =
        /// 0.0725 MHz, which is 72500 Hz.
        /// </summary>
        private const int SweepPointNDefault = 401;
        private const int BwFilterIdxDefault = 0;     // 300 Hz (100 Hz if internal references are used)

        #endregion VNA parameters constants

        #region VNA parameters limits

        ///==================================================  VNA parameters limits  ================
        // globals
        private const double MinFreq = 0.1;		// MHz
        private const double MaxFreq = 3000.0;      // MHz
        private const int SweepTimeMax = 60000; // ms 
        private const int SweepTimeMin = 10;    // ms 
        /// <summary>
        /// The number of sweep points must stay at 2 or more, because GenerateFreqTable divides the
        /// span by (points - 1). The minimum of 11 keeps this true.
        /// </summary>
        private const int SweepPointNMin = 11;
        private const int SweepPointNMax = 16001;
        private const double RefLevelDbMin = -100.0;     // dB
        private const double RefLevelDbMax = 100.0;      // dB
        private const double RefLevelDegMin = -180.0;    // deg
        private const double RefLevelDegMax = 180.0;     // deg
        private const double RefLevelSwrMin = 0.0;       // SWR
        private const double RefLevelSwrMax = 200.0;     // SWR
        private const double RefPositionMin = 0.0;       // full scale
        private const double RefPositionMax = 10.0;      // full scale
        private const double MinimumSpan = 0.000001;

        #endregion VNA parameters limits

        #region DTF parameters limits

        ///==================================================  DTF parameters limits  ================
        // globals
        private const double MinDielectric = 0.001;   // Vf
        /// <summary>
        /// The velocity factor is kept strictly between 0 and 1.
        /// </summary>
        private const double MaxDielectric = 0.999;   // Vf
        private const double DefaultDielectric = 0.66;    // Vf
        private const double MinRange = 0.01;    // m
        /// <summary>
        /// Range limits and default are in meters, as the "{0}m" display template shows.
        /// </summary>
        private const double MaxRange = 100000.0;    // m
        private const double DefaultRange = 100.0;   // m
        private const int DefaultWindow = 0;     // None
        #endregion DTF parameters limits

        #endregion defines to move

        #region VNA Display MenuCalibration

        ///==================================================  VNA Display MenuCalibration  ================
        private const int CAL_3TERMS = 0x01;
        /// <summary>
        /// CAL_DONE equals CAL_3TERMS | CAL_DONE_FACTORY (0x01 | 0x02), so testing (x &amp;
        /// CAL_DONE) == CAL_DONE requires both bits to be set.
        /// </summary>
        private const int CAL_DONE_FACTORY = 0x02;
        private const int CAL_DONE = 0x03;

        /// <summary>
        /// Sequential codes naming one calibration standard each, unlike the bit flags below.
        /// </summary>
        private const int CAL_3TERMS_OPEN = 0x01;
        private const int CAL_3TERMS_SHORT = 0x02;
        private const int CAL_3TERMS_LOAD = 0x03;
        private const int CAL_3TERMS_THROUGH = 0x04;

        /// <summary>
        /// Bit flags that can be combined. For example, open, short and load all done gives 0x01 |
        /// 0x02 | 0x04 = 0x07.
        /// </summary>
        private const int CAL_OPEN_OK = 0x01;
        private const int CAL_SHORT_OK = 0x02;
        private const int CAL_LOAD_OK = 0x04;
        private const int CAL_THROUGH_OK = 0x08;
        #endregion VNA Display MenuCalibration

        #region VNA Display MenuRecall

        #endregion VNA Display MenuRecall

        #region defines for USB HW comunication

        ///==================================================  defines for USB HW comunication  ================
        // protocol
        private const int USB_PACKET_SIZE = 64;

        // New commands interface from PC GUI to VNA
        private const int CMD_SWEEP_TABLE = 4;//0x04;     // Command to program the sweep table (send measurement distribution), a way to inform VNA start measure

        // New commands interface from VNA to PC GUI
        private const int CMD_RECV_DATA = 5;//0x05;       // Get the measurement data
        /// <summary>
        /// Command codes passed as the first argument of DecodeCmdVNALib. The hex value in each
        /// trailing comment matches its decimal value.
        /// </summary>
        private const int CMD_START_CAL = 6;//0x06;       // Inform VNA connector is change, need to calibration
        private const int CMD_RESET_FLG_CAL_TERM = 7;//0x07;       // Inform VNA reset flag status 7th bit
        private const int CMD_SET_MEAS = 8;//0x08;       // Inform VNA which bit should be measurement
        private const int CMD_SAVE_PRES_CALIB = 9;//0x09;       // Inform VNA to save the Pres calibration data to EEPROM
        private const int CMD_LOAD_PRES_CALIB = 10;//0x0A;       // Inform VNA to read the Pres calibration data from EEPROM
        private const int CMD_GET_MIN_MEAS_TIME = 11;//0x0B;       // Inform VNA to read the minimum sweep time
        private const int CMD_SET_FREQ_AND_LEVEL = 12;//0x0C;       // Inform VNA to output the freq and level
        private const int VNA_CMD_GET_CALIB_DISC_FREQ = 13;//0x0D;       // Read the discontinuity frequencies
        private const int VNA_CMD_GET_OUTPUT_LEVEL_PARAM = 14;//0x0E;       // Read the output level parameters
        /// <summary>
        /// No command with code 15 is defined among these constants.
        /// </summary>
        private const int VNA_CMD_GET_INFO_DEV = 16;//0x10;

        /// <summary>
        /// Written in hex, unlike the codes above: 0x84 is decimal 132.
        /// </summary>
        private const int VNA_CMD_DTF_CALCULATION = 0x84;

        #endregion defines for USB HW comunication

        #region fields

        ///==================================================  fields  ================
        public float[] GlobalMeasData;
        /// <summary>
        /// Buffer and busy flags that are public, so other classes can reach them directly.
        /// </summary>
        public bool flagGlobalMeasBusy_VnaThread;
        public bool flagGlobalMeasBusy_SaveTrace;
        /// <summary>
        /// Checked in CmdReadSweepData: while it is visible, the reading thread yields briefly so
        /// the form can redraw.
        /// </summary>
        private LoadingForm LoadForm;
        private BackgroundWorker bw;
        private bool UseHW;
        private bool ServiceMode;
        public DeviceInfoHwClass DeviceInfoHw;
        private bool IsEnUsCulture;
        private CultureInfo curr_Culture;
        private CultureInfo curr_UICulture;
        public int NewInstrumentModeId;
        public bool FlagCloseSoftware;
        private bool KnobConnected;
        private Thread KnobThread;
        private bool RunKnobThread;
        private DoubleParameter StepKnobRatio;
        /// <summary>
        /// Current page and page count for the dielectric selection list.
        /// </summary>
        private int PageDielectric;
        private int TotPageDielectric;
        private int NCable;
        /// <summary>
        /// Cable names and values, with NCable as the count.
        /// </summary>
        private string[] CABLENAME;
        private double[] CABLEVAL;
        private int TraceSelected;
        /// <summary>
        /// Each per-trace array is indexed by trace number, up to TRACE_NUMBER (4). TraceSelected
        /// picks the active entry.
        /// </summary>
        private TraceState[] TraceStateVector;
        private TraceMeas[] TraceMeasVector;
        private TraceFormat[] TraceFormatVector;
        private TraceDisplayMode[] TraceDisplayModeVector;
        private TraceAdvOption[] TraceAdvOptionVector;
        private int[] TraceDielectricVector;
        private bool UICalibMode;
        private bool HWCalibMode;
        /// <summary>
        /// A second set of per-trace arrays, with the same shape as the current ones above.
        /// </summary>
        private TraceState[] OldTraceStateVector;
        private TraceMeas[] OldTraceMeasVector;
        private TraceFormat[] OldTraceFormatVector;
        private TraceDisplayMode[] OldTraceDisplayModeVector;
        private TraceAdvOption[] OldTraceAdvOptionVector;
        private double[] PointPerDiv_Unassigned;
        private double[] PointPerDiv_LogMag;
        private double[] PointPerDiv_Smith;
        private double[] PointPerDiv_Phase;
        private double[] PointPerDiv_Delay;
        private double[] PointPerDiv_Polar;
        private double[] PointPerDiv_LinMag;
        private double[] PointPerDiv_SWR;
        private List<double[]> PointPerDivPreset;
        /// <summary>
        /// Two-dimensional parameter grids.
        /// </summary>
        private IntParameter[,] PointPerDivIdx;
        private DoubleParameter[,] RefLevel;
        private DoubleParameter[,] RefPosition;
        private bool CwDbgFlg;
        private UshortParameter CwStopPointIdx;
        /// <summary>
        /// The frequency parameters are read through UiVal in MHz. GenerateFreqTable converts them
        /// to Hz.
        /// </summary>
        private DoubleParameter StartFrequency;
        private DoubleParameter StopFrequency;
        private DoubleParameter CenterFrequency;
        private DoubleParameter FrequencySpan;
        /// <summary>
        /// Plain doubles in MHz used instead of the parameters above when DtfMode is FromFile.
        /// </summary>
        private double StartFrequencyFromFile;
        private double StopFrequencyFromFile;
        private double CenterFrequencyFromFile;
        private double FrequencySpanFromFile;
        private double[] FreqIncrStepPresets;
        private int FreqMode;
        /// <summary>
        /// Sweep frequencies in Hz, the form produced by GenerateFreqTable and
        /// GenerateFreqTableFromFile.
        /// </summary>
        private uint[] FreqTable;
        private IntParameter SweepTime;
        private IntParameter MeasPointTime;
        private IntParameter SweepPointN;
        private int[] SweepPointNumberPreset;
        private IntParameter SweepPointNumberIdx;
        /// <summary>
        /// Bandwidth presets. CmdSendSweepTable indexes this array with BwFilterIdx.UiVal, so that
        /// index must stay within the array.
        /// </summary>
        private int[] FilterBwPreset;
        private string[] FilterBwPresetStr;
        private IntParameter BwFilterIdx;
        private int[] MinMeasTimeVector;
        private bool SetIncrFlg;
        private bool ManagementPowerActive;
        private bool IsBatteryDevHandleOpened;
        private int IdBattery;
        private bool EnableOnScreenKeyboard;
        private OnScreenKeyboardInterface OskInterface;
        private string OperatorName;
        private string Site;
        private Menu CurrentMenu;
        private int SelectedButton;
        private int SelectedButton_Old;
        private MenuList SelectedMenu;
        public Marker[,] markers;
        private int SelectedMarker;
        private int OutputPowerAtAttenuation0dB;
        private int MaxOutputPowerAttenuation;
        private IntParameter OutputPowerAttenuation;
        private IntParameter OutputPower;
        /// <summary>
        /// Each of these is serialized as 4 bytes at the start of both the set-measurement and the
        /// sweep-table command.
        /// </summary>
        private int MeasurementConfig;
        private int TracesStatus;
        /// <summary>
        /// Marker count that enlarges the sweep table buffer by 4 bytes per active marker.
        /// </summary>
        private int ActiveMkNumber;
        private bool StartCalFlagS11;
        private bool StartCalFlagS21;
        private UserCalibration UserCalS11;
        private UserCalibration UserCalS21;
        private bool SetMeasFlag;
        private bool SaveDataToReferenceFlg;
        private bool ResetReferenceFlg;
        /// <summary>
        /// Run flag for VnaThread, the thread behind the UIRefreshTime parameter below.
        /// </summary>
        private bool RunVnaThread;
        private IntParameter UIRefreshTime;
        private Thread VnaThread;
        private bool EnableDTFcalibration;
        private bool EnableDTFalgorithm;
        private double[] RangeIncrStepPresets;
        private DoubleParameter Dielectric;
        private DoubleParameter RangeFromFile;
        private DoubleParameter Range;
        private IntParameter Window;
        /// <summary>
        /// Selects between the frequency table built from the UI parameters and the one built from
        /// file values.
        /// </summary>
        private DTFMode DtfMode;
        private double meterResolution;
        private double meterResolutionFromFile;
        /// <summary>
        /// Point count for the from-file table. It is unsigned, so expressions using it in
        /// GenerateFreqTableFromFile are computed in uint or double.
        /// </summary>
        private uint numberOfPointsFromFile;
        private int dtfWindowLen;
        private int dtfModeLen;
        private double[] dtfMag;
        private bool singleShotFlag;
        private bool PerfCounterOk;
        /// <summary>
        /// Set up by InitProcessCounter and used only while PerfCounterOk is true.
        /// </summary>
        private PerformanceCounter TotalCpuCounter;
        private PerformanceCounter VNACpuCounter;
        /// <summary>
        /// Logical processor count that divides the process CPU counter down to a share of the
        /// whole machine.
        /// </summary>
        private int CoreCount;
        private string SettingFilePath;
        private bool shutdownPC;
        private string DefaultPrintScreenDir;
        private string DefaultTraceDir;
        private string DefaultReportDir;
        private string PrintScreenDir;
        private string TraceDir;
        private string ReportDir;
        private string DefaultPresetDir;
        private bool CalibrationS11Enabled;
        private bool CalibrationS21Enabled;
        private int CalStartParamS11;
        private int CalStartParamS21;
        private int CalPerformedStatus;
        /// <summary>
        /// Discontinuity frequencies in Hz. In calibration mode the frequency table generators put
        /// an extra point on each side of every discontinuity that falls inside the sweep.
        /// </summary>
        private uint[] CalibDiscFrequencies;
        /// <summary>
        /// Set by CmdStartCalib when a completed or factory calibration state is sent.
        /// </summary>
        private bool ForceSendSweepTable;
        private AlcCalibrationPoint UIAlcCalibrationPoint;
        private AlcCalibrationPoint HWAlcCalibrationPoint;

        #endregion fields

        #region controls

        ///==================================================  controls  ================
        private IContainer components;
        /// <summary>
        /// Besides drawing, ReadBatteryInfos uses it: while NoGraph is true, the raw battery
        /// packets are copied into InfoBatteria.
        /// </summary>
        private EVRIVEX_FastPlotterControl plotter1;
        private Panel panel1;
        private Label lblParamName;
        private Button btnTrace2;
        private Button btnTrace4;
        private Button btnTrace3;
        private Button btnTrace1;
        private DualFontButton btn1;
        private DualFontButton btn2;
        private DualFontButton btn3;
        private DualFontButton btn4;
        private DualFontButton btn5;
        private DualFontButton btn6;
        private System.Windows.Forms.Timer timer1;
        private Label labelMM;
        private Panel panel2;
        private TextBox txtParamEdit;
        private Label labelMode;
        private Label lblCalibration;
        private Label lblCpu;
        private Label label1;
        private PictureBox pictureBox2;
        private Label lblService;
        private PictureBox pictureBatt;
        private PictureBox pictureCharge;
        private Label labelLevelBatt;
        private PictureBox pictureBoxKeyboard;

        #endregion controls

        #region static imported functions

        ///==================================================  static imported functions  ================
        private static double RadianToDegree(float angle)
        {
            // Multiplies by 180/PI. For example, an angle of PI/2 gives 90.
            double degree = 0;
            degree = angle * (180d / Math.PI);    // Mag(rad) * 180/PI = Mag(deg)
            return degree;
        }

        /// <summary>
        /// Converts a linear magnitude to dB as 20 * log10. For example, 0.5 gives about -6.02 dB
        /// and 1 gives 0 dB.
        /// </summary>
        private static double ToLogMag(float LinMag)
        {
            double resDb = 0.0;
            try
            {
                // Math.Log10 returns negative infinity for 0 and NaN for negative input rather
                // than throwing, so those results are returned as they are.
                resDb = 20 * Math.Log10(LinMag);
            }
            catch (Exception)
            {
            }
            return resDb;
        }

        /// <summary>
        /// Turns a magnitude and a phase in radians into real and imaginary parts. For example,
        /// magnitude 1 and phase PI give about (-1, 0).
        /// </summary>
        private static BasicCplx ToSmithChartFormat(double Mag, double Phase)
        {
            BasicCplx tmp = new BasicCplx(0, 0);
            // Complex.FromPolarCoordinates takes the phase in radians, so a phase in degrees would
            // need converting first.
            System.Numerics.Complex _tmp2 = System.Numerics.Complex.FromPolarCoordinates(Mag, Phase);
            tmp = new BasicCplx(_tmp2.Real, _tmp2.Imaginary);
            return tmp;
        }

        /// <summary>
        /// Converts a reflection coefficient to impedance with Z = Z0 * (1 + Gamma) / (1 - Gamma)
        /// and a fixed Z0 of 50 ohms.
        /// </summary>
        private static BasicCplx CalculateZ(BasicCplx Gamma)
        {
            System.Numerics.Complex Z0 = new System.Numerics.Complex(50, 0);
            System.Numerics.Complex cplx_1 = new System.Numerics.Complex(1, 0);
            System.Numerics.Complex GammaCplx = new System.Numerics.Complex(Gamma.Real, Gamma.Imag);

            System.Numerics.Complex numAdd = System.Numerics.Complex.Add(cplx_1, GammaCplx); //(1+gamma)
            System.Numerics.Complex numSub = System.Numerics.Complex.Subtract(cplx_1, GammaCplx); //(1-gamma)
            // Worked values: Gamma 0 gives 50 ohms, Gamma -1 gives 0 ohms, and Gamma 0.5 gives 50
            // * 1.5 / 0.5 = 150 ohms.
            System.Numerics.Complex tmp1 = System.Numerics.Complex.Divide(numAdd, numSub);//(1+gamma)/(1-gamma)
            System.Numerics.Complex tmp2 = System.Numerics.Complex.Multiply(Z0, tmp1);//Z0*(1+gamma)/(1-gamma)

            BasicCplx Z = new BasicCplx(tmp2.Real, tmp2.Imaginary);
            return Z;
        }

        /// <summary>
        /// VSWR from the magnitude of the reflection coefficient.
        /// </summary>
        private static double ToVSWR(double S11Mag)
        {
            // Worked values: 0 gives 1, and 0.5 gives 1.5 / 0.5 = 3. A magnitude of 1 divides by
            // zero and gives positive infinity, and a magnitude above 1 gives a negative result.
            double VSWR = (1 + S11Mag) / (1 - S11Mag);

            return VSWR;
        }

        /// <summary>
        /// Copies the raw UTF-16 code units of the string, two bytes per char. For example, "AB"
        /// becomes 4 bytes.
        /// </summary>
        private static Byte[] SerializeString(string str)
        {
            Byte[] barr = new byte[str.Length * sizeof(char)];
            // Buffer.BlockCopy copies raw memory, so the byte order within each char follows the
            // machine's endianness.
            Buffer.BlockCopy(str.ToCharArray(), 0, barr, 0, barr.Length);
            return barr;
        }

        /// <summary>
        /// Opens the About dialog modally. DeviceInfoHw must already be set, because its fields are
        /// read to fill the dialog.
        /// </summary>
        private void OpenAbout()
        {
            AboutForm form = new AboutForm("1.0.11", DeviceInfoHw.Company, DeviceInfoHw.NameProduct, DeviceInfoHw.SerialNumber, DeviceInfoHw.option1, DeviceInfoHw.option2);
            form.ShowDialog();
        }

        #endregion static imported functions

        #region cpu counter functions

        ///==================================================  cpu counter functions  ================
        private string GetProcInstName()
        {
            // Get the current process id first
            int id = Process.GetCurrentProcess().Id;
            // Walks every instance of the "Process" performance category and returns the one whose
            // "ID Process" raw value equals this process id. It returns "" when no instance
            // matches.
            string inst = "";
            // Enumerate the processes
            PerformanceCounterCategory pc = new PerformanceCounterCategory("Process");
            foreach (string pcat in pc.GetInstanceNames())
            {
                // Check the ID against our process id
                using (PerformanceCounter pCounter = new PerformanceCounter("Process", "ID Process", pcat, true))
                {
                    // The counter object is disposed after each comparison by the using block,
                    // including the matching one.
                    if ((int)pCounter.RawValue == id)
                    {
                        inst = pcat;
                        break;
                    }
                }
            }
            return inst;
        }

        /// <summary>
        /// Finds the performance counter instance name for this process by trying candidate names
        /// until one reports this process id. It returns null if the process name or id cannot be
        /// read.
        /// </summary>
        internal static string ObtainProcessName()
        {
            string procname;
            string id = null;
            int idp;
            bool flag = true;
            int ind = 0;
            // With tout = 4, ind runs from 0 to 4: "name", "name_<pid>", "name#1", "name#2",
            // "name#3". At ind 5 the loop stops.
            int tout = 4;

            try
            {
                procname = Process.GetCurrentProcess().ProcessName;
            }
            catch (Exception)// Exception class InvalidOperationException
            {
                return null;
            }

            try
            {
                idp = Process.GetCurrentProcess().Id;
            }
            catch (Exception)// Exception class ArgumentException
            {
                return null;
            }

            // id is reset to the plain process name on each pass, so if no candidate matches, the
            // break at ind 5 returns the plain name.
            while (flag)
            {
                id = procname;
                if (ind > tout)
                {
                    break;
                }

                if (ind == 1)
                {
                    id = string.Format("{0}_{1}", procname, idp);
                }
                else if (ind > 1)
                {
                    // From ind 2 the suffix is ind - 1, so ind 2 gives "#1" and ind 4 gives "#3".
                    id = string.Format("{0}#{1}", procname, (ind - 1));
                }

                try
                {
                    using (PerformanceCounter pc = new PerformanceCounter("Process", "ID Process", id)) // This call is slow
                    {
                        // "ID Process" is a raw counter, so NextValue returns the process id of
                        // that instance. A match ends the loop and keeps the matching name in id.
                        if (idp == (int)pc.NextValue())
                        {
                            flag = false;
                        }
                    }
                }
                catch (Exception)
                {
                    //there is no process associated to name format derived form id
                }
                ind++;
            }
            // When a match is found, ind is still incremented before the loop condition is
            // checked, but id keeps the matching name.
            return id;
        }

        /// <summary>
        /// Creates the per-process and total CPU counters and sets PerfCounterOk only if both are
        /// created.
        /// </summary>
        private void InitProcessCounter()
        {
            try
            {
                // If the category or counter is missing, the method returns without touching
                // PerfCounterOk, so the CPU label stays empty in GetCpuLoad.
                if (!PerformanceCounterCategory.Exists("Processor"))
                {
                    return;
                }
                if (!PerformanceCounterCategory.CounterExists("% Processor Time", "Processor"))
                {
                    return;
                }

                //get PC cpu number
                CoreCount = Environment.ProcessorCount;
                // The instance name comes from ObtainProcessName, so a wrong guess there makes
                // this counter track another process or throw into the catch below.
                VNACpuCounter = new PerformanceCounter("Process", "% Processor Time", ObtainProcessName());
                TotalCpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
                PerfCounterOk = true;
            }
            catch (Exception ex)// Exception classes ArgumentException, InvalidOperationException, UnauthorizedAccessException
            {
                string str = string.Format("Init perfomance counter error:\n{0}\n\nCPU usage not available.", ex.Message);
                MessageBox.Show(str, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                PerfCounterOk = false;
            }
        }

        /// <summary>
        /// Writes "CPU: app/total" into lblCpu. Any exception is swallowed, leaving the label as it
        /// was.
        /// </summary>
        private void GetCpuLoad()
        {
            try
            {
                if (PerfCounterOk)
                {
                    string cpu_s, app;
                    float mycpu;
                    mycpu = TotalCpuCounter.NextValue();
                    cpu_s = mycpu.ToString("##0.0") + '%';
                    // The process counter can exceed 100 on multi-core machines, so it is divided
                    // by the core count. For example, 80 on 4 cores shows "20.0%". The first
                    // NextValue of a rate counter returns 0, so later calls report the load since
                    // the previous call.
                    app = (VNACpuCounter.NextValue() / CoreCount).ToString("##0.0") + '%';
                    lblCpu.Text = String.Format("CPU: {0}/{1}", app, cpu_s);
                }
                else
                {
                    lblCpu.Text = "";
                }
            }
            catch
            {
            }
        }

        #endregion cpu counter functions

        #region Battery
        /// <summary>
        /// Callback for battery updates that may arrive off the UI thread. It marshals the call to
        /// GestioneBatt on the form's thread when needed.
        /// </summary>
        private void GestBattCb(bool batt, int lev, bool charge)
        {
            // Controls may only be changed on their creating thread, so a call from another thread
            // goes through Invoke.
            if (labelLevelBatt.InvokeRequired)
            {
                GestBattDel _gestBat = new GestBattDel(GestioneBatt);
                try
                {
                    // Invoke blocks until GestioneBatt finishes on the UI thread. An
                    // InvalidOperationException, such as when the form handle is gone, is
                    // swallowed and the update is skipped.
                    this.Invoke(_gestBat, new object[] { batt, lev, charge });
                }
                catch (Exception)// Exception class InvalidOperationException
                {
                }
            }
            else
            {
                GestioneBatt(batt, lev, charge);
            }
        }

        /// <summary>
        /// Picks a battery icon from the charge level and shows or hides the battery and charging
        /// indicators.
        /// </summary>
        private void GestioneBatt(bool batt, int level, bool charge)
        {
            int levBatt = 0;  //full
            Bitmap immaginebatteria, immaginecharge;
            // The resource manager and bitmaps are loaded again on every call.
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager("VECTOR.Resource1", System.Reflection.Assembly.GetExecutingAssembly());
            immaginebatteria = (System.Drawing.Bitmap)resources.GetObject("battfull");
            immaginecharge = (System.Drawing.Bitmap)resources.GetObject("charge");

            if (batt)
            {
                labelLevelBatt.Text = level.ToString() + "%";
                // Thresholds: above 98 is full, 51 to 98 is medium, 11 to 50 is low, and 10 or
                // less is the lowest icon. For example, level 50 fails "> 50" and shows the low
                // icon.
                if (level > 98)
                    levBatt = 3;		//full
                else if (level > 50)
                    levBatt = 2;	//med
                else if (level > 10)
                    levBatt = 1;		//low
                else
                    levBatt = 0;		//low2

                switch (levBatt)
                {
                    case 3:
                        immaginebatteria = (System.Drawing.Bitmap)resources.GetObject("battfull");
                        break;
                    case 2:
                        immaginebatteria = (System.Drawing.Bitmap)resources.GetObject("battmed");
                        break;
                    case 1:
                        immaginebatteria = (System.Drawing.Bitmap)resources.GetObject("battlow");
                        break;
                    case 0:
                        immaginebatteria = (System.Drawing.Bitmap)resources.GetObject("battlow2");
                        break;
                }
                pictureBatt.BackgroundImage = immaginebatteria;
                pictureBatt.Visible = true;
                labelLevelBatt.Visible = true;
            }
            else
            {
                pictureBatt.Visible = false;
                labelLevelBatt.Visible = false;
            }

            // The charging image is assigned whether or not a battery is present; only its
            // visibility depends on charge.
            pictureCharge.BackgroundImage = immaginecharge;
            if (charge)
                pictureCharge.Visible = true;
            else
                pictureCharge.Visible = false;
        }

        /// <summary>
        /// Initialises the HID battery layer and returns the device count. Only a result of exactly
        /// 1 keeps the layer initialised.
        /// </summary>
        private int GetIdDeviceForBattery()
        {
            int retVal = -1;
            try
            {
                PNA4500batteryInteface.PNA4500batteryIntefaceClass.HIDInit();

                retVal = PNA4500batteryInteface.PNA4500batteryIntefaceClass.HIDFindDevices();
                // A negative result or more than one device is treated as an error: the layer is
                // uninitialised, a message is shown and the value is returned.
                if (retVal < 0 || retVal > 1)
                {
                    PNA4500batteryInteface.PNA4500batteryIntefaceClass.HIDUnInit();
                    System.Windows.Forms.MessageBox.Show("Battery Device Error (id error)", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    return retVal;
                }
                else if (retVal == 0)
                {
                    // No device found: the layer is uninitialised and 0 is returned.
                    PNA4500batteryInteface.PNA4500batteryIntefaceClass.HIDUnInit();
                    System.Windows.Forms.MessageBox.Show("Battery Device Error (device not found)", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    return retVal;
                }
            }
            catch (SystemException ex)
            {
                PNA4500batteryInteface.PNA4500batteryIntefaceClass.HIDUnInit();
                System.Windows.Forms.MessageBox.Show("Battery Device Error: " + ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return retVal;
            }
            return retVal;
        }

        /// <summary>
        /// Opens the battery device at the given index and returns the HID layer's result
        /// unchanged.
        /// </summary>
        private int OpenBattery(int devIdx)
        {
            int retVal = 0;
            retVal = PNA4500batteryInteface.PNA4500batteryIntefaceClass.HIDOpen(devIdx);
            return retVal;
        }

        /// <summary>
        /// Reads two feature reports 50 ms apart. The reads fill the ref outputs and, while the
        /// plotter has no graph, a raw copy of both packets.
        /// </summary>
        private int ReadBatteryInfos(ref bool bat, ref int valore, ref bool charge, ref bool shutdown)
        {
            int retVal = 0;
            // Starts empty and is replaced by the buffer that HIDGetFeatures passes back by
            // reference.
            byte[] inBuffer = new byte[0];

            // Two reads are made because the controller sends its data as two packets, told apart
            // by byte 1.
            for (int i = 0; i < 2; i++)
            {
                // A report is decoded only when the read returns 1. Outputs are changed only by a
                // packet tagged 0x00; otherwise the caller's values are kept.
                if (PNA4500batteryInteface.PNA4500batteryIntefaceClass.HIDGetFeatures(ref inBuffer, USB_PACKET_SIZE) == 1)
                {
                    switch (inBuffer[1])   //First package idx
                    {
                        case 0x00:	// Last package sent from battery controller
                            // Byte 8 is the charge percentage and byte 6 holds the flag bits, so
                            // the packet must be at least 38 bytes for the byte 37 read below.
                            valore = inBuffer[8];
                            charge = (inBuffer[6] & 4) == 0 ? false : true;
                            bat = (inBuffer[6] & 8) == 0 ? false : true;  //indica se stè lavorando con la batteria
                            // Bit 0x08 of byte 37 reports the shutdown request.
                            shutdown = (inBuffer[37] & 8) == 0 ? false : true; //per il co_shutdown
                            if (plotter1.NoGraph)
                            {
                                // The last packet goes to offset 0 of InfoBatteria and the
                                // previous packet to offset 64, so InfoBatteria must hold at least
                                // 128 bytes.
                                Array.Copy(inBuffer, plotter1.InfoBatteria, USB_PACKET_SIZE);
                            }
                            break;

                        case 0x01:	// Previous package sent from battery controller
                            if (plotter1.NoGraph)
                            {
                                Array.Copy(inBuffer, 0, plotter1.InfoBatteria, USB_PACKET_SIZE, USB_PACKET_SIZE);
                            }

                            break;
                    }
                }
                // The 50 ms pause follows each attempt, so a call takes at least about 100 ms.
                Thread.Sleep(50);
            }

            // retVal is never changed, so the method returns 0.
            return retVal;
        }

        #endregion

        #region Auxiliary functions

        ///==================================================  Auxiliary functions  ================
        private uint[] GenerateFreqTable()
        {
            // No table is built from UI parameters in FromFile mode; GenerateFreqTableFromFile
            // handles that case.
            if (DtfMode == DTFMode.FromFile)
            {
                return null;
            }

            uint[] tmp = new uint[SweepPointN.UiVal];
            // The step is span / (points - 1) in MHz, converted to Hz. For example, 29 MHz over
            // 401 points gives 0.0725 MHz, which is 72500 Hz.
            double freq_step = (FrequencySpan.UiVal / (SweepPointN.UiVal - 1)) * freqDivisor;
            double start = StartFrequency.UiVal * freqDivisor;
            if (!UICalibMode)
            {
                // Evenly spaced points from start. Convert.ToUInt32 rounds to the nearest integer.
                // With the defaults: 1000000, 1072500, 1145000, and so on.
                for (int i = 0; i < SweepPointN.UiVal - 1; i++)
                {
                    tmp[i] = Convert.ToUInt32(start + i * freq_step);
                }
                // The last point is set exactly to the stop frequency, so accumulated rounding
                // cannot move the end of the sweep. With the defaults it is 30000000.
                tmp[SweepPointN.UiVal - 1] = Convert.ToUInt32(StopFrequency.UiVal * freqDivisor);
            }
            else
            {
                // In calibration mode the evenly spaced points go to a separate array, and
                // discontinuity points are merged into tmp from it.
                uint[] fa = new uint[SweepPointN.UiVal];
                int i;
                for (i = 0; i < SweepPointN.UiVal; i++)
                {
                    fa[i] = Convert.ToUInt32(start + i * freq_step);
                }
                fa[SweepPointN.UiVal - 1] = Convert.ToUInt32(StopFrequency.UiVal * freqDivisor);

                // CheckFreqTablePoints receives the array by reference and can change it before
                // the merge.
                CheckFreqTablePoints(ref fa);

                // j is the write position in tmp, which grows as points are inserted. discIdx is
                // the first discontinuity still to be checked.
                int j = 0, discIdx = 0;
                for (i = 0; i < SweepPointN.UiVal - 1; i++)
                {
                    tmp[j] = fa[i];
                    j++;
                    for (int k = discIdx; k < CalibDiscFrequencies.Length; k++)
                    {
                        // disc is the frequency 1 Hz below each calibration discontinuity, so the
                        // pair (disc, disc + 1) straddles it.
                        uint disc = (CalibDiscFrequencies[k] - 1);
                        // A discontinuity strictly inside the gap gets both straddling points.
                        // Worked example: between 1000000 and 1072500 with a discontinuity at
                        // 1050000, the points 1049999 and 1050000 are inserted.
                        if (fa[i] < disc && fa[i + 1] > disc)
                        {
                            int len = tmp.Length;
                            // Only one slot is added when the next regular point already equals
                            // disc + 1, because that point is already in place.
                            Array.Resize<uint>(ref tmp, fa[i + 1] != disc + 1 ? len + 2 : len + 1);
                            tmp[j] = disc;
                            j++;
                            if (fa[i + 1] != disc + 1)
                            {
                                tmp[j] = disc + 1;
                                j++;
                            }
                            discIdx++;
                        }
                        else if (fa[i] == disc && fa[i + 1] != disc + 1)
                        {
                            // The current point already sits on disc, so only disc + 1 is added,
                            // unless the next point already equals it.
                            int len = tmp.Length;
                            Array.Resize<uint>(ref tmp, len + 1);
                            tmp[j] = disc + 1;
                            j++;
                            discIdx++;
                        }
                    }
                }
                // The stop frequency is written last, after the loop has copied every point before
                // it.
                tmp[j] = fa[fa.Length - 1];
            }

            // Sorting puts the inserted points in ascending order with the regular ones.
            Array.Sort(tmp);
            return tmp;
        }

        private uint[] GenerateFreqTableFromFile()
        {
            // Mirror of GenerateFreqTable using the from-file start, span, stop and point count.
            // It returns null unless DtfMode is FromFile.
            if (DtfMode != DTFMode.FromFile)
                return null;

            uint[] tmp = new uint[numberOfPointsFromFile];
            // Same step rule as GenerateFreqTable. With the from-file defaults and 401 points, the
            // step is 2999 / 400 MHz = 7497500 Hz.
            double freq_step = (FrequencySpanFromFile / (numberOfPointsFromFile - 1)) * freqDivisor;
            double start = StartFrequencyFromFile * freqDivisor;
            if (!UICalibMode)
            {
                for (int i = 0; i < numberOfPointsFromFile - 1; i++)
                {
                    tmp[i] = Convert.ToUInt32(start + i * freq_step);
                }
                tmp[numberOfPointsFromFile - 1] = Convert.ToUInt32(StopFrequencyFromFile * freqDivisor);
            }
            else
            {
                // The calibration-mode merge below follows the same rules as in GenerateFreqTable,
                // but validates with CheckFreqTablePointsFromFile.
                uint[] fa = new uint[numberOfPointsFromFile];
                int i;
                for (i = 0; i < numberOfPointsFromFile; i++)
                {
                    fa[i] = Convert.ToUInt32(start + i * freq_step);
                }
                fa[numberOfPointsFromFile - 1] = Convert.ToUInt32(StopFrequencyFromFile * freqDivisor);

                CheckFreqTablePointsFromFile(ref fa);

                int j = 0, discIdx = 0;
                for (i = 0; i < numberOfPointsFromFile - 1; i++)
                {
                    tmp[j] = fa[i];
                    j++;
                    for (int k = discIdx; k < CalibDiscFrequencies.Length; k++)
                    {
                        uint disc = (CalibDiscFrequencies[k] - 1);
                        if (fa[i] < disc && fa[i + 1] > disc)
                        {
                            int len = tmp.Length;
                            Array.Resize<uint>(ref tmp, fa[i + 1] != disc + 1 ? len + 2 : len + 1);
                            tmp[j] = disc;
                            j++;
                            if (fa[i + 1] != disc + 1)
                            {
                                tmp[j] = disc + 1;
                                j++;
                            }
                            discIdx++;
                        }
                        else if (fa[i] == disc && fa[i + 1] != disc + 1)
                        {
                            int len = tmp.Length;
                            Array.Resize<uint>(ref tmp, len + 1);
                            tmp[j] = disc + 1;
                            j++;
                            discIdx++;
                        }
                    }
                }
                tmp[j] = fa[fa.Length - 1];
            }

            Array.Sort(tmp);
            return tmp;
        }

        /// <summary>
        /// Sends the 8-byte set-measurement command: MeasurementConfig followed by TracesStatus,
        /// each 4 bytes in BitConverter's machine byte order.
        /// </summary>
        private int CmdSendSetMeas()
        {
            int retVal = 0;
            int dataLen = 8;
            int idx = 0;

            UpdateMeasStatus();
            UpdateTracesStatus();

            byte[] data = new byte[dataLen];

            Array.Copy(BitConverter.GetBytes(MeasurementConfig), 0, data, idx, 4);
            idx += 4;
            Array.Copy(BitConverter.GetBytes(TracesStatus), 0, data, idx, 4);

            PNA4500DllInterface.PNA4500DllInterfaceClass.DecodeCmdVNALib(CMD_SET_MEAS, ref data, ref dataLen);//0x08;	// Command to set measurement status

            return retVal;
        }

        private int CmdSendSweepTable(uint[] inFreqTable)
        {
            int retVal = 0;
            // The layout is seven 4-byte fields (28 bytes), one calibration status byte, a 4-byte
            // point count and 4 bytes per frequency, which makes 33 + 4N. The 4 bytes per active
            // marker are reserved at the end. For example, 401 points and 2 markers give 33 + 1604
            // + 8 = 1645 bytes.
            int dataLen = 33 + (4 * (inFreqTable.Length + ActiveMkNumber));
            int idx = 0;

            UpdateMeasStatus();
            UpdateTracesStatus();

            byte[] data = new byte[dataLen];

            // The order of these writes is the wire format, so the offsets must match what the
            // instrument decodes.
            Array.Copy(BitConverter.GetBytes(MeasurementConfig), 0, data, idx, 4); idx += 4;
            Array.Copy(BitConverter.GetBytes(TracesStatus), 0, data, idx, 4); idx += 4;
            Array.Copy(BitConverter.GetBytes(SweepTime.UiVal), 0, data, idx, 4); idx += 4;
            Array.Copy(BitConverter.GetBytes(MeasPointTime.UiVal), 0, data, idx, 4); idx += 4;
            Array.Copy(BitConverter.GetBytes(OutputPowerAttenuation.UiVal), 0, data, idx, 4); idx += 4;
            Array.Copy(BitConverter.GetBytes(OutputPower.UiVal), 0, data, idx, 4); idx += 4;
            // Sends the bandwidth value itself, taken from the preset table, not the index.
            Array.Copy(BitConverter.GetBytes(FilterBwPreset[BwFilterIdx.UiVal]), 0, data, idx, 4); idx += 4;
            // A single byte from CalcCalStatusByte sits between the integer fields and the point
            // count.
            data[idx] = CalcCalStatusByte(); idx += 1;
            // The reserved marker bytes after the frequencies are not written here, so they remain
            // zero from the array allocation.
            Array.Copy(BitConverter.GetBytes(inFreqTable.Length), 0, data, idx, 4); idx += 4;
            for (int i = 0; i < inFreqTable.Length; i++)
            {
                Array.Copy(BitConverter.GetBytes(inFreqTable[i]), 0, data, idx, 4);
                idx += 4;
            }
            // The buffer is built either way, but the command goes to the instrument only when
            // UseHW is set.
            if (UseHW)
                PNA4500DllInterface.PNA4500DllInterfaceClass.DecodeCmdVNALib(CMD_SWEEP_TABLE, ref data, ref dataLen);//0x04;     // Command to program the sweep table (send measurement distribution), a way to inform VNA start measure
            return retVal;
        }

        private int CmdReadSweepData(ref int VnaStatus, ref int LastMeasidx, ref int MeasCount, ref float[] MeasData)
        {
            int retVal = 0;
            byte[] data = new byte[1];
            int len = 1;

            // Thread.Sleep(0) gives up the rest of the time slice so the loading form can repaint.
            if (LoadForm.Visible)
            {
                Thread.Sleep(0); // to give LoadForm a chance to redraw
            }

            if (UseHW)
            {
                // The one-byte buffer is replaced by the reply through the ref argument. A
                // negative result returns -1 and leaves all outputs untouched, as does running
                // without hardware.
                if (PNA4500DllInterface.PNA4500DllInterfaceClass.DecodeCmdVNALib(CMD_RECV_DATA, ref data, ref len) < 0)//0x05;       // Get the measurement data
                {
                    retVal = -1;
                }
                else
                {
                    int idx = 0;
                    // The reply begins with three 4-byte integers: status word, last measured
                    // index and measurement count.
                    VnaStatus = BitConverter.ToInt32(data, idx); idx += 4;
                    LastMeasidx = BitConverter.ToInt32(data, idx); idx += 4;
                    MeasCount = BitConverter.ToInt32(data, idx); idx += 4;
                    // Two floats are read for each measurement, so a count of 401 reads 802
                    // values, which is 3208 bytes after the 12-byte header.
                    MeasData = new float[MeasCount * 2];
                    for (int i = 0; i < MeasData.Length; i++)
                    {
                        MeasData[i] = BitConverter.ToSingle(data, idx); idx += 4;
                    }
                }
            }
            return retVal;
        }

        private int CmdStartCalib(ref int StartCalParam)
        {
            int retVal = 0;

            // The request is sent as the 4 bytes of the integer in BitConverter's machine byte
            // order.
            byte[] data = BitConverter.GetBytes(StartCalParam);
            int len = data.Length;
            if (UseHW)
                if (PNA4500DllInterface.PNA4500DllInterfaceClass.DecodeCmdVNALib(CMD_START_CAL, ref data, ref len) < 0)//0x06;       // Inform VNA connector is change, need to calibration
                {
                    retVal = -1;
                }

            // Because the second test only checks bit 0x02, ForceSendSweepTable is set for 0x02 or
            // 0x03 but not for 0x01 alone.
            if ((StartCalParam & CAL_DONE) == CAL_DONE || (StartCalParam & CAL_DONE_FACTORY) == CAL_DONE_FACTORY)
            {
                ForceSendSweepTable = true;
            }

            // The caller's request is cleared through the ref parameter, so one request is sent
            // once even when the send fails.
            StartCalParam = 0;
            return retVal;
        }
        #endregion Auxiliary functions
    }
}
