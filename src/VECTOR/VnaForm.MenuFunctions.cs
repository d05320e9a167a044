/*
 * Menu handlers for the VNA form: the frequency and preset menu buttons, a CW debug menu, loading
 * a one-port s1p file as a reference trace, and the per-trace marker grid. Button handlers compute
 * nothing themselves. They fill lblParamName and txtParamEdit and bind EnterFunction and
 * KnobFunction on the shared CurrentMenu, so later Enter presses and knob turns reach the setter
 * for the last pressed button. File loading parses the file with LoadFileS11 and converts the
 * columns for the active trace format. It then writes them into plotter1.YrefList and realigns the
 * sweep points and start/stop frequencies with the file. Markers live in a 4 by 8 array indexed by
 * trace and marker, and CreateMarkers must fill it before any other marker method runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Numerics;

namespace VECTOR
{
    partial class VnaForm
    {

        #region Define Menu Buttons
        /// <summary>
        /// Handles a press on one of the six frequency menu buttons; SelectedParameter is the
        /// 1-based button number. Any other value only stores the number, focuses the edit box and
        /// selects its text. Always returns 0.
        /// </summary>
        private int MenuFreqButton(int SelectedParameter)
        {
            // Stored for handlers that act on the last pressed button, such as the CW up/down
            // functions further down, which check for button 2.
            SelectedButton = SelectedParameter;

            // Focus moves to the edit box first, so the value written below can be edited and
            // selected right away.
            this.ActiveControl = txtParamEdit;
            switch (SelectedParameter)
            {
                case 1:
                    // SetIncrFlg picks what the box shows: the parameter itself or the step the
                    // knob adds. The Enter and knob bindings are the same in both cases.
                    if (!SetIncrFlg)
                    {
                        lblParamName.Text = "Start Freq.";
                        txtParamEdit.Text = string.Format("{0}MHz", StartFrequency.UiVal.ToString(FREQ_FORMAT));
                    }
                    else
                    {
                        lblParamName.Text = "Start Freq. Step";
                        txtParamEdit.Text = string.Format("{0}MHz", StartFrequency.IncrStep.ToString(FREQ_FORMAT));
                    }
                    
                    // From here on, Enter applies the typed text through SetFreqStart and the knob
                    // goes through SetFreqStartIncr, until another button rebinds them.
                    CurrentMenu.EnterFunction = SetFreqStart;
                    CurrentMenu.KnobFunction = SetFreqStartIncr;
                    SetButtonUnderline(SelectedParameter);

                    break;

                case 2:
                    if (!SetIncrFlg)
                    {
                        lblParamName.Text = "Stop Freq.";
                        txtParamEdit.Text = string.Format("{0}MHz", StopFrequency.UiVal.ToString(FREQ_FORMAT));
                    }
                    else
                    {
                        lblParamName.Text = "Stop Freq. Step";
                        txtParamEdit.Text = string.Format("{0}MHz", StopFrequency.IncrStep.ToString(FREQ_FORMAT));
                    }
                    
                    CurrentMenu.EnterFunction = SetFreqStop;
                    CurrentMenu.KnobFunction = SetFreqStopIncr;
                    SetButtonUnderline(SelectedParameter);

                    break;

                case 3:
                    if (!SetIncrFlg)
                    {
                        lblParamName.Text = "Center Freq.";
                        txtParamEdit.Text = string.Format("{0}MHz", CenterFrequency.UiVal.ToString(FREQ_FORMAT));
                    }
                    else
                    {
                        lblParamName.Text = "Center Freq. Step";
                        txtParamEdit.Text = string.Format("{0}MHz", CenterFrequency.IncrStep.ToString(FREQ_FORMAT));
                    }
                    
                    CurrentMenu.EnterFunction = SetFreqCenter;
                    CurrentMenu.KnobFunction = SetCenterFreqIncr;
                    SetButtonUnderline(SelectedParameter);

                    break;

                case 4:
                    if (!SetIncrFlg)
                    {
                        lblParamName.Text = "Freq. Span";
                        txtParamEdit.Text = string.Format("{0}MHz", FrequencySpan.UiVal.ToString(FREQ_FORMAT));
                    }
                    else
                    {
                        lblParamName.Text = "Freq. Span Step";
                        txtParamEdit.Text = string.Format("{0}MHz", FrequencySpan.IncrStep.ToString(FREQ_FORMAT));
                    }
                    
                    CurrentMenu.EnterFunction = SetFreqSpan;
                    CurrentMenu.KnobFunction = SetFreqSpanIncr;
                    SetButtonUnderline(SelectedParameter);

                    break;

                // Restores the default frequencies and reloads the frequency menu with 1. Markers
                // are then pulled back inside the new start/stop range before the plot is reset,
                // so none sits outside the sweep.
                case 5:
                    SetFrequenciesDefaultValue();
                    LoadMenuFreq(1);

                    UpdateMkFreqIdx();

                    //Reset plot
                    InitPlot(true);
                    //Reset Marker check

                    ChkActiveMkFreq();

                    break;

                // Zoom: the span becomes the sweep point count times MinimumSpan and is then
                // passed through CheckSpanFrequency. Start and stop are rebuilt around the
                // unchanged center. Example: a center of 100 MHz and a checked span of 0.2 MHz
                // give a start of 99.9 and a stop of 100.1.
                case 6:
                    #region Zoom

                    // Zoom
                    FrequencySpan.UiVal = SweepPointN.UiVal * MinimumSpan;

                    CheckSpanFrequency();

                    // Uses the span left after CheckSpanFrequency, not the raw product, so that
                    // check must run before these two lines.
                    double startFrequency = CenterFrequency.UiVal - FrequencySpan.UiVal / 2;
                    double stopFrequency = CenterFrequency.UiVal + FrequencySpan.UiVal / 2;

                    StartFrequency.UiVal = startFrequency;
                    StopFrequency.UiVal = stopFrequency;

                    // Reloads the frequency menu passing 4, the span button's number, after start
                    // and stop have been rewritten.
                    LoadMenuFreq(4);
                    UpdateMkFreqIdx();

                    // Reset Plot
                    InitPlot(true);

                    // Reset Marker Check
                    ChkActiveMkFreq();
                    #endregion
                    break;

                default:
                    break;
            }

            // Selects only when nothing is selected, so typing replaces the whole value while an
            // existing partial selection is left alone.
            if (txtParamEdit.SelectionLength == 0)
            {
                txtParamEdit.SelectAll();
            }
            return 0;
        }
        #endregion Frequency

        #region PRESET 
        /// <summary>
        /// Builds the PRESET menu. Labels come in name/value pairs, two per button, so "Save" names
        /// button 2 and "- Back -" names button 6. Every button routes to MenuPresetButton, and
        /// every knob or coefficient slot goes to Fnull. SelectedParameter is not read.
        /// </summary>
        private void LoadMenuPreset(int SelectedParameter)
        {
            labelMM.Text = "PRESET";

            DimmedButton(0);//Remove Buttons

            CurrentMenu = new Menu(
                        "Load",  // First Button
                        "",      // Second Button
                        "Save",  // Third Button
                        "",      // Fouth Button
                        "",      // Fifth Button
                        "",
                        "",      // Sixth Button
                        "",      // Seventh Button
                        "",      // Eighth Button
                        "",
                        "- Back -",       // 
                        "",
                        MenuPresetButton,         // First Button work function
                        MenuPresetButton,         // Second Button work function
                        MenuPresetButton,         // Third Button work function
                        MenuPresetButton,         // Fourth Button work function
                        MenuPresetButton,         // Fith Button work function
                        MenuPresetButton,         // Sixth Button work function
                        Fnull,              // Knob rotation work function
                        Fnull,
                         (double coeff) => { return Fnull(); },   
                         (double coeff) => { return Fnull(); },   
                         (double coeff) => { return Fnull(); },   
                         (double coeff) => { return Fnull(); },   
                         (double coeff) => { return Fnull(); },   
                         (double coeff) => { return Fnull(); },  
                          (double coeff) => { return Fnull(); },   
                            (double coeff) => { return Fnull(); }
                        );

            SelectedMenu = MenuList.SAVE;

            LoadMenu(CurrentMenu);
            ClearButtonUnderline();
            // Clears the edit area and moves focus to the label, so no parameter is open for
            // editing while this menu is shown.
            txtParamEdit.Text = "";
         
            lblParamName.Text = "";
            
            lblParamName.Focus();
        }

        /// <summary>
        /// Dispatches preset buttons by number: 1 loads, 2 saves and 6 goes back to the utility
        /// menu. The other buttons carry empty labels and do nothing. Always returns 0.
        /// </summary>
        private int MenuPresetButton(int SelectedParameter)
        {
            SelectedButton = SelectedParameter;

            switch (SelectedParameter)
            {
                case 1: LoadPreset();
                    //  Load Preset
                    break;

                case 2: SavePreset();

                    //  Save Preset
                    break;

                case 6: LoadMenuUtility(0);
                    break;


                default:
                    break;
            }
            return 0;
        }
        #endregion 
        #region loadfilecal
         /// <summary>
         /// Lets the user pick an .s1p file and loads it as the reference trace of the selected
         /// trace. Returns 0 on success, -2 if the dialog is cancelled, and -1 when any step
         /// throws, after showing the exception message. Order matters: the file's frequencies
         /// build FreqTable first, then the data are converted for the trace format, then sweep
         /// points and start/stop are adjusted and the plot is rebuilt a second time.
         /// </summary>
         private int VNA_LoadFile()
        {
           
            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            openFileDialog1.InitialDirectory = DefaultTraceDir;
            openFileDialog1.Filter = "s1p files (*.s1p)|*.s1p";
            openFileDialog1.FilterIndex = 1;
            openFileDialog1.RestoreDirectory = true;

            try
            {
                if (openFileDialog1.ShowDialog() == DialogResult.OK)
                {

                    // TraceSelected is 1-based, while the per-trace arrays below are 0-based.
                    int selectedTrace = TraceSelected - 1;

                    // The mode switches to FromFile before the load starts, so it stays set even
                    // if a later step throws.
                    VnaMode = VNAMode.FromFile;

                    // A null here (missing file or no data lines, already reported by the loader)
                    // makes the Length access below throw. That ends in the catch and returns -1.
                    float[] freqList = LoadFrequencyS11(openFileDialog1.FileName);

                    numberOfPointsFromFile = (uint)freqList.Length;
                    // Frequencies in the file are divided by freqDivisor to get the MHz values
                    // used by the UI; InitPlotFromFile multiplies them back for the plotter.
                    StartFrequencyFromFile = freqList[0] / freqDivisor;
                    StopFrequencyFromFile = freqList[freqList.Length - 1] / freqDivisor;
                    FrequencySpanFromFile = StopFrequencyFromFile - StartFrequencyFromFile;

                    FreqTable = GenerateFreqTableFromFile();


                    float[] LOGMAGData;
                    // Smith charts need real/imaginary pairs, while every other format gets linear
                    // magnitude and phase in radians. Both layouts interleave two floats per
                    // point.
                    if (TraceFormatVector[selectedTrace] == TraceFormat.Smith) 
                        LOGMAGData = LoadDataS11FileLOGMAGtoComplex(openFileDialog1.FileName);
                    else                                                                  
                        LOGMAGData = LoadDataS11FileLOGMAGtoLinRAD(openFileDialog1.FileName);

                    // First plot rebuild: replaces the four data arrays and loads the plot scales
                    // for the file's frequency table before the reference data are written.
                    InitPlotFromFile(true);

                   
                        int offset = 0;
                        int k = 0;


                        // k selects where in each pair reading starts. 0 reads the first value
                        // (magnitude or real part), while Phase starts at 1, so with a step of 2
                        // it reads only phases. Example: from [m0, p0, m1, p1] Phase reads p0,
                        // then p1.
                        if ((TraceFormatVector[selectedTrace] == TraceFormat.LogMag)
                            || (TraceFormatVector[selectedTrace] == TraceFormat.Smith)
                            || (TraceFormatVector[selectedTrace] == TraceFormat.SWR)
                            || (TraceFormatVector[selectedTrace] == TraceFormat.Delay))
                            k = offset;

                        if (TraceFormatVector[selectedTrace] == TraceFormat.Phase)
                            k = offset + 1;

                    // Alimentando o vetor referencia da classe de plot com os pontos
                    // dos dados vindos do arquivo s1p.
                    plotter1.YrefList[selectedTrace] = new BasicCplx[FreqTable.Length];

                    // One reference point per FreqTable entry, consuming two input floats per
                    // point. A trace format not handled below leaves the point at 0,0.
                    for (int i = 0; i < plotter1.YrefList[selectedTrace].Length; i++)
                    {
                        plotter1.YrefList[selectedTrace][i] = new BasicCplx(0, 0);

                        if (TraceFormatVector[selectedTrace] == TraceFormat.LogMag)
                        {
                            // Real holds ToLogMag of the linear magnitude; Imag keeps the phase in
                            // radians unchanged.
                            plotter1.YrefList[selectedTrace][i].Real = ToLogMag(LOGMAGData[k]);         // for L(S11)
                            plotter1.YrefList[selectedTrace][i].Imag = LOGMAGData[k + 1];               // for Linear Phase
                            k += 2;
                        }

                        if (TraceFormatVector[selectedTrace] == TraceFormat.Phase)
                        {
                            // Phase uses Real only, converted from radians back to degrees.
                            plotter1.YrefList[selectedTrace][i].Real = RadianToDegree(LOGMAGData[k]);   // for Phase
                            k += 2;
                        }

                        if (TraceFormatVector[selectedTrace] == TraceFormat.SWR)
                        {
                            plotter1.YrefList[selectedTrace][i].Real = ToVSWR(LOGMAGData[k]);         // for L(S11)
                            plotter1.YrefList[selectedTrace][i].Imag = LOGMAGData[k + 1];               // for Linear Phase
                            k += 2;
                        }

                        if (TraceFormatVector[selectedTrace] == TraceFormat.Delay)
                        {
                            plotter1.YrefList[selectedTrace][i].Real = ToDelay(LOGMAGData[k]);         // for L(S11)
                            plotter1.YrefList[selectedTrace][i].Imag = LOGMAGData[k + 1];               // for Linear Phase
                            k += 2;
                        }

                        if (TraceFormatVector[selectedTrace] == TraceFormat.Smith)
                        {
                            // Smith points are copied exactly as FromPolarCoordinates produced
                            // them, with no further conversion.
                            plotter1.YrefList[selectedTrace][i].Real = LOGMAGData[k];               // for Smith
                            plotter1.YrefList[selectedTrace][i].Imag = LOGMAGData[k + 1];           // for Smith  
                            k += 2;
                        }
                    }

                    // Marks the trace as showing reference data, which is what the loop above
                    // filled.
                    TraceDisplayModeVector[selectedTrace] = TraceDisplayMode.Reference;

                    // Sweep point counts are restricted to the presets, so the file's count is
                    // mapped onto one of them before comparing.
                    uint numberSweepTrace = FindNumberPointsS11fromfile();
                    if (numberSweepTrace != SweepPointN.UiVal)
                    {
                        string sweepPointMsg = "The number of Sweep Point will be changed from " + SweepPointN.UiVal.ToString() + " to " + numberSweepTrace.ToString();
                        // The box offers only OK, so the change is applied once the user closes
                        // it.
                        if (MessageBox.Show(sweepPointMsg, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning) == DialogResult.OK)
                        {
                            SweepPointN.UiVal = (int)numberSweepTrace;
                            ReCalcSweepTime();
                        }

                    }
                   
                    // Exact floating-point comparison: any difference left after the freqDivisor
                    // division triggers the change.
                    if (StartFrequencyFromFile != StartFrequency.UiVal || StopFrequencyFromFile != StopFrequency.UiVal)
                    {
                        string frequencyMsg = "Start/Stop Frequencies will be changed from " + string.Format("{0}MHz", StartFrequency.UiVal.ToString(FREQ_FORMAT)) + "/" + string.Format("{0}MHz", StopFrequency.UiVal.ToString(FREQ_FORMAT)) + " to " + string.Format("{0}MHz", StartFrequencyFromFile.ToString(FREQ_FORMAT)) + "/" + string.Format("{0}MHz", StopFrequencyFromFile.ToString(FREQ_FORMAT));
                        if (MessageBox.Show(frequencyMsg, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning) == DialogResult.OK)
                        {
                            // Start and stop are copied first, then CheckStartFrequency runs, and
                            // center and span are derived from the checked values. Example: a
                            // start of 1 MHz and a stop of 3 MHz give a center of 2 and a span of
                            // 2.
                            StartFrequency.UiVal = StartFrequencyFromFile;
                            StopFrequency.UiVal = StopFrequencyFromFile;
                            CheckStartFrequency();
                            CenterFrequency.UiVal = (StopFrequency.UiVal + StartFrequency.UiVal) / 2;
                            FrequencySpan.UiVal = StopFrequency.UiVal - StartFrequency.UiVal;
                        }
                    }

                    // Second rebuild: the plot texts read StartFrequency and StopFrequency, which
                    // may only now hold the file's values.
                    InitPlotFromFile(true);

                    // Returns to the trace menu after a successful load.
                    LoadMenuTrace(0);
                    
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
        ///   Search number of sweep point to VNA mode from file
        /// </summary>
        /// <returns>The number of sweep point for VNA mode</returns>
        private uint FindNumberPointsS11fromfile()
        {
            // Maps the file's point count onto SweepPointNumberPreset, walked as if ascending. An
            // exact match keeps the count, otherwise the first larger preset is taken, and a count
            // above the last preset is clamped to it. Example with presets 101 and 201: 150 points
            // give 201, 101 gives 101, and 300 gives 201.
            uint retNumber = numberOfPointsFromFile;


            for (int i = 0; i < SweepPointNumberPreset.Length; i++)
            {
                if (numberOfPointsFromFile == SweepPointNumberPreset[i])
                    break; // Found correct number of points from file

                if (numberOfPointsFromFile < SweepPointNumberPreset[i])
                {
                    retNumber = (uint)SweepPointNumberPreset[i];
                    break;
                }
            }

            if (numberOfPointsFromFile > SweepPointNumberPreset[SweepPointNumberPreset.Length - 1])
            {
                retNumber = (uint)SweepPointNumberPreset[SweepPointNumberPreset.Length - 1];
            }

            return retNumber;
        }

        /// <summary>
        /// Returns the first column of each data line as floats, in file order. Returns null after
        /// a message box when the file could not be read or had no data lines. Example: a six-value
        /// array from two lines yields two frequencies.
        /// </summary>
        private float[] LoadFrequencyS11(string filePath)
        {
            double[] arrayS11 = LoadFileS11(filePath);
            float[] frequencyVector = null;

            if (arrayS11 == null)
            {
                MessageBox.Show("Error Loading S11 data from file");
                return null;
            }
            try
            {
                if (arrayS11.Length == 0)
                {
                    MessageBox.Show("Error Loading S11 data from file");
                    return null;
                }

                // LoadFileS11 sizes its array at three values per data line, so the length is a
                // multiple of 3.
                frequencyVector = new float[arrayS11.Length / 3];
                int k = 0;

                for (int i = 0; i < arrayS11.Length; i = i + 3)
                {
                    frequencyVector[k] = (Convert.ToSingle(arrayS11[i]));    // for Frequency
                    k++;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception Loading magnitude and phase vectors: " + ex.Message);
                return null;
            }
            return frequencyVector;
        }


        /// <summary>
        /// Returns the second and third columns unconverted, as two blocks rather than pairs: all
        /// magnitudes first, then all phases. Example: lines (f1, m1, p1) and (f2, m2, p2) give
        /// [m1, m2, p1, p2].
        /// </summary>
        private float[] LoadMagAndPhaseS11(string filePath)
        {
            double[] arrayS11 = LoadFileS11(filePath);
            float[] output = null;

            if (arrayS11 == null)
            {
                MessageBox.Show("Error Loading S11 data from file");
                return null;
            }
            try
            {
                if (arrayS11.Length == 0)
                {
                    MessageBox.Show("Error Loading S11 data from file");
                    return null;
                }

                // Two of every three values are kept. The multiplication comes before the division
                // by 3, so the integer result is exact.
                output = new float[(2 * arrayS11.Length / 3)];
                int k = 0;

                for (int i = 0; i < arrayS11.Length; i = i + 3)
                {
                   
                    output[k] = (Convert.ToSingle(arrayS11[i + 1]));    // for L(S11)
                    k++;
                }
                // k continues from where the first loop stopped, so the phases land in the second
                // half.
                for (int i = 0; i < arrayS11.Length; i = i + 3)
                {
                    
                    output[k] = (Convert.ToSingle(arrayS11[i + 2]));    // for S11 Phase
                    k++;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception Loading magnitude and phase vectors: " + ex.Message);
                return null;
            }
            return output;
        }


        /// <returns>floatArray: [mag1, phase1, ..., magn, phasen]</returns>
        private float[] LoadDataS11FileLOGMAGtoLinRAD(string filePath)
        {

            // Reads the second column as dB and the third as degrees, and returns linear magnitude
            // and radians interleaved, two floats per data line.
            double[] arrayS11 = LoadFileS11(filePath);
            float[] output = null;

            if (arrayS11 == null)
            {
                MessageBox.Show("Error Loading S11 data from file");
                return null;
            }
            try
            {
                if (arrayS11.Length == 0)
                {
                    MessageBox.Show("Error Loading S11 data from file");
                    return null;
                }

                output = new float[2 * arrayS11.Length / 3];

                int k = 0;

                float LOGMAGdB;
                float phaseDeg = 0;
                double mag;
                double phase;

                for (int i = 0; i < arrayS11.Length; i += 3)
                {
                    LOGMAGdB = Convert.ToSingle(arrayS11[i + 1]);    // for Log(Mag)
                    phaseDeg = Convert.ToSingle(arrayS11[i + 2]);    // deg from s1p file

                    // dB to linear is 10^(dB/20): -20 dB gives 0.1, and 0 dB gives 1.
                    mag = Math.Pow(10.0, LOGMAGdB / 20.0);           // convert LOGmag[dB] to Linear Mag
                    // Example: 90 degrees gives pi/2, about 1.5708 rad.
                    phase = phaseDeg * Math.PI / 180;                // convert phase[deg] to phase [rad]

                    output[k++] = (float)mag;
                    output[k++] = (float)phase;

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception Loading magnitude and phase vectors: " + ex.Message);
                return null;
            }
            return output;
        }

        /// <returns>floatArray: [real1, imag1, ..., realn, imagn]</returns>
        private float[] LoadDataS11FileLOGMAGtoComplex(string filePath)
        {

            // Same parsing and unit conversion as the linear/radian loader, but each point becomes
            // a complex number before it is stored.
            double[] arrayS11 = LoadFileS11(filePath);
            float[] output = null;

            if (arrayS11 == null)
            {
                MessageBox.Show("Error Loading S11 data from file");
                return null;
            }
            try
            {
                if (arrayS11.Length == 0)
                {
                    MessageBox.Show("Error Loading S11 data from file");
                    return null;
                }

                output = new float[2 * arrayS11.Length / 3];

                int k = 0;

                float LOGMAGdB;
                float phaseDeg = 0;
                double mag;
                double phase;

                for (int i = 0; i < arrayS11.Length; i += 3)
                {
                    LOGMAGdB = Convert.ToSingle(arrayS11[i + 1]);    // for Log(Mag)
                    phaseDeg = Convert.ToSingle(arrayS11[i + 2]);    // deg from s1p file

                    mag = Math.Pow(10.0, LOGMAGdB / 20.0);           // convert LOGmag[dB] to Linear Mag
                    phase = phaseDeg * Math.PI / 180;                // convert phase[deg] to phase [rad]

                    // Polar to rectangular: a magnitude of 0.1 at 90 degrees gives a real part of
                    // about 0 and an imaginary part of 0.1.
                    Complex complexValue = Complex.FromPolarCoordinates(mag, phase);

                    output[k++] = (float)complexValue.Real;
                    output[k++] = (float)complexValue.Imaginary;

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception Loading magnitude and phase vectors: " + ex.Message);
                return null;
            }
            return output;
        }



        /// <summary>
        /// Parses a text file of whitespace-separated numbers, three per line, into a flat array
        /// [f0, a0, b0, f1, ...]. Returns null when the file does not exist. After an exception it
        /// reports the message in a box and returns whatever was built so far.
        /// </summary>
        private double[] LoadFileS11(string path)
        {

            double[] output = null;

            try
            {
                List<string> fileContent = new List<string>();

                // Every line is read first, because the array size depends on how many data lines
                // there are.
                if (File.Exists(path))
                {
                    using (StreamReader sr = new StreamReader(path))
                    {
                        while (sr.Peek() >= 0)
                        {
                            fileContent.Add(sr.ReadLine());
                        }
                    }

                    int nLines = 0;
                    foreach (string s in fileContent)
                    {
                        // A line counts as data only if it is non-empty and contains no '!' or '#'
                        // anywhere. Lines with a trailing '!' comment and the '#' option line are
                        // both skipped, so the columns are always read as frequency, dB and
                        // degrees, whatever that line declares.
                        if (s.IndexOf('!', 0) < 0 && s.IndexOf('#', 0) < 0 && s != "")
                            nLines++;
                    }

                    output = new double[nLines * 3];

                    string tempstr = "";
                    string str = "";

                    double outputData = 0;
                    int q = 0;

                    int r = 0;
                    int removeChar = 0;
                    // A value that fails to parse stays at the 0 written here, while q still moves
                    // on.
                    Array.Clear(output, 0, output.Length);

                    // Each data line splits off at most two leading fields, each at the first
                    // space or tab, whichever comes first. What remains is parsed as the last
                    // field. Example: "1000000\t-3.5 45" gives 1000000, -3.5 and 45.
                    for (int i = 0; i < fileContent.Count; i++)
                    {
                        r = 0;
                        str = fileContent[i];
                        if (str.IndexOf('!', 0) >= 0 || str.IndexOf('#', 0) >= 0) continue;
                        if (str == "") continue;
                        while (r < 2)
                        {
                            // Trimming on each pass drops the extra blanks left when fields are
                            // separated by more than one space or tab.
                            str = str.Trim();
                            int limitsdouble = str.IndexOf(' ');
                            int limittab = str.IndexOf("\t");

                            if ((limitsdouble != -1) && (limittab != -1))
                            {
                                if (limitsdouble < limittab) removeChar = limitsdouble;
                                else removeChar = limittab;
                            }
                            else if ((limitsdouble == -1) && (limittab != -1)) removeChar = limittab;
                            else if ((limitsdouble != -1) && (limittab == -1)) removeChar = limitsdouble;
                            else removeChar = -1;

                            if (removeChar != -1)
                            {
                                tempstr = str.Substring(0, removeChar);
                                // Numbers are parsed with the invariant culture, so the decimal
                                // separator is always '.', whatever the system locale.
                                if (double.TryParse(tempstr, NumberStyles.Float, CultureInfo.InvariantCulture, out outputData)) output[q] = outputData;
                                q++;
                                tempstr = str.Substring(removeChar + 1, str.Length - removeChar - 1);
                                str = tempstr;
                            }
                            r++;
                        }
                        // The remainder is parsed in one piece. On a line with more than three
                        // fields it fails to parse, and the third value stays 0.
                        if (double.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out outputData)) output[q] = outputData;
                        q++;

                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Exception Loading S11 data from file: " + e.Message);
                return output;

            }
            return output;
        }

        /// <summary>
        /// Points plotter1 at the file's frequency table, copies the per-trace scales, trace
        /// vectors and header texts into it, then redraws. With ReInitAmplVector true, the four
        /// data arrays, one per trace, are replaced by zeroed arrays sized to the table.
        /// </summary>
        private void InitPlotFromFile(bool ReInitAmplVector)
        {

            plotter1.FrequencyVector = GenerateFreqTableFromFile();
            // The plotter takes raw file units, so the MHz values are multiplied back by
            // freqDivisor and rounded into a uint.
            plotter1.FreqStart = Convert.ToUInt32(StartFrequencyFromFile * freqDivisor);
            plotter1.FreqStop = Convert.ToUInt32(StopFrequencyFromFile * freqDivisor);

            if (ReInitAmplVector == true)
            {
                plotter1.YdataList = new List<BasicCplx[]>();
                plotter1.YdataList.Add(CreateBasicCplxArray(plotter1.FrequencyVector.Length));
                plotter1.YdataList.Add(CreateBasicCplxArray(plotter1.FrequencyVector.Length));
                plotter1.YdataList.Add(CreateBasicCplxArray(plotter1.FrequencyVector.Length));
                plotter1.YdataList.Add(CreateBasicCplxArray(plotter1.FrequencyVector.Length));
            }

            // Scale settings are stored per measurement type and per trace. The measurement id
            // derived from each trace's format selects the row, and trace i reads column i.
            int[] measIndex = new int[4];
            measIndex[0] = GetTraceMeasId(TraceFormatVector[0]);
            measIndex[1] = GetTraceMeasId(TraceFormatVector[1]);
            measIndex[2] = GetTraceMeasId(TraceFormatVector[2]);
            measIndex[3] = GetTraceMeasId(TraceFormatVector[3]);

            plotter1.RefLevel = new double[4];
            plotter1.PointPerDiv = new double[4];
            plotter1.RefPosition = new double[4];

            for (int i = 0; i < 4; i++)
                plotter1.RefLevel[i] = RefLevel[measIndex[i], i].UiVal;

            // PointPerDivIdx holds an index into the per-measurement preset list, not the value
            // itself.
            for (int i = 0; i < 4; i++)
                plotter1.PointPerDiv[i] = PointPerDivPreset[measIndex[i]][PointPerDivIdx[measIndex[i], i].UiVal];

            for (int i = 0; i < 4; i++)
                plotter1.RefPosition[i] = RefPosition[measIndex[i], i].UiVal;

            // Only the first four entries of each trace vector are copied, one per trace.
            Array.Copy(TraceStateVector, plotter1.TraceStatusVector, 4);                // Trace A, B, SA and SB
            Array.Copy(TraceDisplayModeVector, plotter1.TraceDisplayModeVector, 4);
            Array.Copy(TraceFormatVector, plotter1.TraceFormatVector, 4);               // LOGMAG, SMITH, PHASE, ...
            Array.Copy(TraceMeasVector, plotter1.TraceMeasVector, 4);                   // S11, S21 for the moment

            for (int i = 0; i < TraceStateVector.Length; i++)
                plotter1.MeasUnitStr[i] = GetTraceFormatUnit(TraceFormatVector[i]);

            // The grid is redrawn here and again once the header texts below are set.
            plotter1.RedrawGrid();
            // Setup Text in the graphic

            if (FreqMode == 0)
            {
                // FreqMode 0 labels the axis with start/stop, and 1 with center/span. Any other
                // value leaves the previous strings in place.
                plotter1.StartFreqString = string.Format("Start {0}MHz", StartFrequency.UiVal.ToString("##0.######"));
                plotter1.StopFreqString = string.Format("Stop {0}MHz", StopFrequency.UiVal.ToString("##0.######"));
            }
            if (FreqMode == 1)
            {
                plotter1.StartFreqString = string.Format("Center {0}MHz", CenterFrequency.UiVal.ToString("##0.######"));
                plotter1.StopFreqString = string.Format("Span {0}MHz", FrequencySpan.UiVal.ToString("##0.######"));
            }

            // Example: a 100 MHz span over 10 divisions gives "10MHz/div".
            double _mhzperdiv = (StopFrequency.UiVal - StartFrequency.UiVal) / plotter1.DivX;
            plotter1.MHzPerDivString = string.Format("{0}MHz/div", _mhzperdiv.ToString("##0.########"));

            // Power is the level at zero attenuation minus the attenuation: 10 and 20 give -10.
            OutputPower.UiVal = OutputPowerAtAttenuation0dB - OutputPowerAttenuation.UiVal;
            plotter1.PowerString = FormatPowerLevelForPlot(OutputPower.UiVal);

            plotter1.FilterBwString = FormatFilterBwt();
            plotter1.FilterBwAvgString = FormatFilterBwtAvg();

            //Refresh Grid Info

           
            plotter1.RedrawGrid();

            // The plot is painted once with the power text; the text is then emptied, so later
            // repaints see an empty power string.
            plotter1.Refresh();

            plotter1.PowerString = "";


            plotter1.Refresh();
        }

        /// <summary>
        /// Builds the CW DBG menu. Button 1 toggles CwDbgFlg, button 2 edits CwStopPointIdx, and
        /// the slots bound to CwIdxUp and CwIdxDw step that index. SelectedParameter is replayed
        /// through MenuCwButton after loading, so a 1 there would toggle the flag again; the calls
        /// shown pass only 0 or 2.
        /// </summary>
        private int LoadMenuCw(int SelectedParameter)
        {
            labelMM.Text = "CW DBG";

            // The label names the action the next press performs, the opposite of the current
            // state: "Disable" while debug is on.
            string frqModeStr = (CwDbgFlg == true) ? "Disable" : "Enable";


            DimmedButton(0);//Remove Buttons

            CurrentMenu = new Menu(
                        frqModeStr,  // First Button
                        "",      // Second Button
                        "Stop Point Idx",      // Third Button
                        String.Format("{0}", CwStopPointIdx.UiVal.ToString()),      // Fouth Button
                        "",      // Fifth Button
                        "",
                        "",      // Sixth Button
                        "",      // Seventh Button
                        "",      // Eighth Button
                        "",
                        "",       // 
                        "",
                        MenuCwButton,         // First Button work function
                        MenuCwButton,         // Second Button work function
                        Fnull,         // Third Button work function
                        Fnull,         // Fourth Button work function
                        Fnull,         // Fith Button work function
                        Fnull,         // Sixth Button work function
                        Fnull,              // Knob rotation work function
                        Fnull,
                        (double coeff) => { return Fnull(); },
                        (double coeff) => { return Fnull(); },
                        (double coeff) => { return Fnull(); },
                        CwIdxUp,
                        CwIdxDw,
                        (double coeff) => { return Fnull(); },
                        (double coeff) => { return Fnull(); },
                        (double coeff) => { return Fnull(); }
                        );

            LoadMenu(CurrentMenu);
            MenuCwButton(SelectedParameter);
            SelectedMenu = MenuList.CW_DBG;

            return 0;
        }
   
        /// <summary>
        /// Button handler for the CW menu; always returns 0. Button 1 flips CwDbgFlg, sets
        /// SetMeasFlag and rebuilds the menu with no button selected. Button 2 opens the index for
        /// editing, and anything else clears the edit area.
        /// </summary>
        private int MenuCwButton(int SelectedParameter)
        {
            switch (SelectedParameter)
            {
                case 1:
                    CwDbgFlg = !CwDbgFlg;
                    SetMeasFlag = true;

                    // Rebuilding with 0 lands in the default branch, which clears the label and
                    // the box.
                    LoadMenuCw(0);
                    break;

                case 2:

                    lblParamName.Text = "CW POINT IDX";
                    txtParamEdit.Text = String.Format("{0}", CwStopPointIdx.UiVal.ToString());

                    CurrentMenu.EnterFunction = SetCwStopPointIdx;
                    CurrentMenu.KnobFunction = SetCwStopPointIdxIncr;
                    SetButtonUnderline(SelectedParameter);
                    break;

                default:
                    lblParamName.Text = "";
                    txtParamEdit.Text = "";
                    break;
            }
            // Only button 2 has an editable value, so only then does focus move to the box with
            // its text selected.
            if (SelectedParameter == 2)
            {
                this.ActiveControl = this.txtParamEdit;
                txtParamEdit.SelectAll();
            }
            return 0;
        }

        /// <summary>
        /// Enter handler for the CW index; accepts whole numbers from 0 to SweepPointN - 1, so 0 to
        /// 200 with 201 points. Out of range shows a warning and returns without reloading, so the
        /// typed text stays. Text that Convert.ToInt32 cannot read throws and is caught, and the
        /// reload restores the stored value. The argument is not read, and the method always
        /// returns 0.
        /// </summary>
        private int SetCwStopPointIdx(double coeff)
        {
            string tempStr = "";
            double InputValue = 0;
            if (ExtractNumFromString(txtParamEdit.Text, out tempStr))
            {
                try
                {
                    InputValue = Convert.ToInt32(tempStr);
                    if ((InputValue < 0) || (InputValue >= SweepPointN.UiVal))
                    {
                        string rangeMsg = String.Format("Please select a value between 0 and {0}", SweepPointN.UiVal.ToString());

                        MessageBox.Show(rangeMsg, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return 0;
                    }
                    CwStopPointIdx.UiVal = (ushort)InputValue;
                    SetMeasFlag = true;
                }
                catch (Exception)
                {
                    LoadMenuCw(2);
                    return 0;
                }
            }

            LoadMenuCw(2);
            return 0;
        }
        /// <summary>
        /// Knob handler: steps the index by IncCount in the given direction, refreshes through
        /// LoadMenuCwCb with 2 and sets SetMeasFlag. Always returns 0.
        /// </summary>
        private int SetCwStopPointIdxIncr(IncrDirection IncrDir, double IncCount)
        {
            CwStopPointIdx.Incr(IncrDir, IncCount);

            LoadMenuCwCb(2);

            SetMeasFlag = true;
            return 0;
        }

        /// <summary>
        /// Acts only while button 2, the index, is the selected button, stepping up by one; other
        /// buttons are ignored. The coefficient is not used.
        /// </summary>
        private int CwIdxUp(double coeff)
        {
            switch (SelectedButton)
            {
                case 2:
                    SetCwStopPointIdxIncr(IncrDirection.Up, 1.0);
                    if (txtParamEdit.SelectionLength == 0)
                    {
                        txtParamEdit.SelectAll();
                    }

                    break;
            }
            return 0;
        }

        /// <summary>
        /// Same as CwIdxUp but steps down by one.
        /// </summary>
        private int CwIdxDw(double coeff)
        {
            switch (SelectedButton)
            {
                case 2:
                    SetCwStopPointIdxIncr(IncrDirection.Down, 1.0);
                    if (txtParamEdit.SelectionLength == 0)
                    {
                        txtParamEdit.SelectAll();
                    }

                    break;

            }
            return 0;
        }
        #endregion
      
        /// <summary>
        /// Fills the 4 by 8 marker array with a new Marker for each trace and marker position.
        /// Every other marker method indexes the array without null checks, so this must run first.
        /// </summary>
        private void CreateMarkers()
        {
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 8; j++)
                {
                    markers[i, j] = new Marker();
                }
        }

        /// <summary>
        /// Returns "-" for a disabled marker or for an index past 3 or 7. For an enabled marker it
        /// returns one of two strings, depending on whether the marker is also selected.
        /// </summary>
        private string GetMarkerState(int traceNumber, int markerNumber)
        {
            string retstr = "-";


            if ((traceNumber < 4) && (markerNumber < 8))
            {
                if (markers[traceNumber, markerNumber].Enabled)
                {
                    if (markers[traceNumber, markerNumber].Selected)
                        retstr = STR_MARKER_ON_SELECT;
                    else
                        retstr = STR_MARKER_ON;
                }
            }

            return retstr;
        }


        /// <summary>
        /// Returns the index of the first selected marker on the trace, or -1 if none is selected.
        /// </summary>
        private int GetSelectedMarker(int trace)
        {
            for (int i = 0; i < 8; i++)
            {
                if (markers[trace, i].Selected == true)
                    return i;
            }

            return -1;
        }

        private void DeselectAllMarkers(int trace)
        {
            for (int i = 0; i < 8; i++)
            {
                markers[trace, i].Selected = false;
            }
        }


        
        /// <summary>
        /// Turns all eight markers of the trace off and clears every selection.
        /// </summary>
        private void AllMkOff(int traceIndex)
        {
            for (int i = 0; i < 8; i++)
            {
                markers[traceIndex, i].Enabled = false;
            }
            DeselectAllMarkers(traceIndex);
        }

        private bool AtLeastOneMarkerEnabled(int traceIndex)
        {
            for (int i = 0; i < 8; i++)
            {
                if (markers[traceIndex, i].Enabled)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns the index of the lowest enabled marker. It also returns 0 when none is enabled
        /// or the index is rejected, so callers need AtLeastOneMarkerEnabled to tell these cases
        /// apart.
        /// </summary>
        private int FirstEnabledMarker(int traceIndex)
        {
            int retValue = 0;

            if (traceIndex < 0 || traceIndex >= 8)
                return retValue;


            for (int i = 0; i < 8; i++)
            {
                if (markers[traceIndex, i].Enabled)
                {
                    retValue = i;
                    break;
                }
            }
            return retValue;
        }
       
        /// <returns>true:  update plot
        ///          false: don't update the plot, another marker must be processed
        /// </returns>
        private bool UpdateMarkersState(int traceNumber, int markerNumber)
        {
            // testa - indica se o estado do Marker foi alterado (enable, diselect)
            // true: deve-se recalcular o valor da marca e repintar o Trace
            // false: a marca nao foi alterada: nao repinta o trace


            // Se DISABLED entao ENABLED e Selecionado
            if (markers[traceNumber, markerNumber].Enabled == false)
            {
                // Pressing a marker toggles it. A disabled marker is enabled and becomes the only
                // selected marker on its trace, and the method returns true.
                markers[traceNumber, markerNumber].Enabled = true;

                DeselectAllMarkers(traceNumber);
                markers[traceNumber, markerNumber].Selected = true;

            }
            // Se ENABLED e SELECTED

            else if (markers[traceNumber, markerNumber].Enabled == true &&
                markers[traceNumber, markerNumber].Selected == true)
                {

                // Disabling the selected marker hands the selection to the lowest-numbered other
                // enabled marker and returns false. With no other enabled marker, nothing stays
                // selected and the method returns true. Example: markers 0 and 3 on, 3 selected;
                // pressing 3 turns it off, selects 0 and returns false.
                markers[traceNumber, markerNumber].Enabled = false;
                markers[traceNumber, markerNumber].Selected = false;

                DeselectAllMarkers(traceNumber);

                //Check every other marker to find one that is enabled        
                for (int i = 0; i < 8; i++)
                {
                    if (i != markerNumber && markers[traceNumber, i].Enabled == true)
                    {


                        markers[traceNumber, i].Selected = true;


                        return false;
                    }
                }

            }
            else if (markers[traceNumber, markerNumber].Enabled == true &&
                markers[traceNumber, markerNumber].Selected == false)
            {

                // An enabled but unselected marker is turned off the same way, and the selection
                // does not stay where it was; it moves to the lowest other enabled marker.
                // Example: markers 0, 2 and 5 on, 5 selected; pressing 2 turns it off and selects
                // 0.
                markers[traceNumber, markerNumber].Enabled = false;

                DeselectAllMarkers(traceNumber);
                markers[traceNumber, markerNumber].Selected = false;

                //Check every other marker to find one that is enabled        
                for (int i = 0; i < 8; i++)
                {
                    if (i != markerNumber && markers[traceNumber, i].Enabled == true)
                    {

                        markers[traceNumber, i].Selected = true;


                        return false;
                    }
                }
            }

            else
            {
                markers[traceNumber, markerNumber].Enabled = false;
                DeselectAllMarkers(traceNumber);
                markers[traceNumber, markerNumber].Selected = false;

            }

            return true;

        }

        /// <summary>
        /// Shows the frequency of the selected trace's selected marker in the edit box;
        /// SelectedMarker is 1-based, and 0 or less means none. The stored frequency is first
        /// clamped into the sweep and written back. With start 100 and stop 200 MHz, a marker at
        /// 250 moves to 200 even when it is disabled and nothing is shown.
        /// </summary>
        private void DisplaySelMarkerFreq()
        {
                int i = TraceSelected - 1;
                if (SelectedMarker > 0)
                {
                    // Pegar o valor da marca 
                    double value = markers[i, SelectedMarker - 1].AbscissaValue;
                    if (value < StartFrequency.UiVal)
                    {
                        value = StartFrequency.UiVal;
                        markers[i, SelectedMarker - 1].AbscissaValue = value;
                    }
                    if (value > StopFrequency.UiVal)
                    {
                        value = StopFrequency.UiVal;
                        markers[i, SelectedMarker - 1].AbscissaValue = value;
                    } 
                           
                    // Mostrar valor da marca selecionada se ela estiver enabled
                    if (markers[i, SelectedMarker - 1].Enabled == true)
                    {
                        lblParamName.Text = String.Format ("Mk{0} Freq.", SelectedMarker);
                        txtParamEdit.Text = string.Format("{0}MHz", value.ToString(FREQ_FORMAT));
                        txtParamEdit.SelectAll();

                    }
                    else
                    {
                        lblParamName.Text = "";
                        txtParamEdit.Text = "";
                    }
                }
                else
                {
                    lblParamName.Text = "";
                    txtParamEdit.Text = "";
                }
        }

        /// <summary>
        /// UpdateMarkerFrequency Range with StartEndFrequency
        /// </summary>
        private void UpdateMkFreqIdx()
        {
            // Clamps every enabled marker on each trace that is ON into the current start/stop
            // range; markers on other traces and disabled markers keep their values. The frequency
            // menu calls it after changing start or stop.
            for (int i = 0; i < 4; i++)
            {
                if (TraceStateVector[i] == TraceState.ON)
                {
                    for (int j = 0; j < 8; j++)
                    {
                        Marker mk = markers[i, j];
                        if (mk.Enabled)
                        {
                            if (mk.AbscissaValue < StartFrequency.UiVal)
                            {
                                mk.AbscissaValue = StartFrequency.UiVal;
                            }
                            if (mk.AbscissaValue > StopFrequency.UiVal)
                            {
                                mk.AbscissaValue = StopFrequency.UiVal;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clamps a frequency into [start, stop] without touching any marker: with start 10 and
        /// stop 20, 5 gives 10 and 25 gives 20.
        /// </summary>
        private double CheckMkFrequency(double freq)
        {
            double retFreq = freq;
            if (freq < StartFrequency.UiVal) retFreq = StartFrequency.UiVal;
            if (freq > StopFrequency.UiVal) retFreq = StopFrequency.UiVal;
            return retFreq;
        }
    }
}
