namespace VECTOR
{
    partial class AboutForm
    {
        /// <summary>
        /// Variabile di progettazione necessaria.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Pulire le risorse in uso.
        /// </summary>
        /// <param name="disposing">ha valore true se le risorse gestite devono essere eliminate, false in caso contrario.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Codice generato da Progettazione Windows Form

        /// <summary>
        /// Metodo necessario per il supporto della finestra di progettazione. Non modificare 
        /// il contenuto del metodo con l'editor di codice.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.AdvancedText = new System.Windows.Forms.Label();
            this.FrameworkText = new System.Windows.Forms.Label();
            this.CompanyText = new System.Windows.Forms.Label();
            this.CopyrightText = new System.Windows.Forms.Label();
            this.PnaText = new System.Windows.Forms.Label();
            this.VersionText = new System.Windows.Forms.Label();
            this.SerialNumberText = new System.Windows.Forms.Label();
            this.OsInfoText = new System.Windows.Forms.Label();
            this.UnitText = new System.Windows.Forms.Label();
            this.BtnClose = new System.Windows.Forms.Button();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackgroundImage = global::VECTOR.Properties.Resources.AboutForm;
            this.panel1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.panel1.Controls.Add(this.AdvancedText);
            this.panel1.Controls.Add(this.FrameworkText);
            this.panel1.Controls.Add(this.CompanyText);
            this.panel1.Controls.Add(this.CopyrightText);
            this.panel1.Controls.Add(this.PnaText);
            this.panel1.Controls.Add(this.VersionText);
            this.panel1.Controls.Add(this.SerialNumberText);
            this.panel1.Controls.Add(this.OsInfoText);
            this.panel1.Controls.Add(this.UnitText);
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(500, 221);
            this.panel1.TabIndex = 0;
            // 
            // AdvancedText
            // 
            this.AdvancedText.BackColor = System.Drawing.Color.Transparent;
            this.AdvancedText.ForeColor = System.Drawing.Color.White;
            this.AdvancedText.Location = new System.Drawing.Point(230, 133);
            this.AdvancedText.Name = "AdvancedText";
            this.AdvancedText.Size = new System.Drawing.Size(252, 20);
            this.AdvancedText.TabIndex = 8;
            this.AdvancedText.Text = "-";
            this.AdvancedText.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // FrameworkText
            // 
            this.FrameworkText.BackColor = System.Drawing.Color.Transparent;
            this.FrameworkText.Location = new System.Drawing.Point(230, 113);
            this.FrameworkText.Name = "FrameworkText";
            this.FrameworkText.Size = new System.Drawing.Size(252, 20);
            this.FrameworkText.TabIndex = 7;
            this.FrameworkText.Text = "-";
            this.FrameworkText.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // CompanyText
            // 
            this.CompanyText.BackColor = System.Drawing.Color.Transparent;
            this.CompanyText.ForeColor = System.Drawing.Color.White;
            this.CompanyText.Location = new System.Drawing.Point(13, 127);
            this.CompanyText.Name = "CompanyText";
            this.CompanyText.Size = new System.Drawing.Size(450, 76);
            this.CompanyText.TabIndex = 6;
            this.CompanyText.Text = "-";
            this.CompanyText.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            // 
            // CopyrightText
            // 
            this.CopyrightText.BackColor = System.Drawing.Color.Transparent;
            this.CopyrightText.Location = new System.Drawing.Point(13, 50);
            this.CopyrightText.Name = "CopyrightText";
            this.CopyrightText.Size = new System.Drawing.Size(475, 18);
            this.CopyrightText.TabIndex = 5;
            this.CopyrightText.Text = "-";
            this.CopyrightText.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // PnaText
            // 
            this.PnaText.BackColor = System.Drawing.Color.Transparent;
            this.PnaText.Font = new System.Drawing.Font("Microsoft Sans Serif", 27.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.PnaText.ForeColor = System.Drawing.Color.White;
            this.PnaText.Location = new System.Drawing.Point(13, 15);
            this.PnaText.Name = "PnaText";
            this.PnaText.Size = new System.Drawing.Size(475, 48);
            this.PnaText.TabIndex = 4;
            this.PnaText.Text = "-";
            this.PnaText.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // VersionText
            // 
            this.VersionText.BackColor = System.Drawing.Color.Transparent;
            this.VersionText.ForeColor = System.Drawing.Color.White;
            this.VersionText.Location = new System.Drawing.Point(230, 74);
            this.VersionText.Name = "VersionText";
            this.VersionText.Size = new System.Drawing.Size(252, 20);
            this.VersionText.TabIndex = 3;
            this.VersionText.Text = "-";
            this.VersionText.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // SerialNumberText
            // 
            this.SerialNumberText.BackColor = System.Drawing.Color.Transparent;
            this.SerialNumberText.ForeColor = System.Drawing.Color.White;
            this.SerialNumberText.Location = new System.Drawing.Point(230, 94);
            this.SerialNumberText.Name = "SerialNumberText";
            this.SerialNumberText.Size = new System.Drawing.Size(252, 20);
            this.SerialNumberText.TabIndex = 2;
            this.SerialNumberText.Text = "-";
            this.SerialNumberText.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // OsInfoText
            // 
            this.OsInfoText.BackColor = System.Drawing.Color.Transparent;
            this.OsInfoText.ForeColor = System.Drawing.Color.White;
            this.OsInfoText.Location = new System.Drawing.Point(230, 153);
            this.OsInfoText.Name = "OsInfoText";
            this.OsInfoText.Size = new System.Drawing.Size(252, 20);
            this.OsInfoText.TabIndex = 1;
            this.OsInfoText.Text = "-";
            this.OsInfoText.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // UnitText
            // 
            this.UnitText.BackColor = System.Drawing.Color.Transparent;
            this.UnitText.ForeColor = System.Drawing.Color.White;
            this.UnitText.Location = new System.Drawing.Point(230, 54);
            this.UnitText.Name = "UnitText";
            this.UnitText.Size = new System.Drawing.Size(252, 20);
            this.UnitText.TabIndex = 0;
            this.UnitText.Text = "-";
            this.UnitText.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // BtnClose
            // 
            this.BtnClose.BackgroundImage = global::VECTOR.Properties.Resources.ButSmallS;
            this.BtnClose.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.BtnClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.BtnClose.FlatAppearance.BorderSize = 0;
            this.BtnClose.FlatAppearance.CheckedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.BtnClose.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.BtnClose.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.BtnClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BtnClose.Font = new System.Drawing.Font("Microsoft Sans Serif", 16.125F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BtnClose.ForeColor = System.Drawing.Color.White;
            this.BtnClose.Location = new System.Drawing.Point(203, 394);
            this.BtnClose.Name = "BtnClose";
            this.BtnClose.Size = new System.Drawing.Size(90, 45);
            this.BtnClose.TabIndex = 1;
            this.BtnClose.Text = "CLOSE";
            this.BtnClose.UseVisualStyleBackColor = true;
            // 
            // AboutForm
            // 
            this.AcceptButton = this.BtnClose;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(500, 444);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.BtnClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "AboutForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "AboutForm";
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button BtnClose;
        private System.Windows.Forms.Label AdvancedText;
        private System.Windows.Forms.Label FrameworkText;
        private System.Windows.Forms.Label CompanyText;
        private System.Windows.Forms.Label CopyrightText;
        private System.Windows.Forms.Label PnaText;
        private System.Windows.Forms.Label VersionText;
        private System.Windows.Forms.Label SerialNumberText;
        private System.Windows.Forms.Label OsInfoText;
        private System.Windows.Forms.Label UnitText;
    }
}
