/*
 * Collects a lead form prefilled from the first stored company record, validates the mobile, TCKN
 * and VKN fields, and submits it through SmsLeadApi. The constructor loads the company data, and
 * the mobile box's TextChanged handler rewrites its content into TurkishGsmInput's normalized
 * form, with a flag to stop it from re-entering itself. The submit handler disables the button,
 * awaits the call and reports success or failure. Once validation passes, its finally block
 * appends a history entry with the request, the response or exception text, the company identity,
 * the elapsed time and an SMS panel status, then re-enables the button.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MelsaFen.Business;
using MelsaFen.Integration;
using MelsaFen.utils;

namespace MelsaFen.Component.GeneralPages
{
    public partial class WpfOdealLeadWindow : Window
    {
        private DBOperations dbo = new DBOperations();
        /// <summary>
        /// Stays empty if no company row exists or loading throws; it is still sent as LocationId
        /// and written to history.
        /// </summary>
        private string companyId = "";
        private string companyNameStr = "";
        /// <summary>
        /// Set while the handler writes Text itself, because that write raises TextChanged again.
        /// </summary>
        private bool _mobileTextUpdate;

        /// <summary>
        /// Turkish casing, so that for example "i" uppercases to "İ" rather than "I".
        /// </summary>
        private static readonly CultureInfo Tr = CultureInfo.GetCultureInfo("tr-TR");

        public WpfOdealLeadWindow()
        {
            this.InitializeComponent();
            WpfToolWindowTheme.Prepare(this, false);
            WpfWindowPlacementHelper.FitToWorkArea(this, 0.9, 0.9, 720, 620);
            // Runs after InitializeComponent because it writes to named controls. The mobile value
            // is already normalized, so the TextChanged handler sees no difference and leaves it
            // unchanged.
            this.LoadCompanyInfo();
        }

        private void LoadCompanyInfo()
        {
            try
            {
                // Only the first company is used. Any exception is swallowed, so the window still
                // opens with blank fields.
                var c = dbo.GetAllCompany().FirstOrDefault();
                if (c != null)
                {
                    this.companyId = c.ID ?? "";
                    this.companyNameStr = c.COMPANYNAME ?? "";
                    this.txtCompanyTitle.Text = UpperTr(this.companyNameStr);
                    this.txtFirstName.Text = UpperTr(c.CONTACTNAME ?? "");
                    this.txtLastName.Text = UpperTr(c.CONTACTSURNAME ?? "");
                    this.txtMobile.Text = TurkishGsmInput.NormalizeTo10Digits(c.CONTACTMOBILE ?? "");
                }
            }
            catch { }
        }

        private void txtMobile_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_mobileTextUpdate) return;
            var n = TurkishGsmInput.NormalizeTo10Digits(txtMobile.Text);
            if (n != txtMobile.Text)
            {
                _mobileTextUpdate = true;
                // The caret is clamped to the new length. For example, a caret at 12 with a
                // 10-character result becomes 10, so setting SelectionStart stays within the text.
                int p = Math.Min(txtMobile.SelectionStart, n.Length);
                txtMobile.Text = n;
                txtMobile.SelectionStart = p;
                _mobileTextUpdate = false;
            }
        }

        /// <summary>
        /// Null or empty input is returned unchanged, so a null company name stays null rather than
        /// throwing.
        /// </summary>
        private static string UpperTr(string s) => string.IsNullOrEmpty(s) ? s : s.ToUpper(Tr);

        private void btnClose_Click(object sender, RoutedEventArgs e) { this.Close(); }

        private async void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            string rawMobileSnapshot = txtMobile?.Text ?? "";
            try
            {
                // Only the length of the raw input is logged, not the digits themselves.
                Logger.Info("WpfOdealLeadWindow.SubmitStart",
                    "form-submit basildi; mobile-raw-len=" + rawMobileSnapshot.Length);
            }
            catch { }

            string mobile = TurkishGsmInput.NormalizeTo10Digits(rawMobileSnapshot);
            // A normalizer result that is empty or not exactly 10 characters is rejected here,
            // before any network call.
            if (string.IsNullOrWhiteSpace(mobile) || mobile.Length != 10)
            {
                ThemedMessageBox.Show(
                    this,
                    "Telefon numarası 10 hane olmalıdır! (Örn: 0555 veya 5XX ile başlayan numara)",
                    "Uyarı",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                try { Logger.Info("WpfOdealLeadWindow.SubmitStart",
                    "validation-fail: mobile len=" + (mobile ?? "").Length); } catch { }
                return;
            }

            string tc = txtTcNumber.Text.Trim();
            string vkn = txtTaxNumber.Text.Trim();

            // TCKN and VKN are optional. Only their length is checked when present, not whether
            // they are all digits.
            if (!string.IsNullOrEmpty(tc) && tc.Length != 11)
            {
                ThemedMessageBox.Show(this, "TCKN 11 hane olmalıdır!", "Hata",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                try { Logger.Info("WpfOdealLeadWindow.SubmitStart", "validation-fail: tc len=" + tc.Length); } catch { }
                return;
            }
            if (!string.IsNullOrEmpty(vkn) && vkn.Length != 10)
            {
                ThemedMessageBox.Show(this, "VKN 10 hane olmalıdır!", "Hata",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                try { Logger.Info("WpfOdealLeadWindow.SubmitStart", "validation-fail: vkn len=" + vkn.Length); } catch { }
                return;
            }

            // Disabled only after validation passes; the validation branches return before this
            // line, and the finally block below turns it back on.
            btnSubmit.IsEnabled = false;

            LeadRequest leadLogReq = null;
            LeadResponse leadLogRes = null;
            string exceptionMessage = null;
            // Keeps "skipped" if an exception occurs before SubmitAsync returns a result.
            string smsPanelStatus = "skipped";
            var swAll = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                var smsReq = new SmsLeadRequest
                {
                    FirstName = UpperTr(txtFirstName.Text.Trim()),
                    LastName = UpperTr(txtLastName.Text.Trim()),
                    Mobile = mobile,
                    TcNumber = string.IsNullOrEmpty(tc) ? null : tc.ToUpperInvariant(),
                    TaxNumber = string.IsNullOrEmpty(vkn) ? null : vkn.ToUpperInvariant(),
                    CompanyTitle = string.IsNullOrWhiteSpace(txtCompanyTitle.Text) ? null : UpperTr(txtCompanyTitle.Text.Trim()),
                    AppName = System.Windows.Forms.Application.ProductName ?? "TrendPOS",
                    LocationId = companyId,
                    LocationName = companyNameStr
                };

                // Built before the await, so the history entry still has the request if the submit
                // throws.
                leadLogReq = new LeadRequest
                {
                    FirstName = smsReq.FirstName,
                    LastName = smsReq.LastName,
                    Mobile = smsReq.Mobile,
                    TcNumber = smsReq.TcNumber,
                    TaxNumber = smsReq.TaxNumber,
                    OptionalFields = string.IsNullOrWhiteSpace(smsReq.CompanyTitle)
                        ? null
                        : new LeadOptionalFields { CompanyTitle = smsReq.CompanyTitle }
                };

                var combo = await new SmsLeadApi().SubmitAsync(smsReq);
                if (combo != null && combo.Success)
                {
                    // A successful submit whose SMS panel registration failed gets its own status,
                    // but the user is still shown the success message.
                    smsPanelStatus = combo.SmsPanelRegistered ? "submit+create-ok" : "submit-ok-create-fail";
                }
                else
                {
                    smsPanelStatus = "fail";
                }
                // A null result is logged as a null response. Otherwise the reference code, or the
                // error text, is kept in the history message.
                leadLogRes = combo == null
                    ? null
                    : new LeadResponse
                    {
                        Success = combo.Success,
                        LeadId = combo.RefCode ?? "",
                        Message = combo.Success
                            ? "Takip No (refCode): " + combo.RefCode
                            : (combo.Error ?? combo.StatusDetail ?? "(boş yanıt)")
                    };

                if (combo != null && combo.Success)
                {
                    ThemedMessageBox.Show(this, "Başvuru Ödeal'a iletildi ve SMS sistemine kaydedildi.", "Başarılı",
                        MessageBoxButton.OK, MessageBoxImage.Information,
                        copyableLabel: "Takip No (refCode):", copyableValue: combo.RefCode);
                    // The finally block still runs after Close, appending history and re-enabling
                    // the button.
                    this.Close();
                }
                else
                {
                    // Prefers Error, then StatusDetail, then a fixed placeholder. A reference code
                    // is appended when the service returned one even on failure.
                    string msg = combo?.Error ?? combo?.StatusDetail ?? "(boş yanıt)";
                    if (!string.IsNullOrWhiteSpace(combo?.RefCode))
                        msg += "\n\nTakip No (refCode): " + combo.RefCode;
                    ThemedMessageBox.Show(this, "Gönderim başarısız!\n\n" + msg, "Hata",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                // The inner exception's message is kept only for history; the user sees just the
                // outer message.
                exceptionMessage = ex.Message + (ex.InnerException != null ? " | inner: " + ex.InnerException.Message : "");
                ThemedMessageBox.Show(this, "Hata oluştu: " + ex.Message, "Hata",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                swAll.Stop();
                try
                {
                    // History is written on success, on failure and on exception, using whatever
                    // request, response and status were reached.
                    OdealLeadHistoryStore.Append(
                        leadLogReq, leadLogRes, exceptionMessage,
                        this.companyId, this.companyNameStr,
                        swAll.ElapsedMilliseconds, smsPanelStatus);
                }
                catch (Exception hex)
                {
                    // A history write failure is only logged and never shown to the user.
                    try { Logger.Error("WpfOdealLeadWindow.HistoryAppend", hex.Message); } catch { }
                }
                btnSubmit.IsEnabled = true;
            }
        }
    }
}
