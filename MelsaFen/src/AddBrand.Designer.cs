namespace MelsaFen
{
    partial class AddBrand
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
            this.btnAdd = new MetroFramework.Controls.MetroTile();
            this.brandNameTxt = new MetroFramework.Controls.MetroTextBox();
            this.metroLabel1 = new MetroFramework.Controls.MetroLabel();
            this.btnCancel1 = new MetroFramework.Controls.MetroTile();
            this.SuspendLayout();
            // 
            // btnAdd
            // 
            this.btnAdd.ActiveControl = null;
            this.btnAdd.Location = new System.Drawing.Point(214, 121);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(90, 46);
            this.btnAdd.Style = MetroFramework.MetroColorStyle.Green;
            this.btnAdd.TabIndex = 2;
            this.btnAdd.Text = "Ekle";
            this.btnAdd.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.btnAdd.TileImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnAdd.TileTextFontSize = MetroFramework.MetroTileTextSize.Tall;
            this.btnAdd.TileTextFontWeight = MetroFramework.MetroTileTextWeight.Bold;
            this.btnAdd.UseSelectable = true;
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // 
            // 
            this.brandNameTxt.CustomButton.Image = null;
            this.brandNameTxt.CustomButton.Location = new System.Drawing.Point(120, 2);
            this.brandNameTxt.CustomButton.Name = "";
            this.brandNameTxt.CustomButton.Size = new System.Drawing.Size(25, 25);
            this.brandNameTxt.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.brandNameTxt.CustomButton.TabIndex = 1;
            this.brandNameTxt.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.brandNameTxt.CustomButton.UseSelectable = true;
            this.brandNameTxt.CustomButton.Visible = false;
            this.brandNameTxt.FontSize = MetroFramework.MetroTextBoxSize.Tall;
            this.brandNameTxt.FontWeight = MetroFramework.MetroTextBoxWeight.Bold;
            this.brandNameTxt.Lines = new string[0];
            this.brandNameTxt.Location = new System.Drawing.Point(152, 69);
            this.brandNameTxt.MaxLength = 50;
            this.brandNameTxt.Name = "brandNameTxt";
            this.brandNameTxt.PasswordChar = '\0';
            this.brandNameTxt.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.brandNameTxt.SelectedText = "";
            this.brandNameTxt.SelectionLength = 0;
            this.brandNameTxt.SelectionStart = 0;
            this.brandNameTxt.Size = new System.Drawing.Size(148, 30);
            this.brandNameTxt.TabIndex = 1;
            this.brandNameTxt.UseSelectable = true;
            this.brandNameTxt.WaterMarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(109)))), ((int)(((byte)(109)))), ((int)(((byte)(109)))));
            this.brandNameTxt.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            this.brandNameTxt.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.brandNameTxt_KeyPress);
            // 
            // metroLabel1
            // 
            this.metroLabel1.AutoSize = true;
            this.metroLabel1.FontSize = MetroFramework.MetroLabelSize.Tall;
            this.metroLabel1.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.metroLabel1.Location = new System.Drawing.Point(23, 74);
            this.metroLabel1.Name = "metroLabel1";
            this.metroLabel1.Size = new System.Drawing.Size(93, 25);
            this.metroLabel1.TabIndex = 1;
            this.metroLabel1.Text = "Marka Adı";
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
            // AddBrand
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(323, 185);
            this.Controls.Add(this.btnCancel1);
            this.Controls.Add(this.metroLabel1);
            this.Controls.Add(this.brandNameTxt);
            this.Controls.Add(this.btnAdd);
            this.Name = "AddBrand";
            this.Resizable = false;
            this.Text = "Marka Ekle";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.addBrand_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private MetroFramework.Controls.MetroTile btnAdd;
        private MetroFramework.Controls.MetroTextBox brandNameTxt;
        private MetroFramework.Controls.MetroLabel metroLabel1;
        private MetroFramework.Controls.MetroTile btnCancel1;
    }
}
