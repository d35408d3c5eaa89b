/*
 * Lets the user pick a subcategory by name and delete it through DBOperations. Load fills the
 * combo box with every subcategory name. The Delete tile turns the chosen or typed name into an ID
 * and asks for the deletion, and closes the form only when that call reports success. Cancel and
 * the Escape key close the form directly.
 */
using MetroFramework.Forms;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MelsaFen.Data.utils;
using MelsaFen.utils;
using MelsaFen.utils.GardatixMessageBox;

namespace MelsaFen
{
    public partial class DeleteSubCat : MetroForm
    {
        DBOperations bag = new DBOperations();


        public DeleteSubCat()
        {
            InitializeComponent();
            PageConfigurationHelper.SetDefaultConfigs(this);
            // KeyPreview sends key presses to the form before the focused control, so Escape
            // closes the dialog even while the combo box has focus.
            this.KeyPreview = true;
            this.KeyPress += new KeyPressEventHandler(deleteSubCat_KeyPress);
        }


        private void deleteSubCat_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Escape)
            {
                this.Close();
            }
        }

        private void deleteSubCat_Load(object sender, EventArgs e)
        {
            // Only the NAME values are bound, so the combo holds plain strings and its Text is the
            // name looked up on delete.
            subcatCombobox.DataSource = bag.GetAllSubCat().Select(x => x.NAME).ToList();

            this.BackColor = ColorTranslator.FromHtml("#0195AE");
            TranslateHelper.Translate(this.Controls, this);
        }

        private void btnDelete1_Click(object sender, EventArgs e)
        {
            if (subcatCombobox.Text.Trim() != "")
            {
                // The name is trimmed and upper-cased before both the ID lookup and the delete, so
                // " abc" and "ABC" are sent the same way.
                int subID = bag.GetSubCategoryID(subcatCombobox.Text.Trim().ToUpper());
                bool status = bag.DeleteSubCat(subcatCombobox.Text.Trim().ToUpper(), subID);
                // A false result keeps the form open after the warning, whose text says a
                // category's last subcategory cannot be removed.
                if (!status)
                {
                    GardatixMessageBox.Show(this,
                                       "\n\n" + String.Format(TranslateHelper.checkAndTranslate("Kategoriye ait son alt kategoriyi silemezsiniz! Bir adet alt kategori bulunmak zorundadır.")),
                                       String.Format(TranslateHelper.checkAndTranslate("Uyarı!")),
                                       MessageBoxButtons.OK,
                                       MessageBoxIcon.Warning,
                                       true);
                    return;
                }
                this.Close();
            }
            else
            {
                GardatixMessageBox.Show(this, "\n\n" + String.Format(TranslateHelper.checkAndTranslate("Alt kategori seçilmemiş! Lütfen silmek istediğiniz alt kategoriyi seçiniz.")), String.Format(TranslateHelper.checkAndTranslate("Uyarı!")), MessageBoxButtons.OK, MessageBoxIcon.Warning, true);
            }
        }

        private void btnCancel1_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
