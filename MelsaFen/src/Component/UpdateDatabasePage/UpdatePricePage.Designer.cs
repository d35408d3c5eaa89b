namespace MelsaFen.Component.UpdateDatabasePage
{
    partial class UpdatePricePage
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UpdatePricePage));
            this.metroLabel1 = new MetroFramework.Controls.MetroLabel();
            this.CheckBoxAllCategory = new MetroFramework.Controls.MetroCheckBox();
            this.metroButtonClear = new MetroFramework.Controls.MetroButton();
            this.checkedListBox1 = new System.Windows.Forms.CheckedListBox();
            this.metroLabel2 = new MetroFramework.Controls.MetroLabel();
            this.downloadProductControlLabel = new MetroFramework.Controls.MetroLabel();
            this.btnCancel1 = new MetroFramework.Controls.MetroTile();
            this.updateProductsButton = new MetroFramework.Controls.MetroTile();
            this.SuspendLayout();
            // 
            // metroLabel1
            // 
            this.metroLabel1.AutoSize = true;
            this.metroLabel1.Location = new System.Drawing.Point(60, 92);
            this.metroLabel1.Name = "metroLabel1";
            this.metroLabel1.Size = new System.Drawing.Size(213, 19);
            this.metroLabel1.TabIndex = 0;
            this.metroLabel1.Text = "__________________________________";
            // 
            // CheckBoxAllCategory
            // 
            this.CheckBoxAllCategory.AutoSize = true;
            this.CheckBoxAllCategory.Location = new System.Drawing.Point(10, 62);
            this.CheckBoxAllCategory.Name = "CheckBoxAllCategory";
            this.CheckBoxAllCategory.Size = new System.Drawing.Size(53, 15);
            this.CheckBoxAllCategory.TabIndex = 1;
            this.CheckBoxAllCategory.Text = "Hepsi";
            this.CheckBoxAllCategory.UseSelectable = true;
            this.CheckBoxAllCategory.CheckedChanged += new System.EventHandler(this.CheckBoxAllCategory_CheckedChanged);
            // 
            // metroButtonClear
            // 
            this.metroButtonClear.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.metroButtonClear.Location = new System.Drawing.Point(185, 44);
            this.metroButtonClear.Name = "metroButtonClear";
            this.metroButtonClear.Size = new System.Drawing.Size(126, 45);
            this.metroButtonClear.TabIndex = 2;
            this.metroButtonClear.Text = "Temizle";
            this.metroButtonClear.UseSelectable = true;
            this.metroButtonClear.Click += new System.EventHandler(this.metroButtonClear_Click);
            // 
            // checkedListBox1
            // 
            this.checkedListBox1.CheckOnClick = true;
            this.checkedListBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            this.checkedListBox1.FormattingEnabled = true;
            this.checkedListBox1.Location = new System.Drawing.Point(10, 162);
            this.checkedListBox1.Margin = new System.Windows.Forms.Padding(3, 5, 3, 3);
            this.checkedListBox1.Name = "checkedListBox1";
            this.checkedListBox1.Size = new System.Drawing.Size(303, 316);
            this.checkedListBox1.Sorted = true;
            this.checkedListBox1.TabIndex = 5;
            // 
            // metroLabel2
            // 
            this.metroLabel2.AutoSize = true;
            this.metroLabel2.FontSize = MetroFramework.MetroLabelSize.Tall;
            this.metroLabel2.Location = new System.Drawing.Point(7, 125);
            this.metroLabel2.Name = "metroLabel2";
            this.metroLabel2.Size = new System.Drawing.Size(123, 25);
            this.metroLabel2.TabIndex = 6;
            this.metroLabel2.Text = "Kategori Listesi";
            // 
            // downloadProductControlLabel
            // 
            this.downloadProductControlLabel.AutoSize = true;
            this.downloadProductControlLabel.Location = new System.Drawing.Point(10, 21);
            this.downloadProductControlLabel.Name = "downloadProductControlLabel";
            this.downloadProductControlLabel.Size = new System.Drawing.Size(113, 19);
            this.downloadProductControlLabel.TabIndex = 11;
            this.downloadProductControlLabel.Text = "Lütfen Bekleyiniz...";
            this.downloadProductControlLabel.UseCustomForeColor = true;
            // 
            // btnCancel1
            // 
            this.btnCancel1.ActiveControl = null;
            this.btnCancel1.Location = new System.Drawing.Point(10, 493);
            this.btnCancel1.Name = "btnCancel1";
            this.btnCancel1.Size = new System.Drawing.Size(102, 46);
            this.btnCancel1.Style = MetroFramework.MetroColorStyle.Red;
            this.btnCancel1.TabIndex = 13;
            this.btnCancel1.Text = "İptal";
            this.btnCancel1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.btnCancel1.TileTextFontSize = MetroFramework.MetroTileTextSize.Tall;
            this.btnCancel1.TileTextFontWeight = MetroFramework.MetroTileTextWeight.Bold;
            this.btnCancel1.UseSelectable = true;
            this.btnCancel1.Click += new System.EventHandler(this.btnCancel1_Click);
            // 
            // updateProductsButton
            // 
            this.updateProductsButton.ActiveControl = null;
            this.updateProductsButton.Enabled = false;
            this.updateProductsButton.Location = new System.Drawing.Point(211, 493);
            this.updateProductsButton.Name = "updateProductsButton";
            this.updateProductsButton.Size = new System.Drawing.Size(102, 46);
            this.updateProductsButton.Style = MetroFramework.MetroColorStyle.Green;
            this.updateProductsButton.TabIndex = 12;
            this.updateProductsButton.Text = "Güncelle";
            this.updateProductsButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.updateProductsButton.TileTextFontSize = MetroFramework.MetroTileTextSize.Tall;
            this.updateProductsButton.TileTextFontWeight = MetroFramework.MetroTileTextWeight.Bold;
            this.updateProductsButton.UseSelectable = true;
            this.updateProductsButton.Click += new System.EventHandler(this.updateProductsButton_Click);
            // 
            // UpdatePricePage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(323, 550);
            this.Controls.Add(this.btnCancel1);
            this.Controls.Add(this.updateProductsButton);
            this.Controls.Add(this.downloadProductControlLabel);
            this.Controls.Add(this.metroLabel2);
            this.Controls.Add(this.checkedListBox1);
            this.Controls.Add(this.metroButtonClear);
            this.Controls.Add(this.CheckBoxAllCategory);
            this.Controls.Add(this.metroLabel1);
            this.DisplayHeader = false;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Movable = false;
            this.Name = "UpdatePricePage";
            this.Padding = new System.Windows.Forms.Padding(20, 30, 20, 20);
            this.Resizable = false;
            this.Text = "UpdatePricePage";
            this.Load += new System.EventHandler(this.UpdatePricePage_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private MetroFramework.Controls.MetroLabel metroLabel1;
        private MetroFramework.Controls.MetroCheckBox CheckBoxAllCategory;
        private MetroFramework.Controls.MetroButton metroButtonClear;
        private System.Windows.Forms.CheckedListBox checkedListBox1;
        private MetroFramework.Controls.MetroLabel metroLabel2;
        private MetroFramework.Controls.MetroLabel downloadProductControlLabel;
        private MetroFramework.Controls.MetroTile btnCancel1;
        private MetroFramework.Controls.MetroTile updateProductsButton;
    }
}
