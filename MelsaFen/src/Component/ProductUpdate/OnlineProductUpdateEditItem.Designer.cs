namespace MelsaFen.Component.ProductUpdate
{
    partial class OnlineProductUpdateEditItem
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
            this.groupOfOptions = new System.Windows.Forms.GroupBox();
            this.metroLabel2 = new MetroFramework.Controls.MetroLabel();
            this.productNameTextBox = new MetroFramework.Controls.MetroTextBox();
            this.metroLabel1 = new MetroFramework.Controls.MetroLabel();
            this.newSalesPrice = new MetroFramework.Controls.MetroTextBox();
            this.metroLabelBarcode = new MetroFramework.Controls.MetroLabel();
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
            this.groupOfOptions.Controls.Add(this.metroLabel2);
            this.groupOfOptions.Controls.Add(this.productNameTextBox);
            this.groupOfOptions.Controls.Add(this.metroLabel1);
            this.groupOfOptions.Controls.Add(this.newSalesPrice);
            this.groupOfOptions.Controls.Add(this.metroLabelBarcode);
            this.groupOfOptions.Controls.Add(this.barcodeTextBox);
            this.groupOfOptions.Controls.Add(this.lastDbBackup);
            this.groupOfOptions.Controls.Add(this.whatsShowingLabel);
            this.groupOfOptions.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic);
            this.groupOfOptions.ForeColor = System.Drawing.SystemColors.MenuText;
            this.groupOfOptions.Location = new System.Drawing.Point(4, 31);
            this.groupOfOptions.Margin = new System.Windows.Forms.Padding(2);
            this.groupOfOptions.Name = "groupOfOptions";
            this.groupOfOptions.Padding = new System.Windows.Forms.Padding(2);
            this.groupOfOptions.Size = new System.Drawing.Size(423, 263);
            this.groupOfOptions.TabIndex = 52;
            this.groupOfOptions.TabStop = false;
            this.groupOfOptions.Text = "Güncelleme";
            // 
            // metroLabel2
            // 
            this.metroLabel2.AutoSize = true;
            this.metroLabel2.Location = new System.Drawing.Point(5, 32);
            this.metroLabel2.Name = "metroLabel2";
            this.metroLabel2.Size = new System.Drawing.Size(61, 19);
            this.metroLabel2.TabIndex = 56;
            this.metroLabel2.Text = "Ürün Adı";
            // 
            // productNameTextBox
            // 
            this.productNameTextBox.CustomButton.Image = null;
            this.productNameTextBox.CustomButton.Location = new System.Drawing.Point(264, 1);
            this.productNameTextBox.CustomButton.Name = "";
            this.productNameTextBox.CustomButton.Size = new System.Drawing.Size(27, 27);
            this.productNameTextBox.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.productNameTextBox.CustomButton.TabIndex = 1;
            this.productNameTextBox.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.productNameTextBox.CustomButton.UseSelectable = true;
            this.productNameTextBox.CustomButton.Visible = false;
            this.productNameTextBox.Enabled = false;
            this.productNameTextBox.FontSize = MetroFramework.MetroTextBoxSize.Tall;
            this.productNameTextBox.Lines = new string[0];
            this.productNameTextBox.Location = new System.Drawing.Point(120, 32);
            this.productNameTextBox.Margin = new System.Windows.Forms.Padding(1, 3, 1, 3);
            this.productNameTextBox.MaxLength = 8;
            this.productNameTextBox.Name = "productNameTextBox";
            this.productNameTextBox.PasswordChar = '\0';
            this.productNameTextBox.ReadOnly = true;
            this.productNameTextBox.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.productNameTextBox.SelectedText = "";
            this.productNameTextBox.SelectionLength = 0;
            this.productNameTextBox.SelectionStart = 0;
            this.productNameTextBox.Size = new System.Drawing.Size(292, 29);
            this.productNameTextBox.TabIndex = 55;
            this.productNameTextBox.UseSelectable = true;
            this.productNameTextBox.WaterMark = "Ürün Adı";
            this.productNameTextBox.WaterMarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(109)))), ((int)(((byte)(109)))), ((int)(((byte)(109)))));
            this.productNameTextBox.WaterMarkFont = new System.Drawing.Font("Segoe UI", 15F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            // 
            // metroLabel1
            // 
            this.metroLabel1.AutoSize = true;
            this.metroLabel1.Location = new System.Drawing.Point(5, 105);
            this.metroLabel1.Name = "metroLabel1";
            this.metroLabel1.Size = new System.Drawing.Size(88, 19);
            this.metroLabel1.TabIndex = 51;
            this.metroLabel1.Text = "Fiyat Önerisi :";
            // 
            // newSalesPrice
            // 
            this.newSalesPrice.CustomButton.Image = null;
            this.newSalesPrice.CustomButton.Location = new System.Drawing.Point(264, 1);
            this.newSalesPrice.CustomButton.Name = "";
            this.newSalesPrice.CustomButton.Size = new System.Drawing.Size(27, 27);
            this.newSalesPrice.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.newSalesPrice.CustomButton.TabIndex = 1;
            this.newSalesPrice.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.newSalesPrice.CustomButton.UseSelectable = true;
            this.newSalesPrice.CustomButton.Visible = false;
            this.newSalesPrice.FontSize = MetroFramework.MetroTextBoxSize.Tall;
            this.newSalesPrice.Lines = new string[0];
            this.newSalesPrice.Location = new System.Drawing.Point(120, 105);
            this.newSalesPrice.Margin = new System.Windows.Forms.Padding(1, 3, 1, 3);
            this.newSalesPrice.MaxLength = 8;
            this.newSalesPrice.Name = "newSalesPrice";
            this.newSalesPrice.PasswordChar = '\0';
            this.newSalesPrice.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.newSalesPrice.SelectedText = "";
            this.newSalesPrice.SelectionLength = 0;
            this.newSalesPrice.SelectionStart = 0;
            this.newSalesPrice.Size = new System.Drawing.Size(292, 29);
            this.newSalesPrice.TabIndex = 50;
            this.newSalesPrice.UseSelectable = true;
            this.newSalesPrice.WaterMark = "Fiyat Önerisi";
            this.newSalesPrice.WaterMarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(109)))), ((int)(((byte)(109)))), ((int)(((byte)(109)))));
            this.newSalesPrice.WaterMarkFont = new System.Drawing.Font("Segoe UI", 15F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            this.newSalesPrice.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.newSalesPrice_KeyPress);
            // 
            // metroLabelBarcode
            // 
            this.metroLabelBarcode.AutoSize = true;
            this.metroLabelBarcode.Location = new System.Drawing.Point(5, 67);
            this.metroLabelBarcode.Name = "metroLabelBarcode";
            this.metroLabelBarcode.Size = new System.Drawing.Size(69, 19);
            this.metroLabelBarcode.TabIndex = 47;
            this.metroLabelBarcode.Text = "Barcode : ";
            // 
            // barcodeTextBox
            // 
            this.barcodeTextBox.CustomButton.Image = null;
            this.barcodeTextBox.CustomButton.Location = new System.Drawing.Point(264, 1);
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
            this.barcodeTextBox.Location = new System.Drawing.Point(120, 67);
            this.barcodeTextBox.Margin = new System.Windows.Forms.Padding(1, 3, 1, 3);
            this.barcodeTextBox.MaxLength = 18;
            this.barcodeTextBox.Name = "barcodeTextBox";
            this.barcodeTextBox.PasswordChar = '\0';
            this.barcodeTextBox.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.barcodeTextBox.SelectedText = "";
            this.barcodeTextBox.SelectionLength = 0;
            this.barcodeTextBox.SelectionStart = 0;
            this.barcodeTextBox.Size = new System.Drawing.Size(292, 29);
            this.barcodeTextBox.TabIndex = 2;
            this.barcodeTextBox.UseSelectable = true;
            this.barcodeTextBox.WaterMark = "Barkod";
            this.barcodeTextBox.WaterMarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(109)))), ((int)(((byte)(109)))), ((int)(((byte)(109)))));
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
            this.panel2.Location = new System.Drawing.Point(13, 299);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(411, 64);
            this.panel2.TabIndex = 53;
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
            this.editRowButton.Location = new System.Drawing.Point(269, 3);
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
            // OnlineProductUpdateEditItem
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(434, 371);
            this.Controls.Add(this.groupOfOptions);
            this.Controls.Add(this.panel2);
            this.DisplayHeader = false;
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Movable = false;
            this.Name = "OnlineProductUpdateEditItem";
            this.Padding = new System.Windows.Forms.Padding(15, 30, 15, 16);
            this.Resizable = false;
            this.Text = "OnlineProductUpdateEditItem";
            this.groupOfOptions.ResumeLayout(false);
            this.groupOfOptions.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.GroupBox groupOfOptions;
        private MetroFramework.Controls.MetroLabel metroLabel1;
        private MetroFramework.Controls.MetroTextBox newSalesPrice;
        private MetroFramework.Controls.MetroLabel metroLabelBarcode;
        private MetroFramework.Controls.MetroTextBox barcodeTextBox;
        private MetroFramework.Controls.MetroLabel lastDbBackup;
        private MetroFramework.Controls.MetroLabel whatsShowingLabel;
        private System.Windows.Forms.Panel panel2;
        private MetroFramework.Controls.MetroTile cancelButton;
        private MetroFramework.Controls.MetroTile editRowButton;
        private MetroFramework.Controls.MetroLabel metroLabel2;
        private MetroFramework.Controls.MetroTextBox productNameTextBox;
    }
}
