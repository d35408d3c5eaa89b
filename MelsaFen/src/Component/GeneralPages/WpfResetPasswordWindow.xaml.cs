/*
 * Runs a modal WPF dialog that resets a local user's password after a confirmation code is checked
 * online. On load it translates the labels and fills the user combo from the database usernames.
 * When focus leaves the code box, the code is sent to LicenseHelper together with the company ID,
 * full name, email or phone, and language. On success the combo is refilled with the returned
 * username preselected. The _forgotCodeValidated flag is set only when a user ends up selected,
 * and it gates the Save button through RefreshSaveEnabled. Saving compares the two password
 * entries, hashes the new password and writes it through DBOperations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Forms.Integration;
using MelsaFen.Business;
using MelsaFen.Data;
using MelsaFen.Data.utils;
using MelsaFen.Model.Api.Response;
using MelsaFen.utils;

namespace MelsaFen.Component.GeneralPages
{
    public partial class WpfResetPasswordWindow : Window
    {
        /// <summary>
        /// One database object is used for loading usernames, reading the company row and updating
        /// the password hash.
        /// </summary>
        private readonly DBOperations _dbo = new DBOperations();
        private readonly string _fullName;
        private readonly string _email;
        private readonly string _language;
        /// <summary>
        /// Set only by a successful code check that leaves a user selected. It is cleared by a
        /// failed check and by a successful save, so Save comes back only after a new validation.
        /// </summary>
        private bool _forgotCodeValidated;

        /// <summary>
        /// A null name or email becomes an empty string, and a blank language falls back to "tr",
        /// so later Trim and request-building calls never see null.
        /// </summary>
        public WpfResetPasswordWindow(string fullName, string email, string language)
        {
            _fullName = fullName ?? "";
            _email = email ?? "";
            _language = string.IsNullOrWhiteSpace(language) ? "tr" : language;
            InitializeComponent();
            WpfToolWindowTheme.Prepare(this, true);
            // Lets keyboard input reach this WPF window when it is opened from a WinForms host.
            ElementHost.EnableModelessKeyboardInterop(this);
        }

        /// <summary>
        /// WinForms callers should use this method because it makes sure a WPF Application exists
        /// before the window is built.
        /// </summary>
        public static void ShowDialogFromWinForms(System.Windows.Forms.IWin32Window winFormsOwner, string fullName, string email, string language)
        {
            Program.EnsureWpfApplicationForHybridHost();
            var w = new WpfResetPasswordWindow(fullName, email, language);
            WpfThemeRuntime.ApplyCurrentModalColorsToWindow(w);
            if (winFormsOwner != null && winFormsOwner.Handle != IntPtr.Zero)
            {
                // Setting Owner through the interop helper makes the WinForms window the owner of
                // this dialog.
                var helper = new System.Windows.Interop.WindowInteropHelper(w) { Owner = winFormsOwner.Handle };
            }
            else
            {
                // With no owner, or an owner whose handle is zero, the dialog is centred on the
                // screen instead.
                w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            w.ShowDialog();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A theming failure is ignored so that loading and label translation still go ahead.
            try
            {
                WpfThemeRuntime.ApplyCurrentModalColorsToWindow(this);
            }
            catch
            {
                // ignore
            }

            Title = TranslateHelper.checkAndTranslate("Şifre Sıfırlama");
            txtTitle.Text = Title;
            lblCode.Text = TranslateHelper.checkAndTranslate("Onay kodu");
            lblUser.Text = TranslateHelper.checkAndTranslate("Kullanıcı");
            lblPass.Text = TranslateHelper.checkAndTranslate("Yeni şifre");
            lblPass2.Text = TranslateHelper.checkAndTranslate("Şifre tekrar");
            chkShowPass.Content = TranslateHelper.checkAndTranslate("Şifreyi göster");
            btnCancel.Content = TranslateHelper.checkAndTranslate("İptal");
            btnSave.Content = TranslateHelper.checkAndTranslate("Kaydet");
            txtEscHint.Text = TranslateHelper.checkAndTranslate("Esc — Kapat");

            try
            {
                // Passing null means there is no service username yet. Preselection therefore
                // depends only on the full name, or on there being exactly one user. If this
                // throws, the combo is left empty.
                RefreshUserCombo(null);
            }
            catch (Exception ex)
            {
                Logger.Error("WpfResetPasswordWindow.Window_Loaded", ex.Message);
                cmbUsers.ItemsSource = null;
            }

            // Focus starts in the code box so that leaving it triggers code validation.
            txtCode.Focus();
        }

        /// <returns>Veritabanındaki aktif kullanıcı sayısı.</returns>
        private int RefreshUserCombo(string apiReturnedUsername)
        {
            List<string> names;
            try
            {
                // Names are trimmed, blanks are dropped, then duplicates are removed and the list
                // is sorted, both ignoring case. For example, "Admin", " admin ", "" and "bob"
                // become ["Admin", "bob"], because Distinct keeps the first spelling it meets.
                names = _dbo.GetCompanyUser()
                    .Select(u => (u.USERNAME ?? "").Trim())
                    .Where(s => s.Length > 0)
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .OrderBy(s => s, StringComparer.OrdinalIgnoreCase)
                    .ToList();
            }
            catch (Exception ex)
            {
                // A database error gives an empty list and a return value of 0, which callers
                // treat as "no users".
                Logger.Error("WpfResetPasswordWindow.RefreshUserCombo", ex.Message);
                names = new List<string>();
            }

            // Clearing ItemsSource first resets the combo's items and selection before the new
            // list is bound.
            cmbUsers.ItemsSource = null;
            cmbUsers.ItemsSource = names;

            // Selection priority is the service username first, then the constructor's full name,
            // then the only entry if the list has exactly one. Matches ignore case. For example,
            // with names ["Admin", "bob"] and a service username of "BOB ", "bob" is selected.
            string selected = null;
            if (!string.IsNullOrWhiteSpace(apiReturnedUsername))
            {
                var api = apiReturnedUsername.Trim();
                selected = names.FirstOrDefault(s => string.Equals(s, api, StringComparison.OrdinalIgnoreCase));
            }

            if (selected == null && !string.IsNullOrWhiteSpace(_fullName))
            {
                var pre = _fullName.Trim();
                selected = names.FirstOrDefault(s => string.Equals(s, pre, StringComparison.OrdinalIgnoreCase));
            }

            if (selected == null && names.Count == 1)
                selected = names[0];

            // When nothing matched, selected is null and the selection is cleared.
            cmbUsers.SelectedItem = selected;
            return names.Count;
        }

        private void RefreshSaveEnabled(int userCount)
        {
            // Save is enabled only when the code was validated, at least one user exists, and a
            // user is selected.
            if (!_forgotCodeValidated || userCount == 0)
            {
                btnSave.IsEnabled = false;
                return;
            }

            btnSave.IsEnabled = cmbUsers.SelectedItem != null;
        }

        private void CmbUsers_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Before validation, selection changes leave Save alone. After it, the count comes
            // from ItemsSource as an IList, or 0 if it is not one.
            if (!_forgotCodeValidated)
                return;
            var n = (cmbUsers.ItemsSource as System.Collections.IList)?.Count ?? 0;
            RefreshSaveEnabled(n);
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // PreviewKeyDown sees Escape before child controls do. Marking it handled stops
                // them from also processing the key.
                e.Handled = true;
                Close();
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void SyncPlainToPassword()
        {
            // When the plain text boxes are the visible ones, their text is copied into the
            // password boxes so both pairs hold the same value.
            if (chkShowPass.IsChecked == true)
            {
                pwdNew.Password = txtPassPlain.Text;
                pwdRepeat.Password = txtRepeatPlain.Text;
            }
        }

        private void ChkShowPass_Changed(object sender, RoutedEventArgs e)
        {
            // Each toggle copies the current values into the pair about to be shown before
            // swapping visibility, so typed text survives the switch.
            if (chkShowPass.IsChecked == true)
            {
                txtPassPlain.Text = pwdNew.Password;
                txtRepeatPlain.Text = pwdRepeat.Password;
                pwdNew.Visibility = Visibility.Collapsed;
                pwdRepeat.Visibility = Visibility.Collapsed;
                txtPassPlain.Visibility = Visibility.Visible;
                txtRepeatPlain.Visibility = Visibility.Visible;
            }
            else
            {
                pwdNew.Password = txtPassPlain.Text;
                pwdRepeat.Password = txtRepeatPlain.Text;
                txtPassPlain.Visibility = Visibility.Collapsed;
                txtRepeatPlain.Visibility = Visibility.Collapsed;
                pwdNew.Visibility = Visibility.Visible;
                pwdRepeat.Visibility = Visibility.Visible;
            }
        }

        private void TxtCode_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // An empty code skips validation silently, with no message.
            if (string.IsNullOrWhiteSpace(txtCode.Text))
                return;

            if (!ProcessHelper.CheckInternet())
            {
                ThemedMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Internet bağlantınızı kontrol edin."),
                    TranslateHelper.checkAndTranslate("Uyarı"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // Only the first company row is used, and its ID goes into the request.
            var company = _dbo.GetAllCompany().FirstOrDefault();
            if (company == null)
            {
                ThemedMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Şirket bilgisi bulunamadı."),
                    TranslateHelper.checkAndTranslate("Hata"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            var identity = (_email ?? "").Trim();
            var treatAsEmail = identity.Contains("@");
            var resp = LicenseHelper.CheckForgotPasswordCode(new CheckForgotPasswordModel()
            {
                COMPANYID = company.ID,
                FULLNAME = _fullName,
                PHONE = treatAsEmail ? "" : identity,
                EMAIL = treatAsEmail ? identity : "",
                CODE = txtCode.Text,
                LANGUAGE = _language
            });

            if (resp.Success)
            {
                Logger.Info("ForgotPassword:onayKodu_TextBox_Leave", "Confirmation code successful");
                var n = RefreshUserCombo(resp.Username);
                // With zero users a warning is shown. With several users and no match, an
                // information message is shown. A single user is auto-selected, so no message
                // appears.
                if (n == 0)
                {
                    ThemedMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate(
                            "Veritabanında aktif kullanıcı bulunamadı. Şifre yerelde güncellenemez; lütfen yöneticinizle iletişime geçin."),
                        TranslateHelper.checkAndTranslate("Uyarı"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                else if (cmbUsers.SelectedItem == null && n > 1)
                {
                    ThemedMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Onay koduna ait kullanıcı bulunamadı. Lütfen yöneticinizle iletişime geçin."),
                        TranslateHelper.checkAndTranslate("Bilgi"), MessageBoxButton.OK, MessageBoxImage.Information);
                }

                // The code counts as validated only if a user is selected. The combo is then
                // disabled, so the selected user can no longer be changed.
                _forgotCodeValidated = cmbUsers.SelectedItem != null;
                cmbUsers.IsEnabled = !_forgotCodeValidated;
                RefreshSaveEnabled(n);
            }
            else
            {
                _forgotCodeValidated = false;
                Logger.Info("ForgotPassword:onayKodu_TextBox_Leave", "Confirmation code is not successful");
                ThemedMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Onay kodu geçersizdir."),
                    TranslateHelper.checkAndTranslate("Hata"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                txtCode.Text = "";
                // Focus is queued on the dispatcher so that it runs after the current focus change
                // has finished.
                Dispatcher.BeginInvoke(new Action(() => { txtCode.Focus(); }));
                btnSave.IsEnabled = false;
            }
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Syncing first means the password boxes hold the latest text whichever pair is
            // visible. Both entries are trimmed and compared with case-sensitive ordinal equality.
            SyncPlainToPassword();
            var p1 = chkShowPass.IsChecked == true ? txtPassPlain.Text.Trim() : pwdNew.Password.Trim();
            var p2 = chkShowPass.IsChecked == true ? txtRepeatPlain.Text.Trim() : pwdRepeat.Password.Trim();

            if (p1 != p2)
            {
                ThemedMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Girdiğiniz şifre ile şifre tekrarı alanına yazdığınız bilgiler aynı değil."),
                    TranslateHelper.checkAndTranslate("Tamam"), MessageBoxButton.OK, MessageBoxImage.Information);
                // On a mismatch only the repeat fields are cleared, and the new password stays in
                // place.
                pwdRepeat.Password = "";
                txtRepeatPlain.Text = "";
                pwdRepeat.Focus();
                return;
            }

            // This check comes after the equality test. A whitespace-only password is already
            // empty after trimming, so it is rejected here.
            if (string.IsNullOrWhiteSpace(p1))
            {
                ThemedMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Şifre boş olamaz. Lütfen bir şifre giriniz."),
                    TranslateHelper.checkAndTranslate("Uyarı"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            var username = (cmbUsers.SelectedItem as string)?.Trim();
            if (string.IsNullOrWhiteSpace(username))
            {
                ThemedMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Kullanıcı seçiniz."),
                    TranslateHelper.checkAndTranslate("Uyarı"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // Only the value returned by HashHelper.passToHash is stored, never the typed
            // password.
            var hash = HashHelper.passToHash(p1);
            if (_dbo.UpdateUserPassword(username, hash))
            {
                ThemedMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Kullanıcı şifresi değiştirilmiştir.Lütfen şifre değiştirme sayfasını kapatıp yeni şifreniz ile giriş yapınız."),
                    TranslateHelper.checkAndTranslate("Tamam"), MessageBoxButton.OK, MessageBoxImage.Information);
                Logger.Info("ForgotPassword:metroTile2_Click", "password has been changed");
                // After a successful update, validation is cleared and Save is disabled. The
                // window closes only when the list has at most one entry. The count falls back to
                // Items.Count when ItemsSource is not an IList.
                _forgotCodeValidated = false;
                btnSave.IsEnabled = false;
                if (((cmbUsers.ItemsSource as System.Collections.IList)?.Count ?? cmbUsers.Items.Count) <= 1)
                    Close();
            }
            else
            {
                ThemedMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate(
                        "Şifre güncellenemedi. Kullanıcı adını kontrol edin veya yöneticinize başvurun."),
                    TranslateHelper.checkAndTranslate("Hata"), MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            // Reached after both a successful and a failed update. Early returns from the
            // validation checks skip it.
            Logger.Info("ForgotPassword:metroTile2_Click", "");
        }
    }
}
