/*
 * Runs a two-step flow to reset the cancel password. Step 1 takes a user from the company user
 * list, KVKK consent and an e-mail address, then asks the license service to send a confirmation
 * code. Step 2 takes that code and a new password typed twice. It checks the code with the service
 * once and then stores the password through RestCancelPassword. The user and e-mail captured in
 * step 1 are kept in fields and reused in step 2, together with the language read from settings. A
 * KVKK HTML document is shown in a browser from a temp file, which is deleted when the window
 * closes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MelsaFen.Business;
using MelsaFen.Model.Api.Response;
using MelsaFen.utils;
using MelsaFen.utils.Restaurant;

namespace MelsaFen.Component.GeneralPages
{
    public partial class WpfForgotCancelPasswordWindow : Window
    {
        private readonly DBOperations _dbo = new DBOperations();
        /// <summary>
        /// Language code sent to the service. It stays "tr" unless the LANGUAGE setting is EN or AR
        /// (any case), and also when reading the setting fails.
        /// </summary>
        private string _language = "tr";
        private string _otpUser;
        private string _otpEmail;
        /// <summary>
        /// Becomes true once the server accepts the code. A later Save, for example after
        /// RestCancelPassword.Set throws, then skips the check. It is reset each time a new code is
        /// sent.
        /// </summary>
        private bool _codeOk;
        private string _kvkkTempPath;

        public WpfForgotCancelPasswordWindow()
        {
            InitializeComponent();
            WpfToolWindowTheme.Prepare(this, true);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                WpfThemeRuntime.ApplyCurrentModalColorsToWindow(this);
            }
            catch
            {
                // tema uygulanamadi; sessiz devam
            }

            try
            {
                // A null setting becomes an empty string, so an unset LANGUAGE falls through to
                // the Turkish default.
                var lang = (_dbo.GetSetting("LANGUAGE") ?? "").Trim();
                if (lang.Equals("EN", StringComparison.OrdinalIgnoreCase))
                    _language = "en";
                else if (lang.Equals("AR", StringComparison.OrdinalIgnoreCase))
                    _language = "ar";
            }
            catch
            {
                // dil ayari alinamadi; tr varsayilan
            }

            try
            {
                // Like in the About window, the returned temp path replaces the stored one so
                // OnClosed deletes the latest file.
                _kvkkTempPath = WpfHtmlDocumentTheming.NavigateBrowserToPreparedHtml(
                    browserKvkk,
                    ForgotPasswordKvkkProvider.LoadThemedDocument(),
                    _kvkkTempPath);
            }
            catch
            {
                // KVKK metni yuklenemedi
            }

            try
            {
                // Names are trimmed, blank ones are dropped, and duplicates that differ only in
                // case are merged, keeping the first one seen. The rest are sorted. For example, "
                // admin", "Admin" and "bob" become ["admin", "bob"].
                var list = _dbo.GetCompanyUser()
                    .Select(u => (u.USERNAME ?? "").Trim())
                    .Where(s => s.Length > 0)
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .OrderBy(s => s)
                    .ToList();
                cmbUser.ItemsSource = list;
                // Preselects an Admin account if one exists, matching in any case. Otherwise the
                // first name is chosen; an empty list leaves nothing selected.
                var admin = list.FirstOrDefault(n => string.Equals(n, "Admin", StringComparison.OrdinalIgnoreCase));
                if (admin != null)
                    cmbUser.SelectedItem = admin;
                else if (list.Count > 0)
                    cmbUser.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                Logger.Error("WpfForgotCancelPasswordWindow.LoadUsers", ex.Message);
            }
        }

        private void BtnSendCode_Click(object sender, RoutedEventArgs e)
        {
            // Disabled while the request runs to block double sends. The finally block turns it
            // back on after every return path, including failed validation.
            btnSendCode.IsEnabled = false;
            try
            {
                // Checks run in order: user, consent, e-mail format, internet, company record. The
                // first one that fails shows its message and stops.
                var selected = (cmbUser.SelectedItem as string)?.Trim();
                if (string.IsNullOrEmpty(selected))
                {
                    ThemedMessageBox.Show(this, "Kullanıcı seçiniz.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (chkKvkk.IsChecked != true)
                {
                    ThemedMessageBox.Show(this, "Devam etmek için KVKK metnini kabul ediniz.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                var email = (txtEmail.Text ?? "").Trim();
                if (!ForgotPasswordFlowHelper.EmailLooksValid(email))
                {
                    ThemedMessageBox.Show(this, "Geçerli bir e-posta giriniz.", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                if (!ProcessHelper.CheckInternet())
                {
                    ThemedMessageBox.Show(this, "Internet bağlantınızı kontrol edin.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                var company = _dbo.GetAllCompany().FirstOrDefault();
                if (company == null)
                {
                    ThemedMessageBox.Show(this, "Şirket bilgisi bulunamadı.", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                var request = new SendForgotPasswordModel
                {
                    COMPANYID = company.ID,
                    FULLNAME = selected,
                    PHONE = "",
                    EMAIL = email,
                    LANGUAGE = _language
                };

                var result = LicenseHelper.SendForgotPassword(request);
                if (result != null && result.Success)
                {
                    // The user and e-mail are stored here because step 2 sends these saved values,
                    // not the current field contents, when it checks the code.
                    _otpUser = selected;
                    _otpEmail = email;
                    _codeOk = false;
                    pnlStep1.Visibility = Visibility.Collapsed;
                    pnlStep2.Visibility = Visibility.Visible;
                    ThemedMessageBox.Show(this, "Onay kodu e-posta adresinize gönderildi. Kodu girip yeni iptal şifresini belirleyin.", "Tamam", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                // Message order: no response at all, then the server's Error, then its Message,
                // then a generic failure text.
                var msg = result == null ? "Sunucudan yanıt alınamadı." :
                    !string.IsNullOrWhiteSpace(result.Error) ? result.Error :
                    !string.IsNullOrWhiteSpace(result.Message) ? result.Message : "İşlem başarısız.";
                ThemedMessageBox.Show(this, msg, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                Logger.Error("WpfForgotCancelPasswordWindow.SendCode", ex.ToString());
                ThemedMessageBox.Show(this, ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                btnSendCode.IsEnabled = true;
            }
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var code = (txtCode.Text ?? "").Trim();
                if (string.IsNullOrEmpty(code))
                {
                    ThemedMessageBox.Show(this, "Onay kodunu giriniz.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Local checks run before any network call. The code must not be empty, the
                // password must have at least 4 characters, and the two password entries must
                // match exactly.
                var p1 = pwdNew.Password ?? "";
                var p2 = pwdRepeat.Password ?? "";
                if (p1.Length < 4)
                {
                    ThemedMessageBox.Show(this, "İptal şifresi en az 4 karakter olmalı.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (p1 != p2)
                {
                    ThemedMessageBox.Show(this, "Şifre ile tekrarı aynı değil.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Only the first successful check goes to the server. For example, if the code is
                // accepted and Set then throws, the next Save goes straight to Set.
                if (!_codeOk)
                {
                    if (!ProcessHelper.CheckInternet())
                    {
                        ThemedMessageBox.Show(this, "Internet bağlantınızı kontrol edin.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    var company = _dbo.GetAllCompany().FirstOrDefault();
                    if (company == null)
                    {
                        ThemedMessageBox.Show(this, "Şirket bilgisi bulunamadı.", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    // Built from the values captured when the code was sent, plus the code just
                    // typed.
                    var check = new CheckForgotPasswordModel
                    {
                        COMPANYID = company.ID,
                        FULLNAME = _otpUser,
                        PHONE = "",
                        EMAIL = _otpEmail,
                        CODE = code,
                        LANGUAGE = _language
                    };

                    var verify = LicenseHelper.CheckForgotPasswordCode(check);
                    if (verify == null || !verify.Success)
                    {
                        ThemedMessageBox.Show(this, "Onay kodu geçersizdir.", "Hata", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    _codeOk = true;
                }

                RestCancelPassword.Set(p1);
                ThemedMessageBox.Show(this, "İptal şifresi güncellendi.", "Tamam", MessageBoxButton.OK, MessageBoxImage.Information);
                // Setting DialogResult closes a window opened with ShowDialog. The following Close
                // call has no extra effect in that case.
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                Logger.Error("WpfForgotCancelPasswordWindow.Save", ex.Message);
                ThemedMessageBox.Show(this, ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Lets the caller tell cancelling apart from a successful save.
            DialogResult = false;
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            WpfHtmlDocumentTheming.DeleteTempHtmlFile(_kvkkTempPath);
            _kvkkTempPath = null;
            base.OnClosed(e);
        }
    }
}
