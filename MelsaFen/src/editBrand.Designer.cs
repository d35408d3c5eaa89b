namespace MelsaFen
{
    partial class EditBrand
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
            this.metroLabel1 = new MetroFramework.Controls.MetroLabel();
            this.metroLabel2 = new MetroFramework.Controls.MetroLabel();
            this.brandCombobox = new MetroFramework.Controls.MetroComboBox();
            this.btnCancel1 = new MetroFramework.Controls.MetroTile();
            this.newBrandNameTxt = new MetroFramework.Controls.MetroTextBox();
            this.SuspendLayout();
            // 
            // btnEdit1
            // 
            this.btnEdit1.ActiveControl = null;
            this.btnEdit1.Location = new System.Drawing.Point(234, 171);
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
            // metroLabel1
            // 
            this.metroLabel1.AutoSize = true;
            this.metroLabel1.FontSize = MetroFramework.MetroLabelSize.Tall;
            this.metroLabel1.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.metroLabel1.Location = new System.Drawing.Point(39, 79);
            this.metroLabel1.Name = "metroLabel1";
            this.metroLabel1.Size = new System.Drawing.Size(117, 25);
            this.metroLabel1.TabIndex = 9;
            this.metroLabel1.Text = "Marka Seçimi";
            // 
            // metroLabel2
            // 
            this.metroLabel2.AutoSize = true;
            this.metroLabel2.FontSize = MetroFramework.MetroLabelSize.Tall;
            this.metroLabel2.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.metroLabel2.Location = new System.Drawing.Point(39, 129);
            this.metroLabel2.Name = "metroLabel2";
            this.metroLabel2.Size = new System.Drawing.Size(81, 25);
            this.metroLabel2.TabIndex = 10;
            this.metroLabel2.Text = "Yeni İsim";
            // 
            // brandCombobox
            // 
            this.brandCombobox.FormattingEnabled = true;
            this.brandCombobox.ItemHeight = 23;
            this.brandCombobox.Location = new System.Drawing.Point(184, 75);
            this.brandCombobox.Name = "brandCombobox";
            this.brandCombobox.Size = new System.Drawing.Size(148, 29);
            this.brandCombobox.TabIndex = 1;
            this.brandCombobox.UseSelectable = true;
            // 
            // btnCancel1
            // 
            this.btnCancel1.ActiveControl = null;
            this.btnCancel1.Location = new System.Drawing.Point(39, 171);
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
            // newBrandNameTxt
            // 
            this.newBrandNameTxt.CustomButton.Image = null;
            this.newBrandNameTxt.CustomButton.Location = new System.Drawing.Point(120, 2);
            this.newBrandNameTxt.CustomButton.Name = "";
            this.newBrandNameTxt.CustomButton.Size = new System.Drawing.Size(25, 25);
            this.newBrandNameTxt.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.newBrandNameTxt.CustomButton.TabIndex = 1;
            this.newBrandNameTxt.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.newBrandNameTxt.CustomButton.UseSelectable = true;
            this.newBrandNameTxt.CustomButton.Visible = false;
            this.newBrandNameTxt.FontSize = MetroFramework.MetroTextBoxSize.Medium;
            this.newBrandNameTxt.FontWeight = MetroFramework.MetroTextBoxWeight.Bold;
            this.newBrandNameTxt.Lines = new string[0];
            this.newBrandNameTxt.Location = new System.Drawing.Point(184, 124);
            this.newBrandNameTxt.MaxLength = 50;
            this.newBrandNameTxt.Name = "newBrandNameTxt";
            this.newBrandNameTxt.PasswordChar = '\0';
            this.newBrandNameTxt.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.newBrandNameTxt.SelectedText = "";
            this.newBrandNameTxt.SelectionLength = 0;
            this.newBrandNameTxt.SelectionStart = 0;
            this.newBrandNameTxt.Size = new System.Drawing.Size(148, 30);
            this.newBrandNameTxt.TabIndex = 2;
            this.newBrandNameTxt.UseSelectable = true;
            this.newBrandNameTxt.WaterMarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(109)))), ((int)(((byte)(109)))), ((int)(((byte)(109)))));
            this.newBrandNameTxt.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            this.newBrandNameTxt.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.newBrandNameTxt_KeyPress);
            // 
            // EditBrand
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(355, 232);
            this.Controls.Add(this.newBrandNameTxt);
            this.Controls.Add(this.btnCancel1);
            this.Controls.Add(this.brandCombobox);
            this.Controls.Add(this.metroLabel2);
            this.Controls.Add(this.metroLabel1);
            this.Controls.Add(this.btnEdit1);
            this.Name = "EditBrand";
            this.Resizable = false;
            this.Text = "Marka Düzenle";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.editBrand_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private MetroFramework.Controls.MetroTile btnEdit1;
        private MetroFramework.Controls.MetroLabel metroLabel1;
        private MetroFramework.Controls.MetroLabel metroLabel2;
        private MetroFramework.Controls.MetroComboBox brandCombobox;
        private MetroFramework.Controls.MetroTile btnCancel1;
        private MetroFramework.Controls.MetroTextBox newBrandNameTxt;
    }
}
