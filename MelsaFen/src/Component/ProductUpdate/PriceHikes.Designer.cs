namespace MelsaFen.Component.ProductUpdate
{
    partial class PriceHikes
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
            this.panel2 = new System.Windows.Forms.Panel();
            this.cancelButton = new MetroFramework.Controls.MetroTile();
            this.editRowButton = new MetroFramework.Controls.MetroTile();
            this.metroLabel2 = new MetroFramework.Controls.MetroLabel();
            this.metroLabel1 = new MetroFramework.Controls.MetroLabel();
            this.metroCheckBox1 = new MetroFramework.Controls.MetroCheckBox();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.cancelButton);
            this.panel2.Controls.Add(this.editRowButton);
            this.panel2.Location = new System.Drawing.Point(59, 185);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(447, 64);
            this.panel2.TabIndex = 54;
            // 
            // cancelButton
            // 
            this.cancelButton.ActiveControl = null;
            this.cancelButton.Location = new System.Drawing.Point(3, 3);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(134, 58);
            this.cancelButton.Style = MetroFramework.MetroColorStyle.Red;
            this.cancelButton.TabIndex = 16;
            this.cancelButton.Text = "Daha sonra";
            this.cancelButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.cancelButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.cancelButton.TileImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.cancelButton.TileTextFontSize = MetroFramework.MetroTileTextSize.Tall;
            this.cancelButton.TileTextFontWeight = MetroFramework.MetroTileTextWeight.Bold;
            this.cancelButton.UseSelectable = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // editRowButton
            // 
            this.editRowButton.ActiveControl = null;
            this.editRowButton.Location = new System.Drawing.Point(268, 3);
            this.editRowButton.Name = "editRowButton";
            this.editRowButton.Size = new System.Drawing.Size(134, 58);
            this.editRowButton.Style = MetroFramework.MetroColorStyle.Green;
            this.editRowButton.TabIndex = 15;
            this.editRowButton.Text = "Evet";
            this.editRowButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.editRowButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.editRowButton.TileImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.editRowButton.TileTextFontSize = MetroFramework.MetroTileTextSize.Tall;
            this.editRowButton.TileTextFontWeight = MetroFramework.MetroTileTextWeight.Bold;
            this.editRowButton.UseSelectable = true;
            this.editRowButton.Click += new System.EventHandler(this.editRowButton_Click);
            // 
            // metroLabel2
            // 
            this.metroLabel2.FontSize = MetroFramework.MetroLabelSize.Tall;
            this.metroLabel2.FontWeight = MetroFramework.MetroLabelWeight.Bold;
            this.metroLabel2.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.metroLabel2.Location = new System.Drawing.Point(38, 51);
            this.metroLabel2.Name = "metroLabel2";
            this.metroLabel2.Size = new System.Drawing.Size(472, 39);
            this.metroLabel2.TabIndex = 74;
            this.metroLabel2.Text = "Sigara ürünlerinde fiyat değişikliği vardır.";
            this.metroLabel2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.metroLabel2.UseCustomForeColor = true;
            // 
            // metroLabel1
            // 
            this.metroLabel1.FontSize = MetroFramework.MetroLabelSize.Tall;
            this.metroLabel1.FontWeight = MetroFramework.MetroLabelWeight.Bold;
            this.metroLabel1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.metroLabel1.Location = new System.Drawing.Point(38, 99);
            this.metroLabel1.Name = "metroLabel1";
            this.metroLabel1.Size = new System.Drawing.Size(472, 39);
            this.metroLabel1.TabIndex = 75;
            this.metroLabel1.Text = "Fiyatlarınızı güncellemek istermisiniz?";
            this.metroLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.metroLabel1.UseCustomForeColor = true;
            // 
            // metroCheckBox1
            // 
            this.metroCheckBox1.AutoSize = true;
            this.metroCheckBox1.FontSize = MetroFramework.MetroCheckBoxSize.Medium;
            this.metroCheckBox1.FontWeight = MetroFramework.MetroCheckBoxWeight.Bold;
            this.metroCheckBox1.Location = new System.Drawing.Point(196, 148);
            this.metroCheckBox1.Margin = new System.Windows.Forms.Padding(2);
            this.metroCheckBox1.Name = "metroCheckBox1";
            this.metroCheckBox1.Size = new System.Drawing.Size(149, 19);
            this.metroCheckBox1.TabIndex = 76;
            this.metroCheckBox1.Text = "Bir daha gösterme";
            this.metroCheckBox1.UseSelectable = true;
            // 
            // PriceHikes
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(549, 272);
            this.Controls.Add(this.metroCheckBox1);
            this.Controls.Add(this.metroLabel1);
            this.Controls.Add(this.metroLabel2);
            this.Controls.Add(this.panel2);
            this.DisplayHeader = false;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Movable = false;
            this.Name = "PriceHikes";
            this.Padding = new System.Windows.Forms.Padding(20, 30, 20, 20);
            this.Resizable = false;
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Panel panel2;
        private MetroFramework.Controls.MetroTile cancelButton;
        private MetroFramework.Controls.MetroTile editRowButton;
        private MetroFramework.Controls.MetroLabel metroLabel2;
        private MetroFramework.Controls.MetroLabel metroLabel1;
        private MetroFramework.Controls.MetroCheckBox metroCheckBox1;
    }
}
