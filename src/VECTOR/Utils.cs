/*
 * Holds small helpers: one class shows and hides the Windows on-screen keyboard process, and three
 * classes hold an adjustable numeric setting clamped to a range. Each parameter class keeps a
 * displayed value (UiVal), a second value (HwVal) and an increment step, and its Incr method moves
 * UiVal by a number of steps. The int and double classes save UiVal and the step as a
 * "value;step;" string and read it back. SettingsElements gives each field's position in that
 * string.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace VECTOR
{
    public class OnScreenKeyboardInterface
    {
        
        /// <summary>
        /// WM_USER (0x400) is the Windows base for private message numbers, so the three below are
        /// 0x4C0, 0x4C1 and 0x4C5.
        /// </summary>
        public const int WM_USER = 0x400;
        public const int WM_CSKEYBOARD = WM_USER + 192;
        public const int WM_CSKEYBOARDMOVE = WM_USER + 193;
        public const int WM_CSKEYBOARDRESIZE = WM_USER + 197;


        /// <summary>
        /// Set only when this instance starts the keyboard, so hiding can kill only a process this
        /// instance launched.
        /// </summary>
        private Process oskProcess;
        public OnScreenKeyboardInterface()
        {
            // Disabling WOW64 file system redirection affects only the calling thread, so it
            // reaches Process.Start only when the same thread later shows the keyboard; the result
            // is ignored.
            CheckFsRedirection();
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool Wow64DisableWow64FsRedirection(ref IntPtr ptr);

        private void CheckFsRedirection()
        {
            IntPtr ptr = IntPtr.Zero;
            Wow64DisableWow64FsRedirection(ref ptr);

        }

        [DllImport("user32.dll")]
        private static extern int FindWindow(string _ClassName, string _WindowName);


        [DllImport("User32.DLL")]
        public static extern bool PostMessage(int hWnd, int Msg, int wParam, int lParam);


        public bool ProcessOskRunning()
        {
            // Matches any process named "osk", including one not started by this class.
            Process[] processList = Process.GetProcessesByName("osk");
            if (processList.Length == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }


        public void SetOnScreenKeyboardVisible( bool val)
        {
            if (val)
            {
                if (!ProcessOskRunning())
                {
                    // Without redirection a 32-bit process would have this System32 path sent to
                    // SysWOW64.
                    oskProcess = Process.Start(@"C:\Windows\System32\OSK.EXE");

                    int wnd = -1;
                    // The move and resize messages go to whatever handle FindWindow returns for
                    // this class and title pair.
                    wnd = FindWindow("TFirstForm", "hvkFirstForm");
                    PostMessage(wnd, WM_CSKEYBOARDMOVE, 0, 0);
                    PostMessage(wnd, WM_CSKEYBOARDRESIZE, 600, 300);
                }
            }
            else
            {

                // A keyboard started elsewhere keeps running, because oskProcess is null unless
                // this instance started it.
                if ((ProcessOskRunning()) && (oskProcess != null) && (!oskProcess.HasExited))
                {
                    oskProcess.Kill();
                    oskProcess = null;
                }
                
            }
        }

    }
    
    
    public class IntParameter
    {

        private int uiVal;
        private int hwVal;
        private int incrStep;
        public int MaxVal;
        public int MinVal;
        public int MaxStep;
        public int MinStep;
        
        /// <summary>
        /// Values above MaxVal become MaxVal and values below MinVal become MinVal; with the
        /// parameterless constructor both are 0, so every value becomes 0 until the limits are set.
        /// </summary>
        public int UiVal { get { return uiVal; } 
            set 
            {
                if (value > MaxVal)
                {
                    uiVal = MaxVal;
                }
                else if (value < MinVal)
                {
                    uiVal = MinVal;
                }
                else
                    uiVal = value;
            } 
        }
        
        public int HwVal { get { return hwVal; } 
            set 
            {
                if (value > MaxVal)
                {
                    hwVal = MaxVal;
                }
                else if (value < MinVal)
                {
                    hwVal = MinVal;
                }
                else
                    hwVal = value;
            
            }
        }
        
        public int IncrStep { get { return incrStep; } 
            set 
            {
                if (value > MaxStep)
                {
                    incrStep = MaxStep;
                }
                else if (value < MinStep)
                {
                    incrStep = MinStep;
                }
                else
                    incrStep = value;
            
            
            
            }
        }

        public IntParameter()
        {
        }

        /// <summary>
        /// Fields are assigned directly, so starting values outside the limits are not clamped.
        /// </summary>
        public IntParameter(int UiVal, int HwVal, int IncrStep, int MaxVal, int MinVal, int MaxStep, int MinStep)
        {
            this.MaxVal = MaxVal;
            this.MinVal = MinVal;
            this.MaxStep = MaxStep;
            this.MinStep = MinStep;
            uiVal = UiVal;
            hwVal = HwVal;
            incrStep = IncrStep;
        }

        public void Incr(IncrDirection IncrDir, double IncrCount)
        {
            int incVal;
            // Convert.ToInt32 rounds half to even, so a count of 2.5 gives 2 steps; a count of 0
            // still moves by MinStep after the next line.
            incVal = (Convert.ToInt32(IncrCount)) * incrStep;
            if (incVal < MinStep ) incVal = MinStep;
            // Example: step 5, count 3, MaxStep 10 gives 10; moving UiVal 95 up then stops at a
            // MaxVal of 100 through the setter.
            if (incVal > MaxStep) incVal = MaxStep;

            // Any direction other than Up subtracts.
            if (IncrDir == IncrDirection.Up)
            {
                UiVal = UiVal + incVal;
            }
            else
            {
                UiVal = UiVal - incVal;
            }
            
        }

        public void LoadFromString(string ParamStr)
        {
            try
            {
                string[] elements = ParamStr.Split(new char[] { ';' });
                // Assigned before the step is parsed, so a bad step leaves the new value in place;
                // the backing fields skip clamping, and any error, such as null input, too few
                // parts or bad number text, is swallowed.
                uiVal = Convert.ToInt32(elements[(int)SettingsElements.UiVal]);
                incrStep = Convert.ToInt32(elements[(int)SettingsElements.IncrementStep]);

            }
            catch
            {
            }
        }

        
        public void LoadIncrStepFromString(string ParamStr)
        {


            try
            {
                string[] elements = ParamStr.Split(new char[] { ';' });
                incrStep = Convert.ToInt32(elements[(int)SettingsElements.IncrementStep]);

            }
            catch
            {
            }

        }

        public string GetSettingsString()
        {
            // Writes the layout LoadFromString reads; the trailing separator only adds an empty
            // third part, which is ignored.
            return String.Format("{0};{1};", new object[]{uiVal.ToString(), incrStep.ToString()});
        }
    }

    


    /// <summary>
    /// Positions within the "value;step;" string: UiVal is part 0 and IncrementStep part 1.
    /// </summary>
    public enum SettingsElements { UiVal, IncrementStep };

    public class DoubleParameter
    {
        private double uiVal;
        private double hwVal;
        private double incrStep;
        /// <summary>
        /// Read only by SetIncrPreset; null when the seven-argument constructor is used.
        /// </summary>
        private double[] incrStepPresets;
        public double MaxVal;
        public double MinVal;
        public double MaxStep;
        public double MinStep;

        /// <summary>
        /// If MinVal is greater than MaxVal, Math.Min makes the result MaxVal.
        /// </summary>
        public double UiVal { get { return uiVal; } set { uiVal = Math.Min(Math.Max(value, MinVal), MaxVal); } }

        public double HwVal { get { return hwVal; } set { hwVal = Math.Min(Math.Max(value, MinVal), MaxVal); } }

        public double IncrStep { get { return incrStep; } set { incrStep = Math.Min(Math.Max(value, MinStep), MaxStep); } }

        public DoubleParameter(double UiVal, double HwVal, double IncrStep, double MaxVal, double MinVal, double MaxStep, double MinStep)
        {
            this.MaxVal = MaxVal;
            this.MinVal = MinVal;
            this.MaxStep = MaxStep;
            this.MinStep = MinStep;
            uiVal = UiVal;
            hwVal = HwVal;
            incrStep = IncrStep;
        }

        /// <summary>
        /// Uses the last preset as MaxStep and the first as MinStep, so the presets are expected in
        /// ascending order; an empty array throws before the body runs.
        /// </summary>
        public DoubleParameter(double UiVal, double HwVal, double IncrStep, double MaxVal, double MinVal, double[] IncrStepPresets)
            : this(UiVal, HwVal, IncrStep, MaxVal, MinVal, IncrStepPresets[IncrStepPresets.Length - 1], IncrStepPresets[0])
        {
            incrStepPresets = IncrStepPresets;
        }

        public void Incr(IncrDirection IncrDir, double IncrCount)
        {
            // The count is not rounded here, unlike the integer class.
            double incVal = Math.Min(Math.Max(IncrCount * incrStep, MinStep), MaxStep);
            UiVal = (IncrDir == IncrDirection.Up) ? UiVal + incVal : UiVal - incVal;
        }

        // moves the increment step along the preset list
        public void SetIncrPreset(IncrDirection IncrDir, int IncrCount)
        {
            if (incrStepPresets == null) return;
            // Starts from the first preset at or above the current step, so a step between presets
            // counts as the upper one; example presets {0.1, 1, 10} with step 0.5 give index 1, Up
            // by 1 gives 10, Down by 1 gives 0.1.
            int idx = Array.FindIndex(incrStepPresets, p => p >= incrStep);
            // A step above every preset counts as the last one.
            if (idx < 0) idx = incrStepPresets.Length - 1;
            idx += (IncrDir == IncrDirection.Up) ? IncrCount : -IncrCount;
            // The index is clamped to the array, and the setter clamps the chosen preset to
            // MinStep and MaxStep.
            IncrStep = incrStepPresets[Math.Min(Math.Max(idx, 0), incrStepPresets.Length - 1)];
        }

        public void LoadFromString(string ParamStr)
        {
            try
            {
                string[] elements = ParamStr.Split(new char[] { ';' });
                uiVal = Convert.ToDouble(elements[(int)SettingsElements.UiVal]);
                incrStep = Convert.ToDouble(elements[(int)SettingsElements.IncrementStep]);
            }
            catch
            {
            }
        }

        public void LoadIncrStepFromString(string ParamStr)
        {
            try
            {
                string[] elements = ParamStr.Split(new char[] { ';' });
                incrStep = Convert.ToDouble(elements[(int)SettingsElements.IncrementStep]);
            }
            catch
            {
            }
        }

        public string GetSettingsString()
        {
            // "R" writes enough digits for the value to parse back to the same double.
            return String.Format("{0};{1};", uiVal.ToString("R"), incrStep.ToString("R"));
        }
    }

    public class UshortParameter
    {
        private ushort uiVal;
        public ushort HwVal;
        /// <summary>
        /// Public fields, so neither HwVal nor IncrStep is clamped.
        /// </summary>
        public ushort IncrStep;
        public ushort MaxVal;
        public ushort MinVal;
        public ushort MaxStep;
        public ushort MinStep;

        public ushort UiVal { get { return uiVal; } set { uiVal = Math.Min(Math.Max(value, MinVal), MaxVal); } }

        public UshortParameter(ushort UiVal, ushort HwVal, ushort IncrStep, ushort MaxVal, ushort MinVal, ushort MaxStep, ushort MinStep)
        {
            this.MaxVal = MaxVal;
            this.MinVal = MinVal;
            this.MaxStep = MaxStep;
            this.MinStep = MinStep;
            uiVal = UiVal;
            this.HwVal = HwVal;
            this.IncrStep = IncrStep;
        }

        public void Incr(IncrDirection IncrDir, double IncrCount)
        {
            int incVal = Math.Min(Math.Max(Convert.ToInt32(IncrCount) * IncrStep, MinStep), MaxStep);
            // The sum is computed as int, so going below zero is clamped to MinVal before the
            // ushort cast instead of wrapping.
            UiVal = (ushort)Math.Min(Math.Max((IncrDir == IncrDirection.Up) ? uiVal + incVal : uiVal - incVal, MinVal), MaxVal);
        }
    }

}
