namespace MelsaFen
{
    partial class EditCategory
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
            this.btnEdit1 = new MetroFramework.Controls.MetroTile();
            this.btnCancel1 = new MetroFramework.Controls.MetroTile();
            this.metroLabel1 = new MetroFramework.Controls.MetroLabel();
            this.metroLabel2 = new MetroFramework.Controls.MetroLabel();
            this.catNameCombobox = new MetroFramework.Controls.MetroComboBox();
            this.newCatNameTxt = new MetroFramework.Controls.MetroTextBox();
            this.SuspendLayout();
            // 
            // btnEdit1
            // 
            this.btnEdit1.ActiveControl = null;
            this.btnEdit1.Location = new System.Drawing.Point(264, 152);
            this.btnEdit1.Name = "btnEdit1";
            this.btnEdit1.Size = new System.Drawing.Size(100, 46);
            this.btnEdit1.Style = MetroFramework.MetroColorStyle.Green;
            this.btnEdit1.TabIndex = 3;
            this.btnEdit1.Text = "Düzenle";
            this.btnEdit1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.btnEdit1.TileTextFontSize = MetroFramework.MetroTileTextSize.Tall;
            this.btnEdit1.TileTextFontWeight = MetroFramework.MetroTileTextWeight.Bold;
            this.btnEdit1.UseSelectable = true;
            this.btnEdit1.Click += new System.EventHandler(this.btnEdit1_Click);
            // 
            // btnCancel1
            // 
            this.btnCancel1.ActiveControl = null;
            this.btnCancel1.Location = new System.Drawing.Point(41, 152);
            this.btnCancel1.Name = "btnCancel1";
            this.btnCancel1.Size = new System.Drawing.Size(100, 46);
            this.btnCancel1.Style = MetroFramework.MetroColorStyle.Red;
            this.btnCancel1.TabIndex = 4;
            this.btnCancel1.Text = "İptal";
            this.btnCancel1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.btnCancel1.TileTextFontSize = MetroFramework.MetroTileTextSize.Tall;
            this.btnCancel1.TileTextFontWeight = MetroFramework.MetroTileTextWeight.Bold;
            this.btnCancel1.UseSelectable = true;
            this.btnCancel1.Click += new System.EventHandler(this.btnCancel1_Click);
            // 
            // metroLabel1
            // 
            this.metroLabel1.AutoSize = true;
            this.metroLabel1.FontSize = MetroFramework.MetroLabelSize.Tall;
            this.metroLabel1.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.metroLabel1.Location = new System.Drawing.Point(41, 66);
            this.metroLabel1.Name = "metroLabel1";
            this.metroLabel1.Size = new System.Drawing.Size(134, 25);
            this.metroLabel1.TabIndex = 10;
            this.metroLabel1.Text = "Kategori Seçimi";
            // 
            // metroLabel2
            // 
            this.metroLabel2.AutoSize = true;
            this.metroLabel2.FontSize = MetroFramework.MetroLabelSize.Tall;
            this.metroLabel2.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.metroLabel2.Location = new System.Drawing.Point(41, 110);
            this.metroLabel2.Name = "metroLabel2";
            this.metroLabel2.Size = new System.Drawing.Size(114, 25);
            this.metroLabel2.TabIndex = 11;
            this.metroLabel2.Text = "Yeni Kategori";
            // 
            // catNameCombobox
            // 
            this.catNameCombobox.FormattingEnabled = true;
            this.catNameCombobox.ItemHeight = 23;
            this.catNameCombobox.Location = new System.Drawing.Point(216, 63);
            this.catNameCombobox.Name = "catNameCombobox";
            this.catNameCombobox.Size = new System.Drawing.Size(148, 29);
            this.catNameCombobox.TabIndex = 1;
            this.catNameCombobox.UseSelectable = true;
            // 
            // newCatNameTxt
            // 
            this.newCatNameTxt.CustomButton.Image = null;
            this.newCatNameTxt.CustomButton.Location = new System.Drawing.Point(120, 2);
            this.newCatNameTxt.CustomButton.Name = "";
            this.newCatNameTxt.CustomButton.Size = new System.Drawing.Size(25, 25);
            this.newCatNameTxt.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.newCatNameTxt.CustomButton.TabIndex = 1;
            this.newCatNameTxt.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.newCatNameTxt.CustomButton.UseSelectable = true;
            this.newCatNameTxt.CustomButton.Visible = false;
            this.newCatNameTxt.FontSize = MetroFramework.MetroTextBoxSize.Tall;
            this.newCatNameTxt.FontWeight = MetroFramework.MetroTextBoxWeight.Bold;
            this.newCatNameTxt.Lines = new string[0];
            this.newCatNameTxt.Location = new System.Drawing.Point(216, 105);
            this.newCatNameTxt.MaxLength = 50;
            this.newCatNameTxt.Name = "newCatNameTxt";
            this.newCatNameTxt.PasswordChar = '\0';
            this.newCatNameTxt.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.newCatNameTxt.SelectedText = "";
            this.newCatNameTxt.SelectionLength = 0;
            this.newCatNameTxt.SelectionStart = 0;
            this.newCatNameTxt.Size = new System.Drawing.Size(148, 30);
            this.newCatNameTxt.TabIndex = 2;
            this.newCatNameTxt.UseSelectable = true;
            this.newCatNameTxt.WaterMarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(109)))), ((int)(((byte)(109)))), ((int)(((byte)(109)))));
            this.newCatNameTxt.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            this.newCatNameTxt.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.newCatNameTxt_KeyPress);
            // 
            // EditCategory
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(387, 210);
            this.Controls.Add(this.newCatNameTxt);
            this.Controls.Add(this.catNameCombobox);
            this.Controls.Add(this.metroLabel2);
            this.Controls.Add(this.metroLabel1);
            this.Controls.Add(this.btnCancel1);
            this.Controls.Add(this.btnEdit1);
            this.Name = "EditCategory";
            this.Resizable = false;
            this.Text = "Kategori Düzenle";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.editCategory_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private MetroFramework.Controls.MetroTile btnEdit1;
        private MetroFramework.Controls.MetroTile btnCancel1;
        private MetroFramework.Controls.MetroLabel metroLabel1;
        private MetroFramework.Controls.MetroLabel metroLabel2;
        private MetroFramework.Controls.MetroComboBox catNameCombobox;
        private MetroFramework.Controls.MetroTextBox newCatNameTxt;
    }
}
