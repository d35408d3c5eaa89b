namespace MelsaFen
{
    partial class QrLicense
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.btnSend = new MetroFramework.Controls.MetroTile();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.txtNewLicense = new MetroFramework.Controls.MetroTextBox();
            this.metroLabel3 = new MetroFramework.Controls.MetroLabel();
            this.metroLabel1 = new MetroFramework.Controls.MetroLabel();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.lblRegisterDate = new MetroFramework.Controls.MetroLabel();
            this.lblName = new MetroFramework.Controls.MetroLabel();
            this.lblSurName = new MetroFramework.Controls.MetroLabel();
            this.lblInstaller = new MetroFramework.Controls.MetroLabel();
            this.lblPhone = new MetroFramework.Controls.MetroLabel();
            this.lblAddress = new MetroFramework.Controls.MetroLabel();
            this.lblTitle = new MetroFramework.Controls.MetroLabel();
            this.metroLabel2 = new MetroFramework.Controls.MetroLabel();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnSend
            // 
            this.btnSend.ActiveControl = null;
            this.btnSend.Location = new System.Drawing.Point(443, 306);
            this.btnSend.Name = "btnSend";
            this.btnSend.Size = new System.Drawing.Size(89, 40);
            this.btnSend.Style = MetroFramework.MetroColorStyle.Green;
            this.btnSend.TabIndex = 5;
            this.btnSend.Text = "Doğrula";
            this.btnSend.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.btnSend.TileImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnSend.TileTextFontWeight = MetroFramework.MetroTileTextWeight.Bold;
            this.btnSend.UseSelectable = true;
            this.btnSend.Click += new System.EventHandler(this.btnSend_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Location = new System.Drawing.Point(23, 77);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(300, 300);
            this.pictureBox1.TabIndex = 6;
            this.pictureBox1.TabStop = false;
            // 
            // txtNewLicense
            // 
            this.txtNewLicense.CustomButton.Image = null;
            this.txtNewLicense.CustomButton.Location = new System.Drawing.Point(256, 2);
            this.txtNewLicense.CustomButton.Name = "";
            this.txtNewLicense.CustomButton.Size = new System.Drawing.Size(25, 25);
            this.txtNewLicense.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.txtNewLicense.CustomButton.TabIndex = 1;
            this.txtNewLicense.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.txtNewLicense.CustomButton.UseSelectable = true;
            this.txtNewLicense.CustomButton.Visible = false;
            this.txtNewLicense.FontSize = MetroFramework.MetroTextBoxSize.Tall;
            this.txtNewLicense.Lines = new string[0];
            this.txtNewLicense.Location = new System.Drawing.Point(345, 268);
            this.txtNewLicense.MaxLength = 50;
            this.txtNewLicense.Name = "txtNewLicense";
            this.txtNewLicense.PasswordChar = '\0';
            this.txtNewLicense.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.txtNewLicense.SelectedText = "";
            this.txtNewLicense.SelectionLength = 0;
            this.txtNewLicense.SelectionStart = 0;
            this.txtNewLicense.Size = new System.Drawing.Size(284, 30);
            this.txtNewLicense.TabIndex = 8;
            this.txtNewLicense.UseSelectable = true;
            this.txtNewLicense.WaterMarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(109)))), ((int)(((byte)(109)))), ((int)(((byte)(109)))));
            this.txtNewLicense.WaterMarkFont = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            // 
            // metroLabel3
            // 
            this.metroLabel3.AutoSize = true;
            this.metroLabel3.FontSize = MetroFramework.MetroLabelSize.Tall;
            this.metroLabel3.FontWeight = MetroFramework.MetroLabelWeight.Bold;
            this.metroLabel3.Location = new System.Drawing.Point(384, 203);
            this.metroLabel3.Name = "metroLabel3";
            this.metroLabel3.Size = new System.Drawing.Size(206, 25);
            this.metroLabel3.TabIndex = 23;
            this.metroLabel3.Text = "Destek: 0212 555 01 23";
            // 
            // metroLabel1
            // 
            this.metroLabel1.FontSize = MetroFramework.MetroLabelSize.Tall;
            this.metroLabel1.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.metroLabel1.Location = new System.Drawing.Point(329, 77);
            this.metroLabel1.Name = "metroLabel1";
            this.metroLabel1.Size = new System.Drawing.Size(316, 101);
            this.metroLabel1.TabIndex = 24;
            this.metroLabel1.Text = "Lütfen yandaki QR kodu destek ekibimizle paylaşarak ÜCRETSİZ lisans talebinde bulunun ve aşağıdaki alana lisansınızı giriniz.";
            this.metroLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.metroLabel1.WrapToLine = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.lblRegisterDate);
            this.groupBox1.Controls.Add(this.lblName);
            this.groupBox1.Controls.Add(this.lblSurName);
            this.groupBox1.Controls.Add(this.lblInstaller);
            this.groupBox1.Controls.Add(this.lblPhone);
            this.groupBox1.Controls.Add(this.lblAddress);
            this.groupBox1.Controls.Add(this.lblTitle);
            this.groupBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            this.groupBox1.Location = new System.Drawing.Point(9, 383);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(636, 191);
            this.groupBox1.TabIndex = 32;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Firma Bilgileri";
            // 
            // lblRegisterDate
            // 
            this.lblRegisterDate.FontSize = MetroFramework.MetroLabelSize.Small;
            this.lblRegisterDate.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.lblRegisterDate.Location = new System.Drawing.Point(7, 19);
            this.lblRegisterDate.Name = "lblRegisterDate";
            this.lblRegisterDate.Size = new System.Drawing.Size(307, 15);
            this.lblRegisterDate.TabIndex = 38;
            this.lblRegisterDate.Text = "Kayıt Tarihi :";
            // 
            // lblName
            // 
            this.lblName.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.lblName.Location = new System.Drawing.Point(7, 65);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(276, 18);
            this.lblName.TabIndex = 37;
            this.lblName.Text = "Ad :";
            // 
            // lblSurName
            // 
            this.lblSurName.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.lblSurName.Location = new System.Drawing.Point(289, 65);
            this.lblSurName.Name = "lblSurName";
            this.lblSurName.Size = new System.Drawing.Size(339, 18);
            this.lblSurName.TabIndex = 36;
            this.lblSurName.Text = "Soyad :";
            // 
            // lblInstaller
            // 
            this.lblInstaller.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.lblInstaller.Location = new System.Drawing.Point(7, 115);
            this.lblInstaller.Name = "lblInstaller";
            this.lblInstaller.Size = new System.Drawing.Size(622, 18);
            this.lblInstaller.TabIndex = 35;
            this.lblInstaller.Text = "Kurulum Yapan :";
            // 
            // lblPhone
            // 
            this.lblPhone.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.lblPhone.Location = new System.Drawing.Point(7, 90);
            this.lblPhone.Name = "lblPhone";
            this.lblPhone.Size = new System.Drawing.Size(622, 18);
            this.lblPhone.TabIndex = 34;
            this.lblPhone.Text = "Telefon :";
            // 
            // lblAddress
            // 
            this.lblAddress.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.lblAddress.Location = new System.Drawing.Point(7, 140);
            this.lblAddress.Name = "lblAddress";
            this.lblAddress.Size = new System.Drawing.Size(622, 40);
            this.lblAddress.TabIndex = 33;
            this.lblAddress.Text = "Adres :";
            this.lblAddress.WrapToLine = true;
            // 
            // lblTitle
            // 
            this.lblTitle.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.lblTitle.Location = new System.Drawing.Point(7, 40);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(622, 18);
            this.lblTitle.TabIndex = 32;
            this.lblTitle.Text = "Firma :";
            // 
            // metroLabel2
            // 
            this.metroLabel2.AutoSize = true;
            this.metroLabel2.FontWeight = MetroFramework.MetroLabelWeight.Bold;
            this.metroLabel2.Location = new System.Drawing.Point(433, 243);
            this.metroLabel2.Name = "metroLabel2";
            this.metroLabel2.Size = new System.Drawing.Size(109, 19);
            this.metroLabel2.TabIndex = 33;
            this.metroLabel2.Text = "Lisans Anahtarı";
            // 
            // QrLicense
            // 
            this.AcceptButton = this.btnSend;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BorderStyle = MetroFramework.Forms.MetroFormBorderStyle.FixedSingle;
            this.ClientSize = new System.Drawing.Size(650, 587);
            this.Controls.Add(this.metroLabel2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.metroLabel1);
            this.Controls.Add(this.metroLabel3);
            this.Controls.Add(this.txtNewLicense);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.btnSend);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Movable = false;
            this.Name = "QrLicense";
            this.Resizable = false;
            this.ShadowType = MetroFramework.Forms.MetroFormShadowType.None;
            this.Text = "Lisans Giriş";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.addBrand_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private MetroFramework.Controls.MetroTile btnSend;
        private System.Windows.Forms.PictureBox pictureBox1;
        private MetroFramework.Controls.MetroTextBox txtNewLicense;
        private MetroFramework.Controls.MetroLabel metroLabel3;
        private MetroFramework.Controls.MetroLabel metroLabel1;
        private System.Windows.Forms.GroupBox groupBox1;
        private MetroFramework.Controls.MetroLabel lblRegisterDate;
        private MetroFramework.Controls.MetroLabel lblName;
        private MetroFramework.Controls.MetroLabel lblSurName;
        private MetroFramework.Controls.MetroLabel lblInstaller;
        private MetroFramework.Controls.MetroLabel lblPhone;
        private MetroFramework.Controls.MetroLabel lblAddress;
        private MetroFramework.Controls.MetroLabel lblTitle;
        private MetroFramework.Controls.MetroLabel metroLabel2;
    }
}
