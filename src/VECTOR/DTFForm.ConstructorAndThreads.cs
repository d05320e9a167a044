/*
 * Sets up the form's measurement state and runs its two worker threads. The constructor fills
 * per-format and per-trace parameter tables and preset arrays, creates the controls, then reads
 * device info and builds the frequency parameters, save folders and branding from it. A knob
 * thread polls the encoder and passes scaled rotation to the current menu, and the VNA thread runs
 * under a run flag. CheckHwVariables and UpdateHwVariables form a detect-then-commit pair between
 * UI values and the values last sent to hardware. Enabled marker frequencies are written into the
 * sweep frequency table, which is then mirrored to the plotter.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using PNA4500EncoderInterface;
using System.Diagnostics;
using System.Security.Principal;
using System.Runtime.InteropServices;

namespace VECTOR
{
    public partial class DTFForm : Form
    {
        /// <summary>
        /// Highlights the selected trace button by using that trace's colour as its background with
        /// black text, while the other three keep their own colour as text on DimGray. A
        /// TraceSelected outside 1..4 matches no case and leaves all four buttons as they were.
        /// </summary>
        private void SetTraceBtns()
        {
            switch (this.TraceSelected)
            {
                case 1:
                    this.btnTrace1.ForeColor = Color.Black;
                    this.btnTrace1.BackColor = Color.Yellow;
                    this.btnTrace2.ForeColor = Color.Aqua;
                    this.btnTrace2.BackColor = Color.DimGray;
                    this.btnTrace3.ForeColor = Color.Lime;
                    this.btnTrace3.BackColor = Color.DimGray;
                    this.btnTrace4.ForeColor = Color.Coral;
                    this.btnTrace4.BackColor = Color.DimGray;
                    break;
                case 2:
                    this.btnTrace1.ForeColor = Color.Yellow;
                    this.btnTrace1.BackColor = Color.DimGray;
                    this.btnTrace2.ForeColor = Color.Black;
                    this.btnTrace2.BackColor = Color.Aqua;
                    this.btnTrace3.ForeColor = Color.Lime;
                    this.btnTrace3.BackColor = Color.DimGray;
                    this.btnTrace4.ForeColor = Color.Coral;
                    this.btnTrace4.BackColor = Color.DimGray;
                    break;
                case 3:
                    this.btnTrace1.ForeColor = Color.Yellow;
                    this.btnTrace1.BackColor = Color.DimGray;
                    this.btnTrace2.ForeColor = Color.Aqua;
                    this.btnTrace2.BackColor = Color.DimGray;
                    this.btnTrace3.ForeColor = Color.Black;
                    this.btnTrace3.BackColor = Color.Lime;
                    this.btnTrace4.ForeColor = Color.Coral;
                    this.btnTrace4.BackColor = Color.DimGray;
                    break;
                case 4:
                    this.btnTrace1.ForeColor = Color.Yellow;
                    this.btnTrace1.BackColor = Color.DimGray;
                    this.btnTrace2.ForeColor = Color.Aqua;
                    this.btnTrace2.BackColor = Color.DimGray;
                    this.btnTrace3.ForeColor = Color.Lime;
                    this.btnTrace3.BackColor = Color.DimGray;
                    this.btnTrace4.ForeColor = Color.Black;
                    this.btnTrace4.BackColor = Color.Coral;
                    break;
            }
        }

        /// <summary>
        /// Cuts the input after its last digit, '.' or ',' and returns true, or returns false with
        /// an empty output when there is none. For "12.5 MHz" the last match is '5' at index 3, so
        /// the output is "12.5". Leading text is kept: "x12dB" gives "x12".
        /// </summary>
        private static bool ExtractNumFromString(string input_string, out string out_string)
        {
            out_string = "";
            bool retValue = false;
            int lastCharNumeralIdx = input_string.LastIndexOfAny(new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', '.', ',' });
            if (lastCharNumeralIdx >= 0)
            {
                retValue = true;
                out_string = input_string.Substring(0, lastCharNumeralIdx + 1);
            }
            return retValue;
        }
        /// <summary>
        /// Each Fnull overload ignores its arguments and returns 0 with no other effect.
        /// </summary>
        private int Fnull()
        { return 0; }
        private int Fnull(int val)
        { return 0; }
        private int Fnull(double val)
        { return 0; }
        private int Fnull(IncrDirection IncrDir, double IncrCount)
        { return 0; }
        /// <summary>
        /// Chooses logo, window icon and logo box size and position by DeviceInfoHw.Company, then
        /// places label1 5 px to the right of the logo box. It needs DeviceInfoHw filled and the
        /// controls created, so the constructor calls it last.
        /// </summary>
        private void LoadLogo()
        {
            System.Resources.ResourceManager rm = new System.Resources.ResourceManager("VECTOR.Resource1", System.Reflection.Assembly.GetExecutingAssembly());
            // Both branches below replace these values, so these first lookups never reach the
            // form.
            Bitmap logo = (Bitmap)rm.GetObject("RENSARALogo");
            Icon icon = (Icon)rm.GetObject("RensaRa");
            if (DeviceInfoHw.Company == "RENSARA")
            {
                logo = (Bitmap)rm.GetObject("RensaRaLogo");
                pictureBox2.Size = new Size(83, 23);
                pictureBox2.Location = new Point(10, 447);
                icon = (Icon)rm.GetObject("RensaRa");
            }
            else
            {
                logo = (Bitmap)rm.GetObject("logoEvrivex");
                pictureBox2.Size = new Size(35, 35);
                pictureBox2.Location = new Point(10, 433);
                icon = (Icon)rm.GetObject("logoeladnew");
            }
            Icon = icon;
            // With the RENSARA layout the box starts at x=10 and is 83 wide, so the label goes at
            // x=98; otherwise it is 10+35+5 = 50.
            label1.Location = new Point(pictureBox2.Location.X + pictureBox2.Size.Width + 5, 448);
            label1.Text = DeviceInfoHw.NameProduct;
            pictureBox2.BackgroundImage = logo;
        }

        /// <summary>
        /// Order matters here. Fields used by the designer code are created first, the controls are
        /// created next, then CmdGetDeviceInfoHw fills DeviceInfoHw. Everything after that call
        /// (frequency parameters, save folders, logo) depends on the device info.
        /// </summary>
        public DTFForm()
        {
            bw = new BackgroundWorker();
            UseHW = true;
            DeviceInfoHw = new DeviceInfoHwClass();            
            NewInstrumentModeId = 5;
            // Scales knob steps: KnobThreadLoop divides every encoder delta by StepKnobRatio.UiVal
            // before calling the menu.
            StepKnobRatio = new DoubleParameter(10, 0, 1, 100, 1, 1, 1);
            // These per-trace vectors and the second dimension of the parameter tables and markers
            // are all sized by NumOfTrace, so trace indices share one range.
            TraceStateVector = new TraceState[NumOfTrace];
            TraceMeasVector = new TraceMeas[NumOfTrace];
            TraceFormatVector = new TraceFormat[NumOfTrace];
            TraceDisplayModeVector = new TraceDisplayMode[NumOfTrace];
            TraceAdvOptionVector = new TraceAdvOption[NumOfTrace];
            TraceDielectricVector = new int[15];
            // Each array holds the per-division steps for one display format. They are added to
            // PointPerDivPreset below in the same format order as the rows of PointPerDivIdx.
            PointPerDiv_Unassigned = new double[5] { 1, 2, 5, 10, 20 };
            PointPerDiv_LogMag = new double[5] { 1, 2, 5, 10, 20 };
            PointPerDiv_Smith = new double[4] { 3, 6, 9, 18 };
            PointPerDiv_Phase = new double[5] { 3, 6, 9, 18, 36 };
            PointPerDiv_Delay = new double[4] { 1, 2, 5, 10 };
            PointPerDiv_Polar = new double[4] { 3, 6, 9, 18 };
            PointPerDiv_LinMag = new double[4] { 1, 2, 5, 10 };
            PointPerDiv_SWR = new double[8] { .1, .2, .5, 1, 2, 5, 10, 20 };
            PointPerDivPreset = new List<double[]>();
            // One row per trace format, in the same order as the PointPerDiv arrays, and one
            // column per trace. In the SWR row the upper value 7 is the last index of the 8-entry
            // PointPerDiv_SWR.
            PointPerDivIdx = new IntParameter[TRACE_FORMAT_NUMBER, NumOfTrace]{// DeviceValue, MinVal, StepN, MaxVal, MinStepResolution, MaxStepResolution, StepResolution
            { new IntParameter(3, 3, 1, 4,0 ,1, 1), new IntParameter(3, 3, 1, 4,0 ,1, 1), new IntParameter(3, 3, 1, 4,0 ,1, 1), new IntParameter(3, 3, 1, 4,0 ,1, 1)/*Unassigned PointPerDiv*/ },
            { new IntParameter(3, 3, 1, 4,0 ,1, 1), new IntParameter(3, 3, 1, 4,0 ,1, 1), new IntParameter(3, 3, 1, 4,0 ,1, 1), new IntParameter(3, 3, 1, 4,0 ,1, 1)/*Log Mag PointPerDiv*/ },
            { new IntParameter(0, 0, 1, 36, 1, 1, 1), new IntParameter(0, 0, 1, 36, 1, 1, 1), new IntParameter(0, 0, 1, 36, 1, 1, 1), new IntParameter(0, 0, 1, 36, 1, 1, 1)/*Smith PointPerDiv*/ },
            { new IntParameter(3, 3, 1, 4,0 ,1, 1), new IntParameter(3, 3, 1, 4,0 ,1, 1), new IntParameter(3, 3, 1, 4,0 ,1, 1), new IntParameter(3, 3, 1, 4,0 ,1, 1)/*Phase PointPerDiv*/ },
            { new IntParameter(0, 0, 1, 36, 1, 1, 1), new IntParameter(0, 0, 1, 36, 1, 1, 1), new IntParameter(0, 0, 1, 36, 1, 1, 1), new IntParameter(0, 0, 1, 36, 1, 1, 1)/*Delay PointPerDiv*/ },
            { new IntParameter(0, 0, 1, 36, 1, 1, 1), new IntParameter(0, 0, 1, 36, 1, 1, 1), new IntParameter(0, 0, 1, 36, 1, 1, 1), new IntParameter(0, 0, 1, 36, 1, 1, 1)/*Polar PointPerDiv*/ },
            { new IntParameter(0, 0, 1, 36, 1, 1, 1), new IntParameter(0, 0, 1, 36, 1, 1, 1), new IntParameter(0, 0, 1, 36, 1, 1, 1), new IntParameter(0, 0, 1, 36, 1, 1, 1)/*LinMag PointPerDiv*/ },
            { new IntParameter(0, 0, 1, 7, 0, 1, 1), new IntParameter(0, 0, 1, 7, 0, 1, 1), new IntParameter(0, 0, 1, 7, 0, 1, 1), new IntParameter(0, 0, 1, 7, 0, 1, 1)/*SWR PointPerDiv*/ }
            };
            // Reference level per format and trace. Phase uses degree limits, SWR uses
            // RefLevelSwrMax with a zero bound, and the other formats use 100 with RefLevelDbMin.
            RefLevel = new DoubleParameter[TRACE_FORMAT_NUMBER, NumOfTrace]{//Value, MinVal, Resolution, MaxVal, MinVal(MAG), MaxStepResolution, MinAbscissa
            { new DoubleParameter(0, 0, 10, 100,  RefLevelDbMin, 10, 0.1), new DoubleParameter(0, 0, 10, 100,  RefLevelDbMin, 10, 0.1), new DoubleParameter(0, 0, 10, 100,  RefLevelDbMin, 10, 0.1), new DoubleParameter(0, 0, 10, 100,  RefLevelDbMin, 10, 0.1)/*Unassigned RefLevel*/ },
            { new DoubleParameter(0, 0, 10, 100,  RefLevelDbMin, 10, 0.1), new DoubleParameter(0, 0, 10, 100,  RefLevelDbMin, 10, 0.1), new DoubleParameter(0, 0, 10, 100,  RefLevelDbMin, 10, 0.1), new DoubleParameter(0, 0, 10, 100,  RefLevelDbMin, 10, 0.1)/*Log Mag RefLevel*/ },
            { new DoubleParameter(0, 0, 1, 100,  RefLevelDbMin, 10, 0.1), new DoubleParameter(0, 0, 1, 100,  RefLevelDbMin, 10, 0.1), new DoubleParameter(0, 0, 1, 100,  RefLevelDbMin, 10, 0.1), new DoubleParameter(0, 0, 1, 100,  RefLevelDbMin, 10, 0.1)/*Smith RefLevel*/ },
            { new DoubleParameter(0, 0, 10, RefLevelDegMax,  RefLevelDegMin, 10, 0.1), new DoubleParameter(0, 0, 10, RefLevelDegMax,  RefLevelDegMin, 10, 0.1), new DoubleParameter(0, 0, 10, RefLevelDegMax,  RefLevelDegMin, 10, 0.1), new DoubleParameter(0, 0, 10, RefLevelDegMax,  RefLevelDegMin, 10, 0.1)/*Phase RefLevel*/ },
            { new DoubleParameter(0, 0, 1, 100,  RefLevelDbMin, 10, 0.1), new DoubleParameter(0, 0, 1, 100,  RefLevelDbMin, 10, 0.1), new DoubleParameter(0, 0, 1, 100,  RefLevelDbMin, 10, 0.1), new DoubleParameter(0, 0, 1, 100,  RefLevelDbMin, 10, 0.1)/*Delay RefLevel*/ },
            { new DoubleParameter(0, 0, 1, 100,  RefLevelDbMin, 10, 0.1), new DoubleParameter(0, 0, 1, 100,  RefLevelDbMin, 10, 0.1), new DoubleParameter(0, 0, 1, 100,  RefLevelDbMin, 10, 0.1), new DoubleParameter(0, 0, 1, 100,  RefLevelDbMin, 10, 0.1)/*Polar RefLevel*/ },
            { new DoubleParameter(0, 0, 1, 100,  RefLevelDbMin, 10, 0.1), new DoubleParameter(0, 0, 1, 100,  RefLevelDbMin, 10, 0.1), new DoubleParameter(0, 0, 1, 100,  RefLevelDbMin, 10, 0.1), new DoubleParameter(0, 0, 1, 100,  RefLevelDbMin, 10, 0.1)/*LinMag RefLevel*/ },
            { new DoubleParameter(0, 0, 1, RefLevelSwrMax, 0, 10, 0.1), new DoubleParameter(0, 0, 1, RefLevelSwrMax, 0, 10, 0.1), new DoubleParameter(0, 0, 1, RefLevelSwrMax, 0, 10, 0.1), new DoubleParameter(0, 0, 1, RefLevelSwrMax, 0, 10, 0.1)/*SWR RefLevel*/ }
            };
            // Every format and trace starts with the same reference position, built from the value
            // 10.
            RefPosition = new DoubleParameter[TRACE_FORMAT_NUMBER, NumOfTrace]{
            { new DoubleParameter(10, 10, 1, 10, 0, 1, 1), new DoubleParameter(10, 10, 1, 10, 0, 1, 1), new DoubleParameter(10, 10, 1, 10, 0, 1, 1), new DoubleParameter(10, 10, 1, 10, 0, 1, 1)/*Unassigned RefLevel*/ },
            { new DoubleParameter(10, 10, 1, 10, 0, 1, 1), new DoubleParameter(10, 10, 1, 10, 0, 1, 1), new DoubleParameter(10, 10, 1, 10, 0, 1, 1), new DoubleParameter(10, 10, 1, 10, 0, 1, 1)/*Log Mag RefLevel*/ },
            { new DoubleParameter(10, 10, 1, 10, 0, 1, 1), new DoubleParameter(10, 10, 1, 10, 0, 1, 1), new DoubleParameter(10, 10, 1, 10, 0, 1, 1), new DoubleParameter(10, 10, 1, 10, 0, 1, 1)/*Smith RefLevel*/ },
            { new DoubleParameter(10, 10, 1, 10, 0, 1, 1), new DoubleParameter(10, 10, 1, 10, 0, 1, 1), new DoubleParameter(10, 10, 1, 10, 0, 1, 1), new DoubleParameter(10, 10, 1, 10, 0, 1, 1)/*Phase RefLevel*/ },
            { new DoubleParameter(10, 10, 1, 10, 0, 1, 1), new DoubleParameter(10, 10, 1, 10, 0, 1, 1), new DoubleParameter(10, 10, 1, 10, 0, 1, 1), new DoubleParameter(10, 10, 1, 10, 0, 1, 1)/*Delay RefLevel*/ },
            { new DoubleParameter(10, 10, 1, 10, 0, 1, 1), new DoubleParameter(10, 10, 1, 10, 0, 1, 1), new DoubleParameter(10, 10, 1, 10, 0, 1, 1), new DoubleParameter(10, 10, 1, 10, 0, 1, 1)/*Polar RefLevel*/ },
            { new DoubleParameter(10, 10, 1, 10, 0, 1, 1), new DoubleParameter(10, 10, 1, 10, 0, 1, 1), new DoubleParameter(10, 10, 1, 10, 0, 1, 1), new DoubleParameter(10, 10, 1, 10, 0, 1, 1)/*LinMag RefLevel*/ },
            { new DoubleParameter(10, 10, 1, 10, 0, 1, 1), new DoubleParameter(10, 10, 1, 10, 0, 1, 1), new DoubleParameter(10, 10, 1, 10, 0, 1, 1), new DoubleParameter(10, 10, 1, 10, 0, 1, 1)/*SWR RefLevel*/ }
            };
            // 1-2-5 sequence from 0.000001 to 1000, 28 entries. The frequency parameters below use
            // it as their list of increment steps.
            FreqIncrStepPresets = new double[28] { 0.000001, 0.000002, 0.000005, 0.00001, 0.00002, 0.00005, 0.0001, 0.0002, 0.0005, 0.001, 0.002, 0.005, 0.01, 0.02, 0.05, 0.1, 0.2, 0.5, 1, 2, 5, 10, 20, 50, 100, 200, 500, 1000 };
            // Index 1 holds SweepPointNDefault, and SweepPointNumberIdx below starts at 1 to
            // select it.
            SweepPointNumberPreset = new int[4] { 201, SweepPointNDefault, 801, 1001 };
            FilterBwPreset = new int[17] { 100, 200, 300, 500, 700, 1000, 1500, 2000, 3000, 5000, 7000, 10000, 20000, 50000, 75000, 100000, 150000 };
            // Display labels that run parallel to FilterBwPreset. The two arrays must keep the
            // same length and order.
            FilterBwPresetStr = new string[17] { "100Hz", "200Hz", "300Hz", "500Hz", "700Hz", "1kHz", "1.5kHz", "2kHz", "3kHz", "5kHz", "7kHz", "10kHz", "20kHz", "50kHz", "75kHz", "100kHz", "150kHz" };
            // The upper value 16 is the last index of the 17-entry FilterBwPreset.
            BwFilterIdx = new IntParameter(0, 0, 1, 16, 0, 1, 1);
            // Empty until GetMinMeasTime fills one entry per filter preset.
            MinMeasTimeVector = new int[0];
            IdBattery = -1;
            OskInterface = new OnScreenKeyboardInterface();
            OperatorName = "name";
            Site = "site";
            SelectedButton_Old = 1;
            markers = new Marker[NumOfTrace, MARKER_PER_TRACE];
            OutputPowerAttenuation = new IntParameter(0, -50, 1, DEFAULT_MAX_OUTPUT_POWER_ATTENUATION, 0, 10, 1);
            OutputPower = new IntParameter(0, OUTPUT_POWER_MIN, 1, OUTPUT_POWER_MAX, OUTPUT_POWER_MIN + OUTPUT_POWER_MAX, 10, 1);
            UserCalS11 = new UserCalibration();
            UserCalS21 = new UserCalibration();
            UIRefreshTime = new IntParameter(1, 1, 1, 10000, 1, 100, 1);
            EnableDTFalgorithm = true;
            RangeIncrStepPresets = new double[15] { 0.01, 0.02, 0.05, 0.1, 0.2, 0.5, 1, 2, 5, 10, 20, 50, 100, 200, 500 };
            meterResolution = 1.0;
            meterResolutionFromFile = 1.0;
            numberOfPointsFromFile = 201;
            // The DTFWindow and DTFMode name counts give the sizes of those enums. Window below is
            // limited to dtfWindowLen - 1, the last enum index.
            dtfWindowLen = Enum.GetNames(typeof(DTFWindow)).Length;
            dtfModeLen = Enum.GetNames(typeof(DTFMode)).Length;
            PerfCounterOk = true;
            SettingFilePath = "Settings.xml";
            DefaultPrintScreenDir = "";
            DefaultTraceDir = "";
            DefaultReportDir = "";
            PrintScreenDir = "";
            TraceDir = "";
            ReportDir = "";
            DefaultPresetDir = "";
            CalibrationS11Enabled = true;
            CalibrationS21Enabled = true;
            CalibDiscFrequencies = new uint[0];
            UIAlcCalibrationPoint = new AlcCalibrationPoint();
            HWAlcCalibrationPoint = new AlcCalibrationPoint();
            // Creates the controls (pictureBox2, label1, plotter1 and others). LoadLogo and any
            // code that touches controls must come after this.
            InitializeComponent();
            
            // Fills DeviceInfoHw by reference. Company and NameProduct from it are used in the
            // folder paths and in LoadLogo.
            CmdGetDeviceInfoHw(ref DeviceInfoHw);

            // Add order fixes the list index of each format's preset array, matching the row order
            // of PointPerDivIdx.
            PointPerDivPreset.Add(PointPerDiv_Unassigned);
            PointPerDivPreset.Add(PointPerDiv_LogMag);
            PointPerDivPreset.Add(PointPerDiv_Smith);
            PointPerDivPreset.Add(PointPerDiv_Phase);
            PointPerDivPreset.Add(PointPerDiv_Delay);
            PointPerDivPreset.Add(PointPerDiv_Polar);
            PointPerDivPreset.Add(PointPerDiv_LinMag);
            PointPerDivPreset.Add(PointPerDiv_SWR);

            // These frequency parameters need MaxFreq and MinFreq, so they are built here rather
            // than with the fixed tables above.
            StartFrequency = new DoubleParameter(StartFrequencyDefault, 0, 0.1, MaxFreq, MinFreq, FreqIncrStepPresets);
            StopFrequency = new DoubleParameter(StopFrequencyDefault, 0, 0.1, MaxFreq, MinFreq, FreqIncrStepPresets);
            CenterFrequency = new DoubleParameter(CenterFrequencyDefault, 0, 0.1, MaxFreq, MinFreq, FreqIncrStepPresets);
            // The span has a literal upper value of 2999.9 instead of MaxFreq.
            FrequencySpan = new DoubleParameter(FrequencySpanDefault, 0, 0.1, 2999.9, MinimumSpan, FreqIncrStepPresets);
            Dielectric = new DoubleParameter(DefaultDielectric, 0, 0.1, MaxDielectric, MinDielectric, 1, 0.001);
            Range = new DoubleParameter(DefaultRange, 0, 1, MaxRange, MinRange, RangeIncrStepPresets);
            RangeFromFile = new DoubleParameter(DefaultRange, 0, 1, MaxRange, MinRange, RangeIncrStepPresets);
            Window = new IntParameter(DefaultWindow, -1, 1, dtfWindowLen - 1, 0, 1, 1);
            StartFrequencyFromFile = StartFrequencyFromFileDefault;
            StopFrequencyFromFile = StopFrequencyFromFileDefault;
            CenterFrequencyFromFile = 3000;
            FrequencySpanFromFile = FrequencySpanFromFileDefault;
            SweepTime = new IntParameter(SweepTimeDefault, SweepTimeDefault, 1, SweepTimeMax, SweepTimeMin, 100, 1);
            MeasPointTime = new IntParameter(MeasPointTimeDefault, MeasPointTimeDefault, 10, 1000000, 1, 100000, 1);

            // The upper value 1001 is the largest entry of SweepPointNumberPreset.
            SweepPointN = new IntParameter(SweepPointNDefault, 0, 1, 1001, 1, 1, 1);
            SweepPointNumberIdx = new IntParameter(1, 0, 1, SweepPointNumberPreset.Length - 1, 0, 1, 1);
            CwStopPointIdx = new UshortParameter(50, 0, 1, 1000, 0, 100, 1);
            // Folders are Personal/Company/NameProduct/Saves/<kind>. Path.Combine throws
            // ArgumentNullException if Company or NameProduct is null.
            DefaultPrintScreenDir = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), DeviceInfoHw.Company, DeviceInfoHw.NameProduct, "Saves", "Printscreen");
            DefaultTraceDir = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), DeviceInfoHw.Company, DeviceInfoHw.NameProduct, "Saves", "Trace");
            DefaultReportDir = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), DeviceInfoHw.Company, DeviceInfoHw.NameProduct, "Saves", "Report");
            PrintScreenDir = DefaultPrintScreenDir;
            TraceDir = DefaultTraceDir;
            ReportDir = DefaultReportDir;
            DefaultPresetDir = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), DeviceInfoHw.Company, DeviceInfoHw.NameProduct, "Presets");
            LoadLogo();

        }
        /// <summary>
        /// Does nothing when no knob is connected. The run flag is set before Start so the loop
        /// condition is already true on its first check.
        /// </summary>
        private void StartKnobThread()
        {
            if (KnobConnected)
            {
                KnobThread = new Thread(KnobThreadLoop);
                RunKnobThread = true;
                KnobThread.Start();
            }
        }
        /// <summary>
        /// Clears the run flag and waits 100 ms so the loop can exit by itself. If the thread is
        /// still alive, it waits up to another 100 ms and then aborts it.
        /// </summary>
        private void StopKnobThread()
        {
            if (this.KnobThread != null)
            {
                this.RunKnobThread = false;
                System.Threading.Thread.Sleep(100);
                if (this.KnobThread.IsAlive)
                {
                    this.KnobThread.Join(100);
                    this.KnobThread.Abort();
                }
            }
        }
        /// <summary>
        /// Polls the encoder and turns count changes into Up/Down knob steps for CurrentMenu.
        /// KnobFunction is called on this thread, not on the UI thread.
        /// </summary>
        private void KnobThreadLoop()
        {
            int prevKnobValue = 0;
            int knobValue = 0;
            int buttonVal = 0;
            bool firstRead = true;
            while (RunKnobThread)
            {
                // A negative return means the read failed. The loop then shows the code, marks the
                // knob disconnected and ends.
                int ret = PNA4500EncoderInterfaceClass.ReadKnob(ref knobValue, ref buttonVal);
                if (ret < 0)
                {
                    MessageBox.Show("VNA_KnobReadValue returns " + ret);
                    KnobConnected = false;
                    RunKnobThread = false;
                }

                else
                {
                    int diffKnobValue = 0;
                    // The first successful read only sets the baseline, so the absolute encoder
                    // position is never taken as a turn.
                    if (firstRead) //ignore first knob value
                    {
                        prevKnobValue = knobValue;
                        firstRead = false;
                    }
                    else
                    {
                        diffKnobValue = (knobValue - prevKnobValue);
                        // Integer division truncates toward zero, so a change of under 4 counts
                        // gives 0. Since prevKnobValue is only moved when the result is nonzero,
                        // small moves add up: from 100, a read of 103 gives 0 and keeps 100, then
                        // 105 gives 5/4 = 1.
                        diffKnobValue /= 4;
                    }
                    /*In case of reset enc or reconnected knob ignore high diffKnobValue */
                    if (diffKnobValue > 16000 || diffKnobValue < -16000)
                    {
                        diffKnobValue = 0;
                        prevKnobValue = knobValue;
                    }
                    if (diffKnobValue != 0)
                    {
                        if (diffKnobValue > 0)
                        {
                            // Example: prev 100, read 109 gives 9/4 = 2 steps, sent as Up with 2 /
                            // StepKnobRatio.UiVal, and the baseline moves to 109.
                            this.CurrentMenu.KnobFunction((IncrDirection.Up), (diffKnobValue / StepKnobRatio.UiVal));
                            prevKnobValue = knobValue;
                        }
                        else
                        {
                            // A negative delta is negated so Down always gets a positive
                            // magnitude.
                            this.CurrentMenu.KnobFunction((IncrDirection.Down), (-1 * diffKnobValue / StepKnobRatio.UiVal));
                            prevKnobValue = knobValue;
                        }
                    }
                }
            }
            // Runs once, after the loop has ended.
            Thread.Sleep(100);
        }
        /// <summary>
        /// True when any hardware-side copy differs from its UI value, when the calibration modes
        /// differ, or when ForceSendSweepTable is set. A parameter added here must also be added to
        /// UpdateHwVariables, or this check would keep reporting a change.
        /// </summary>
        private bool CheckHwVariables()
        {
            return StartFrequency.HwVal != StartFrequency.UiVal ||
                StopFrequency.HwVal != StopFrequency.UiVal ||
                CenterFrequency.HwVal != CenterFrequency.UiVal ||
                FrequencySpan.HwVal != FrequencySpan.UiVal ||
                CwStopPointIdx.HwVal != CwStopPointIdx.UiVal ||
                SweepPointN.HwVal != SweepPointN.UiVal ||
                BwFilterIdx.HwVal != BwFilterIdx.UiVal ||
                MeasPointTime.HwVal != MeasPointTime.UiVal ||
                SweepTime.HwVal != SweepTime.UiVal ||
                OutputPowerAttenuation.HwVal != OutputPowerAttenuation.UiVal ||
                HWCalibMode != UICalibMode ||
                ForceSendSweepTable;
        }
        /// <summary>
        /// Commits every UI value checked in CheckHwVariables to its hardware copy and clears
        /// ForceSendSweepTable, so the next check returns false until something changes.
        /// </summary>
        private void UpdateHwVariables()
        {
            StartFrequency.HwVal = StartFrequency.UiVal;
            StopFrequency.HwVal = StopFrequency.UiVal;
            CenterFrequency.HwVal = CenterFrequency.UiVal;
            FrequencySpan.HwVal = FrequencySpan.UiVal;
            CwStopPointIdx.HwVal = CwStopPointIdx.UiVal;
            SweepPointN.HwVal = SweepPointN.UiVal;
            BwFilterIdx.HwVal = BwFilterIdx.UiVal;
            MeasPointTime.HwVal = MeasPointTime.UiVal;
            SweepTime.HwVal = SweepTime.UiVal;
            OutputPowerAttenuation.HwVal = OutputPowerAttenuation.UiVal;
            HWCalibMode = UICalibMode;
            ForceSendSweepTable = false;
        }
        /// <summary>
        /// Rebuilds the table with one entry per filter bandwidth preset index. An entry whose
        /// command does not return 0 stays 0.
        /// </summary>
        private void GetMinMeasTime()
        {
            MinMeasTimeVector = new int[FilterBwPreset.Length];
            UInt32 getVal = 0;
            for (int i = 0; i < FilterBwPreset.Length; i++)
            {
                if (CmdGetMinMeasTime(i, out getVal) == 0)
                {
                    MinMeasTimeVector[i] = (int)getVal;
                }
            }
        }
        /// <summary>
        /// For every enabled marker on every trace that is ON, finds the marker's slot among the
        /// first SweepPointN.UiVal entries of the table. When FindMkIdx reports a new point, it
        /// writes the marker frequency into that slot. Each marker's FreqVectorIdx is updated
        /// either way.
        /// </summary>
        private void CheckFreqTablePoints(ref UInt32[] inFreqTable)
        {
            bool MkChanged = false;
            for (int i = 0; i < NumOfTrace; i++)
            {
                if (TraceStateVector[i] == VECTOR.TraceState.ON)
                {
                    for (int j = 0; j < MARKER_PER_TRACE; j++)
                    {
                        if (markers[i, j].Enabled)
                        {
                            bool outNewPointFreq = false;
                            // The marker's abscissa is scaled by freqDivisor into Hz.
                            // Convert.ToUInt32 rounds to nearest even and throws OverflowException
                            // for negative or too-large results.
                            UInt32 CalMarker_Hz = Convert.ToUInt32(markers[i, j].AbscissaValue * freqDivisor);
                            int ArrayIdx = FindMkIdx(CalMarker_Hz, inFreqTable, SweepPointN.UiVal, ref outNewPointFreq);
                            if (outNewPointFreq)
                            {
                                inFreqTable[ArrayIdx] = CalMarker_Hz;
                            }
                            markers[i, j].FreqVectorIdx.UiVal = ArrayIdx;
                            MkChanged = MkChanged || outNewPointFreq;
                        }
                    }
                }
            }
            // Runs only when at least one slot was rewritten. It copies FreqTable into the
            // plotter's vector up to the shorter of the two lengths and resets the plotter's start
            // and stop to FreqTable's first and last entries.
            if (MkChanged)
            {
                if (plotter1.FrequencyVector.Length >= FreqTable.Length)
                {
                    Array.Copy(FreqTable, plotter1.FrequencyVector, FreqTable.Length);
                }
                else
                {
                    Array.Copy(FreqTable, plotter1.FrequencyVector, plotter1.FrequencyVector.Length);
                }
                plotter1.FreqStart = FreqTable[0];
                plotter1.FreqStop = FreqTable[FreqTable.Length - 1];
            }
        }
        /// <summary>
        /// Same marker placement as CheckFreqTablePoints, but it searches numberOfPointsFromFile
        /// entries, the point count that goes with file-loaded frequency data.
        /// </summary>
        private void CheckFreqTablePointsFromFile(ref UInt32[] inFreqTable)
        {
            bool MkChanged = false;
            for (int i = 0; i < NumOfTrace; i++)
            {
                if (TraceStateVector[i] == VECTOR.TraceState.ON)
                {
                    for (int j = 0; j < MARKER_PER_TRACE; j++)
                    {
                        if (markers[i, j].Enabled)
                        {
                            bool outNewPointFreq = false;
                            UInt32 CalMarker_Hz = Convert.ToUInt32(markers[i, j].AbscissaValue * freqDivisor);
                            int ArrayIdx = FindMkIdx(CalMarker_Hz, inFreqTable, (int)numberOfPointsFromFile, ref outNewPointFreq);
                            if (outNewPointFreq)
                            {
                                inFreqTable[ArrayIdx] = CalMarker_Hz;
                            }
                            markers[i, j].FreqVectorIdx.UiVal = ArrayIdx;
                            MkChanged = MkChanged || outNewPointFreq;
                        }
                    }
                }
            }
            if (MkChanged)
            {
                if (plotter1.FrequencyVector.Length >= FreqTable.Length)
                {
                    Array.Copy(FreqTable, plotter1.FrequencyVector, FreqTable.Length);
                }
                else
                {
                    Array.Copy(FreqTable, plotter1.FrequencyVector, plotter1.FrequencyVector.Length);
                }
                plotter1.FreqStart = FreqTable[0];
                plotter1.FreqStop = FreqTable[FreqTable.Length - 1];
            }
        }
        /// <summary>
        /// Starts the thread with no connection check, unlike the knob thread. The flag is set
        /// before Start so VnaThreadLoop sees it as true.
        /// </summary>
        private void StartVnaThread()
        {
            VnaThread = new Thread(VnaThreadLoop);
            RunVnaThread = true;
            VnaThread.Start();
        }
        /// <summary>
        /// Unlike StopKnobThread, there is no initial sleep: after clearing the flag it waits up to
        /// 100 ms, then aborts a thread that is still alive.
        /// </summary>
        private void StopVnaThread()
        {
            if (this.VnaThread != null)
            {
                this.RunVnaThread = false;
                if (this.VnaThread.IsAlive)
                {
                    this.VnaThread.Join(100);
                    this.VnaThread.Abort();
                }
            }
        }
    }
}
