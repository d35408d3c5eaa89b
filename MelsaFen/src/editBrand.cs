/*
 * Lets the user rename an existing brand. On load the combo box is filled with brand names from
 * the database. The edit button checks that a brand is chosen and a new name is typed. It then
 * normalises the new name and runs the duplicate check, and only after that writes the rename and
 * closes. Esc closes the form without saving.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using MetroFramework.Forms;
using MelsaFen.utils;
using MelsaFen.utils.GardatixMessageBox;

namespace MelsaFen
{
    public partial class EditBrand : MetroForm
    {
        DBOperations bag = new DBOperations();

        public EditBrand()
        {
            InitializeComponent();

            PageConfigurationHelper.SetDefaultConfigs(this, true, true);

            // KeyPreview routes key presses to the form first, so Esc works even while the text
            // box or combo box has focus.
            this.KeyPreview = true;
            this.KeyPress += new KeyPressEventHandler(editBrand_KeyPress);
        }

        void editBrand_KeyPress(object sender, KeyPressEventArgs e)
        {
            // 27 is the Escape character.
            if (e.KeyChar == 27)
            {
                this.Close();
            }
        }

        private void editBrand_Load(object sender, EventArgs e)
        {
            // Only NAME values are bound, so the combo box Text is the current brand name that the
            // edit handler passes on as the record to rename.
            brandCombobox.DataSource = bag.GetAllBrands().Select(x => x.NAME).ToList();

            this.BackColor = System.Drawing.ColorTranslator.FromHtml("#0195AE");

            TranslateHelper.Translate(this.Controls, this);

        }

        private void btnEdit1_Click(object sender, EventArgs e)
        {
            if (brandCombobox.Text.Trim() != "")
            {
                if (newBrandNameTxt.Text.Trim() != String.Empty)
                {
                    DBOperations bag = new DBOperations();

                    // The duplicate check and the update use the same trimmed, upper-cased form,
                    // so "  acme " and "ACME" collide.
                    int brandCheck = bag.BrandCheck(newBrandNameTxt.Text.Trim().ToUpper()).Count;

                    if (brandCheck == 0)
                    {
                        // The new name goes first and the current name second.
                        bag.EditBrandName(newBrandNameTxt.Text.Trim().ToUpper(),brandCombobox.Text.Trim().ToUpper());
                        this.Close();
                    }
                    else
                    {
                        GardatixMessageBox.Show(this, "\n\n" + String.Format(TranslateHelper.checkAndTranslate("Bu isimle bir marka zaten mevcut! Lütfen farklı bir marka ismi girerek tekrar deneyiniz."), new object[0]), String.Format(TranslateHelper.checkAndTranslate("Uyarı!"), new object[0]), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        // Clearing the box forces a different name before retrying.
                        newBrandNameTxt.Text = "";
                        newBrandNameTxt.Focus();
                    }
                }
                else
                {
                    GardatixMessageBox.Show(this, "\n\n" + String.Format(TranslateHelper.checkAndTranslate("Marka ismi girilmemiş! Lütfen yeni marka ismini giriniz."), new object[0]), String.Format(TranslateHelper.checkAndTranslate("Uyarı!"), new object[0]), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    newBrandNameTxt.Focus();
                }
            }
            else
            {
                GardatixMessageBox.Show(this, "\n\n" + String.Format(TranslateHelper.checkAndTranslate("Marka seçilmemiş! Lütfen ismini değiştirmek istediğiniz markayı seçiniz."), new object[0]), String.Format(TranslateHelper.checkAndTranslate("Uyarı!"), new object[0]), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void newBrandNameTxt_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Handled = true discards the keystroke, so '-' or '.' is rejected while letters,
            // digits, space and Backspace pass.
            e.Handled = !(char.IsLetter(e.KeyChar) || char.IsControl(e.KeyChar) || char.IsSeparator(e.KeyChar) || char.IsDigit(e.KeyChar));
        }

        private void btnCancel1_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
