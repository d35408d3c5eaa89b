namespace MelsaFen.Component.ProductUpdate {
    partial class BasketProductEditRule {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BasketProductEditRule));
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.salesPercentmetroRadioButton = new MetroFramework.Controls.MetroRadioButton();
            this.salesUnitMetroRadioButton = new MetroFramework.Controls.MetroRadioButton();
            this.salesPriceOrPercentTextBox = new MetroFramework.Controls.MetroTextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.buyingPercentmetroRadioButton = new MetroFramework.Controls.MetroRadioButton();
            this.buyingUnitMetroRadioButton = new MetroFramework.Controls.MetroRadioButton();
            this.buyingPriceOrPercentTextBox = new MetroFramework.Controls.MetroTextBox();
            this.priceRound = new MetroFramework.Controls.MetroComboBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.cancelButton = new MetroFramework.Controls.MetroTile();
            this.editRowButton = new MetroFramework.Controls.MetroTile();
            this.registerInfo = new MetroFramework.Controls.MetroLabel();
            this.metroPanel1 = new MetroFramework.Controls.MetroPanel();
            this.metroLabel2 = new MetroFramework.Controls.MetroLabel();
            this.groupBox2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.metroPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.salesPercentmetroRadioButton);
            this.groupBox2.Controls.Add(this.salesUnitMetroRadioButton);
            this.groupBox2.Controls.Add(this.salesPriceOrPercentTextBox);
            this.groupBox2.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic);
            this.groupBox2.Location = new System.Drawing.Point(3, 3);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(297, 64);
            this.groupBox2.TabIndex = 70;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Satış Fiyatı Artışı";
            // 
            // salesPercentmetroRadioButton
            // 
            this.salesPercentmetroRadioButton.FontSize = MetroFramework.MetroCheckBoxSize.Medium;
            this.salesPercentmetroRadioButton.FontWeight = MetroFramework.MetroCheckBoxWeight.Light;
            this.salesPercentmetroRadioButton.Location = new System.Drawing.Point(183, 40);
            this.salesPercentmetroRadioButton.Name = "salesPercentmetroRadioButton";
            this.salesPercentmetroRadioButton.Size = new System.Drawing.Size(111, 19);
            this.salesPercentmetroRadioButton.TabIndex = 5;
            this.salesPercentmetroRadioButton.Text = "Yüzdelik";
            this.salesPercentmetroRadioButton.UseSelectable = true;
            // 
            // salesUnitMetroRadioButton
            // 
            this.salesUnitMetroRadioButton.FontSize = MetroFramework.MetroCheckBoxSize.Medium;
            this.salesUnitMetroRadioButton.FontWeight = MetroFramework.MetroCheckBoxWeight.Light;
            this.salesUnitMetroRadioButton.Location = new System.Drawing.Point(183, 15);
            this.salesUnitMetroRadioButton.Name = "salesUnitMetroRadioButton";
            this.salesUnitMetroRadioButton.Size = new System.Drawing.Size(108, 19);
            this.salesUnitMetroRadioButton.TabIndex = 4;
            this.salesUnitMetroRadioButton.Text = "TL";
            this.salesUnitMetroRadioButton.UseSelectable = true;
            // 
            // salesPriceOrPercentTextBox
            // 
            this.salesPriceOrPercentTextBox.CustomButton.Image = null;
            this.salesPriceOrPercentTextBox.CustomButton.Location = new System.Drawing.Point(140, 1);
            this.salesPriceOrPercentTextBox.CustomButton.Name = "";
            this.salesPriceOrPercentTextBox.CustomButton.Size = new System.Drawing.Size(27, 27);
            this.salesPriceOrPercentTextBox.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.salesPriceOrPercentTextBox.CustomButton.TabIndex = 1;
            this.salesPriceOrPercentTextBox.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.salesPriceOrPercentTextBox.CustomButton.UseSelectable = true;
            this.salesPriceOrPercentTextBox.CustomButton.Visible = false;
            this.salesPriceOrPercentTextBox.FontSize = MetroFramework.MetroTextBoxSize.Tall;
            this.salesPriceOrPercentTextBox.Lines = new string[0];
            this.salesPriceOrPercentTextBox.Location = new System.Drawing.Point(9, 24);
            this.salesPriceOrPercentTextBox.Margin = new System.Windows.Forms.Padding(1, 3, 1, 3);
            this.salesPriceOrPercentTextBox.MaxLength = 7;
            this.salesPriceOrPercentTextBox.Name = "salesPriceOrPercentTextBox";
            this.salesPriceOrPercentTextBox.PasswordChar = '\0';
            this.salesPriceOrPercentTextBox.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.salesPriceOrPercentTextBox.SelectedText = "";
            this.salesPriceOrPercentTextBox.SelectionLength = 0;
            this.salesPriceOrPercentTextBox.SelectionStart = 0;
            this.salesPriceOrPercentTextBox.Size = new System.Drawing.Size(168, 29);
            this.salesPriceOrPercentTextBox.TabIndex = 1;
            this.salesPriceOrPercentTextBox.UseSelectable = true;
            this.salesPriceOrPercentTextBox.WaterMark = "Tutar ya da Oran giriniz";
            this.salesPriceOrPercentTextBox.WaterMarkColor = System.Drawing.Color.FromArgb(109, 109, 109);
            this.salesPriceOrPercentTextBox.WaterMarkFont = new System.Drawing.Font("Segoe UI", 15F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            this.salesPriceOrPercentTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.salesPriceOrPercentTextBox_KeyPress);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.buyingPercentmetroRadioButton);
            this.groupBox1.Controls.Add(this.buyingUnitMetroRadioButton);
            this.groupBox1.Controls.Add(this.buyingPriceOrPercentTextBox);
            this.groupBox1.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic);
            this.groupBox1.Location = new System.Drawing.Point(3, 73);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(297, 64);
            this.groupBox1.TabIndex = 69;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Alış Fiyatı Artışı";
            // 
            // buyingPercentmetroRadioButton
            // 
            this.buyingPercentmetroRadioButton.FontSize = MetroFramework.MetroCheckBoxSize.Medium;
            this.buyingPercentmetroRadioButton.FontWeight = MetroFramework.MetroCheckBoxWeight.Light;
            this.buyingPercentmetroRadioButton.Location = new System.Drawing.Point(183, 39);
            this.buyingPercentmetroRadioButton.Name = "buyingPercentmetroRadioButton";
            this.buyingPercentmetroRadioButton.Size = new System.Drawing.Size(108, 19);
            this.buyingPercentmetroRadioButton.TabIndex = 8;
            this.buyingPercentmetroRadioButton.Text = "Yüzdelik";
            this.buyingPercentmetroRadioButton.UseSelectable = true;
            // 
            // buyingUnitMetroRadioButton
            // 
            this.buyingUnitMetroRadioButton.FontSize = MetroFramework.MetroCheckBoxSize.Medium;
            this.buyingUnitMetroRadioButton.FontWeight = MetroFramework.MetroCheckBoxWeight.Light;
            this.buyingUnitMetroRadioButton.Location = new System.Drawing.Point(183, 14);
            this.buyingUnitMetroRadioButton.Name = "buyingUnitMetroRadioButton";
            this.buyingUnitMetroRadioButton.Size = new System.Drawing.Size(108, 19);
            this.buyingUnitMetroRadioButton.TabIndex = 7;
            this.buyingUnitMetroRadioButton.Text = "TL";
            this.buyingUnitMetroRadioButton.UseSelectable = true;
            // 
            // buyingPriceOrPercentTextBox
            // 
            this.buyingPriceOrPercentTextBox.CustomButton.Image = null;
            this.buyingPriceOrPercentTextBox.CustomButton.Location = new System.Drawing.Point(140, 1);
            this.buyingPriceOrPercentTextBox.CustomButton.Name = "";
            this.buyingPriceOrPercentTextBox.CustomButton.Size = new System.Drawing.Size(27, 27);
            this.buyingPriceOrPercentTextBox.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.buyingPriceOrPercentTextBox.CustomButton.TabIndex = 1;
            this.buyingPriceOrPercentTextBox.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.buyingPriceOrPercentTextBox.CustomButton.UseSelectable = true;
            this.buyingPriceOrPercentTextBox.CustomButton.Visible = false;
            this.buyingPriceOrPercentTextBox.FontSize = MetroFramework.MetroTextBoxSize.Tall;
            this.buyingPriceOrPercentTextBox.Lines = new string[0];
            this.buyingPriceOrPercentTextBox.Location = new System.Drawing.Point(9, 24);
            this.buyingPriceOrPercentTextBox.Margin = new System.Windows.Forms.Padding(1, 3, 1, 3);
            this.buyingPriceOrPercentTextBox.MaxLength = 7;
            this.buyingPriceOrPercentTextBox.Name = "buyingPriceOrPercentTextBox";
            this.buyingPriceOrPercentTextBox.PasswordChar = '\0';
            this.buyingPriceOrPercentTextBox.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.buyingPriceOrPercentTextBox.SelectedText = "";
            this.buyingPriceOrPercentTextBox.SelectionLength = 0;
            this.buyingPriceOrPercentTextBox.SelectionStart = 0;
            this.buyingPriceOrPercentTextBox.Size = new System.Drawing.Size(168, 29);
            this.buyingPriceOrPercentTextBox.TabIndex = 6;
            this.buyingPriceOrPercentTextBox.UseSelectable = true;
            this.buyingPriceOrPercentTextBox.WaterMark = "Tutar ya da Oran giriniz";
            this.buyingPriceOrPercentTextBox.WaterMarkColor = System.Drawing.Color.FromArgb(109, 109, 109);
            this.buyingPriceOrPercentTextBox.WaterMarkFont = new System.Drawing.Font("Segoe UI", 15F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            this.buyingPriceOrPercentTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.buyingPriceOrPercentTextBox_KeyPress);
            // 
            // priceRound
            // 
            this.priceRound.Cursor = System.Windows.Forms.Cursors.Default;
            this.priceRound.FormattingEnabled = true;
            this.priceRound.ItemHeight = 23;
            this.priceRound.Items.AddRange(new object[] {
            "Tam sayıya yuvarla",
            "0.25'in katına yuvarla"});
            this.priceRound.Location = new System.Drawing.Point(12, 143);
            this.priceRound.Name = "priceRound";
            this.priceRound.PromptText = "Ondalıklı Sayı Durumu *";
            this.priceRound.Size = new System.Drawing.Size(288, 29);
            this.priceRound.TabIndex = 68;
            this.priceRound.UseSelectable = true;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.cancelButton);
            this.panel2.Controls.Add(this.editRowButton);
            this.panel2.Location = new System.Drawing.Point(3, 224);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(297, 78);
            this.panel2.TabIndex = 71;
            // 
            // cancelButton
            // 
            this.cancelButton.ActiveControl = null;
            this.cancelButton.Location = new System.Drawing.Point(-3, 16);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(134, 58);
            this.cancelButton.Style = MetroFramework.MetroColorStyle.Red;
            this.cancelButton.TabIndex = 16;
            this.cancelButton.Text = "İptal";
            this.cancelButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.cancelButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.cancelButton.TileImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.cancelButton.TileTextFontSize = MetroFramework.MetroTileTextSize.Tall;
            this.cancelButton.TileTextFontWeight = MetroFramework.MetroTileTextWeight.Bold;
            this.cancelButton.UseSelectable = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // editRowButton
            // 
            this.editRowButton.ActiveControl = null;
            this.editRowButton.Location = new System.Drawing.Point(160, 16);
            this.editRowButton.Name = "editRowButton";
            this.editRowButton.Size = new System.Drawing.Size(134, 58);
            this.editRowButton.Style = MetroFramework.MetroColorStyle.Green;
            this.editRowButton.TabIndex = 15;
            this.editRowButton.Text = "Düzenle";
            this.editRowButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.editRowButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.editRowButton.TileImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.editRowButton.TileTextFontSize = MetroFramework.MetroTileTextSize.Tall;
            this.editRowButton.TileTextFontWeight = MetroFramework.MetroTileTextWeight.Bold;
            this.editRowButton.UseSelectable = true;
            this.editRowButton.Click += new System.EventHandler(this.editRowButton_Click);
            // 
            // registerInfo
            // 
            this.registerInfo.ForeColor = System.Drawing.Color.FromArgb(192, 0, 0);
            this.registerInfo.Location = new System.Drawing.Point(3, 175);
            this.registerInfo.Name = "registerInfo";
            this.registerInfo.Size = new System.Drawing.Size(294, 19);
            this.registerInfo.TabIndex = 72;
            this.registerInfo.Text = "Not: *' lı alanları doldurunuz. ";
            this.registerInfo.UseCustomForeColor = true;
            // 
            // metroPanel1
            // 
            this.metroPanel1.Controls.Add(this.metroLabel2);
            this.metroPanel1.Controls.Add(this.panel2);
            this.metroPanel1.Controls.Add(this.registerInfo);
            this.metroPanel1.Controls.Add(this.groupBox2);
            this.metroPanel1.Controls.Add(this.priceRound);
            this.metroPanel1.Controls.Add(this.groupBox1);
            this.metroPanel1.HorizontalScrollbarBarColor = true;
            this.metroPanel1.HorizontalScrollbarHighlightOnWheel = false;
            this.metroPanel1.HorizontalScrollbarSize = 10;
            this.metroPanel1.Location = new System.Drawing.Point(1, 29);
            this.metroPanel1.Name = "metroPanel1";
            this.metroPanel1.Size = new System.Drawing.Size(306, 303);
            this.metroPanel1.TabIndex = 73;
            this.metroPanel1.VerticalScrollbarBarColor = true;
            this.metroPanel1.VerticalScrollbarHighlightOnWheel = false;
            this.metroPanel1.VerticalScrollbarSize = 10;
            // 
            // metroLabel2
            // 
            this.metroLabel2.ForeColor = System.Drawing.Color.FromArgb(192, 0, 0);
            this.metroLabel2.Location = new System.Drawing.Point(3, 194);
            this.metroLabel2.Name = "metroLabel2";
            this.metroLabel2.Size = new System.Drawing.Size(294, 19);
            this.metroLabel2.TabIndex = 73;
            this.metroLabel2.Text = "Alış veya satış fiyatlarından en az birini giriniz.";
            this.metroLabel2.UseCustomForeColor = true;
            // 
            // BasketProductEditRule
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(312, 336);
            this.Controls.Add(this.metroPanel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Movable = false;
            this.Name = "BasketProductEditRule";
            this.Resizable = false;
            this.TopMost = true;
            this.Load += new System.EventHandler(this.BasketProductEditRule_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.BasketProductEditRule_KeyDown);
            this.groupBox2.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.metroPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.GroupBox groupBox2;
        private MetroFramework.Controls.MetroRadioButton salesPercentmetroRadioButton;
        private MetroFramework.Controls.MetroRadioButton salesUnitMetroRadioButton;
        private MetroFramework.Controls.MetroTextBox salesPriceOrPercentTextBox;
        private System.Windows.Forms.GroupBox groupBox1;
        private MetroFramework.Controls.MetroRadioButton buyingPercentmetroRadioButton;
        private MetroFramework.Controls.MetroRadioButton buyingUnitMetroRadioButton;
        private MetroFramework.Controls.MetroTextBox buyingPriceOrPercentTextBox;
        private MetroFramework.Controls.MetroComboBox priceRound;
        private System.Windows.Forms.Panel panel2;
        private MetroFramework.Controls.MetroTile cancelButton;
        private MetroFramework.Controls.MetroTile editRowButton;
        private MetroFramework.Controls.MetroLabel registerInfo;
        private MetroFramework.Controls.MetroPanel metroPanel1;
        private MetroFramework.Controls.MetroLabel metroLabel2;
    }
}
