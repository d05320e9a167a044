using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using PNA4500EncoderInterface;

namespace VECTOR
{
    public partial class PMForm : Form
    {
        #region variables
        public int NewInstrumentModeId;
        private DeviceInfoHwClass DeviceInfoHw;
        private int IdBattery;
        private bool PerfCounterOk;
        private OnScreenKeyboardInterface OskInterface;

        private Marker[] markers;
        private DoubleParameter[] RefLevel;
        private DoubleParameter[] RefPosition;
        private DoubleParameter[] PointPerDiv;
        private int PlotPointN;

        private DoubleParameter MeasuringFrequency;
        private int UIRefreshTime;
        private int Freq_Sampling_Continue;
        private int NSample_Continue;
        private DoubleParameter TrigLevel;
        private IntParameter Trig_PreTrigIndex;
        private string datalast;
        private bool StreamDatiActive;
        private string SerialPortName;

        private string SettingFilePath;
        private string DefaultPresetDir;
        private string DefaultPrintScreenDir;
        private string PrintScreenDir;
        private string DefaultTraceDir;

        private enum WAVE_DATA_PARAM { INFO_BATT_INDEX = 1 }
        private enum INFO_BATT_PARAM { INFO_BATT_STATUS1 = 6, INFO_BATT_LEVEL = 8, INFO_BATT_STATUS3 = 37 }
        #endregion

