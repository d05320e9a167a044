/*
 * Builds the command buffers that drive the instrument library and keeps the plot and soft-key
 * menus in step with the form's settings. The Cmd* methods pack settings into little byte buffers
 * with BitConverter, pass them to DecodeCmdVNALib and turn a negative library result into -1.
 * GenerateFreqTable and CmdSendSweepTable derive the same frequency list from StartFrequency,
 * FrequencySpan and SweepPointN, so InitPlot's axis and the table sent to the device agree. The
 * *Cb methods let worker threads reach UI code by re-entering themselves through Invoke on the UI
 * thread. The constructor sets every parameter default, then builds the controls, then queries
 * device info, then calls LoadLogo, which reads that info.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using PNA4500DllInterface;
using PNA4500EncoderInterface;
using System.Reflection;
using System.Resources;


namespace VECTOR
{
    public partial class SAForm : Form
    {
        //the time of the update of the RX signal (future improvement)
        int UIRefreshTime = 1;
        bool SendSweepTableFlag = true; //this is used to force the sending the initial sweep table

        #region SUPPORT VARIABLES
        /// <summary>
        /// Returns one frequency in Hz per sweep point: the step is the span (in MHz) divided by
        /// the number of gaps, scaled by Mega and rounded once, then added Index times to the
        /// start. For example, a 100 MHz span over 101 points gives a 1 MHz step, so point 10 lies
        /// 10 MHz above the start. Because the step is rounded before it is multiplied, the last
        /// point can differ slightly from StopFrequency. With one point the divisor is zero, and
        /// Convert.ToUInt32 throws OverflowException on the infinite or NaN result.
        /// </summary>
        private uint[] GenerateFreqTable()
        {
            uint[] freqTable = new uint[SweepPointN.UiVal];
            uint stepHz = Convert.ToUInt32((((FrequencySpan.UiVal)) / (SweepPointN.UiVal - 1)) * Mega);
            uint startHz = Convert.ToUInt32(StartFrequency.UiVal * Mega);
            for (int Index = 0; Index < SweepPointN.UiVal; Index++)
            {
                // Index times stepHz is computed in long (int times uint), then the sum is
                // narrowed back to uint.
                freqTable[Index] = (uint)(startHz + Index * stepHz);
            }

            return freqTable;
        }

        /// <summary>
        /// Sends an 8-byte CMD_SET_MEAS packet: the first four bytes of MeasurementConfig's
        /// encoding, then the first four of TracesStatus's. It returns 0 when UseHw is false,
        /// without calling the library.
        /// </summary>
        private int CmdSendSetMeas()
        {
            int Status = 0;

            int CmdSendSetMeasLength = 8;
            byte[] cmdData = new byte[CmdSendSetMeasLength];

            // Both Update calls run first so the two words written below reflect the current menu
            // state, not the last sent state.
            UpdateMeasStatus();
            UpdateTracesStatus();

            int cmd_offset = 0;
            Array.Copy(BitConverter.GetBytes(MeasurementConfig), 0, cmdData, cmd_offset, 4);
            cmd_offset += 4;
            Array.Copy(BitConverter.GetBytes(TracesStatus), 0, cmdData, cmd_offset, 4);


            if (UseHw)
            {
                int error_status = PNA4500DllInterfaceClass.DecodeCmdVNALib(CMD_SET_MEAS, ref cmdData, ref CmdSendSetMeasLength);
                if (error_status < 0)
                    Status = -1;

            }
            return Status;
        }

        /// <summary>
        /// Sends the full sweep setup: seven 4-byte settings, a one-byte field, the point count and
        /// then one 4-byte frequency per point. It returns -1 only when the library reports a
        /// negative status, and 0 when UseHw is false.
        /// </summary>
        private int CmdSendSweepTable()
        {
            int Status = 0;

            int numSweepPoints = SweepPointN.UiVal;
            // 33 = seven 4-byte settings (28) + 1 byte + the 4-byte point count. Each point adds 4
            // bytes, and each active marker adds 4 more after the frequencies, which this method
            // leaves zero. For example, 101 points and 2 markers give 33 + 4 × 103 = 445 bytes.
            int CmdSendSweepTableLength = 33 + (4 * (numSweepPoints + ActiveMkNumber));
            byte[] cmdData = new byte[CmdSendSweepTableLength];

            UpdateMeasStatus();
            UpdateTracesStatus();

            int cmd_offset = 0;
            Array.Copy(BitConverter.GetBytes(MeasurementConfig), 0, cmdData, cmd_offset, 4);
            cmd_offset += 4;
            Array.Copy(BitConverter.GetBytes(TracesStatus), 0, cmdData, cmd_offset, 4);
            cmd_offset += 4;
            Array.Copy(BitConverter.GetBytes(SweepTime.UiVal), 0, cmdData, cmd_offset, 4);
            cmd_offset += 4;
            Array.Copy(BitConverter.GetBytes(MeasPointTime.UiVal), 0, cmdData, cmd_offset, 4);
            cmd_offset += 4;
            Array.Copy(BitConverter.GetBytes(Power), 0, cmdData, cmd_offset, 4);
            cmd_offset += 4;
            Array.Copy(BitConverter.GetBytes(RxAtten), 0, cmdData, cmd_offset, 4);
            cmd_offset += 4;
            // BwFilterIdx selects the bandwidth in Hz from FilterBwPreset, so its value must stay
            // within that array's 17 entries.
            Array.Copy(BitConverter.GetBytes(FilterBwPreset[BwFilterIdx.UiVal]), 0, cmdData, cmd_offset, 4);
            cmd_offset += 4;

            //number of sweep points (this version only sends out the measurement)
            cmdData[cmd_offset] = 34;
            cmd_offset += 1;
            // The point count follows the single byte written just above, at offset 29.
            Array.Copy(BitConverter.GetBytes(numSweepPoints), 0, cmdData, cmd_offset, 4);
            cmd_offset += 4;
            // Same step and start arithmetic as GenerateFreqTable; a change to one must be
            // mirrored in the other, or the plot axis and the hardware table drift apart.
            uint stepHz = Convert.ToUInt32((((FrequencySpan.UiVal)) / (SweepPointN.UiVal - 1)) * Mega);
            uint startHz = Convert.ToUInt32(StartFrequency.UiVal * Mega);
                for (int Index = 0; Index < SweepPointN.UiVal; Index++)
                {
                    uint freqHz = (uint)(startHz + Index * stepHz);
                    Array.Copy(BitConverter.GetBytes(freqHz), 0, cmdData, cmd_offset, 4);
                    cmd_offset += 4;
                }

            if (UseHw)
            {
                int error_status = PNA4500DllInterfaceClass.DecodeCmdVNALib(CMD_SWEEP_TABLE, ref cmdData, ref CmdSendSweepTableLength);
                if (error_status < 0)
                    Status = -1;
                  
            }
            return Status;
        }

        /// <summary>
        /// Fetches one block of sweep results and parses it: a 12-byte header of three Int32 values
        /// (device status, trace count, measurement count), then MeasCount × 2 floats. The out
        /// values change only when UseHw is true and the call succeeds; otherwise the caller's
        /// values stay as they were.
        /// </summary>
        private int CmdReadSweepData(ref int VnaStatus, ref int MeasCount, ref float[] MeasData)
        {
            int Status = 0;

            int CmdReadSweepDataLength = 1;
            byte[] DataBuffer = new byte[CmdReadSweepDataLength];

            if (UseHw)
            {
                // DataBuffer and its length are passed by ref, so the parse below relies on them
                // holding the reply once the call returns.
                if (PNA4500DllInterfaceClass.DecodeCmdVNALib(CMD_RECV_DATA, ref DataBuffer, ref CmdReadSweepDataLength) < 0)
                {
                    Status = -1;
                    //error
                }
                else
                {
                    int ptr = 0;
                    VnaStatus = BitConverter.ToInt32(DataBuffer, ptr);
                    ptr += 4;
                    int NumTraces;
                    NumTraces = BitConverter.ToInt32(DataBuffer, ptr);
                    ptr += 4;
                    MeasCount = BitConverter.ToInt32(DataBuffer, ptr);
                    ptr += 4;

                    // Two floats per measurement, so 101 measurements read 202 floats, or 808
                    // bytes after the header.
                    MeasData = new float[MeasCount * 2];
                    for (int Index = 0; Index < MeasData.Length; Index++)
                    {
                        MeasData[Index] = BitConverter.ToSingle(DataBuffer, ptr);
                        ptr += 4;
                    }
                }
            }
            return Status;
        }

        /// <summary>
        /// Sends StartCalParam as a 4-byte packet. This call is not gated by UseHw.
        /// </summary>
        private int CmdStartCalib(int StartCalParam)
        {
            int Status = 0;

            byte[] DataBuffer = BitConverter.GetBytes(StartCalParam);
            int CmdStartCalibLength = DataBuffer.Length;

            if (PNA4500DllInterfaceClass.DecodeCmdVNALib(CMD_START_CAL, ref DataBuffer, ref CmdStartCalibLength) < 0)
            {
                Status = -1;
                //error
            }

            return Status;
        }

        /// <summary>
        /// Sends CMD_RESET_FLG_CAL_TERM with an empty payload and reports only success (0) or
        /// failure (-1).
        /// </summary>
        private int CmdResetFlgCalTerm()
        {
            int Status = 0;

            byte[] DataBuffer = new byte[0];
            int CmdResetFlgCalTermLength = 0;

            if (PNA4500DllInterfaceClass.DecodeCmdVNALib(CMD_RESET_FLG_CAL_TERM, ref DataBuffer, ref CmdResetFlgCalTermLength) < 0)
            {
                Status = -1;
                //error
            }

            return Status;
        }

        /// <summary>
        /// Requests device information with an empty buffer. The library fills DataBuffer and its
        /// length by ref, and on success both are handed to InitializeDeviceInfoHw. On failure the
        /// device object keeps whatever state it already had.
        /// </summary>
        private int CmdGetDeviceInfoHw(ref DeviceInfoHwClass device)
        {
            int Status = 0;

            byte[] DataBuffer = new byte[0];
            int CmdGetDeviceInfoLength = 0;

            if (PNA4500DllInterfaceClass.DecodeCmdVNALib(VNA_CMD_GET_INFO_DEV, ref DataBuffer, ref CmdGetDeviceInfoLength) < 0)
            {
                Status = -1;
                //error
            }
            else
            {
                device.InitializeDeviceInfoHw(DataBuffer, CmdGetDeviceInfoLength);
            }

            return Status;
        }

 
        /// <summary>
        /// Repaints the plot from any thread. Off the UI thread it re-invokes itself through a
        /// PlotDel and blocks until the UI thread has run it. Any exception from Invoke is caught
        /// and ignored, so a failed marshal silently skips the repaint.
        /// </summary>
        private void RefreshPlotCb()
        {
            if (plotter1.InvokeRequired)
            {
               
                PlotDel d = new PlotDel(RefreshPlotCb);
                try
                {
                    this.Invoke(d, new object[] { });
                   
                }
                catch (Exception e)
                { }
            }
            else
            {
                plotter1.Refresh();
            }
        }

         /// <summary>
         /// Off the UI thread, it re-calls itself on the UI thread with the same val and then calls
         /// LoadMenuFreq there. btn1 is checked only to learn which thread owns the form's
         /// controls. The next five *Cb methods follow the same pattern for their own menus.
         /// </summary>
         private void LoadMenuFreqCb(int val)
        {
            if (btn1.InvokeRequired)
            {
               
                ReloadMenuDel d = new ReloadMenuDel(LoadMenuFreqCb);
                try
                {
                    this.Invoke(d, val);
                   
                }
                catch (Exception e)
                { }
            }
            else
            {
                LoadMenuFreq(val);
            }

        }

        private void LoadMenuSetupCb(int val)
        {
            if (btn1.InvokeRequired)
            {
                
                ReloadMenuDel d = new ReloadMenuDel(LoadMenuSetupCb);
                try
                {
                    this.Invoke(d, val);
                    
                }
                catch (Exception e)
                { }
            }
            else
            {
                LoadMenuSetup(val);
            }
            

        }

        private void LoadMenuSetup2Cb(int val)
        {
            if (btn1.InvokeRequired)
            {
               
                ReloadMenuDel d = new ReloadMenuDel(LoadMenuSetup2Cb);
                try
                {
                    this.Invoke(d, val);
                   
                }
                catch (Exception e)
                { }
            }
            else
            {
                LoadMenuSetup2(val);
            }
        }

        private void LoadMenuPowerCb(int val)
        {
            if (btn1.InvokeRequired)
            {
             
                ReloadMenuDel d = new ReloadMenuDel(LoadMenuPowerCb);
                try
                {
                    this.Invoke(d, val);
                   
                }
                catch (Exception e)
                { }
            }
            else
            {
                LoadMenuPower(val);
            }


        }

        private void LoadScaleMenuCb(int val)
        {
            if (btn1.InvokeRequired)
            {
             
                ReloadMenuDel d = new ReloadMenuDel(LoadScaleMenuCb);
                try
                {
                    this.Invoke(d, val);
                  
                }
                catch (Exception e)
                { }
            }
            else
            {
                LoadMenuScale(val);
            }


        }

        private void LoadMenuCwCb(int val)
        {
            if (btn1.InvokeRequired)
            {
               
                ReloadMenuDel d = new ReloadMenuDel(LoadMenuCwCb);
                try
                {
                    this.Invoke(d, val);
                  
                }
                catch (Exception e)
                { }
            }
            else
            {
                LoadMenuCw(val);
            }

            

        }

        /// <summary>
        /// Unlike the other menu callbacks, val is not used on the UI-thread path. It shows the
        /// selected marker's frequency and moves keyboard focus to txtParamEdit so the next
        /// keystrokes edit that value.
        /// </summary>
        private void LoadMkSelFreqCb(int val)
        {
            if (btn1.InvokeRequired)
            {
                
                ReloadMenuDel d = new ReloadMenuDel(LoadMkSelFreqCb);
                try
                {
                    this.Invoke(d, val);
                   
                }
                catch (Exception e)
                { }
            }
            else
            {
                DisplaySelMarkerFreq();
                this.ActiveControl = txtParamEdit;
            }
            

        }


        /// <summary>
        /// Marshals InitPlot onto the UI thread in the same way as RefreshPlotCb, with exceptions
        /// from Invoke also ignored.
        /// </summary>
        private void InitPlotCb()
        {
            if (plotter1.InvokeRequired)
            {
               
                PlotDel d = new PlotDel(InitPlotCb);
                try
                {
                    this.Invoke(d, new object[] { });
                  
                }
                catch (Exception e)
                { }
            }
            else
            {
                InitPlot();
            }
        }

        /// <summary>
        /// Returns an array whose every slot holds its own BasicCplx(0, 0), so the plot has a
        /// zeroed value at every sweep point before any data arrives.
        /// </summary>
        private static BasicCplx[] CreateBasicCplxArray(Int32 ArrayLength)
        {
            BasicCplx[] PlotArray = new BasicCplx[ArrayLength];
            for (Int32 Index = 0; Index < ArrayLength; Index++)
            {
                PlotArray[Index] = new BasicCplx(0, 0);
            }
            return PlotArray;
        }

        /// <summary>
        /// Rebuilds the plotter's state from the current settings: the frequency axis, empty data
        /// arrays, per-trace scale values, trace vectors, unit labels and the axis text. It then
        /// repaints. It must run again after the point count or frequency range changes, because
        /// the data arrays are sized from SweepPointN.
        /// </summary>
        private void InitPlot()
        {
            plotter1.FrequencyVector = GenerateFreqTable();
            plotter1.FreqStart = Convert.ToUInt32(StartFrequency.UiVal * Mega);
            plotter1.FreqStop = Convert.ToUInt32(StopFrequency.UiVal * Mega);
            // Four fresh zeroed series, one for each trace, replace any earlier data.
            plotter1.YdataList = new List<BasicCplx[]>();
            plotter1.YdataList.Add(CreateBasicCplxArray(SweepPointN.UiVal));
            plotter1.YdataList.Add(CreateBasicCplxArray(SweepPointN.UiVal));
            plotter1.YdataList.Add(CreateBasicCplxArray(SweepPointN.UiVal));
            plotter1.YdataList.Add(CreateBasicCplxArray(SweepPointN.UiVal));
            // A stored reference trace is dropped when its length no longer equals the new point
            // count. For example, a 201-point reference is cleared after switching to 101 points,
            // so it is never indexed out of range.
            for (int i = 0; i < TRACE_NUMBER; i++)
                if (plotter1.YrefList[i] != null && plotter1.YrefList[i].Length != SweepPointN.UiVal)
                    plotter1.YrefList[i] = null;

            // The row index of RefLevel, PointPerDiv and RefPosition is chosen per trace by its
            // format. In the constructor, row 0 holds the dB-bounded scales and row 1 the
            // degree-bounded ones.
            int[] IdCurve = new int[TRACE_NUMBER];
  
            IdCurve[0] = GetTraceMeasId(TraceFormatVector[0]);
            IdCurve[1] = GetTraceMeasId(TraceFormatVector[1]);
            IdCurve[2] = GetTraceMeasId(TraceFormatVector[2]);
            IdCurve[3] = GetTraceMeasId(TraceFormatVector[3]);

            plotter1.RefLevel = new double[TRACE_NUMBER];
            plotter1.PointPerDiv = new double[TRACE_NUMBER];
            plotter1.RefPosition = new double[TRACE_NUMBER];

            for (int i = 0; i < TRACE_NUMBER; i++)
            {
                plotter1.RefLevel[i] = RefLevel[IdCurve[i], i].UiVal;
            }
            for (int i = 0; i < TRACE_NUMBER; i++)
            {
                plotter1.PointPerDiv[i] = PointPerDiv[IdCurve[i], i].UiVal; ;
            }
            for (int i = 0; i < TRACE_NUMBER; i++)
            {
                plotter1.RefPosition[i] = RefPosition[IdCurve[i], i].UiVal; ;
            }

            // These copy into arrays the plotter already owns, so those arrays must already hold
            // at least TRACE_NUMBER entries.
            Array.Copy(TraceStateVector, plotter1.TraceStatusVector, TRACE_NUMBER);
            Array.Copy(TraceDisplayModeVector, plotter1.TraceDisplayModeVector, TRACE_NUMBER);
            Array.Copy(TraceFormatVector, plotter1.TraceFormatVector, TRACE_NUMBER);

            for (int Index = 0; Index < TraceStateVector.Length; Index++)
            {
                plotter1.MeasUnitStr[Index] = GetTraceFormatUnit(TraceFormatVector[Index]);
            }

            plotter1.RedrawGrid();

            // FreqMode 0 labels the axis with start and stop, and 1 with center and span. Any
            // other value leaves the previous labels. The format "##0.######" prints up to six
            // decimals with no trailing zeros, so 1.5 shows as "1.5" and 100 as "100".
            if (FreqMode == 0)
            {
                plotter1.StartFreqString = String.Format("Start {0}MHz", StartFrequency.UiVal.ToString("##0.######"));
                plotter1.StopFreqString = String.Format("Stop {0}MHz", StopFrequency.UiVal.ToString("##0.######"));
            }
            if (FreqMode == 1)
            {
                plotter1.StartFreqString = String.Format("Center {0}MHz", CenterFrequency.UiVal.ToString("##0.######"));
                plotter1.StopFreqString = String.Format("Span {0}MHz", FrequencySpan.UiVal.ToString("##0.######"));
            }

            Double MHzPerDiv;

            // For example, start 100 MHz, stop 200 MHz and a DivX of 10 give "10MHz/div".
            MHzPerDiv = (StopFrequency.UiVal - StartFrequency.UiVal) / (plotter1.DivX);
            plotter1.MHzPerDivString = string.Format("{0}MHz/div", MHzPerDiv.ToString("##0.######"));


            plotter1.Refresh();
        }

        /// <summary>
        /// Maps a trace format to the unit text shown beside its axis. Unassigned and any unlisted
        /// format both give "[]".
        /// </summary>
        private string GetTraceFormatUnit(TraceFormat format)
        {
            string outStr = "";
            switch (format)
            {
                case TraceFormat.Delay:
                    outStr = "[s]";
                    break;
                case TraceFormat.Phase:
                    outStr = "[°]";
                    break;
                case TraceFormat.LogMag:
                    outStr = "[dBm]";
                    break;
                case TraceFormat.SWR:
                    outStr = "[SWR]";
                    break;
                case TraceFormat.Unassigned:
                    outStr = "[]";
                    break;
                default:
                    outStr = "[]";
                    break;
            }
            return outStr;
        }

        /// <summary>
        /// Resets all six soft keys to plain bold, dropping any underline. Each new font is built
        /// from btn1's font, so all six take btn1's family and size.
        /// </summary>
        void ClearButtonUnderline()
        {
            btn1.Font1 = new Font(btn1.Font1, FontStyle.Bold);
            btn2.Font1 = new Font(btn1.Font1, FontStyle.Bold);
            btn3.Font1 = new Font(btn1.Font1, FontStyle.Bold);
            btn4.Font1 = new Font(btn1.Font1, FontStyle.Bold);
            btn5.Font1 = new Font(btn1.Font1, FontStyle.Bold);
            btn6.Font1 = new Font(btn1.Font1, FontStyle.Bold);
        }

        /// <summary>
        /// Case 0 re-enables all six keys in bold black. Cases 1–6 disable only the matching key
        /// and show it in gray italic. Any other value changes nothing. Font(Font, FontStyle)
        /// replaces the whole style, so italic here also removes bold.
        /// </summary>
        void DimmedButton(int i)
        {
            switch (i)
            {
                case 0:
                    btn1.Enabled = true;
                    btn1.Font1 = new Font(btn1.Font1, FontStyle.Bold);
                    btn1.ForeColor = Color.Black;
                    btn2.Enabled = true;
                    btn2.Font1 = new Font(btn2.Font1, FontStyle.Bold);
                    btn2.ForeColor = Color.Black;
                    btn3.Enabled = true;
                    btn3.Font1 = new Font(btn1.Font1, FontStyle.Bold);
                    btn3.ForeColor = Color.Black;
                    btn4.Enabled = true;
                    btn4.Font1 = new Font(btn1.Font1, FontStyle.Bold);
                    btn4.ForeColor = Color.Black;
                    btn5.Enabled = true;
                    btn5.Font1 = new Font(btn1.Font1, FontStyle.Bold);
                    btn5.ForeColor = Color.Black;
                    btn6.Enabled = true;
                    btn6.Font1 = new Font(btn1.Font1, FontStyle.Bold);
                    btn6.ForeColor = Color.Black;
                    break;

                case 1:
                    btn1.Enabled = false;
                    btn1.Font1 = new Font(btn1.Font1, FontStyle.Italic);
                    btn1.ForeColor = Color.Gray; 
                    break;
                case 2:
                    btn2.Enabled = false;
                    btn2.Font1 = new Font(btn2.Font1, FontStyle.Italic);
                    btn2.ForeColor = Color.Gray;
                    break;
                case 3:
                    btn3.Enabled = false;
                    btn3.Font1 = new Font(btn3.Font1, FontStyle.Italic);
                    btn3.ForeColor = Color.Gray;
                    break;
                case 4:
                    btn4.Enabled = false;
                    btn4.Font1 = new Font(btn4.Font1, FontStyle.Italic);
                    btn4.ForeColor = Color.Gray;
                    break;
                case 5:
                    btn5.Enabled = false;
                    btn5.Font1 = new Font(btn5.Font1, FontStyle.Italic);
                    btn5.ForeColor = Color.Gray;
                    break;
                case 6:
                    btn6.Enabled = false;
                    btn6.Font1 = new Font(btn6.Font1, FontStyle.Italic);
                    btn6.ForeColor = Color.Gray;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Underlines only the key whose number matches. A value of 0 or above 6 underlines none,
        /// which gives the same result as ClearButtonUnderline.
        /// </summary>
        void SetButtonUnderline(int buttonNumber)
        {
            btn1.Font1 = (buttonNumber == 1) ? new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
            btn2.Font1 = (buttonNumber == 2) ? new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
            btn3.Font1 = (buttonNumber == 3) ? new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
            btn4.Font1 = (buttonNumber == 4) ? new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
            btn5.Font1 = (buttonNumber == 5) ? new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
            btn6.Font1 = (buttonNumber == 6) ? new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);

        }


        /// <summary>
        /// Copies the two text lines for each of the six soft keys from the menu object. Nothing
        /// else on the keys changes, so enabled state and fonts must be set separately.
        /// </summary>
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
        }

        /// <summary>
        /// Applies a change of TraceSelected, which is 1-based, to the trace buttons, the plotter
        /// and the soft-key menu.
        /// </summary>
        private void SetTraceControl()
        {
            SetTraceBtns();
            int TracesIndex = TraceSelected - 1;

            //setting the selected trace for plotter
            if (TracesIndex % 2 == 0)
            {
                // Even indexes go to the left axis and odd ones to the right. Trace 3 (index 2)
                // goes left, and trace 4 (index 3) goes right.
                plotter1.CurveSelectedLeftIdx = TracesIndex;
            }
            else
            {
                plotter1.CurveSelectedRightIdx = TracesIndex;
            }

            plotter1.RedrawGrid();

            // An OFF trace always gets the trace menu, whatever menu was open. Otherwise the open
            // menu is reloaded for the new trace, and any other menu also falls back to the trace
            // menu.
            if (TraceStateVector[TraceSelected - 1] == TraceState.OFF)
            {
                LoadMenuTrace(0);

            }
            else if (SelectedMenu == MenuList.SCALE)
            {
                LoadMenuScale(1);
            }
            else if (SelectedMenu == MenuList.TRACE)
            {
                LoadMenuTrace(0);
            }
            else if (SelectedMenu == MenuList.MARKER_NORMAL_1)
            {
                LoadMenuNormalMarker_1();
                // The first enabled marker's index is mapped onto keys 1–4 by % 4 + 1, so index 5
                // selects key 2. 0 is passed when the trace has no enabled marker.
                if (AtLeastOneMarkerEnabled(TraceSelected - 1))
                    UpdateMarkerButtons_1(FirstEnabledMarker(TraceSelected - 1) % 4 + 1);
                else UpdateMarkerButtons_1(0);

            }
            else if (SelectedMenu == MenuList.MARKER_NORMAL_2)
            {
                LoadMenuNormalMarker_2();

                if (AtLeastOneMarkerEnabled(TraceSelected - 1))
                    UpdateMarkerButtons_2(FirstEnabledMarker(TraceSelected - 1) % 4 + 1);
                else UpdateMarkerButtons_2(0);

            }
            else LoadMenuTrace(0);

        }

        /// <summary>
        /// The selected trace's button is shown inverted, black on its trace color. The others show
        /// their trace color on DimGray. Values outside 1–4 leave every button as it was.
        /// </summary>
        private void SetTraceBtns()
        {
            switch (TraceSelected)
            {
                case 1:
                    btnTrace1.ForeColor = Color.Black;
                    btnTrace1.BackColor = Color.Yellow;
                    btnTrace2.ForeColor = Color.Aqua;
                    btnTrace2.BackColor = Color.DimGray;
                    btnTrace3.ForeColor = Color.Lime;
                    btnTrace3.BackColor = Color.DimGray;
                    btnTrace4.ForeColor = Color.Coral;
                    btnTrace4.BackColor = Color.DimGray;
                    break;

                case 2:
                    btnTrace1.ForeColor = Color.Yellow;
                    btnTrace1.BackColor = Color.DimGray;
                    btnTrace2.ForeColor = Color.Black;
                    btnTrace2.BackColor = Color.Aqua;
                    btnTrace3.ForeColor = Color.Lime;
                    btnTrace3.BackColor = Color.DimGray;
                    btnTrace4.ForeColor = Color.Coral;
                    btnTrace4.BackColor = Color.DimGray;
                    break;

                case 3:
                    btnTrace1.ForeColor = Color.Yellow;
                    btnTrace1.BackColor = Color.DimGray;
                    btnTrace2.ForeColor = Color.Aqua;
                    btnTrace2.BackColor = Color.DimGray;
                    btnTrace3.ForeColor = Color.Black;
                    btnTrace3.BackColor = Color.Lime;
                    btnTrace4.ForeColor = Color.Coral;
                    btnTrace4.BackColor = Color.DimGray;

                    break;
                case 4:
                    btnTrace1.ForeColor = Color.Yellow;
                    btnTrace1.BackColor = Color.DimGray;
                    btnTrace2.ForeColor = Color.Aqua;
                    btnTrace2.BackColor = Color.DimGray;
                    btnTrace3.ForeColor = Color.Lime;
                    btnTrace3.BackColor = Color.DimGray;
                    btnTrace4.ForeColor = Color.Black;
                    btnTrace4.BackColor = Color.Coral;
                    break;
            }

        }

        /// <summary>
        /// Returns the input cut just after its last digit, dot or comma, and whether such a
        /// character was found. For example, "12.5MHz" gives "12.5" and true, while "abc" gives ""
        /// and false. Any text before the number is kept, so "x1y" gives "x1".
        /// </summary>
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

        /// <summary>
        /// All four overloads ignore their arguments and return 0, giving a do-nothing function for
        /// each of four parameter lists.
        /// </summary>
        private int Fnull() { return 0; }
        private int Fnull(int val) { return 0; }
        private int Fnull(double val) { return 0; }
        private int Fnull(IncrDirection IncrDir, Double IncrCount) { return 0; }

        /// <summary>
        /// Chooses the logo image, window icon and picture-box layout by comparing
        /// DeviceInfoHw.Company with a fixed name, then shows the product name beside the logo. It
        /// needs DeviceInfoHw to be filled in first, which the constructor does just before calling
        /// it.
        /// </summary>
        private void LoadLogo()

        {
            var manager = new ResourceManager("VECTOR.Resource1", Assembly.GetExecutingAssembly());
            Bitmap TheImage = (Bitmap)manager.GetObject("RENSARALogo");
            Icon anIcon = (Icon)manager.GetObject("RensaRa");

            if (DeviceInfoHw.Company == "RENSARA")
            {
                TheImage = (Bitmap)manager.GetObject("RensaRaLogo");
                pictureBox2.Size = new Size(83, 23);
                pictureBox2.Location = new Point(10, 447);

                anIcon = (Icon)manager.GetObject("RensaRa");

            }
            else
            {
                TheImage = (Bitmap)manager.GetObject("logoEvrivex");
                pictureBox2.Size = new Size(35, 35);
                pictureBox2.Location = new Point(10, 433);

                anIcon = (Icon)manager.GetObject("logoeladnew");

            }
            this.Icon = anIcon;
            // The label starts 5 px right of the picture box: 10 + 83 + 5 = 98 in the first layout
            // and 10 + 35 + 5 = 50 in the second.
            label1.Location = new Point(pictureBox2.Location.X + pictureBox2.Size.Width + 5, 448);


            label1.Text = DeviceInfoHw.NameProduct;
            pictureBox2.BackgroundImage = TheImage;

        }
        #endregion

        /// <summary>
        /// The order matters: parameters and arrays first, InitializeComponent next, then the
        /// device query, and LoadLogo last, because it uses both the created controls and the
        /// returned device information.
        /// </summary>
        public SAForm()
        {
            UseHw = true;
            DeviceInfoHw = new DeviceInfoHwClass();
            NewInstrumentModeId = 2;
            IdBattery = -1;

            OskInterface = new OnScreenKeyboardInterface();

            TraceStateVector = new TraceState[TRACE_NUMBER];
            TraceMeasVector = new TraceMeas[TRACE_NUMBER];
            TraceFormatVector = new TraceFormat[TRACE_NUMBER];
            TraceDisplayModeVector = new TraceDisplayMode[TRACE_NUMBER];

            // Scale parameters form two rows per trace column: row 0 uses the dB limits and row 1
            // the degree limits. InitPlot picks the row through GetTraceMeasId.
            DoubleParameter[,] PointPerDivInit = new DoubleParameter[2, TRACE_NUMBER];
            PointPerDivInit[0, 0] = new DoubleParameter(PointPerDivDbDefault, PointPerDivDbDefault, 1, ScaleDbMax, ScaleDbMin, 10, 1);
            PointPerDivInit[0, 1] = new DoubleParameter(PointPerDivDbDefault, PointPerDivDbDefault, 1, ScaleDbMax, ScaleDbMin, 10, 1);
            PointPerDivInit[0, 2] = new DoubleParameter(PointPerDivDbDefault, PointPerDivDbDefault, 1, ScaleDbMax, ScaleDbMin, 10, 1);
            PointPerDivInit[0, 3] = new DoubleParameter(PointPerDivDbDefault, PointPerDivDbDefault, 1, ScaleDbMax, ScaleDbMin, 10, 1);
            PointPerDivInit[1, 0] = new DoubleParameter(PointPerDivDegDefault, PointPerDivDegDefault, 1, ScaleDegMax, ScaleDegMin, 10, 1);
            PointPerDivInit[1, 1] = new DoubleParameter(PointPerDivDegDefault, PointPerDivDegDefault, 1, ScaleDegMax, ScaleDegMin, 10, 1);
            PointPerDivInit[1, 2] = new DoubleParameter(PointPerDivDegDefault, PointPerDivDegDefault, 1, ScaleDegMax, ScaleDegMin, 10, 1);
            PointPerDivInit[1, 3] = new DoubleParameter(PointPerDivDegDefault, PointPerDivDegDefault, 1, ScaleDegMax, ScaleDegMin, 10, 1);

            PointPerDiv = PointPerDivInit;

            DoubleParameter[,] RefLevelInit = new DoubleParameter[2, TRACE_NUMBER];
            RefLevelInit[0, 0] = new DoubleParameter(0, 0, 1, RefLevelDbMax, RefLevelDbMin, 10, 0.1);
            RefLevelInit[0, 1] = new DoubleParameter(0, 0, 1, RefLevelDbMax, RefLevelDbMin, 10, 0.1);
            RefLevelInit[0, 2] = new DoubleParameter(0, 0, 1, RefLevelDbMax, RefLevelDbMin, 10, 0.1);
            RefLevelInit[0, 3] = new DoubleParameter(0, 0, 1, RefLevelDbMax, RefLevelDbMin, 10, 0.1);
            RefLevelInit[1, 0] = new DoubleParameter(0, 0, 1, RefLevelDbMax, RefLevelDbMin, 10, 0.1);
            RefLevelInit[1, 1] = new DoubleParameter(0, 0, 1, RefLevelDbMax, RefLevelDbMin, 10, 0.1);
            RefLevelInit[1, 2] = new DoubleParameter(0, 0, 1, RefLevelDbMax, RefLevelDbMin, 10, 0.1);
            RefLevelInit[1, 3] = new DoubleParameter(0, 0, 1, RefLevelDbMax, RefLevelDbMin, 10, 0.1);

            RefLevel = RefLevelInit;

            DoubleParameter[,] RefPositionInit = new DoubleParameter[2, TRACE_NUMBER];
            RefPositionInit[0, 0] = new DoubleParameter(5, 5, 1, 10, 1, 1, 1);
            RefPositionInit[0, 1] = new DoubleParameter(5, 5, 1, 10, 1, 1, 1);
            RefPositionInit[0, 2] = new DoubleParameter(5, 5, 1, 10, 1, 1, 1);
            RefPositionInit[0, 3] = new DoubleParameter(5, 5, 1, 10, 1, 1, 1);
            RefPositionInit[1, 0] = new DoubleParameter(5, 5, 1, 10, 1, 1, 1);
            RefPositionInit[1, 1] = new DoubleParameter(5, 5, 1, 10, 1, 1, 1);
            RefPositionInit[1, 2] = new DoubleParameter(5, 5, 1, 10, 1, 1, 1);
            RefPositionInit[1, 3] = new DoubleParameter(5, 5, 1, 10, 1, 1, 1);

            RefPosition = RefPositionInit;

            CwStopPointIdx = new UshortParameter(50, 0, 1, 1001, 0, 100, 1);

            StartFrequency = new DoubleParameter(StartFrequencyDefault, 0, 1, MaxFreq, MinFreq, 100, 1.0 / Mega);
            StopFrequency = new DoubleParameter(StopFrequencyDefault, 0, 1, MaxFreq, MinFreq, 100, 1.0 / Mega);
            CenterFrequency = new DoubleParameter(CenterFrequencyDefault, 0, 1, MaxFreq, MinFreq, 100, 1.0 / Mega);
            FrequencySpan = new DoubleParameter(FrequencySpanDefault, 0, 1, MaxFreq, MinFreq, 100, 1.0 / Mega);
            SweepTime = new IntParameter(SweepTimeDefault, SweepTimeDefault, 1, SweepTimeMax, SweepTimeMin, 100, 1);
            MeasPointTime = new IntParameter(MeasPointTimeDefault, MeasPointTimeDefault, 1, 1000000000, 1, 500000000, 1);
            SweepPointN = new IntParameter(SweepPointNDefault, SweepPointNDefault, 1, SweepPointNMax, SweepPointNMin, 101, 1);
   
            // FilterBwPreset (in Hz) and FilterBwPresetStr are parallel arrays of 17 entries that
            // share one index.
            FilterBwPreset = new int[] { 100, 200, 300, 500, 700, 1000, 1500, 2000, 3000, 5000, 7000, 10000, 20000, 50000, 75000, 100000, 150000 };
            FilterBwPresetStr = new String[] { "100Hz", "200Hz", "300Hz", "500Hz", "700Hz", "1kHz", "1.5kHz", "2kHz", "3kHz", "5kHz", "7kHz", "10kHz", "20kHz", "50kHz", "75kHz", "100kHz", "150kHz" };

            // The arguments in the positions that hold MaxFreq and MinFreq elsewhere are 16 and 0
            // here, matching the 17 bandwidth presets.
            BwFilterIdx = new IntParameter(0, 0, 1, 16, 0, 1, 1);

            markers = new Marker[TRACE_NUMBER, MARKER_PER_TRACE];

            LevelPreset = new int[] { 0, -10, -20, -30 };
            LevelPresetStr = new String[] { "0dBm", "-10dBm", "-20dBm", "-30dBm" };

            PerfCounterOk = true;

            // The fixed seed gives the same random sequence on every run.
            rnd_gen = new Random(2);

            SettingFilePath = "Settings.xml";

            IncrFreqStep = 1;
            freqOffset = 1e-6;

            InitializeComponent();


            // The result is not checked. If the query fails, LoadLogo works from whatever
            // DeviceInfoHw already held.
            CmdGetDeviceInfoHw(ref DeviceInfoHw);

            LoadLogo();

        }

        /// <summary>
        /// Starts the knob loop only when a knob is connected. RunKnobThread is set before Start,
        /// so the loop sees true on its first check.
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
        /// Clears RunKnobThread and waits 100 ms for the loop to notice. If the thread is still
        /// alive, it joins for up to another 100 ms and then aborts it.
        /// </summary>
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
    }



}
