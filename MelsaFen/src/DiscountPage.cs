/*
 * A modal dialog for entering one discount, either as an amount or as a percentage. Enter or the
 * green tile runs the validation in btnReturnProduct1_Click, which closes the form only when
 * exactly one of the two boxes holds non-blank text. Escape or the red tile empties both boxes
 * before closing, so a cancelled dialog always ends with both boxes blank. The boxes are public,
 * so their text is still readable after the form closes. Both boxes share one key filter that
 * admits only digits and a single decimal separator.
 */
using MetroFramework.Forms;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MelsaFen.utils;
using MelsaFen.utils.GardatixMessageBox;

namespace MelsaFen
{
    public class DiscountPage : MetroForm
    {
        private System.ComponentModel.IContainer components = null;
        private MetroFramework.Controls.MetroTile btnReturnProduct1;
        private MetroFramework.Controls.MetroTile btnCancel1;
        private System.Windows.Forms.Label label1;
        public MetroFramework.Controls.MetroTextBox percentDiscountTextBox;
        public MetroFramework.Controls.MetroTextBox discountTextBox;
        private MetroFramework.Controls.MetroLabel metroLabel1;
        private MetroFramework.Controls.MetroLabel metroLabel2;

        public DiscountPage()
        {
            InitializeComponent();
            PageConfigurationHelper.SetDefaultConfigs(this, false, true);
            // KeyPreview lets the form see each key before the focused text box, so Enter and
            // Escape work whichever control has focus.
            this.KeyPreview = true;
            this.KeyPress += new KeyPressEventHandler(DiscountPage_KeyPress);
        }

        private void DiscountPage_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Character 13 is Enter and 27 is Escape. Enter reuses the confirm handler, so both
            // paths go through the same validation.
            if (e.KeyChar == (char)13)
            {
                btnReturnProduct1_Click(sender, e);
                return;
            }
            if (e.KeyChar == (char)27)
            {
                discountTextBox.Text = "";
                percentDiscountTextBox.Text = "";
                this.Close();
            }
        }

        private void DiscountPage_Load(object sender, EventArgs e)
        {

            PageConfigurationHelper.AddMacStyleButtons(this);
            TranslateHelper.Translate(Controls, this);
            discountTextBox.Focus();
        }

        private void btnReturnProduct1_Click(object sender, EventArgs e)
        {
            try
            {
                // Text is trimmed first, so a box holding only spaces counts as empty. With "10"
                // in one box and "" in the other, neither warning fires and the form closes.
                if (discountTextBox.Text.Trim() != "" && percentDiscountTextBox.Text.Trim() != "")
                {
                    GardatixMessageBox.Show(this, "\n\n" + $"{TranslateHelper.checkAndTranslate("Hatalı Giriş! Lütfen alanlardan sadece birini doldurun.")}", $"{TranslateHelper.checkAndTranslate("Uyarı!")}", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, true);
                    discountTextBox.Focus();

                }
                else if (discountTextBox.Text.Trim() == "" && percentDiscountTextBox.Text.Trim() == "")
                {
                    GardatixMessageBox.Show(this, "\n\n" + $"{TranslateHelper.checkAndTranslate("İndirim girilmemiş! Lütfen sepetin indirimini giriniz.")}", $"{TranslateHelper.checkAndTranslate("Uyarı!")}", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, true);
                    discountTextBox.Focus();
                }
                else
                {
                    this.Close();
                }

            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// Clearing both boxes makes the result the same as pressing Escape.
        /// </summary>
        private void btnCancel1_Click(object sender, EventArgs e)
        {
            discountTextBox.Text = "";
            percentDiscountTextBox.Text = "";
            this.Close();
        }
        private void CurrencyTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Control characters such as Backspace pass, so editing still works.
            if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar) && (e.KeyChar != '.') && (e.KeyChar != ','))
                {
                    e.Handled = true;
                }
        
