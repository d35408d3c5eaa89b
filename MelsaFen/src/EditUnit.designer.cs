using MetroFramework.Controls;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MelsaFen
{
    public partial class EditUnit
    {
        private IContainer components = (IContainer)null;
        private MetroTile btnEdit1;
        private MetroTextBox unitnameTxt;
        private MetroComboBox unitCombobox;
        private MetroLabel metroLabel2;
        private MetroLabel metroLabel1;
        private MetroTile btnCancel1;

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.btnEdit1 = new MetroTile();
            this.unitnameTxt = new MetroTextBox();
            this.unitCombobox = new MetroComboBox();
            this.metroLabel2 = new MetroLabel();
            this.metroLabel1 = new MetroLabel();
            this.btnCancel1 = new MetroTile();
            this.SuspendLayout();
            this.btnEdit1.ActiveControl = (Control)null;
            this.btnEdit1.Location = new Point(220, 150);
            this.btnEdit1.Name = "btnEdit1";
            this.btnEdit1.Size = new Size(100, 46);
            this.btnEdit1.Style = MetroFramework.MetroColorStyle.Green;
            this.btnEdit1.TabIndex = 4;
            this.btnEdit1.Text = "Düzenle";
            this.btnEdit1.TextAlign = ContentAlignment.MiddleCenter;
            this.btnEdit1.TileTextFontSize = MetroFramework.MetroTileTextSize.Tall;
            this.btnEdit1.TileTextFontWeight = MetroFramework.MetroTileTextWeight.Bold;
            this.btnEdit1.UseSelectable = true;
            this.btnEdit1.Click += new System.EventHandler(btnEdit1_Click);
            this.unitnameTxt.CustomButton.Image = (Image)null;
            this.unitnameTxt.CustomButton.Location = new Point(120, 2);
            this.unitnameTxt.CustomButton.Name = "";
            this.unitnameTxt.CustomButton.Size = new Size(25, 25);
            this.unitnameTxt.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.unitnameTxt.CustomButton.TabIndex = 1;
            this.unitnameTxt.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.unitnameTxt.CustomButton.UseSelectable = true;
            this.unitnameTxt.CustomButton.Visible = false;
            this.unitnameTxt.FontSize = MetroFramework.MetroTextBoxSize.Medium;
            this.unitnameTxt.FontWeight = MetroFramework.MetroTextBoxWeight.Bold;
            this.unitnameTxt.Lines = new string[0];
            this.unitnameTxt.Location = new Point(172, 105);
            this.unitnameTxt.MaxLength = 20;
            this.unitnameTxt.Name = "unitnameTxt";
            this.unitnameTxt.PasswordChar = char.MinValue;
            this.unitnameTxt.ScrollBars = ScrollBars.None;
            this.unitnameTxt.SelectedText = "";
            this.unitnameTxt.SelectionLength = 0;
            this.unitnameTxt.SelectionStart = 0;
            this.unitnameTxt.Size = new Size(148, 30);
            this.unitnameTxt.TabIndex = 2;
            this.unitnameTxt.UseSelectable = true;
            this.unitnameTxt.WaterMarkColor = Color.FromArgb(109, 109, 109);
            this.unitnameTxt.WaterMarkFont = new Font("Segoe UI", 12f, FontStyle.Italic, GraphicsUnit.Pixel);
            this.unitnameTxt.KeyPress += new KeyPressEventHandler(this.unitnameTxt_KeyPress);
            this.unitCombobox.FormattingEnabled = true;
            this.unitCombobox.ItemHeight = 23;
            this.unitCombobox.Location = new Point(172, 62);
            this.unitCombobox.Name = "unitCombobox";
            this.unitCombobox.Size = new Size(148, 29);
            this.unitCombobox.TabIndex = 1;
            this.unitCombobox.UseSelectable = true;
            this.metroLabel2.AutoSize = true;
            this.metroLabel2.FontSize = MetroFramework.MetroLabelSize.Tall;
            this.metroLabel2.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.metroLabel2.Location = new Point(32, 110);
            this.metroLabel2.Name = "metroLabel2";
            this.metroLabel2.Size = new Size(88, 25);
            this.metroLabel2.TabIndex = 24;
            this.metroLabel2.Text = "Yeni Birim";
            this.metroLabel1.AutoSize = true;
            this.metroLabel1.FontSize = MetroFramework.MetroLabelSize.Tall;
            this.metroLabel1.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.metroLabel1.Location = new Point(32, 66);
            this.metroLabel1.Name = "metroLabel1";
            this.metroLabel1.Size = new Size(108, 25);
            this.metroLabel1.TabIndex = 23;
            this.metroLabel1.Text = "Birim Seçimi";
            this.btnCancel1.ActiveControl = (Control)null;
            this.btnCancel1.Location = new Point(32, 150);
            this.btnCancel1.Name = "btnCancel1";
            this.btnCancel1.Size = new Size(100, 46);
            this.btnCancel1.Style = MetroFramework.MetroColorStyle.Red;
            this.btnCancel1.TabIndex = 5;
            this.btnCancel1.Text = "İptal";
            this.btnCancel1.TextAlign = ContentAlignment.MiddleCenter;
            this.btnCancel1.TileTextFontSize = MetroFramework.MetroTileTextSize.Tall;
            this.btnCancel1.TileTextFontWeight = MetroFramework.MetroTileTextWeight.Bold;
            this.btnCancel1.UseSelectable = true;
            this.btnCancel1.Click += new System.EventHandler(btnCancel1_Click);
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(333, 208);
            this.Controls.Add((Control)this.btnCancel1);
            this.Controls.Add((Control)this.unitnameTxt);
            this.Controls.Add((Control)this.unitCombobox);
            this.Controls.Add((Control)this.metroLabel2);
            this.Controls.Add((Control)this.metroLabel1);
            this.Controls.Add((Control)this.btnEdit1);
            this.Name = nameof(EditUnit);
            this.Resizable = false;
            this.Text = "Birim Düzenle";
            this.TopMost = true;
            this.Load += new System.EventHandler(editUnit_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
