namespace MelsaFen.Component.TransferMarket
{
    partial class TransferMarket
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

		private MetroFramework.Controls.MetroPanel metroPanel1;
        private MetroFramework.Controls.MetroTile transferMetroTile;
		private MetroFramework.Controls.MetroTile closeFormMetroTile;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.DateTimePicker accountDatePicker;
		private MetroFramework.Controls.MetroLabel metroLabel2;
		private MetroFramework.Controls.MetroCheckBox metroCheckBoxAccount;
		private MetroFramework.Controls.MetroCheckBox metroCheckBoxStock;
		private void InitializeComponent()
        {
			this.metroPanel1 = new MetroFramework.Controls.MetroPanel();
			this.transferMetroTile = new MetroFramework.Controls.MetroTile();
			this.closeFormMetroTile = new MetroFramework.Controls.MetroTile();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.metroCheckBoxStock = new MetroFramework.Controls.MetroCheckBox();
			this.metroCheckBoxAccount = new MetroFramework.Controls.MetroCheckBox();
			this.metroLabel2 = new MetroFramework.Controls.MetroLabel();
			this.accountDatePicker = new System.Windows.Forms.DateTimePicker();
			this.metroPanel1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// metroPanel1
			// 
			this.metroPanel1.Controls.Add(this.transferMetroTile);
			this.metroPanel1.Controls.Add(this.closeFormMetroTile);
			this.metroPanel1.HorizontalScrollbarBarColor = true;
			this.metroPanel1.HorizontalScrollbarHighlightOnWheel = false;
			this.metroPanel1.HorizontalScrollbarSize = 10;
			this.metroPanel1.Location = new System.Drawing.Point(14, 211);
			this.metroPanel1.Name = "metroPanel1";
			this.metroPanel1.Size = new System.Drawing.Size(449, 56);
			this.metroPanel1.TabIndex = 27;
			this.metroPanel1.VerticalScrollbarBarColor = true;
			this.metroPanel1.VerticalScrollbarHighlightOnWheel = false;
			this.metroPanel1.VerticalScrollbarSize = 10;
			// 
			// transferMetroTile
			// 
			this.transferMetroTile.ActiveControl = null;
			this.transferMetroTile.Cursor = System.Windows.Forms.Cursors.Hand;
			this.transferMetroTile.Location = new System.Drawing.Point(358, 3);
			this.transferMetroTile.Name = "transferMetroTile";
			this.transferMetroTile.Size = new System.Drawing.Size(88, 50);
			this.transferMetroTile.Style = MetroFramework.MetroColorStyle.Green;
			this.transferMetroTile.TabIndex = 14;
			this.transferMetroTile.Text = "Tamam";
			this.transferMetroTile.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.transferMetroTile.Theme = MetroFramework.MetroThemeStyle.Light;
			this.transferMetroTile.TileTextFontSize = MetroFramework.MetroTileTextSize.Tall;
			this.transferMetroTile.TileTextFontWeight = MetroFramework.MetroTileTextWeight.Bold;
			this.transferMetroTile.UseSelectable = true;
			this.transferMetroTile.Click += new System.EventHandler(this.transferMetroTile_Click);
			// 
			// closeFormMetroTile
			// 
			this.closeFormMetroTile.ActiveControl = null;
			this.closeFormMetroTile.Cursor = System.Windows.Forms.Cursors.Hand;
			this.closeFormMetroTile.Location = new System.Drawing.Point(3, 3);
			this.closeFormMetroTile.Name = "closeFormMetroTile";
			this.closeFormMetroTile.Size = new System.Drawing.Size(88, 50);
			this.closeFormMetroTile.Style = MetroFramework.MetroColorStyle.Red;
			this.closeFormMetroTile.TabIndex = 15;
			this.closeFormMetroTile.Text = "İptal";
			this.closeFormMetroTile.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.closeFormMetroTile.Theme = MetroFramework.MetroThemeStyle.Light;
			this.closeFormMetroTile.TileTextFontSize = MetroFramework.MetroTileTextSize.Tall;
			this.closeFormMetroTile.TileTextFontWeight = MetroFramework.MetroTileTextWeight.Bold;
			this.closeFormMetroTile.UseSelectable = true;
			this.closeFormMetroTile.Click += new System.EventHandler(this.closeFormMetroTile_Click);
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.metroCheckBoxStock);
			this.groupBox2.Controls.Add(this.metroCheckBoxAccount);
			this.groupBox2.Controls.Add(this.metroLabel2);
			this.groupBox2.Controls.Add(this.accountDatePicker);
			this.groupBox2.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.groupBox2.Location = new System.Drawing.Point(14, 63);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.groupBox2.Size = new System.Drawing.Size(449, 142);
			this.groupBox2.TabIndex = 53;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Sıfırlama Bilgileri";
			// 
			// metroCheckBoxStock
			// 
			this.metroCheckBoxStock.AutoSize = true;
			this.metroCheckBoxStock.Location = new System.Drawing.Point(9, 111);
			this.metroCheckBoxStock.Name = "metroCheckBoxStock";
			this.metroCheckBoxStock.Size = new System.Drawing.Size(94, 15);
			this.metroCheckBoxStock.TabIndex = 60;
			this.metroCheckBoxStock.Text = "Stokları Sıfırla";
			this.metroCheckBoxStock.UseSelectable = true;
			// 
			// metroCheckBoxAccount
			// 
			this.metroCheckBoxAccount.AutoSize = true;
			this.metroCheckBoxAccount.Location = new System.Drawing.Point(9, 80);
			this.metroCheckBoxAccount.Name = "metroCheckBoxAccount";
			this.metroCheckBoxAccount.Size = new System.Drawing.Size(341, 15);
			this.metroCheckBoxAccount.TabIndex = 59;
			this.metroCheckBoxAccount.Text = "Zamandan bağımsız tüm cari kayıtlarını sil ( satış ve kayıtlar) ";
			this.metroCheckBoxAccount.UseSelectable = true;
			this.metroCheckBoxAccount.CheckedChanged += new System.EventHandler(this.metroCheckBoxAccount_CheckedChanged);
			// 
			// metroLabel2
			// 
			this.metroLabel2.AutoSize = true;
			this.metroLabel2.Location = new System.Drawing.Point(221, 46);
			this.metroLabel2.Name = "metroLabel2";
			this.metroLabel2.Size = new System.Drawing.Size(196, 19);
			this.metroLabel2.TabIndex = 57;
			this.metroLabel2.Text = "\'den önceki veresiye satışlarını sil";
			// 
			// accountDatePicker
			// 
			this.accountDatePicker.CustomFormat = "dd.MM.yyyy HH:mm";
			this.accountDatePicker.Font = new System.Drawing.Font("Microsoft Sans Serif", 15F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
			this.accountDatePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.accountDatePicker.Location = new System.Drawing.Point(9, 35);
			this.accountDatePicker.Margin = new System.Windows.Forms.Padding(2);
			this.accountDatePicker.Name = "accountDatePicker";
			this.accountDatePicker.Size = new System.Drawing.Size(207, 30);
			this.accountDatePicker.TabIndex = 54;
			// 
			// TransferMarket
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(476, 273);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.metroPanel1);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TransferMarket";
			this.Resizable = false;
			this.Text = "Devir İşlemleri";
			this.Load += new System.EventHandler(this.TransferMarket_Load);
			this.metroPanel1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.ResumeLayout(false);

		}

		#endregion
	}
}
