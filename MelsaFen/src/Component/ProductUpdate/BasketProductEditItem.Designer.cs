namespace MelsaFen.Component.ProductUpdate
{
    partial class BasketProductEditItem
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BasketProductEditItem));
            this.groupOfOptions = new System.Windows.Forms.GroupBox();
            this.metroLabel1 = new MetroFramework.Controls.MetroLabel();
            this.newSalesPrice = new MetroFramework.Controls.MetroTextBox();
            this.metroLabel2 = new MetroFramework.Controls.MetroLabel();
            this.metroLabelBarcode = new MetroFramework.Controls.MetroLabel();
            this.newBuyingPrice = new MetroFramework.Controls.MetroTextBox();
            this.barcodeTextBox = new MetroFramework.Controls.MetroTextBox();
            this.lastDbBackup = new MetroFramework.Controls.MetroLabel();
            this.whatsShowingLabel = new MetroFramework.Controls.MetroLabel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.cancelButton = new MetroFramework.Controls.MetroTile();
            this.editRowButton = new MetroFramework.Controls.MetroTile();
            this.groupOfOptions.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupOfOptions
            // 
            this.groupOfOptions.BackColor = System.Drawing.Color.White;
            this.groupOfOptions.Controls.Add(this.metroLabel1);
            this.groupOfOptions.Controls.Add(this.newSalesPrice);
            this.groupOfOptions.Controls.Add(this.metroLabel2);
            this.groupOfOptions.Controls.Add(this.metroLabelBarcode);
            this.groupOfOptions.Controls.Add(this.newBuyingPrice);
            this.groupOfOptions.Controls.Add(this.barcodeTextBox);
            this.groupOfOptions.Controls.Add(this.lastDbBackup);
            this.groupOfOptions.Controls.Add(this.whatsShowingLabel);
            this.groupOfOptions.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic);
            this.groupOfOptions.ForeColor = System.Drawing.SystemColors.MenuText;
            this.groupOfOptions.Location = new System.Drawing.Point(8, 29);
            this.groupOfOptions.Margin = new System.Windows.Forms.Padding(2);
            this.groupOfOptions.Name = "groupOfOptions";
            this.groupOfOptions.Padding = new System.Windows.Forms.Padding(2);
            this.groupOfOptions.Size = new System.Drawing.Size(312, 209);
            this.groupOfOptions.TabIndex = 3;
            this.groupOfOptions.TabStop = false;
            this.groupOfOptions.Text = "Güncelleme";
            // 
            // metroLabel1
            // 
            this.metroLabel1.Location = new System.Drawing.Point(5, 92);
            this.metroLabel1.Name = "metroLabel1";
            this.metroLabel1.Size = new System.Drawing.Size(119, 19);
            this.metroLabel1.TabIndex = 51;
            this.metroLabel1.Text = "Yeni Satış Fiyatı";
            // 
            // newSalesPrice
            // 
            this.newSalesPrice.CustomButton.Image = null;
            this.newSalesPrice.CustomButton.Location = new System.Drawing.Point(146, 1);
            this.newSalesPrice.CustomButton.Name = "";
            this.newSalesPrice.CustomButton.Size = new System.Drawing.Size(27, 27);
            this.newSalesPrice.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.newSalesPrice.CustomButton.TabIndex = 1;
            this.newSalesPrice.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.newSalesPrice.CustomButton.UseSelectable = true;
            this.newSalesPrice.CustomButton.Visible = false;
            this.newSalesPrice.FontSize = MetroFramework.MetroTextBoxSize.Tall;
            this.newSalesPrice.Lines = new string[0];
            this.newSalesPrice.Location = new System.Drawing.Point(128, 92);
            this.newSalesPrice.Margin = new System.Windows.Forms.Padding(1, 3, 1, 3);
            this.newSalesPrice.MaxLength = 18;
            this.newSalesPrice.Name = "newSalesPrice";
            this.newSalesPrice.PasswordChar = '\0';
            this.newSalesPrice.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.newSalesPrice.SelectedText = "";
            this.newSalesPrice.SelectionLength = 0;
            this.newSalesPrice.SelectionStart = 0;
            this.newSalesPrice.Size = new System.Drawing.Size(174, 29);
            this.newSalesPrice.TabIndex = 50;
            this.newSalesPrice.UseSelectable = true;
            this.newSalesPrice.WaterMark = "Yeni Satış Fiyatı";
            this.newSalesPrice.WaterMarkColor = System.Drawing.Color.FromArgb(109, 109, 109);
            this.newSalesPrice.WaterMarkFont = new System.Drawing.Font("Segoe UI", 15F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            this.newSalesPrice.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.newSalesPrice_KeyPress);
            // 
            // metroLabel2
            // 
            this.metroLabel2.Location = new System.Drawing.Point(5, 57);
            this.metroLabel2.Name = "metroLabel2";
            this.metroLabel2.Size = new System.Drawing.Size(119, 19);
            this.metroLabel2.TabIndex = 49;
            this.metroLabel2.Text = "Yeni Alış Fiyatı";
            // 
            // metroLabelBarcode
            // 
            this.metroLabelBarcode.Location = new System.Drawing.Point(7, 28);
            this.metroLabelBarcode.Name = "metroLabelBarcode";
            this.metroLabelBarcode.Size = new System.Drawing.Size(117, 19);
            this.metroLabelBarcode.TabIndex = 47;
            this.metroLabelBarcode.Text = "Barkod";
            // 
            // newBuyingPrice
            // 
            this.newBuyingPrice.CustomButton.Image = null;
            this.newBuyingPrice.CustomButton.Location = new System.Drawing.Point(146, 1);
            this.newBuyingPrice.CustomButton.Name = "";
            this.newBuyingPrice.CustomButton.Size = new System.Drawing.Size(27, 27);
            this.newBuyingPrice.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.newBuyingPrice.CustomButton.TabIndex = 1;
            this.newBuyingPrice.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.newBuyingPrice.CustomButton.UseSelectable = true;
            this.newBuyingPrice.CustomButton.Visible = false;
            this.newBuyingPrice.FontSize = MetroFramework.MetroTextBoxSize.Tall;
            this.newBuyingPrice.Lines = new string[0];
            this.newBuyingPrice.Location = new System.Drawing.Point(128, 57);
            this.newBuyingPrice.Margin = new System.Windows.Forms.Padding(1, 3, 1, 3);
            this.newBuyingPrice.MaxLength = 18;
            this.newBuyingPrice.Name = "newBuyingPrice";
            this.newBuyingPrice.PasswordChar = '\0';
            this.newBuyingPrice.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.newBuyingPrice.SelectedText = "";
            this.newBuyingPrice.SelectionLength = 0;
            this.newBuyingPrice.SelectionStart = 0;
            this.newBuyingPrice.Size = new System.Drawing.Size(174, 29);
            this.newBuyingPrice.TabIndex = 44;
            this.newBuyingPrice.UseSelectable = true;
            this.newBuyingPrice.WaterMark = "Yeni Alış Fiyatı";
            this.newBuyingPrice.WaterMarkColor = System.Drawing.Color.FromArgb(109, 109, 109);
            this.newBuyingPrice.WaterMarkFont = new System.Drawing.Font("Segoe UI", 15F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            this.newBuyingPrice.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.newBuyingPrice_KeyPress);
            // 
            // barcodeTextBox
            // 
            this.barcodeTextBox.CustomButton.Image = null;
            this.barcodeTextBox.CustomButton.Location = new System.Drawing.Point(146, 1);
            this.barcodeTextBox.CustomButton.Name = "";
            this.barcodeTextBox.CustomButton.Size = new System.Drawing.Size(27, 27);
            this.barcodeTextBox.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.barcodeTextBox.CustomButton.TabIndex = 1;
            this.barcodeTextBox.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.barcodeTextBox.CustomButton.UseSelectable = true;
            this.barcodeTextBox.CustomButton.Visible = false;
            this.barcodeTextBox.Enabled = false;
            this.barcodeTextBox.FontSize = MetroFramework.MetroTextBoxSize.Tall;
            this.barcodeTextBox.Lines = new string[0];
            this.barcodeTextBox.Location = new System.Drawing.Point(128, 23);
            this.barcodeTextBox.Margin = new System.Windows.Forms.Padding(1, 3, 1, 3);
            this.barcodeTextBox.MaxLength = 18;
            this.barcodeTextBox.Name = "barcodeTextBox";
            this.barcodeTextBox.PasswordChar = '\0';
            this.barcodeTextBox.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.barcodeTextBox.SelectedText = "";
            this.barcodeTextBox.SelectionLength = 0;
            this.barcodeTextBox.SelectionStart = 0;
            this.barcodeTextBox.Size = new System.Drawing.Size(174, 29);
            this.barcodeTextBox.TabIndex = 2;
            this.barcodeTextBox.UseSelectable = true;
            this.barcodeTextBox.WaterMark = "Barkod";
            this.barcodeTextBox.WaterMarkColor = System.Drawing.Color.FromArgb(109, 109, 109);
            this.barcodeTextBox.WaterMarkFont = new System.Drawing.Font("Segoe UI", 15F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            // 
            // lastDbBackup
            // 
            this.lastDbBackup.AutoSize = true;
            this.lastDbBackup.Location = new System.Drawing.Point(9, 117);
            this.lastDbBackup.Name = "lastDbBackup";
            this.lastDbBackup.Size = new System.Drawing.Size(0, 0);
            this.lastDbBackup.TabIndex = 17;
            // 
            // whatsShowingLabel
            // 
            this.whatsShowingLabel.AutoSize = true;
            this.whatsShowingLabel.Location = new System.Drawing.Point(9, 98);
            this.whatsShowingLabel.Name = "whatsShowingLabel";
            this.whatsShowingLabel.Size = new System.Drawing.Size(0, 0);
            this.whatsShowingLabel.TabIndex = 14;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.cancelButton);
            this.panel2.Controls.Add(this.editRowButton);
            this.panel2.Location = new System.Drawing.Point(13, 164);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(297, 64);
            this.panel2.TabIndex = 51;
            // 
            // cancelButton
            // 
            this.cancelButton.ActiveControl = null;
            this.cancelButton.Location = new System.Drawing.Point(3, 3);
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
            this.editRowButton.Location = new System.Drawing.Point(160, 3);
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
            // BasketProductEditItem
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(328, 246);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.groupOfOptions);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Movable = false;
            this.Name = "BasketProductEditItem";
            this.Resizable = false;
            this.TopMost = true;
            this.Load += new System.EventHandler(this.BasketProductEditItem_Load);
            this.groupOfOptions.ResumeLayout(false);
            this.groupOfOptions.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.GroupBox groupOfOptions;
        private MetroFramework.Controls.MetroTextBox newBuyingPrice;
        private MetroFramework.Controls.MetroTextBox barcodeTextBox;
        private MetroFramework.Controls.MetroLabel lastDbBackup;
        private MetroFramework.Controls.MetroLabel whatsShowingLabel;
        private MetroFramework.Controls.MetroLabel metroLabelBarcode;
        private MetroFramework.Controls.MetroLabel metroLabel2;
        private System.Windows.Forms.Panel panel2;
        private MetroFramework.Controls.MetroTile cancelButton;
        private MetroFramework.Controls.MetroTile editRowButton;
        private MetroFramework.Controls.MetroLabel metroLabel1;
        private MetroFramework.Controls.MetroTextBox newSalesPrice;
    }
}
