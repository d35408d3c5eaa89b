namespace MelsaFen
{
    partial class AddSubCat
    {
        private System.ComponentModel.IContainer components = null;
        private MetroFramework.Controls.MetroTile btnAdd1;
        private MetroFramework.Controls.MetroTile btnCancel1;
        private MetroFramework.Controls.MetroComboBox categoryCombobox;
        private MetroFramework.Controls.MetroTextBox subcatTxt;
        private MetroFramework.Controls.MetroLabel metroLabel1;
        private MetroFramework.Controls.MetroLabel metroLabel2;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.btnAdd1 = new MetroFramework.Controls.MetroTile();
            this.btnCancel1 = new MetroFramework.Controls.MetroTile();
            this.categoryCombobox = new MetroFramework.Controls.MetroComboBox();
            this.subcatTxt = new MetroFramework.Controls.MetroTextBox();
            this.metroLabel1 = new MetroFramework.Controls.MetroLabel();
            this.metroLabel2 = new MetroFramework.Controls.MetroLabel();
            this.SuspendLayout();
            //
            // btnAdd1
            //
            this.btnAdd1.ActiveControl = null;
            this.btnAdd1.Location = new System.Drawing.Point(296, 155);
            this.btnAdd1.Name = "btnAdd1";
            this.btnAdd1.Size = new System.Drawing.Size(90, 46);
            this.btnAdd1.Style = MetroFramework.MetroColorStyle.Green;
            this.btnAdd1.TabIndex = 3;
            this.btnAdd1.Text = "Ekle";
            this.btnAdd1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.btnAdd1.TileTextFontSize = MetroFramework.MetroTileTextSize.Tall;
            this.btnAdd1.TileTextFontWeight = MetroFramework.MetroTileTextWeight.Bold;
            this.btnAdd1.UseSelectable = true;
            this.btnAdd1.Click += new System.EventHandler(this.btnAdd1_Click);
            //
            // btnCancel1
            //
            this.btnCancel1.ActiveControl = null;
            this.btnCancel1.Location = new System.Drawing.Point(27, 155);
            this.btnCancel1.Name = "btnCancel1";
            this.btnCancel1.Size = new System.Drawing.Size(90, 46);
            this.btnCancel1.Style = MetroFramework.MetroColorStyle.Red;
            this.btnCancel1.TabIndex = 4;
            this.btnCancel1.Text = "İptal";
            this.btnCancel1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.btnCancel1.TileTextFontSize = MetroFramework.MetroTileTextSize.Tall;
            this.btnCancel1.TileTextFontWeight = MetroFramework.MetroTileTextWeight.Bold;
            this.btnCancel1.UseSelectable = true;
            this.btnCancel1.Click += new System.EventHandler(this.btnCancel1_Click);
            //
            // categoryCombobox
            //
            this.categoryCombobox.FormattingEnabled = true;
            this.categoryCombobox.ItemHeight = 23;
            this.categoryCombobox.Location = new System.Drawing.Point(238, 63);
            this.categoryCombobox.Name = "categoryCombobox";
            this.categoryCombobox.Size = new System.Drawing.Size(148, 29);
            this.categoryCombobox.TabIndex = 1;
            this.categoryCombobox.UseSelectable = true;
            //
            // subcatTxt
            //
            this.subcatTxt.CustomButton.Image = null;
            this.subcatTxt.CustomButton.Location = new System.Drawing.Point(120, 2);
            this.subcatTxt.CustomButton.Name = "";
            this.subcatTxt.CustomButton.Size = new System.Drawing.Size(25, 25);
            this.subcatTxt.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.subcatTxt.CustomButton.TabIndex = 1;
            this.subcatTxt.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.subcatTxt.CustomButton.UseSelectable = true;
            this.subcatTxt.CustomButton.Visible = false;
            this.subcatTxt.FontSize = MetroFramework.MetroTextBoxSize.Tall;
            this.subcatTxt.FontWeight = MetroFramework.MetroTextBoxWeight.Bold;
            this.subcatTxt.Lines = new string[0];
            this.subcatTxt.Location = new System.Drawing.Point(238, 105);
            this.subcatTxt.MaxLength = 50;
            this.subcatTxt.Name = "subcatTxt";
            this.subcatTxt.PasswordChar = '\0';
            this.subcatTxt.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.subcatTxt.SelectedText = "";
            this.subcatTxt.SelectionLength = 0;
            this.subcatTxt.SelectionStart = 0;
            this.subcatTxt.Size = new System.Drawing.Size(148, 30);
            this.subcatTxt.TabIndex = 2;
            this.subcatTxt.UseSelectable = true;
            this.subcatTxt.WaterMarkColor = System.Drawing.Color.FromArgb(109, 109, 109);
            this.subcatTxt.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            this.subcatTxt.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.subcatTxt_KeyPress);
            //
            // metroLabel1
            //
            this.metroLabel1.AutoSize = true;
            this.metroLabel1.FontSize = MetroFramework.MetroLabelSize.Tall;
            this.metroLabel1.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.metroLabel1.Location = new System.Drawing.Point(23, 67);
            this.metroLabel1.Name = "metroLabel1";
            this.metroLabel1.Size = new System.Drawing.Size(134, 25);
            this.metroLabel1.TabIndex = 9;
            this.metroLabel1.Text = "Kategori Seçimi";
            //
            // metroLabel2
            //
            this.metroLabel2.AutoSize = true;
            this.metroLabel2.FontSize = MetroFramework.MetroLabelSize.Tall;
            this.metroLabel2.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.metroLabel2.Location = new System.Drawing.Point(23, 110);
            this.metroLabel2.Name = "metroLabel2";
            this.metroLabel2.Size = new System.Drawing.Size(105, 25);
            this.metroLabel2.TabIndex = 10;
            this.metroLabel2.Text = "Alt Kategori";
            //
            // AddSubCat
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(417, 213);
            this.Controls.Add(this.metroLabel2);
            this.Controls.Add(this.metroLabel1);
            this.Controls.Add(this.subcatTxt);
            this.Controls.Add(this.categoryCombobox);
            this.Controls.Add(this.btnCancel1);
            this.Controls.Add(this.btnAdd1);
            this.Name = "AddSubCat";
            this.Resizable = false;
            this.Text = "Alt Kategori Ekle";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.addSubCat_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