            // sadece 1 tane decimal point'e izin ver
            if ((e.KeyChar == '.') || (e.KeyChar == ','))
            {
                // The sender cast lets one handler serve both boxes. With "12,5" already typed, a
                // further '.' or ',' is rejected, since either character counts as the separator.
                if (((sender as MetroFramework.Controls.MetroTextBox).Text.IndexOf('.') > -1) || ((sender as MetroFramework.Controls.MetroTextBox).Text.IndexOf(',') > -1))
                {
                    e.Handled = true;
                }
            }
        }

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DiscountPage));
            btnReturnProduct1 = new MetroFramework.Controls.MetroTile();
            btnCancel1 = new MetroFramework.Controls.MetroTile();
            label1 = new System.Windows.Forms.Label();
            percentDiscountTextBox = new MetroFramework.Controls.MetroTextBox();
            discountTextBox = new MetroFramework.Controls.MetroTextBox();
            metroLabel1 = new MetroFramework.Controls.MetroLabel();
            metroLabel2 = new MetroFramework.Controls.MetroLabel();
            SuspendLayout();
            // btnReturnProduct1
            btnReturnProduct1.ActiveControl = null;

            resources.ApplyResources(btnReturnProduct1, "btnReturnProduct1");
            btnReturnProduct1.Name = "btnReturnProduct1";
            btnReturnProduct1.Style = MetroFramework.MetroColorStyle.Green;
            btnReturnProduct1.TileTextFontSize = MetroFramework.MetroTileTextSize.Tall;
            btnReturnProduct1.TileTextFontWeight = MetroFramework.MetroTileTextWeight.Bold;
            btnReturnProduct1.UseSelectable = true;
            btnReturnProduct1.Click += btnReturnProduct1_Click;
            // btnCancel1
            btnCancel1.ActiveControl = null;

            resources.ApplyResources(btnCancel1, "btnCancel1");
            btnCancel1.Name = "btnCancel1";
            btnCancel1.Style = MetroFramework.MetroColorStyle.Red;
            btnCancel1.TileTextFontSize = MetroFramework.MetroTileTextSize.Tall;
            btnCancel1.TileTextFontWeight = MetroFramework.MetroTileTextWeight.Bold;
            btnCancel1.UseSelectable = true;
            btnCancel1.Click += btnCancel1_Click;
            // label1

            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
            // percentDiscountTextBox
            percentDiscountTextBox.CustomButton.Image = (System.Drawing.Image)resources.GetObject("resource.Image");
            percentDiscountTextBox.CustomButton.ImeMode = (ImeMode)resources.GetObject("resource.ImeMode");
            percentDiscountTextBox.CustomButton.Location = (System.Drawing.Point)resources.GetObject("resource.Location");

            percentDiscountTextBox.CustomButton.Name = "";
            percentDiscountTextBox.CustomButton.Size = (System.Drawing.Size)resources.GetObject("resource.Size");
            percentDiscountTextBox.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            percentDiscountTextBox.CustomButton.TabIndex = (int)resources.GetObject("resource.TabIndex");
            percentDiscountTextBox.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            percentDiscountTextBox.CustomButton.UseSelectable = true;
            percentDiscountTextBox.CustomButton.Visible = (bool)resources.GetObject("resource.Visible");
            percentDiscountTextBox.FontSize = MetroFramework.MetroTextBoxSize.Medium;
            percentDiscountTextBox.Lines = new string[0];

            resources.ApplyResources(percentDiscountTextBox, "percentDiscountTextBox");
            percentDiscountTextBox.MaxLength = 5;
            percentDiscountTextBox.Name = "percentDiscountTextBox";
            percentDiscountTextBox.PasswordChar = '\0';
            percentDiscountTextBox.ScrollBars = System.Windows.Forms.ScrollBars.None;
            percentDiscountTextBox.SelectedText = "";
            percentDiscountTextBox.SelectionLength = 0;
            percentDiscountTextBox.SelectionStart = 0;
            percentDiscountTextBox.UseSelectable = true;
            percentDiscountTextBox.WaterMark = "Yüzde İndirimi";
            percentDiscountTextBox.WaterMarkColor = System.Drawing.Color.FromArgb(109, 109, 109);
            percentDiscountTextBox.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            percentDiscountTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.CurrencyTextBox_KeyPress);
            // discountTextBox
            discountTextBox.CustomButton.Image = (System.Drawing.Image)resources.GetObject("resource.Image1");
            discountTextBox.CustomButton.ImeMode = (ImeMode)resources.GetObject("resource.ImeMode1");
            discountTextBox.CustomButton.Location = (System.Drawing.Point)resources.GetObject("resource.Location1");

            discountTextBox.CustomButton.Name = "";
            discountTextBox.CustomButton.Size = (System.Drawing.Size)resources.GetObject("resource.Size1");
            discountTextBox.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            discountTextBox.CustomButton.TabIndex = (int)resources.GetObject("resource.TabIndex1");
            discountTextBox.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            discountTextBox.CustomButton.UseSelectable = true;
            discountTextBox.CustomButton.Visible = (bool)resources.GetObject("resource.Visible1");
            discountTextBox.FontSize = MetroFramework.MetroTextBoxSize.Medium;
            discountTextBox.Lines = new string[0];

            resources.ApplyResources(discountTextBox, "discountTextBox");
            discountTextBox.MaxLength = 5;
            discountTextBox.Name = "discountTextBox";
            discountTextBox.PasswordChar = '\0';
            discountTextBox.ScrollBars = System.Windows.Forms.ScrollBars.None;
            discountTextBox.SelectedText = "";
            discountTextBox.SelectionLength = 0;
            discountTextBox.SelectionStart = 0;
            discountTextBox.UseSelectable = true;
            discountTextBox.WaterMark = "Fiyat Düşür";
            discountTextBox.WaterMarkColor = System.Drawing.Color.FromArgb(109, 109, 109);
            discountTextBox.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            discountTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.CurrencyTextBox_KeyPress);
            // metroLabel1

            resources.ApplyResources(metroLabel1, "metroLabel1");
            metroLabel1.Name = "metroLabel1";
            // metroLabel2

            resources.ApplyResources(metroLabel2, "metroLabel2");
            metroLabel2.Name = "metroLabel2";
            // DiscountPage

            resources.ApplyResources(this, "$this");
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(metroLabel2);
            Controls.Add(metroLabel1);
            Controls.Add(discountTextBox);
            Controls.Add(percentDiscountTextBox);
            Controls.Add(label1);
            Controls.Add(btnCancel1);
            Controls.Add(btnReturnProduct1);
            MaximizeBox = false;
            MinimizeBox = false;
            Movable = false;
            Name = "DiscountPage";
            Resizable = false;
            Load += new System.EventHandler(DiscountPage_Load);
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
