/*
 * A WPF dialog, opened from WinForms code, lets a user pick a stored username, type an e-mail
 * address and accept a KVKK consent text, then asks a remote service to send a password-reset
 * code. On load it reads the LANGUAGE setting, translates its labels, shows the consent HTML in a
 * browser control through a temporary file, and fills the user list from the database. Sending
 * checks the inputs and connectivity and builds a request from the first company record. On
 * success the dialog closes itself and opens the reset window with the same owner handle, user,
 * e-mail and language. The temporary HTML path is kept between load and close so the file can be
 * deleted when the window closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using MelsaFen.Data;
using MelsaFen.Business;
using MelsaFen.Model.Api.Response;
using MelsaFen.utils;

namespace MelsaFen.Component.GeneralPages
{
    public partial class WpfForgotPasswordWindow : Window
    {
        /// <summary>
        /// Database access used for the language setting, the user list and the company record.
        /// </summary>
        private readonly DBOperations _dbo = new DBOperations();
        /// <summary>
        /// Language code sent with the request and passed to the reset window; stays "tr" until
        /// Window_Loaded reads the setting.
        /// </summary>
        private string _language = "tr";
        /// <summary>
        /// Temporary HTML file path, passed back into NavigateBrowserToPreparedHtml on each load
        /// and deleted in OnClosed.
        /// </summary>
        private string _kvkkTempPath;

        public WpfForgotPasswordWindow()
        {
            InitializeComponent();
            WpfToolWindowTheme.Prepare(this, true);
            // Lets keyboard input reach this WPF window when it is shown modelessly alongside
            // WinForms windows.
            global::System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(this);
        }

        /// <summary>
        /// When the WinForms owner has a non-zero handle, it becomes the native owner of the
        /// dialog; otherwise the dialog is centered on screen. ShowDialog blocks until the window
        /// closes.
        /// </summary>
        public static void ShowDialogFromWinForms(global::System.Windows.Forms.IWin32Window winFormsOwner)
        {
            Program.EnsureWpfApplicationForHybridHost();
            var w = new WpfForgotPasswordWindow();
            // Colors are applied before showing, and applied again in Window_Loaded inside a try.
            WpfThemeRuntime.ApplyCurrentModalColorsToWindow(w);
            if (winFormsOwner != null && winFormsOwner.Handle != IntPtr.Zero)
            {
                var interop = new global::System.Windows.Interop.WindowInteropHelper(w);
                interop.Owner = winFormsOwner.Handle;
            }
            else
                w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            w.ShowDialog();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                MelsaFen.utils.WpfThemeRuntime.ApplyCurrentModalColorsToWindow(this);
            }
            catch
            {
                // tema boyamasi kritik degil; akisi bozma
            }
            // A null setting becomes "" so Trim cannot fail. For example, " en " trims to "en",
            // matches "EN" ignoring case and gives "en"; a missing or unknown value falls back to
            // "tr".
            var lang = _dbo.GetSetting("LANGUAGE") ?? "";
            if (lang.Trim().Equals("EN", StringComparison.OrdinalIgnoreCase)) _language = "en";
            else if (lang.Trim().Equals("AR", StringComparison.OrdinalIgnoreCase)) _language = "ar";
            else _language = "tr";

            Title = MelsaFen.utils.TranslateHelper.checkAndTranslate("Şifremi Unuttum");
            txtTitle.Text = Title;
            lblName.Text = MelsaFen.utils.TranslateHelper.checkAndTranslate("Kullanıcı");
            lblEmail.Text = MelsaFen.utils.TranslateHelper.checkAndTranslate("E-posta Adresi");
            chkKvkk.Content = MelsaFen.utils.TranslateHelper.checkAndTranslate("Kvkk metnini Okudum ve Kabul Ediyorum.");
            btnCancel.Content = MelsaFen.utils.TranslateHelper.checkAndTranslate("Kapat");
            btnSendCode.Content = MelsaFen.utils.TranslateHelper.checkAndTranslate("Onay Kodu");
            txtEscHint.Text = MelsaFen.utils.TranslateHelper.checkAndTranslate("Esc — Kapat");

            try
            {
                // The previous path is passed in and the returned path replaces it. If this
                // throws, the field keeps its old value and the rest of the form still loads.
                _kvkkTempPath = WpfHtmlDocumentTheming.NavigateBrowserToPreparedHtml(
                    browserKvkk,
                    ForgotPasswordKvkkProvider.LoadThemedDocument(),
                    _kvkkTempPath);
            }
            catch
            {
                // HTML görünürlük kritik değil; formun geri kalanını engelleme
            }

            try
            {
                // Names are trimmed, blanks dropped, and case-only duplicates collapsed, keeping
                // the first one seen, then sorted ignoring case. For example, " Ali", "ali" and ""
                // give the single entry "Ali".
                var userNames = _dbo.GetCompanyUser()
                    .Select(u => (u.USERNAME ?? "").Trim())
                    .Where(s => s.Length > 0)
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .OrderBy(s => s, StringComparer.OrdinalIgnoreCase)
                    .ToList();
                cmbUser.ItemsSource = userNames;
                // An empty list only shows a warning; the window stays open.
                if (userNames.Count == 0)
                    ThemedMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Veritabanında kayıtlı kullanıcı bulunamadı. Şifre sıfırlama için önce kullanıcı tanımlanmalıdır."), MelsaFen.utils.TranslateHelper.checkAndTranslate("Uyarı"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            catch (Exception ex)
            {
                Logger.Error("WpfForgotPasswordWindow.LoadUsers", ex.Message);
                // On failure the combo gets an empty list, so SelectedItem stays null and sending
                // is refused later.
                cmbUser.ItemsSource = new List<string>();
            }

            cmbUser.Focus();
        }

        /// <summary>
        /// PreviewKeyDown tunnels down from the window, so Esc closes it even while a child control
        /// has focus; Handled stops the key from reaching that child.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                Close();
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ChkKvkk_Changed(object sender, RoutedEventArgs e)
        {
            // A null or false IsChecked counts as unchecked and disables the send button.
            if (!chkKvkk.IsChecked.GetValueOrDefault())
            {
                btnSendCode.IsEnabled = false;
                return;
            }

            if (cmbUser.SelectedItem == null || string.IsNullOrWhiteSpace(txtEmail.Text))
            {
                ThemedMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Kullanıcı seçiniz ve e-posta adresinizi giriniz."), MelsaFen.utils.TranslateHelper.checkAndTranslate("Bilgi"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                // The tick is removed so the user has to check the box again after choosing a user
                // and typing an e-mail.
                chkKvkk.IsChecked = false;
                return;
            }

            Logger.Info("ForgotPassword:metroCheckBoxKvkk_CheckedChanged", "Confirmation Kvkk ");
            btnSendCode.IsEnabled = true;
        }

        private void BtnSendCode_Click(object sender, RoutedEventArgs e)
        {
            // Disabled first to block repeat clicks while the synchronous request runs; the
            // finally block re-enables it on every exit, including early validation returns and
            // exceptions.
            btnSendCode.IsEnabled = false;
            try
            {
                // The "as" cast gives null for a missing or non-string item, and the check below
                // rejects it.
                var selectedUser = (cmbUser.SelectedItem as string)?.Trim();
                if (string.IsNullOrEmpty(selectedUser))
                {
                    ThemedMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Kullanıcı seçiniz."), MelsaFen.utils.TranslateHelper.checkAndTranslate("Uyarı"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                // Trimmed before validation, so spaces around the address do not make the check
                // fail.
                var email = txtEmail.Text.Trim();
                if (!ForgotPasswordFlowHelper.EmailLooksValid(email))
                {
                    ThemedMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Lütfen geçerli bir e-posta adresi giriniz."), MelsaFen.utils.TranslateHelper.checkAndTranslate("Hata"), MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                if (!ProcessHelper.CheckInternet())
                {
                    ThemedMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Internet bağlantınızı kontrol edin."), MelsaFen.utils.TranslateHelper.checkAndTranslate("Uyarı"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                // Only the first company record supplies COMPANYID.
                var c = _dbo.GetAllCompany().FirstOrDefault();
                if (c == null)
                {
                    ThemedMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Şirket bilgisi bulunamadı."), MelsaFen.utils.TranslateHelper.checkAndTranslate("Hata"), MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                // PHONE is sent empty; this request uses the e-mail flow only.
                var sendModel = new SendForgotPasswordModel
                {
                    COMPANYID = c.ID,
                    FULLNAME = selectedUser,
                    PHONE = "",
                    EMAIL = email,
                    LANGUAGE = _language
                };

                Logger.Info("ForgotPassword:BtnSendCode_Click", "Sending request for user=" + selectedUser + " (mail akisi)");
                var resp = LicenseHelper.SendForgotPassword(sendModel);
                if (resp != null && resp.Success)
                {
                    Logger.Info("ForgotPassword:BtnSendCode_Click", "Success");
                    ThemedMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Şifre değiştirme talebiniz alınmıştır. E-posta adresinize onay kodu gönderilecektir."), TranslateHelper.checkAndTranslate("Tamam"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    // The owner handle is read before Close, so the reset window can be attached
                    // to the same WinForms owner; a zero handle passes a null owner instead.
                    var ownerHandle = new global::System.Windows.Interop.WindowInteropHelper(this).Owner;
                    Close();
                    if (ownerHandle != IntPtr.Zero)
                        global::MelsaFen.Component.GeneralPages.WpfResetPasswordWindow.ShowDialogFromWinForms(new WindowShim(ownerHandle), selectedUser, email, _language);
                    else
                        global::MelsaFen.Component.GeneralPages.WpfResetPasswordWindow.ShowDialogFromWinForms(null, selectedUser, email, _language);
                }
                else
                {
                    // The message is chosen in this order: no response, then a non-blank Error,
                    // then a non-blank Message, then a generic text. For example, an empty Error
                    // with Message "X" shows "X".
                    string err;
                    if (resp == null)
                        err = "Sunucudan yanıt alınamadı.";
                    else if (!string.IsNullOrWhiteSpace(resp.Error))
                        err = resp.Error;
                    else if (!string.IsNullOrWhiteSpace(resp.Message))
                        err = resp.Message;
                    else
                        err = "Sunucu yanıt verdi fakat hata mesajı yok. (Success=false)";

                    Logger.Info("ForgotPassword:BtnSendCode_Click", "Failed: " + err);
                    ThemedMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate(err), TranslateHelper.checkAndTranslate("Hata"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("ForgotPassword:BtnSendCode_Click:Exception", ex.ToString());
                ThemedMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Onay kodu gönderilirken hata oluştu: " + ex.Message), TranslateHelper.checkAndTranslate("Hata"), MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                btnSendCode.IsEnabled = true;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // Removes the temporary HTML file; the field is then cleared so a later close does not
            // use the old path.
            WpfHtmlDocumentTheming.DeleteTempHtmlFile(_kvkkTempPath);
            _kvkkTempPath = null;
            base.OnClosed(e);
        }

        /// <summary>
        /// Minimal IWin32Window over a raw handle, so a native owner handle can be passed to
        /// ShowDialogFromWinForms, which takes a WinForms owner.
        /// </summary>
        private sealed class WindowShim : global::System.Windows.Forms.IWin32Window
        {
            public WindowShim(IntPtr handle) { Handle = handle; }
            public IntPtr Handle { get; }
        }
    }
}
