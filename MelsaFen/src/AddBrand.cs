/*
 * Dialog for entering a new brand name. The text box accepts only letters, digits, separators and
 * control keys, and Escape or the cancel tile closes the form. The add tile trims and upper-cases
 * the name, then asks the database helper whether that name already exists. Based on two existence
 * checks it inserts the brand, asks before reusing the name, or warns and clears the box.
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
    public partial class AddBrand : MetroForm
    {
        public AddBrand()
        {
            InitializeComponent();
            PageConfigurationHelper.SetDefaultConfigs(this);
            // KeyPreview lets the form's KeyPress handler see keys before the focused text box
            // does, so Escape closes the dialog whichever control has focus.
            KeyPreview = true;
            KeyPress += addBrand_KeyPress;
        }

        void addBrand_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Escape)
            {
                this.Close();
            }
        }

        private void addBrand_Load(object sender, EventArgs e)
        {
            this.BackColor = System.Drawing.ColorTranslator.FromHtml("#0195AE");
            // Translation runs on Load, after InitializeComponent has created the controls, so
            // every label and tile caption exists to be rewritten.
            TranslateHelper.Translate(Controls, this);
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            // Whitespace-only input counts as empty. The same trimmed, upper-cased value is
            // recomputed for each call below, so " acme " is checked and stored as "ACME" using
            // the current culture's casing rules.
            if (brandNameTxt.Text.Trim() != string.Empty)
            {
                var dbo = new DBOperations();
                var adolist = dbo.BrandCheck(brandNameTxt.Text.Trim().ToUpper());
                // An empty result from BrandCheck is the only path that inserts a new row.
                if (adolist.Count == 0)
                {
                    dbo.AddBrand(brandNameTxt.Text.Trim().ToUpper().ToString());
                    Close();
                }
                else 
                {
                    var adolist2 = dbo.BrandCheckDeleted(brandNameTxt.Text.Trim().ToUpper());
                    // Reached only when BrandCheck found rows; this second check decides between
                    // offering to restore the name and rejecting it as a duplicate.
                    if (adolist2.Count == 0)
                    {                       
                        var result = GardatixMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Bu isimle bir marka daha önce silinmiş yeniden eklemek istediğinize emin misiniz?"), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning, true);
                        if (result == DialogResult.Yes)
                        {
                            // Passes the normalized name as both arguments, and runs only after
                            // the user answers Yes.
                            dbo.EditBrandName(brandNameTxt.Text.Trim().ToUpper(), brandNameTxt.Text.Trim().ToUpper());
                            Close();
                        }
                        else 
                        {
                            // Declining clears the box and keeps the dialog open for another
                            // attempt.
                            brandNameTxt.Text = "";
                            brandNameTxt.Focus();
                        }                        
                    }
                    else
                    {
                        GardatixMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Bu isimle bir marka zaten mevcut! Lütfen farklı isimle bir marka eklemeyi deneyiniz."), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButtons.OK, MessageBoxIcon.Warning, true);
                        brandNameTxt.Text = "";
                        brandNameTxt.Focus();                        
                    }                   
                }
            }
            else
            {
                GardatixMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Marka ismi girilmemiş! Lütfen eklemek istediğiniz markanın ismini giriniz."), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButtons.OK, MessageBoxIcon.Warning, true);
                brandNameTxt.Focus();
            }
        }

        private void brandNameTxt_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Setting Handled suppresses the key. Punctuation such as '-' or '.' is dropped, while
            // Backspace (a control character) and space (a separator) still reach the box.
            e.Handled = !(char.IsLetter(e.KeyChar) || char.IsControl(e.KeyChar) || char.IsSeparator(e.KeyChar) || char.IsDigit(e.KeyChar));
        }

        private void btnCancel1_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
