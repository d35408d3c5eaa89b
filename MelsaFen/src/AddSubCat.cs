/*
 * Lets the user pick a category and type a sub-category name, then saves it through DBOperations
 * or, after a Yes in a confirmation dialog, passes it to EditSubCatName2 instead. Load binds the
 * category names to the combo box, and the Add click checks the category choice and looks the name
 * up in two lookups before any write. The form closes on Escape or Cancel, and only after a
 * successful add or a confirmed Yes.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MelsaFen.utils;

namespace MelsaFen
{
    using System;
    using System.Linq;
    using MelsaFen.utils.GardatixMessageBox;

    public partial class AddSubCat : MetroFramework.Forms.MetroForm
    {
        DBOperations bag = new DBOperations();

        public AddSubCat()
        {
            InitializeComponent();
            PageConfigurationHelper.SetDefaultConfigs(this, true, true);
            // KeyPreview lets the form's KeyPress see Escape even while the text box or combo box
            // has focus.
            this.KeyPreview = true;
            this.KeyPress += addSubCat_KeyPress;
        }

        private void addSubCat_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Escape)
                this.Close();
        }

        private void addSubCat_Load(object sender, EventArgs e)
        {
            this.BackColor = ColorTranslator.FromHtml("#0195AE");
            // The combo box holds plain category names, so its Text is the name that GetCategoryID
            // later turns back into an ID.
            this.categoryCombobox.DataSource = this.bag.GetAllCategories(null, true).Select(x => x.NAME).ToList();
            TranslateHelper.Translate(this.Controls, this);
        }

        private void btnAdd1_Click(object sender, EventArgs e)
        {
            // Every sub-category name below is trimmed and upper-cased before lookup or write, so
            // "  abc" and "ABC" are treated as one name.
            if (this.categoryCombobox.Text.Trim() != string.Empty)
            {
                // This lookup runs before the empty-name test, so an empty name is still queried
                // as "".
                if (bag.SubCatCheck(this.subcatTxt.Text.Trim().ToUpper()).Count == 0)
                {
                    if (!this.subcatTxt.Text.Trim().Equals(""))
                    {
                        int catID = bag.GetCategoryID(this.categoryCombobox.Text.Trim().ToUpper());
                        bag.AddSubCat(this.subcatTxt.Text.Trim().ToUpper(), catID);
                        this.Close();
                    }
                    else
                    {
                        GardatixMessageBox.Show(this, "\n\n" + string.Format(TranslateHelper.checkAndTranslate("Alt kategori ismi girilmemiş! Lütfen alt kategori giriniz.")),
                         string.Format(TranslateHelper.checkAndTranslate("Uyarı!")), MessageBoxButtons.OK, MessageBoxIcon.Warning, true);
                    }
                }
                else if (bag.SubCatCheckDeleted(subcatTxt.Text.Trim().ToUpper()).Count == 0)
                {
                    if (GardatixMessageBox.Show(this, "\n\n" + string.Format(TranslateHelper.checkAndTranslate("Bu isimle bir alt kategori daha önce silinmiş yeniden eklemek istediğinize emin misiniz?")), string.Format(TranslateHelper.checkAndTranslate("Uyarı!")), MessageBoxButtons.YesNo, MessageBoxIcon.Warning, true) == DialogResult.Yes)
                    {
                        bag.EditSubCatName2(this.subcatTxt.Text.Trim().ToUpper(), this.subcatTxt.Text.Trim().ToUpper(), this.categoryCombobox.Text);
                        this.Close();
                    }
                    else
                    {
                        // On No the text box is cleared and focused, and the form stays open for
                        // another name.
                        this.subcatTxt.Text = "";
                        this.subcatTxt.Focus();
                    }
                }
                else
                {
                    GardatixMessageBox.Show(this, "\n\n" + string.Format(TranslateHelper.checkAndTranslate("Bu isimle bir alt kategori zaten mevcut. Lütfen farklı bir isimle alt kategori oluşturmayı deneyiniz.")), string.Format(TranslateHelper.checkAndTranslate("Uyarı!")), MessageBoxButtons.OK, MessageBoxIcon.Warning, true);
                    this.subcatTxt.Text = "";
                    this.subcatTxt.Focus();
                }
            }
            else
            {
                GardatixMessageBox.Show(this, "\n\n" + string.Format(TranslateHelper.checkAndTranslate("Kategori seçilmemiş! Lütfen bir kategori seçiniz.")), string.Format(TranslateHelper.checkAndTranslate("Uyarı!")), MessageBoxButtons.OK, MessageBoxIcon.Warning, true);
            }
        }

        private void btnCancel1_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void subcatTxt_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Letters, digits, separators such as space and control keys such as Backspace pass;
            // marking anything else Handled drops the key, so "a-b" types as "ab".
            if (!char.IsLetter(e.KeyChar) && !char.IsControl(e.KeyChar) && !char.IsSeparator(e.KeyChar) && !char.IsDigit(e.KeyChar))
            {
                e.Handled = true;
            }
            else
            {
                e.Handled = false;
            }
        }
    }
}
