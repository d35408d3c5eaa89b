/*
 * Renames a stored unit. On load, the combo box is filled with every unit name from DBOperations,
 * and the form's colors and translations are applied. The edit button requires a selected unit and
 * a typed new name. It then calls UnitCheck on the trimmed, upper-cased new name, and calls
 * EditUnitName and closes only when no match comes back. Otherwise it shows a translated warning,
 * and Escape or cancel closes without saving.
 */
using MetroFramework.Controls;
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
    public partial class EditUnit : MetroForm
    {
        /// <summary>
        /// One DBOperations instance, used by both the load handler and the edit handler.
        /// </summary>
        DBOperations bag = new DBOperations();

        public EditUnit()
        {
            this.InitializeComponent();
            MelsaFen.utils.PageConfigurationHelper.SetDefaultConfigs(this, true, true);
            // KeyPreview routes key presses to the form before the focused control, so Escape
            // works from any field.
            this.KeyPreview = true;
            this.KeyPress += new KeyPressEventHandler(this.editUnit_KeyPress);
        }

        private void editUnit_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Char 27 is Escape; any other key is ignored by this handler.
            if (e.KeyChar != (char)27) return;
            this.Close();
        }

        private void editUnit_Load(object sender, EventArgs e)
        {

            this.unitCombobox.DataSource = this.bag.GetAllUnits().Select<UNITDIMENSION, string>((Func<UNITDIMENSION, string>)(x => x.NAME)).ToList();
            this.BackColor = ColorTranslator.FromHtml("#0195AE");
            TranslateHelper.Translate(this.Controls, this);
        }

        private void btnEdit1_Click(object sender, EventArgs e)
        {
            if (this.unitCombobox.Text.Trim() != string.Empty)
            {
                if (this.unitnameTxt.Text.Trim() != string.Empty)
                {
                    // A zero count means the name is free. For example, " kg " is checked and
                    // saved as "KG", so case and spacing cannot create a duplicate.
                    if (this.bag.UnitCheck(this.unitnameTxt.Text.ToUpper().Trim()).Count == 0)
                    {
                        this.bag.EditUnitName(this.unitnameTxt.Text.ToUpper().Trim(), this.unitCombobox.Text.Trim().ToUpper());
                        this.Close();
                        return;
                    }
                    GardatixMessageBox.Show((IWin32Window)this, "\n\n" + string.Format(TranslateHelper.checkAndTranslate("Bu isimle bir birim zaten mevcut! Lütfen farklı bir birim ismi girerek tekrar deneyiniz."), Array.Empty<object>()), string.Format(TranslateHelper.checkAndTranslate("Uyarı!"), Array.Empty<object>()), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, true);
                    // Clearing and refocusing the box lets the user type another name straight
                    // away.
                    this.unitnameTxt.Text = "";
                    this.unitnameTxt.Focus();
                    return;
                }
                GardatixMessageBox.Show((IWin32Window)this, "\n\n" + string.Format(TranslateHelper.checkAndTranslate("Birim ismi girilmemiş! Lütfen yeni birim ismi giriniz."), Array.Empty<object>()), string.Format(TranslateHelper.checkAndTranslate("Uyarı!"), Array.Empty<object>()), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, true);
                this.unitnameTxt.Focus();
            }
            else
                GardatixMessageBox.Show((IWin32Window)this, "\n\n" + string.Format(TranslateHelper.checkAndTranslate("Birim seçilmemiş! Lütfen ismini değiştirmek istediğiniz birimi seçiniz."), Array.Empty<object>()), string.Format(TranslateHelper.checkAndTranslate("Uyarı!"), Array.Empty<object>()), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, true);
        }

        private void unitnameTxt_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Marking a key as Handled discards it, so letters, digits, separators and control
            // keys such as Backspace are typed while punctuation is not.
            e.Handled = !char.IsLetter(e.KeyChar) && !char.IsControl(e.KeyChar) && !char.IsSeparator(e.KeyChar) && !char.IsDigit(e.KeyChar);
        }

        private void btnCancel1_Click(object sender, EventArgs e) => this.Close();
    }
}
