/*
 * Holds the main form's input routing, its startup and shutdown sequence and its file and report
 * output. Arrow keys, function keys, Ctrl letters and the six soft keys all forward to
 * CurrentMenu, whose handlers change as the Load* menu methods swap menus. Per-trace arrays are
 * 0-based while TraceSelected is 1-based. Form1_Load fixes the trace defaults and markers before
 * loading settings, then opens the knob and the hardware before starting the worker threads.
 * Form1_FormClosing saves the settings first and then stops the knob, the VNA thread and the
 * hardware in that order. Frequency edits keep start/stop and center/span consistent by
 * recomputing one pair from the other.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.IO.Ports;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using PNA4500DllInterface;
using System.Threading;


namespace VECTOR
{
   public partial class SAForm : Form
   {
      #region Private Procedures
      /// <summary>
      /// Repairs the stored settings of trace i in place; an index outside 0..TraceCount-1 is
      /// ignored.
      /// </summary>
      private void CheckTraces( int i)
      {
         // check traces and data
         if( (i < 0) || (i >= TraceCount))
            return;

         // MeasIdx comes from the format as it stands before the repairs below, so the RefLevel,
         // RefPosition and PointPerDiv entries checked later are those of that format.
         int MeasIdx = GetTraceMeasId(TraceFormatVector[i]);
         

         // Enum.IsDefined rejects integer values (for example loaded from settings) that match no
         // member.
         if (!System.Enum.IsDefined(typeof(TraceState), TraceStateVector[i]))
             TraceStateVector[i] = TraceState.OFF;

         if (!System.Enum.IsDefined(typeof(TraceMeas), TraceMeasVector[i]))
             TraceMeasVector[i] = TraceMeas.Unassigned;

         if (!System.Enum.IsDefined(typeof(TraceFormat), TraceFormatVector[i]))
             TraceFormatVector[i] = TraceFormat.Unassigned;
        
         if (TraceMeasVector[i] == TraceMeas.Unassigned)
             TraceMeasVector[i] = TraceMeas.S11;
        
         if ((int)TraceFormatVector[i] == 0)
            TraceFormatVector[i] = TraceFormat.LogMag;

         // Any format other than LogMag or Phase becomes LogMag, so exactly one of the dB or
         // degree branches below runs.
         if ((TraceFormatVector[i] != TraceFormat.LogMag) &&
            (TraceFormatVector[i] != TraceFormat.Phase))
            TraceFormatVector[i] = TraceFormat.LogMag;

         if (TraceFormatVector[i] == TraceFormat.LogMag)
         {
             // LogMag reference levels are checked against dB limits and Phase ones against degree
             // limits; both fall back to the same RefLevelDefault.
             if ((RefLevel[MeasIdx,i].UiVal < RefLevelDbMin)
                  || (RefLevel[MeasIdx, i].UiVal > RefLevelDbMax))
                 RefLevel[MeasIdx, i].UiVal = RefLevelDefault;
         }
            
         if (TraceFormatVector[i] == TraceFormat.Phase)
         {
             if ((RefLevel[MeasIdx, i].UiVal < RefLevelDegMin)
                    || (RefLevel[MeasIdx, i].UiVal > RefLevelDegMax))
                RefLevel[MeasIdx, i].UiVal = RefLevelDefault;
         }
           
        
         // The reference position limits do not depend on the format.
         if ((RefPosition[MeasIdx, i].UiVal < RefPositionMin) || (RefPosition[MeasIdx, i].UiVal > RefPositionMax))
             RefPosition[MeasIdx, i].UiVal = RefPositionDefault;

         if (TraceFormatVector[i] == TraceFormat.LogMag)
         {
             // The scale per division is reset to the dB default or the degree default, matching
             // the format.
             if ((PointPerDiv[MeasIdx, i].UiVal < ScaleDbMin) || (PointPerDiv[MeasIdx, i].UiVal > ScaleDbMax)) 
                PointPerDiv[MeasIdx, i].UiVal = PointPerDivDbDefault;
         }

         if (TraceFormatVector[i] == TraceFormat.Phase)
         {
             if ((PointPerDiv[MeasIdx, i].UiVal < ScaleDegMin) || (PointPerDiv[MeasIdx, i].UiVal > ScaleDegMax))
                 PointPerDiv[MeasIdx, i].UiVal = PointPerDivDegDefault;
         }
      }

      /// <summary>
      /// Makes sure the selected trace is switched on. If TraceSelected points at an OFF trace, the
      /// first trace that is not OFF is chosen; for example with states OFF, OFF, ON, OFF it
      /// becomes 3. TraceSelected must already be in 1..TraceCount because it indexes the array.
      /// </summary>
      private void SwSettingsAdjust()
      {
         if (TraceStateVector[TraceSelected - 1] == TraceState.OFF)
         {
               TraceSelected = 0;
               for (int i = 0; i < TraceCount; i++)
               {
                  if (TraceStateVector[i] != TraceState.OFF)
                  {
                     TraceSelected = i + 1;
                     break;
                  }
               }
               // No trace is on: trace 1 is selected and the trace menu is loaded before the trace
               // is switched on.
               if (TraceSelected == 0)
               {
                  TraceSelected = 1;
                  LoadMenuTrace(0);
               }
               // Sets the chosen trace to ON; in the no-trace case this is what turns trace 1 on.
               TraceStateVector[TraceSelected-1] = TraceState.ON;
         }
         
          
      }

      //--------------------------------------------------------------------------
      private string GenerateMkStatusString(int TraceIdx, int MkIdx)
      {
         string Strg = "";

         // Builds six fields separated by ';': Enabled, Selected, FormatType, integer frequency,
         // abscissa unit and ordinate unit. LoadMkStatusFromString reads the same order.
         Marker thisMarker = markers[TraceIdx, MkIdx];
         // Convert.ToUInt32 rounds to the nearest integer and throws OverflowException for
         // negative values or values above uint.MaxValue.
         uint FreqHz = Convert.ToUInt32(thisMarker.AbscissaValue * Mega);

         Strg = thisMarker.Enabled.ToString() + ";" +
                thisMarker.Selected.ToString() + ";" +
                thisMarker.FormatType.ToString() + ";" +
                FreqHz.ToString() + ";" +
                thisMarker.AbscissaUnit + ";" +
                thisMarker.OrdinateUnit ;

         return Strg;
      }

      
      private void LoadMkStatusFromString(string MkStatusStr, int TraceIdx, int MkIdx)
      {
         Marker thisMarker = markers[TraceIdx, MkIdx];
         // Expects at least six fields in GenerateMkStatusString order; fewer throw
         // IndexOutOfRangeException. The format name is parsed ignoring case.
         string[] sa = MkStatusStr.Split(';');
         thisMarker.Enabled = Convert.ToBoolean(sa[0]);
         thisMarker.Selected = Convert.ToBoolean(sa[1]);
         thisMarker.FormatType = (Marker.FormatTypeEnum)Enum.Parse(typeof(Marker.FormatTypeEnum), sa[2], true);
         // The stored integer is scaled by 1e-6, so "1500250000" becomes 1500.25.
         thisMarker.AbscissaValue = Convert.ToDouble(sa[3]) * 1e-6;
         thisMarker.AbscissaUnit = sa[4];
         thisMarker.OrdinateUnit = sa[5];
      }

      
      private TraceDisplayMode GetTraceDisplayMode(int val)
      {
         // Plain cast with no range check: an undefined integer becomes an unnamed enum value.
         return (TraceDisplayMode)val;
      }


      //Store Reference Curve as string
      private string GenerateRefCurveString(int TraceIdx)
      {
         string Strg = "";

         // Writes every point as "real;imag;" in the current culture, so two points (1,2) and
         // (3,4) give "1;2;3;4;" with a trailing ';'. A null curve gives the empty string.
         BasicCplx[] Ref = plotter1.YrefList[TraceIdx];
              
         if ( plotter1.YrefList[TraceIdx] != null)
         {
            try
            {
               for (int i = 0; i < Ref.Length; i++)
               {
                  Strg = Strg + Ref[i].Real.ToString() + ";";
                  Strg = Strg + Ref[i].Imag.ToString() + ";";
               }
            }
            catch(SystemException)
            {
               // Any SystemException while formatting yields the empty string rather than a
               // partial curve.
               return "";
            }
         }
         
         return Strg;
      }

      //Load Reference Curve from string
      private BasicCplx[] LoadRefCurveFromString(string str)
      {
         // Inverse of GenerateRefCurveString: returns the parsed array, null when a number fails
         // to parse or a value is out of range, and an empty array for an empty input string.
         bool IsOutOfLimit = false;
         BasicCplx[] Ref;
         string[] sa = str.Split(';');
         int idx = 0;

         // The trailing ';' leaves one empty last element, hence Length-1: "1;2;3;4;" splits into
         // 5 elements, giving 2 points. An odd leftover element is ignored.
         int sSize = (sa.Length - 1) / 2;

         Ref = new BasicCplx[sSize];
         for( int i = 0; i < sSize; i++)
            Ref[i] = new BasicCplx(0.0, 0.0);

         try
         {
            for (int i = 0; i < Ref.Length; i++)
            {
               Ref[i].Real = Convert.ToDouble(sa[idx]);
               idx++;
               Ref[i].Imag = Convert.ToDouble(sa[idx]);
               idx++;
               // Reference values limited to -1000 up to +1000 dB/deg approx
               if ((Ref[i].Real < -1000) || (Ref[i].Real > 1000))
               {
                  // One bad value rejects the whole curve, so the caller gets either every point
                  // or null.
                  IsOutOfLimit = true;
                  break;
               }

               if ((Ref[i].Imag < -1000) || (Ref[i].Imag > 1000))
               {
                  IsOutOfLimit = true;
                  break;
               }
            }
         }
         catch(SystemException)
         {
            return null;
         }
         if (IsOutOfLimit == true)
            return null;
         else
            return Ref;
      }


      /// <summary>
      /// Up and Down arrows are taken before the focused control sees them and go to CurrentMenu
      /// with a step of 1. Masking with KeyCode drops modifiers, so Shift+Up is routed the same
      /// way. Returning true ends processing of the key.
      /// </summary>
      protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
      {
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

      protected override bool ProcessDialogKey(Keys keyData)
      {
         // Function-key shortcuts are tried before the default dialog-key handling; an unhandled
         // key continues to the base class.
         bool handled = ManageKeyShortcut(keyData);
         if(handled == true)
            return handled;

         return base.ProcessDialogKey(keyData);
      }

      /// <summary>
      /// Matches keyData exactly, modifiers included, so Ctrl+F1 does not match any case here;
      /// Form1_KeyDown handles the Control variants with the same actions. Returns whether the key
      /// was used.
      /// </summary>
      public bool ManageKeyShortcut(Keys keyData)
      {
         bool Handled = false;
         switch (keyData)
         {
            //--------- PREVIEW NEXT MENU
            case Keys.F1:
               LoadMenuMode(0);
               Handled = true;
               break;
            case Keys.F2:
               // F2 and F3 both open the frequency menu with different arguments and then press
               // its button 1 or 2.
               LoadMenuFreq(1);
               CurrentMenu.Btn1Function(1);
               Handled = true;
               break;
            case Keys.F3:
               LoadMenuFreq(2);
               CurrentMenu.Btn2Function(2);
               Handled = true;
               break;
            case Keys.F4:
               // F4 opens the power menu and presses its button 2, passing 1 as the argument.
               LoadMenuPower(1);
               CurrentMenu.Btn2Function(1);
               Handled = true;
               break;
            case Keys.F5:
               LoadMenuTrace(0);
               Handled = true;
               break;
            case Keys.F6:
               LoadMenuUtility(0);
               Handled = true;
               break;
            case Keys.F7:
               LoadMenuSetup(1);
               CurrentMenu.Btn1Function(1);
               Handled = true;
               break;
            case Keys.F8:
               LoadMenuMainMarker(0);
               Handled = true;
               break;
            case Keys.F12:
               // Sets FlagCloseSoftware before Close, in the same way as the battery shutdown path
               // in timer1_Tick.
               FlagCloseSoftware = true;
               Close();
               Handled = true;
               break;
         }

         return Handled;
      }

      
      //--------------------------------------------------------------
      #endregion

      #region Event_Handlers

      private void Form1_Load(object sender, EventArgs e)
      {
         //Garantiamo che la batteria sia inizializzata e inviamo al microcontrollore le impostazioni...
         Thread.Sleep(timer1.Interval);
         // The battery device is opened only once, only when GetIdDeviceForBattery returns 1 and
         // only if OpenBattery(0) returns 1. Otherwise the handle stays closed and timer ticks
         // skip battery reads.
         if(IsBatteryDevHandleOpened == false)
         {
             IdBattery = GetIdDeviceForBattery();
             if (IdBattery == 1)
             {
                 // Codice Battery
                 // Opening Device Connection for battery managetment
                 if (OpenBattery(0) == 1)
                 {
                     IsBatteryDevHandleOpened = true;
                     // Monitoring Battery every timer1 tick interval
                 }
             }
         }
         

         // The timer starts even without a battery, because each tick also samples the CPU load.
         timer1.Enabled = true;

         
         // The loading form shows progress messages during startup and is closed at the end or on
         // a knob error.
         LoadForm = new LoadingForm();
         LoadForm.Show();
         LoadForm.SetLblMsg(DeviceInfoHw.NameProduct, "Init performace Monitor", DeviceInfoHw.Company);
         InitProcessCounter();

         this.Location = new Point(0, 0);

         // Trace 1 starts ON and traces 2 to 4 OFF, with trace 3 in Phase format; these defaults
         // are set before the settings file is loaded, which can overwrite them.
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

         //Load settings
         LoadForm.SetLblMsg(DeviceInfoHw.NameProduct, "LoadSettings", DeviceInfoHw.Company);
         CheckSettingsDirectory();
         // Settings are loaded and checked before marker frequencies are checked and before center
         // and span are derived from the loaded start and stop values.
         SwSettingsLoad(SettingFilePath, true);
         SwSettingsCheck();
         ChkActiveMkFreq();
         AdjustCenterSpanFrequencies();
         
         //Set Sweep type
         FreqMode = 0;
         // The frequency menu is loaded first; SwSettingsAdjust may replace it with the trace menu
         // when no trace is on.
         LoadMenuFreq(1);
         SwSettingsAdjust();
         UpdateTraceButtonText();
         SetTraceBtns();

         //Select curves for display option
         int index = TraceSelected -1;
         // Even indices go to the left curve slot and odd ones to the right; TraceSelected 3 gives
         // index 2, so the left slot.
         if(index % 2 == 0)
            plotter1.CurveSelectedLeftIdx = index;
         else
            plotter1.CurveSelectedRightIdx = index;
         
         

         // Plotter initialize
         InitPlot();
         //Make Reference line visible/disable
         plotter1.DisplayCalStatus = false;
         plotter1.DisplayPowerOutputLevel = false;
         plotter1.RedrawGrid();

         //UI MANAGEMENT
         LoadForm.SetLblMsg(DeviceInfoHw.NameProduct, "Start UI Management", DeviceInfoHw.Company);
         // The knob is optional. If opening it fails, the returned code is shown, both forms are
         // closed and Load returns before the hardware or threads are started.
         if (LoadUseKnobStatus())
         {
            int iRet;
            iRet = PNA4500EncoderInterface.PNA4500EncoderInterfaceClass.OpenKnobConnection();
            if (iRet == 0)
            {
               KnobConnected = true;
               StartKnobThread();
            }
            else
            {
               KnobConnected = false;
               MessageBox.Show("VNA_KnobOpenConnection() returns " + iRet.ToString(), "Keyboard error");
               Close();
               LoadForm.Close();
               return;
            }
         }

         //HARDWARE MANAGEMT
         LoadForm.SetLblMsg(DeviceInfoHw.NameProduct, "Configuring Hardware", DeviceInfoHw.Company);
         // With hardware enabled, the VNA thread starts only when StartHwManagemt returns a
         // nonnegative code; without hardware it starts at once.
         UseHw = LoadUseHwStatus();
         if (UseHw == true)
         {
            int iRet = PNA4500DllInterface.PNA4500DllInterfaceClass.StartHwManagemt();
            if (iRet < 0)
            {
               // X08 prints the code as 8 hex digits, so -1 appears as FFFFFFFF. Unlike the knob
               // branch, execution goes on after Close, so the marker labels below are still set.
               string str = string.Format("StartHwManagemt error.\nCode:{0}", iRet.ToString("X08"));
               MessageBox.Show(str);
               Close();
            }
            else
               StartVnaThread();
         }
         else
         {
            StartVnaThread();
         }
         // The plotter gets the same marker array, so marker changes are visible to it without
         // copying.
         plotter1.markers = markers;
         // Every trace gets an MHz x label; only LogMag and Phase traces get a y label and format,
         // and any other format leaves them unchanged.
         for (int i = 0; i < TraceCount; i++)
         {
            AssignTraceMkXlabel(i, "MHz");

            if (TraceFormatVector[i] == TraceFormat.LogMag)
               AssignTraceMkYlabel(i, "dBm", Marker.FormatTypeEnum.LOG_MAG);

            if (TraceFormatVector[i] == TraceFormat.Phase)
               AssignTraceMkYlabel(i, "deg", Marker.FormatTypeEnum.PHASE);
         }
         // FORM CLOSE
         LoadForm.SetLblMsg(DeviceInfoHw.NameProduct, "", DeviceInfoHw.Company);

         LoadForm.Close();
      }

      //----------------------------------------------------------------
      private void btnTrace1_Click(object sender, EventArgs e)
      {
         // The trace buttons store a 1-based TraceSelected and let SetTraceControl apply it.
         TraceSelected = 1;
         SetTraceControl();

      }

      //----------------------------------------------------------------
      private void btnTrace2_Click(object sender, EventArgs e)
      {
         TraceSelected = 2;
         SetTraceControl();
      }

      //----------------------------------------------------------------
      private void btnTrace3_Click(object sender, EventArgs e)
      {
         TraceSelected = 3;
         SetTraceControl();
      }

      //----------------------------------------------------------------
      private void btnTrace4_Click(object sender, EventArgs e)
      {
         TraceSelected = 4;
         SetTraceControl();
      }

      //----------------------------------------------------------------
      private void btn6_Click(object sender, EventArgs e)
      {
         // Each soft key stores its number in SelectedButton and calls the handler with the same
         // number on whichever menu CurrentMenu holds now.
         SelectedButton = 6;
         CurrentMenu.Btn6Function(6);
      }

      //----------------------------------------------------------------
      private void btn5_Click(object sender, EventArgs e)
      {
         SelectedButton = 5;
         CurrentMenu.Btn5Function(5);
      }

      //----------------------------------------------------------------
      private void btn4_Click(object sender, EventArgs e)
      {
         SelectedButton = 4;
         CurrentMenu.Btn4Function(4);
      }

      //----------------------------------------------------------------
      private void btn3_Click(object sender, EventArgs e)
      {
         SelectedButton = 3;
         CurrentMenu.Btn3Function(3);
      }

      //----------------------------------------------------------------
      private void btn2_Click(object sender, EventArgs e)
      {
         SelectedButton = 2;
         CurrentMenu.Btn2Function(2);
      }

      //----------------------------------------------------------------
      private void btn1_Click(object sender, EventArgs e)
      {
         SelectedButton = 1;
         CurrentMenu.Btn1Function(1);
      }

      /// <summary>
      /// Samples the CPU load on every tick. iRes starts at -1, so the battery is handled only when
      /// the handle is open and ReadBatteryInfos returns 0.
      /// </summary>
      private void timer1_Tick(object sender, EventArgs e)
      {
         //Read Battery Infos and send to PC Driver
         int PercBattery = 0;
         bool BatteryEnabled = false;
         bool BatteryCharging = false;
         int iRes = -1;

         //Read CPU load
         GetCpuLoad();

         if (IsBatteryDevHandleOpened == true)
         {
            iRes = ReadBatteryInfos(ref BatteryEnabled, ref PercBattery, ref BatteryCharging, ref shutdownPC);
         }

         if (iRes == 0)
         {
            GestioneBatt(BatteryEnabled, PercBattery, BatteryCharging);
            // shutdownPC is a field filled by ReadBatteryInfos; when it is set the form closes and
            // FormClosing skips its waits.
            if (shutdownPC == true)
            {
                 FlagCloseSoftware = true;
                 Close();            
            }
         }
         
      }

      /// <summary>
      /// With Control held, the F keys repeat the ManageKeyShortcut actions and G, M, K and H
      /// confirm the edited value with factors 1000, 1, 0.001 and 0.000001; I, J and L do nothing.
      /// Without Control only Enter is handled, with factor 1.0.
      /// </summary>
      private void Form1_KeyDown(object sender, KeyEventArgs e)
      {
         if (e.Control == true)
         {
            // Letter key codes equal their uppercase character codes (Keys.G is 71, the same as
            // 'G'), which is why char cases match.
            int kV = (int)e.KeyCode;
            switch (kV)
            {
               case 'I':
                   break;
               case 'J':
                   break;
               case 'L':
                   break;
               //--------- PREVIEW NEXT MENU
               case (int)Keys.F1:
                   LoadMenuMode(0);
                   return;
               case (int)Keys.F2:
                   LoadMenuFreq(1);
                   CurrentMenu.Btn1Function(1);
                   return;
               case (int)Keys.F3:
                   LoadMenuFreq(2);
                   CurrentMenu.Btn2Function(2);
                   return;
               case (int)Keys.F4:
                   LoadMenuPower(1);
                   CurrentMenu.Btn2Function(1);
                   return;
               case (int)Keys.F5:
                   LoadMenuTrace(0);
                   return;
               case (int)Keys.F6:
                   LoadMenuUtility(0);
                   return;
               case (int)Keys.F7:
                   LoadMenuSetup(1);
                   CurrentMenu.Btn1Function(1);
                   return;
               case (int)Keys.F8:
                   LoadMenuMainMarker(0);
                   return;
               case 'G':
                   CurrentMenu.EnterFunction(1000);
                   // After confirming, a non-empty edit box gets focus with all its text selected,
                   // so the next typing replaces it.
                   if (txtParamEdit.Text != "")
                   {
                       this.ActiveControl = txtParamEdit;
                       txtParamEdit.SelectAll();
                   }
                   return;
               case 'M':
                   CurrentMenu.EnterFunction(1);
                   if (txtParamEdit.Text != "")
                   {
                       this.ActiveControl = txtParamEdit;
                       txtParamEdit.SelectAll();
                   }
                    return;
               case 'K':
                  CurrentMenu.EnterFunction(0.001);
                  if(txtParamEdit.Text != "")
                  {
                     this.ActiveControl = txtParamEdit;
                     txtParamEdit.SelectAll();
                  }
                  return;
               case 'H':
                  CurrentMenu.EnterFunction(0.000001);
                  if(txtParamEdit.Text != "")
                  {
                     this.ActiveControl = txtParamEdit;
                     txtParamEdit.SelectAll();
                  }
                  return;
            }
         }
         else
         {
            switch (e.KeyValue)
            { 
               case (int)Keys.Enter:
                  CurrentMenu.EnterFunction(1.0);
                  if (txtParamEdit.Text != "")
                  {
                     this.ActiveControl = txtParamEdit;
                     txtParamEdit.SelectAll();
                  }
                  return; 
            }
         }
      }
      

      /// <summary>
      /// Settings are saved first, while everything is still running. The knob thread is stopped
      /// before its connection is closed. StopHwManagemt is called even when hardware was not used
      /// or failed to start. Both waits are skipped when the close was caused by a battery
      /// shutdown.
      /// </summary>
      private void Form1_FormClosing(object sender, FormClosingEventArgs e)
      {
         SwSettingsSave(SettingFilePath);

         if (KnobConnected)
         {
            StopKnobThread();
            PNA4500EncoderInterface.PNA4500EncoderInterfaceClass.CloseKnobConnection();

            if(shutdownPC == false)
               Thread.Sleep(1000);
         }
         StopVnaThread();

         PNA4500DllInterface.PNA4500DllInterfaceClass.StopHwManagemt();

         timer1.Enabled = false;

         if(shutdownPC == false)
            Thread.Sleep(timer1.Interval);
      }

      /// <summary>
      /// Saves the whole primary screen as a PNG; a cancelled dialog saves nothing.
      /// </summary>
      private void PrintScreen()
      {
         System.Windows.Forms.SaveFileDialog saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
         saveFileDialog1.Filter = "png files (*.png)|*.png";
         saveFileDialog1.FileName = "capture";
         if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
         {
            // The short wait gives the closed dialog time to disappear before the screen is
            // copied.
            Thread.Sleep(150);
            Rectangle PrimaryMonitor = Screen.PrimaryScreen.Bounds;
            using (Bitmap bitmap = new Bitmap(PrimaryMonitor.Width, Screen.PrimaryScreen.Bounds.Height, PixelFormat.Format32bppArgb))
            {
               using (Graphics g = Graphics.FromImage(bitmap))
               {
                  // Copies from the primary screen's own origin, which need not be (0,0) with
                  // several monitors, into the bitmap's top left.
                  g.CopyFromScreen(Screen.PrimaryScreen.Bounds.X, Screen.PrimaryScreen.Bounds.Y, 0, 0, Screen.PrimaryScreen.Bounds.Size, CopyPixelOperation.SourceCopy);
               }
               bitmap.Save(saveFileDialog1.FileName, ImageFormat.Png);
            }
         }
      }
      

     

      #endregion


      //Report File
      private void SaveGraphics()
      {
         // Same dialog as PrintScreen, but the image comes from the plotter via GenerateGraphics
         // instead of the screen.
         System.Windows.Forms.SaveFileDialog saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
         saveFileDialog1.Filter = "png files (*.png)|*.png";
         saveFileDialog1.FileName = "graphics";
         if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
         {
            //  the file is here
            string Path = saveFileDialog1.FileName;
            Thread.Sleep(150);
            GenerateGraphics(Path);
         }
      }

      private void GenerateGraphics(string ImgPath)
      {
         // Everything changed below is saved first, because the changes apply to the on-screen
         // plotter.
         int savedBorderTop = plotter1.BorderTop;
         int savedWidth = plotter1.Width;
         int savedHeight = plotter1.Height;

         PlotterColorInfo info = BackupColorInfo(plotter1);
         //Reference markers
         bool savedRefMarkers = plotter1.DisplayRefMarkers;
         bool savedTraceLegend = plotter1.DisplayTraceLegend;
         bool savedDateTime = plotter1.DisplayDateTime;
         int savedLabelBorder = plotter1.LabelBorder;
         bool savedBorderRectangle = plotter1.DisplayBorderRectangle;

         // The new control is discarded at once: plotter refers to plotter1, so the print layout
         // and colours are applied to the visible plotter and must be undone in finally.
         EVRIVEX_FastPlotterControl plotter = new EVRIVEX_FastPlotterControl();
         plotter = plotter1;
         plotter.BorderTop = 50;
         plotter.Width = 1024;
         plotter.Height = 768;
         plotter.DisplayRefMarkers = true;
         plotter.DisplayTraceLegend = true;
         plotter.DisplayDateTime = true;
         plotter.LabelBorder = 10;
         plotter.DisplayBorderRectangle = true;

         SetPrintColors(plotter);
         try
         {
            plotter.RedrawGrid();
            plotter.Refresh();
            // The plotter is redrawn at 1024x768 with print colours, legend, date and border,
            // drawn into a bitmap and saved as PNG.
            using (Bitmap screenShot = new Bitmap(plotter.Width, plotter.Height))
            {
               plotter.DrawToBitmap(screenShot,
                                 plotter.ClientRectangle);
               screenShot.Save(ImgPath, ImageFormat.Png);
            }
         }
         catch (Exception ex)
         {
            // Errors are shown in a message box; the finally block restores size, flags and
            // colours in every case.
            MessageBox.Show(ex.Message, "GenerateGraphics", MessageBoxButtons.OK);
         }
         finally
         {
            plotter1.BorderTop = savedBorderTop;
            plotter1.Width = savedWidth;
            plotter1.Height = savedHeight;
            plotter1.DisplayRefMarkers = savedRefMarkers;
            plotter1.DisplayTraceLegend = savedTraceLegend;
            plotter1.DisplayDateTime = savedDateTime;
            plotter1.LabelBorder = savedLabelBorder;
            plotter1.DisplayBorderRectangle = savedBorderRectangle;
            RestorePlotterColor(plotter1, info);
            plotter1.RedrawGrid();
            plotter1.Refresh();
         }
      }

      private PlotterColorInfo BackupColorInfo(EVRIVEX_FastPlotterControl plotter)
      {
         // Copies twelve colours. Reference colours are read from plotter1 whatever the argument
         // is; the only caller here passes plotter1.
         PlotterColorInfo ci = new PlotterColorInfo()
         {
            BkgColor = plotter.BkgColor,
            GridColor = plotter.GridColor,
            RefLineColor = plotter.RefLineColor,
            DataDrawColor1 = plotter.DataDrawColorVector[0],
            DataDrawColor2 = plotter.DataDrawColorVector[1],
            DataDrawColor3 = plotter.DataDrawColorVector[2],
            DataDrawColor4 = plotter.DataDrawColorVector[3],
            RefDrawColor1 = plotter1.RefDrawColorVector[0],
            RefDrawColor2 = plotter1.RefDrawColorVector[1],
            RefDrawColor3 = plotter1.RefDrawColorVector[2],
            RefDrawColor4 = plotter1.RefDrawColorVector[3],
            NoteColor = plotter.NoteColor
         };

         return ci;
      }

      private void SetPrintColors(EVRIVEX_FastPlotterControl plotter)
      {
         // White background with dark text. Each reference colour is its data colour with R, G and
         // B halved by integer division, e.g. Orange (255,165,0) becomes (127,82,0) and Red
         // becomes (127,0,0).
         plotter.BkgColor = Color.White;
         plotter.GridColor = Color.Gray;
         plotter.RefLineColor = Color.Gray;
         plotter.DataDrawColorVector[0] = Color.Orange;
         plotter.DataDrawColorVector[1] = Color.Blue;
         plotter.DataDrawColorVector[2] = Color.Green;
         plotter.DataDrawColorVector[3] = Color.Red;

         plotter1.RefDrawColorVector[0] = Color.FromArgb(
                  plotter.DataDrawColorVector[0].R / 2,
                  plotter.DataDrawColorVector[0].G / 2,
                  plotter.DataDrawColorVector[0].B / 2);
         plotter1.RefDrawColorVector[1] = Color.FromArgb(
                  plotter.DataDrawColorVector[1].R / 2,
                  plotter.DataDrawColorVector[1].G / 2,
                  plotter.DataDrawColorVector[1].B / 2);
         plotter1.RefDrawColorVector[2] = Color.FromArgb(
                  plotter.DataDrawColorVector[2].R / 2,
                  plotter.DataDrawColorVector[2].G / 2,
                  plotter.DataDrawColorVector[2].B / 2); 
         plotter1.RefDrawColorVector[3] = Color.FromArgb(
                  plotter.DataDrawColorVector[3].R / 2,
                  plotter.DataDrawColorVector[3].G / 2,
                  plotter.DataDrawColorVector[3].B / 2);

         plotter.NoteColor = Color.Black;
      }

      private void RestorePlotterColor(EVRIVEX_FastPlotterControl plotter,
         PlotterColorInfo info)
      {
         // Writes back every colour stored by BackupColorInfo, so the two must keep the same set
         // of fields.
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

      private void SaveReport()
      {

         string FilePath = DeviceInfoHw.FolderPath;
         // The graph image always goes to g00.png in FolderPath, replacing the image of any
         // earlier report.
         string ImgPath = FilePath + "\\g00.png";
         GenerateGraphics(ImgPath);

         #region CREATE_REPORT_SAVE_PNG_IMG_FILE_AND_SHOW_REPORT_GRAPH_FORM

         string ReportTitle = DeviceInfoHw.NameProduct + "  Report Ver 1.00";
         string logoAppPath = System.IO.Path.GetDirectoryName(Application.ExecutablePath);
         String logoImgPath = logoAppPath + "\\logo.jpg";

         ReportParam rp = new ReportParam(ReportTitle,
            @"file:///" + logoImgPath,
                  "REPORT",
                  "",
                  DateTime.Now.ToLongDateString(),
                  @"file:///" + ImgPath,
                  (TraceStateVector[0] == TraceState.ON),
                  (TraceStateVector[1] == TraceState.ON),
                  (TraceStateVector[2] == TraceState.ON),
                  (TraceStateVector[3] == TraceState.ON),
                  GetTraceDescriptionForReport(0),
                  GetTraceDescriptionForReport(1),
                  GetTraceDescriptionForReport(2),
                  GetTraceDescriptionForReport(3));

         List<MarkerReport> MkList = GetTraceMkForReport();

         // The report viewer is shown as a modal dialog, so this call waits until it closes.
         ReportViewerForm DlgRep = new ReportViewerForm(rp, MkList, EnableOnScreenKeyboard);

         DlgRep.ShowDialog();

         #endregion
      }

      /// <summary>
      /// Builds one report row for each enabled marker of each ON trace.
      /// </summary>
      private List<MarkerReport> GetTraceMkForReport()
      {
         List<MarkerReport> ListRep = new List<MarkerReport>();

         for (int i = 0; i < TraceCount; i++)
         {
            if (TraceStateVector[i] == TraceState.ON)
            {
               for (int x = 0; x < MARKER_PER_TRACE; x++)
               {
                  Marker mk = markers[i, x];
                  if (mk.Enabled == true)
                  {
                     // Markers are numbered from 1. The frequency shows up to six decimals, so
                     // 1500.25 with unit MHz gives "1500.25MHz".
                     string MkN = string.Format("Mk{0}", (x + 1).ToString());
                     string MkH = string.Format("{0}{1}",
                        mk.AbscissaValue.ToString("##0.######"), mk.AbscissaUnit);
                     string MkD = "";
                     switch (TraceFormatVector[i])
                     {
                        case (TraceFormat.LogMag):
                           // Two decimals with an explicit sign: -3.456 gives "-3.46" and zero
                           // gives "+0.00", from the third format section. LogMag and Phase use
                           // the same format; any other format leaves the value empty.
                           MkD = string.Format("{0}{1}",
                              mk.OrdinateValue.Real.ToString("+##0.00;-##0.00;+##0.00"), mk.OrdinateUnit);
                           break;
                        case (TraceFormat.Phase):
                           MkD = string.Format("{0}{1}",
                              mk.OrdinateValue.Real.ToString("+##0.00;-##0.00;+##0.00"), mk.OrdinateUnit);
                           break;
                     }


                     // The four flags mark which of traces 1 to 4 the row belongs to.
                     ListRep.Add(new MarkerReport((i == 0), (i == 1), (i == 2), (i == 3),
                                 MkN, MkH, MkD));
                  }
               }
            }
         }
         return ListRep;
      }

      #region Knob Ducument
      /// <summary>
      /// The knob count is halved by integer division, so ±1 moves nothing and ±3 moves one step;
      /// the index is then clamped to LevelPreset. For example LevelIdx 5 with incr 5 gives 7,
      /// clamped to 5 when LevelPreset has 6 entries. Always returns 0.
      /// </summary>
      private int SetLevelIncr(int incr)
      {
         incr = incr / 2;
         int Val = LevelIdx + incr;
         if (Val < 0) Val = 0;
         if (Val > (LevelPreset.Length - 1)) Val = LevelPreset.Length - 1;
         LevelIdx = Val;

         LoadMenuPowerCb(1);

         return 0;
      }


      private void AdjustCenterSpanFrequencies()
      {
         try
         {
             // Center is the midpoint and span the width: start 100 and stop 300 give center 200
             // and span 200. Any exception sets both to 0.
             CenterFrequency.UiVal = (StopFrequency.UiVal + StartFrequency.UiVal) / 2.0;
             FrequencySpan.UiVal = (StopFrequency.UiVal - StartFrequency.UiVal);
         }
         catch (Exception)
         {
            CenterFrequency.UiVal = 0;
            FrequencySpan.UiVal = 0;
         }
      }

      private void SetFrequenciesDefaultValue()
      {
         StartFrequency.UiVal = StartFrequencyDefault;
         StopFrequency.UiVal = StopFrequencyDefault;
         CenterFrequency.UiVal = CenterFrequencyDefault;
         FrequencySpan.UiVal = FrequencySpanDefault;
      }

      /// <summary>
      /// Keeps start below stop by freqOffset, then clamps it to MinFreq..MaxFreq; for example stop
      /// 200 and start 250 give 200 - freqOffset.
      /// </summary>
      private void CheckStartFrequency()
      {
         if (StartFrequency.UiVal >= StopFrequency.UiVal)
            StartFrequency.UiVal = StopFrequency.UiVal - freqOffset;

         if (StartFrequency.UiVal > MaxFreq)
            StartFrequency.UiVal = MaxFreq;

         if (StartFrequency.UiVal < MinFreq)
            StartFrequency.UiVal = MinFreq;
      }

      /// <summary>
      /// Same as CheckStartFrequency with the roles reversed: stop is pushed above start by
      /// freqOffset and then clamped.
      /// </summary>
      private void CheckStopFrequency()
      {
         if (StopFrequency.UiVal <= StartFrequency.UiVal)
            StopFrequency.UiVal = StartFrequency.UiVal + freqOffset;

         if (StopFrequency.UiVal > MaxFreq)
            StopFrequency.UiVal = MaxFreq;

         if (StopFrequency.UiVal < MinFreq)
            StopFrequency.UiVal = MinFreq;
      }

      /// <summary>
      /// First keeps center strictly inside the band by freqOffset, then shrinks span so both edges
      /// fit. Say MinFreq is 10: center 50 with span 100 has a low edge of 0, so span becomes
      /// (50-10)*2 = 80.
      /// </summary>
      private void CheckCenterFrequency()
      {
         if (CenterFrequency.UiVal <= MinFreq)
         {
            CenterFrequency.UiVal = MinFreq + freqOffset;
            FrequencySpan.UiVal = (CenterFrequency.UiVal - MinFreq) * 2.0;
         }

         if (CenterFrequency.UiVal >= MaxFreq)
         {
            CenterFrequency.UiVal = MaxFreq - freqOffset;
            FrequencySpan.UiVal = (MaxFreq - CenterFrequency.UiVal) * 2.0;
         }

         if ((CenterFrequency.UiVal - FrequencySpan.UiVal / 2.0) < MinFreq)
            FrequencySpan.UiVal = (CenterFrequency.UiVal - MinFreq) * 2.0;

         if ((CenterFrequency.UiVal + FrequencySpan.UiVal / 2.0) > MaxFreq)
            FrequencySpan.UiVal = (MaxFreq - CenterFrequency.UiVal) * 2.0;

      }

      /// <summary>
      /// Center stays fixed; only the span shrinks when an edge would leave MinFreq..MaxFreq.
      /// </summary>
      private void CheckSpanFrequency()
      {
         if ((CenterFrequency.UiVal - FrequencySpan.UiVal / 2.0) < MinFreq)
            FrequencySpan.UiVal = (CenterFrequency.UiVal - MinFreq) * 2.0;

         if ((CenterFrequency.UiVal + FrequencySpan.UiVal / 2.0) > MaxFreq)
            FrequencySpan.UiVal = (MaxFreq - CenterFrequency.UiVal) * 2.0;
      }

      /// <summary>
      /// Applies a knob step to start, checks it, then derives center and span from start and stop
      /// and sets FreqMode 0. It updates marker indexes, the plot and menu item 1, and raises
      /// SendSweepTableFlag. Always returns 0.
      /// </summary>
      private int SetFreqStartIncr(IncrDirection IncrDir, double IncrCount)
      {
         StartFrequency.Incr(IncrDir, IncrCount);
         
         CheckStartFrequency();
         CenterFrequency.UiVal = (StopFrequency.UiVal + StartFrequency.UiVal) / 2.0;
         FrequencySpan.UiVal = (StopFrequency.UiVal - StartFrequency.UiVal);
         FreqMode = 0;
         UpdateMkFreqIdx();
         InitPlotCb();
         LoadMenuFreqCb(1);
         SendSweepTableFlag = true;
         ChkActiveMkFreq();

         return 0;
      }
      private int SetFreqStopIncr(IncrDirection IncrDir, double IncrCount)
      {
         // Same sequence as SetFreqStartIncr for stop, refreshing menu item 2.
         StopFrequency.Incr(IncrDir, IncrCount);

         CheckStopFrequency();
         CenterFrequency.UiVal = (StopFrequency.UiVal + StartFrequency.UiVal) / 2.0;
         FrequencySpan.UiVal = (StopFrequency.UiVal - StartFrequency.UiVal);
         FreqMode = 0;
         UpdateMkFreqIdx();
         InitPlotCb();
         LoadMenuFreqCb(2);
         SendSweepTableFlag = true;
         ChkActiveMkFreq();

         return 0;
      }

      /// <summary>
      /// After the check, start and stop are derived from center and span and FreqMode becomes 1;
      /// center 200 with span 100 gives 150 and 250.
      /// </summary>
      private int SetCenterFreqIncr(IncrDirection IncrDir, double IncrCount)
      {
         CenterFrequency.Incr(IncrDir, IncrCount);

         CheckCenterFrequency();
         StartFrequency.UiVal = CenterFrequency.UiVal - FrequencySpan.UiVal / 2;
         StopFrequency.UiVal = CenterFrequency.UiVal + FrequencySpan.UiVal / 2;
         
         FreqMode = 1;
         UpdateMkFreqIdx();
         InitPlotCb();
         LoadMenuFreqCb(3);
         SendSweepTableFlag = true;
         ChkActiveMkFreq();

         return 0;
      }

      private int SetFreqSpanIncr(IncrDirection IncrDir, double IncrCount)
      {
         // Same sequence as SetCenterFreqIncr with the span as the edited value; menu item 4 is
         // refreshed.
         FrequencySpan.Incr(IncrDir, IncrCount);

         CheckSpanFrequency();
         StartFrequency.UiVal = CenterFrequency.UiVal - FrequencySpan.UiVal / 2;
         StopFrequency.UiVal = CenterFrequency.UiVal + FrequencySpan.UiVal / 2;
         
         FreqMode = 1;
         UpdateMkFreqIdx();
         InitPlotCb();
         LoadMenuFreqCb(4);
         SendSweepTableFlag = true;
         ChkActiveMkFreq();

         return 0;
      }

      #endregion
   }
}
