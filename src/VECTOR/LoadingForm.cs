using System.Drawing;
using System.Windows.Forms;

namespace VECTOR
{
    // Start-up splash: product and the step being done
    public class LoadingForm : Form
    {
        private Label lblMsg;

        public LoadingForm()
        {
            lblMsg = new Label();
            lblMsg.Dock = DockStyle.Fill;
            lblMsg.TextAlign = ContentAlignment.MiddleCenter;
            lblMsg.Font = new Font("Microsoft Sans Serif", 14F, FontStyle.Bold);
            Controls.Add(lblMsg);
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Color.Black;
            ForeColor = Color.White;
            ClientSize = new Size(400, 150);
            ShowInTaskbar = false;
        }

        // Mono ignores Close while a modal form is active: the splash goes all the same
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == 0x0010) // WM_CLOSE
                Hide();
            base.WndProc(ref m);
        }

        public void SetLblMsg(string product, string message, string company)
        {
            lblMsg.Text = company + " " + product + "\n\nLoading...\n" + message;
            lblMsg.Refresh();
        }
    }
}
