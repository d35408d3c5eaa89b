namespace MelsaFen.Component
{
    partial class StockDatabaseReset
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel2 = new System.Windows.Forms.Panel();
            this.cancelButton = new MetroFramework.Controls.MetroTile();
            this.editRowButton = new MetroFramework.Controls.MetroTile();
            this.paymentGroup = new System.Windows.Forms.GroupBox();
            this.herikisideRadio = new MetroFramework.Controls.MetroRadioButton();
            this.fiyatRadio = new MetroFramework.Controls.MetroRadioButton();
            this.miktarRadio = new MetroFramework.Controls.MetroRadioButton();
            this.metroLabel1 = new MetroFramework.Controls.MetroLabel();
            this.panel2.SuspendLayout();
            this.paymentGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.cancelButton);
            this.panel2.Controls.Add(this.editRowButton);
            this.panel2.Location = new System.Drawing.Point(42, 152);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(447, 64);
            this.panel2.TabIndex = 55;
            // 
            // cancelButton
            // 
            this.cancelButton.ActiveControl = null;
            this.cancelButton.Location = new System.Drawing.Point(34, 3);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(134, 58);
            this.cancelButton.Style = MetroFramework.MetroColorStyle.Red;
            this.cancelButton.TabIndex = 16;
            this.cancelButton.Text = "Menüye Dön";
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
            this.editRowButton.Enabled = false;
            this.editRowButton.Location = new System.Drawing.Point(268, 3);
            this.editRowButton.Name = "editRowButton";
            this.editRowButton.Size = new System.Drawing.Size(134, 58);
            this.editRowButton.Style = MetroFramework.MetroColorStyle.Green;
            this.editRowButton.TabIndex = 15;
            this.editRowButton.Text = "Sıfırla";
            this.editRowButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.editRowButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.editRowButton.TileImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.editRowButton.TileTextFontSize = MetroFramework.MetroTileTextSize.Tall;
            this.editRowButton.TileTextFontWeight = MetroFramework.MetroTileTextWeight.Bold;
            this.editRowButton.UseSelectable = true;
            this.editRowButton.Click += new System.EventHandler(this.editRowButton_Click);
            // 
            // paymentGroup
            // 
            this.paymentGroup.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.paymentGroup.BackColor = System.Drawing.Color.White;
            this.paymentGroup.Controls.Add(this.herikisideRadio);
            this.paymentGroup.Controls.Add(this.fiyatRadio);
            this.paymentGroup.Controls.Add(this.miktarRadio);
            this.paymentGroup.Font = new System.Drawing.Font("Segoe UI", 9.75F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic))), System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            this.paymentGroup.ForeColor = System.Drawing.SystemColors.InfoText;
            this.paymentGroup.Location = new System.Drawing.Point(97, 71);
            this.paymentGroup.Margin = new System.Windows.Forms.Padding(2);
            this.paymentGroup.Name = "paymentGroup";
            this.paymentGroup.Padding = new System.Windows.Forms.Padding(2);
            this.paymentGroup.Size = new System.Drawing.Size(276, 60);
            this.paymentGroup.TabIndex = 56;
            this.paymentGroup.TabStop = false;
            this.paymentGroup.Text = "Hangisi Sıfırlansın";
            // 
            // herikisideRadio
            // 
            this.herikisideRadio.AutoSize = true;
            this.herikisideRadio.Cursor = System.Windows.Forms.Cursors.Hand;
            this.herikisideRadio.FontSize = MetroFramework.MetroCheckBoxSize.Medium;
            this.herikisideRadio.FontWeight = MetroFramework.MetroCheckBoxWeight.Light;
            this.herikisideRadio.ForeColor = System.Drawing.SystemColors.InfoText;
            this.herikisideRadio.Location = new System.Drawing.Point(164, 24);
            this.herikisideRadio.Name = "herikisideRadio";
            this.herikisideRadio.Size = new System.Drawing.Size(85, 19);
            this.herikisideRadio.TabIndex = 2;
            this.herikisideRadio.TabStop = true;
            this.herikisideRadio.Text = "Herikisi de";
            this.herikisideRadio.UseCustomBackColor = true;
            this.herikisideRadio.UseCustomForeColor = true;
            this.herikisideRadio.UseSelectable = true;
            this.herikisideRadio.CheckedChanged += new System.EventHandler(this.herikisideRadio_CheckedChanged);
            // 
            // fiyatRadio
            // 
            this.fiyatRadio.AutoSize = true;
            this.fiyatRadio.Cursor = System.Windows.Forms.Cursors.Hand;
            this.fiyatRadio.FontSize = MetroFramework.MetroCheckBoxSize.Medium;
            this.fiyatRadio.FontWeight = MetroFramework.MetroCheckBoxWeight.Light;
            this.fiyatRadio.ForeColor = System.Drawing.SystemColors.InfoText;
            this.fiyatRadio.Location = new System.Drawing.Point(82, 24);
            this.fiyatRadio.Name = "fiyatRadio";
            this.fiyatRadio.Size = new System.Drawing.Size(52, 19);
            this.fiyatRadio.TabIndex = 1;
            this.fiyatRadio.TabStop = true;
            this.fiyatRadio.Text = "Fiyat";
            this.fiyatRadio.UseCustomBackColor = true;
            this.fiyatRadio.UseCustomForeColor = true;
            this.fiyatRadio.UseSelectable = true;
            this.fiyatRadio.CheckedChanged += new System.EventHandler(this.fiyatRadio_CheckedChanged);
            // 
            // miktarRadio
            // 
            this.miktarRadio.AutoSize = true;
            this.miktarRadio.Cursor = System.Windows.Forms.Cursors.Hand;
            this.miktarRadio.FontSize = MetroFramework.MetroCheckBoxSize.Medium;
            this.miktarRadio.FontWeight = MetroFramework.MetroCheckBoxWeight.Light;
            this.miktarRadio.ForeColor = System.Drawing.SystemColors.InfoText;
            this.miktarRadio.Location = new System.Drawing.Point(8, 24);
            this.miktarRadio.Name = "miktarRadio";
            this.miktarRadio.Size = new System.Drawing.Size(62, 19);
            this.miktarRadio.Style = MetroFramework.MetroColorStyle.Blue;
            this.miktarRadio.TabIndex = 0;
            this.miktarRadio.TabStop = true;
            this.miktarRadio.Text = "Miktar";
            this.miktarRadio.UseCustomBackColor = true;
            this.miktarRadio.UseCustomForeColor = true;
            this.miktarRadio.UseSelectable = true;
            this.miktarRadio.CheckedChanged += new System.EventHandler(this.miktarRadio_CheckedChanged);
            // 
            // metroLabel1
            // 
            this.metroLabel1.FontSize = MetroFramework.MetroLabelSize.Tall;
            this.metroLabel1.FontWeight = MetroFramework.MetroLabelWeight.Bold;
            this.metroLabel1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.metroLabel1.Location = new System.Drawing.Point(42, 18);
            this.metroLabel1.Name = "metroLabel1";
            this.metroLabel1.Size = new System.Drawing.Size(472, 39);
            this.metroLabel1.TabIndex = 76;
            this.metroLabel1.Text = "Stoklarınızda fiyat ve miktar alanlarının sıfırlanması";
            this.metroLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.metroLabel1.UseCustomForeColor = true;
            // 
            // StockDatabaseReset
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(559, 239);
            this.Controls.Add(this.metroLabel1);
            this.Controls.Add(this.paymentGroup);
            this.Controls.Add(this.panel2);
            this.DisplayHeader = false;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Movable = false;
            this.Name = "StockDatabaseReset";
            this.Padding = new System.Windows.Forms.Padding(20, 30, 20, 20);
            this.Resizable = false;
            this.Text = "StockDatabaseReset";
            this.Load += new System.EventHandler(this.StockDatabaseReset_Load);
            this.panel2.ResumeLayout(false);
            this.paymentGroup.ResumeLayout(false);
            this.paymentGroup.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.Panel panel2;
        private MetroFramework.Controls.MetroTile cancelButton;
        private MetroFramework.Controls.MetroTile editRowButton;
        private System.Windows.Forms.GroupBox paymentGroup;
        private MetroFramework.Controls.MetroRadioButton herikisideRadio;
        private MetroFramework.Controls.MetroRadioButton fiyatRadio;
        private MetroFramework.Controls.MetroRadioButton miktarRadio;
        private MetroFramework.Controls.MetroLabel metroLabel1;
    }
}
