/*
 * Provides a flat-style button whose look is chosen from two flags, Active and Enabled. SetColors
 * stores seven colours and repaints at once. SetState changes Active only in Toggle mode and
 * repaints. DrawButton maps the four Enabled/Active combinations to a background and text colour,
 * so changing Enabled alone does not repaint here; DrawButton must be called after it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace VECTOR
{
    public class FlatButton : Button
    {
        public enum TriggerMode { Toggle, Temporary};

        public Color BorderColor = Color.Gray;
        public Color ButtonActiveColorBkg = Color.Black;
        public Color ButtonNormalColorBkg = Color.Black;
        public Color ButtonActiveColorTxt = Color.Orange;
        public Color ButtonNormalColorTxt = Color.White;
        public Color ButtonActiveDisabledColorTxt = Color.Orange;
        public Color ButtonNormalDisabledColorTxt = Color.Gray;

        /// <summary>
        /// Selects the active colour set in DrawButton; only SetState (in Toggle mode) or direct
        /// assignment changes it.
        /// </summary>
        public bool Active = false;
       
        /// <summary>
        /// Keeps the inherited font size but switches to bold Microsoft Sans Serif. Hover and
        /// pressed backgrounds stay white until the first DrawButton replaces them.
        /// </summary>
        public FlatButton()
        {
            float fntSize = Font.Size;
            FlatAppearance.BorderColor = Color.White;
            FlatAppearance.BorderSize = 1;
            FlatAppearance.MouseDownBackColor = Color.White;
            FlatAppearance.MouseOverBackColor = Color.White;
            FlatStyle = FlatStyle.Flat;

            Font = new Font("Microsoft Sans Serif", fntSize, System.Drawing.FontStyle.Bold);
        }
      
        /// <summary>
        /// Defaults to Toggle, the first enum value, so SetState works even if SetButtonType is
        /// never called.
        /// </summary>
        public TriggerMode Trigger { get; set; }

        public void SetButtonType(TriggerMode TrigMode)
        {
            Trigger = TrigMode;
        }

        public void SetColors(Color BorderColorVal,
                                Color ButtonActiveColorBkgVal,
                                Color ButtonNormalColorBkgVal,
                                Color ButtonActiveColorTxtVal,
                                Color ButtonNormalColorTxtVal,
                                Color ButtonActiveDisabledColorTxtVal,
                                Color ButtonNormalDisabledColorTxtVal)
        {
            BorderColor = BorderColorVal;
            FlatAppearance.BorderColor = BorderColor;
            ButtonActiveColorBkg = ButtonActiveColorBkgVal;
            ButtonNormalColorBkg = ButtonNormalColorBkgVal;
            ButtonActiveColorTxt = ButtonActiveColorTxtVal;
            ButtonNormalColorTxt = ButtonNormalColorTxtVal;
            ButtonActiveDisabledColorTxt = ButtonActiveDisabledColorTxtVal;
            ButtonNormalDisabledColorTxt = ButtonNormalDisabledColorTxtVal;

            DrawButton();
        }

        /// <summary>
        /// In Temporary mode the call does nothing at all, not even a repaint.
        /// </summary>
        public void SetState(bool OnStatus)
        {
            if( Trigger == TriggerMode.Toggle )
            {
                Active = OnStatus;
                DrawButton();
            }
        }

        /// <summary>
        /// Disabled buttons keep their active or normal background and switch only the text colour.
        /// Hover and pressed colours are set equal to the background in all four cases, so the flat
        /// button does not change colour when pointed at or clicked.
        /// </summary>
        public void DrawButton()
        {
            if (Enabled == false)
            {
                if (Active == true)
                {
                    BackColor = ButtonActiveColorBkg;
                    ForeColor = ButtonActiveDisabledColorTxt;
                    FlatAppearance.MouseOverBackColor = ButtonActiveColorBkg;
                    FlatAppearance.MouseDownBackColor = ButtonActiveColorBkg;
                }
                else
                {
                    BackColor = ButtonNormalColorBkg;
                    ForeColor = ButtonNormalDisabledColorTxt;
                    FlatAppearance.MouseOverBackColor = ButtonNormalColorBkg;
                    FlatAppearance.MouseDownBackColor = ButtonNormalColorBkg;
                }
            }
            else
            {
                if (Active == true)
                {
                    BackColor = ButtonActiveColorBkg;
                    ForeColor = ButtonActiveColorTxt;
                    FlatAppearance.MouseOverBackColor = ButtonActiveColorBkg;
                    FlatAppearance.MouseDownBackColor = ButtonActiveColorBkg;
                }
                else
                {
                    BackColor = ButtonNormalColorBkg;
                    ForeColor = ButtonNormalColorTxt;
                    FlatAppearance.MouseOverBackColor = ButtonNormalColorBkg;
                    FlatAppearance.MouseDownBackColor = ButtonNormalColorBkg;
                }   
            }

            // Update repaints the invalidated area immediately instead of waiting for the message
            // loop.
            Update();
        }
      
    }
}