        public PMForm()
        {
            DeviceInfoHw = new DeviceInfoHwClass();
            NewInstrumentModeId = 3;
            IdBattery = -1;
            OskInterface = new OnScreenKeyboardInterface();

            markers = new Marker[MARKER_PER_TRACE];
            RefLevel = new DoubleParameter[] { new DoubleParameter(RefLevelDefault, 0, 1, RefLevel_dBm_Max, RefLevel_dBm_Min, 10, 0.1),
                                               new DoubleParameter(RefLevelDefault, 0, 1, RefLevel_mW_Max, RefLevel_mW_Min, 100, 0.001) };
            RefPosition = new DoubleParameter[] { new DoubleParameter(RefPosition_dBm_Default, 0, 1, RefPositionMax, RefPositionMin, 1, 1),
                                                  new DoubleParameter(RefPosition_mW_Default, 0, 1, RefPositionMax, RefPositionMin, 1, 1) };
            PointPerDiv = new DoubleParameter[] { new DoubleParameter(PointPerDiv_dBm_Default, 0, 1, Scale_dBm_Max, Scale_dBm_Min, 10, 0.1),
                                                  new DoubleParameter(PointPerDiv_mW_Default, 0, 1, Scale_mW_Max, Scale_mW_Min, 100, 0.001) };
            PlotPointN = NPOINT;

            MeasuringFrequency = new DoubleParameter(MeasuringFrequencyDefault, 0, 1, MaxFreq, MinFreq, 1000, 0.001);
            UIRefreshTime = 100;
            Freq_Sampling_Continue = 100000;
            NSample_Continue = 200;
            TrigLevel = new DoubleParameter(Trig_dBm_Default, 0, 1, RefLevel_dBm_Max, RefLevel_dBm_Min, 10, 0.1);
            Trig_PreTrigIndex = new IntParameter(1, 0, 1, NbufferGr - 1, 0, 1, 1);
            TrigDir = IncrDirection.Up;
            datalast = "";
            SerialPortName = "";
            ModeWork = MODE_CONTINUE;

            PerfCounterOk = true;
            SettingFilePath = "Settings.xml";

            InitializeComponent();

            CmdGetDeviceInfoHw(ref DeviceInfoHw);

            string UserDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), DeviceInfoHw.Company, DeviceInfoHw.NameProduct);
            DefaultPrintScreenDir = Path.Combine(UserDir, "Saves", "Printscreen");
            DefaultTraceDir = Path.Combine(UserDir, "Saves", "Trace");
            PrintScreenDir = DefaultPrintScreenDir;
            DefaultPresetDir = Path.Combine(UserDir, "Presets");
            label1.Text = DeviceInfoHw.NameProduct;
        }

        private void LoadMenu(Menu menu)
        {
            btn1.Text1 = menu.Btn1AStr;
            btn1.Text2 = menu.Btn1BStr;
            btn2.Text1 = menu.Btn2AStr;
            btn2.Text2 = menu.Btn2BStr;
            btn3.Text1 = menu.Btn3AStr;
            btn3.Text2 = menu.Btn3BStr;
            btn4.Text1 = menu.Btn4AStr;
            btn4.Text2 = menu.Btn4BStr;
            btn5.Text1 = menu.Btn5AStr;
            btn5.Text2 = menu.Btn5BStr;
            btn6.Text1 = menu.Btn6AStr;
            btn6.Text2 = menu.Btn6BStr;

            if (menu.Btn1ImgResName != "") SetGuiItemBackImage(btn1, menu.Btn1ImgResName); else btn1.BackgroundImage = null;
            if (menu.Btn2ImgResName != "") SetGuiItemBackImage(btn2, menu.Btn2ImgResName); else btn2.BackgroundImage = null;
            if (menu.Btn3ImgResName != "") SetGuiItemBackImage(btn3, menu.Btn3ImgResName); else btn3.BackgroundImage = null;
            if (menu.Btn4ImgResName != "") SetGuiItemBackImage(btn4, menu.Btn4ImgResName); else btn4.BackgroundImage = null;
            if (menu.Btn5ImgResName != "") SetGuiItemBackImage(btn5, menu.Btn5ImgResName); else btn5.BackgroundImage = null;
            if (menu.Btn6ImgResName != "") SetGuiItemBackImage(btn6, menu.Btn6ImgResName); else btn6.BackgroundImage = null;
        }

        private static bool ExtractNumFromString(string input_string, out string out_string)
        {
            out_string = "";
            bool input_contains_num = false;

            //extract last number
            int i = input_string.LastIndexOfAny(new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', '.', ',' });
            if (i >= 0)
            {
                input_contains_num = true;
                out_string = input_string.Substring(0, i + 1);
            }
            return input_contains_num;
        }

        private int Fnull() { return 0; }
        private int Fnull(int val) { return 0; }
        private int Fnull(double val) { return 0; }
        private int Fnull(IncrDirection IncrDir, double IncrCount) { return 0; }

        private void AddPowerdBm(double power)
        {
            DisplayMeasCb(power.ToString(AMPL_DB_FORMAT));
            DisplayMeasUnitsCb("dBm");
        }

        private void AddPowerWatt(double power)
        {
            DisplayMeasCb(power.ToString(AMPL_WATT_FORMAT));
            DisplayMeasUnitsCb("mW");
        }

        private void SetAutoscale()
        {
            int j = GetTraceMeasId(TracePwrUnitsVector);
            // only the samples the plot holds
            if (plotterPM.TraceStartIndex >= plotterPM.TraceLength)
            {
                return;
            }
            double maxval = plotterPM.Ydata[plotterPM.TraceStartIndex];
            double minval = maxval;
            for (int i = plotterPM.TraceStartIndex; i < plotterPM.TraceLength; i++)
            {
                maxval = Math.Max(maxval, plotterPM.Ydata[i]);
                minval = Math.Min(minval, plotterPM.Ydata[i]);
            }
            // reference on top, rounded up to its finest step (0.1 dB, 0.001 mW)
            RefLevel[j].UiVal = Math.Ceiling(maxval / RefLevel[j].MinStep) * RefLevel[j].MinStep;
            CheckRefLevel();
            RefPosition[j].UiVal = RefPosition[j].MaxVal;
            CheckRefPosition();
            PointPerDiv[j].UiVal = (RefLevel[j].UiVal - minval) / 10.0;
            CheckPointPerDiv();
        }

        #region knob
        private void StartKnobThread()
        {
            if (KnobConnected)
            {
                KnobThread = new Thread(KnobThreadLoop);
                RunKnobThread = true;
                KnobThread.Start();
            }
        }

        private void StopKnobThread()
        {
            if (KnobThread != null)
            {
                RunKnobThread = false;
                Thread.Sleep(100);
                if (KnobThread.IsAlive)
                {
                    KnobThread.Join(100);
                    KnobThread.Abort();
                }
            }
        }

        private void KnobThreadLoop()
        {
            int KnobRead0 = 0;
            int KnobRead = 0;
            int KeyboardState = 0;
            bool FirstReading = true;
            while (RunKnobThread)
            {
                int Status = PNA4500EncoderInterfaceClass.ReadKnob(ref KnobRead, ref KeyboardState);
                if (Status < 0)
                {
                    MessageBox.Show("VNA_KnobReadValue returns " + Status);
                    KnobConnected = false;
                    RunKnobThread = false;
                }
                else
                {
                    int IncrValue = 0;
                    if (FirstReading)
                    {
                        KnobRead0 = KnobRead;
                        FirstReading = false;
                    }
                    else
                    {
                        IncrValue = (KnobRead - KnobRead0) / 4;
                    }
                    if (IncrValue > 0)
                    {
                        CurrentMenu.KnobFunction(IncrDirection.Up, IncrValue);
                        KnobRead0 = KnobRead;
                    }
                    else if (IncrValue < 0)
                    {
                        CurrentMenu.KnobFunction(IncrDirection.Down, -IncrValue);
                        KnobRead0 = KnobRead;
                    }
                }
            }
        }
        #endregion

        #region settings
        private void CheckSettingsDirectory()
        {
            string SettingDir = DeviceInfoHw.FolderPath;
            if (!Directory.Exists(SettingDir))
            {
                Directory.CreateDirectory(SettingDir);
            }
            SettingFilePath = Path.Combine(SettingDir, "Settings.xml");
            CheckPresetDirectory();
        }

        private void SwSettingsLoad(string FilePath, bool SaveOnLoadException)
        {
            try
            {
                Xmlconfig myxml = new Xmlconfig(FilePath, false);
                ConfigSetting pm = myxml.Settings["PM"];

                PMselect = pm["SETUP"]["SENSOR"].intValue;
                SerialPortName = pm["SETUP"]["SERIALPORT"].Value;
                MeasuringFrequency.UiVal = pm["FREQ"]["MEAS"].floatValue;
                ModeWork = pm["FREQ"]["MODEWORK"].intValue;
                TracePwrUnitsVector = GetTraceFormat(pm["TRACE"]["FORMATNB"].intValue);
                for (int i = 0; i < 2; i++)
                {
                    RefLevel[i].UiVal = pm["TRACE"]["REFLEVEL" + i].floatValue;
                    RefPosition[i].UiVal = pm["TRACE"]["POSITION" + i].intValue;
                    PointPerDiv[i].UiVal = pm["TRACE"]["SCALE" + i].floatValue;
                }
                for (int j = 0; j < MARKER_PER_TRACE; j++)
                {
                    LoadMkStatusFromString(pm["SETUP"]["MK" + j].Value, j);
                }
                plotterPM.MarkerLayout = (EVRIVEX_PwrPlotterControl.MarkerLayouts)pm["SETUP"]["MKLAYOUT"].intValue;
                Freq_Sampling_Continue = pm["SETUP"]["FREQSAMPLING"].intValue;
                NSample_Continue = pm["SETUP"]["NSAMPLE"].intValue;
                TrigLevel.UiVal = pm["SETUP"]["TRIGLEVEL"].floatValue;
                TrigDir = (IncrDirection)pm["SETUP"]["TRIGDIR"].intValue;
                Trig_PreTrigIndex.UiVal = pm["SETUP"]["PRETRIG"].intValue;
                UIRefreshTime = pm["SETUP"]["REFRESHTIME"].intValue;
                EnableOnScreenKeyboard = pm["SETUP"]["SCREENKEYBOARD"].Value == "on";
            }
            catch (Exception ex)
            {
                // when open XML file for the very first time
                if (SaveOnLoadException)
                {
                    SwSettingsSave(SettingFilePath);
                    SwSettingsLoad(SettingFilePath, false);
                }
                else
                {
                    string errStr = "Load settings error" + "\n" + ex.Message;
                    MessageBox.Show(errStr, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void SwSettingsSave(string FilePath)
        {
            try
            {
                Xmlconfig myxml = new Xmlconfig(FilePath, true);
                ConfigSetting pm = myxml.Settings["PM"];

                pm["SETUP"]["SENSOR"].intValue = PMselect;
                pm["SETUP"]["SERIALPORT"].Value = SerialPortName;
                pm["FREQ"]["MEAS"].floatValue = Convert.ToSingle(MeasuringFrequency.UiVal);
                pm["FREQ"]["MODEWORK"].intValue = ModeWork;
                pm["TRACE"]["FORMATNB"].intValue = GetFormatNumber(TracePwrUnitsVector);
                for (int i = 0; i < 2; i++)
                {
                    pm["TRACE"]["REFLEVEL" + i].floatValue = Convert.ToSingle(RefLevel[i].UiVal);
                    pm["TRACE"]["POSITION" + i].intValue = (int)RefPosition[i].UiVal;
                    pm["TRACE"]["SCALE" + i].floatValue = Convert.ToSingle(PointPerDiv[i].UiVal);
                }
                for (int j = 0; j < MARKER_PER_TRACE; j++)
                {
                    pm["SETUP"]["MK" + j].Value = GenerateMkStatusString(j);
                }
                pm["SETUP"]["MKLAYOUT"].intValue = (int)plotterPM.MarkerLayout;
                pm["SETUP"]["FREQSAMPLING"].intValue = Freq_Sampling_Continue;
                pm["SETUP"]["NSAMPLE"].intValue = NSample_Continue;
                pm["SETUP"]["TRIGLEVEL"].floatValue = Convert.ToSingle(TrigLevel.UiVal);
                pm["SETUP"]["TRIGDIR"].intValue = (int)TrigDir;
                pm["SETUP"]["PRETRIG"].intValue = Trig_PreTrigIndex.UiVal;
                pm["SETUP"]["REFRESHTIME"].intValue = UIRefreshTime;
                pm["SETUP"]["SCREENKEYBOARD"].Value = EnableOnScreenKeyboard ? "on" : "off";

                myxml.Save(FilePath);
            }
            catch (Exception ex)
            {
                string errStr = "Save settings error" + "\n" + ex.Message;
                MessageBox.Show(errStr, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void SwSettingsCheck()
        {
            if ((PMselect != MINICIRCUIT) && (PMselect != USB_POWERMETER))
            {
                PMselect = MINICIRCUIT;
            }
            if ((ModeWork < MODE_CONTINUE) || (ModeWork > MODE_READ_PM))
            {
                ModeWork = MODE_CONTINUE;
            }
            CheckMeasFrequency();
            CheckRefLevel();
            CheckRefPosition();
            CheckPointPerDiv();
            if ((Freq_Sampling_Continue <= 0) || (NSample_Continue <= 0))
            {
                Freq_Sampling_Continue = 100000;
                NSample_Continue = 200;
            }
            if ((UIRefreshTime < 1) || (UIRefreshTime > 10000))
            {
                UIRefreshTime = 100;
            }
        }

        // applies loaded settings to the plot, the timers and the sensor
        private void SwSettingsAdjust()
        {
            plotterPM.TrigLevel = TrigLevel.UiVal;
            plotterPM.ViewTrigger = (PMselect == USB_POWERMETER) && ((ModeWork == MODE_SINGLE) || (ModeWork == MODE_NORMAL));
            pictureBoxKeyboard.Visible = EnableOnScreenKeyboard;
            timer2.Enabled = PMselect == USB_POWERMETER;
            if (PMselect == USB_POWERMETER)
            {
                CalculatePeriodSampling();
            }
            else
            {
                plotterPM.stopTimeString = "";
                plotterPM.PointDivString = "";
            }
            if (TracePwrUnitsVector == TracePwrUnits.dBm)
            {
                AssignTraceMkYlabel("dBm", Marker.FormatTypeEnum.LOG_MAG);
            }
            if (TracePwrUnitsVector == TracePwrUnits.mWatt)
            {
                AssignTraceMkYlabel("mW", Marker.FormatTypeEnum.PHASE);
            }
            PMThreadCurrentStatus = PMThreadStatus.Init;
        }

        private bool LoadUseKnobStatus()
        {
            bool useknobenable = true;
            string UseKnobPath = Path.Combine(DeviceInfoHw.FolderPath, "Kn00.xml");
            try
            {
                Xmlconfig myxml = new Xmlconfig(UseKnobPath, false);
                useknobenable = myxml.Settings["USEKNOB"].intValue == 1;
            }
            catch (Exception)
            {
                SaveUseKeyboardStatus();
            }
            return useknobenable;
        }

        private void SaveUseKeyboardStatus()
        {
            string UseKnobPath = Path.Combine(DeviceInfoHw.FolderPath, "Kn00.xml");
            try
            {
                Xmlconfig myxml = new Xmlconfig(UseKnobPath, true);
                myxml.Settings["USEKNOB"].intValue = 1;
                myxml.Save(UseKnobPath);
            }
            catch (Exception ex)
            {
                string errStr = string.Format("SaveUseKeyboardStatus error:\n{0}", ex.Message);
                MessageBox.Show(errStr);
            }
        }
        #endregion
    }
}
