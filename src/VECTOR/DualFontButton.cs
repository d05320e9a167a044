/*
 * A button that draws two centred lines of text over the normal button face. Text1 goes in the top
 * half, aligned to that half's bottom edge, and Text2 goes in the bottom half, aligned to its top,
 * so the two lines meet at the middle.
 */
using System.Drawing;
using System.Windows.Forms;

namespace VECTOR
{
    // Soft key: caption (Text1, Font1) over a state line (Text2, Font)
    public class DualFontButton : Button
    {
        private Font font1;
        private string text1 = "";
        private string text2 = "";

        /// <summary>
        /// Font1 falls back to the button's Font while unset. Each setter invalidates the button,
        /// so the next paint shows the change.
        /// </summary>
        public Font Font1 { get { return font1 ?? Font; } set { font1 = value; Invalidate(); } }
        public string Text1 { get { return text1; } set { text1 = value; Invalidate(); } }
        public string Text2 { get { return text2; } set { text2 = value; Invalidate(); } }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            base.OnPaint(pevent);
            Color txtColor = Enabled ? ForeColor : Color.Gray;
            Rectangle top = new Rectangle(0, 0, Width, Height / 2);
            // The bottom half takes Height - Height/2, so an odd height loses no row; for example,
            // 41 splits into 20 and 21.
            Rectangle bottom = new Rectangle(0, Height / 2, Width, Height - Height / 2);
            TextRenderer.DrawText(pevent.Graphics, text1, Font1, top, txtColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.Bottom | TextFormatFlags.WordEllipsis | TextFormatFlags.NoPrefix);
            TextRenderer.DrawText(pevent.Graphics, text2, Font, bottom, txtColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.Top | TextFormatFlags.WordEllipsis | TextFormatFlags.NoPrefix);
        }
    }
}
