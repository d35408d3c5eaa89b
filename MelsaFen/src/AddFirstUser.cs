/*
 * Builds a fixed-size WinForms dialog whose fields are a WPF panel hosted in an ElementHost. On
 * save, the entered name and both passwords go to a static validator that either returns a message
 * to show or stores the user with the Admin role. The dialog closes with DialogResult.OK only
 * after a successful save; a failure keeps it open with the message in the danger colour under the
 * button.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using MelsaFen.Business;
using MelsaFen.Component.UserPages;
using MelsaFen.utils;
using MetroFramework.Forms;
using Wpf = System.Windows.Controls;

namespace MelsaFen
{
    /// <summary>
    /// Kayıttan sonra ilk yönetici (Admin) kullanıcısını oluşturan form; alanlar WPF olarak
    /// ElementHost içinde çizilir.
    /// </summary>
    public partial class AddFirstUser : MetroForm
    {
        private readonly ElementHost _host;
        private readonly Wpf.StackPanel _panel = new Wpf.StackPanel { Margin = new System.Windows.Thickness(28) };
        private readonly Wpf.TextBox _txtUser = new Wpf.TextBox { Height = 32, Margin = new System.Windows.Thickness(0, 4, 0, 12) };
        private readonly Wpf.PasswordBox _txtPass = new Wpf.PasswordBox { Height = 32, Margin = new System.Windows.Thickness(0, 4, 0, 12) };
        private readonly Wpf.PasswordBox _txtPass2 = new Wpf.PasswordBox { Height = 32, Margin = new System.Windows.Thickness(0, 4, 0, 12) };
        private readonly Wpf.TextBlock _txtStatus = new Wpf.TextBlock { TextWrapping = System.Windows.TextWrapping.Wrap, Margin = new System.Windows.Thickness(0, 10, 0, 0) };

        public AddFirstUser()
        {
            Program.EnsureWpfApplicationForHybridHost();
            // checkAndTranslate may give null, in which case the untranslated Turkish title is
            // used.
            Text = TranslateHelper.checkAndTranslate("Kullanıcı Ekleme") ?? "Kullanıcı Ekleme";
            Size = new System.Drawing.Size(440, 420);
            StartPosition = FormStartPosition.CenterScreen;

            _panel.Children.Add(new Wpf.TextBlock { Text = "İlk yönetici kullanıcısını oluşturun.", FontSize = 15, FontWeight = System.Windows.FontWeights.SemiBold, Margin = new System.Windows.Thickness(0, 0, 0, 14) });
            _panel.Children.Add(new Wpf.TextBlock { Text = TranslateHelper.checkAndTranslate("Kullanıcı Adı") });
            _panel.Children.Add(_txtUser);
            _panel.Children.Add(new Wpf.TextBlock { Text = TranslateHelper.checkAndTranslate("Şifre") });
            _panel.Children.Add(_txtPass);
            _panel.Children.Add(new Wpf.TextBlock { Text = TranslateHelper.checkAndTranslate("Şifre Tekrarı") });
            _panel.Children.Add(_txtPass2);
            // IsDefault lets the Enter key trigger the same Save as a click.
            var btnSave = new Wpf.Button { Content = TranslateHelper.checkAndTranslate("Kaydet"), Height = 36, IsDefault = true };
            btnSave.Click += (s, e) => Save();
            _panel.Children.Add(btnSave);
            _panel.Children.Add(_txtStatus);

            _host = new ElementHost { Dock = DockStyle.Fill, Child = _panel };
            Controls.Add(_host);
            // Colours are applied once here. The public method below can be called again when the
            // theme changes, since it only sets brushes and resource references.
            RefreshWpfAddFirstUserTheme();
        }

        /// <summary>Tema/preset değişince panel renklerini yeniler.</summary>
        public void RefreshWpfAddFirstUserTheme()
        {
            WpfThemeRuntime.ApplyCurrentModalColorsTo(_panel);
            WpfToolWindowTheme.ApplySalesAlignedBrushes(_panel);
            // Resource references are used rather than fixed colours, so a later change of the
            // BaseBgBrush or TextPrimaryBrush resources reaches the panel without another call.
            // Each direct TextBlock child gets the primary text brush, and that includes the
            // status line.
            _panel.SetResourceReference(Wpf.Panel.BackgroundProperty, "BaseBgBrush");
            foreach (var child in _panel.Children)
                if (child is Wpf.TextBlock tb)
                    tb.SetResourceReference(Wpf.TextBlock.ForegroundProperty, "TextPrimaryBrush");
        }

        private void Save()
        {
            // The check-and-write logic lives in the static CreateFirstUser, with the DBOperations
            // passed in, so it can run without this form. A new DBOperations is made for each
            // save.
            string error = CreateFirstUser(new DBOperations(), new CreateUserEventArgs(_txtUser.Text, _txtPass.Password, _txtPass2.Password));
            if (error != null)
            {
                _txtStatus.Text = error;
                _txtStatus.SetResourceReference(Wpf.TextBlock.ForegroundProperty, "ModalDangerBrush");
                return;
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Alanları denetler ve kullanıcıyı Admin yetkisiyle, şifre özetiyle kaydeder. Hata varsa
        /// kullanıcıya gösterilecek mesajı, başarıda null döner.
        /// </summary>
        internal static string CreateFirstUser(DBOperations dbo, CreateUserEventArgs e)
        {
            // Only the user name is trimmed; the password is compared and hashed exactly as typed.
            // A password of spaces is therefore accepted, while a name of spaces is rejected as
            // empty.
            string username = (e.Username ?? "").Trim();
            if (username.Length == 0 || string.IsNullOrEmpty(e.Password))
                return TranslateHelper.checkAndTranslate("Kullanıcı adı veya Şifre boş bırakılamaz!");
            if (e.Password != e.Password2)
                return TranslateHelper.checkAndTranslate("Girdiğiniz şifre ile şifre tekrarı alanına yazdığınız bilgiler aynı değil.");
            // A name that AddUserCheck already reports is refused before anything is written, so
            // this path adds no second user under that name.
            if (dbo.AddUserCheck(username).Count > 0)
                return TranslateHelper.checkAndTranslate("Bu isimle kayıtlı bir kullanıcı mevcut! Lütfen farklı bir kullanıcı adı giriniz.");
            // Only the upper-case SHA-256 hex from passToHash is stored here, not the typed
            // password. The role string is fixed to Admin.
            dbo.AddUsers(username, HashHelper.passToHash(e.Password), "Admin");
            return null;
        }
    }
}
