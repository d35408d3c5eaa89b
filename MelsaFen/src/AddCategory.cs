/*
 * Dialog for adding a product category, built like the brand dialog. Input is filtered to letters,
 * digits, separators and control keys, Escape or the cancel tile closes the form, and the add tile
 * trims and upper-cases the name. A new category is inserted together with a default subcategory
 * derived from its name. An existing name either leads to a confirmation to restore it along with
 * its subcategories, or to a duplicate warning. All database calls go through one helper instance
 * created with the form.
 */
using MetroFramework;
using MetroFramework.Controls;
using MetroFramework.Forms;
using System;
using System.Drawing;
using System.Windows.Forms;
using MelsaFen.utils;
using MelsaFen.utils.GardatixMessageBox;

namespace MelsaFen
{
    public partial class AddCategory : MetroForm
    {
        /// <summary>
        /// Created once per form and shared by every handler for the form's lifetime.
        /// </summary>
        DBOperations dbo = new DBOperations();
        public AddCategory()
        {            
            InitializeComponent();
            PageConfigurationHelper.SetDefaultConfigs(this);
            // KeyPreview routes keys to the form first, so Escape closes the dialog even while the
            // text box has focus.
            KeyPreview = true;
            KeyPress += addCategory_KeyPress;
        }

        void addCategory_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Escape)
            {
                this.Close();
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void addCategory_Load(object sender, EventArgs e)
        {
            this.BackColor = System.Drawing.ColorTranslator.FromHtml("#0195AE");
            TranslateHelper.Translate(Controls, this);
        }

        private void btnAdd1_Click(object sender, EventArgs e)
        {
            // Whitespace-only input counts as empty and leads to the warning branch at the end.
            if (categoryNameTxt.Text.Trim() != string.Empty)
            {                
                var adolist = dbo.CategoryCheck(categoryNameTxt.Text.Trim().ToUpper());
                if (adolist.Count == 0)
                {
                    // The category must be inserted before GetCategoryID can find its ID by name,
                    // and that ID links the default subcategory. For input " meyve " the category
                    // is stored as "MEYVE" and the subcategory name is "MEYVE" followed by the
                    // translated " -Alt Kategorisi" suffix.
                    dbo.AddCategory(categoryNameTxt.Text.Trim().ToUpper());
                    var value = dbo.GetCategoryID(categoryNameTxt.Text.Trim().ToUpper());
                    dbo.AddSubCat(categoryNameTxt.Text.Trim().ToUpper()+TranslateHelper.checkAndTranslate(" -Alt Kategorisi"),value);                                        
                    Close();
                }
                else
                {
                    // Reached only when CategoryCheck returned rows; this second check decides
                    // between offering a restore and rejecting the name as a duplicate.
                    var adolist2 = dbo.CatCheckDeleted(categoryNameTxt.Text.Trim().ToUpper());
                    if (adolist2.Count == 0)
                    {
                        var result = GardatixMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Bu isimle bir kategori daha önce silinmiş yeniden eklemek istediğinize emin misiniz?"), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning, true);
                        if (result == DialogResult.Yes)
                        {
                            // Both calls receive the same normalized name and run only after the
                            // user answers Yes; the form then closes.
                            dbo.EditCatName(categoryNameTxt.Text.Trim().ToUpper(), categoryNameTxt.Text.Trim().ToUpper());
                            dbo.SubcatCheckDeletedAdd(categoryNameTxt.Text.Trim().ToUpper());
                            Close();
                        }
                        else
                        {
                            // Declining clears the box and keeps the dialog open.
                            categoryNameTxt.Text = "";
                            categoryNameTxt.Focus();
                        }
                    }
                    else
                    {
                        GardatixMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Bu isimle bir kategori mevcut! Lütfen farklı bir isimle kategori eklemeyi deneyiniz."), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButtons.OK, MessageBoxIcon.Warning, true);
                        categoryNameTxt.Text = "";
                        categoryNameTxt.Focus();
                    }
                }
            }
            else
            {
                GardatixMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Kategori ismi girilmemiş! Lütfen eklemek istediğiniz kategori isminiz giriniz."), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButtons.OK, MessageBoxIcon.Warning, true);
                categoryNameTxt.Focus();
            }
        }

        private void btnCancel1_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void categoryNameTxt_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Setting Handled drops the key. Punctuation is rejected, while Backspace (a control
            // character) and space (a separator) are still allowed.
            e.Handled = !(char.IsLetter(e.KeyChar) || char.IsControl(e.KeyChar) || char.IsSeparator(e.KeyChar) || char.IsDigit(e.KeyChar));
        }
    }
}
