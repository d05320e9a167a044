/*
 * Sends commands to the network analyser through PNA4500DllInterfaceClass.DecodeCmdVNALib and
 * rebuilds the plot and soft-button menus of the DTF form. Each command packs its arguments into a
 * byte buffer, and the library reads that buffer and writes its reply back into it by ref, setting
 * BufferSize. Command methods return 0 on success and -1 when the library returns a negative code;
 * most skip the library call when UseHW is false. The callback wrappers move work onto the UI
 * thread through Invoke. InitPlot and InitPlotFromFile copy frequency, trace and scale settings
 * into plotter1 and then redraw it, while the menu helpers set button text, images and font style.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using VECTOR.Properties;
using System.Drawing;
using System.Reflection;
using System.Resources;
using System.Text;

using System.Xml.Serialization;

using System.Drawing.Printing;
using System.Media;


using FTD2XX_NET;

using System.Security;
using System.Reflection.Emit;
using System.Security.Cryptography;
using System.Numerics;
using PNA4500DllInterface;

namespace VECTOR
{
    public partial class DTFForm : System.Windows.Forms.Form
    {
        // %%%%%%%%%%%%%%%%%%%%%% VNA CMDs %%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%



        private int CmdResetStatus(int Mask)
        {
            // Mask is sent as its four BitConverter bytes, in the machine's byte order. Any reply
            // is ignored. Without hardware nothing is sent and 0 is returned.
            int Ret = 0;
            byte[] Buff = BitConverter.GetBytes(Mask);
            int BufferSize = 0;

            if (UseHW)
            {
                if (PNA4500DllInterfaceClass.DecodeCmdVNALib(CMD_RESET_FLG_CAL_TERM, ref Buff, ref BufferSize) < 0)
                {
                    Ret = -1;
                }
            }

            return Ret;
        }


        /// <summary>
        /// The packet is one flag byte followed by the serialized directory name. Bit 0 is set for
        /// S11 and bit 1 for S21, so S21 gives flag 2. Any other measurement leaves the flag at 0
        /// and is still sent.
        /// </summary>
        private int CmdSavePresetCalib(TraceMeas meas, string PresetCalDir)
        {
            int Ret = 0;
            byte[] PacketDirName = SerializeString(PresetCalDir);

            byte[] Buff = new byte[1 + PacketDirName.Length];

            int nextCell = 0;
            Buff[nextCell] = 0;
            if (meas == TraceMeas.S11)
            {
                Buff[0] |= 1;
            }
            if (meas == TraceMeas.S21)
            {
                Buff[0] |= 2;
            }
            nextCell++;

            // The name starts at offset 1, after the flag byte, so the buffer is exactly 1 + the
            // serialized length.
            Array.Copy(PacketDirName, 0, Buff, nextCell, PacketDirName.Length);

            if (UseHW)
            {
                int BufferSize = 0;
                if (PNA4500DllInterfaceClass.DecodeCmdVNALib(CMD_SAVE_PRES_CALIB, ref Buff, ref BufferSize) < 0)
                {
                    Ret = -1;
                }
            }

            return Ret;
        }


        /// <summary>
        /// Uses the same packet layout as CmdSavePresetCalib and differs only in the command code,
        /// so the two layouts must be changed together.
        /// </summary>
        private int CmdLoadPresetCalib(TraceMeas meas, string PresetCalDir)
        {
            int Ret = 0;
            byte[] PacketDirName = SerializeString(PresetCalDir);

            byte[] Buff = new byte[1 + PacketDirName.Length];

            int nextCell = 0;
            Buff[nextCell] = 0;
            if (meas == TraceMeas.S11)
            {
                Buff[0] |= 1;
            }
            if (meas == TraceMeas.S21)
            {
                Buff[0] |= 2;
            }
            nextCell++;

            Array.Copy(PacketDirName, 0, Buff, nextCell, PacketDirName.Length);

            if (UseHW)
            {
                int BufferSize = 0;
                if (PNA4500DllInterfaceClass.DecodeCmdVNALib(CMD_LOAD_PRES_CALIB, ref Buff, ref BufferSize) < 0)
                {
                    Ret = -1;
                }
            }

            return Ret;
        }


        /// <summary>
        /// Sends the BitConverter bytes of the selected filter-bandwidth preset and reads the first
        /// four reply bytes as a uint. Unlike most commands, this one calls the library even when
        /// UseHW is false. An exception inside the try resets MinMeasTime to 0 and leaves Ret at 0.
        /// </summary>
        private int CmdGetMinMeasTime(int BwPresetIdx, out uint MinMeasTime)
        {
            int Ret = 0;
            // BwPresetIdx must be a valid index into FilterBwPreset. This line is outside the try,
            // so a bad index throws to the caller.
            byte[] Buff = BitConverter.GetBytes(FilterBwPreset[BwPresetIdx]);
            int BufferSize = 0;

            MinMeasTime = 0;


            try
            {

                if (PNA4500DllInterfaceClass.DecodeCmdVNALib(CMD_GET_MIN_MEAS_TIME, ref Buff, ref BufferSize) < 0)
                {
                    Ret = -1;
                }
                else
                {
                    MinMeasTime = BitConverter.ToUInt32(Buff, 0);
                }
            }
            catch (Exception e)
            {
                MinMeasTime = 0;
                if (UseHW)
                {
                    // The error dialog appears only with hardware attached. It shows the preset
                    // index and the reply size the library reported.
                    System.Windows.Forms.MessageBox.Show("CmdGetMinMeasTime:" + BwPresetIdx + ";DataSize:" + BufferSize + ";\n" + e.Message);
                }
            }


            return Ret;
        }

        /// <summary>
        /// Builds a 9-byte packet. Byte 0 is the calibration type, bytes 1–4 the first four bytes
        /// of Frequency, bytes 5–6 the first two of DDS and bytes 7–8 the first two of DAC, each
        /// taken from its BitConverter encoding.
        /// </summary>
        private int CmdSetFreqAndLevel(AlcCalibrationPoint CalPoint)
        {
            int Ret = 0;
            int nextCell = 0;
            byte[] Buff = new byte[9];

            // The cast to byte keeps only the low 8 bits of the calibration type.
            Buff[nextCell] = (byte)CalPoint.CalibrationType;
            nextCell += 1;
            Array.Copy(BitConverter.GetBytes(CalPoint.Frequency), 0, Buff, nextCell, 4); nextCell += 4;
            Array.Copy(BitConverter.GetBytes(CalPoint.DDS), 0, Buff, nextCell, 2); nextCell += 2;
            Array.Copy(BitConverter.GetBytes(CalPoint.DAC), 0, Buff, nextCell, 2);


            if (UseHW)
            {
                int BufferSize = 0;
                if (PNA4500DllInterfaceClass.DecodeCmdVNALib(CMD_SET_FREQ_AND_LEVEL, ref Buff, ref BufferSize) < 0)
                {
                    Ret = -1;
                }
            }
            return Ret;
        }




        /// <summary>
        /// CalibDiscFrequencies is emptied first, so without hardware or on a library failure the
        /// caller sees an empty array. The reply holds an int32 count followed by that many uint64
        /// frequencies. With a count of 2, bytes 0–3 hold the count, 4–11 the first frequency and
        /// 12–19 the second.
        /// </summary>
        private int CmdGetCalibDiscFreq()
        {
            int Ret = 0;
            byte[] Buff = new byte[0];
            int BufferSize = 0;
            int DataPos = 0;
            CalibDiscFrequencies = new uint[0];

            if (UseHW)
            {
                try
                {
                    if (PNA4500DllInterfaceClass.DecodeCmdVNALib(VNA_CMD_GET_CALIB_DISC_FREQ, ref Buff, ref BufferSize) < 0)
                    {
                        Ret = -1;
                    }
                    else
                    {
                        int size = BitConverter.ToInt32(Buff, DataPos);
                        DataPos += 4;
                        CalibDiscFrequencies = new uint[size];
                        for (int i = 0; i < size; i++)
                        {
                            ulong freq64 = BitConverter.ToUInt64(Buff, DataPos);
                            DataPos += 8;
                            // Each 64-bit frequency is narrowed to uint. A value above
                            // uint.MaxValue throws OverflowException, which the empty catch
                            // absorbs. The entries from that one on then stay 0, and Ret is still
                            // 0.
                            CalibDiscFrequencies[i] = Convert.ToUInt32(freq64);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }


            return Ret;
        }



        /// <summary>
        /// The reply holds two int32 values: the output power at 0 dB attenuation (P0) and the
        /// maximum attenuation (Amax). These set the UI limits: attenuation can go up to Amax, and
        /// power ranges from P0 − Amax to P0. For example, P0 = 10 and Amax = 60 give a power range
        /// of −50 to 10.
        /// </summary>
        private int CmdGetOutputPowerParam()
        {
            int Ret = 0;
            byte[] Buff = new byte[0];
            int BufferSize = 0;

            int DataPos = 0;

            if (UseHW)
            {
                try
                {


                    if (PNA4500DllInterfaceClass.DecodeCmdVNALib(VNA_CMD_GET_OUTPUT_LEVEL_PARAM, ref Buff, ref BufferSize) < 0)
                    {
                        Ret = -1;
                    }
                    else
                    {
                        OutputPowerAtAttenuation0dB = BitConverter.ToInt32(Buff, DataPos);
                        DataPos += 4;
                        MaxOutputPowerAttenuation = BitConverter.ToInt32(Buff, DataPos);
                        DataPos += 4;

                        OutputPowerAttenuation.MaxVal = MaxOutputPowerAttenuation;
                        OutputPower.MaxVal = OutputPowerAtAttenuation0dB;
                        OutputPower.MinVal = OutputPowerAtAttenuation0dB - MaxOutputPowerAttenuation;

                        // Each UiVal is read and written back unchanged so that its setter runs
                        // again under the new MinVal/MaxVal.
                        int val = OutputPowerAttenuation.UiVal;
                        OutputPowerAttenuation.UiVal = val;
                        val = OutputPower.UiVal;
                        OutputPower.UiVal = val;
                    }
                }
                catch (Exception)
                {
                }
            }
            return Ret;
        }

        // DEVINFO
        private int CmdGetDeviceInfoHw(ref DeviceInfoHwClass device)
        {
            // Has no UseHW check and no try, and returns the library code directly. Any non-zero
            // code, not only a negative one, skips parsing. On 0, the result comes from
            // device.InitializeDeviceInfoHw, given the reply buffer and its reported size.
            int Ret = 0;
            byte[] Buff = new byte[0];
            int BufferSize = 0;

            Ret = PNA4500DllInterfaceClass.DecodeCmdVNALib(PNA4500DllInterfaceClass.VNA_CMD_GET_DEVICE_INFO_HW, ref Buff, ref BufferSize);
            if (Ret == 0)
            {
                Ret = device.InitializeDeviceInfoHw(Buff, BufferSize);
            }
            return Ret;
        }








        /// <summary>
        /// When called off the UI thread, this rebuilds itself as a PlotDel and runs synchronously
        /// on the UI thread through Invoke. Invoke rethrows exceptions raised inside the delegate,
        /// and the empty catch discards both those and Invoke's own.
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
                catch (Exception)
                {}
            }
            else
            {
                plotter1.Refresh();
            }
        }


            /// <summary>
            /// btn1.InvokeRequired stands in for the form's UI thread. When true, the method
            /// re-enters itself through Invoke with the same val and then calls LoadMenuDtf on the
            /// UI thread. Exceptions are discarded, so a failed menu load is silent.
            /// </summary>
            private void LoadMenuDtfCb(int val)
        {
            if (btn1.InvokeRequired)
            {
                ReloadMenuDel d = new ReloadMenuDel(LoadMenuDtfCb);
                try
                {
                    this.Invoke(d, new object[] { val });
                }
                catch (Exception)
                { }
            }
            else
            {
                LoadMenuDtf(val);
            }
        }



        /// <summary>
        /// Follows the same marshal-and-retry pattern as LoadMenuDtfCb and ends in
        /// LoadMenuDielectric(val) on the UI thread.
        /// </summary>
        private void LoadMenuDielectricCb(int val)
        {
            if (btn1.InvokeRequired)
            {
                ReloadMenuDel d = new ReloadMenuDel(LoadMenuDielectricCb);
                try
                {
                    this.Invoke(d, new object[] { val });
                }
                catch (Exception)
                { 
                }
                
            }
            else
            {
                LoadMenuDielectric(val);
            }

        }


        /// <summary>
        /// Marshals to the UI thread the same way and then loads the setup menu page given by val.
        /// </summary>
        private void LoadMenuSetupCb(int val)
        {
            if (btn1.InvokeRequired)
            {
                ReloadMenuDel d = new ReloadMenuDel(LoadMenuSetupCb);
                try
                {
                    this.Invoke(d, new object[] { val });
                }
                catch (Exception)
                { }
            }
            else
            {
                LoadMenuSetup(val);
            }
        }

        /// <summary>
        /// Marshals to the UI thread the same way and then loads the second setup menu page given
        /// by val.
        /// </summary>
        private void LoadMenuSetup2Cb(int val)
        {
            if (btn1.InvokeRequired)
            {
                ReloadMenuDel d = new ReloadMenuDel(LoadMenuSetup2Cb);
                try
                {
                    this.Invoke(d, new object[] { val });
                }
                catch (Exception)
                { }
            }
            else
            {
                LoadMenuSetup2(val);
            }

        }

        /// <summary>
        /// Marshals to the UI thread the same way and then loads the power menu page given by val.
        /// </summary>
        private void LoadMenuPowerCb(int val)
        {
            if (btn1.InvokeRequired)
            {
                ReloadMenuDel d = new ReloadMenuDel(LoadMenuPowerCb);
                try
                {
                    this.Invoke(d, new object[] { val });
                }
                catch (Exception)
                { }
            }
            else
            {
                LoadMenuPower(val);
            }
        }



        /// <summary>
        /// Marshals to the UI thread the same way and then calls LoadMenuScale with val.
        /// </summary>
        private void LoadScaleMenuCb(int val)
        {
            if (btn1.InvokeRequired)
            {
                ReloadMenuDel d = new ReloadMenuDel(LoadScaleMenuCb);
                try
                {
                    this.Invoke(d, new object[] { val });
                }
                catch (Exception)
                { }
            }
            else
            {
                LoadMenuScale(val);
            }
        }


        /// <summary>
        /// Marshals to the UI thread the same way and then loads the CW menu page given by val.
        /// </summary>
        private void LoadMenuCwCb(int val)
        {
            if (btn1.InvokeRequired)
            {
                ReloadMenuDel d = new ReloadMenuDel(LoadMenuCwCb);
                try
                {
                    this.Invoke(d, new object[] { val });
                }
                catch (Exception)
                { }
            }
            else
            {
                LoadMenuCw(val);
            }
        }


        /// <summary>
        /// val is only passed through Invoke. On the UI thread the method shows the selected
        /// marker's frequency and then moves keyboard focus to txtParamEdit, so the next typed
        /// value goes there.
        /// </summary>
        private void LoadMkSelFreqCb(int val)
        {
            if (btn1.InvokeRequired)
            {
                ReloadMenuDel d = new ReloadMenuDel(LoadMkSelFreqCb);
                try
                {
                    this.Invoke(d, new object[] { val });
                }
                catch (Exception)
                { }
            }
            else
            {
                DisplaySelMarkerFreq();
                this.ActiveControl = this.txtParamEdit;
            }
        }
        
        /// <summary>
        /// Marshals to the UI thread the same way and then loads the single-marker menu page given
        /// by val.
        /// </summary>
        private void LoadMkMenuCb(int val)
        {
            if (btn1.InvokeRequired)
            {
                ReloadMenuDel d = new ReloadMenuDel(LoadMkMenuCb);
                try
                {
                    this.Invoke(d, new object[] { val });
                }
                catch (Exception)
                { }
            }
            else
            {
                LoadMenuSingleMarker(val);
            }
        }


        /// <summary>
        /// Uses a PlotInitDel to marshal to plotter1's thread and keeps ReInitAmplVector as the
        /// single Invoke argument.
        /// </summary>
        private void InitPlotCb(Boolean ReInitAmplVector)
        {
            if (plotter1.InvokeRequired)
            {
                PlotInitDel d = new PlotInitDel(InitPlotCb);
                try
                {
                    this.Invoke(d, new object[] { ReInitAmplVector });
                }
                catch (Exception)
                { }
            }
            else
            {
                InitPlot(ReInitAmplVector);
            }
        }


        /// <summary>
        /// Builds each element separately as (0.0, 0.0). An ArrayLength of 0 returns an empty
        /// array.
        /// </summary>
        private static BasicCplx[] CreateBasicCplxArray(int ArrayLength)
        {
            BasicCplx[] Ret = new BasicCplx[ArrayLength];
            for (int i = 0; i < ArrayLength; i++)
            {
                Ret[i] = new BasicCplx(0.0, 0.0);
            }
            return Ret;
        }

        /// <summary>
        /// Rebuilds every plotter setting from the live UI values. The frequency table must be
        /// replaced before the data arrays are sized, because their length is taken from
        /// plotter1.FrequencyVector.
        /// </summary>
        private void InitPlot(Boolean ReInitAmplVector)
        {
            // Each live re-initialisation switches DTF mode back to Auto.
            DtfMode = DTFMode.Auto;

            // DTF_AdjustFrequencies runs only after plotter1 holds the freshly generated frequency
            // table.
            plotter1.FrequencyVector = GenerateFreqTable();
            DTF_AdjustFrequencies();

            // Start and stop are scaled by freqDivisor into uint; for instance, 2500 × 1000 gives
            // 2500000. Convert.ToUInt32 rounds a double to the nearest integer, ties to even, and
            // throws OverflowException for a negative result or one above uint.MaxValue.
            plotter1.FreqStart = Convert.ToUInt32(StartFrequency.UiVal * freqDivisor);
            plotter1.FreqStop = Convert.ToUInt32(StopFrequency.UiVal * freqDivisor);

            if(ReInitAmplVector)
            {
                // Creates four zeroed data arrays, one per trace slot, each as long as the
                // frequency vector. Old measurement data is dropped.
                plotter1.YdataList = new List<BasicCplx[]>();
                plotter1.YdataList.Add(CreateBasicCplxArray(plotter1.FrequencyVector.Length));
                plotter1.YdataList.Add(CreateBasicCplxArray(plotter1.FrequencyVector.Length));
                plotter1.YdataList.Add(CreateBasicCplxArray(plotter1.FrequencyVector.Length));
                plotter1.YdataList.Add(CreateBasicCplxArray(plotter1.FrequencyVector.Length));
                
                // Reference arrays are reallocated only when the UI sweep-point count differs from
                // the hardware one; otherwise the existing YrefList is kept.
                if (SweepPointN.HwVal != SweepPointN.UiVal)
                {
                    plotter1.YrefList = new List<BasicCplx[]>();
                    plotter1.YrefList.Add(CreateBasicCplxArray(plotter1.FrequencyVector.Length));
                    plotter1.YrefList.Add(CreateBasicCplxArray(plotter1.FrequencyVector.Length));
                    plotter1.YrefList.Add(CreateBasicCplxArray(plotter1.FrequencyVector.Length));
                    plotter1.YrefList.Add(CreateBasicCplxArray(plotter1.FrequencyVector.Length));
                }
                
            }

            //########## display related#################



            int[] traceMeasIds = new int[NumOfTrace];
            // These four fixed assignments need NumOfTrace to be at least 4. Any slot past index 3
            // keeps measurement id 0.
            traceMeasIds[0] = GetTraceMeasId(TraceFormatVector[0]);
            traceMeasIds[1] = GetTraceMeasId(TraceFormatVector[1]);
            traceMeasIds[2] = GetTraceMeasId(TraceFormatVector[2]);
            traceMeasIds[3] = GetTraceMeasId(TraceFormatVector[3]);



            plotter1.RefLevel = new double[NumOfTrace];
            plotter1.PointPerDiv = new double[NumOfTrace];
            plotter1.RefPosition = new double[NumOfTrace];





            // Per-trace scale values come from tables indexed by [measurement id, trace slot].
            for (var k = 0; k < NumOfTrace; k++)
            {
                plotter1.RefLevel[k] = RefLevel[traceMeasIds[k], k].UiVal;
            }
            for (var k = 0; k < NumOfTrace; k++)
            {
                // PointPerDivIdx stores a position, not a value. For example, id 2 with stored
                // index 3 yields PointPerDivPreset[2][3].
                plotter1.PointPerDiv[k] = PointPerDivPreset[traceMeasIds[k]][PointPerDivIdx[traceMeasIds[k], k].UiVal];
            }
            for (var k = 0; k < NumOfTrace; k++)
            {
                plotter1.RefPosition[k] = RefPosition[traceMeasIds[k], k].UiVal;

            }

           // Array.Copy writes the first NumOfTrace entries into plotter1's existing arrays, so
           // those arrays must already be at least NumOfTrace long.
           Array.Copy(TraceStateVector, plotter1.TraceStatusVector, NumOfTrace);
            Array.Copy(TraceDisplayModeVector, plotter1.TraceDisplayModeVector, NumOfTrace);
            Array.Copy(TraceFormatVector, plotter1.TraceFormatVector, NumOfTrace);
            Array.Copy(TraceMeasVector, plotter1.TraceMeasVector, NumOfTrace);

            // This loop is bounded by TraceStateVector.Length, not NumOfTrace, so MeasUnitStr must
            // be at least that long.
            for (var k = 0; k < TraceStateVector.Length; k++)
            {
                plotter1.MeasUnitStr[k] = GetTraceFormatUnit(TraceFormatVector[k]);
            }


            plotter1.RedrawGrid();



            // The x axis shows distance. The start label is always 0 and the stop label is Range,
            // both formatted with STR_FMT__RANGE.
            double dStart = 0;
            plotter1.StartFreqString = string.Format(STR_FMT__RANGE, dStart.ToString(TO_STR__RANGE));
            plotter1.StopFreqString = string.Format(STR_FMT__RANGE, Range.UiVal.ToString(TO_STR__RANGE));

            
            // Meters per division is Range / DivX. For example, Range 50 with DivX 10 gives
            // "5m/div", stored in MHzPerDivString.
            double dMeterPerDiv = Range.UiVal / plotter1.DivX;
            plotter1.MHzPerDivString = string.Format("{0}m/div", dMeterPerDiv.ToString(TO_STR__RANGE));


            // Output power is derived from attenuation as P0 minus the attenuation. For example,
            // P0 = 10 with 25 dB attenuation gives −15.
            OutputPower.UiVal = OutputPowerAtAttenuation0dB - OutputPowerAttenuation.UiVal;
            plotter1.PowerString = FormatPowerLevelForPlot(OutputPower.UiVal);

            plotter1.DisplayDielectric = true;

            plotter1.dielectricString = "Dielectric: " + string.Format(STR_FMT__DIELECTRIC, Dielectric.UiVal.ToString(TO_STR__DIELECTRIC));


            plotter1.FilterBwString = FormatFilterBwt();
            plotter1.FilterBwAvgString = FormatFilterBwtAvg();


            // RedrawGrid is called a second time so the grid picks up the label, power, dielectric
            // and bandwidth strings set after the first call.
            plotter1.RedrawGrid();
            plotter1.Refresh();
        }
        /// <summary>
        /// Follows InitPlot's layout but takes frequencies and range from the loaded file values.
        /// It does not touch DtfMode, YrefList, the dielectric label or the filter-bandwidth
        /// strings, and it clears the power label.
        /// </summary>
        private void InitPlotFromFile(Boolean ReInitAmplVector)
        {
            
            plotter1.FrequencyVector = GenerateFreqTableFromFile();
            // As in InitPlot, the frequency adjustment must follow the table replacement, here
            // using the file-based variants.
            DTF_AdjustFrequenciesFromFile();

            plotter1.FreqStart = Convert.ToUInt32(StartFrequencyFromFile * freqDivisor);
            plotter1.FreqStop = Convert.ToUInt32(StopFrequencyFromFile * freqDivisor);

            if (ReInitAmplVector)
            {
                plotter1.YdataList = new List<BasicCplx[]>();
                plotter1.YdataList.Add(CreateBasicCplxArray(plotter1.FrequencyVector.Length));
                plotter1.YdataList.Add(CreateBasicCplxArray(plotter1.FrequencyVector.Length));
                plotter1.YdataList.Add(CreateBasicCplxArray(plotter1.FrequencyVector.Length));
                plotter1.YdataList.Add(CreateBasicCplxArray(plotter1.FrequencyVector.Length));

            }

            //########## display related#################



            int[] traceMeasIds = new int[NumOfTrace];
            // Needs NumOfTrace to be at least 4, like the same block in InitPlot.
            traceMeasIds[0] = GetTraceMeasId(TraceFormatVector[0]);
            traceMeasIds[1] = GetTraceMeasId(TraceFormatVector[1]);
            traceMeasIds[2] = GetTraceMeasId(TraceFormatVector[2]);
            traceMeasIds[3] = GetTraceMeasId(TraceFormatVector[3]);



            plotter1.RefLevel = new double[NumOfTrace];
            plotter1.PointPerDiv = new double[NumOfTrace];
            plotter1.RefPosition = new double[NumOfTrace];





            for (var k = 0; k < NumOfTrace; k++)
            {
                plotter1.RefLevel[k] = RefLevel[traceMeasIds[k], k].UiVal;
            }
            for (var k = 0; k < NumOfTrace; k++)
            {
                plotter1.PointPerDiv[k] = PointPerDivPreset[traceMeasIds[k]][PointPerDivIdx[traceMeasIds[k], k].UiVal];
            }
            for (var k = 0; k < NumOfTrace; k++)
            {
                plotter1.RefPosition[k] = RefPosition[traceMeasIds[k], k].UiVal;

            }

            // Copies into plotter1's existing arrays, which must hold at least NumOfTrace entries.
            Array.Copy(TraceStateVector, plotter1.TraceStatusVector, NumOfTrace);
            Array.Copy(TraceDisplayModeVector, plotter1.TraceDisplayModeVector, NumOfTrace);
            Array.Copy(TraceFormatVector, plotter1.TraceFormatVector, NumOfTrace);
            Array.Copy(TraceMeasVector, plotter1.TraceMeasVector, NumOfTrace);

            for (var k = 0; k < TraceStateVector.Length; k++)
            {
                plotter1.MeasUnitStr[k] = GetTraceFormatUnit(TraceFormatVector[k]);
            }


            plotter1.RedrawGrid();



            double dStart = 0;
            plotter1.StartFreqString = string.Format(STR_FMT__RANGE, dStart.ToString(TO_STR__RANGE));
            // Range labels come from RangeFromFile instead of the live Range. For example, 30 with
            // DivX 10 gives "3m/div".
            plotter1.StopFreqString = string.Format(STR_FMT__RANGE, RangeFromFile.UiVal.ToString(TO_STR__RANGE));


            double dMeterPerDiv = RangeFromFile.UiVal / plotter1.DivX;
            plotter1.MHzPerDivString = string.Format("{0}m/div", dMeterPerDiv.ToString(TO_STR__RANGE));


            

            // The power label is set to an empty string.
            plotter1.PowerString = "";

            plotter1.Refresh();
        }

        /// <summary>
        /// Maps a trace format to the bracketed unit label shown beside its scale. Unassigned and
        /// any format not listed give "[]".
        /// </summary>
        private string GetTraceFormatUnit(TraceFormat format)
        {
            string ret = "";
            switch (format)
            {
                case TraceFormat.Delay:
                    ret = "[s]";
                    break;
                case TraceFormat.Phase:
                    ret = "[°]";
                    break;
                case TraceFormat.LogMag:
                    ret = "[dB]";
                    break;
                case TraceFormat.SWR:
                    ret = "[SWR]";
                    break;
                case TraceFormat.Unassigned:
                    ret = "[]";
                    break;
                default:
                    ret = "[]";
                    break;
                    
            }
            return ret;
        }

        // WARNING!!!!!!!!!!! all is used here - be carefull with changing plotter1.TraceCursorEnabled
        private void SetTraceCursor(int PointIdx)
        {
            // PointIdx is a flat index over four back-to-back blocks of FreqTable.Length points,
            // in the order S11, S21, S22, S12. With 201 points, PointIdx 450 falls in the S22
            // block (402–602) at point 48. An index of 4 × 201 or more leaves Unassigned with
            // cursor 0.
            TraceMeas meastype = TraceMeas.Unassigned;
            int meascursor = 0;

            if (PointIdx < (FreqTable.Length))
            {
                meastype = TraceMeas.S11;
                meascursor = PointIdx;
            }
            else if (PointIdx >= (FreqTable.Length) && (PointIdx < (2 * FreqTable.Length)))
            {
                meastype = TraceMeas.S21;
                meascursor = PointIdx - (FreqTable.Length);
            }
            else if (PointIdx >= (2 * FreqTable.Length) && (PointIdx < (3 * FreqTable.Length)))
            {
                meastype = TraceMeas.S22;
                meascursor = PointIdx - 2 * (FreqTable.Length);
            }
            else if (PointIdx >= (3 * FreqTable.Length) && (PointIdx < (4 * FreqTable.Length)))
            {
                meastype = TraceMeas.S12;
                meascursor = PointIdx - 3 * (FreqTable.Length);
            }

            // Both cursor vectors are cleared first, so only traces whose measurement equals
            // meastype end up with an enabled cursor. All of those share the same point index.
            Array.Clear(plotter1.TraceCursorEnabledVector, 0, plotter1.TraceCursorEnabledVector.Length);
            Array.Clear(plotter1.TraceCursorIndexVector, 0, plotter1.TraceCursorIndexVector.Length);


            for (int i = 0; i < plotter1.TraceMeasVector.Length; i++)
            {
                if (plotter1.TraceMeasVector[i] == meastype)
                {
                    plotter1.TraceCursorEnabledVector[i] = true;
                    plotter1.TraceCursorIndexVector[i] = meascursor;
                }
            }
        }

        /// <summary>
        /// Resets all six buttons to plain bold. Every new font is built from btn1.Font1, so all
        /// six take btn1's family and size.
        /// </summary>
        private void ClearButtonUnderline()
        {
            btn1.Font1 = new Font(btn1.Font1, FontStyle.Bold);
            btn2.Font1 = new Font(btn1.Font1, FontStyle.Bold);
            btn3.Font1 = new Font(btn1.Font1, FontStyle.Bold);
            btn4.Font1 = new Font(btn1.Font1, FontStyle.Bold);
            btn5.Font1 = new Font(btn1.Font1, FontStyle.Bold);
            btn6.Font1 = new Font(btn1.Font1, FontStyle.Bold);
        }

        /// <summary>
        /// Case 0 re-enables all six buttons in bold black. Cases 1–6 disable only that one button
        /// and make it italic and gray. Any other value changes nothing. In case 0, buttons 3–6
        /// copy btn1's font.
        /// </summary>
        private void DimmedButton(int i)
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
            }
        }

        /// <summary>
        /// Underlines or un-underlines one button while keeping it bold, based on that button's own
        /// font. Only buttons 1–5 are handled; 6 or any other number does nothing.
        /// </summary>
        private void SetBtnUnderline(int btn, bool status)
        {
            switch (btn)
            {
                case 1:
                    if (status == true)
                    {
                        btn1.Font1 = new Font(btn1.Font1, FontStyle.Underline | FontStyle.Bold);
                    }
                    else
                    {
                        btn1.Font1 = new Font(btn1.Font1, FontStyle.Bold);
                    }
                    break;
                case 2:
                    if (status == true)
                    {
                        btn2.Font1 = new Font(btn2.Font1, FontStyle.Underline | FontStyle.Bold); ;
                    }
                    else
                    {
                        btn2.Font1 = new Font(btn2.Font1, FontStyle.Bold);
                    }

                    break;
                case 3:
                    if (status == true)
                    {
                        btn3.Font1 = new Font(btn3.Font1, FontStyle.Underline | FontStyle.Bold);
                    }
                    else
                    {
                        btn3.Font1 = new Font(btn3.Font1, FontStyle.Bold);
                    }

                    break;
                case 4:
                    if (status == true)
                    {
                        btn4.Font1 = new Font(btn4.Font1, FontStyle.Underline | FontStyle.Bold);
                    }
                    else
                    {
                        btn4.Font1 = new Font(btn4.Font1, FontStyle.Bold);
                    }

                    break;
                case 5:
                    if (status == true)
                    {
                        btn5.Font1 = new Font(btn5.Font1, FontStyle.Underline | FontStyle.Bold);
                    }
                    else
                    {
                        btn5.Font1 = new Font(btn5.Font1, FontStyle.Bold);
                    }

                    break;
            }
        }
        /// <summary>
        /// Leaves at most one button underlined: the one whose number matches, or none for a number
        /// outside 1–6. Each font is derived from btn1.Font1 after btn1 has been reassigned, but
        /// since the style is replaced, only family and size carry over.
        /// </summary>
        private void SetButtonUnderline(int buttonNumber)
        {
            btn1.Font1 = (buttonNumber == 1) ? new Font(btn1.Font1, FontStyle.Underline | FontStyle.Bold) : new Font(btn1.Font1, FontStyle.Bold);
            btn2.Font1 = (buttonNumber == 2) ? new Font(btn1.Font1, FontStyle.Underline | FontStyle.Bold) : new Font(btn1.Font1, FontStyle.Bold);
            btn3.Font1 = (buttonNumber == 3) ? new Font(btn1.Font1, FontStyle.Underline | FontStyle.Bold) : new Font(btn1.Font1, FontStyle.Bold);
            btn4.Font1 = (buttonNumber == 4) ? new Font(btn1.Font1, FontStyle.Underline | FontStyle.Bold) : new Font(btn1.Font1, FontStyle.Bold);
            btn5.Font1 = (buttonNumber == 5) ? new Font(btn1.Font1, FontStyle.Underline | FontStyle.Bold) : new Font(btn1.Font1, FontStyle.Bold);
            btn6.Font1 = (buttonNumber == 6) ? new Font(btn1.Font1, FontStyle.Underline | FontStyle.Bold) : new Font(btn1.Font1, FontStyle.Bold);
        }
        /// <summary>
        /// Opens the VECTOR.Resource1 resources of the executing assembly on each call. GetObject
        /// returns null for an unknown name, which clears the image. A resource that is not an
        /// Image makes the cast throw InvalidCastException.
        /// </summary>
        private static void SetGuiItemBackImage(Control GuiItem, string ImgResName)
        {
            ResourceManager rm = new System.Resources.ResourceManager("VECTOR.Resource1", System.Reflection.Assembly.GetExecutingAssembly());
            GuiItem.BackgroundImage = (Image)rm.GetObject(ImgResName);
        }
        /// <summary>
        /// Button texts are always overwritten from the menu. An empty image name removes the
        /// button's image. A null name is not equal to "", so it reaches GetObject, which throws
        /// ArgumentNullException.
        /// </summary>
        private void LoadMenu(Menu menu)
        {

            this.btn1.Text1 = menu.Btn1AStr;
            this.btn1.Text2 = menu.Btn1BStr;
            this.btn2.Text1 = menu.Btn2AStr;
            this.btn2.Text2 = menu.Btn2BStr;
            this.btn3.Text1 = menu.Btn3AStr;
            this.btn3.Text2 = menu.Btn3BStr;
            this.btn4.Text1 = menu.Btn4AStr;
            this.btn4.Text2 = menu.Btn4BStr;
            this.btn5.Text1 = menu.Btn5AStr;
            this.btn5.Text2 = menu.Btn5BStr;
            this.btn6.Text1 = menu.Btn6AStr;
            this.btn6.Text2 = menu.Btn6BStr;

            if (menu.Btn1ImgResName != "")
            {
                SetGuiItemBackImage(btn1, menu.Btn1ImgResName);
            }
            else
            {
                btn1.BackgroundImage = null;
            }

            if (menu.Btn2ImgResName != "")
            {
                SetGuiItemBackImage(btn2, menu.Btn2ImgResName);
            }
            else
            {
                btn2.BackgroundImage = null;
            }

            if (menu.Btn3ImgResName != "")
            {
                SetGuiItemBackImage(btn3, menu.Btn3ImgResName);
            }
            else
            {
                btn3.BackgroundImage = null;
            }

            if (menu.Btn4ImgResName != "")
            {
                SetGuiItemBackImage(btn4, menu.Btn4ImgResName);
            }
            else
            {
                btn4.BackgroundImage = null;
            }

            if (menu.Btn5ImgResName != "")
            {
                SetGuiItemBackImage(btn5, menu.Btn5ImgResName);
            }
            else
            {
                btn5.BackgroundImage = null;
            }

            if (menu.Btn6ImgResName != "")
            {
                SetGuiItemBackImage(btn6, menu.Btn6ImgResName);
            }
            else
            {
                btn6.BackgroundImage = null;
            }
        }


        /// <summary>
        /// TraceSelected is 1-based. After conversion to 0-based, even indices (traces 1 and 3) set
        /// the left-curve selection and odd ones (traces 2 and 4) set the right, leaving the other
        /// side unchanged.
        /// </summary>
        private void SetTraceControl()
        {
            this.SetTraceBtns();

            var newIdx = TraceSelected - 1;
            if (newIdx % 2 == 0)
            {
                plotter1.CurveSelectedLeftIdx = newIdx;
            }
            else
            {
                plotter1.CurveSelectedRightIdx = newIdx;
            }
            plotter1.RedrawGrid();

            // A trace that is switched off always gets trace menu page 0 and skips the
            // SelectedMenu dispatch.
            if (TraceStateVector[TraceSelected - 1] == TraceState.OFF)
            {
                LoadMenuTrace(0);
                return;
            }

            // Reloads the page for the current menu so it reflects the newly selected trace: scale
            // uses page 1, and any unlisted menu falls back to trace page 0.
            switch (SelectedMenu)
            {
                case MenuList.SCALE:
                    LoadMenuScale(1);
                    break;
                case MenuList.TRACE:
                    LoadMenuTrace(0);
                    break;
                case MenuList.MARKER_NORMAL_1:
                    LoadMenuNormalMarker_1();
                    break;
                case MenuList.MARKER_NORMAL_2:
                    LoadMenuNormalMarker_2();
                    break;
                default:
                    LoadMenuTrace(0);
                    break;
            }
        }

    }
}
