using System.Drawing;
using System.Windows.Forms;

namespace VECTOR
{
    partial class DTFForm
    {
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.plotter1 = new EVRIVEX_FastPlotterControl();
            this.panel1 = new Panel();
            this.labelMM = new Label();
            this.btn1 = new DualFontButton();
            this.btn2 = new DualFontButton();
            this.btn3 = new DualFontButton();
            this.btn4 = new DualFontButton();
            this.btn5 = new DualFontButton();
            this.btn6 = new DualFontButton();
            this.panel2 = new Panel();
            this.btnTrace1 = new Button();
            this.btnTrace2 = new Button();
            this.btnTrace3 = new Button();
            this.btnTrace4 = new Button();
            this.lblParamName = new Label();
            this.txtParamEdit = new TextBox();
            this.labelMode = new Label();
            this.lblCalibration = new Label();
            this.lblService = new Label();
            this.lblCpu = new Label();
            this.label1 = new Label();
            this.pictureBox2 = new PictureBox();
            this.labelLevelBatt = new Label();
            this.pictureCharge = new PictureBox();
            this.pictureBatt = new PictureBox();
            this.pictureBoxKeyboard = new PictureBox();
            this.timer1 = new Timer(this.components);
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // plotter1
            // 
            this.plotter1.Location = new Point(0, 0);
            this.plotter1.Name = "plotter1";
            this.plotter1.Size = new Size(680, 400);
            this.plotter1.BorderLeft = 64;
            this.plotter1.BorderRight = 64;
            this.plotter1.BorderTop = 20;
            this.plotter1.BorderBottom = 30;
            this.plotter1.TabStop = false;
            // 
            // panel1: menu title and the six soft keys
            // 
            this.panel1.BackColor = Color.DimGray;
            this.panel1.Controls.Add(this.labelMM);
            this.panel1.Controls.Add(this.btn1);
            this.panel1.Controls.Add(this.btn2);
            this.panel1.Controls.Add(this.btn3);
            this.panel1.Controls.Add(this.btn4);
            this.panel1.Controls.Add(this.btn5);
            this.panel1.Controls.Add(this.btn6);
            this.panel1.Location = new Point(680, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(120, 432);
            this.labelMM.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Bold);
            this.labelMM.ForeColor = Color.White;
            this.labelMM.Location = new Point(0, 2);
            this.labelMM.Name = "labelMM";
            this.labelMM.Size = new Size(120, 24);
            this.labelMM.TextAlign = ContentAlignment.MiddleCenter;
            DualFontButton[] keys = { this.btn1, this.btn2, this.btn3, this.btn4, this.btn5, this.btn6 };
            for (int i = 0; i < keys.Length; i++)
            {
                keys[i].BackColor = Color.Gainsboro;
                keys[i].Font = new Font("Microsoft Sans Serif", 8.25F);
                keys[i].Font1 = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold);
                keys[i].Location = new Point(3, 30 + 66 * i);
                keys[i].Name = "btn" + (i + 1);
                keys[i].Size = new Size(114, 62);
                keys[i].TabStop = false;
            }
            this.btn1.Click += new System.EventHandler(this.btn1_Click);
            this.btn2.Click += new System.EventHandler(this.btn2_Click);
            this.btn3.Click += new System.EventHandler(this.btn3_Click);
            this.btn4.Click += new System.EventHandler(this.btn4_Click);
            this.btn5.Click += new System.EventHandler(this.btn5_Click);
            this.btn6.Click += new System.EventHandler(this.btn6_Click);
            // 
            // panel2: trace keys and the parameter being edited
            // 
            this.panel2.BackColor = Color.Black;
            this.panel2.Controls.Add(this.btnTrace1);
            this.panel2.Controls.Add(this.btnTrace2);
            this.panel2.Controls.Add(this.btnTrace3);
            this.panel2.Controls.Add(this.btnTrace4);
            this.panel2.Controls.Add(this.lblParamName);
            this.panel2.Controls.Add(this.txtParamEdit);
            this.panel2.Location = new Point(0, 400);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(680, 32);
            Button[] traces = { this.btnTrace1, this.btnTrace2, this.btnTrace3, this.btnTrace4 };
            for (int i = 0; i < traces.Length; i++)
            {
                traces[i].BackColor = Color.DimGray;
                traces[i].FlatStyle = FlatStyle.Flat;
                traces[i].Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold);
                traces[i].Location = new Point(2 + 72 * i, 3);
                traces[i].Name = "btnTrace" + (i + 1);
                traces[i].Size = new Size(70, 26);
                traces[i].TabStop = false;
                traces[i].Text = "Tr" + (i + 1);
            }
            this.btnTrace1.Click += new System.EventHandler(this.btnTrace1_Click);
            this.btnTrace2.Click += new System.EventHandler(this.btnTrace2_Click);
            this.btnTrace3.Click += new System.EventHandler(this.btnTrace3_Click);
            this.btnTrace4.Click += new System.EventHandler(this.btnTrace4_Click);
            this.lblParamName.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold);
            this.lblParamName.ForeColor = Color.White;
            this.lblParamName.Location = new Point(294, 3);
            this.lblParamName.Name = "lblParamName";
            this.lblParamName.Size = new Size(150, 26);
            this.lblParamName.TextAlign = ContentAlignment.MiddleRight;
            this.lblParamName.Click += new System.EventHandler(this.lblParamName_Click);
            this.txtParamEdit.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Bold);
            this.txtParamEdit.Location = new Point(448, 3);
            this.txtParamEdit.Name = "txtParamEdit";
            this.txtParamEdit.Size = new Size(228, 26);
            // 
            // bottom line: logo, product, mode, CPU, keyboard, battery
            // 
            this.pictureBox2.BackgroundImageLayout = ImageLayout.Stretch;
            this.pictureBox2.Name = "pictureBox2";
            this.label1.AutoSize = true;
            this.label1.ForeColor = Color.White;
            this.label1.Name = "label1";
            this.labelMode.ForeColor = Color.White;
            this.labelMode.Location = new Point(200, 448);
            this.labelMode.Name = "labelMode";
            this.labelMode.Size = new Size(120, 20);
            this.labelMode.Text = "Distance To Fault";
            this.lblCalibration.ForeColor = Color.White;
            this.lblCalibration.Location = new Point(330, 448);
            this.lblCalibration.Name = "lblCalibration";
            this.lblCalibration.Size = new Size(80, 20);
            this.lblCalibration.Text = "Calibrating";
            this.lblCalibration.Visible = false;
            this.lblService.ForeColor = Color.Orange;
            this.lblService.Location = new Point(330, 448);
            this.lblService.Name = "lblService";
            this.lblService.Size = new Size(80, 20);
            this.lblService.Text = "Service";
            this.lblService.Visible = false;
            this.lblCpu.ForeColor = Color.White;
            this.lblCpu.Location = new Point(420, 448);
            this.lblCpu.Name = "lblCpu";
            this.lblCpu.Size = new Size(170, 20);
            this.pictureBoxKeyboard.Location = new Point(600, 440);
            this.pictureBoxKeyboard.Name = "pictureBoxKeyboard";
            this.pictureBoxKeyboard.Size = new Size(32, 32);
            this.pictureBoxKeyboard.BackColor = Color.Gainsboro;
            this.pictureBoxKeyboard.Visible = false;
            this.pictureBoxKeyboard.Click += new System.EventHandler(this.pictureBoxKeyboard_Click);
            this.pictureCharge.BackgroundImageLayout = ImageLayout.Zoom;
            this.pictureCharge.Location = new Point(660, 444);
            this.pictureCharge.Name = "pictureCharge";
            this.pictureCharge.Size = new Size(24, 24);
            this.pictureCharge.Visible = false;
            this.pictureBatt.BackgroundImageLayout = ImageLayout.Zoom;
            this.pictureBatt.Location = new Point(690, 444);
            this.pictureBatt.Name = "pictureBatt";
            this.pictureBatt.Size = new Size(40, 24);
            this.pictureBatt.Visible = false;
            this.labelLevelBatt.ForeColor = Color.White;
            this.labelLevelBatt.Location = new Point(734, 448);
            this.labelLevelBatt.Name = "labelLevelBatt";
            this.labelLevelBatt.Size = new Size(60, 20);
            this.labelLevelBatt.Visible = false;
            // 
            // timer1: CPU load and battery
            // 
            this.timer1.Interval = 500;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // DTFForm
            // 
            this.BackColor = Color.Black;
            this.ClientSize = new Size(800, 480);
            this.Controls.Add(this.plotter1);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.pictureBox2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.labelMode);
            this.Controls.Add(this.lblCalibration);
            this.Controls.Add(this.lblService);
            this.Controls.Add(this.lblCpu);
            this.Controls.Add(this.pictureBoxKeyboard);
            this.Controls.Add(this.pictureCharge);
            this.Controls.Add(this.pictureBatt);
            this.Controls.Add(this.labelLevelBatt);
            this.FormBorderStyle = FormBorderStyle.None;
            this.KeyPreview = true;
            this.Name = "DTFForm";
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "Distance To Fault";
            this.FormClosing += new FormClosingEventHandler(this.Form1_FormClosing);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.KeyDown += new KeyEventHandler(this.Form1_KeyDown);
            this.Resize += new System.EventHandler(this.Form1_Resize);
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
