/*
 * A login panel that collects a username, password and remember-me choice, and hands every action
 * (login, close, minimize, forgot password) to its host as events instead of handling it itself.
 * The host answers through ShowError, ShowSuccess and LoadCredentials, which update the shared
 * status text and input fields. Status colours come from theme resources, with fixed brushes as
 * fallbacks. A startup busy state can be set from any thread and blocks login until it is cleared.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.IO;
using System.Drawing;

namespace MelsaFen.Component.GeneralPages
{
    public partial class WpfLoginView : UserControl
    {
        /// <summary>
        /// Carries the trimmed username, the untrimmed password and the remember flag, and is
        /// raised only while btnLogin is enabled.
        /// </summary>
        public event EventHandler<LoginEventArgs> LoginRequested;
        public event EventHandler CloseRequested;
        public event EventHandler MinimizeRequested;
        public event EventHandler ForgotPasswordRequested;

        public WpfLoginView()
        {
            InitializeComponent();
            // Runs after InitializeComponent so the named elements exist; ApplyPresetTheme repeats
            // the same call later.
            MelsaFen.utils.WpfToolWindowTheme.PrepareLoginView(this);
            // Pressing Enter in either box acts like clicking the login button.
            txtUsername.KeyDown += Txt_KeyDown;
            txtPassword.KeyDown += Txt_KeyDown;
            txtUsername.Focus();
        }

        public void ApplyPresetTheme()
        {
            MelsaFen.utils.WpfToolWindowTheme.PrepareLoginView(this);
        }

        /// <summary>
        /// Searches resources from the element upward and returns the fallback when the object is
        /// not a FrameworkElement, the key is missing or not a brush, or the lookup throws, so
        /// setting a status colour never fails.
        /// </summary>
        private static System.Windows.Media.Brush StatusBrush(object fe, string key, System.Windows.Media.Brush fallback)
        {
            try
            {
                var f = fe as FrameworkElement;
                if (f != null)
                {
                    var b = f.TryFindResource(key) as System.Windows.Media.Brush;
                    if (b != null)
                        return b;
                }
            }
            catch
            {
            }

            return fallback;
        }

        private void Txt_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Because of this check, and the one repeated in btnLogin_Click, Enter does nothing
            // while the startup update check is busy.
            if (e.Key == System.Windows.Input.Key.Return && btnLogin.IsEnabled)
            {
                // Passing null is fine because btnLogin_Click never reads its event args.
                btnLogin_Click(sender, null);
            }
        }

        public void SetLogo(System.Drawing.Image img)
        {
            // A null image leaves the current logo unchanged.
            if (img != null)
            {
                using (var ms = new MemoryStream())
                {
                    // Converts the GDI image to a WPF bitmap by encoding it as PNG into memory.
                    img.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    // Save leaves the stream at its end, so it is rewound before WPF reads it.
                    ms.Seek(0, SeekOrigin.Begin);
                    var bitmap = new System.Windows.Media.Imaging.BitmapImage();
                    bitmap.BeginInit();
                    // OnLoad reads the whole stream during EndInit, so the bitmap still works
                    // after the using block disposes the stream.
                    bitmap.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                    bitmap.StreamSource = ms;
                    bitmap.EndInit();
                    LogoImage.Source = bitmap;
                }
            }
        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            MinimizeRequested?.Invoke(this, EventArgs.Empty);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            if (!btnLogin.IsEnabled)
            {
                return;
            }

            // The username is trimmed but the password is not, so spaces in a password are kept.
            string user = txtUsername.Text.Trim();
            string pass = txtPassword.Password;
            
            // The status is shown before the event is raised; the host then replaces it through
            // ShowError or ShowSuccess.
            txtStatus.Text = "Giriş yapılıyor...";
            txtStatus.Foreground = StatusBrush(this, "ModalSuccessBrush", System.Windows.Media.Brushes.LimeGreen);

            // Only a checked box counts: an unchecked or indeterminate (null) state gives false.
            LoginRequested?.Invoke(this, new LoginEventArgs
            {
                Username = user,
                Password = pass,
                RememberMe = chkRemember.IsChecked == true
            });
        }

        private void lnkForgotPassword_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ForgotPasswordRequested?.Invoke(this, EventArgs.Empty);
        }

        public void LoadCredentials(string username, string password)
        {
            // With a null or empty username nothing changes, and the password argument is ignored.
            if (!string.IsNullOrEmpty(username))
            {
                txtUsername.Text = username;
                txtPassword.Password = password;
                chkRemember.IsChecked = true;
            }
        }

        public void ShowError(string message)
        {
            txtStatus.Text = message;
            // An empty message clears the status in the muted colour; any other text is shown in
            // the danger colour.
            txtStatus.Foreground = string.IsNullOrEmpty(message)
                ? StatusBrush(this, "TextMutedBrush", System.Windows.Media.Brushes.Gray)
                : StatusBrush(this, "ModalDangerBrush", System.Windows.Media.Brushes.IndianRed);
        }

        public void ShowSuccess(string message)
        {
            txtStatus.Text = message;
            txtStatus.Foreground = StatusBrush(this, "ModalSuccessBrush", System.Windows.Media.Brushes.LimeGreen);
        }

        public void ClearPasswordForSwitchUser()
        {
            // The username is kept so the next user can edit it; only the password and the
            // remember flag are reset.
            txtPassword.Password = "";
            chkRemember.IsChecked = false;
            txtUsername.Focus();
        }

        /// <summary>Başlangıçta versiyon kontrolü; tam ekran loading YOK.</summary>
        public void SetStartupUpdateCheckBusy(bool busy)
        {
            // Invoke runs the update on the UI thread and waits for it to finish.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() => ApplyStartupUpdateCheckBusy(busy));
                return;
            }

            ApplyStartupUpdateCheckBusy(busy);
        }

        private void ApplyStartupUpdateCheckBusy(bool busy)
        {
            // Giriş alanlarını kilitlemeyiz; tam ekran wait YOK.
            btnLogin.IsEnabled = !busy;
            // Şifre unuttum linki gizlenmez; tıklama karışmasın.
            lnkForgotPassword.IsHitTestVisible = !busy;
            if (busy)
            {
                txtStatus.Text = utils.TranslateHelper.checkAndTranslate("Güncellemeler kontrol ediliyor...");
                txtStatus.Foreground = StatusBrush(this, "TextMutedBrush", System.Windows.Media.Brushes.Gray);
            }
            else
            {
                // Ending the busy state also clears any message that was shown while it was
                // active.
                txtStatus.Text = "";
            }
        }
    }
}
