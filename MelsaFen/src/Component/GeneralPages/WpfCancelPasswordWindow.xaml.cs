/*
 * Shows a modal password prompt that guards a cancel action; the caller reads Verified and
 * ForgotRequested after it closes. An empty entry is refused with a warning without any check. Any
 * other entry goes to RestCancelPassword.MatchesCancelGate, and only a match closes the dialog
 * with DialogResult true. Escape, Cancel and the forgot link all close with DialogResult false, so
 * a caller tells the link apart from a plain cancel only through ForgotRequested.
 */
using System.Windows;
using System.Windows.Input;
using MelsaFen.utils;
using MelsaFen.utils.Restaurant;

namespace MelsaFen.Component.GeneralPages
{
    public partial class WpfCancelPasswordWindow : Window
    {
        /// <summary>
        /// Set only in BtnOk_Click, so it stays false whenever the dialog is left by Escape, Cancel
        /// or the forgot link.
        /// </summary>
        public bool Verified { get; private set; }

        /// <summary>"Şifremi unuttum" bağlantısına tıklandığında true.</summary>
        public bool ForgotRequested { get; private set; }

        public WpfCancelPasswordWindow()
        {
            InitializeComponent();
            WpfToolWindowTheme.Prepare(this);
        }

        public WpfCancelPasswordWindow(string hint, bool showForgotLink = true) : this()
        {
            // A null, empty or whitespace hint keeps the default hint text from the layout.
            if (!string.IsNullOrWhiteSpace(hint))
            {
                txtHint.Text = hint;
            }

            if (lnkForgot != null)
            {
                // Collapsed rather than Hidden, so the link takes no space when showForgotLink is
                // false.
                lnkForgot.Visibility = showForgotLink ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            pwdBox.Focus();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                DialogResult = false;
                Close();
                e.Handled = true;
            }
        }

        private void LnkForgot_Click(object sender, MouseButtonEventArgs e)
        {
            // Set before closing, because DialogResult alone is false here just as for a plain
            // cancel.
            ForgotRequested = true;
            DialogResult = false;
            Close();
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(pwdBox.Password))
            {
                ThemedMessageBox.Show(this, "Şifre giriniz.", "Doğrulama", MessageBoxButton.OK, MessageBoxImage.Warning);
                pwdBox.Focus();
                return;
            }

            Verified = RestCancelPassword.MatchesCancelGate(pwdBox.Password);
            if (!Verified)
            {
                ThemedMessageBox.Show(this, "Şifre hatalı.", "Doğrulama", MessageBoxButton.OK, MessageBoxImage.Warning);
                // After a mismatch the box is cleared and the dialog stays open, so the user can
                // try again.
                pwdBox.Clear();
                pwdBox.Focus();
                return;
            }

            DialogResult = true;
            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
