/*
 * Lets the user reset stock quantities, sale prices or both in the database. The reset tile starts
 * disabled, and each radio button's CheckedChanged handler enables it. On click, the checked
 * choice is confirmed in a translated Yes/No dialog and then passed to
 * DBOperations.ResetStockDatabase as the code "0", "1" or "2". A false result is shown as a failed
 * backup with the operation cancelled; a true result tells the user to check the stock data. The
 * cancel tile only hides the form.
 */
using System;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using System.Media;
using System.Drawing.Drawing2D;

using MetroFramework.Controls;
using MetroFramework;
using MelsaFen.Model;
using MelsaFen.utils;
using MelsaFen.Props;

namespace MelsaFen.Component
{
    public partial class StockDatabaseReset : MetroFramework.Forms.MetroForm
    {
        /// <summary>
        /// Single database helper for this form; every reset and every setting read goes through
        /// it.
        /// </summary>
        DBOperations dbo = new DBOperations();

        /// <summary>
        /// Copied once when the form is constructed, so a later language switch in TranslateHelper
        /// does not reach this field.
        /// </summary>
        string choosenLanguage = utils.TranslateHelper.choosenLanguage;

        /// <summary>
        /// The primary screen size is read once when the form is created, so later display changes
        /// are not reflected.
        /// </summary>
        int screenHeight = Screen.PrimaryScreen.Bounds.Height;
        int screenWidth = Screen.PrimaryScreen.Bounds.Width;
        public StockDatabaseReset()
        {
            InitializeComponent();
            PageConfigurationHelper.SetDefaultConfigs(this, true, true);
            KeyPreview = true; // KeyDown ve KeyPreview eventlerinin çalışmasını sağlar
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            // Hide keeps the instance, including the checked radio button and the enabled reset
            // tile, so its owner can show it again in the same state.
            this.Hide();
        }

