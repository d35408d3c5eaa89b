/*
 * Shows a license-entry form. On load it reads the first company record from the database, appends
 * its fields to the labels, serializes the whole record to JSON and shows it as a QR code. On
 * click, the typed key is upper-cased and compared with a key derived from the company's IDs. Only
 * a matching key is stored, and then the form closes with OK. The company field is filled by the
 * load handler and later read by the click handler, so the click logic depends on load having
 * succeeded.
 */
using MetroFramework.Forms;
using System;
using MelsaFen.Data.utils;
using MelsaFen.Business;
using System.Linq;
using Newtonsoft.Json;
using ZXing;
using ZXing.QrCode;
using MelsaFen.utils;
using MelsaFen.utils.GardatixMessageBox;
using System.Drawing;

namespace MelsaFen
{
    public partial class QrLicense : MetroForm
    {
        /// <summary>
        /// Filled in addBrand_Load and read in btnSend_Click; it stays null if loading fails before
        /// the assignment.
        /// </summary>
        private COMPANY company;
        DBOperations dBOperations = new DBOperations();
        public QrLicense()
        {
            InitializeComponent();
            PageConfigurationHelper.SetDefaultConfigs(this, true, true);

            // The support label is hidden only when the chosen language is "AR".
            if (TranslateHelper.choosenLanguage == "AR")
                metroLabel3.Visible = false;
        }

        private void addBrand_Load(object sender, EventArgs e)
        {
            try
            {

                BackColor = System.Drawing.ColorTranslator.FromHtml("#0195AE");
                // Translates the group box labels before the company values are appended, so the
                // appended data itself is not passed through translation at this point.
                TranslateHelper.Translate(this.groupBox1.Controls, null);
                // FirstOrDefault yields null on an empty company table, so the next line throws
                // and the catch shows the error and closes the form.
                company = dBOperations.GetAllCompany().FirstOrDefault();
                this.lblTitle.Text += company.COMPANYNAME;
                this.lblName.Text += company.CONTACTNAME;
                this.lblSurName.Text += company.CONTACTSURNAME;
                this.lblPhone.Text += company.CONTACTMOBILE;
                this.lblRegisterDate.Text += company.REGISTRATIONDATE.ToString();
                this.lblAddress.Text += company.COMPANYADRESS;
                this.lblInstaller.Text += company.INSTALLER;
                string jsonCompany = JsonConvert.SerializeObject(company);
                SetPictureBoxQrCode(jsonCompany);
                TranslateHelper.Translate(this.Controls, this);
            }
            catch (Exception ex)
            {
                GardatixMessageBox.Show(this, "\n\n" + LicenseHelper.FormatUserError(ex), string.Format(TranslateHelper.checkAndTranslate("Hata!")), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error, true);
                this.Close();
            }
        }

        /// <summary>
        /// Encodes the JSON as UTF-8 with ECI disabled into a 300x300 image, the same size as
        /// pictureBox1.
        /// </summary>
        private void SetPictureBoxQrCode(string jsonCompany)
        {
            var options = new QrCodeEncodingOptions
            {
                DisableECI = true,
                CharacterSet = "UTF-8",
                Width = 300,
                Height = 300,

            };
            var bw = new BarcodeWriter();
            bw.Options = options;
            bw.Format = BarcodeFormat.QR_CODE;
            var qrCode = new Bitmap(bw.Write(jsonCompany));
            pictureBox1.Image = qrCode;
        }

        private void btnSend_Click(object sender, EventArgs e)
        {
            try
            {
                string companyIds = Hash.GetIDs(company);
                // The input is upper-cased before an exact string comparison, so letter case typed
                // by the user does not matter whenever the expected key is upper case.
                string licenseValue = txtNewLicense.Text.ToUpper();
                if (licenseValue == HashHelper.CreateLicenseKey(companyIds))
                {
                    dBOperations.EnterLicense(licenseValue);
                    GardatixMessageBox.Show(this, "\n\n" + string.Format(TranslateHelper.checkAndTranslate("Lisansınız başarıyla güncellendi.")), string.Format(TranslateHelper.checkAndTranslate("Bilgi")), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information, true);

                    // The OK result lets a ShowDialog caller tell a stored license from a plain
                    // close.
                    DialogResult = System.Windows.Forms.DialogResult.OK;
                    this.Close();
                }
                else
                {
                    // On a mismatch the form stays open so the user can correct the key and try
                    // again.
                    GardatixMessageBox.Show(this, "\n\n" + string.Format(TranslateHelper.checkAndTranslate("Girilen lisans anahtarı geçersizdir. Lütfen kontrol edin.")), string.Format(TranslateHelper.checkAndTranslate("Uyarı!")), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning, true);
                }
            }
            catch (Exception ex)
            {
                // Unlike the load handler, errors here leave the form open.
                GardatixMessageBox.Show(this, "\n\n" + LicenseHelper.FormatUserError(ex), string.Format(TranslateHelper.checkAndTranslate("Hata!")), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error, true);
            }
        }
    }
}
