namespace MelsaFen
{
    partial class EditSubCat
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
            this.editSubCatText = new MetroFramework.Controls.MetroTextBox();
            this.editSubCatCombo = new MetroFramework.Controls.MetroComboBox();
            this.metroLabel2 = new MetroFramework.Controls.MetroLabel();
            this.metroLabel1 = new MetroFramework.Controls.MetroLabel();
            this.btnCancel1 = new MetroFramework.Controls.MetroTile();
            this.SuspendLayout();

            this.btnEdit1.ActiveControl = null;
            this.btnEdit1.Location = new System.Drawing.Point(264, 158);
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

            this.editSubCatText.CustomButton.Image = null;
            this.editSubCatText.CustomButton.Location = new System.Drawing.Point(120, 2);
            this.editSubCatText.CustomButton.Name = "";
            this.editSubCatText.CustomButton.Size = new System.Drawing.Size(25, 25);
            this.editSubCatText.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.editSubCatText.CustomButton.TabIndex = 1;
            this.editSubCatText.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.editSubCatText.CustomButton.UseSelectable = true;
            this.editSubCatText.CustomButton.Visible = false;
            this.editSubCatText.FontSize = MetroFramework.MetroTextBoxSize.Tall;
            this.editSubCatText.FontWeight = MetroFramework.MetroTextBoxWeight.Bold;
            this.editSubCatText.Lines = new string[0];
            this.editSubCatText.Location = new System.Drawing.Point(216, 109);
            this.editSubCatText.MaxLength = 50;
            this.editSubCatText.Name = "editSubCatText";
            this.editSubCatText.PasswordChar = '\0';
            this.editSubCatText.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.editSubCatText.SelectedText = "";
            this.editSubCatText.SelectionLength = 0;
            this.editSubCatText.SelectionStart = 0;
            this.editSubCatText.Size = new System.Drawing.Size(148, 30);
            this.editSubCatText.TabIndex = 2;
            this.editSubCatText.UseSelectable = true;
            this.editSubCatText.WaterMarkColor = System.Drawing.Color.FromArgb(109, 109, 109);
            this.editSubCatText.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            this.editSubCatText.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.editSubCatText_KeyPress);

            this.editSubCatCombo.FormattingEnabled = true;
            this.editSubCatCombo.ItemHeight = 23;
            this.editSubCatCombo.Location = new System.Drawing.Point(216, 66);
            this.editSubCatCombo.Name = "editSubCatCombo";
            this.editSubCatCombo.Size = new System.Drawing.Size(148, 29);
            this.editSubCatCombo.TabIndex = 1;
            this.editSubCatCombo.UseSelectable = true;

            this.metroLabel2.AutoSize = true;
            this.metroLabel2.FontSize = MetroFramework.MetroLabelSize.Tall;
            this.metroLabel2.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.metroLabel2.Location = new System.Drawing.Point(23, 114);
            this.metroLabel2.Name = "metroLabel2";
            this.metroLabel2.Size = new System.Drawing.Size(141, 25);
            this.metroLabel2.TabIndex = 20;
            this.metroLabel2.Text = "Yeni Alt Kategori";

            this.metroLabel1.AutoSize = true;
            this.metroLabel1.FontSize = MetroFramework.MetroLabelSize.Tall;
            this.metroLabel1.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.metroLabel1.Location = new System.Drawing.Point(23, 70);
            this.metroLabel1.Name = "metroLabel1";
            this.metroLabel1.Size = new System.Drawing.Size(161, 25);
            this.metroLabel1.TabIndex = 19;
            this.metroLabel1.Text = "Alt Kategori Seçimi";

            this.btnCancel1.ActiveControl = null;
            this.btnCancel1.Location = new System.Drawing.Point(23, 158);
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
            this.ClientSize = new System.Drawing.Size(377, 219);
            this.Controls.Add(this.btnCancel1);
            this.Controls.Add(this.btnEdit1);
            this.Controls.Add(this.editSubCatText);
            this.Controls.Add(this.editSubCatCombo);
            this.Controls.Add(this.metroLabel2);
            this.Controls.Add(this.metroLabel1);
            this.Name = "EditSubCat";
            this.Resizable = false;
            this.Text = "Alt Kategori Düzenle";
            this.Load += new System.EventHandler(this.EditSubCat_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private MetroFramework.Controls.MetroTile btnEdit1;
        private MetroFramework.Controls.MetroTextBox editSubCatText;
        private MetroFramework.Controls.MetroComboBox editSubCatCombo;
        private MetroFramework.Controls.MetroLabel metroLabel2;
        private MetroFramework.Controls.MetroLabel metroLabel1;
        private MetroFramework.Controls.MetroTile btnCancel1;
    }
}
