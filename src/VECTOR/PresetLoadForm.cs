/*
 * Builds a fixed-size modal picker in code: the folder path as caption, the file names in a list,
 * and Load/Cancel buttons whose DialogResult closes the dialog; SelectedPresetFname is read after
 * it closes.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace VECTOR
{
    // Lists the preset files of a folder and hands back the file name chosen
    public class PresetLoadForm : Form
    {
        private ListBox lstPresets;
        private Button btnOk;
        private Button btnCancel;

        /// <summary>
        /// Null when no item is selected.
        /// </summary>
        public string SelectedPresetFname { get { return (string)lstPresets.SelectedItem; } }

        public PresetLoadForm(IEnumerable<string> files, string dir)
        {
            Label lbl = new Label();
            lbl.Text = dir;
            lbl.SetBounds(10, 10, 380, 25);
            lstPresets = new ListBox();
            lstPresets.SetBounds(10, 40, 380, 200);
            foreach (string f in files) lstPresets.Items.Add(f);
            // The handlers read btnOk when an event fires, so wiring them before btnOk is created
            // works; Load stays disabled until an item is selected, and a double-click acts as
            // pressing it.
            lstPresets.SelectedIndexChanged += (s, e) => btnOk.Enabled = lstPresets.SelectedIndex >= 0;
            lstPresets.DoubleClick += (s, e) => btnOk.PerformClick();
            btnOk = new Button();
            btnOk.Text = "Load";
            btnOk.SetBounds(190, 250, 95, 40);
            btnOk.DialogResult = DialogResult.OK;
            btnOk.Enabled = false;
            btnCancel = new Button();
            btnCancel.Text = "Cancel";
            btnCancel.SetBounds(295, 250, 95, 40);
            btnCancel.DialogResult = DialogResult.Cancel;
            Controls.AddRange(new Control[] { lbl, lstPresets, btnOk, btnCancel });
            AcceptButton = btnOk;
            CancelButton = btnCancel;
            Text = "Load preset";
            Font = new Font("Microsoft Sans Serif", 12F);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ClientSize = new Size(400, 300);
        }

        public void SetPosition(Point p)
        {
            // Location is applied only with a Manual start position, so call this before
            // ShowDialog.
            StartPosition = FormStartPosition.Manual;
            Location = p;
        }
    }
}