        /// <summary>
        /// The three checks are separate ifs, but the radio buttons share the paymentGroup
        /// container, so checking one unchecks the others and at most one branch runs per click.
        /// With none checked nothing happens, and the tile stays disabled until a choice exists.
        /// </summary>
        private void editRowButton_Click(object sender, EventArgs e)
        {
            if (miktarRadio.Checked == true)
            {
                if (MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show(this, "\n\n" + string.Format(MelsaFen.utils.TranslateHelper.checkAndTranslate("Stok miktarlarınız sıfırlansın mı?")), utils.TranslateHelper.checkAndTranslate("Uyarı!"),
                        MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, true) == DialogResult.Yes)
                {
                    // Code "0" selects quantities. A false return is reported as a failed database
                    // backup, with the dialog stating that the reset was cancelled.
                    if (!dbo.ResetStockDatabase("0"))
                    {
                        MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show(this, "\n\nVeritabanı yedeği alınamadı. Güvenlik için işlem iptal edildi.", utils.TranslateHelper.checkAndTranslate("Hata"), MessageBoxButtons.OK, MessageBoxIcon.Error, true);
                    }
                    else
                    {
                        MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show(this, "\n\n" + string.Format(MelsaFen.utils.TranslateHelper.checkAndTranslate("İşleminiz tamamlanmıştır.Lütfen stok bilgilerinizi kontrol ediniz.")), utils.TranslateHelper.checkAndTranslate("Uyarı!"),
                      MessageBoxButtons.OK, MessageBoxIcon.Warning, true);
                    }
                }
                else
                {
                    // Answering No writes nothing and only confirms the cancellation.
                    MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show(this, "\n\n" + string.Format(MelsaFen.utils.TranslateHelper.checkAndTranslate("Mktar sıfırlama işleminden vazgeçtiniz.")), utils.TranslateHelper.checkAndTranslate("Uyarı!"),
                   MessageBoxButtons.OK, MessageBoxIcon.Warning, true);
                }

            }

            if (fiyatRadio.Checked == true)
            {
                if (MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show(this, "\n\n" + string.Format(MelsaFen.utils.TranslateHelper.checkAndTranslate("Stok satış fiyatlarınız sıfırlansın mı?")), utils.TranslateHelper.checkAndTranslate("Uyarı!"),
                       MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, true) == DialogResult.Yes)
                {
                    // Code "1" selects sale prices; failure and success are handled as in the
                    // quantity branch.
                    if (!dbo.ResetStockDatabase("1"))
                    {
                        MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show(this, "\n\nVeritabanı yedeği alınamadı. Güvenlik için işlem iptal edildi.", utils.TranslateHelper.checkAndTranslate("Hata"), MessageBoxButtons.OK, MessageBoxIcon.Error, true);
                    }
                    else
                    {
                        MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show(this, "\n\n" + string.Format(MelsaFen.utils.TranslateHelper.checkAndTranslate("İşleminiz tamamlanmıştır.Lütfen stok bilgilerinizi kontrol ediniz.")), utils.TranslateHelper.checkAndTranslate("Uyarı!"),
                      MessageBoxButtons.OK, MessageBoxIcon.Warning, true);
                    }
                }
                else
                {
                    MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show(this, "\n\n" + string.Format(MelsaFen.utils.TranslateHelper.checkAndTranslate("Fiyat sıfırlama işleminden vazgeçtiniz.")), utils.TranslateHelper.checkAndTranslate("Uyarı!"),
                  MessageBoxButtons.OK, MessageBoxIcon.Warning, true);
                }
            }

            if (herikisideRadio.Checked == true)
            {
                if (MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show(this, "\n\n" + string.Format(MelsaFen.utils.TranslateHelper.checkAndTranslate("Stok miktar ve satış fiyatlarınız sıfırlansın mı?")), utils.TranslateHelper.checkAndTranslate("Uyarı!"),
                        MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, true) == DialogResult.Yes)
                {
                    // Code "2" resets both quantities and prices.
                    if (!dbo.ResetStockDatabase("2"))
                    {
                        MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show(this, "\n\nVeritabanı yedeği alınamadı. Güvenlik için işlem iptal edildi.", utils.TranslateHelper.checkAndTranslate("Hata"), MessageBoxButtons.OK, MessageBoxIcon.Error, true);
                        // Returning early here has the same effect as the else used in the
                        // branches above, since this is the last branch.
                        return;
                    }
                    MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show(this, "\n\n" + string.Format(MelsaFen.utils.TranslateHelper.checkAndTranslate("İşleminiz tamamlanmıştır.Lütfen stok bilgilerinizi kontrol ediniz.")), utils.TranslateHelper.checkAndTranslate("Uyarı!"),
                  MessageBoxButtons.OK, MessageBoxIcon.Warning, true);
                }
                else
                {
                    MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show(this, "\n\n" + string.Format(MelsaFen.utils.TranslateHelper.checkAndTranslate("Miktar ve fiyat sıfırlama işleminden vazgeçtiniz.")), utils.TranslateHelper.checkAndTranslate("Uyarı!"),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning, true);
                }

            }
        }


        private void StockDatabaseReset_Load(object sender, EventArgs e)
        {
            string GETIRORDER = dbo.GetSetting("GETIRORDER");


        }

        /// <summary>
        /// The designer creates the reset tile disabled. Any of the three handlers enables it and
        /// nothing disables it again, so it stays enabled after the first choice, even when the
        /// event fires for a button being unchecked.
        /// </summary>
        private void miktarRadio_CheckedChanged(object sender, EventArgs e)
        {
            editRowButton.Enabled = true;
        }

        private void fiyatRadio_CheckedChanged(object sender, EventArgs e)
        {
            editRowButton.Enabled = true;

        }

        private void herikisideRadio_CheckedChanged(object sender, EventArgs e)
        {
            editRowButton.Enabled = true;

        }
    }
}
