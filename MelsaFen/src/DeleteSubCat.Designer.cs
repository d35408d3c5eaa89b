namespace MelsaFen
{
    partial class DeleteSubCat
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
            this.btnDelete1 = new MetroFramework.Controls.MetroTile();
            this.metroLabel1 = new MetroFramework.Controls.MetroLabel();
            this.subcatCombobox = new MetroFramework.Controls.MetroComboBox();
            this.btnCancel1 = new MetroFramework.Controls.MetroTile();
            this.SuspendLayout();
            // 
            // btnDelete1
            // 
            this.btnDelete1.ActiveControl = null;
            this.btnDelete1.Location = new System.Drawing.Point(309, 115);
            this.btnDelete1.Name = "btnDelete1";
            this.btnDelete1.Size = new System.Drawing.Size(90, 46);
            this.btnDelete1.Style = MetroFramework.MetroColorStyle.Green;
            this.btnDelete1.TabIndex = 2;
            this.btnDelete1.Text = "Sil";
            this.btnDelete1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.btnDelete1.TileTextFontSize = MetroFramework.MetroTileTextSize.Tall;
            this.btnDelete1.TileTextFontWeight = MetroFramework.MetroTileTextWeight.Bold;
            this.btnDelete1.UseSelectable = true;
            this.btnDelete1.Click += new System.EventHandler(this.btnDelete1_Click);
            // 
            // metroLabel1
            // 
            this.metroLabel1.AutoSize = true;
            this.metroLabel1.FontSize = MetroFramework.MetroLabelSize.Tall;
            this.metroLabel1.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.metroLabel1.Location = new System.Drawing.Point(23, 75);
            this.metroLabel1.Name = "metroLabel1";
            this.metroLabel1.Size = new System.Drawing.Size(161, 25);
            this.metroLabel1.TabIndex = 6;
            this.metroLabel1.Text = "Alt Kategori Seçimi";
            // 
            // subcatCombobox
            // 
            this.subcatCombobox.FormattingEnabled = true;
            this.subcatCombobox.ItemHeight = 23;
            this.subcatCombobox.Location = new System.Drawing.Point(251, 71);
            this.subcatCombobox.Name = "subcatCombobox";
            this.subcatCombobox.Size = new System.Drawing.Size(148, 29);
            this.subcatCombobox.TabIndex = 1;
            this.subcatCombobox.UseSelectable = true;
            // 
            // btnCancel1
            // 
            this.btnCancel1.ActiveControl = null;
            this.btnCancel1.Location = new System.Drawing.Point(32, 115);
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
            // DeleteSubCat
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(422, 176);
            this.Controls.Add(this.btnCancel1);
            this.Controls.Add(this.subcatCombobox);
            this.Controls.Add(this.btnDelete1);
            this.Controls.Add(this.metroLabel1);
            this.Name = "DeleteSubCat";
            this.Resizable = false;
            this.Text = "Alt Kategori Sil";
            this.Load += new System.EventHandler(this.deleteSubCat_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private MetroFramework.Controls.MetroTile btnDelete1;
        private MetroFramework.Controls.MetroLabel metroLabel1;
        private MetroFramework.Controls.MetroComboBox subcatCombobox;
        private MetroFramework.Controls.MetroTile btnCancel1;
    }
}
