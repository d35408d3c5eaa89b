namespace MelsaFen
{
    partial class PartialPaymentPage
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
            this.metroLabel2 = new MetroFramework.Controls.MetroLabel();
            this.metroLabel3 = new MetroFramework.Controls.MetroLabel();
            this.cashOrOnCreditTextBox = new MetroFramework.Controls.MetroTextBox();
            this.creditCardTextBox = new MetroFramework.Controls.MetroTextBox();
            this.completeSalesBtn = new MetroFramework.Controls.MetroTile();
            this.metroLabel1 = new MetroFramework.Controls.MetroLabel();
            this.metroLabel5 = new MetroFramework.Controls.MetroLabel();
            this.metroTabControl1 = new MetroFramework.Controls.MetroTabControl();
            this.metroTabPage1 = new MetroFramework.Controls.MetroTabPage();
            this.metroTabPage2 = new MetroFramework.Controls.MetroTabPage();
            this.metroLabel4 = new MetroFramework.Controls.MetroLabel();
            this.onCreditTextBox = new MetroFramework.Controls.MetroTextBox();
            this.metroLabel6 = new MetroFramework.Controls.MetroLabel();
            this.warningLabel = new MetroFramework.Controls.MetroLabel();
            this.metroTabControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // metroLabel2
            // 
            this.metroLabel2.AutoSize = true;
            this.metroLabel2.Location = new System.Drawing.Point(17, 104);
            this.metroLabel2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.metroLabel2.Name = "metroLabel2";
            this.metroLabel2.Size = new System.Drawing.Size(123, 19);
            this.metroLabel2.TabIndex = 1;
            this.metroLabel2.Text = "Alınan Nakit Miktarı";
            // 
            // metroLabel3
            // 
            this.metroLabel3.AutoSize = true;
            this.metroLabel3.Location = new System.Drawing.Point(16, 165);
            this.metroLabel3.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.metroLabel3.Name = "metroLabel3";
            this.metroLabel3.Size = new System.Drawing.Size(154, 19);
            this.metroLabel3.TabIndex = 2;
            this.metroLabel3.Text = "Alınan Kredi Kartı Miktarı";
            // 
            // cashOrOnCreditTextBox
            // 
            this.cashOrOnCreditTextBox.CustomButton.Image = null;
            this.cashOrOnCreditTextBox.CustomButton.Location = new System.Drawing.Point(141, 1);
            this.cashOrOnCreditTextBox.CustomButton.Name = "";
            this.cashOrOnCreditTextBox.CustomButton.Size = new System.Drawing.Size(27, 27);
            this.cashOrOnCreditTextBox.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.cashOrOnCreditTextBox.CustomButton.TabIndex = 1;
            this.cashOrOnCreditTextBox.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.cashOrOnCreditTextBox.CustomButton.UseSelectable = true;
            this.cashOrOnCreditTextBox.CustomButton.Visible = false;
            this.cashOrOnCreditTextBox.FontSize = MetroFramework.MetroTextBoxSize.Tall;
            this.cashOrOnCreditTextBox.ForeColor = System.Drawing.SystemColors.ControlText;
            this.cashOrOnCreditTextBox.Lines = new string[0];
            this.cashOrOnCreditTextBox.Location = new System.Drawing.Point(217, 100);
            this.cashOrOnCreditTextBox.MaxLength = 32767;
            this.cashOrOnCreditTextBox.Name = "cashOrOnCreditTextBox";
            this.cashOrOnCreditTextBox.PasswordChar = '\0';
            this.cashOrOnCreditTextBox.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.cashOrOnCreditTextBox.SelectedText = "";
            this.cashOrOnCreditTextBox.SelectionLength = 0;
            this.cashOrOnCreditTextBox.SelectionStart = 0;
            this.cashOrOnCreditTextBox.Size = new System.Drawing.Size(169, 29);
            this.cashOrOnCreditTextBox.TabIndex = 6;
            this.cashOrOnCreditTextBox.UseSelectable = true;
            this.cashOrOnCreditTextBox.WaterMark = "Miktar Giriniz";
            this.cashOrOnCreditTextBox.WaterMarkColor = System.Drawing.Color.FromArgb(109, 109, 109);
            this.cashOrOnCreditTextBox.WaterMarkFont = new System.Drawing.Font("Segoe UI", 15F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            this.cashOrOnCreditTextBox.TextChanged += new System.EventHandler(this.cashOrOnCreditTextBox_TextChanged);
            this.cashOrOnCreditTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.CurrencyTextBox_KeyPress);
            // 
            // creditCardTextBox
            // 
            this.creditCardTextBox.CustomButton.Image = null;
            this.creditCardTextBox.CustomButton.Location = new System.Drawing.Point(141, 1);
            this.creditCardTextBox.CustomButton.Name = "";
            this.creditCardTextBox.CustomButton.Size = new System.Drawing.Size(27, 27);
            this.creditCardTextBox.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.creditCardTextBox.CustomButton.TabIndex = 1;
            this.creditCardTextBox.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.creditCardTextBox.CustomButton.UseSelectable = true;
            this.creditCardTextBox.CustomButton.Visible = false;
            this.creditCardTextBox.FontSize = MetroFramework.MetroTextBoxSize.Tall;
            this.creditCardTextBox.Lines = new string[0];
            this.creditCardTextBox.Location = new System.Drawing.Point(217, 161);
            this.creditCardTextBox.MaxLength = 32767;
            this.creditCardTextBox.Name = "creditCardTextBox";
            this.creditCardTextBox.PasswordChar = '\0';
            this.creditCardTextBox.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.creditCardTextBox.SelectedText = "";
            this.creditCardTextBox.SelectionLength = 0;
            this.creditCardTextBox.SelectionStart = 0;
            this.creditCardTextBox.Size = new System.Drawing.Size(169, 29);
            this.creditCardTextBox.TabIndex = 7;
            this.creditCardTextBox.UseSelectable = true;
            this.creditCardTextBox.WaterMark = "Miktar Giriniz";
            this.creditCardTextBox.WaterMarkColor = System.Drawing.Color.FromArgb(109, 109, 109);
            this.creditCardTextBox.WaterMarkFont = new System.Drawing.Font("Segoe UI", 15F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            this.creditCardTextBox.TextChanged += new System.EventHandler(this.creditCardTextBox_TextChanged);
            this.creditCardTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.CurrencyTextBox_KeyPress);
            // 
            // completeSalesBtn
            // 
            this.completeSalesBtn.ActiveControl = null;
            this.completeSalesBtn.Location = new System.Drawing.Point(240, 293);
            this.completeSalesBtn.Name = "completeSalesBtn";
            this.completeSalesBtn.Size = new System.Drawing.Size(163, 46);
            this.completeSalesBtn.Style = MetroFramework.MetroColorStyle.Green;
            this.completeSalesBtn.TabIndex = 9;
            this.completeSalesBtn.Text = "Satışı Tamamla";
            this.completeSalesBtn.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.completeSalesBtn.TileTextFontSize = MetroFramework.MetroTileTextSize.Tall;
            this.completeSalesBtn.TileTextFontWeight = MetroFramework.MetroTileTextWeight.Bold;
            this.completeSalesBtn.UseSelectable = true;
            this.completeSalesBtn.Click += new System.EventHandler(this.completeSalesBtn_Click);
            // 
            // metroLabel1
            // 
            this.metroLabel1.AutoSize = true;
            this.metroLabel1.FontSize = MetroFramework.MetroLabelSize.Tall;
            this.metroLabel1.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.metroLabel1.Location = new System.Drawing.Point(389, 104);
            this.metroLabel1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.metroLabel1.Name = "metroLabel1";
            this.metroLabel1.Size = new System.Drawing.Size(29, 25);
            this.metroLabel1.TabIndex = 10;
            this.metroLabel1.Text = "TL";
            // 
            // metroLabel5
            // 
            this.metroLabel5.AutoSize = true;
            this.metroLabel5.FontSize = MetroFramework.MetroLabelSize.Tall;
            this.metroLabel5.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.metroLabel5.Location = new System.Drawing.Point(389, 165);
            this.metroLabel5.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.metroLabel5.Name = "metroLabel5";
            this.metroLabel5.Size = new System.Drawing.Size(29, 25);
            this.metroLabel5.TabIndex = 11;
            this.metroLabel5.Text = "TL";
            // 
            // metroTabControl1
            // 
            this.metroTabControl1.Controls.Add(this.metroTabPage1);
            this.metroTabControl1.Controls.Add(this.metroTabPage2);
            this.metroTabControl1.Location = new System.Drawing.Point(0, 27);
            this.metroTabControl1.Margin = new System.Windows.Forms.Padding(2);
            this.metroTabControl1.Name = "metroTabControl1";
            this.metroTabControl1.SelectedIndex = 0;
            this.metroTabControl1.Size = new System.Drawing.Size(463, 43);
            this.metroTabControl1.TabIndex = 12;
            this.metroTabControl1.UseSelectable = true;
            this.metroTabControl1.SelectedIndexChanged += new System.EventHandler(this.metroTabControl1_SelectedIndexChanged);
            // 
            // metroTabPage1
            // 
            this.metroTabPage1.Font = new System.Drawing.Font("Microsoft Sans Serif", 13.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            this.metroTabPage1.HorizontalScrollbarBarColor = true;
            this.metroTabPage1.HorizontalScrollbarHighlightOnWheel = false;
            this.metroTabPage1.HorizontalScrollbarSize = 8;
            this.metroTabPage1.Location = new System.Drawing.Point(4, 38);
            this.metroTabPage1.Margin = new System.Windows.Forms.Padding(2);
            this.metroTabPage1.Name = "metroTabPage1";
            this.metroTabPage1.Size = new System.Drawing.Size(455, 1);
            this.metroTabPage1.TabIndex = 0;
            this.metroTabPage1.Text = "Nakit - K.Kartı";
            this.metroTabPage1.VerticalScrollbarBarColor = true;
            this.metroTabPage1.VerticalScrollbarHighlightOnWheel = false;
            this.metroTabPage1.VerticalScrollbarSize = 8;
            // 
            // metroTabPage2
            // 
            this.metroTabPage2.HorizontalScrollbarBarColor = true;
            this.metroTabPage2.HorizontalScrollbarHighlightOnWheel = false;
            this.metroTabPage2.HorizontalScrollbarSize = 8;
            this.metroTabPage2.Location = new System.Drawing.Point(4, 38);
            this.metroTabPage2.Margin = new System.Windows.Forms.Padding(2);
            this.metroTabPage2.Name = "metroTabPage2";
            this.metroTabPage2.Size = new System.Drawing.Size(379, 1);
            this.metroTabPage2.TabIndex = 1;
            this.metroTabPage2.Text = "Cari";
            this.metroTabPage2.VerticalScrollbarBarColor = true;
            this.metroTabPage2.VerticalScrollbarHighlightOnWheel = false;
            this.metroTabPage2.VerticalScrollbarSize = 8;
            // 
            // metroLabel4
            // 
            this.metroLabel4.AutoSize = true;
            this.metroLabel4.FontSize = MetroFramework.MetroLabelSize.Tall;
            this.metroLabel4.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.metroLabel4.Location = new System.Drawing.Point(389, 233);
            this.metroLabel4.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.metroLabel4.Name = "metroLabel4";
            this.metroLabel4.Size = new System.Drawing.Size(29, 25);
            this.metroLabel4.TabIndex = 15;
            this.metroLabel4.Text = "TL";
            // 
            // onCreditTextBox
            // 
            this.onCreditTextBox.CustomButton.Image = null;
            this.onCreditTextBox.CustomButton.Location = new System.Drawing.Point(141, 1);
            this.onCreditTextBox.CustomButton.Name = "";
            this.onCreditTextBox.CustomButton.Size = new System.Drawing.Size(27, 27);
            this.onCreditTextBox.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.onCreditTextBox.CustomButton.TabIndex = 1;
            this.onCreditTextBox.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.onCreditTextBox.CustomButton.UseSelectable = true;
            this.onCreditTextBox.CustomButton.Visible = false;
            this.onCreditTextBox.FontSize = MetroFramework.MetroTextBoxSize.Tall;
            this.onCreditTextBox.Lines = new string[0];
            this.onCreditTextBox.Location = new System.Drawing.Point(217, 229);
            this.onCreditTextBox.MaxLength = 32767;
            this.onCreditTextBox.Name = "onCreditTextBox";
            this.onCreditTextBox.PasswordChar = '\0';
            this.onCreditTextBox.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.onCreditTextBox.SelectedText = "";
            this.onCreditTextBox.SelectionLength = 0;
            this.onCreditTextBox.SelectionStart = 0;
            this.onCreditTextBox.Size = new System.Drawing.Size(169, 29);
            this.onCreditTextBox.TabIndex = 8;
            this.onCreditTextBox.UseSelectable = true;
            this.onCreditTextBox.WaterMark = "Miktar Giriniz";
            this.onCreditTextBox.WaterMarkColor = System.Drawing.Color.FromArgb(109, 109, 109);
            this.onCreditTextBox.WaterMarkFont = new System.Drawing.Font("Segoe UI", 15F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            this.onCreditTextBox.TextChanged += new System.EventHandler(this.onCreditTextBox_TextChanged);
            // 
            // metroLabel6
            // 
            this.metroLabel6.AutoSize = true;
            this.metroLabel6.Location = new System.Drawing.Point(17, 233);
            this.metroLabel6.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.metroLabel6.Name = "metroLabel6";
            this.metroLabel6.Size = new System.Drawing.Size(117, 19);
            this.metroLabel6.TabIndex = 13;
            this.metroLabel6.Text = "Alınan Cari Miktarı";
            // 
            // warningLabel
            // 
            this.warningLabel.AutoSize = true;
            this.warningLabel.ForeColor = System.Drawing.Color.DarkRed;
            this.warningLabel.Location = new System.Drawing.Point(14, 72);
            this.warningLabel.Name = "warningLabel";
            this.warningLabel.Size = new System.Drawing.Size(94, 19);
            this.warningLabel.TabIndex = 16;
            this.warningLabel.Text = " Büyük olamaz";
            this.warningLabel.UseCustomForeColor = true;
            this.warningLabel.Visible = false;
            // 
            // PartialPaymentPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(462, 350);
            this.Controls.Add(this.warningLabel);
            this.Controls.Add(this.metroLabel4);
            this.Controls.Add(this.onCreditTextBox);
            this.Controls.Add(this.metroLabel6);
            this.Controls.Add(this.metroTabControl1);
            this.Controls.Add(this.metroLabel5);
            this.Controls.Add(this.metroLabel1);
            this.Controls.Add(this.completeSalesBtn);
            this.Controls.Add(this.creditCardTextBox);
            this.Controls.Add(this.cashOrOnCreditTextBox);
            this.Controls.Add(this.metroLabel3);
            this.Controls.Add(this.metroLabel2);
            this.DisplayHeader = false;
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Movable = false;
            this.Name = "PartialPaymentPage";
            this.Padding = new System.Windows.Forms.Padding(15, 30, 15, 16);
            this.Resizable = false;
            this.Text = "Parçalı Ödeme Ekranı";
            this.Load += new System.EventHandler(this.PartialPaymentPage_Load);
            this.metroTabControl1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private MetroFramework.Controls.MetroLabel metroLabel2;
        private MetroFramework.Controls.MetroLabel metroLabel3;
        private MetroFramework.Controls.MetroTextBox cashOrOnCreditTextBox;
        private MetroFramework.Controls.MetroTextBox creditCardTextBox;
        private MetroFramework.Controls.MetroTile completeSalesBtn;
        private MetroFramework.Controls.MetroLabel metroLabel1;
        private MetroFramework.Controls.MetroLabel metroLabel5;
        private MetroFramework.Controls.MetroTabControl metroTabControl1;
        private MetroFramework.Controls.MetroTabPage metroTabPage1;
        private MetroFramework.Controls.MetroTabPage metroTabPage2;
        private MetroFramework.Controls.MetroLabel metroLabel4;
        private MetroFramework.Controls.MetroTextBox onCreditTextBox;
        private MetroFramework.Controls.MetroLabel metroLabel6;
        private MetroFramework.Controls.MetroLabel warningLabel;
    }
}
