namespace MelsaFen
{
    partial class ReturnProduct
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
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.btnCancel1 = new MetroFramework.Controls.MetroTile();
            this.btnReturnProduct1 = new MetroFramework.Controls.MetroTile();
            this.txtreturnProduct = new MetroFramework.Controls.MetroTextBox();
            this.numericUpDownAmount = new MetroFramework.Controls.MetroTextBox();
            this.metroTabControl1 = new MetroFramework.Controls.MetroTabControl();
            this.metroTabPage1 = new MetroFramework.Controls.MetroTabPage();
            this.metroTabPage2 = new MetroFramework.Controls.MetroTabPage();
            this.metroTabControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F);
            this.label1.Location = new System.Drawing.Point(33, 58);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(110, 24);
            this.label1.TabIndex = 0;
            this.label1.Text = "İade Barkod";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F);
            this.label2.Location = new System.Drawing.Point(33, 105);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(109, 24);
            this.label2.TabIndex = 1;
            this.label2.Text = "Ürün Miktarı";
            // 
            // btnCancel1
            // 
            this.btnCancel1.ActiveControl = null;
            this.btnCancel1.Location = new System.Drawing.Point(37, 157);
            this.btnCancel1.Name = "btnCancel1";
            this.btnCancel1.Size = new System.Drawing.Size(134, 58);
            this.btnCancel1.Style = MetroFramework.MetroColorStyle.Red;
            this.btnCancel1.TabIndex = 4;
            this.btnCancel1.Text = "İptal";
            this.btnCancel1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.btnCancel1.TileTextFontSize = MetroFramework.MetroTileTextSize.Tall;
            this.btnCancel1.TileTextFontWeight = MetroFramework.MetroTileTextWeight.Bold;
            this.btnCancel1.UseSelectable = true;
            this.btnCancel1.Click += new System.EventHandler(this.btnCancel1_Click);
            // 
            // btnReturnProduct1
            // 
            this.btnReturnProduct1.ActiveControl = null;
            this.btnReturnProduct1.Location = new System.Drawing.Point(235, 157);
            this.btnReturnProduct1.Name = "btnReturnProduct1";
            this.btnReturnProduct1.Size = new System.Drawing.Size(134, 58);
            this.btnReturnProduct1.Style = MetroFramework.MetroColorStyle.Green;
            this.btnReturnProduct1.TabIndex = 3;
            this.btnReturnProduct1.Text = "İade Et";
            this.btnReturnProduct1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.btnReturnProduct1.TileTextFontSize = MetroFramework.MetroTileTextSize.Tall;
            this.btnReturnProduct1.TileTextFontWeight = MetroFramework.MetroTileTextWeight.Bold;
            this.btnReturnProduct1.UseSelectable = true;
            this.btnReturnProduct1.Click += new System.EventHandler(this.btnReturnProduct1_Click);
            // 
            // txtreturnProduct
            // 
            this.txtreturnProduct.CustomButton.Image = null;
            this.txtreturnProduct.CustomButton.Location = new System.Drawing.Point(146, 1);
            this.txtreturnProduct.CustomButton.Name = "";
            this.txtreturnProduct.CustomButton.Size = new System.Drawing.Size(27, 27);
            this.txtreturnProduct.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.txtreturnProduct.CustomButton.TabIndex = 1;
            this.txtreturnProduct.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.txtreturnProduct.CustomButton.UseSelectable = true;
            this.txtreturnProduct.CustomButton.Visible = false;
            this.txtreturnProduct.FontSize = MetroFramework.MetroTextBoxSize.Tall;
            this.txtreturnProduct.Lines = new string[0];
            this.txtreturnProduct.Location = new System.Drawing.Point(195, 53);
            this.txtreturnProduct.MaxLength = 32767;
            this.txtreturnProduct.Name = "txtreturnProduct";
            this.txtreturnProduct.PasswordChar = '\0';
            this.txtreturnProduct.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.txtreturnProduct.SelectedText = "";
            this.txtreturnProduct.SelectionLength = 0;
            this.txtreturnProduct.SelectionStart = 0;
            this.txtreturnProduct.Size = new System.Drawing.Size(174, 29);
            this.txtreturnProduct.TabIndex = 1;
            this.txtreturnProduct.UseSelectable = true;
            this.txtreturnProduct.WaterMark = "Barkod";
            this.txtreturnProduct.WaterMarkColor = System.Drawing.Color.FromArgb(109, 109, 109);
            this.txtreturnProduct.WaterMarkFont = new System.Drawing.Font("Segoe UI", 15F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            // 
            // numericUpDownAmount
            // 
            this.numericUpDownAmount.CustomButton.Image = null;
            this.numericUpDownAmount.CustomButton.Location = new System.Drawing.Point(146, 1);
            this.numericUpDownAmount.CustomButton.Name = "";
            this.numericUpDownAmount.CustomButton.Size = new System.Drawing.Size(27, 27);
            this.numericUpDownAmount.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.numericUpDownAmount.CustomButton.TabIndex = 1;
            this.numericUpDownAmount.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.numericUpDownAmount.CustomButton.UseSelectable = true;
            this.numericUpDownAmount.CustomButton.Visible = false;
            this.numericUpDownAmount.FontSize = MetroFramework.MetroTextBoxSize.Tall;
            this.numericUpDownAmount.Lines = new string[0];
            this.numericUpDownAmount.Location = new System.Drawing.Point(195, 100);
            this.numericUpDownAmount.MaxLength = 32767;
            this.numericUpDownAmount.Name = "numericUpDownAmount";
            this.numericUpDownAmount.PasswordChar = '\0';
            this.numericUpDownAmount.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.numericUpDownAmount.SelectedText = "";
            this.numericUpDownAmount.SelectionLength = 0;
            this.numericUpDownAmount.SelectionStart = 0;
            this.numericUpDownAmount.Size = new System.Drawing.Size(174, 29);
            this.numericUpDownAmount.TabIndex = 2;
            this.numericUpDownAmount.UseSelectable = true;
            this.numericUpDownAmount.WaterMark = "İade Ürün Miktarı";
            this.numericUpDownAmount.WaterMarkColor = System.Drawing.Color.FromArgb(109, 109, 109);
            this.numericUpDownAmount.WaterMarkFont = new System.Drawing.Font("Segoe UI", 15F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            this.numericUpDownAmount.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.NumericUpDownAmount_KeyPress);
            // 
            // metroTabControl1
            // 
            this.metroTabControl1.Controls.Add(this.metroTabPage1);
            this.metroTabControl1.Controls.Add(this.metroTabPage2);
            this.metroTabControl1.Location = new System.Drawing.Point(-1, 4);
            this.metroTabControl1.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.metroTabControl1.Name = "metroTabControl1";
            this.metroTabControl1.SelectedIndex = 0;
            this.metroTabControl1.Size = new System.Drawing.Size(400, 43);
            this.metroTabControl1.TabIndex = 5;
            this.metroTabControl1.UseSelectable = true;
            this.metroTabControl1.SelectedIndexChanged += new System.EventHandler(this.metroTabControl1_SelectedIndexChanged);
            // 
            // metroTabPage1
            // 
            this.metroTabPage1.Font = new System.Drawing.Font("Microsoft Sans Serif", 13.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            this.metroTabPage1.HorizontalScrollbarBarColor = true;
            this.metroTabPage1.HorizontalScrollbarHighlightOnWheel = false;
            this.metroTabPage1.HorizontalScrollbarSize = 8;
            this.metroTabPage1.Location = new System.Drawing.Point(4, 38);
            this.metroTabPage1.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.metroTabPage1.Name = "metroTabPage1";
            this.metroTabPage1.Size = new System.Drawing.Size(392, 1);
            this.metroTabPage1.TabIndex = 0;
            this.metroTabPage1.Text = "Ürün iade";
            this.metroTabPage1.VerticalScrollbarBarColor = true;
            this.metroTabPage1.VerticalScrollbarHighlightOnWheel = false;
            this.metroTabPage1.VerticalScrollbarSize = 8;
            // 
            // metroTabPage2
            // 
            this.metroTabPage2.HorizontalScrollbarBarColor = true;
            this.metroTabPage2.HorizontalScrollbarHighlightOnWheel = false;
            this.metroTabPage2.HorizontalScrollbarSize = 8;
            this.metroTabPage2.Location = new System.Drawing.Point(4, 38);
            this.metroTabPage2.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.metroTabPage2.Name = "metroTabPage2";
            this.metroTabPage2.Size = new System.Drawing.Size(356, 1);
            this.metroTabPage2.TabIndex = 1;
            this.metroTabPage2.Text = "Fiş iade";
            this.metroTabPage2.VerticalScrollbarBarColor = true;
            this.metroTabPage2.VerticalScrollbarHighlightOnWheel = false;
            this.metroTabPage2.VerticalScrollbarSize = 8;
            // 
            // ReturnProduct
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(399, 238);
            this.Controls.Add(this.metroTabControl1);
            this.Controls.Add(this.numericUpDownAmount);
            this.Controls.Add(this.txtreturnProduct);
            this.Controls.Add(this.btnReturnProduct1);
            this.Controls.Add(this.btnCancel1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Movable = false;
            this.Name = "ReturnProduct";
            this.Resizable = false;
            this.TopMost = true;
            this.Load += new System.EventHandler(this.returnProduct_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ReturnProduct_KeyDown);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ReturnProduct_KeyPress);
            this.metroTabControl1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private MetroFramework.Controls.MetroTile btnCancel1;
        private MetroFramework.Controls.MetroTile btnReturnProduct1;
        private MetroFramework.Controls.MetroTextBox txtreturnProduct;
        private MetroFramework.Controls.MetroTextBox numericUpDownAmount;
        private MetroFramework.Controls.MetroTabControl metroTabControl1;
        private MetroFramework.Controls.MetroTabPage metroTabPage1;
        private MetroFramework.Controls.MetroTabPage metroTabPage2;
    }
}
