using System.Drawing;
using System.Windows.Forms;

namespace VECTOR
{
    public partial class VnaForm
    {
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            plotter1 = new EVRIVEX_FastPlotterControl();
            panel1 = new Panel();
            panel2 = new Panel();
            labelMM = new Label();
            lblParamName = new Label();
            txtParamEdit = new TextBox();
            btn1 = new DualFontButton();
            btn2 = new DualFontButton();
            btn3 = new DualFontButton();
            btn4 = new DualFontButton();
            btn5 = new DualFontButton();
            btn6 = new DualFontButton();
            btnTrace1 = new Button();
            btnTrace2 = new Button();
            btnTrace3 = new Button();
            btnTrace4 = new Button();
            pictureBox2 = new PictureBox();
            label1 = new Label();
            labelMode = new Label();
            lblCalibration = new Label();
            lblOvl = new Label();
            lblCpu = new Label();
            labelLevelBatt = new Label();
            pictureBatt = new PictureBox();
            pictureCharge = new PictureBox();
            pictureBoxKeyboard = new PictureBox();
            textBox1 = new TextBox();
            timer1 = new Timer(components);
            SuspendLayout();

            plotter1.Location = new Point(0, 0);
            plotter1.Size = new Size(640, 430);
            plotter1.BorderLeft = 64;
            plotter1.BorderRight = 64;
            plotter1.BorderTop = 20;
            plotter1.BorderBottom = 30;

            // soft-key column
            panel1.BackColor = Color.FromArgb(40, 40, 40);
            panel1.Location = new Point(640, 0);
            panel1.Size = new Size(160, 480);
            labelMM.ForeColor = Color.White;
            labelMM.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Bold);
            labelMM.TextAlign = ContentAlignment.MiddleCenter;
            labelMM.SetBounds(0, 2, 160, 22);
            lblParamName.ForeColor = Color.White;
            lblParamName.TextAlign = ContentAlignment.MiddleCenter;
            lblParamName.SetBounds(0, 26, 160, 20);
            lblParamName.Click += lblParamName_Click;
            txtParamEdit.Font = new Font("Microsoft Sans Serif", 10F);
            txtParamEdit.TextAlign = HorizontalAlignment.Center;
            txtParamEdit.SetBounds(4, 48, 152, 24);
            panel1.Controls.Add(labelMM);
            panel1.Controls.Add(lblParamName);
            panel1.Controls.Add(txtParamEdit);
            DualFontButton[] keys = { btn1, btn2, btn3, btn4, btn5, btn6 };
            for (int i = 0; i < keys.Length; i++)
            {
                keys[i].BackColor = Color.Gainsboro;
                keys[i].Font = new Font("Microsoft Sans Serif", 8F);
                keys[i].Font1 = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold);
                keys[i].SetBounds(2, 78 + i * 66, 156, 62);
                keys[i].TabStop = false;
                panel1.Controls.Add(keys[i]);
            }
            btn1.Click += btn1_Click;
            btn2.Click += btn2_Click;
            btn3.Click += btn3_Click;
            btn4.Click += btn4_Click;
            btn5.Click += btn5_Click;
            btn6.Click += btn6_Click;

            // bottom strip: logo, product, trace keys, CPU and battery
            panel2.BackColor = Color.Black;
            panel2.Location = new Point(0, 430);
            panel2.Size = new Size(640, 50);
            pictureBox2.BackgroundImageLayout = ImageLayout.Stretch;
            pictureBox2.SetBounds(10, 433, 35, 35);
            label1.ForeColor = Color.White;
            label1.BackColor = Color.Black;
            label1.SetBounds(50, 448, 80, 18);
            Button[] traces = { btnTrace1, btnTrace2, btnTrace3, btnTrace4 };
            for (int i = 0; i < traces.Length; i++)
            {
                traces[i].FlatStyle = FlatStyle.Flat;
                traces[i].Font = new Font("Microsoft Sans Serif", 8F, FontStyle.Bold);
                traces[i].SetBounds(185 + i * 79, 433, 76, 44);
                traces[i].TabStop = false;
            }
            btnTrace1.Click += btnTrace1_Click;
            btnTrace2.Click += btnTrace2_Click;
            btnTrace3.Click += btnTrace3_Click;
            btnTrace4.Click += btnTrace4_Click;
            lblCpu.ForeColor = Color.White;
            lblCpu.SetBounds(502, 434, 136, 18);
            pictureBatt.BackgroundImageLayout = ImageLayout.Stretch;
            pictureBatt.SetBounds(502, 456, 30, 18);
            labelLevelBatt.ForeColor = Color.White;
            labelLevelBatt.SetBounds(536, 458, 44, 18);
            pictureCharge.BackgroundImageLayout = ImageLayout.Stretch;
            pictureCharge.SetBounds(582, 456, 18, 18);
            pictureCharge.Visible = false;
            pictureBoxKeyboard.BackColor = Color.DimGray;
            pictureBoxKeyboard.SetBounds(608, 456, 28, 18);
            pictureBoxKeyboard.Visible = false;
            pictureBoxKeyboard.Click += pictureBoxKeyboard_Click;

            // messages over the plot
            labelMode.ForeColor = Color.White;
            labelMode.BackColor = Color.Black;
            labelMode.Text = STR__VNA_MODE;
            labelMode.SetBounds(560, 2, 78, 16);
            lblCalibration.ForeColor = Color.Red;
            lblCalibration.BackColor = Color.Black;
            lblCalibration.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold);
            lblCalibration.Text = "Calibrating...";
            lblCalibration.TextAlign = ContentAlignment.MiddleCenter;
            lblCalibration.SetBounds(220, 200, 200, 30);
            lblCalibration.Visible = false;
            lblOvl.ForeColor = Color.Red;
            lblOvl.BackColor = Color.Black;
            lblOvl.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Bold);
            lblOvl.Text = "OVERLOAD";
            lblOvl.SetBounds(280, 2, 90, 18);
            lblOvl.Visible = false;
            textBox1.Visible = false;

            timer1.Interval = 500;
            timer1.Tick += timer1_Tick;

            AutoScaleMode = AutoScaleMode.None;
            BackColor = Color.Black;
            ClientSize = new Size(800, 480);
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            KeyPreview = true;
            Text = "VECTOR";
            Controls.Add(lblCalibration);
            Controls.Add(lblOvl);
            Controls.Add(labelMode);
            Controls.Add(plotter1);
            Controls.Add(panel1);
            Controls.Add(pictureBox2);
            Controls.Add(label1);
            Controls.AddRange(traces);
            Controls.Add(lblCpu);
            Controls.Add(pictureBatt);
            Controls.Add(labelLevelBatt);
            Controls.Add(pictureCharge);
            Controls.Add(pictureBoxKeyboard);
            Controls.Add(textBox1);
            Controls.Add(panel2);
            Load += Form1_Load;
            FormClosing += Form1_FormClosing;
            KeyDown += Form1_KeyDown;
            Resize += Form1_Resize;
            ResumeLayout(false);
        }
    }
}
