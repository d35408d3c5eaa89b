/*
 * Lets the user rename an existing category. On load the combo box is filled with every category
 * name. The edit handler checks the new name first and the selection second. It then rejects a
 * name that CategoryCheck already finds, and otherwise calls EditCatName and closes. The name box
 * accepts only letters, digits, separators and control keys, and Esc closes the form.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using MetroFramework.Forms;
using MelsaFen.utils;
using MelsaFen.utils.GardatixMessageBox;

namespace MelsaFen
{
    public partial class EditCategory : MetroForm
    {
        /// <summary>
        /// The same helper instance serves both loading names and the edit handler's check and
        /// update.
        /// </summary>
        DBOperations bag = new DBOperations();


        public EditCategory()
        {
            InitializeComponent();

            PageConfigurationHelper.SetDefaultConfigs(this, true, true);

            // With KeyPreview set, the form's Esc handler runs whichever control has focus.
            this.KeyPreview = true;
            this.KeyPress += new KeyPressEventHandler(editCategory_KeyPress);
        }

        void editCategory_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == 27)
            {
                this.Close();
            }
        }

        private void editCategory_Load(object sender, EventArgs e)
        {
            // The bound names make the combo box Text the category to rename.
            catNameCombobox.DataSource = bag.GetAllCategories().Select(x => x.NAME).ToList();

            this.BackColor = System.Drawing.ColorTranslator.FromHtml("#0195AE");

            TranslateHelper.Translate(this.Controls, this);

        }

        private void btnEdit1_Click(object sender, EventArgs e)
        {
            if (newCatNameTxt.Text.Trim() != "")
            {
                // The selection text is compared untrimmed here but trimmed and upper-cased when
                // passed to EditCatName.
                if (catNameCombobox.Text != "")
                {
                    // The name is trimmed and upper-cased before the lookup, so "  gida" is
                    // checked as "GIDA" under the current culture.
                    int checkCategory = bag.CategoryCheck(newCatNameTxt.Text.Trim().ToUpper()).Count;

                    if (checkCategory == 0)
                    {
                        bag.EditCatName(newCatNameTxt.Text.Trim().ToUpper(), catNameCombobox.Text.Trim().ToUpper());
                        this.Close();
                    }
                    else
                    {
                        GardatixMessageBox.Show(this, "\n\n" + String.Format(TranslateHelper.checkAndTranslate("Bu isimle bir kategori zaten mevcut! Lütfen farklı bir kategori ismi girerek tekrar deneyiniz."), new object[0]), String.Format(TranslateHelper.checkAndTranslate("Uyarı!"), new object[0]), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        newCatNameTxt.Text = "";
                        newCatNameTxt.Focus();
                    }
                }
                else
                {
                    // Focus is left where it is, because the missing value is the selection, not
                    // the name.
                    GardatixMessageBox.Show(this, "\n\n" + String.Format(TranslateHelper.checkAndTranslate("Kategori seçilmemiş! Lütfen ismini değiştirmek istediğiniz kategoriyi seçiniz."), new object[0]), String.Format(TranslateHelper.checkAndTranslate("Uyarı!"), new object[0]), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            else
            {
                GardatixMessageBox.Show(this, "\n\n" + String.Format(TranslateHelper.checkAndTranslate("Kategori ismi girilmemiş! Lütfen yeni kategori ismi giriniz."), new object[0]), String.Format(TranslateHelper.checkAndTranslate("Uyarı!"), new object[0]), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                newCatNameTxt.Focus();
            }
        }

        private void btnCancel1_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void newCatNameTxt_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Rejected characters such as '/' or '&' never reach the box.
            e.Handled = !(char.IsLetter(e.KeyChar) || char.IsControl(e.KeyChar) || char.IsSeparator(e.KeyChar) || char.IsDigit(e.KeyChar));
        }
    }
}
