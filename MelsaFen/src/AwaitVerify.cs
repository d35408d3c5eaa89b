/*
 * Waiting screen shown while a license renewal identified by a uuid is pending. On Load it shows
 * instructions and starts a timer that polls the license service. A successful poll writes the old
 * key, the new key and the company id to the database, notifies the mobile bridge, clears the
 * login page's pending uuid, and closes the form. Otherwise it shows the server's message and
 * retries until a fixed number of attempts is reached.
 */
using MetroFramework;
using MetroFramework.Controls;
using MetroFramework.Forms;
using System;
using System.Windows.Forms;
using MelsaFen.Model.Api;
using MelsaFen.Model.Api.Response;
using MelsaFen.utils;
using MelsaFen.utils.GardatixMessageBox;

namespace MelsaFen
{
    public partial class AwaitVerify : MetroForm
    {
        string _uuid;

        /// <summary>
        /// This is a Windows Forms timer, so Tick runs on the UI thread and can update labels
        /// directly.
        /// </summary>
        Timer timer = new Timer();
        /// <summary>
        /// Counts poll attempts, including ones that threw an exception.
        /// </summary>
        int counter = 0;
        /// <summary>
        /// Holds the last exception text across ticks and is never reset, so a later attempt does
        /// not clear it.
        /// </summary>
        string exMessage;

        public AwaitVerify(string uuid)
        {
            InitializeComponent();
            PageConfigurationHelper.SetDefaultConfigs(this);
            _uuid = uuid;
        }

        private void awaitVerify_Load(object sender, EventArgs e)
        {
            lblCompanyName.Text = "Lisans yenileme talebiniz başarıyla alınmıştır. Lisans güncellendiğinde bu ekran otomatik kapanacaktır. Bu işlem 15 dk yı bulabilmektedir. Lütfen bekleyin ve uygulamayı kapatmayın. DESTEK: " + (TranslateHelper.choosenLanguage != "AR" ? "0850 000 00 00" : " ");
            // The first poll comes 10 seconds after Load; timer_Tick switches the interval to 60
            // seconds.
            this.timer.Interval = 10000;
            this.timer.Enabled = true;
            this.timer.Tick += timer_Tick;
            TranslateHelper.Translate(Controls, this);

        }

        void timer_Tick(object sender, EventArgs e)
        {
            counter++;

            timer.Interval = 60000;
            // The timer is stopped while the synchronous call and any message box run, so another
            // tick cannot start mid-attempt. It restarts only at the end, and only if attempts
            // remain.
            timer.Stop();
            try
            {
                var verify = LicenseHelper.SendVerifyLicense(_uuid);

                if (verify.Result != null)
                {
                    var dbo = new DBOperations();
                    dbo.UpdateCompanyLicense(verify.Result.OldLicenseKey, verify.Result.LicenseKey, verify.Result.NewCompanyId);

                    // Any failure of the bridge notification is swallowed, so the license update
                    // still completes and the form closes.
                    try { MelsaFen.MobileBridge.BridgeStoreContext.OnRealLicenseAvailable("license-refresh"); } catch { }

                    LoginPage.refreshLicenseUuid = string.Empty;
                    GardatixMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Lisans başarıyla güncellendi."), TranslateHelper.checkAndTranslate("Başarılı!"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    timer.Dispose();
                    this.Close();
                    return;
                }
                else
                    lblMessage.Text = verify.Message;

            }
            catch (Exception ex)
            {
                exMessage = LicenseHelper.FormatUserError(ex);
            }

            // With a 10-second first wait and 60 seconds between later attempts, the 15th attempt
            // comes about 14 minutes 10 seconds after Load, plus request time.
            if (counter >= 15)
            {
                LoginPage.refreshLicenseUuid = string.Empty;
                // An exception message takes precedence over the last server message, even if that
                // exception came from an earlier attempt.
                GardatixMessageBox.Show(this, "\n\n" + string.Format(TranslateHelper.checkAndTranslate("Lisans güncellenemedi. {0}"), exMessage ?? lblMessage.Text), TranslateHelper.checkAndTranslate("Hata!"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.Close();
            }
            else timer.Start();
        }
    }
}
