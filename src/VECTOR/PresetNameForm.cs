/*
 * A modal prompt for a preset name. The caller shows it and reads PresetName only after
 * DialogResult.OK. OK closes the dialog only for a non-empty name with no invalid file-name
 * characters. It also asks before replacing an existing name.xml in the given directory. In every
 * other case the dialog stays open.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace VECTOR
{
    // Asks the name a preset is saved under (without ".xml"); an existing preset is overwritten only if confirmed
    public class PresetNameForm : Form
    {
        private TextBox txtName;
        private Button btnOk;
        private Button btnCancel;
        private string presetDir;

        /// <summary>
        /// The text is trimmed on every read, so " A " is both checked and saved as "A".
        /// </summary>
        public string PresetName { get { return txtName.Text.Trim(); } }

        public PresetNameForm(string dir, string defaultName)
        {
            presetDir = dir;
            Label lbl = new Label();
            lbl.Text = "Preset name:";
            lbl.SetBounds(10, 15, 380, 25);
            txtName = new TextBox();
            txtName.Text = defaultName;
            txtName.SetBounds(10, 45, 380, 30);
            btnOk = new Button();
            btnOk.Text = "OK";
            btnOk.SetBounds(190, 90, 95, 40);
            btnOk.Click += btnOk_Click;
            btnCancel = new Button();
            btnCancel.Text = "Cancel";
            btnCancel.SetBounds(295, 90, 95, 40);
            btnCancel.DialogResult = DialogResult.Cancel;
            Controls.AddRange(new Control[] { lbl, txtName, btnOk, btnCancel });
            AcceptButton = btnOk;
            CancelButton = btnCancel;
            Text = "Save preset";
            Font = new Font("Microsoft Sans Serif", 12F);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ClientSize = new Size(400, 140);
        }

        /// <summary>
        /// Switching to Manual makes the given Location the place where the form first appears,
        /// instead of the default placement.
        /// </summary>
        public void SetPosition(Point p)
        {
            StartPosition = FormStartPosition.Manual;
            Location = p;
        }

        private void btnOk_Click(object sender, System.EventArgs e)
        {
            // A blank or invalid name is ignored without any message. The handler returns before
            // setting DialogResult, so the form stays open.
            if (PresetName == "" || PresetName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                return;
            if (File.Exists(Path.Combine(presetDir, PresetName + ".xml")) &&
                MessageBox.Show("Preset " + PresetName + " exists. Overwrite?", Text, MessageBoxButtons.YesNo) != DialogResult.Yes)
                return;
            // Setting DialogResult closes the modal form. btnOk has no DialogResult of its own, so
            // the checks above can keep the dialog open.
            DialogResult = DialogResult.OK;
        }
    }
}
