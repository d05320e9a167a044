/*
 * A modal list from which the user picks one serial number, returned through ComPortName once OK
 * closes the dialog with DialogResult.OK. Null entries are skipped. The current serial is
 * preselected if it is in the list, and OK is enabled only while an item is selected.
 */
using System.Drawing;
using System.Windows.Forms;

namespace VECTOR
{
    // Chooses the USB power meter (serial number) among those found
    public class SelectPort : Form
    {
        private ListBox lstPorts;
        private Button btnOk;
        private Button btnCancel;

        /// <summary>
        /// This is null when nothing is selected.
        /// </summary>
        public string ComPortName { get { return (string)lstPorts.SelectedItem; } }

        public SelectPort(string[] serials, string current)
        {
            lstPorts = new ListBox();
            lstPorts.SetBounds(10, 10, 280, 150);
            foreach (string sn in serials)
            {
                if (sn != null) lstPorts.Items.Add(sn);
            }
            // A current value that is not in the list, or is null, leaves nothing selected.
            lstPorts.SelectedItem = current;
            // The handler is attached only after the preselection. It reads btnOk, which does not
            // exist yet at this point; its first Enabled state is set after it is created.
            lstPorts.SelectedIndexChanged += (s, e) => btnOk.Enabled = lstPorts.SelectedIndex >= 0;
            btnOk = new Button();
            btnOk.Text = "OK";
            btnOk.SetBounds(90, 170, 95, 40);
            btnOk.DialogResult = DialogResult.OK;
            btnOk.Enabled = lstPorts.SelectedIndex >= 0;
            btnCancel = new Button();
            btnCancel.Text = "Cancel";
            btnCancel.SetBounds(195, 170, 95, 40);
            btnCancel.DialogResult = DialogResult.Cancel;
            Controls.AddRange(new Control[] { lstPorts, btnOk, btnCancel });
            AcceptButton = btnOk;
            CancelButton = btnCancel;
            Text = "Power meter";
            Font = new Font("Microsoft Sans Serif", 12F);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(300, 220);
        }
    }
}
