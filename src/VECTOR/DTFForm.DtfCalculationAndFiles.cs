/*
 * Handles the distance-to-fault screen: parameter edits, conversion between distance range and
 * frequency span, loading an .s1p file and computing its DTF result, and saving screenshots, plot
 * images and traces. Parameter setters parse the edit box into Range, Dielectric or Window, clamp
 * it through the Check methods, recompute the sweep frequencies, then refresh markers, menus and
 * plot. Loading a file reads the same Touchstone-style text twice. The first read takes the
 * frequencies, which fix the point count, span and range. The second takes magnitude and phase,
 * which are packed into a byte buffer for the native library; it returns one DTF value per point.
 * DtfMode decides which frequency set is live: DTF_AdjustFrequencies acts only outside FromFile
 * mode, and DTF_AdjustFrequenciesFromFile only inside it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.Globalization;

namespace VECTOR
{
    public partial class DTFForm : Form
    {
        /// <summary>
        /// Reads the number from txtParamEdit into Range.UiVal, or into Range.IncrStep when
        /// SetIncrFlg has been toggled on by EnterRangeIncrStep. A conversion exception returns at
        /// once, skipping the clamp, the frequency recomputation and the refresh. When
        /// ExtractNumFromString finds no number, the stored values stay as they were, but the
        /// marker, plot and menu refresh below still run. The return value is 0 on every path.
        /// </summary>
        int SetRange(double coeff)
        {
            string str = "";
            double value = 0;
            if (ExtractNumFromString(txtParamEdit.Text, out str))
            {
                try
                {
                    value = Convert.ToDouble(str);
                    if (!SetIncrFlg)
                    {
                        Range.UiVal = value;
                    }
                    else
                    {
                        Range.IncrStep = value;
                    }
                }
                catch (Exception)
                {
                    return 0;
                }
                // Rounds the range to two decimals with midpoints away from zero, e.g. 12.3456
                // becomes 12.35; this runs even when only IncrStep was changed.
                Range.UiVal = Math.Round(Range.UiVal, 2, MidpointRounding.AwayFromZero);
                // The clamp must come before DTF_AdjustFrequencies, which turns the range into a
                // frequency span and may lower Range again if the stop frequency would pass 3e9.
                CheckRange();
                DTF_AdjustFrequencies();
            }
            // Marker indices are recomputed from the new frequencies before the plot is
            // reinitialised and the menu reloaded.
            UpdateMkFreqIdx();
            InitPlotCb(ReInitAmplVector: true);
            LoadMenuDtfCb(2);
            ChkActiveMkFreq();
            return 0;
        }

        /// <summary>
        /// Same flow as SetRange for the dielectric value, but the parsed number is multiplied by
        /// coeff before it is stored, e.g. 2.5 with coeff 1 stores 2.5. There is no increment-step
        /// branch. A parse failure returns 0 without any refresh.
        /// </summary>
        int SetDielectric(double coeff)
        {
            string str = "";
            double value = 0;
            if (ExtractNumFromString(txtParamEdit.Text, out str))
            {
                try
                {
                    value = Convert.ToDouble(str);
                    Dielectric.UiVal = value * coeff;
                }
                catch (Exception)
                {
                    return 0;
                }
                // Rounds to three decimals with midpoints away from zero, e.g. 1.23456 becomes
                // 1.235. A new dielectric changes the span needed for the same range, hence
                // DTF_AdjustFrequencies after the clamp.
                Dielectric.UiVal = Math.Round(Dielectric.UiVal, 3, MidpointRounding.AwayFromZero);
                CheckDielectric();
                DTF_AdjustFrequencies();
            }
            LoadMenuDtf(1);
            UpdateMkFreqIdx();
            InitPlot(ReInitAmplVector: true);
            ChkActiveMkFreq();
            return 0;
        }

        /// <summary>
        /// Sets the window type from the edit box. Convert.ToInt32 rounds to the nearest integer
        /// with halves going to even, so 2.5 gives 2 and 3.5 gives 4. While SetIncrFlg is set the
        /// window is left unchanged, yet CheckWindow and the refresh still run. The window is not
        /// an input of the span calculation, so no DTF_AdjustFrequencies call is made here.
        /// </summary>
        int SetWindow(double coeff)
        {
            string str = "";
            double value = 0;
            if (ExtractNumFromString(txtParamEdit.Text, out str))
            {
                try
                {
                    value = Convert.ToDouble(str);
                    if (!SetIncrFlg)
                    {
                        Window.UiVal = Convert.ToInt32(value);
                    }
                }
                catch (Exception)
                {
                    return 0;
                }
                CheckWindow();
            }
            LoadMenuDtf(3);
            UpdateMkFreqIdx();
            InitPlot(ReInitAmplVector: true);
            ChkActiveMkFreq();
            return 0;
        }

        /// <summary>
        /// Steps the selected parameter up by one increment. Button 6 is folded into button 1
        /// before stepping, so after this call the dielectric button is the selected one. Any other
        /// button value does nothing.
        /// </summary>
        int DtfParamUp(double coeff)
        {
            switch (SelectedButton)
            {
                case 1: //Dielectric
                case 6: //Dielectric From File
                    SelectedButton = 1;
                    SetDielectricIncr(IncrDirection.Up, 1);
                    // Selecting all the text when nothing is selected lets the next typed value
                    // replace the shown one instead of being inserted into it.
                    if (txtParamEdit.SelectionLength == 0)
                    {
                        txtParamEdit.SelectAll();
                    }
                    break;
                case 2: //Range
                    SetRangeIncr(IncrDirection.Up, 1);
                    if (txtParamEdit.SelectionLength == 0)
                    {
                        txtParamEdit.SelectAll();
                    }
                    break;
                case 3: //Window
                    SetWindowIncr(IncrDirection.Up, 1);
                    if (txtParamEdit.SelectionLength == 0)
                    {
                        txtParamEdit.SelectAll();
                    }
                    break;
                default:
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Mirror of DtfParamUp that steps down; the same folding of button 6 into button 1 and the
        /// same selection rule apply.
        /// </summary>
        int DtfParamDown(double coeff)
        {
            switch (SelectedButton)
            {
                case 1: //Dielectric
                case 6: //Dielectric From File
                    SelectedButton = 1;
                    SetDielectricIncr(IncrDirection.Down, 1);
                    if (txtParamEdit.SelectionLength == 0)
                    {
                        txtParamEdit.SelectAll();
                    }
                    break;
                case 2: //Range
                    SetRangeIncr(IncrDirection.Down, 1);
                    if (txtParamEdit.SelectionLength == 0)
                    {
                        txtParamEdit.SelectAll();
                    }
                    break;
                case 3: //Window
                    SetWindowIncr(IncrDirection.Down, 1);
                    if (txtParamEdit.SelectionLength == 0)
                    {
                        txtParamEdit.SelectAll();
                    }
                    break;
                default:
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Secondary up step. For each of buttons 1 to 4 the same call, SetDielectricIncr2, is
        /// made, whichever parameter the button stands for; other values do nothing.
        /// </summary>
        int DtfParamUp2(double coeff)
        {
            switch (SelectedButton)
            {
                case 1: //Dielectric
                case 2: //Range
                case 3: //Window
                case 4: //Meter Resolution
                    SetDielectricIncr2(IncrDirection.Up, 1);
                    if (txtParamEdit.SelectionLength == 0)
                    {
                        txtParamEdit.SelectAll();
                    }
                    break;
                default:
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Down counterpart of DtfParamUp2, with the same cases and the same single call.
        /// </summary>
        int DtfParamDown2(double coeff)
        {
            switch (SelectedButton)
            {
                case 1: //Dielectric
                case 2: //Range
                case 3: //Window
                case 4: //Meter Resolution
                    SetDielectricIncr2(IncrDirection.Down, 1);
                    if (txtParamEdit.SelectionLength == 0)
                    {
                        txtParamEdit.SelectAll();
                    }
                    break;
                default:
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Toggles SetIncrFlg only while the Range button (2) is selected. This switches SetRange
        /// between writing the range value and writing its increment step, and LoadMenuDtf(2)
        /// redraws the range menu to show the change. With any other button the flag is left as it
        /// is.
        /// </summary>
        int EnterRangeIncrStep(double val)
        {
            if (SelectedButton == 2)
            {
                SetIncrFlg = !SetIncrFlg;
                LoadMenuDtf(2);
            }
            return 0;
        }

        /// <summary>
        /// Loads an .s1p file and shows its DTF result. Returns -2 when the dialog is cancelled, -1
        /// when any step throws (the message is shown), and 0 on success. DtfMode is switched to
        /// FromFile before anything is read, so it stays FromFile even if the load then fails. In
        /// that mode DTF_AdjustFrequencies ignores later range or dielectric edits.
        /// </summary>
        int DTF_LoadFile()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.InitialDirectory = DefaultTraceDir;
            openFileDialog.Filter = "s1p files (*.s1p)|*.s1p";
            openFileDialog.FilterIndex = 1;
            openFileDialog.RestoreDirectory = true;
            try
            {
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    DtfMode = DTFMode.FromFile;
                    // LoadFrequencyS11 may ask to adopt the file's dielectric and update
                    // Dielectric.UiVal, so it must run before Dielectric.UiVal is used below. If
                    // it returns null, the freqVector.Length access throws and the catch returns
                    // -1.
                    float[] freqVector = LoadFrequencyS11(openFileDialog.FileName);
                    numberOfPointsFromFile = ((uint)freqVector.Length);
                    // The first and last file frequencies, divided by freqDivisor, give start,
                    // stop and span in display units; the point count is the number of data lines.
                    StartFrequencyFromFile = freqVector[0] / freqDivisor;
                    StopFrequencyFromFile = freqVector[freqVector.Length - 1] / freqDivisor;
                    FrequencySpanFromFile = StopFrequencyFromFile - StartFrequencyFromFile;
                    FreqTable = GenerateFreqTableFromFile();

                    double valueR = 0;
                    // The range is derived from the raw span in file units and the file's point
                    // count. For example, 201 points over a span of 1e9 give 0.5 * 200 / 1e9 =
                    // 1e-7, which is then scaled by lightSpeed and the dielectric.
                    // meterResolutionFromFile receives that range divided by 200.
                    DTF_SpanToRange(freqVector[freqVector.Length - 1] - freqVector[0], freqVector.Length, Dielectric.UiVal, out valueR, out meterResolutionFromFile);
                    RangeFromFile.UiVal = valueR;
                    CheckRangeFromFile();
                    // After the clamp, the span is recomputed from the range, and the 3e9 ceiling
                    // may cut the range back.
                    DTF_AdjustFrequenciesFromFile();
                    LoadMenuDtf(2);  //Carga de datos del menu DTF

                    // The file is read again here for magnitude and phase. A null result from
                    // DtfCalculation makes the loop below throw, and the catch reports it as -1.
                    dtfMag = DtfCalculation(Window.UiVal, openFileDialog.FileName);
                    InitPlotFromFile(true);

                    // Copies each DTF value into the real part of trace 0 after
                    // InitPlotFromFile(true) has prepared the plot; the loop relies on that trace
                    // holding at least dtfMag.Length points.
                    for (int ii = 0; ii < dtfMag.Length; ii++)
                        plotter1.YdataList[0][ii].Real = dtfMag[ii];

                    RefreshPlotCb();
                    UpdateMkFreqIdx();
                    ChkActiveMkFreq();
                }
                else
                {
                    return -2;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "LoadFile", MessageBoxButtons.OK);
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Recomputes the live sweep frequencies from Range, SweepPointN and Dielectric, and does
        /// nothing in FromFile mode. The start is fixed and the span comes from DTF_RangeToSpan. If
        /// start plus span passes 3e9, the span is cut to end exactly at 3e9 and Range is
        /// recomputed from it, so Range, span and meterResolution stay consistent. Stop and center
        /// follow from start and span.
        /// </summary>
        private void DTF_AdjustFrequencies()
        {
            if (DtfMode == DTFMode.FromFile) return;
            double span = 0;
            DTF_RangeToSpan(Range.UiVal, SweepPointN.UiVal, Dielectric.UiVal, out span, out meterResolution);
            StartFrequency.UiVal = 1; //Freq Start = 1MHz
            // The start is held in display units, so it is multiplied by freqDivisor before being
            // added to the span, which the inline comment below gives in Hz.
            double valueTemp = (StartFrequency.UiVal * freqDivisor) + span;
            double maxFrequencyAllowed = 3000000000;
            if (valueTemp > maxFrequencyAllowed)
            {
                span = maxFrequencyAllowed - (StartFrequency.UiVal * freqDivisor);
                double valueR = 0;
                DTF_SpanToRange(span, SweepPointN.UiVal, Dielectric.UiVal, out valueR, out meterResolution);
                Range.UiVal = valueR;
            }
            FrequencySpan.UiVal = span / freqDivisor; // This span is in Hz and must be displayed in MHz
            StopFrequency.UiVal = StartFrequency.UiVal + FrequencySpan.UiVal;
            CenterFrequency.UiVal = StartFrequency.UiVal + ((FrequencySpan.UiVal) / 2.0);
        }

        /// <summary>
        /// File-mode counterpart of DTF_AdjustFrequencies, acting only in FromFile mode. It keeps
        /// the start frequency read from the file instead of forcing one, and uses the file's point
        /// count and RangeFromFile. The same 3e9 ceiling applies and writes back to RangeFromFile
        /// and meterResolutionFromFile.
        /// </summary>
        private void DTF_AdjustFrequenciesFromFile()
        {
            if (DtfMode != DTFMode.FromFile) return;
            double span = 0;
            // numberOfPointsFromFile was set by DTF_LoadFile from the frequency vector length and
            // is cast to int for the point count.
            DTF_RangeToSpan(RangeFromFile.UiVal, (int)numberOfPointsFromFile, Dielectric.UiVal, out span, out meterResolutionFromFile);
            double valueTemp = (StartFrequencyFromFile * freqDivisor) + span;
            double maxFrequencyAllowed = 3000000000;

            if (valueTemp > maxFrequencyAllowed)
            {
                span = maxFrequencyAllowed - (StartFrequencyFromFile * freqDivisor);
                double valueR = 0;
                DTF_SpanToRange(span, (int)numberOfPointsFromFile, Dielectric.UiVal, out valueR, out meterResolutionFromFile);
                RangeFromFile.UiVal = valueR;
            }
            FrequencySpanFromFile = span / freqDivisor; // This span is in Hz and must be displayed in MHz
            StopFrequencyFromFile = StartFrequencyFromFile + FrequencySpanFromFile;
            CenterFrequencyFromFile = StartFrequencyFromFile + ((FrequencySpanFromFile) / 2.0);
        }

        /// <summary>
        /// Converts a frequency span into a distance range. The time extent is (npoints - 1) / (2 *
        /// freqSpan), scaled by lightSpeed and dielectric_c; resm is that range split over the
        /// npoints - 1 gaps. Example: 101 points over 5e8 give 0.5 * 100 / 5e8 = 1e-7, so range =
        /// 1e-7 * lightSpeed * dielectric_c and resm = range / 100. A freqSpan of 0 gives infinity,
        /// and npoints of 1 gives a resm of NaN, since double division does not throw.
        /// </summary>
        void DTF_SpanToRange(double freqSpan, int npoints, double dielectric_c, out double rangem, out double resm)
        {
            double valueT = 0.5 * ((npoints - 1.0) / freqSpan);
            double valueR = valueT * lightSpeed * dielectric_c;
            rangem = valueR;
            resm = valueR / (npoints - 1.0);
        }

        /// <summary>
        /// Inverse of DTF_SpanToRange: time = rangem / (lightSpeed * dielectric_c), then freqSpan =
        /// (npoints - 1) / (2 * time). Converting a span to a range and back therefore returns the
        /// same span. resm equals what DTF_SpanToRange gives for the same range.
        /// </summary>
        void DTF_RangeToSpan(double rangem, int npoints, double dielectric_c, out double freqSpan, out double resm)
        {
            double valueT = rangem / (lightSpeed * dielectric_c);
            double valueR = 0.5 * ((npoints - 1.0) / valueT);
            freqSpan = valueR;
            resm = rangem / (npoints - 1.0);
        }

        /// <summary>
        /// Runs the DTF computation in the native library and returns its result through
        /// pwrSpectrumDb, showing error dialogs only when msgBoxFlag is true. The request is a
        /// 4-byte point count, a 4-byte window type, then every amplitude and every phase as 4-byte
        /// floats, in the machine byte order BitConverter uses. The library answers in the same
        /// buffer: 8 bytes are skipped, then one 8-byte double per amplitude point follows. Returns
        /// a negative library code on failure, -1 if an exception occurs before the library call,
        /// and 0 after a full read.
        /// </summary>
        int DTF_Calculation(int winType, float[] ampDb, float[] phaseDeg, out double[] pwrSpectrumDb, bool msgBoxFlag)
        {
            int retValue = -1;

            // The output is allocated and zeroed before the try, so callers get an array of
            // ampDb.Length zeros when the call fails.
            pwrSpectrumDb = new double[ampDb.Length];
            Array.Clear(pwrSpectrumDb, 0, pwrSpectrumDb.Length);

            try
            {
                int index = 0;
                // The buffer size covers the request: 8 header bytes plus 4 bytes per float, e.g.
                // 201 amplitudes and 201 phases need 8 + 402 * 4 = 1616 bytes. The reply must fit
                // the same buffer, 8 + 201 * 8 = 1616 bytes, which matches only when both arrays
                // have the same length.
                byte[] cmdData = new byte[8 + ((ampDb.Length + phaseDeg.Length) * 4)];
                int cmdLen = 0;
                Array tempArray;

                //amplitud length
                tempArray = BitConverter.GetBytes(ampDb.Length);
                Array.Copy(tempArray, 0, cmdData, index, tempArray.Length);
                index += tempArray.Length;

                //window type
                tempArray = BitConverter.GetBytes(winType);
                Array.Copy(tempArray, 0, cmdData, index, tempArray.Length);
                index += tempArray.Length;

                //amplitud DeDb
                for (int ii = 0; ii < ampDb.Length; ii++)
                {
                    tempArray = BitConverter.GetBytes(ampDb[ii]);
                    Array.Copy(tempArray, 0, cmdData, index, tempArray.Length);
                    index += tempArray.Length;
                }
                //phase Deg
                for (int ii = 0; ii < phaseDeg.Length; ii++)
                {
                    tempArray = BitConverter.GetBytes(phaseDeg[ii]);
                    Array.Copy(tempArray, 0, cmdData, index, tempArray.Length);
                    index += tempArray.Length;
                }

                // cmdData is passed by ref and overwritten with the reply; cmdLen reports how many
                // bytes came back.
                retValue = PNA4500DllInterface.PNA4500DllInterfaceClass.DecodeCmdVNALib(VNA_CMD_DTF_CALCULATION, ref cmdData, ref cmdLen);

                if (retValue < 0)
                {
                    if (msgBoxFlag)
                        MessageBox.Show(retValue.ToString(), "DTF_Calculation", MessageBoxButtons.OK);
                    return retValue;
                }

                // The reply must fill the whole buffer; any other length is rejected before a
                // double is read.
                if (cmdLen != cmdData.Length)
                {
                    if (msgBoxFlag)
                        MessageBox.Show("Data length mismatch", "DTF_Calculation", MessageBoxButtons.OK);
                    return retValue;
                }

                index = 8;
                for (int ii = 0; ii < pwrSpectrumDb.Length; ii++)
                {
                    pwrSpectrumDb[ii] = BitConverter.ToDouble(cmdData, index);
                    index += 8;
                }

                // The read must end exactly at the buffer end, which confirms the reply held one
                // double per point and nothing more.
                if (index != cmdData.Length)
                {
                    if (msgBoxFlag)
                        MessageBox.Show("Data length mismatch", "DTF_Calculation", MessageBoxButtons.OK);
                    return retValue;
                }

                retValue = 0; //action command OK
            }
            catch (Exception ex)
            {
                if (msgBoxFlag)
                    MessageBox.Show("Exception: " + ex.Message, "DTF_Calculation", MessageBoxButtons.OK);
            }
            return retValue;
        }

        /// <summary>
        /// Reads magnitude and phase from the file and runs CmdDtfCalculation on them. Returns the
        /// DTF values, or null when the library reports an error or anything throws. A null from
        /// LoadMagAndPhaseS11 also ends here, because vectorS11.Length throws.
        /// </summary>
        private double[] DtfCalculation(int windowType, String pathFile)
        {
            int retVal = 0;
            double[] dtfMag = null;
            float[] Mag = null;
            float[] Phase = null;

            try
            {
                // The loaded vector holds all magnitudes first and then all phases, so its first
                // half goes to Mag and its second half to Phase, e.g. 6 values give Mag from
                // [0..2] and Phase from [3..5].
                float[] vectorS11 = LoadMagAndPhaseS11(pathFile);
                Mag = new float[vectorS11.Length / 2];
                Phase = new float[vectorS11.Length / 2];
                dtfMag = new double[vectorS11.Length / 2];
                Array.Copy(vectorS11, 0, Mag, 0, Mag.Length);
                Array.Copy(vectorS11, Mag.Length, Phase, 0, Phase.Length);
                Array.Clear(dtfMag, 0, dtfMag.Length);

                // The out parameter replaces the array allocated above with the one
                // CmdDtfCalculation creates.
                retVal = CmdDtfCalculation(windowType, Mag, Phase, out dtfMag);

                if (retVal < 0)
                    return null;

            }
            catch (Exception)
            {
                return null;
            }

            return dtfMag;
        }

        /// <summary>
        /// Same request packing and reply checks as DTF_Calculation, but every failure shows an
        /// error dialog with an error icon, with no flag to suppress it. The file-loading path uses
        /// this version.
        /// </summary>
        int CmdDtfCalculation(int winType, float[] ampDb, float[] phaseDeg, out double[] pwrSpectrumDb)
        {
            int retValue = -1;

            pwrSpectrumDb = new double[ampDb.Length];
            Array.Clear(pwrSpectrumDb, 0, pwrSpectrumDb.Length);

            try
            {
                int index = 0;
                byte[] cmdData = new byte[8 + ((ampDb.Length + phaseDeg.Length) * 4)];
                int cmdLen = 0;
                Array tempArray;

                //amplitud length
                tempArray = BitConverter.GetBytes(ampDb.Length);
                Array.Copy(tempArray, 0, cmdData, index, tempArray.Length);
                index += tempArray.Length;

                //window type
                tempArray = BitConverter.GetBytes(winType);
                Array.Copy(tempArray, 0, cmdData, index, tempArray.Length);
                index += tempArray.Length;

                //amplitud DeDb
                for (int ii = 0; ii < ampDb.Length; ii++)
                {
                    tempArray = BitConverter.GetBytes(ampDb[ii]);
                    Array.Copy(tempArray, 0, cmdData, index, tempArray.Length);
                    index += tempArray.Length;
                }
                //phase Deg
                for (int ii = 0; ii < phaseDeg.Length; ii++)
                {
                    tempArray = BitConverter.GetBytes(phaseDeg[ii]);
                    Array.Copy(tempArray, 0, cmdData, index, tempArray.Length);
                    index += tempArray.Length;
                }

                retValue = PNA4500DllInterface.PNA4500DllInterfaceClass.DecodeCmdVNALib(VNA_CMD_DTF_CALCULATION, ref cmdData, ref cmdLen);

                if (retValue < 0)
                {
                    MessageBox.Show("CmdDtfCalculation error: " + retValue, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return retValue;
                }

                if (cmdLen != cmdData.Length)
                {
                    MessageBox.Show("CmdDtfCalculation data length mismatch", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return retValue;
                }

                // Reply parsing matches DTF_Calculation: skip the 8-byte header, then read one
                // double per amplitude point.
                index = 8;
                for (int ii = 0; ii < pwrSpectrumDb.Length; ii++)
                {
                    pwrSpectrumDb[ii] = BitConverter.ToDouble(cmdData, index);
                    index += 8;
                }

                if (index != cmdData.Length)
                {
                    MessageBox.Show("CmdDtfCalculation data length mismatch", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return retValue;
                }

                retValue = 0; //action command OK

            }
            catch (Exception ex)
            {
                MessageBox.Show("CmdHwDtfCalculation exception: " + ex.Message, "Exception", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return retValue;
        }

        /// <summary>
        /// Turns the parsed S11 file into a float array of all magnitudes followed by all phases.
        /// LoadFileS11 returns [frequency, magnitude, phase] triples, so L parsed values yield 2L/3
        /// floats. For 3 points (9 values) the result is [m0, m1, m2, p0, p1, p2]. A null or empty
        /// parse shows a message and returns null.
        /// </summary>
        float[] LoadMagAndPhaseS11(String filePath)
        {
            double dielectric = 0;
            double[] loadVectorS11 = LoadFileS11(filePath, ref dielectric);
            float[] vectorS11 = null;

            if (loadVectorS11 == null)
            {
                MessageBox.Show("Error Loading S11 data from file");
                return null;
            }

            try
            {
                if (loadVectorS11.Length == 0)
                {
                    MessageBox.Show("Error Loading S11 data from file");
                    return null;
                }
                // The first loop copies the middle value of each triple and the second loop the
                // last value, continuing the same index so the phases follow the magnitudes.
                vectorS11 = new float[(2 * loadVectorS11.Length) / 3];
                int index = 0;
                for (int ii = 0; ii < loadVectorS11.Length; ii = ii + 3)
                {
                    vectorS11[index] = Convert.ToSingle(loadVectorS11[ii + 1]);
                    index++;
                }
                for (int ii = 0; ii < loadVectorS11.Length; ii = ii + 3)
                {
                    vectorS11[index] = Convert.ToSingle(loadVectorS11[ii + 2]);
                    index++;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception Loading magnitude and phase vectors: " + ex.Message);
                return null;
            }
            return vectorS11;
        }

        /// <summary>
        /// Returns the first value of each triple, the frequency, as a float, giving one entry per
        /// data line. It also compares the dielectric found in the file's comments with the current
        /// one and, when they differ, asks whether to adopt it. A yes updates Dielectric.UiVal,
        /// clamps it, recomputes frequencies and reloads the menu.
        /// </summary>
        float[] LoadFrequencyS11(String filePath)
        {
            double dielectric = 0;
            double[] loadVectorS11 = LoadFileS11(filePath, ref dielectric);
            float[] vectorS11 = null;
            if (loadVectorS11 == null)
            {
                MessageBox.Show("Error Loading S11 data from file");
                return null;
            }

            try
            {
                if (loadVectorS11.Length == 0)
                {
                    MessageBox.Show("Error Loading S11 data from file");
                    return null;
                }

                vectorS11 = new float[loadVectorS11.Length / 3];
                int index = 0;
                for (int ii = 0; ii < loadVectorS11.Length; ii = ii + 3)
                {
                    vectorS11[index] = Convert.ToSingle(loadVectorS11[ii]);
                    index++;
                }

                // dielectric stays 0 when the file has no dielectric comment or it fails to parse,
                // so such a file triggers the prompt unless the current value is also 0.
                if (dielectric != Dielectric.UiVal)
                {
                    String temp = "Load Dielectric " + dielectric.ToString(TO_STR__DIELECTRIC) + ". Set this value?";
                    var result = MessageBox.Show(temp, "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
                    if (result == DialogResult.Yes)
                    {
                        Dielectric.UiVal = dielectric;
                        CheckDielectric();
                        // When called from DTF_LoadFile, DtfMode is already FromFile, so this
                        // returns at once; the file path recomputes its own frequencies
                        // afterwards.
                        DTF_AdjustFrequencies();
                        ChkActiveMkFreq();
                        LoadMenuDtfCb(0);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception Loading magnitude and phase vectors: " + ex.Message);
                return null;
            }
            return vectorS11;
        }

        /// <summary>
        /// Parses an .s1p text file into a flat array with three doubles per data line, in line
        /// order. Lines whose first character is '!' are comments, those starting with '#' are the
        /// option line, and all others are data. The first pass counts data lines to size the array
        /// and picks up the dielectric comment; the second splits each data line into three
        /// numbers. A missing file returns null without a message; an exception shows a message and
        /// returns whatever was built, which may be null.
        /// </summary>
        double[] LoadFileS11(String path, ref double dielectric)
        {
            var MagAndPhase = default(double[]);
            try
            {
                List<string> lines = new List<string>();
                if (System.IO.File.Exists(path))
                {

                    using (StreamReader sr = new StreamReader(path))

                    {
                        while (sr.Peek() >= 0)
                        {
                            string line = sr.ReadLine();
                            // Blank and whitespace-only lines are dropped here, so they count
                            // neither as data nor as comments.
                            if (line.Trim().Length > 0) lines.Add(line);
                        }
                    }

                    int vectorSize = 0;
                    foreach (String line in lines)
                    {
                        // IndexOf with start 0 and count 1 tests only the first character of the
                        // line.
                        if (line.IndexOf('!', 0, 1) >= 0) //is comment line
                        {
                            if (line.StartsWith("!" + STR__DIELECTRIC))
                            {
                                try
                                {
                                    // The number is taken from character 12 onward with the
                                    // current culture; a parse or substring failure falls back to
                                    // 0.
                                    dielectric = Convert.ToDouble(line.Substring(12));
                                }
                                catch (SystemException)
                                {
                                    dielectric = 0;
                                }
                            }
                        }
                        else if (line.IndexOf('#', 0, 1) >= 0) //is parameter line
                        {
                        }
                        else //is value line
                        {
                            // Each data line reserves three slots, whatever it actually contains.
                            vectorSize++;
                        }
                    }

                    var index = 0;
                    MagAndPhase = new double[3 * vectorSize];

                    var vectorStr = "";
                    var temp = "";
                    var temp2 = 0.0;
                    var startIndex4Number = 0;
                    var cutIndex = 0;
                    foreach (String line in lines)
                    {
                        startIndex4Number = 0;
                        if (line.IndexOf('!', 0, 1) >= 0) //is comment line
                        {
                            continue;
                        }
                        else if (line.IndexOf('#', 0, 1) >= 0) //is parameter line
                        {
                            continue;
                        }
                        else //is value line
                        {
                            temp = line;
                            // Splits off up to two leading fields at the earliest double space or
                            // tab; the loop always runs twice, and what remains is the third
                            // field. Example with the format SaveTrace writes, "0001000000
                            // -1.2E+001  4.5E+001 ": the first cut gives "0001000000". The
                            // remainder " -1.2E+001  4.5E+001 " gives " -1.2E+001". That leaves "
                            // 4.5E+001 ", which NumberStyles.Float parses despite the surrounding
                            // spaces.
                            while (true)
                            {
                                int cutIndex_ = temp.IndexOf("  ");
                                int cutIndex__ = temp.IndexOf("\t");

                                if ((cutIndex_ != -1) && (cutIndex__ != -1))
                                {
                                    if (cutIndex_ < cutIndex__)
                                        cutIndex = cutIndex_;
                                    else
                                        cutIndex = cutIndex__;
                                }
                                else if ((cutIndex_ == -1) && (cutIndex__ != -1))
                                    cutIndex = cutIndex__;
                                else if ((cutIndex_ != -1) && (cutIndex__ == -1))
                                    cutIndex = cutIndex_;
                                else
                                    cutIndex = -1;

                                // When neither separator is present nothing is cut, and the
                                // remainder is carried unchanged into the next pass.
                                if (cutIndex != -1)
                                {
                                    vectorStr = temp.Substring(0, cutIndex);
                                    // A field that fails to parse leaves 0.0 in its slot, but
                                    // index still advances, so later fields keep their positions.
                                    if (Double.TryParse(vectorStr, NumberStyles.Float, CultureInfo.InvariantCulture, out temp2) == true)
                                        MagAndPhase[index] = temp2;
                                    index++;

                                    vectorStr = temp.Substring(cutIndex + 1, temp.Length - cutIndex - 1);
                                    temp = vectorStr;
                                }

                                startIndex4Number++;

                                if (startIndex4Number >= 2)
                                    break;
                            }

                            if (Double.TryParse(temp, NumberStyles.Float, CultureInfo.InvariantCulture, out temp2) == true)
                                MagAndPhase[index] = temp2;
                            index++;
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                MessageBox.Show("Exception Loading S11 data from file: " + ex.Message);
                return MagAndPhase;
            }
            return MagAndPhase;
        }

        /// <summary>
        /// Creates the print-screen, trace and report folders when missing;
        /// Directory.CreateDirectory also creates any missing parent folders, and existing folders
        /// are left as they are.
        /// </summary>
        void CheckSavesDirectory()
        {
            // Default directory for printscreen
            if (!Directory.Exists(DefaultPrintScreenDir))
            {
                Directory.CreateDirectory(DefaultPrintScreenDir);
            }
            // Default directory to save the Trace
            if (!Directory.Exists(DefaultTraceDir))
            {
                Directory.CreateDirectory(DefaultTraceDir);
            }
            // Default directory to save the Report
            if (!Directory.Exists(DefaultReportDir))
            {
                Directory.CreateDirectory(DefaultReportDir);
            }
        }

        /// <summary>
        /// Captures the primary screen to a PNG chosen in a save dialog; other monitors are not
        /// included, and nothing is captured if the dialog is cancelled.
        /// </summary>
        private void PrintScreen()
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "png files (*.png)|*.png";
            dlg.FileName = "capture"; //new file name
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                //this line added to avoid the current window in the screenshot
                Thread.Sleep(150);
                // The bitmap matches the primary screen's width and height and is filled pixel for
                // pixel from that screen's top-left corner.
                Rectangle bounds = Screen.PrimaryScreen.Bounds;
                Bitmap screenshot = new Bitmap(bounds.Width,
                                               Screen.PrimaryScreen.Bounds.Height,
                                               System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                Graphics screenshotGraphics = Graphics.FromImage(screenshot);
                screenshotGraphics.CopyFromScreen(Screen.PrimaryScreen.Bounds.X,
                                                  Screen.PrimaryScreen.Bounds.Y,
                                                  0,
                                                  0,
                                                  Screen.PrimaryScreen.Bounds.Size,
                                                  CopyPixelOperation.SourceCopy
                );
                screenshot.Save(dlg.FileName, System.Drawing.Imaging.ImageFormat.Png);
            }
        }

        /// <summary>
        /// Saves an image of the plot. The dialog opens in the last used folder if it still exists,
        /// otherwise in the default one. After saving, the chosen folder is remembered unless it is
        /// the default folder.
        /// </summary>
        private void SaveGraphics()
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "png files (*.png)|*.png";
            dlg.FileName = "graphics"; //new file name
            if (Directory.Exists(PrintScreenDir))
            {
                dlg.InitialDirectory = PrintScreenDir;
            }
            else
            {
                dlg.InitialDirectory = DefaultPrintScreenDir;
            }
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                String picturePath = dlg.FileName;
                // Pauses 150 ms after the dialog closes before rendering, as PrintScreen does.
                Thread.Sleep(150);
                GenerateGraphics(picturePath);
                String dirTemp = Path.GetDirectoryName(picturePath);
                if (dirTemp != DefaultPrintScreenDir)
                {
                    PrintScreenDir = dirTemp;
                }
            }
        }

        /// <summary>
        /// Renders the plot to a PNG with a fixed print layout. The current size, borders, display
        /// options and colours are saved first. The plot is then set to 1024 x 768 with the print
        /// palette and with legend, date, reference markers and border shown, and drawn to a
        /// bitmap. The finally block puts everything back, so the screen plot is restored even if
        /// saving fails.
        /// </summary>
        private void GenerateGraphics(String ImgPath)
        {
            int borderTop = this.plotter1.BorderTop;
            int width = this.plotter1.Width;
            int height = this.plotter1.Height;
            PlotterColorInfo ColorBackup = BackupColorInfo(this.plotter1);
            bool DisplayReferenceMarkers = this.plotter1.DisplayRefMarkers;
            bool DisplayLeyenda = this.plotter1.DisplayTraceLegend;
            bool DisplayShowDateTime = this.plotter1.DisplayDateTime;
            int borde = this.plotter1.LabelBorder;
            bool ShowBorderRectangle = this.plotter1.DisplayBorderRectangle;

            EVRIVEX_FastPlotterControl printPlotter = new EVRIVEX_FastPlotterControl();
            // printPlotter now refers to plotter1 itself, so every setting below changes the
            // on-screen control, which is why the finally block restores plotter1.
            printPlotter = this.plotter1;

            printPlotter.BorderTop = 50;
            printPlotter.Width = 1024;
            printPlotter.Height = 768;
            printPlotter.DisplayRefMarkers = true;
            printPlotter.DisplayTraceLegend = true;
            printPlotter.DisplayDateTime = true;
            printPlotter.LabelBorder = 10;
            printPlotter.DisplayBorderRectangle = true;
            SetPrintColors(printPlotter);
            // The grid and control are redrawn after the layout and colour changes, so that
            // DrawToBitmap captures the print styling.
            printPlotter.RedrawGrid();
            printPlotter.Refresh();

            try
            {
                using (Bitmap bmp = new Bitmap(printPlotter.Width, printPlotter.Height))
                {
                    printPlotter.DrawToBitmap(bmp, printPlotter.ClientRectangle);
                    bmp.Save(ImgPath, System.Drawing.Imaging.ImageFormat.Png);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "GenerateGraphics", MessageBoxButtons.OK);
            }
            finally
            {
                this.plotter1.BorderTop = borderTop;
                this.plotter1.Width = width;
                this.plotter1.Height = height;
                this.plotter1.DisplayRefMarkers = DisplayReferenceMarkers;
                this.plotter1.DisplayTraceLegend = DisplayLeyenda;
                this.plotter1.DisplayDateTime = DisplayShowDateTime;
                this.plotter1.LabelBorder = borde;
                this.plotter1.DisplayBorderRectangle = ShowBorderRectangle;
                RestorePlotterColor(this.plotter1, ColorBackup);
                this.plotter1.RedrawGrid();
                this.plotter1.Refresh();
            }
        }

        /// <summary>
        /// Copies the background, grid, reference-line and note colours plus the first four data
        /// and reference trace colours, so RestorePlotterColor can undo SetPrintColors. Color is a
        /// value type, so later changes to the plotter do not alter the copy.
        /// </summary>
        private PlotterColorInfo BackupColorInfo(EVRIVEX_FastPlotterControl plotter)
        {
            PlotterColorInfo colorInfo = new PlotterColorInfo();
            colorInfo.BkgColor = plotter.BkgColor;
            colorInfo.GridColor = plotter.GridColor;
            colorInfo.RefLineColor = plotter.RefLineColor;
            colorInfo.DataDrawColor1 = plotter.DataDrawColorVector[0];
            colorInfo.DataDrawColor2 = plotter.DataDrawColorVector[1];
            colorInfo.DataDrawColor3 = plotter.DataDrawColorVector[2];
            colorInfo.DataDrawColor4 = plotter.DataDrawColorVector[3];
            colorInfo.RefDrawColor1 = plotter.RefDrawColorVector[0];
            colorInfo.RefDrawColor2 = plotter.RefDrawColorVector[1];
            colorInfo.RefDrawColor3 = plotter.RefDrawColorVector[2];
            colorInfo.RefDrawColor4 = plotter.RefDrawColorVector[3];
            colorInfo.NoteColor = plotter.NoteColor;
            return colorInfo;
        }

        /// <summary>
        /// Print palette: white background, gray grid and reference line, black notes and four
        /// fixed data colours. Each reference colour is the matching data colour with every RGB
        /// component halved by integer division, e.g. Blue (0, 0, 255) becomes (0, 0, 127) and
        /// Fuchsia (255, 0, 255) becomes (127, 0, 127). The reference colours are written to
        /// plotter1; GenerateGraphics passes plotter1 as the argument, so both are the same control
        /// there.
        /// </summary>
        private void SetPrintColors(EVRIVEX_FastPlotterControl plotter)
        {
            plotter.BkgColor = Color.White;
            plotter.GridColor = Color.Gray;
            plotter.RefLineColor = Color.Gray;
            plotter.DataDrawColorVector[0] = Color.Blue;
            plotter.DataDrawColorVector[1] = Color.Red;
            plotter.DataDrawColorVector[2] = Color.Green;
            plotter.DataDrawColorVector[3] = Color.Fuchsia;
            plotter1.RefDrawColorVector[0] = Color.FromArgb(plotter.DataDrawColorVector[0].R / 2, plotter.DataDrawColorVector[0].G / 2, plotter.DataDrawColorVector[0].B / 2);
            plotter1.RefDrawColorVector[1] = Color.FromArgb(plotter.DataDrawColorVector[1].R / 2, plotter.DataDrawColorVector[1].G / 2, plotter.DataDrawColorVector[1].B / 2);
            plotter1.RefDrawColorVector[2] = Color.FromArgb(plotter.DataDrawColorVector[2].R / 2, plotter.DataDrawColorVector[2].G / 2, plotter.DataDrawColorVector[2].B / 2);
            plotter1.RefDrawColorVector[3] = Color.FromArgb(plotter.DataDrawColorVector[3].R / 2, plotter.DataDrawColorVector[3].G / 2, plotter.DataDrawColorVector[3].B / 2);
            plotter.NoteColor = Color.Black;
        }

        /// <summary>
        /// Writes back every colour saved by BackupColorInfo into the same slots.
        /// </summary>
        private void RestorePlotterColor(EVRIVEX_FastPlotterControl plotter, PlotterColorInfo info)
        {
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

        /// <summary>
        /// Writes the selected trace as an .s1p text file that LoadFileS11 can read back: '!'
        /// header lines, a '#' option line, then one line per frequency point. A disabled trace
        /// only shows a warning. Any exception, including an index error when the measurement copy
        /// holds fewer than two values per frequency, is shown in a message box and nothing is
        /// written.
        /// </summary>
        private void SaveTrace()
        {
            try
            {
                // TraceSelected is 1-based, hence the -1 on every trace vector lookup.
                if (TraceStateVector[TraceSelected - 1] == TraceState.OFF)
                {
                    MessageBox.Show("Trace disabled", "Trace saving", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // Every header line starts with '!', so LoadFileS11 treats it as a comment.
                string st = "!" + DeviceInfoHw.Company + " ," + DeviceInfoHw.NameProduct + " ," + DeviceInfoHw.SerialNumber + " ,1.0.11" + Environment.NewLine;
                var currentTime = DateTime.Now;
                st += "!Date: ";
                st += currentTime.Year.ToString() + "/" + currentTime.Month.ToString("00") + "/" + currentTime.Day.ToString("00") + ", ";
                st += currentTime.Hour.ToString("00") + ":" + currentTime.Minute.ToString("00") + ":" + currentTime.Second.ToString("00") + Environment.NewLine;
                st += "!S1P File: ";
                st = st + TraceMeasVector[TraceSelected - 1].ToString() + ", " + TraceFormatVector[TraceSelected - 1].ToString() + Environment.NewLine;
                st = st + "!Dielectric: " + Dielectric.UiVal.ToString(TO_STR__DIELECTRIC) + Environment.NewLine;
                st = st + "!Operator: " + OperatorName + Environment.NewLine;
                st = st + "!Site: " + Site + Environment.NewLine;

                //header
                st = st + "# Hz  S  DB  R 50" + Environment.NewLine;

                // Waits in 25 ms steps until the measurement thread's busy flag clears. This
                // method then raises its own flag only around the copy into measTemp, and the
                // formatting below works on that copy.
                while (flagGlobalMeasBusy_VnaThread) //Wait for VNA thread fisnish
                {
                    Thread.Sleep(25);
                }
                flagGlobalMeasBusy_SaveTrace = true;
                float[] measTemp = new float[GlobalMeasData.Length];
                Array.Copy(GlobalMeasData, measTemp, measTemp.Length);
                flagGlobalMeasBusy_SaveTrace = false;
                // GlobalMeasData holds two values per point, at 2i and 2i+1, written through
                // ToLogMag and RadianToDegree. Frequencies are zero-padded to ten digits, e.g.
                // 1000000 becomes 0001000000. Values use invariant-culture exponent format, e.g.
                // -12.5 as -1.250000E+001. Fields are separated by two spaces to match the
                // loader's splitter.
                for (int ii = 0; ii < FreqTable.Length; ii++)
                {
                    st = st + FreqTable[ii].ToString("D10") + "  ";
                    st = st + ToLogMag(measTemp[ii * 2]).ToString("E", CultureInfo.InvariantCulture) + "  ";
                    st = st + RadianToDegree(measTemp[(ii * 2) + 1]).ToString("E", CultureInfo.InvariantCulture) + " " + Environment.NewLine;
                }

                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.InitialDirectory = DefaultTraceDir;
                saveFileDialog.Filter = "s1p files (*.s1p)|*.s1p";
                saveFileDialog.FilterIndex = 1;
                saveFileDialog.FileName = "DTFTrace" + TraceSelected.ToString() + "-" + TraceMeasVector[TraceSelected - 1].ToString() + "-" + TraceFormatVector[TraceSelected - 1].ToString();

                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    System.IO.File.WriteAllText(saveFileDialog.FileName, st);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "SaveTrace", MessageBoxButtons.OK);
            }
        }

    }
}
