namespace MelsaFen
{
    partial class AddCategory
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
            this.btnAdd1 = new MetroFramework.Controls.MetroTile();
            this.btnCancel1 = new MetroFramework.Controls.MetroTile();
            this.metroLabel1 = new MetroFramework.Controls.MetroLabel();
            this.categoryNameTxt = new MetroFramework.Controls.MetroTextBox();
            this.SuspendLayout();
            // 
            // btnAdd1
            // 
            this.btnAdd1.ActiveControl = null;
            this.btnAdd1.Location = new System.Drawing.Point(267, 121);
            this.btnAdd1.Name = "btnAdd1";
            this.btnAdd1.Size = new System.Drawing.Size(90, 46);
            this.btnAdd1.Style = MetroFramework.MetroColorStyle.Green;
            this.btnAdd1.TabIndex = 2;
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
            this.btnCancel1.Location = new System.Drawing.Point(26, 121);
            this.btnCancel1.Name = "btnCancel1";
            this.btnCancel1.Size = new System.Drawing.Size(90, 46);
            this.btnCancel1.Style = MetroFramework.MetroColorStyle.Red;
            this.btnCancel1.TabIndex = 3;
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
            this.metroLabel1.Location = new System.Drawing.Point(23, 73);
            this.metroLabel1.Name = "metroLabel1";
            this.metroLabel1.Size = new System.Drawing.Size(110, 25);
            this.metroLabel1.TabIndex = 2;
            this.metroLabel1.Text = "Kategori Adı";
            // 
            // 
            // 
            this.categoryNameTxt.CustomButton.Image = null;
            this.categoryNameTxt.CustomButton.Location = new System.Drawing.Point(120, 2);
            this.categoryNameTxt.CustomButton.Name = "";
            this.categoryNameTxt.CustomButton.Size = new System.Drawing.Size(25, 25);
            this.categoryNameTxt.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.categoryNameTxt.CustomButton.TabIndex = 1;
            this.categoryNameTxt.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.categoryNameTxt.CustomButton.UseSelectable = true;
            this.categoryNameTxt.CustomButton.Visible = false;
            this.categoryNameTxt.FontSize = MetroFramework.MetroTextBoxSize.Tall;
            this.categoryNameTxt.FontWeight = MetroFramework.MetroTextBoxWeight.Bold;
            this.categoryNameTxt.Lines = new string[0];
            this.categoryNameTxt.Location = new System.Drawing.Point(209, 68);
            this.categoryNameTxt.MaxLength = 50;
            this.categoryNameTxt.Name = "categoryNameTxt";
            this.categoryNameTxt.PasswordChar = '\0';
            this.categoryNameTxt.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.categoryNameTxt.SelectedText = "";
            this.categoryNameTxt.SelectionLength = 0;
            this.categoryNameTxt.SelectionStart = 0;
            this.categoryNameTxt.Size = new System.Drawing.Size(148, 30);
            this.categoryNameTxt.TabIndex = 1;
            this.categoryNameTxt.UseSelectable = true;
            this.categoryNameTxt.WaterMarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(109)))), ((int)(((byte)(109)))), ((int)(((byte)(109)))));
            this.categoryNameTxt.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            this.categoryNameTxt.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.categoryNameTxt_KeyPress);
            // 
            // AddCategory
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(380, 185);
            this.Controls.Add(this.categoryNameTxt);
            this.Controls.Add(this.metroLabel1);
            this.Controls.Add(this.btnCancel1);
            this.Controls.Add(this.btnAdd1);
            this.Name = "AddCategory";
            this.Resizable = false;
            this.Text = "Kategori Ekleme";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.addCategory_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private MetroFramework.Controls.MetroTile btnAdd1;
        private MetroFramework.Controls.MetroTile btnCancel1;
        private MetroFramework.Controls.MetroLabel metroLabel1;
        private MetroFramework.Controls.MetroTextBox categoryNameTxt;
    }
}
