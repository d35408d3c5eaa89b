/*
 * Renames a sub-category chosen from a list loaded when the form opens, and refuses empty input
 * and names that already exist. Load fills the combo box from DBOperations, then recolors and
 * translates the form. The edit click checks the selection, the new text and uniqueness in that
 * order, and only a rename that passes all three closes the form.
 */
using MetroFramework.Forms;
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MelsaFen.utils;
using MelsaFen.utils.GardatixMessageBox;

namespace MelsaFen
{
    public partial class EditSubCat : MetroForm
    {
        DBOperations bag = new DBOperations();
        public EditSubCat()
        {
            InitializeComponent();
            PageConfigurationHelper.SetDefaultConfigs(this);
        }

        private void EditSubCat_Load(object sender, EventArgs e)
        {
            // Items are bare NAME strings, so the combo's Text is the selected old name that is
            // passed on to the rename.
            editSubCatCombo.DataSource = bag.GetAllSubCat().Select(x => x.NAME).ToList();
            this.BackColor = ColorTranslator.FromHtml("#0195AE");
            TranslateHelper.Translate(Controls, this);
        }


        private void btnEdit1_Click(object sender, EventArgs e)
        {
            // The emptiness checks use the raw text, while the uniqueness test and the rename use
            // trimmed, upper-cased values.
            if (editSubCatCombo.Text != string.Empty)
            {
                if (editSubCatText.Text != string.Empty)
                {
                    // The rename goes ahead only when SubCatCheck returns a zero count for the
                    // normalized new name. For example, " dairy " is checked as "DAIRY".
                    if (bag.SubCatCheck(editSubCatText.Text.Trim().ToUpper()).Count == 0)
                    {
                        // EditSubCatName takes the new name first and the selected old name
                        // second.
                        bag.EditSubCatName(editSubCatText.Text.ToUpper().Trim(), editSubCatCombo.Text.Trim().ToUpper());
                        Close();
                    }
                    else
                    {
                        GardatixMessageBox.Show(this, "\n\n" + string.Format(TranslateHelper.checkAndTranslate("Bu isimle bir alt kategori zaten mevcut! Lütfen farklı bir alt kategori ismi girerek tekrar deneyiniz.")), string.Format(TranslateHelper.checkAndTranslate("Uyarı!")), MessageBoxButtons.OK, MessageBoxIcon.Warning, true);
                        // After a name clash, the box is cleared so the user types a fresh name
                        // instead of editing the rejected one.
                        editSubCatText.Text = "";
                        editSubCatText.Focus();
                    }
                }
                else
                {
                    GardatixMessageBox.Show(this, "\n\n" + string.Format(TranslateHelper.checkAndTranslate("Alt kategori ismi girilmemiş! Lütfen yeni alt kategori ismi giriniz.")), string.Format(TranslateHelper.checkAndTranslate("Uyarı!")), MessageBoxButtons.OK, MessageBoxIcon.Warning, true);
                    editSubCatText.Focus();
                }
            }
            else
            {
                GardatixMessageBox.Show(this, "\n\n" + string.Format(TranslateHelper.checkAndTranslate("Alt kategori seçilmemiş! Lütfen ismini değiştirmek istediğiniz alt kategoriyi seçiniz.")), string.Format(TranslateHelper.checkAndTranslate("Uyarı!")), MessageBoxButtons.OK, MessageBoxIcon.Warning, true);
            }
        }

        private void editSubCatText_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Uses the same character filter as EditCompany: only letters, digits, separators and
            // control keys are accepted.
            e.Handled = !(Char.IsLetter(e.KeyChar) || Char.IsControl(e.KeyChar) || Char.IsSeparator(e.KeyChar) || Char.IsDigit(e.KeyChar));
        }

        private void btnCancel1_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
