/*
 * Lets the user pick a company from a list loaded when the form opens and rename it, saving the
 * trimmed, upper-cased new name through the entity context. Load fills the combo box from
 * DBOperations, the key handlers limit typed characters and let Escape close the form, and the
 * edit click checks both fields before it writes and closes.
 */
using MetroFramework.Forms;
using System;
using System.Linq;
using System.Windows.Forms;
using MelsaFen.Data.utils;
using MelsaFen.utils;
using MelsaFen.utils.GardatixMessageBox;

namespace MelsaFen
{
    public partial class EditCompany : MetroForm
    {
        DBOperations bag = new DBOperations();
        public EditCompany()
        {
            InitializeComponent();
            PageConfigurationHelper.SetDefaultConfigs(this);

            // KeyPreview sends key presses to the form before the focused control, so Escape
            // closes the dialog even while the text box or combo box has focus.
            this.KeyPreview = true;
            this.KeyPress += new KeyPressEventHandler(editCompany_KeyPress);
        }


        private void editCompany_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Escape)
            {
                this.Close();
            }
        }

        private void companyNewNameTxt_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Setting Handled rejects the character. Letters, digits, separators such as space,
            // and control keys such as Backspace get through, while punctuation like '-' or '.' is
            // dropped.
            e.Handled = !(Char.IsLetter(e.KeyChar) || Char.IsControl(e.KeyChar) || Char.IsSeparator(e.KeyChar) || Char.IsDigit(e.KeyChar));
        }

        private void btnCancel1_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void EditCompany_Load(object sender, EventArgs e)
        {
            TranslateHelper.Translate(Controls, this);
            // The combo holds bare name strings, so its Text is the exact name later matched
            // against the COMPANY table.
            companyCombobox.DataSource = bag.GetAllCompany().Select(x => x.COMPANYNAME).ToList();
        }

        private void btnEdit1_Click(object sender, EventArgs e)
        {
            string oldName = companyCombobox.Text.Trim();
            // Upper-casing follows the current culture, so under a Turkish culture "ali" becomes
            // "ALİ".
            string newName = companyNewNameTxt.Text.Trim().ToUpper();
            if (oldName == string.Empty)
            {
                GardatixMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Firma seçilmemiş! Lütfen ismini değiştirmek istediğiniz firmayı seçiniz."), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, true);
                return;
            }
            if (newName == string.Empty)
            {
                GardatixMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Firma ismi girilmemiş! Lütfen yeni firma ismi giriniz."), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, true);
                companyNewNameTxt.Focus();
                return;
            }
            // Firma adı lisansın makine kimliğine (Hash.GetIDs) girer: sonraki girişte lisans yenileme onayı istenir.
            using (StockDatabaseEntities db = new StockDatabaseEntities())
            {
                // Only the first row whose name equals the trimmed selection is renamed. If no row
                // matches, nothing is saved and the form still closes.
                COMPANY company = db.COMPANY.FirstOrDefault(x => x.COMPANYNAME == oldName);
                if (company != null)
                {
                    company.COMPANYNAME = newName;
                    db.SaveChanges();
                }
            }
            Close();
        }
    }
}
