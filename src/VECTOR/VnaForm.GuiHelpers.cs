/*
 * Manages the form's six soft-key buttons and four trace buttons, and loads the logo and form
 * icon. LoadMenu copies a menu's two label strings and background image into each soft key. The
 * underline and dim helpers restyle those keys by replacing each Font1 with a new Font built from
 * an existing one. SetTraceControl is the trace-selection path: it recolours the trace buttons
 * from TraceSelected, points the plotter at the matching curve, then either switches the trace on
 * or reloads the currently selected menu.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;
using System.Reflection;
using System.Resources;
using FTD2XX_NET;

namespace VECTOR
{
    public partial class VnaForm : Form
    {
        //--------------------------
        //
        // Gui helper functions
        //
        //--------------------------
        
        void ClearButtonUnderline()
        {
            // Clear to regular
            btn1.Font1 = new Font(btn1.Font1, FontStyle.Bold);
            btn2.Font1 = new Font(btn1.Font1, FontStyle.Bold);
            btn3.Font1 = new Font(btn1.Font1, FontStyle.Bold);
            btn4.Font1 = new Font(btn1.Font1, FontStyle.Bold);
            btn5.Font1 = new Font(btn1.Font1, FontStyle.Bold);
            btn6.Font1 = new Font(btn1.Font1, FontStyle.Bold);
        }

        /// <summary>
        /// i = 0 re-enables all six keys in bold black, and 1 to 6 disables just that key. Any
        /// other value changes nothing.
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
                // Passing a style to new Font(font, style) replaces the whole style, so a dimmed
                // key becomes italic only and loses any bold or underline.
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
        /// status true gives the key an underlined bold font, and false gives plain bold. Other
        /// keys are left as they are, unlike in SetButtonUnderline.
        /// </summary>
        void SetBtnUnderline(int btn, bool status)
        {
            switch(btn)
            {
                case 1:
                    if (status == true)
                        btn1.Font1 = new Font(btn1.Font1, FontStyle.Underline | FontStyle.Bold);
                    else btn1.Font1 = new Font(btn1.Font1, FontStyle.Bold);
                    break;
                case 2:
                    if (status == true)
                        btn2.Font1 = new Font(btn2.Font1, FontStyle.Underline | FontStyle.Bold);
                    else btn2.Font1 = new Font(btn2.Font1, FontStyle.Bold);
                    break;
                case 3:
                    if (status == true)
                        btn3.Font1 = new Font(btn3.Font1, FontStyle.Underline | FontStyle.Bold);
                    else btn3.Font1 = new Font(btn3.Font1, FontStyle.Bold);
                    break;
                case 4:
                    if (status == true)
                        btn4.Font1 = new Font(btn4.Font1, FontStyle.Underline | FontStyle.Bold);
                    else btn4.Font1 = new Font(btn4.Font1, FontStyle.Bold);
                    break;
                case 5:
                    if (status == true)
                        btn5.Font1 = new Font(btn5.Font1, FontStyle.Underline | FontStyle.Bold);
                    else btn5.Font1 = new Font(btn5.Font1, FontStyle.Bold);
                    break;
            }
        }

        /// <summary>
        /// Underlines one key and resets every other key to plain bold, so at most one key stays
        /// underlined. A buttonNumber of 0 or anything outside 1 to 6 clears the underline from all
        /// of them.
        /// </summary>
        void SetButtonUnderline(int buttonNumber)
        {
            // Set one button to underline and make sure the other have regular style
            btn1.Font1 = (buttonNumber == 1) ? new Font(btn1.Font1, FontStyle.Underline | FontStyle.Bold) : new Font(btn1.Font1, FontStyle.Bold);
            btn2.Font1 = (buttonNumber == 2) ? new Font(btn1.Font1, FontStyle.Underline | FontStyle.Bold) : new Font(btn1.Font1, FontStyle.Bold);
            btn3.Font1 = (buttonNumber == 3) ? new Font(btn1.Font1, FontStyle.Underline | FontStyle.Bold) : new Font(btn1.Font1, FontStyle.Bold);
            btn4.Font1 = (buttonNumber == 4) ? new Font(btn1.Font1, FontStyle.Underline | FontStyle.Bold) : new Font(btn1.Font1, FontStyle.Bold);
            btn5.Font1 = (buttonNumber == 5) ? new Font(btn1.Font1, FontStyle.Underline | FontStyle.Bold) : new Font(btn1.Font1, FontStyle.Bold);
            btn6.Font1 = (buttonNumber == 6) ? new Font(btn1.Font1, FontStyle.Underline | FontStyle.Bold) : new Font(btn1.Font1, FontStyle.Bold);
        }

        /// <summary>
        /// Looks up ImgResName in the assembly's embedded resource set and casts the object to
        /// Image for the control's background. A fresh ResourceManager is built on every call.
        /// </summary>
        private static void SetGuiItemBackImage(Control GuiItem, string ImgResName)
        {
            ResourceManager _rm = new ResourceManager("VECTOR.Resource1", Assembly.GetExecutingAssembly());
            Image NextImg = (Image)_rm.GetObject(ImgResName);
            GuiItem.BackgroundImage = NextImg;
        }

        /// <summary>
        /// Each key has two text lines, Text1 and Text2, filled from the menu's A and B strings.
        /// Every key's text and image are overwritten, so nothing from the previous menu stays on
        /// screen.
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

            // An empty resource name means the key has no picture, so the old background is
            // cleared rather than kept from the previous menu.
            if (menu.Btn1ImgResName != "")
                SetGuiItemBackImage(btn1, menu.Btn1ImgResName);
            else 
                btn1.BackgroundImage = null;

            if (menu.Btn2ImgResName != "")
                SetGuiItemBackImage(btn2, menu.Btn2ImgResName);
            else 
                btn2.BackgroundImage = null;

            if (menu.Btn3ImgResName != "")
                SetGuiItemBackImage(btn3, menu.Btn3ImgResName);
            else 
                btn3.BackgroundImage = null;

            if (menu.Btn4ImgResName != "")
                SetGuiItemBackImage(btn4, menu.Btn4ImgResName);
            else 
                btn4.BackgroundImage = null;

            if (menu.Btn5ImgResName != "")
                SetGuiItemBackImage(btn5, menu.Btn5ImgResName);
            else 
                btn5.BackgroundImage = null;

            if (menu.Btn6ImgResName != "")
                SetGuiItemBackImage(btn6, menu.Btn6ImgResName);
            else 
                btn6.BackgroundImage = null;

        }

        /// <summary>
        /// TraceSelected is 1-based (1 to 4) and must be set before this is called. SetTraceBtns
        /// and the plotter selection both read it.
        /// </summary>
        private void SetTraceControl()
        {
            try
            {
                SetTraceBtns();
                // Even zero-based indices go to the left selection and odd ones to the right. For
                // example, trace 3 gives 2, which is left; trace 2 gives 1, which is right. Only
                // one side is updated per call, so the other keeps its previous curve.
                int selCurve = TraceSelected - 1;
                if (selCurve % 2 == 0)
                    plotter1.CurveSelectedLeftIdx = selCurve;
                else
                    plotter1.CurveSelectedRightIdx = selCurve;
                // The grid is redrawn straight away so the new selection shows even when the trace
                // is already on.
                plotter1.RedrawGrid();
               
                // Selecting a trace that is OFF turns it ON, shows it, opens the trace menu,
                // updates button text, raises SetMeasFlag and re-initialises the plot. Selecting
                // one that is already ON does none of this and only refreshes the menu.
                if (TraceStateVector[TraceSelected - 1] == TraceState.OFF)
                {
                    TraceStateVector[TraceSelected - 1] = TraceState.ON;
                    ShowTrace();  
                    LoadMenuTrace(0);
                    UpdateTraceButtonText();
                    SetMeasFlag = true;
                    SetPlotGridType();
                    InitPlot(false);
                }
                else
                {
                    // SCALE, TRACE and the two normal-marker menus are reloaded so they reflect
                    // the new trace. Any other menu is replaced by the trace menu.
                    if (SelectedMenu ==  MenuList.SCALE)
                        LoadMenuScale(1);
                    else if (SelectedMenu == MenuList.TRACE)
                        LoadMenuTrace(0);
                    else if (SelectedMenu == MenuList.MARKER_NORMAL_1)
                        LoadMenuNormalMarker_1();
                    else if(SelectedMenu == MenuList.MARKER_NORMAL_2)
                        LoadMenuNormalMarker_2();
                    else
                        LoadMenuTrace(0);
                }
            
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The selected trace button is inverted, with black text on its trace colour. The other
        /// three show their colour as text on dim gray. Each trace keeps a fixed colour: yellow,
        /// aqua, lime and coral for traces 1 to 4.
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
                // Values outside 1 to 4 leave all four buttons as they were.
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns false with out_string empty when the input contains no digit, '.' or ','.
        /// Otherwise it cuts everything after the last such character and returns true.
        /// </summary>
        static bool ExtractNumFromString(string input_string, out string out_string)
        {
            out_string = "";
            string temp_out_string = "";
            bool success = false;
            // Only the last numeric character is searched for, so leading text is kept. For
            // example, "12.5 MHz" has its last match at index 3, giving "12.5". "Gain 3 dB" gives
            // "Gain 3".
            int last_num_indx = input_string.LastIndexOfAny(new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', '.', ',' });

            // If number found
            if (last_num_indx >= 0)
            {
                success = true;
                temp_out_string = input_string.Substring(0, last_num_indx + 1);
                out_string = string.Format(new CultureInfo("en-US"), temp_out_string);
            }

            return success;
        }
        
        /// <summary>
        /// Each overload ignores its arguments and always returns 0.
        /// </summary>
        int Fnull() { return 0;}
        int Fnull(int val) { return 0;}
        int Fnull(double val) { return 0; }
        int Fnull(VECTOR.IncrDirection IncrDir, double IncrCount) { return 0; }

        /// <summary>
        /// Loads a logo image and form icon from the embedded resources, choosing them from the
        /// company string reported by the device hardware. The picture box size and position change
        /// with the chosen logo.
        /// </summary>
        private void LoadLogo()
        {
            ResourceManager _rm = new ResourceManager("VECTOR.Resource1", Assembly.GetExecutingAssembly());
            Bitmap LogoImage = (Bitmap)_rm.GetObject("RENSARALogo");
            Icon LogoIcon = (Icon)_rm.GetObject("RensaRa");
            // The wide 83 x 23 logo sits at y = 447. The other logo is 35 x 35 at y = 433, so
            // their lower edges land at 470 and 468.
            if (DeviceInfoHw.Company == "RENSARA")
            {
                LogoImage = (Bitmap)_rm.GetObject("RensaRaLogo");
                pictureBox2.Size = new Size(83, 23);
                pictureBox2.Location = new Point(10, 447);
                LogoIcon = (Icon)_rm.GetObject("RensaRa");
            }
            else
            {
                LogoImage = (Bitmap)_rm.GetObject("logoEvrivex");
                pictureBox2.Size = new Size(35, 35);
                pictureBox2.Location = new Point(10, 433);
                LogoIcon = (Icon)_rm.GetObject("logoeladnew");
            }
            this.Icon = LogoIcon;
            // The product-name label is placed 5 px to the right of the logo. This gives x = 10 +
            // 83 + 5 = 98 for the wide logo, or 10 + 35 + 5 = 50 for the square one.
            label1.Location = new Point(pictureBox2.Location.X + pictureBox2.Size.Width + 5, 448);
            label1.Text = DeviceInfoHw.NameProduct;
            pictureBox2.BackgroundImage = LogoImage;
        }
    }
}
