/*
 * Part of the power-meter main form, covering constants and state, image, trace and report export,
 * measurement-frequency and trigger editing, preset files, and several soft-key menus. Editing
 * handlers follow one pattern: change a value object, clamp it, redraw the plot, and reload the
 * active menu. Some handlers also set PMThreadCurrentStatus to SetPowerMeterParameter so the
 * measuring side picks up the new settings. Each menu is built as a Menu object from twelve label
 * strings, six button delegates and a set of knob and up/down delegates, then passed to LoadMenu.
 * Export methods briefly restyle the shared plotter and restore it afterwards.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Threading;
using Microsoft.Win32;
using System.IO.Ports;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using PNA4500DllInterface;
using PNA4500EncoderInterface;
using PNA4500batteryInteface;
using FTD2XX_NET;
using System.Security.Cryptography;
using mcl_pm64;

namespace VECTOR
{
    public partial class PMForm : Form
    {
		#region global variable
		const double RefLevelDefault = 0.0;

		/// <summary>
		/// Frequency limits are in MHz, the unit the frequency menu displays, so MinFreq is 9 kHz.
		/// CheckMeasFrequency uses MaxFreq for the MINICIRCUIT meter and MaxFreqUSBPM for the USB
		/// meter.
		/// </summary>
		const double MinFreq = 0.009;
		const double MaxFreq = 4000.0;

		const double	MaxFreqUSBPM = 3000.0;

		const double RefLevel_dBm_Min = -100.0;
		const double RefLevel_dBm_Max = 100.0;

		const double RefLevel_mW_Min = 0.0;
		const double RefLevel_mW_Max = 1000.0;

		const double RefPositionMin = 0.0;
		const double RefPositionMax = 10.0;

		const double Scale_dBm_Min = 0.1;
		const double Scale_dBm_Max = 50.0;

		const double Scale_mW_Min = 0.001;
		const double Scale_mW_Max = 1000.0;

		/// <summary>
		/// Text shown for a marker's enabled and disabled state.
		/// </summary>
		const string STR_MARKER_ON = "ON";
		const string STR_MARKER_OFF = "-";
		const string SNBASE = "EL3012";
		const int LEN_SN = 12;

		private LoadingForm LoadForm;
		//****************** FOR CULTURE ************************
		private bool IsEnUsCulture;
		private System.Globalization.CultureInfo curr_Culture;
		private System.Globalization.CultureInfo curr_UICulture;
		public bool FlagCloseSoftware;

		private const string TO_STR__FREQSAMPLING = "###0.0";

		private bool KnobConnected;
		private Thread KnobThread;
		private bool RunKnobThread;

		private TraceState TraceStateVector;
		private TraceDisplayMode TraceDisplayModeVector;
		private TracePwrUnits TracePwrUnitsVector;

		private Menu CurrentMenu;
		private int SelectedButton;
		enum MenuList { MAIN, TRACE, FREQ, MARKER, STEP, CAL, SWEEP, AUTOCAL,SETCAL,
			FILES,SYSTEM,RESPONSECAL, SETRESPONSECAL,MARKERSETTING, CONV,DMINMAX,ASSIST,UTILITY,
			POWER, TRIG_SETTING, SAVE, PRESET,SIFIRST,SISECOND,
			MODE, SETUP, PRESET2, MARKER_NORMAL_1, MARKER_MAIN, MKLAYOUT1, MKLAYOUT2, FORMAT, SCALE};
		private MenuList SelectedMenu;
		private int SelectedMarker;
		//*****  Management Power ****************************************
		private bool ManagementPowerActive;
		private bool IsBatteryDevHandleOpened;

		//*****  ON SCREEN KEYBOARD ****************************************
		private bool EnableOnScreenKeyboard;

		private bool RunPMThread;
		Thread PMThread;

		/// <summary>
		/// Three-section format for positive, negative and zero values, so the sign is always
		/// printed. For example, 3.456 gives "+3.46", -3.456 gives "-3.46" and 0 gives "+0.00".
		/// </summary>
		private const string AMPL_FORMAT_MARKER = "+##0.00;-##0.00;+##0.00";

		private const string STR__PRESET = "Stream Set";

		/// <summary>
		/// Composite formats for the sampling info. For example, a rate of 50.0 formatted with
		/// TO_STR__FREQSAMPLING becomes "50.0KHz", and 100 points becomes "100pnt".
		/// </summary>
		private const string STR_FMT__FREQSAMPLING = "{0}KHz";
		private const string STR_FMT__POINTSAMPLE = "{0}pnt";
		private const string STR_FMT__PERIODSAMPLE = "{0}ms";
		private const string STR_FMT__TRIG = "Lev {0}dBm/Dir {1}";

		private const double PointPerDiv_dBm_Default = 5.0;
		private const double PointPerDiv_mW_Default = 10.0;

		private const double RefLevel_dBm_Default = 20.0;
		private const double RefLevel_mW_Default = 100.0;

		private const double RefPosition_dBm_Default = 10.0;
		private const double RefPosition_mW_Default = 0.0;

		private const double Trig_dBm_Default = -30.0;

		private const double MeasuringFrequencyDefault = 3000.0;

		private const int TRACE_NUMBER = 1;
		private const string FREQ_FORMAT = "###0.000";
		private const string FREQ_FORMAT_MARKER = "###0.000###";
		private const string AMPL_DB_FORMAT = "+##0.00;-##0.00;+##0.00";
		private const string AMPL_WATT_FORMAT = "##0.000";

		/// <summary>
		/// Each trace has eight markers, indexed 0 to 7. The report code walks all of them and
		/// names them Mk1 to Mk8.
		/// </summary>
		private const int MARKER_PER_TRACE = 8;
		private const int MARKER_01_INDEX = 0;
		private const int MARKER_02_INDEX = 1;
		private const int MARKER_03_INDEX = 2;
		private const int MARKER_04_INDEX = 3;
		private const int MARKER_05_INDEX = 4;
		private const int MARKER_06_INDEX = 5;
		private const int MARKER_07_INDEX = 6;
		private const int MARKER_08_INDEX = 7;

		/// <summary>
		/// PMselect holds MINICIRCUIT (0) or USB_POWERMETER (1) and decides the frequency ceiling
		/// and whether the mode labels appear. ModeWork holds one of the MODE_* values.
		/// </summary>
		public int PMselect;
		private bool ConnectUPM;
		private int ModeWork;
		private const int MINICIRCUIT = 0;
		private const int USB_POWERMETER = 1;
		private const int MODE_READ_PM = 3;
		private const int MODE_CONTINUE = 0;
		private const int MODE_SINGLE = 1;
		private const int MODE_NORMAL = 2;

		private System.IO.Ports.SerialPort commPort;
		private bool changingCOM = false;

		private double Period_Continue;

		private int NPreset;
		private int TotPagePreset;
		private int PagePreset;
		private string[] PresetNAME;
		private int[] PresetFREQ;
		private int[] PresetCAMPIONI;
		private IncrDirection TrigDir;
		private const int CONSTTimeout = 1000;

		//FLAG DI TRIGGERAGGIO
		private bool TriggerFind;
		//BUFFER GRANDE
		private double[] TrigMEMbuffer;
		//BUFFER CHE VA IN PLOT
		private double[] TrigPlotBuffer;

		private int TrigCounterIndex;
		private int TrigPnt_buffer;
		private int TrigPnt_event;
		private double TrigValue;

		/// <summary>
		/// Number of plot points.
		/// </summary>
		private const int NPOINT = 501;
		private int StartPointZoom;
		private const int NbufferGr = 10;
		private Point startMoveGR;
		private Point stopMoveGR;

		private int StartPoint;

		private bool MoveGrEnable;

		const int USB_PACKET_SIZE = 64;

		private string Version;

		// Get Instrument Info from sisect
		const int VNA_CMD_GET_INFO_DEV = 0x10;
		private string SensModel;
		private string SensSN;
		private string VerFW;

		private	mcl_pm64.usb_pm PowerMeter;

		/// <summary>
		/// States for the power-meter worker. The UI methods here only write
		/// SetPowerMeterParameter, after a frequency change.
		/// </summary>
		public enum PMThreadStatus
		{
			ShowPowerValue,
			SetPowerMeterParameter,
			Exit,
			Init,
			ReadPower,
			WaitStartRead,
			AnalyzeTrig,
			CloseSerialSM
		};

		/// <summary>
		/// Public and shared between the UI handlers and the code that reads the meter. Writes here
		/// are plain assignments with no lock.
		/// </summary>
		public PMThreadStatus PMThreadCurrentStatus;

		// Get Info Device
		private FTD2XX_NET.FTDI myFtdiDevice;
		private System.EventHandler DataReadHandler;
		public EventWaitHandle evHandle;
		private bool _done;
		// metti multi sensore
		private string[] SN_USBPM;
		private uint NumberDeviceUSBPM;
		private bool shutdownPC = false;

		private PerformanceCounter TotalCpuCounter, VNACpuCounter;
		private int CoreCount;

		private bool ZoomEnable;

		private System.ComponentModel.IContainer components;
		private Panel panel1;
		private Label lblParamName;
		private DualFontButton btn1;
		private DualFontButton btn2;
		private DualFontButton btn3;
		private DualFontButton btn4;
		private DualFontButton btn5;
		private DualFontButton btn6;
		private Label labelMM;
		private Panel panel2;
		private TextBox txtParamEdit;
		private Label labelMode;
		private Label lblCpu;
		private Label label1;
		private PictureBox pictureBox2;
		private Label lblPower;
		private Panel panel3;
		private Label label6;
		private Label lblFreq;
		private Label label4;
		private Label label3;
		private Label lblUnits;
		private Label lblSensor;
		private System.Windows.Forms.Timer timer1;
		private EVRIVEX_PwrPlotterControl plotterPM;
		private Label lblError;
		private PictureBox pictureCharge;
		private PictureBox pictureBatt;
		private Label labelLevelBatt;
		private PictureBox pictureBoxKeyboard;
		private Label lblInfoSampling1;
		private Label lblInfoSampling;
		private Label lblInfoSampling2;
		private Label lblTrigOn;
		private Label lblTxt;
		private System.Windows.Forms.Timer timer2;

		#endregion

		/// <summary>
		/// Saves a PNG of the whole primary screen to a path the user picks. Nothing is captured if
		/// the dialog is cancelled.
		/// </summary>
		private	 void PrintScreen()
		{
			System.Windows.Forms.SaveFileDialog saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
			saveFileDialog1.Filter = "png files (*.png)|*.png";
			saveFileDialog1.FileName = "capture";

			if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				// The pause comes after the dialog closes, giving the screen time to repaint
				// before the pixels are copied.
				System.Threading.Thread.Sleep(150);
				System.Drawing.Rectangle bounds = Screen.PrimaryScreen.Bounds;
				// The bitmap matches the primary screen's size. CopyFromScreen copies from the
				// screen's origin to (0,0), so the image covers the full display.
				Bitmap img = new Bitmap(bounds.Width, Screen.PrimaryScreen.Bounds.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
				Graphics g = Graphics.FromImage(img);
				g.CopyFromScreen(Screen.PrimaryScreen.Bounds.X, Screen.PrimaryScreen.Bounds.Y, 0, 0, Screen.PrimaryScreen.Bounds.Size, CopyPixelOperation.SourceCopy);
				img.Save(saveFileDialog1.FileName, System.Drawing.Imaging.ImageFormat.Png);
				g.Dispose();
				img.Dispose();
			}
		}

	
		/// <summary>
		/// Lets the user pick a PNG path for the plot image. The dialog opens in the remembered
		/// PrintScreenDir if that folder still exists, otherwise in DefaultPrintScreenDir.
		/// </summary>
		private void SaveGraphics()
		{
			System.Windows.Forms.SaveFileDialog saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
			saveFileDialog1.Filter = "png files (*.png)|*.png";
			saveFileDialog1.FileName = "graphics";

			if (System.IO.Directory.Exists(PrintScreenDir))
			{
				saveFileDialog1.InitialDirectory = PrintScreenDir;
			}
			else
			{
				saveFileDialog1.InitialDirectory = DefaultPrintScreenDir;
			}
			if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				string ImgPath = saveFileDialog1.FileName;
				System.Threading.Thread.Sleep(150);

				GenerateGraphics(ImgPath);

				string Dir = System.IO.Path.GetDirectoryName(ImgPath);
				// A folder other than the default is stored in PrintScreenDir and becomes the
				// starting folder next time.
				if (Dir != DefaultPrintScreenDir)
				{
					PrintScreenDir = Dir;
				}
			}
		}

		/// <summary>
		/// Renders the plot at a fixed 1024x768 size with print colors, then puts the live control
		/// back. The same routine produces both the saved image and the report image.
		/// </summary>
		private void GenerateGraphics(string ImgPath)
		{
			var currentTop = plotterPM.BorderTop;
			var currentWidth = plotterPM.Width;
			var currentHeight = plotterPM.Height;
			var currentPlotterInfo = BackupColorInfo(plotterPM);
			var currentNote = plotterPM.LabelBorder;

			// This is the same object as plotterPM, not a copy. Every change below resizes and
			// recolors the visible control until the finally block undoes it.
			EVRIVEX_PwrPlotterControl tmpPlotter = plotterPM;

			tmpPlotter.BorderTop = 50;
			tmpPlotter.Width = 1024;
			tmpPlotter.Height = 768;
			tmpPlotter.LabelBorder = 10;

			SetPrintColors(tmpPlotter);

			tmpPlotter.RedrawGrid();
			tmpPlotter.Refresh();

			try
			{
				// DrawToBitmap uses the control's new size, so the PNG is 1024x768 no matter how
				// big the control is on screen.
				using (Bitmap bmp = new Bitmap(tmpPlotter.Width, tmpPlotter.Height))
				{
					tmpPlotter.DrawToBitmap(bmp, tmpPlotter.ClientRectangle);
					bmp.Save(ImgPath, System.Drawing.Imaging.ImageFormat.Png);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "GenerateGraphics", MessageBoxButtons.OK);
			}
			finally
			{
				// Runs even when saving throws, so the live plotter always gets back its border,
				// size, label border and colors.
				plotterPM.BorderTop = currentTop;
				plotterPM.Width = currentWidth;
				plotterPM.Height = currentHeight;
				plotterPM.LabelBorder = currentNote;
				RestorePlotterColor(plotterPM, currentPlotterInfo);
				plotterPM.RedrawGrid();
				plotterPM.Refresh();
			}
		}

		/// <summary>
		/// Snapshot of the plotter colors that GenerateGraphics changes, so they can be put back
		/// after printing.
		/// </summary>
		private struct PlotterColorInfo
		{
			public Color BkgColor;
			public Color GridColor;
			public Color RefLineColor;
			public Color DataDrawColor1;
			public Color DataDrawColor2;
			public Color DataDrawColor3;
			public Color DataDrawColor4;
			public Color RefDrawColor1;
			public Color RefDrawColor2;
			public Color RefDrawColor3;
			public Color RefDrawColor4;
			public Color NoteColor;
		}

		/// <summary>
		/// All four data colors are read from the single DataDrawColor property. The four reference
		/// colors are read from plotterPM's DataDrawColor.
		/// </summary>
		private PlotterColorInfo BackupColorInfo(EVRIVEX_PwrPlotterControl plotter)
		{
			PlotterColorInfo info = new PlotterColorInfo
			{
				BkgColor = plotter.BkgColor,
				GridColor = plotter.GridColor,
				RefLineColor = plotter.RefLineColor,
				DataDrawColor1 = plotter.DataDrawColor,
				DataDrawColor2 = plotter.DataDrawColor,
				DataDrawColor3 = plotter.DataDrawColor,
				DataDrawColor4 = plotter.DataDrawColor,
				RefDrawColor1 = plotterPM.DataDrawColor,
				RefDrawColor2 = plotterPM.DataDrawColor,
				RefDrawColor3 = plotterPM.DataDrawColor,
				RefDrawColor4 = plotterPM.DataDrawColor,
				NoteColor = plotter.NoteColor
			};

			return info;
		}
		/// <summary>
		/// Light print scheme: white background, gray grid and reference line, blue data, black
		/// notes.
		/// </summary>
		private void SetPrintColors(EVRIVEX_PwrPlotterControl plotter)
		{
			plotter.BkgColor = Color.White;
			plotter.GridColor = Color.Gray;
			plotter.RefLineColor = Color.Gray;
			plotter.DataDrawColor = Color.Blue;
			plotter.NoteColor = Color.Black;
		}

		/// <summary>
		/// DataDrawColor is written from each of the four saved data fields. All of them hold the
		/// value backed up from that same property, so it ends up as before.
		/// </summary>
		private void RestorePlotterColor(EVRIVEX_PwrPlotterControl plotter, PlotterColorInfo info)
		{
			plotter.BkgColor = info.BkgColor;
			plotter.GridColor = info.GridColor;
			plotter.RefLineColor = info.RefLineColor;
			plotter.DataDrawColor = info.DataDrawColor1;
			plotter.DataDrawColor = info.DataDrawColor2;
			plotter.DataDrawColor = info.DataDrawColor3;
			plotter.DataDrawColor = info.DataDrawColor4;
			plotter.NoteColor = info.NoteColor;
		}

		private void SaveReport()
		{
			string FolderPath=DeviceInfoHw.FolderPath;
			// The image always has the fixed name g00.png, so each report overwrites the previous
			// image.
			string ImgPath = FolderPath + "\\g00.png";

			GenerateGraphics(ImgPath);
			string Title = DeviceInfoHw.NameProduct + "  Report Ver 1.00";
			string Path = System.IO.Path.GetDirectoryName(Application.ExecutablePath) + "\\logo.jpg";

			ReportParam Param = new ReportParam(Title, "file:///" + Path, "REPORT POWER METER"
												, "Time", DateTime.Now.ToLongDateString()
												, "file:///" + ImgPath, true, false, false, false
												, GetTraceDescriptionForReport(0)
												, GetTraceDescriptionForReport(1)
												, GetTraceDescriptionForReport(2)
												, GetTraceDescriptionForReport(3));

			List<MarkerReport> MkList = GetTraceMkForReport();

			ReportViewerForm RepView = new ReportViewerForm(Param, MkList, EnableOnScreenKeyboard);
			RepView.Activate();
			// The viewer is activated and given a 500 ms pause and an Update before it is shown
			// modally. It is disposed as soon as the dialog closes.
			System.Threading.Thread.Sleep(500);
			RepView.Update();

			RepView.ShowDialog();
			RepView.Dispose();
		}

		/// <summary>
		/// Collects the enabled markers for the report. The list is empty when the trace is off or
		/// no marker is enabled.
		/// </summary>
		private List<MarkerReport> GetTraceMkForReport()
		{
			List<MarkerReport> valueList = new List<MarkerReport>();
			if (TraceStateVector == TraceState.ON)
			{
				for (int i = 0; i < MARKER_PER_TRACE; i++)
				{
					Marker cm = markers[i];
					if (cm.Enabled)
					{
						string mkName = string.Format("Mk{0}", (i + 1).ToString());
						// Marker time in ms is the sample period times the marker's point index,
						// truncated to an int. For example, 2.5 ms times index 40 gives "100ms".
						string time = string.Format(STR_FMT__PERIODSAMPLE, (int)(Period_Continue * markers[i].FreqVectorIdx.UiVal));
						string ampl = "";
						ampl = string.Format("{0}{1}", cm.OrdinateValue.Real.ToString(AMPL_FORMAT_MARKER), cm.OrdinateUnit);

						valueList.Add(new MarkerReport(true, false, false, false, mkName, time, ampl));
					}
				}
			}
			return valueList;
		}

		/// <summary>
		/// Writes the current trace as text with an .s1p extension. The header lines start with "!"
		/// (company, product, serial, date) or "#" (period and points, sampling rate and sample
		/// count, measuring frequency), followed by one amplitude per line.
		/// </summary>
		private void SaveTrace()
		{
			try
			{
				if (TraceStateVector == TraceState.OFF)
				{
					MessageBox.Show("Trace disabled", "Trace saving", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
				else
				{
					string HeaderFile = "!" + DeviceInfoHw.Company + " ," + DeviceInfoHw.NameProduct
																	+ " ," + DeviceInfoHw.SerialNumber + " ,1.0.11" + Environment.NewLine;


					DateTime oggi = DateTime.Now;
					HeaderFile = HeaderFile + "!Date: "
											+ oggi.Year.ToString() + "/"
											+ oggi.Month.ToString("00") + "/"
											+ oggi.Day.ToString("00")
											+ ", "
											+ oggi.Hour.ToString("00") + ":"
											+ oggi.Minute.ToString("00") + ":"
											+ oggi.Second.ToString("00")
											+ Environment.NewLine;

					HeaderFile = HeaderFile + "# " + Period_Continue.ToString() + "ms "
												+ PlotPointN.ToString() + "point"
												+ Environment.NewLine;

					// The stored sampling rate is divided by 1000 for display. For example, 50000
					// becomes "50.0KHz".
					double Tsamp = ((double)Freq_Sampling_Continue / 1000);

					HeaderFile = HeaderFile + "# " + string.Format(STR_FMT__FREQSAMPLING, Tsamp.ToString(TO_STR__FREQSAMPLING)) + " "
											+ string.Format(STR_FMT__POINTSAMPLE, NSample_Continue.ToString())
											+ Environment.NewLine;

					HeaderFile = HeaderFile + "# " + string.Format("{0}MHz", MeasuringFrequency.UiVal.ToString(FREQ_FORMAT)) + Environment.NewLine;


					//Save Points
					double[] BackUpPoints;
					// The plot data is copied before formatting, so the file holds one consistent
					// set of values even if Ydata changes meanwhile.
					BackUpPoints = new double[plotterPM.Ydata.Length];
					Array.Copy(plotterPM.Ydata, BackUpPoints, BackUpPoints.Length);

					for (int i = 0; i < BackUpPoints.Length; i++)
					{
						// Invariant culture keeps "." as the decimal separator in the file on any
						// locale.
						HeaderFile = HeaderFile + BackUpPoints[i].ToString("G", System.Globalization.CultureInfo.InvariantCulture) + "  " + Environment.NewLine;
					}

					System.Windows.Forms.SaveFileDialog saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
					saveFileDialog1.InitialDirectory = DefaultTraceDir;
					saveFileDialog1.Filter = "s1p files (*.s1p)|*.s1p";
					saveFileDialog1.FilterIndex = 1;
					saveFileDialog1.FileName = "TracePM_" + Period_Continue.ToString() + "ms";
					// The whole text is built before the dialog opens. Cancelling discards it and
					// writes nothing.
					if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
					{
						System.IO.File.WriteAllText(saveFileDialog1.FileName, HeaderFile);
					}
				}
			}
			catch (System.Exception ex)
			{
				System.Windows.Forms.MessageBox.Show(ex.Message, "SaveTrace", System.Windows.Forms.MessageBoxButtons.OK);
			}
		}
		void SetFrequenciesDefaultValue()
		{
			MeasuringFrequency.UiVal = MeasuringFrequencyDefault;
		}

		/// <summary>
		/// Clamps the measuring frequency into the range allowed for the selected meter. For
		/// example, 3500 MHz becomes 3000 with the USB meter but stays 3500 with the MINICIRCUIT
		/// one.
		/// </summary>
		private void CheckMeasFrequency()
		{
			if (PMselect == MINICIRCUIT)
			{
				if (MeasuringFrequency.UiVal > MaxFreq)
				{
					MeasuringFrequency.UiVal = MaxFreq;
				}
			}
			else if (PMselect == USB_POWERMETER)
			{
				//con il PM USB, la frequenza max e 3GHz
				if (MeasuringFrequency.UiVal > MaxFreqUSBPM)
				{
					MeasuringFrequency.UiVal = MaxFreqUSBPM;
				}
			}

			// The 9 kHz floor applies to every meter type, including a PMselect value that matches
			// neither constant.
			if (MeasuringFrequency.UiVal < MinFreq)
			{
				MeasuringFrequency.UiVal = MinFreq;
			}

		}

		/// <summary>
		/// Knob/arrow step path. It clamps after the step, then redraws, refreshes button 1 of the
		/// frequency menu and flags the new settings for the meter. Finally ChkActiveMkFreq runs
		/// against the new frequency.
		/// </summary>
		int SetMeasFreqIncr(IncrDirection IncrDir, double IncrCount)
		{
			MeasuringFrequency.Incr(IncrDir, IncrCount);
			CheckMeasFrequency();

			InitPlotCb();

			LoadMenuFreqCb(1);
			PMThreadCurrentStatus = PMThreadStatus.SetPowerMeterParameter;

			ChkActiveMkFreq();
			return 0;
		}

		/// <summary>
		/// Applies a typed frequency: the parsed number times coeff. For example, "1.5" with coeff
		/// 1000 stores 1500 before clamping.
		/// </summary>
		int SetMeasFreq(double coeff)
		{
			String numStr;
			double val = 0;

			bool isOk = ExtractNumFromString(txtParamEdit.Text, out numStr);
			if (isOk)
			{
				try
				{
					val = Convert.ToDouble(numStr);
					MeasuringFrequency.UiVal = val * coeff;
				}
				catch (Exception)
				{
					// A number that fails conversion returns at once, leaving the frequency, the
					// menu and the plot unchanged.
					return 0;
				}

				CheckMeasFrequency();
				PMThreadCurrentStatus = PMThreadStatus.SetPowerMeterParameter;

			}
			// Reached even when no number could be extracted. The menu and plot are then redrawn
			// with the old frequency and the meter is not flagged.
			LoadMenuFreq(1);

			InitPlot();

			ChkActiveMkFreq();
			return 0;
		}

		/// <summary>
		/// Only button 1 (frequency) responds. The value goes up one step; coeff is not used.
		/// </summary>
		int FreqParamUp(double coeff)
		{
			switch (SelectedButton)
			{
				case 1:
					SetMeasFreqIncr(IncrDirection.Up, 1);
					// Reselecting the text means the next typed entry replaces the shown value
					// instead of being added to it.
					if (txtParamEdit.SelectionLength == 0)
					{
						this.txtParamEdit.SelectAll();
					}
					break;
			}
			return 0;
		}

		int FreqParamDown(double coeff)
		{
			switch (SelectedButton)
			{
				case 1:
					SetMeasFreqIncr(IncrDirection.Down, 1);
					if (txtParamEdit.SelectionLength == 0)
					{
						this.txtParamEdit.SelectAll();
					}
					break;
			}

			return 0;
		}

		/// <summary>
		/// Applies a typed trigger level, the parsed number times coeff, and copies it to the
		/// plotter so the drawn trigger line matches. A failed conversion returns without reloading
		/// the menu.
		/// </summary>
		int SetLevelTrig(double coeff)
		{
			String numStr;
			double val = 0;

			bool isOk = ExtractNumFromString(txtParamEdit.Text, out numStr);
			if (isOk)
			{
				try
				{
					val = Convert.ToDouble(numStr);
					TrigLevel.UiVal = val * coeff;
					plotterPM.TrigLevel = TrigLevel.UiVal;
				}
				catch (Exception)
				{
					return 0;
				}
			}
			LoadMenuTrigSetting(1);
			InitPlot();
			return 0;
		}

		/// <summary>
		/// Steps the trigger level and mirrors it to the plotter. Unlike the frequency path, it
		/// neither redraws the plot nor flags the meter.
		/// </summary>
		int SetLevelTrigIncr(IncrDirection IncrDir, double IncrCount)
		{
			TrigLevel.Incr(IncrDir, IncrCount);
			plotterPM.TrigLevel = TrigLevel.UiVal;
			LoadMenuTrigSettingCb(1);
			return 0;
		}

		/// <summary>
		/// Toggles the trigger slope whichever direction is requested, so up and down both flip it.
		/// </summary>
		int SetDirTrigIncr(IncrDirection IncrDir, double IncrCount)
		{
			if (TrigDir == IncrDirection.Down)
			{
				TrigDir = IncrDirection.Up;
			}
			else
			{
				TrigDir = IncrDirection.Down;
			}
			LoadMenuTrigSettingCb(2);
			return 0;
		}

		/// <summary>
		/// Steps the pre-trigger index. Any range limit is left to the Incr method of the value
		/// object.
		/// </summary>
		int SetPreTrigIncr(IncrDirection IncrDir, double IncrCount)
		{
			Trig_PreTrigIndex.Incr(IncrDir, IncrCount);
			LoadMenuTrigSettingCb(3);
			return 0;
		}

		/// <summary>
		/// Button 1 is the trigger level, button 2 the slope and button 3 the pre-trigger index.
		/// Other buttons do nothing.
		/// </summary>
		int TrigParamUp(double coeff)
		{
			switch (SelectedButton)
			{
				case 1:
					SetLevelTrigIncr(IncrDirection.Up, 1);
					if (txtParamEdit.SelectionLength == 0)
					{
						this.txtParamEdit.SelectAll();
					}
					break;
				case 2:
					SetDirTrigIncr(IncrDirection.Up, 1);
					if (txtParamEdit.SelectionLength == 0)
					{
						this.txtParamEdit.SelectAll();
					}
					break;
				case 3:
					SetPreTrigIncr(IncrDirection.Up, 1);
					if (txtParamEdit.SelectionLength == 0)
					{
						this.txtParamEdit.SelectAll();
					}
					break;
			}
			return 0;
		}

		int TrigParamDown(double coeff)
		{
			switch (SelectedButton)
			{
				case 1:
					SetLevelTrigIncr(IncrDirection.Down, 1);
					if (txtParamEdit.SelectionLength == 0)
					{
						this.txtParamEdit.SelectAll();
					}
					break;
				case 2:
					SetDirTrigIncr(IncrDirection.Down, 1);
					if (txtParamEdit.SelectionLength == 0)
					{
						this.txtParamEdit.SelectAll();
					}
					break;
				case 3:
					SetPreTrigIncr(IncrDirection.Down, 1);
					if (txtParamEdit.SelectionLength == 0)
					{
						this.txtParamEdit.SelectAll();
					}
					break;
			}

			return 0;
		}

		/// <summary>
		/// Creates the preset folder when it is missing, so later enumeration and saving do not
		/// fail on a missing directory.
		/// </summary>
		private void CheckPresetDirectory()
		{
			if (!System.IO.Directory.Exists(DefaultPresetDir))
			{
				System.IO.Directory.CreateDirectory(DefaultPresetDir);
			}
		}

		/// <summary>
		/// Counts only .xml files whose name starts with "PM_Preset".
		/// </summary>
		private int GetPresetCount()
		{
			int nFile = 0;

			// Load the file name
			System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(DefaultPresetDir);
			foreach (var fi in di.EnumerateFiles("*.xml"))
			{
				if (fi.Name.StartsWith("PM_Preset"))
				{
					nFile++;
				}
			}
			return nFile;
		}

		// Get the file name list
		private List<string> GetPresetFileList()
		{
			// Lists every .xml file in the folder, including ones without the PM_Preset prefix, so
			// this count can differ from GetPresetCount.
			List<string> list = new List<string>();

			// Load the file name
			System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(DefaultPresetDir);
			foreach (var fi in di.EnumerateFiles("*.xml"))
			{
				list.Add(fi.Name);
			}

			return list;
		}

		/// <summary>
		/// On OK, loads the chosen file, validates it, checks the marker frequencies, adjusts the
		/// settings, then refreshes the button texts and the plot. Later steps depend on the values
		/// loaded first.
		/// </summary>
		private void LoadPreset()
		{

			PresetLoadForm PresetLoad = new PresetLoadForm(GetPresetFileList(), DefaultPresetDir);
			PresetLoad.SetPosition(new System.Drawing.Point(this.Width / 2 - PresetLoad.Width / 2, this.Height / 2 - PresetLoad.Height / 2));
			if (PresetLoad.ShowDialog() == DialogResult.OK)
			{
				string LoadPath = System.IO.Path.Combine(DefaultPresetDir, PresetLoad.SelectedPresetFname);
				SwSettingsLoad(LoadPath, false);
				SwSettingsCheck();
				ChkActiveMkFreq(); 
				SwSettingsAdjust();
				UpdateTraceButtonText();
				InitPlot();
				plotterPM.RedrawGrid();
			}
			PresetLoad.Dispose();
		}

		/// <summary>
		/// Proposes a name from the current preset count. For example, three existing presets give
		/// "PM_Preset_0003", which the user may change before ".xml" is appended.
		/// </summary>
		private void SavePreset()
		{
			int Count = GetPresetCount();
			string DefName = string.Format("PM_Preset_{0}", Count.ToString("0000"));
			PresetNameForm PresetName = new PresetNameForm(DefaultPresetDir, DefName);
			PresetName.SetPosition(new System.Drawing.Point(this.Width / 2 - PresetName.Width / 2, this.Height / 2 - PresetName.Height / 2));
			if (PresetName.ShowDialog() == DialogResult.OK)
			{
				string SavePath = System.IO.Path.Combine(DefaultPresetDir, PresetName.PresetName + ".xml");
				SwSettingsSave(SavePath);
			}
			PresetName.Dispose();

		}

		#region MenuLayout

		private void LoadMenuUtility(int SelectedParameter)
		{
			labelMM.Text = "UTILITY";
			DimmedButton(0);
			// The twelve strings pair a caption with a value. All six buttons go to one handler
			// that receives the button number, and every knob and up/down slot is bound to Fnull.
			CurrentMenu = new Menu("Preset", "", "Save", "", "", "", "", "", "", "", "", "",
				new Func<int, int>(MenuUtilityButton), new Func<int, int>(MenuUtilityButton),
				new Func<int, int>(MenuUtilityButton), new Func<int, int>(MenuUtilityButton),
				new Func<int, int>(MenuUtilityButton), new Func<int, int>(MenuUtilityButton),
				new Func<IncrDirection, double, int>(Fnull), new Func<int>(Fnull),
				new Func<double, int>(Fnull), new Func<double, int>(Fnull),
				new Func<double, int>(Fnull), new Func<double, int>(Fnull),
				new Func<double, int>(Fnull), new Func<double, int>(Fnull),
				new Func<double, int>(Fnull), new Func<double, int>(Fnull));
			SelectedMenu = MenuList.UTILITY;
			LoadMenu(CurrentMenu);

			ClearButtonUnderline();
			txtParamEdit.Text = "";
			lblParamName.Text = "";
			lblParamName.Focus();
		}
		/// <summary>
		/// Button 1 opens the preset menu and button 2 the save menu. The others do nothing.
		/// </summary>
		int MenuUtilityButton(int SelectedParameter)
		{
			SelectedButton = SelectedParameter;
			switch (SelectedButton)
			{
				// Free preset load/save
				case 1:
					LoadMenuPreset(0);
					break;
				case 2:
					LoadMenuSave(0);
					break;
				case 3:
					break;
				case 4:
					break;
				case 5:
					break;
				case 6:
					break;
			}
			return 0;
		}

		void LoadMenuSave(int SelectedParameter)
		{
			labelMM.Text = "SAVE";
			DimmedButton(0);

			// "- Back -" is the caption of the sixth pair, so it is handled as button 6.
			CurrentMenu = new Menu("Print screen", "", "Trace", "", "Report", "", "", "", "", "", "- Back -", "",
				new Func<int, int>(MenuSaveButton), new Func<int, int>(MenuSaveButton),
				new Func<int, int>(MenuSaveButton), new Func<int, int>(MenuSaveButton),
				new Func<int, int>(MenuSaveButton), new Func<int, int>(MenuSaveButton),
				new Func<IncrDirection, double, int>(Fnull), new Func<int>(Fnull),
				new Func<double, int>(Fnull), new Func<double, int>(Fnull),
				new Func<double, int>(Fnull), new Func<double, int>(Fnull),
				new Func<double, int>(Fnull), new Func<double, int>(Fnull),
				new Func<double, int>(Fnull), new Func<double, int>(Fnull)
				);
			SelectedMenu = MenuList.SAVE;
			LoadMenu(CurrentMenu);

			ClearButtonUnderline();
			txtParamEdit.Text = "";
			lblParamName.Text = "";
			lblParamName.Focus();
		}
		/// <summary>
		/// Buttons 1 and 2 call StartOsk(true) before their file dialogs; the report (button 3)
		/// does not. Button 6 returns to the utility menu.
		/// </summary>
		int MenuSaveButton(int SelectedParameter)
		{
			SelectedButton = SelectedParameter;
			switch (SelectedButton)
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
				case 6:
					LoadMenuUtility(0);
					break;
			}
			return 0;
		}


		void LoadMenuPower(int SelectedParameter)
		{
			labelMM.Text = "POWER";
			DimmedButton(0);

			// Only "Attenuation" has a caption. The button handler records the selection and
			// performs no action.
			CurrentMenu = new Menu("Attenuation",
				"", "", "", "", "", "", "", "", "", "", "",
				new Func<int, int>(MenuPowerButton), new Func<int, int>(MenuPowerButton),
				new Func<int, int>(MenuPowerButton), new Func<int, int>(MenuPowerButton),
				new Func<int, int>(MenuPowerButton), new Func<int, int>(MenuPowerButton),
				new Func<IncrDirection, double, int>(Fnull), new Func<int>(Fnull),
				new Func<double, int>(Fnull), new Func<double, int>(Fnull),
				new Func<double, int>(Fnull), new Func<double, int>(Fnull),
				new Func<double, int>(Fnull), new Func<double, int>(Fnull),
				new Func<double, int>(Fnull), new Func<double, int>(Fnull)
				);
			SelectedMenu = MenuList.POWER;
			// Unlike the utility and save menus, this menu underlines the selected button first
			// and then runs the handler for it.
			SetButtonUnderline(SelectedParameter);
			LoadMenu(CurrentMenu);

			MenuPowerButton(SelectedParameter);
		}
		int MenuPowerButton(int SelectedParameter)
		{
			SelectedButton = SelectedParameter;
			switch (SelectedButton)
			{
				case 1:
					break;
				case 2:
					break;
				case 3:
					break;
				case 4:
					break;
				case 5:
					break;
				case 6:
					break;
			}

			return 0;
		}


		#region LoadMenuFreq
		/// <summary>
		/// The label builders return empty text unless the USB power meter is selected, which
		/// leaves the mode and start/stop buttons blank for the other meter.
		/// </summary>
		string LoadLabelModeWork()
		{
			string ret = "";

			if (PMselect == USB_POWERMETER)
			{
				ret = "Mode Work";
			}

			return ret;
		}

		string LoadLabelModeWorkType(int type)
		{
			string ret = "";

			if (PMselect == USB_POWERMETER)
			{
				switch (type)
				{
					case MODE_READ_PM:
						ret = "Simple Read";
						break;
					case MODE_CONTINUE:
						ret = "Continue";
						break;
					case MODE_SINGLE:
						ret = "Single";
						break;
					case MODE_NORMAL:
						ret = "Normal";
						break;
				}
			}
			return ret;
		}
		/// <summary>
		/// Returns "On" only for the mode equal to ModeWork. For example, with ModeWork =
		/// MODE_SINGLE the Single button shows "On" and Continue and Normal show "Off".
		/// </summary>
		string LoadLabelModeWorkTypeOnOff(int type)
		{
			string ret = "";

			if (PMselect == USB_POWERMETER)
			{
				if (type == ModeWork)
				{
					ret = "On";
				}
				else
				{
					ret = "Off";
				}
			}
			return ret;
		}
		/// <summary>
		/// Start and Stop labels appear only in the Normal and Single modes.
		/// </summary>
		string LoadLabelStart()
		{
			string ret = "";

			if (PMselect == USB_POWERMETER)
			{
				if ((ModeWork == MODE_NORMAL) || (ModeWork == MODE_SINGLE))
				{
					ret = "Start";
				}
			}

			return ret;
		}
		string LoadLabelStop()
		{
			string ret = "";

			if (PMselect == USB_POWERMETER)
			{
				if ((ModeWork == MODE_NORMAL) || (ModeWork == MODE_SINGLE))
				{
					ret = "Stop";
				}
			}

			return ret;
		}

		private void LoadMenuFreq(int SelectedParameter)
		{
			labelMM.Text = "FREQUENCY";
			DimmedButton(0);

			// The first pair shows the frequency as MHz with three decimals. For example, 3000
			// gives "3000.000MHz". The next three pairs are the Continue, Single and Normal modes
			// with their On/Off state.
			CurrentMenu = new Menu("Frequency"
				, string.Format("{0}MHz", MeasuringFrequency.UiVal.ToString(FREQ_FORMAT))
				, LoadLabelModeWorkType(MODE_CONTINUE)
				, LoadLabelModeWorkTypeOnOff(MODE_CONTINUE)
				, LoadLabelModeWorkType(MODE_SINGLE)
				, LoadLabelModeWorkTypeOnOff(MODE_SINGLE)
				, LoadLabelModeWorkType(MODE_NORMAL)
				, LoadLabelModeWorkTypeOnOff(MODE_NORMAL)
				, LoadLabelStart()
				, ""
				, LoadLabelStop()
				, ""
			, new Func<int, int>(MenuFreqButton), new Func<int, int>(MenuFreqButton), new Func<int, int>(MenuFreqButton)
			, new Func<int, int>(MenuFreqButton), new Func<int, int>(MenuFreqButton), new Func<int, int>(MenuFreqButton)
			, new Func<IncrDirection, double, int>(Fnull), new Func<int>(Fnull), new Func<double, int>(Fnull)
			, new Func<double, int>(Fnull), new Func<double, int>(Fnull), new Func<double, int>(Fnull)
			, new Func<double, int>(Fnull), new Func<double, int>(Fnull), new Func<double, int>(Fnull), new Func<double, int>(Fnull));
			LoadMenu(CurrentMenu);

			// The handler runs for the passed button before SelectedMenu is switched to FREQ.
			MenuFreqButton(SelectedParameter);
			SelectedMenu = MenuList.FREQ;
		}
		#endregion


		#endregion

	}

}
