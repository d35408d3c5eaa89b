namespace MelsaFen
{
    partial class EditCompany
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
            this.companyNewNameTxt = new MetroFramework.Controls.MetroTextBox();
            this.companyCombobox = new MetroFramework.Controls.MetroComboBox();
            this.metroLabel2 = new MetroFramework.Controls.MetroLabel();
            this.metroLabel1 = new MetroFramework.Controls.MetroLabel();
            this.btnCancel1 = new MetroFramework.Controls.MetroTile();
            this.SuspendLayout();

            this.btnEdit1.ActiveControl = null;
            this.btnEdit1.Location = new System.Drawing.Point(226, 154);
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

            this.companyNewNameTxt.CustomButton.Image = null;
            this.companyNewNameTxt.CustomButton.Location = new System.Drawing.Point(120, 2);
            this.companyNewNameTxt.CustomButton.Name = "";
            this.companyNewNameTxt.CustomButton.Size = new System.Drawing.Size(25, 25);
            this.companyNewNameTxt.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.companyNewNameTxt.CustomButton.TabIndex = 1;
            this.companyNewNameTxt.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.companyNewNameTxt.CustomButton.UseSelectable = true;
            this.companyNewNameTxt.CustomButton.Visible = false;
            this.companyNewNameTxt.FontSize = MetroFramework.MetroTextBoxSize.Tall;
            this.companyNewNameTxt.FontWeight = MetroFramework.MetroTextBoxWeight.Bold;
            this.companyNewNameTxt.Lines = new string[0];
            this.companyNewNameTxt.Location = new System.Drawing.Point(178, 109);
            this.companyNewNameTxt.MaxLength = 50;
            this.companyNewNameTxt.Name = "companyNewNameTxt";
            this.companyNewNameTxt.PasswordChar = '\0';
            this.companyNewNameTxt.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.companyNewNameTxt.SelectedText = "";
            this.companyNewNameTxt.SelectionLength = 0;
            this.companyNewNameTxt.SelectionStart = 0;
            this.companyNewNameTxt.Size = new System.Drawing.Size(148, 30);
            this.companyNewNameTxt.TabIndex = 2;
            this.companyNewNameTxt.UseSelectable = true;
            this.companyNewNameTxt.WaterMarkColor = System.Drawing.Color.FromArgb(109, 109, 109);
            this.companyNewNameTxt.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            this.companyNewNameTxt.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.companyNewNameTxt_KeyPress);

            this.companyCombobox.FormattingEnabled = true;
            this.companyCombobox.ItemHeight = 23;
            this.companyCombobox.Location = new System.Drawing.Point(178, 66);
            this.companyCombobox.Name = "companyCombobox";
            this.companyCombobox.Size = new System.Drawing.Size(148, 29);
            this.companyCombobox.TabIndex = 1;
            this.companyCombobox.UseSelectable = true;

            this.metroLabel2.AutoSize = true;
            this.metroLabel2.FontSize = MetroFramework.MetroLabelSize.Tall;
            this.metroLabel2.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.metroLabel2.Location = new System.Drawing.Point(35, 114);
            this.metroLabel2.Name = "metroLabel2";
            this.metroLabel2.Size = new System.Drawing.Size(92, 25);
            this.metroLabel2.TabIndex = 16;
            this.metroLabel2.Text = "Yeni Firma";

            this.metroLabel1.AutoSize = true;
            this.metroLabel1.FontSize = MetroFramework.MetroLabelSize.Tall;
            this.metroLabel1.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.metroLabel1.Location = new System.Drawing.Point(35, 70);
            this.metroLabel1.Name = "metroLabel1";
            this.metroLabel1.Size = new System.Drawing.Size(112, 25);
            this.metroLabel1.TabIndex = 15;
            this.metroLabel1.Text = "Firma Seçimi";

            this.btnCancel1.ActiveControl = null;
            this.btnCancel1.Location = new System.Drawing.Point(35, 154);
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

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(355, 210);
            this.Controls.Add(this.btnCancel1);
            this.Controls.Add(this.companyNewNameTxt);
            this.Controls.Add(this.companyCombobox);
            this.Controls.Add(this.metroLabel2);
            this.Controls.Add(this.metroLabel1);
            this.Controls.Add(this.btnEdit1);
            this.Name = "EditCompany";
            this.Resizable = false;
            this.Text = "Firma Düzenle";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.EditCompany_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private MetroFramework.Controls.MetroTile btnEdit1;
        private MetroFramework.Controls.MetroTextBox companyNewNameTxt;
        private MetroFramework.Controls.MetroComboBox companyCombobox;
        private MetroFramework.Controls.MetroLabel metroLabel2;
        private MetroFramework.Controls.MetroLabel metroLabel1;
        private MetroFramework.Controls.MetroTile btnCancel1;
    }
}
