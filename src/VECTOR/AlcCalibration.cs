/*
 * A dialog that builds one ALC calibration point from four numeric fields and passes it to the
 * function given at construction. The status line then shows an error when that function returns a
 * negative value, and otherwise echoes the values sent. The constructor places every control at
 * fixed pixel positions, using AddField for the numeric rows. Send can be pressed any number of
 * times, and each press sends the current field values. Close only cancels the dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VECTOR
{
    // Service mode output level (ALC) calibration: each point sent goes through the setter to the form's thread
    public class AlcCalibration : Form
    {
        /// <summary>
        /// This is called synchronously inside the Send click handler. A negative result is the
        /// only failure signal the form reads.
        /// </summary>
        private Func<AlcCalibrationPoint, int> SetPoint;
        private NumericUpDown numType;
        private NumericUpDown numFreq;
        private NumericUpDown numDDS;
        private NumericUpDown numDAC;
        private Button btnSend;
        private Button btnClose;
        private Label lblStatus;

        public AlcCalibration(Func<AlcCalibrationPoint, int> setter, string company, string product)
        {
            SetPoint = setter;
            numType = AddField("Calibration type", 10, 255, 0);
            // The maximum is uint.MaxValue expressed in MHz (4294.967295), with six decimals.
            // Multiplying it by 1e6 gives exactly 4294967295, so the uint cast when sending always
            // fits.
            numFreq = AddField("Frequency [MHz]", 50, uint.MaxValue / 1e6m, 6);
            numDDS = AddField("DDS", 90, ushort.MaxValue, 0);
            numDAC = AddField("DAC", 130, ushort.MaxValue, 0);
            lblStatus = new Label();
            lblStatus.SetBounds(10, 175, 380, 25);
            btnSend = new Button();
            btnSend.Text = "Send";
            btnSend.SetBounds(190, 210, 95, 40);
            btnSend.Click += btnSend_Click;
            btnClose = new Button();
            btnClose.Text = "Close";
            btnClose.SetBounds(295, 210, 95, 40);
            btnClose.DialogResult = DialogResult.Cancel;
            Controls.AddRange(new Control[] { lblStatus, btnSend, btnClose });
            CancelButton = btnClose;
            Text = company + " " + product + " - ALC calibration";
            Font = new Font("Microsoft Sans Serif", 12F);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(400, 260);
        }

        /// <summary>
        /// Adds a label and a NumericUpDown on row y. Minimum stays at the control's default of
        /// zero, so no field can go negative before the unsigned casts.
        /// </summary>
        private NumericUpDown AddField(string name, int y, decimal max, int decimals)
        {
            Label lbl = new Label();
            lbl.Text = name;
            lbl.SetBounds(10, y + 3, 180, 25);
            NumericUpDown num = new NumericUpDown();
            num.SetBounds(190, y, 200, 30);
            num.Maximum = max;
            num.DecimalPlaces = decimals;
            Controls.Add(lbl);
            Controls.Add(num);
            return num;
        }

        private void btnSend_Click(object sender, EventArgs e)
        {
            AlcCalibrationPoint p = new AlcCalibrationPoint();
            p.CalibrationType = (byte)numType.Value;
            // The decimal MHz value becomes whole Hz; for example, 1234.5 MHz gives 1234500000.
            p.Frequency = (uint)(numFreq.Value * 1000000);
            p.DDS = (ushort)numDDS.Value;
            p.DAC = (ushort)numDAC.Value;
            lblStatus.Text = SetPoint(p) < 0 ? "Error sending the point" : string.Format("Sent: {0} Hz, DDS {1}, DAC {2}", p.Frequency, p.DDS, p.DAC);
        }
    }
}
