namespace MelsaFen
{
    partial class DeleteUnit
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
            this.deleteButton = new MetroFramework.Controls.MetroTile();
            this.metroLabel1 = new MetroFramework.Controls.MetroLabel();
            this.unitComboBox = new MetroFramework.Controls.MetroComboBox();
            this.btnCancel1 = new MetroFramework.Controls.MetroTile();
            this.SuspendLayout();
            // 
            // deleteButton
            // 
            this.deleteButton.ActiveControl = null;
            this.deleteButton.Location = new System.Drawing.Point(214, 121);
            this.deleteButton.Name = "deleteButton";
            this.deleteButton.Size = new System.Drawing.Size(90, 46);
            this.deleteButton.Style = MetroFramework.MetroColorStyle.Green;
            this.deleteButton.TabIndex = 2;
            this.deleteButton.Text = "Sil";
            this.deleteButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.deleteButton.TileTextFontSize = MetroFramework.MetroTileTextSize.Tall;
            this.deleteButton.TileTextFontWeight = MetroFramework.MetroTileTextWeight.Bold;
            this.deleteButton.UseSelectable = true;
            this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
            // 
            // metroLabel1
            // 
            this.metroLabel1.AutoSize = true;
            this.metroLabel1.FontSize = MetroFramework.MetroLabelSize.Tall;
            this.metroLabel1.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.metroLabel1.Location = new System.Drawing.Point(23, 71);
            this.metroLabel1.Name = "metroLabel1";
            this.metroLabel1.Size = new System.Drawing.Size(108, 25);
            this.metroLabel1.TabIndex = 7;
            this.metroLabel1.Text = "Birim Seçimi";
            // 
            // unitComboBox
            // 
            this.unitComboBox.FormattingEnabled = true;
            this.unitComboBox.ItemHeight = 23;
            this.unitComboBox.Location = new System.Drawing.Point(152, 71);
            this.unitComboBox.Name = "unitComboBox";
            this.unitComboBox.Size = new System.Drawing.Size(148, 29);
            this.unitComboBox.TabIndex = 1;
            this.unitComboBox.UseSelectable = true;
            // 
            // btnCancel1
            // 
            this.btnCancel1.ActiveControl = null;
            this.btnCancel1.Location = new System.Drawing.Point(23, 121);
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
            // DeleteUnit
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(323, 185);
            this.Controls.Add(this.btnCancel1);
            this.Controls.Add(this.unitComboBox);
            this.Controls.Add(this.metroLabel1);
            this.Controls.Add(this.deleteButton);
            this.Name = "DeleteUnit";
            this.Resizable = false;
            this.Text = "Birim Silme";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.DeleteUnit_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private MetroFramework.Controls.MetroTile deleteButton;
        private MetroFramework.Controls.MetroLabel metroLabel1;
        private MetroFramework.Controls.MetroComboBox unitComboBox;
        private MetroFramework.Controls.MetroTile btnCancel1;
    }
}
