namespace MelsaFen
{
    partial class DeleteUserPage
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
            this.btnDeleteuser1 = new MetroFramework.Controls.MetroTile();
            this.metroLabel1 = new MetroFramework.Controls.MetroLabel();
            this.deleteUserCombobox = new MetroFramework.Controls.MetroComboBox();
            this.btnCancel = new MetroFramework.Controls.MetroTile();
            this.SuspendLayout();
            // 
            // btnDeleteuser1
            // 
            this.btnDeleteuser1.ActiveControl = null;
            this.btnDeleteuser1.Location = new System.Drawing.Point(234, 114);
            this.btnDeleteuser1.Name = "btnDeleteuser1";
            this.btnDeleteuser1.Size = new System.Drawing.Size(90, 46);
            this.btnDeleteuser1.Style = MetroFramework.MetroColorStyle.Green;
            this.btnDeleteuser1.TabIndex = 2;
            this.btnDeleteuser1.Text = "Sil";
            this.btnDeleteuser1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.btnDeleteuser1.TileTextFontSize = MetroFramework.MetroTileTextSize.Tall;
            this.btnDeleteuser1.TileTextFontWeight = MetroFramework.MetroTileTextWeight.Bold;
            this.btnDeleteuser1.UseSelectable = true;
            this.btnDeleteuser1.Click += new System.EventHandler(this.btnDeleteuser1_Click);
            // 
            // metroLabel1
            // 
            this.metroLabel1.AutoSize = true;
            this.metroLabel1.FontSize = MetroFramework.MetroLabelSize.Tall;
            this.metroLabel1.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.metroLabel1.Location = new System.Drawing.Point(27, 74);
            this.metroLabel1.Name = "metroLabel1";
            this.metroLabel1.Size = new System.Drawing.Size(131, 25);
            this.metroLabel1.TabIndex = 8;
            this.metroLabel1.Text = "Kullanıcı Seçimi";
            // 
            // deleteUserCombobox
            // 
            this.deleteUserCombobox.FormattingEnabled = true;
            this.deleteUserCombobox.ItemHeight = 23;
            this.deleteUserCombobox.Location = new System.Drawing.Point(176, 70);
            this.deleteUserCombobox.Name = "deleteUserCombobox";
            this.deleteUserCombobox.Size = new System.Drawing.Size(148, 29);
            this.deleteUserCombobox.TabIndex = 1;
            this.deleteUserCombobox.UseSelectable = true;
            // 
            // btnCancel
            // 
            this.btnCancel.ActiveControl = null;
            this.btnCancel.Location = new System.Drawing.Point(27, 114);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(90, 46);
            this.btnCancel.Style = MetroFramework.MetroColorStyle.Red;
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "İptal";
            this.btnCancel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.btnCancel.TileTextFontSize = MetroFramework.MetroTileTextSize.Tall;
            this.btnCancel.TileTextFontWeight = MetroFramework.MetroTileTextWeight.Bold;
            this.btnCancel.UseSelectable = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // DeleteUserPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(338, 175);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.deleteUserCombobox);
            this.Controls.Add(this.btnDeleteuser1);
            this.Controls.Add(this.metroLabel1);
            this.Name = "DeleteUserPage";
            this.Resizable = false;
            this.Text = "Kullanıcı Sil";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.deleteUserPage_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private MetroFramework.Controls.MetroTile btnDeleteuser1;
        private MetroFramework.Controls.MetroLabel metroLabel1;
        private MetroFramework.Controls.MetroComboBox deleteUserCombobox;
        private MetroFramework.Controls.MetroTile btnCancel;
    }
}
