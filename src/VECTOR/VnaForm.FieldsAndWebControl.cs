/*
 * Holds the form's constants and state fields, and lets a remote client drive the instrument
 * through two named pipes. A background loop accepts one text command per round on the command
 * pipe and passes it to ParseWebCmd. The parser marshals each key or touch action onto the UI
 * thread through the *Cb wrappers, which call Invoke synchronously. The reply, sent on the second
 * pipe, is either the current button and parameter texts or the name of a freshly rendered plot
 * PNG in the chosen web root. StartPipeServer must be called after evt exists. It blocks until the
 * first pair of pipes has been created.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Numerics;
using System.Globalization;

namespace VECTOR
{
    public partial class VnaForm : Form
    {
        #region Constants
        // Trace label for VNA mode
        private const string STR__VNA_MODE = "VNA Mode";
        /// <summary>
        /// Frequencies are divided or multiplied by this to move between the scale used here and a
        /// scale 10^6 times smaller or larger.
        /// </summary>
        private const Double freqDivisor = 1000000.0;
        /// <summary>
        /// Measurement status masks are single bits (1, 2, 4, 8, 16, 32), so several measurements
        /// can be combined with OR and tested with AND.
        /// </summary>
        private const Int32 MEAS_STATUS_MASK_S11 = 0x1;
        private const Int32 MEAS_STATUS_MASK_S21 = 0x2;
        private const Int32 MEAS_STATUS_MASK_S22 = 0x4;
        private const Int32 MEAS_STATUS_MASK_S12 = 0x8;
        private const Int32 MEAS_STATUS_MASK_REF = 0x10;
        private const Int32 MEAS_STATUS_MASK_MEAS = 0x20;
        /// <summary>
        /// This has the same bit value as MEAS_STATUS_MASK_S11, so it cannot share one status word
        /// with it.
        /// </summary>
        private const Int32 MEAS_STATUS_MASK_CWDBG = 0x01;
        // Fixed Constants
        private const int TRACE_NUMBER = 4;
        /// <summary>
        /// Number of trace display formats; TRACE_NUMBER above matches the four trace buttons
        /// (btnTrace1..btnTrace4).
        /// </summary>
        private const int TRACE_FORMAT_NUMBER = 8;
        /// <summary>
        /// Five fixed decimals with at least one integer digit, e.g. 15.5 formats as "15.50000".
        /// </summary>
        private const String FREQ_FORMAT = "###0.00000";
        private const String FREQ_FORMAT_MARKER = "##0.0000";
        /// <summary>
        /// The three sections are positive;negative;zero, so the sign is always shown: 3.14159
        /// gives "+3.14", -2.5 gives "-2.50" and 0 gives "+0.00".
        /// </summary>
        private const String AMPL_FORMAT_MARKER = "+##0.00;-##0.00;+##0.00";
        private const String AMPL_DB_FORMAT = "+##0.00;-##0.00;+##0.00";
        private const String AMPL_DEG_FORMAT = "+##0.00;-##0.00;+##0.00";
        /// <summary>
        /// Real parts show no plus sign. Negative values get a leading minus and zero prints as
        /// "0.00".
        /// </summary>
        private const String AMPL_CPLX_RE_FORMAT = "0.00;-0.00;0.00";
        private const String AMPL_CPLX_IM_FORMAT = "0.00";
        // Markers Constants
        private const int MARKER_PER_TRACE = 8; // per-trace
        /// <summary>
        /// Zero-based marker slots within one trace, running 0..7 to match MARKER_PER_TRACE = 8.
        /// </summary>
        private const int MARKER_01_INDEX = 0;
        private const int MARKER_02_INDEX = 1;
        private const int MARKER_03_INDEX = 2;
        private const int MARKER_04_INDEX = 3;
        private const int MARKER_05_INDEX = 4;
        private const int MARKER_06_INDEX = 5;
        private const int MARKER_07_INDEX = 6;
        private const int MARKER_08_INDEX = 7;
        // Management power definitions
        private const int DEFAULT_MAX_OUTPUT_POWER_ATTENUATION = 50;
        /// <summary>
        /// Power management defaults used when no other values have been set.
        /// </summary>
        private const int DEFAULT_MAX_OUTPUT_POWER_AT0dB = 10;
        private const int DEFAULT_OUTPUT_POWER = 0;
        // VNA Status 
        private const int VNA_STATUS_CAL_TERM_FLG = 0X1;
        /// <summary>
        /// VNA status flags are distinct bits so they can be tested independently in one status
        /// word.
        /// </summary>
        private const int VNA_STATUS_OVERLOAD_R = 0x2;
        private const int VNA_STATUS_OVERLOAD_M = 0x4;
        // commands
        private const int CMD_SWEEP_TABLE = 0x4;
        /// <summary>
        /// Command codes sent to the device, one per operation.
        /// </summary>
        private const int CMD_RECV_DATA = 0x5;
        private const int CMD_START_CAL = 0x6;
        private const int CMD_RESET_FLG_CAL_TERM = 0x7;
        private const int CMD_SET_MEAS = 0x8;
        private const int CMD_SAVE_PRES_CALIB = 0x9;
        private const int CMD_LOAD_PRES_CALIB = 0xA;
        private const int CMD_GET_MIN_MEAS_TIME = 0xB;
        private const int CMD_SET_FREQ_AND_LEVEL = 0xC;
        private const int VNA_CMD_GET_CALIB_DISC_FREQ = 0xD;
        private const int VNA_CMD_GET_OUTPUT_LEVEL_PARAM = 0xE;
        private const int VNA_CMD_GET_INFO_DEV = 0x10;

        /// <summary>
        /// Packet and report sizes in bytes.
        /// </summary>
        private const int USB_PACKET_SIZE = 64; // pkt usb cmd = 64
        private const int REPORT_SIZE = 128;
        /// <summary>
        /// Smallest span accepted, so that start and stop never coincide.
        /// </summary>
        private const double MinimumSpan = 1e-006;
        // Span
        private const double StartFrequencyDefault = 1;
        /// <summary>
        /// Power-on sweep range; the center and span below are derived from it: (1 + 30) / 2 = 15.5
        /// and 30 - 1 = 29.
        /// </summary>
        private const double StopFrequencyDefault = 30;
        private const double CenterFrequencyDefault = 15.5;
        private const double FrequencySpanDefault = 29;
        /// <summary>
        /// Defaults used when data is loaded from file: (1 + 3000) / 2 = 1500.5 and 3000 - 1 =
        /// 2999.
        /// </summary>
        private const double StartFrequencyFromFileDefault = 1;
        private const double StopFrequencyFromFileDefault = 3000;
        private const double CenterFrequencyFileDefault = 1500.5;
        private const double FrequencySpanFromFileDefault = 2999;
        // Scale
        private const int PointPerDivIdx_dB_Default = 3;
        /// <summary>
        /// Default indexes into the per-format point-per-div preset tables; SWR starts at its first
        /// entry.
        /// </summary>
        private const int PointPerDivIdx_Deg_Default = 3;
        private const int PointPerDivIdx_SWR_Default = 0;
        // Ref Level
        private const double RefLevelDefault = 0;
        /// <summary>
        /// Reference position defaults to 5, the middle of the 0..10 range set by
        /// RefPositionMin/Max; for SWR it sits at 0.
        /// </summary>
        private const double RefPositionDefault = 5;
        private const double RefPositionSwrDefault = 0;
        // Sweep Parameters
        private const Int32  SweepTimeDefault = 1000;
        /// <summary>
        /// Default sweep time, default per-point measurement time and default number of sweep
        /// points.
        /// </summary>
        private const Int32 MeasPointTimeDefault = 25;
        private const int SweepPointNDefault = 401;
        // Filter BW
        private const int BwFilterIdxDefault = 0;
        //Range of VNA limit
        private const double MinFreqVna = 0.1;
        /// <summary>
        /// Frequency limits of the instrument in normal use.
        /// </summary>
        private const double MaxFreqVna = 3000;
        // Range of Service Limit
        private const double MinFreqServ = 0;
        /// <summary>
        /// Wider frequency limits for service use, 0 to 4400.
        /// </summary>
        private const double MaxFreqServ = 4400;
        // Sweep Limits
        private const Int32 SweepTimeMax = 60 * 1000;
        /// <summary>
        /// Sweep time is bounded to 10..60000 (60 * 1000). Sweep point count is bounded to
        /// 11..16001, and the default of 401 lies inside it.
        /// </summary>
        private const Int32 SweepTimeMin = 10;
        private const int SweepPointNMin = 11;
        private const int SweepPointNMax = 16001;
        // Ref Level Limits
        private const double RefLevelDbMin = -100;
        /// <summary>
        /// Reference level limits depend on the trace unit: dB -100..100, phase -180..180 (one full
        /// turn) and SWR 0..200.
        /// </summary>
        private const double RefLevelDbMax = 100;
        private const double RefLevelDegMin = -180;
        private const double RefLevelDegMax = 180;
        private const double RefLevelSwrMin = 0;
        private const double RefLevelSwrMax = 200;
        // Ref Position Limits
        private const double RefPositionMin = 0;
        /// <summary>
        /// Upper bound of the reference position range that starts at RefPositionMin.
        /// </summary>
        private const double RefPositionMax = 10;
        // calibration
        private const int CAL_3TERMS = 1;
        /// <summary>
        /// Calibration state codes.
        /// </summary>
        private const int CAL_DONE_FACTORY = 2;
        private const int CAL_DONE = 3;
        /// <summary>
        /// CAL_3TERMS_* are sequential step codes 1..4 and not bit flags. CAL_3TERMS_LOAD = 3
        /// equals OPEN | SHORT in bit terms.
        /// </summary>
        private const int CAL_3TERMS_OPEN = 0x1;
        private const int CAL_3TERMS_SHORT = 0x2;
        private const int CAL_3TERMS_LOAD = 0x3;
        private const int CAL_3TERMS_THROUGH = 0x4;
        /// <summary>
        /// Completed-standard flags are distinct bits (1, 2, 4, 8), so a progress word can record
        /// any mix of open, short, load and through.
        /// </summary>
        private const int CAL_OPEN_OK = 0x1;
        private const int CAL_SHORT_OK = 0x2;
        private const int CAL_LOAD_OK = 0x4;
        private const int CAL_THROUGH_OK = 0x8;
        // Status
        private const String STR_MARKER_ON = "ON";
        /// <summary>
        /// Texts shown in the marker status fields.
        /// </summary>
        private const String STR_MARKER_OFF = "-";
        private const String STR_MARKER_ON_SELECT = "SELECTED";

        #endregion Constants
        /// <summary>
        /// Names of the command pipe and the response pipe, used by PipeServerThreadLoop and
        /// StopPipeServer.
        /// </summary>
        private String NAME_CMD;
        private String NAME_RESP;

        // synchronization object for for startup
        private ManualResetEvent evt;

        // flag for main loop
        private bool RunPipeServer;

        // Web control
        private DateTime PlotBitmapTime;
        /// <summary>
        /// Web root folder for exported plot images. A single space " " means none is chosen and
        /// turns off every PNG export below.
        /// </summary>
        private string PlotWebPath;
        private EVRIVEX_FastPlotterControl plotterWeb;
        /// <summary>
        /// Full path of the last plot_N.png written by GeneratePlotPng(int). It is deleted before
        /// the next one is written, so at most one such file is kept.
        /// </summary>
        private string PrevWebPlotFilename;

        /// <summary>
        /// Measurement buffer filled from the device, together with busy flags for the VNA thread
        /// and trace saving.
        /// </summary>
        public float[] GlobalMeasData; // fpga measure
        public bool flagGlobalMeasBusy_VnaThread;
        public bool flagGlobalMeasBusy_SaveTrace;

        private Random lev;
        private LoadingForm LoadForm;

        private bool UseHW;

        /// <summary>
        /// loading data from file for VNA metyrology mode (used by main HDD SW), fast data loaded
        /// </summary>
        private bool ServiceMode;
        /// <summary>
        /// Loaded-from-file sweep state: the point count and the frequency range read with the
        /// data.
        /// </summary>
        private VNAMode VnaMode;
        private uint numberOfPointsFromFile;
        private double StartFrequencyFromFile;
        private double StopFrequencyFromFile;
        private double CenterFrequencyFromFile;
        private double FrequencySpanFromFile;
        //loading data from file for VNA metyrology mode (used by main HDD SW), fast data loaded
        private bool flagWaitLoad;
        public DeviceInfoHwClass DeviceInfoHw;

        /// <summary>
        /// Culture settings for the UI.
        /// </summary>
        private bool IsEnUsCulture;
        private System.Globalization.CultureInfo curr_Culture;
        private System.Globalization.CultureInfo curr_UICulture;

        // Instrument Mode switch
        public int NewInstrumentModeId; // ance = 0, anaan = 1, band = 2, hdd = 3;
        /// <summary>
        /// Set when the software should close.
        /// </summary>
        public bool FlagCloseSoftware;

        /// <summary>
        /// Tuning-knob connection state, its worker thread, the run flag and the step ratio.
        /// </summary>
        private bool KnobConnected;
        private Thread KnobThread;
        private bool RunKnobThread;
        private DoubleParameter StepKnobRatio;

        /// <summary>
        /// Per-trace state arrays, one element per trace. IsPlotterTraceBusy flags a trace whose
        /// plot data is being accessed.
        /// </summary>
        private int TraceSelected;
        private TraceState[] TraceStateVector;
        private TraceMeas[] TraceMeasVector;
        private TraceFormat[] TraceFormatVector;
        private TraceDisplayMode[] TraceDisplayModeVector;
        private TraceAdvOption[] TraceAdvOptionVector;
        private bool[] IsPlotterTraceBusy; // Used to manage an access control on the graphics data

        // trace copy [UI focus]
        private bool UICalibMode;
        /// <summary>
        /// The Old* arrays keep a copy of the trace settings next to the UI and hardware
        /// calibration mode flags.
        /// </summary>
        private bool HWCalibMode;
        private TraceState[] OldTraceStateVector;
        private TraceMeas[] OldTraceMeasVector;
        private TraceFormat[] OldTraceFormatVector;
        private TraceDisplayMode[] OldTraceDisplayModeVector;
        private TraceAdvOption[] OldTraceAdvOptionVector;

        // Scale Parameters - Point Per Div Values
        private double[] PointPerDiv_Unassigned;
        /// <summary>
        /// Point-per-div value tables, one per display format, gathered in PointPerDivPreset.
        /// </summary>
        private double[] PointPerDiv_LogMag;
        private double[] PointPerDiv_Smith;
        private double[] PointPerDiv_Phase;
        private double[] PointPerDiv_Delay;
        private double[] PointPerDiv_Polar;
        private double[] PointPerDiv_LinMag;
        private double[] PointPerDiv_SWR;
         
        private List<double[]> PointPerDivPreset;
        /// <summary>
        /// Two-dimensional scale parameters; RefLevel and RefPosition below use the same two-index
        /// layout.
        /// </summary>
        private IntParameter[,] PointPerDivIdx;
        // Scale Parameters - Ref LEvel
        private DoubleParameter[,] RefLevel;
        private DoubleParameter[,] RefPosition;

        /// <summary>
        /// CW debug flag and stop point index.
        /// </summary>
        private bool CwDbgFlg;
        private UshortParameter CwStopPointIdx;

        // Span/Center Parameters
        private DoubleParameter StartFrequency;
        /// <summary>
        /// Start, stop, center and span of the sweep.
        /// </summary>
        private DoubleParameter StopFrequency;
        private DoubleParameter CenterFrequency;
        private DoubleParameter FrequencySpan;
        // Sweep Parameters
        private double[] FreqIncrStepPresets;
        /// <summary>
        /// Sweep configuration: frequency mode, frequency table, timing, point count with its
        /// presets, and per-point minimum measurement times.
        /// </summary>
        private int FreqMode;
        private uint[] FreqTable;
        private IntParameter SweepTime;
        private IntParameter MeasPointTime;
        private IntParameter SweepPointN;
        private int[] SweepPointNumberPreset;
        private IntParameter SweepPointNumberIdx;
        private int[] MinMeasTimeVector;
        private bool SetIncrFlg;
        private bool ManagementPowerActive;

        // Filter BW
        private int[] FilterBwPreset;
        /// <summary>
        /// Bandwidth filter presets, their display strings and the selected index.
        /// </summary>
        private String[] FilterBwPresetStr;
        private IntParameter BwFilterIdx;




        // Battery Level
        private bool IsBatteryDevHandleOpened;
        /// <summary>
        /// Battery handle and id.
        /// </summary>
        private int IdBattery;
        // Yellow On Screen Keyboard Class
        private bool EnableOnScreenKeyboard;
        /// <summary>
        /// On-screen keyboard enable flag and interface.
        /// </summary>
        private OnScreenKeyboardInterface OskInterface;
        // Menus Management definitions
        private Menu CurrentMenu;
        /// <summary>
        /// Active menu, the number of the last pressed soft button (1..6 when set by
        /// TouchKeyFunctionCb) and the selected menu.
        /// </summary>
        private int SelectedButton;
        private MenuList SelectedMenu;

        /// <summary>
        /// Marker lock bookkeeping and the marker grid; markers is indexed two-dimensionally.
        /// </summary>
        private bool[] markersUsedToLock;
        private int[] markersLockedState;
        public Marker[,] markers;

        private int SelectedMarker;
        public IntParameter CoupledMarkers;
        /// <summary>
        /// Output power settings: power at 0 dB attenuation, maximum attenuation, current
        /// attenuation and power.
        /// </summary>
        private int OutputPowerAtAttenuation0dB;
        private int MaxOutputPowerAttenuation;
        private IntParameter OutputPowerAttenuation;
        private IntParameter OutputPower;

        // Measurements Functions
        private int MeasurementConfig;
        /// <summary>
        /// Measurement configuration, trace status and the count of active markers.
        /// </summary>
        private int TracesStatus;
        private int ActiveMkNumber;

        // Calibration 
        private bool StartCalFlagS11;
        /// <summary>
        /// Calibration start flags and user calibration data for S11 and S21, plus reference save
        /// and reset requests.
        /// </summary>
        private bool StartCalFlagS21;
        private UserCalibration UserCalS11;
        private UserCalibration UserCalS21;
        private bool SetMeasFlag;
        private bool SaveDataToReferenceFlg;
        private bool ResetReferenceFlg;

        // UI Resfresh time
        private IntParameter UIRefreshTime;

        //VNA THREAD FUNCTIONS
        private bool RunVnaThread;
        /// <summary>
        /// The VNA worker thread, controlled by RunVnaThread.
        /// </summary>
        private Thread VnaThread;

        //Web char server control
        private bool WebControlActive;

        /// <summary>
        /// CPU usage counters; PerfCounterOk records whether they are usable, and CoreCount holds
        /// the number of cores.
        /// </summary>
        private bool PerfCounterOk;
        private PerformanceCounter TotalCpuCounter;
        private PerformanceCounter VNACpuCounter;
        private int CoreCount;

        /// <summary>
        /// Path of the settings file and the shutdown request flag.
        /// </summary>
        private string SettingFilePath;
        private bool shutdownPC;

        #region Win Designer generated code
        /// <summary>
        /// Designer-created components and controls.
        /// </summary>
        private IContainer components = null;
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
        private PictureBox pictureBox2;
        private System.Windows.Forms.Timer timer1;
        private TextBox textBox1;
        // menu mini graph messages!
        private Label labelMM;

        private Panel panel2;
        private TextBox txtParamEdit;
        private Label labelMode;
        private Label lblCalibration;
        private Label lblCpu;
        private Label label1;
        private Label lblOvl;
        private Label labelLevelBatt;
        private PictureBox pictureCharge;
        private PictureBox pictureBatt;
        private PictureBox pictureBoxKeyboard;
        #endregion

        #region Vna Form members
        // Directories
        private String DefaultPrintScreenDir;
        /// <summary>
        /// Default and current folders for screenshots, traces, reports and presets.
        /// </summary>
        private String DefaultTraceDir;
        private String DefaultReportDir;

        private String PrintScreenDir;
        private String TraceDir;
        private String ReportDir;
        private String DefaultPresetDir;

        /// <summary>
        /// Frequency limits currently in force.
        /// </summary>
        private Double MinFreq;
        private Double MaxFreq;

        /// <summary>
        /// Per-port calibration enable flags, start parameters and the completion status.
        /// </summary>
        private bool CalibrationS11Enabled;
        private bool CalibrationS21Enabled;
        private int CalStartParamS11;
        private int CalStartParamS21;
        private int CalPerformedStatus;

        /// <summary>
        /// Calibration frequencies read from the device, and a flag that makes the sweep table be
        /// sent again.
        /// </summary>
        private uint[] CalibDiscFrequencies;
        private bool ForceSendSweepTable;

        /// <summary>
        /// ALC calibration points on the UI side and on the hardware side.
        /// </summary>
        private AlcCalibrationPoint UIAlcCalibrationPoint;
        private AlcCalibrationPoint HWAlcCalibrationPoint;
        #endregion Vna Form members


        private bool CheckWebServerActive(string TcpPortStr)
        {
            bool result = true;

            try
            {
                string httpTest = string.Format("http://localhost:{0}/",TcpPortStr);
                var request = System.Net.WebRequest.Create(httpTest);
                request.Method = "HEAD";
                
                using (var response = request.GetResponse())
                {
                }
            }
            catch (Exception)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Makes sure PlotWebPath names an existing folder. With no path set (" ") it asks for one.
        /// With a path that no longer exists it resets to " ", turns web control off, shows an
        /// error and asks again.
        /// </summary>
        private void CheckPlotWebPath()
        {
            if (PlotWebPath == " ")
                ChoosePlotWebPath();
            else
            {
                if (!(Directory.Exists(PlotWebPath)))
                {
                    PlotWebPath = " ";
                    WebControlActive = false;
                    System.Windows.Forms.MessageBox.Show("The server root directory does not exsists!\nWeb Control not available.",
                                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    ChoosePlotWebPath();
                }
            }
        }

        /// <summary>
        /// Shows a folder picker. Only OK stores the folder and enables web control. On cancel both
        /// fields keep their previous values, so after a missing-folder reset they stay " " and
        /// false.
        /// </summary>
        private void ChoosePlotWebPath()
        {
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            dlg.Description = "Please choose the web server root directory.";

            System.Windows.Forms.DialogResult result = dlg.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                PlotWebPath = dlg.SelectedPath;
                WebControlActive = true;
            }
        }


        /// <summary>
        /// Renders plotter1 to plot1.png in the web root. When plot.png already exists it
        /// overwrites it in place with the new bytes, holding a byte-range lock over the new file's
        /// length during the copy. If plot.png does not exist it is not created. Any I/O or drawing
        /// error is swallowed, so a failed export leaves the previous images untouched.
        /// </summary>
        private void GeneratePlotPng()
        {
            try
            {
                if (PlotWebPath != " ")
                {
                    Bitmap bmp = new Bitmap(plotter1.Width, plotter1.Height);
                    plotterWeb = plotter1;

                    plotterWeb.DrawToBitmap(bmp, plotterWeb.ClientRectangle);
                    string DefaultPlotFilename = @"plot1.png";
                    string DefaultLiveFilename = @"plot.png";

                    string plotFilename;
                    string liveFilename;

                    plotFilename = PlotWebPath + @"\" + DefaultPlotFilename;
                    liveFilename = PlotWebPath + @"\" + DefaultLiveFilename;

                    bmp.Save(plotFilename, System.Drawing.Imaging.ImageFormat.Png);

                    Int64 fileLen = 0;
                    FileInfo fileInfo = new FileInfo(plotFilename);
                    fileLen = fileInfo.Length;

                    if (File.Exists(liveFilename))
                    {
                        using (FileStream targetStream = new FileStream(liveFilename, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                        {
                            using (FileStream sourceStream = new FileStream(plotFilename, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                            {
                                targetStream.Lock(0, fileLen);
                                sourceStream.CopyTo(targetStream);
                                targetStream.Unlock(0, fileLen);
                            }
                        }

                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes a uniquely named snapshot for GETPLOT. The previous file is deleted first, then
        /// plotter1 is saved as plot_(RndCode + 10).png, e.g. RndCode 42 gives plot_52.png. Unlike
        /// the overload above, errors are not caught here.
        /// </summary>
        private void GeneratePlotPng(int RndCode)
        {
            if (!String.IsNullOrEmpty(PrevWebPlotFilename) && File.Exists(PrevWebPlotFilename))
                File.Delete(PrevWebPlotFilename);

            if (PlotWebPath != " ")
            {
                Bitmap bmp = new Bitmap(plotter1.Width, plotter1.Height);
                plotterWeb = plotter1;
                int selPlotCode = (RndCode + 10);

                plotterWeb.DrawToBitmap(bmp, plotterWeb.ClientRectangle);

                string plotFilename = PlotWebPath + @"\" + @"plot_" + (selPlotCode).ToString() + @".png";

                bmp.Save(plotFilename, System.Drawing.Imaging.ImageFormat.Png);
                PrevWebPlotFilename = plotFilename;
            }
        }

        /// <summary>
        /// Returns just the file name of the last snapshot followed by ";", e.g. "...\plot_52.png"
        /// gives "plot_52.png;". This is what the web client receives for GETPLOT.
        /// </summary>
        private string PlotWebResponse()
        {
            string plotFilename;
            plotFilename = PrevWebPlotFilename.Substring(PrevWebPlotFilename.LastIndexOf('\\') + 1);

            return String.Format("{0};", plotFilename);
        }

        /// <summary>
        /// Builds the 12-field status reply, joined with ";": the four trace button texts, the main
        /// text of the six soft buttons, the parameter name and the parameter edit text. This order
        /// is what remote clients parse.
        /// </summary>
        private string StandardWebResponse()
        {
            return String.Format("{0};{1};{2};{3};{4};{5};{6};{7};{8};{9};{10};{11}",
                                        btnTrace1.Text,
                                        btnTrace2.Text,
                                        btnTrace3.Text,
                                        btnTrace4.Text,
                                        btn1.Text1,
                                        btn2.Text1,
                                        btn3.Text1,
                                        btn4.Text1,
                                        btn5.Text1,
                                        btn6.Text1,
                                        lblParamName.Text,
                                        txtParamEdit.Text);
        }

        /// <summary>
        /// Delegate types that let the callbacks below re-invoke themselves on the UI thread.
        /// </summary>
        private delegate void LoadMenuDelegate(Int32 param);
        private delegate void EnterParamDelegate(Double param);
        private delegate void SetParamValueDelegate(String param);

        /// <summary>
        /// Each *Cb wrapper follows one pattern: from a non-UI thread it calls itself again through
        /// Invoke, which waits for the UI thread. Any Invoke failure is swallowed and the action is
        /// dropped. On the UI thread it performs the menu action directly. Because Invoke is
        /// synchronous, the reply built afterwards in ParseWebCmd reflects the change.
        /// </summary>
        private void LoadMenuModeCb(Int32 param)
        {
            if (this.btn1.InvokeRequired)
            {
                LoadMenuDelegate ld = new LoadMenuDelegate(LoadMenuModeCb);
                try { this.Invoke(ld, new object[] { param }); }
                catch { }
            }
            else
            {
                LoadMenuMode(param);
            }

        }

        /// <summary>
        /// Loads the frequency menu, then runs the first soft button's handler of the menu just
        /// loaded.
        /// </summary>
        private void LoadMenuFreqStartCb(Int32 param)
        {
            if (this.btn1.InvokeRequired)
            {
                LoadMenuDelegate ld = new LoadMenuDelegate(LoadMenuFreqStartCb);
                try { this.Invoke(ld, new object[] { param }); }
                catch { }
            }
            else
            {
                LoadMenuFreq(param);
                CurrentMenu.Btn1Function(param);
            }

        }

        /// <summary>
        /// Same as the start variant, but runs the second soft button's handler of the loaded menu.
        /// </summary>
        private void LoadMenuFreqStopCb(Int32 param)
        {
            if (this.btn1.InvokeRequired)
            {
                LoadMenuDelegate ld = new LoadMenuDelegate(LoadMenuFreqStopCb);
                try { this.Invoke(ld, new object[] { param }); }
                catch { }
            }
            else
            {
                LoadMenuFreq(param);
                CurrentMenu.Btn2Function(param);
            }
        }

        /// <summary>
        /// Loads the power menu, then runs the second soft button's handler.
        /// </summary>
        private void LoadMenuPwrCb(Int32 param)
        {
            if (this.btn1.InvokeRequired)
            {
                LoadMenuDelegate ld = new LoadMenuDelegate(LoadMenuPwrCb);
                try { this.Invoke(ld, new object[] { param }); }
                catch { }
            }
            else
            {
                LoadMenuPower(param);
                CurrentMenu.Btn2Function(param);
            }
        }

        /// <summary>
        /// Has the same body as LoadMenuPwrCb.
        /// </summary>
        private void LoadMenuFreqPwrCb(Int32 param)
        {
            if (this.btn1.InvokeRequired)
            {
                LoadMenuDelegate ld = new LoadMenuDelegate(LoadMenuFreqPwrCb);
                try { this.Invoke(ld, new object[] { param }); }
                catch { }
            }
            else
            {
                LoadMenuPower(param);
                CurrentMenu.Btn2Function(param);
            }
        }

        private void LoadMenuTraceCb(Int32 param)
        {
            if (this.btn1.InvokeRequired)
            {
                LoadMenuDelegate ld = new LoadMenuDelegate(LoadMenuTraceCb);
                try { this.Invoke(ld, new object[] { param }); }
                catch { }
            }
            else
            {
                LoadMenuTrace(param);
            }

        }

        private void LoadMenuUtilityCb(Int32 param)
        {
            if (this.btn1.InvokeRequired)
            {
                LoadMenuDelegate ld = new LoadMenuDelegate(LoadMenuUtilityCb);
                try { this.Invoke(ld, new object[] { param }); }
                catch { }
            }
            else
            {
                LoadMenuUtility(param);
            }
        }

        /// <summary>
        /// The parameter is ignored; the first marker menu is always loaded.
        /// </summary>
        private void LoadMenuMarkerCb(Int32 param)
        {
            if (this.btn1.InvokeRequired)
            {
                LoadMenuDelegate ld = new LoadMenuDelegate(LoadMenuMarkerCb);
                try { this.Invoke(ld, new object[] { param }); }
                catch { }
            }
            else
            {
                LoadMenuNormalMarker_1();
            }
        }

        /// <summary>
        /// Records the pressed soft button and runs the matching handler of the current menu.
        /// Values outside 1..6 run nothing, but SelectedButton is still overwritten.
        /// </summary>
        private void TouchKeyFunctionCb(Int32 param)
        {
            if (this.btn1.InvokeRequired)
            {
                LoadMenuDelegate ld = new LoadMenuDelegate(TouchKeyFunctionCb);
                try { this.Invoke(ld, new object[] { param }); }
                catch { }
            }
            else
            {

                SelectedButton = param;
                switch (param)
                {

                    case 1: CurrentMenu.Btn1Function(1); break;
                    case 2: CurrentMenu.Btn2Function(2); break;
                    case 3: CurrentMenu.Btn3Function(3); break;
                    case 4: CurrentMenu.Btn4Function(4); break;
                    case 5: CurrentMenu.Btn5Function(5); break;
                    case 6: CurrentMenu.Btn6Function(6); break;
                    default: break;
                }
            }
        }

        /// <summary>
        /// Selects trace param (1..4 from the web commands) and refreshes the trace controls for
        /// it.
        /// </summary>
        private void TraceKeyFunctionCb(Int32 param)
        {
            if (this.btn1.InvokeRequired)
            {
                LoadMenuDelegate ld = new LoadMenuDelegate(TraceKeyFunctionCb);
                try { this.Invoke(ld, new object[] { param }); }
                catch { }
            }
            else
            {

                TraceSelected = param;
                SetTraceControl();
            }
        }

        /// <summary>
        /// Passes the entry to the current menu with param as a multiplier. If the edit box then
        /// holds text it is focused and fully selected, so the next typed value replaces it.
        /// </summary>
        private void EnterParamCb(Double param)
        {
            if (this.btn1.InvokeRequired)
            {
                EnterParamDelegate ld = new EnterParamDelegate(EnterParamCb);
                try { this.Invoke(ld, new object[] { param }); }
                catch { }
            }
            else
            {
                CurrentMenu.EnterFunction(param);
                if ((this.txtParamEdit.Text != ""))
                {
                    this.ActiveControl = txtParamEdit;
                    txtParamEdit.SelectAll();
                }
            }
        }

        /// <summary>
        /// Puts the received text in the edit box on the UI thread, ready for a following
        /// EnterParamCb.
        /// </summary>
        private void SetParamValueCb(String param)
        {
            if (this.txtParamEdit.InvokeRequired)
            {
                SetParamValueDelegate ld = new SetParamValueDelegate(SetParamValueCb);
                try { this.Invoke(ld, new object[] { param }); }
                catch { }
            }
            else
            {
                txtParamEdit.Text = param;
            }
        }

        /// <summary>
        /// Runs the current menu's up-arrow step, then selects the edit text as EnterParamCb does.
        /// </summary>
        private void UpFunctionCb(Double param)
        {
            if (this.txtParamEdit.InvokeRequired)
            {
                EnterParamDelegate ld = new EnterParamDelegate(UpFunctionCb);
                try { this.Invoke(ld, new object[] { param }); }
                catch { }
            }
            else
            {
                CurrentMenu.UpArrFunction(param);
                if ((this.txtParamEdit.Text != ""))
                {
                    this.ActiveControl = txtParamEdit;
                    txtParamEdit.SelectAll();
                }
            }
        }

        /// <summary>
        /// Runs the current menu's down-arrow step, then selects the edit text.
        /// </summary>
        private void DwFunctionCb(Double param)
        {
            if (this.txtParamEdit.InvokeRequired)
            {
                EnterParamDelegate ld = new EnterParamDelegate(DwFunctionCb);
                try { this.Invoke(ld, new object[] { param }); }
                catch { }
            }
            else
            {
                CurrentMenu.DownArrFunction(param);
                if ((this.txtParamEdit.Text != ""))
                {
                    this.ActiveControl = txtParamEdit;
                    txtParamEdit.SelectAll();
                }
            }
        }

        /// <summary>
        /// Marshals snapshot creation to the UI thread, because DrawToBitmap must run on the thread
        /// that owns plotter1.
        /// </summary>
        private void GeneratePlotPngCb(int RndCode)
        {
            if (this.plotter1.InvokeRequired)
            {
                LoadMenuDelegate ld = new LoadMenuDelegate(GeneratePlotPngCb);
                try { this.Invoke(ld, new object[] { RndCode }); }
                catch { }
            }
            else
            {
                GeneratePlotPng(RndCode);
            }
        }


        /// <summary>
        /// Splits a ";"-separated command and acts on words[0]; unknown commands leave strResp
        /// unchanged. It returns true for the key, touch and entry commands. UPDATEGUI, GETPLOT and
        /// unknown commands return false.
        /// </summary>
        private bool ParseWebCmd(String str, ref String strResp)
        {
            bool web_cmd_parsed = false;

            string[] words = str.Split(';');
            
            int RndCode;
            bool RndParsable;

            switch (words[0])
            {
                case "UPDATEGUI":
                     strResp = StandardWebResponse();
                    break;


                case "GETPLOT":

                    // An unparsable code creates no new snapshot, so the reply names the previous
                    // file.
                    RndParsable = int.TryParse(words[1], out RndCode);
                
                    if (RndParsable)
                    {
                        GeneratePlotPngCb(RndCode);
                    }

                    strResp = PlotWebResponse();
                    break;

                case "KEYMODE":
                    web_cmd_parsed = true;
                    LoadMenuModeCb(0);
                    strResp = StandardWebResponse();
                    break;

                case "KEYSTART":
                    web_cmd_parsed = true;
                    LoadMenuFreqStartCb(1);
                    // Every key and touch command replies with the full status so the client can
                    // redraw the soft keys.
                    strResp = StandardWebResponse();
                    break;

                case "KEYSTOP":
                    web_cmd_parsed = true;
                    LoadMenuFreqStopCb(2);
                    strResp = StandardWebResponse();
                    break;

                case "KEYPWR":
                    web_cmd_parsed = true;
                    LoadMenuPwrCb(1);
                    strResp = StandardWebResponse();
                    break;

                case "KEYTRACE":
                    web_cmd_parsed = true;
                    LoadMenuTraceCb(0);
                    strResp = StandardWebResponse();
                    break;

                case "KEYFILE":
                    web_cmd_parsed = true;
                    LoadMenuUtilityCb(0);
                    strResp = StandardWebResponse();
                    break;

                case "KEYSETUP":
                    web_cmd_parsed = true;
                    LoadMenuSetupCb(1);
                    strResp = StandardWebResponse();
                    break;

                case "KEYMKR":
                    web_cmd_parsed = true;
                    LoadMenuMarkerCb(0);
                    strResp = StandardWebResponse();
                    break;


                case "TOUCH1":
                    web_cmd_parsed = true;
                    TouchKeyFunctionCb(1);
                    strResp = StandardWebResponse();
                    break;

                case "TOUCH2":
                    web_cmd_parsed = true;
                    TouchKeyFunctionCb(2);
                    strResp = StandardWebResponse();
                    break;

                case "TOUCH3":
                    web_cmd_parsed = true;
                    TouchKeyFunctionCb(3);
                    strResp = StandardWebResponse();
                    break;

                case "TOUCH4":
                    web_cmd_parsed = true;
                    TouchKeyFunctionCb(4);
                    strResp = StandardWebResponse();
                    break;

                case "TOUCH5":
                    web_cmd_parsed = true;
                    TouchKeyFunctionCb(5);
                    strResp = StandardWebResponse();
                    break;

                case "TOUCH6":
                    web_cmd_parsed = true;
                    TouchKeyFunctionCb(6);
                    strResp = StandardWebResponse();
                    break;

                case "TOUCHTRACE1":
                    web_cmd_parsed = true;
                    TraceKeyFunctionCb(1);
                    strResp = StandardWebResponse();
                    break;

                case "TOUCHTRACE2":
                    web_cmd_parsed = true;
                    TraceKeyFunctionCb(2);
                    strResp = StandardWebResponse();
                    break;

                case "TOUCHTRACE3":
                    web_cmd_parsed = true;
                    TraceKeyFunctionCb(3);
                    strResp = StandardWebResponse();
                    break;

                case "TOUCHTRACE4":
                    web_cmd_parsed = true;
                    TraceKeyFunctionCb(4);
                    strResp = StandardWebResponse();
                    break;

                // Expects "ENTERPARAM;value;code", e.g. "ENTERPARAM;12.5;6" sets "12.5" in the
                // edit box and enters it with multiplier 1.0.
                case "ENTERPARAM":
                    web_cmd_parsed = true;
                    if (words.Length >= 3)
                    {
                        int SelectedParameter = 1;
                        bool SelectedParamParsable = int.TryParse(words[2], out SelectedParameter);
                        if (SelectedParamParsable)
                        {
                            SetParamValueCb(words[1]);
                            // Codes map to multipliers: 1 and 6 to 1.0, 3 to 1e-3, and 9 to 1e3.
                            // Code 2 and unlisted codes fill the edit box but enter nothing. With
                            // fewer than three words or a non-numeric code nothing is changed, but
                            // the status reply is still sent.
                            switch (SelectedParameter)
                            {
                                case 1:
                                    EnterParamCb(1.0);
                                    break;
                                case 3:
                                    EnterParamCb(1e-3);
                                    break;
                                case 6:
                                    EnterParamCb(1.0);                                    
                                    break;
                                case 2:
                                    break;

                                case 9:
                                    EnterParamCb(1e3);
                                    break;                    

                                default:
                                    break;
                            }
                        }
                    }
                    strResp = StandardWebResponse();
                    break;

                case "KEYENT":
                    web_cmd_parsed = true;
                    EnterParamCb(1.0);
                    strResp = StandardWebResponse();
                    break;

                case "KEYUP":
                    web_cmd_parsed = true;
                    UpFunctionCb(1.0);
                    strResp = StandardWebResponse();
                    break;

                case "KEYDW":
                    web_cmd_parsed = true;
                    DwFunctionCb(1.0);
                    strResp = StandardWebResponse();
                    break;

                // The arrow and diagonal keys are accepted and answered with the status, but
                // change nothing.
                case "KEYLEFT":
                    web_cmd_parsed = true;
                    strResp = StandardWebResponse();
                    break;

                case "KEYRIGHT":
                    web_cmd_parsed = true;
                    strResp = StandardWebResponse();
                    break;

                case "KEYUPLEFT":
                    web_cmd_parsed = true;
                    strResp = StandardWebResponse();
                    break;

                case "KEYDWLEFT":
                    web_cmd_parsed = true;
                    strResp = StandardWebResponse();
                    break;

                case "KEYUPRIGHT":
                    web_cmd_parsed = true;
                    strResp = StandardWebResponse();
                    break;

                case "KEYDWRIGHT":
                    web_cmd_parsed = true;
                    strResp = StandardWebResponse();
                    break;

                default:
                    break;

            }

            return web_cmd_parsed;
        }

        //-----------------------------------------------------------------------------------------------
        // THREAD PIPE SERVER
        //-----------------------------------------------------------------------------------------------
        private void PipeServerThreadLoop()
        {
        
            // Each round creates a fresh pair of single-instance pipes, serves exactly one command
            // and disposes them. This repeats until RunPipeServer is cleared.
            while (RunPipeServer)
            {
                try
                {
                    // Grants read/write on the pipes to the Everyone (World) SID, so clients
                    // running under other accounts can connect.
                    PipeSecurity pipeSa = new PipeSecurity();
                    var sid = new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null);
                    PipeAccessRule pipeAr = new PipeAccessRule(sid, PipeAccessRights.ReadWrite, System.Security.AccessControl.AccessControlType.Allow);
                    pipeSa.AddAccessRule(pipeAr);

                    // Message-mode pipes with one allowed instance and 1-byte buffer hints.
                    // Creating a second server on the same name while these exist would fail.
                    using (NamedPipeServerStream pipeServerRecvCmd = new NamedPipeServerStream(NAME_CMD, PipeDirection.InOut, 1, PipeTransmissionMode.Message, PipeOptions.None, 1, 1, pipeSa))
                    using (NamedPipeServerStream pipeServerSendRes = new NamedPipeServerStream(NAME_RESP, PipeDirection.InOut, 1, PipeTransmissionMode.Message, PipeOptions.None, 1, 1, pipeSa))
                    {

                        // Send a signal to indicate the pipes have been created.
                        evt.Set();

                        WriteGreen("Waiting for connection cmd...");
                        pipeServerRecvCmd.WaitForConnection();
                        WriteGreen("Connection cmd established.");

                        // The reader wraps the command pipe and the writer wraps the response
                        // pipe, so disposing them also closes the pipes.
                        using (StreamReader sr = new StreamReader(pipeServerRecvCmd))
                        using (StreamWriter sw = new StreamWriter(pipeServerSendRes))
                        {
                            String RecvStr = "";
                            // Reads a single line. A client that disconnects without sending gives
                            // null, which becomes "" below, falls to the default case and is
                            // answered with "ERROR".
                            RecvStr = sr.ReadLine();
                            WriteGreen("SERVER: Received {0}", RecvStr);

                            String RespStr = "ERROR";
                            ParseWebCmd(RecvStr ?? "", ref RespStr);
                           
                            WriteGreen("Waiting for connection resp...");
                            // The reply is written only once a client is connected to the response
                            // pipe.
                            pipeServerSendRes.WaitForConnection();
                            WriteGreen("Connection resp established.");

                            sw.WriteLine("{0}", RespStr);
                            sw.Flush();
                            // Pauses 50 ms before the writer and both pipes are disposed at the
                            // end of the using blocks.
                            Thread.Sleep(50);
                        }
                    }
                }
                catch (Exception)
                {

                }
                finally
                {
                    // Any failure in a round, including the empty connections made by
                    // StopPipeServer, is dropped. After a 50 ms pause the loop re-checks
                    // RunPipeServer.
                    Thread.Sleep(50);
                }
            }
        }

        /// <summary>
        /// Starts the loop on a new thread and blocks the caller until the first pipes are created.
        /// This ensures a client connecting right after start finds them.
        /// </summary>
        private void StartPipeServer()
        {
            RunPipeServer = true;
            new Thread(PipeServerThreadLoop).Start();
            evt.WaitOne();
        }

        /// <summary>
        /// Clears the run flag, then briefly connects to each pipe (100 ms timeout) to release the
        /// blocked WaitForConnection calls. The loop then finishes its round, sees the flag cleared
        /// and exits.
        /// </summary>
        private void StopPipeServer()
        {
            if (RunPipeServer)
            {
                RunPipeServer = false;
                using (NamedPipeClientStream ncs = new NamedPipeClientStream(NAME_CMD))
                {
                    ncs.Connect(100);
                }

                using (NamedPipeClientStream ncs = new NamedPipeClientStream(NAME_RESP))
                {
                    ncs.Connect(100);
                }
            }
        }

        /// <summary>
        /// Sets the console color to green and resets it straight away; msg and p are not used.
        /// </summary>
        private static void WriteGreen(string msg, params object[] p)
        {
            Console.ForegroundColor = ConsoleColor.Green;
            Console.ResetColor();
        }

        /// <summary>
        /// Converts radians to degrees, e.g. π gives 180.
        /// </summary>
        private static double RadianToDegree(float angle)
        {
            double phase = 0;
            phase = (angle * (180.0 / (System.Math.PI)));
            return phase;
        }

        /// <summary>
        /// Returns 20·log10 of a linear magnitude, e.g. 0.5 gives about -6.02 dB. Math.Log10 does
        /// not throw: 0 gives negative infinity and a negative input gives NaN.
        /// </summary>
        private static double ToLogMag(float LinMag)
        {
            double dBMag = 0.0;
            try
            {
                dBMag = 20.0 * System.Math.Log10(LinMag);
            }
            catch (Exception)
            {

            }
            return dBMag;
        }

        /// <summary>
        /// Converts magnitude and phase to real and imaginary parts. Phase is in radians, as
        /// Complex.FromPolarCoordinates expects, so Mag 1 with Phase π/2 gives about (0, 1).
        /// </summary>
        private static BasicCplx ToSmithChartFormat(double Mag, double Phase)
        {
            BasicCplx value = new BasicCplx(0.0, 0.0);

            System.Numerics.Complex polar = System.Numerics.Complex.FromPolarCoordinates(Mag, Phase);
            value = new BasicCplx(polar.Real, polar.Imaginary);

            return value;
        }


    }
}
