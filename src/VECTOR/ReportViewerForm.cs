/*
 * Builds a read-only report window as a scrolling, top-down stack of controls. The stack holds the
 * logo, version, title, subtitle and date, optional operator and site lines, the plot picture, one
 * line per active trace, and then a marker table. The public constructor maps a ReportParam and a
 * marker list onto the protected one, which does all of the layout. AddMarkerRow is protected, so
 * a derived form with other columns can fill the table once the base constructor has created it.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace VECTOR
{
    // Report of the SA/PM forms: header, plot picture, active traces and marker table
    public class ReportViewerForm : Form
    {
        private FlowLayoutPanel panelReport;
        private ListView lvMarkers;
        private Button btnClose;

        /// <summary>
        /// Operator and site are passed empty, so those two lines are left out. The first column
        /// takes the trace name, and the other three take the cells each MarkerReport supplies.
        /// </summary>
        public ReportViewerForm(ReportParam rp, List<MarkerReport> markers, bool osk)
            : this(rp.Version, rp.PlotImageLogo, rp.ReportTitle, rp.ReportSubTitle, rp.ReportDateTimeString, rp.PlotImagePath,
                   new bool[] { rp.Trace1Active, rp.Trace2Active, rp.Trace3Active, rp.Trace4Active },
                   new string[] { rp.Trace1Descr, rp.Trace2Descr, rp.Trace3Descr, rp.Trace4Descr },
                   "", "", new string[] { "Trace", "Marker", "Frequency", "Value" })
        {
            // Rows are added only after the protected constructor has run, because lvMarkers is
            // created there.
            foreach (MarkerReport mk in markers)
                AddMarkerRow(mk.Trace1, mk.Trace2, mk.Trace3, mk.Trace4, mk.MkId, mk.MkFrequency, mk.Meas);
        }

        /// <summary>
        /// traceActive and traceDescr need at least four entries, since the loop reads indices 0 to
        /// 3. columns must not be empty, or the width division divides by zero.
        /// </summary>
        protected ReportViewerForm(string version, string logo, string title, string subTitle, string date, string plot,
                                   bool[] traceActive, string[] traceDescr, string operatorName, string site, string[] columns)
        {
            panelReport = new FlowLayoutPanel();
            panelReport.Dock = DockStyle.Fill;
            panelReport.FlowDirection = FlowDirection.TopDown;
            panelReport.WrapContents = false;
            panelReport.AutoScroll = true;
            panelReport.BackColor = Color.White;
            btnClose = new Button();
            btnClose.Text = "Close";
            btnClose.Dock = DockStyle.Bottom;
            btnClose.Height = 40;
            btnClose.DialogResult = DialogResult.Cancel;
            // Adding the Fill panel before the Bottom button puts the button further back in
            // z-order. The button is therefore docked first, and the panel fills only the space
            // left above it.
            Controls.Add(panelReport);
            Controls.Add(btnClose);
            CancelButton = btnClose;
            Text = title;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(800, 450);

            AddPicture(logo, new Size(160, 60));
            AddLabel(version, 9F, FontStyle.Regular);
            AddLabel(title, 14F, FontStyle.Bold);
            AddLabel(subTitle, 11F, FontStyle.Regular);
            AddLabel(date, 10F, FontStyle.Regular);
            if (!string.IsNullOrEmpty(operatorName)) AddLabel("Operator: " + operatorName, 10F, FontStyle.Regular);
            if (!string.IsNullOrEmpty(site)) AddLabel("Site: " + site, 10F, FontStyle.Regular);
            AddPicture(plot, new Size(740, 260));
            for (int i = 0; i < 4; i++)
            {
                if (traceActive[i]) AddLabel(traceDescr[i], 10F, FontStyle.Regular);
            }
            lvMarkers = new ListView();
            lvMarkers.View = View.Details;
            lvMarkers.GridLines = true;
            lvMarkers.FullRowSelect = true;
            lvMarkers.Size = new Size(740, 200);
            // Each column gets an equal share of 720 pixels; for example, four columns are 180
            // wide each, and integer division drops any remainder.
            foreach (string c in columns) lvMarkers.Columns.Add(c, 720 / columns.Length);
            panelReport.Controls.Add(lvMarkers);
        }

        protected void AddMarkerRow(bool tr1, bool tr2, bool tr3, bool tr4, params string[] cells)
        {
            // Only the first set flag names the trace, so a marker on traces 2 and 3 is listed as
            // "Trace 2". With no flag set, the first cell is left empty.
            string trace = tr1 ? "Trace 1" : tr2 ? "Trace 2" : tr3 ? "Trace 3" : tr4 ? "Trace 4" : "";
            ListViewItem item = lvMarkers.Items.Add(trace);
            item.SubItems.AddRange(cells);
        }

        private void AddLabel(string text, float size, FontStyle style)
        {
            Label lbl = new Label();
            lbl.AutoSize = true;
            lbl.Text = text;
            lbl.Font = new Font("Microsoft Sans Serif", size, style);
            panelReport.Controls.Add(lbl);
        }

        // Paths come as "file:///" URLs; the file is read into memory so the caller can write it again
        private void AddPicture(string url, Size size)
        {
            string path = url.StartsWith("file:///") ? url.Substring(8) : url;
            PictureBox pic = new PictureBox();
            pic.Size = size;
            pic.SizeMode = PictureBoxSizeMode.Zoom;
            if (File.Exists(path))
                pic.Image = new Bitmap(new MemoryStream(File.ReadAllBytes(path)));
            panelReport.Controls.Add(pic);
        }
    }
}
