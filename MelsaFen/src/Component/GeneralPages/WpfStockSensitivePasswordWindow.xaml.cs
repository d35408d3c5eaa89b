/*
 * Shows a modal password prompt for stock-sensitive actions. OK checks the entry with
 * StockAdminPassword.Matches. A match closes the dialog with DialogResult true and sets Verified,
 * which the caller reads afterwards. A mismatch shows a warning, clears the box and keeps the
 * dialog open. Escape and Cancel close with DialogResult false.
 */
using System.Windows;
using System.Windows.Input;
using MelsaFen.utils;

namespace MelsaFen.Component.GeneralPages
{
    public partial class WpfStockSensitivePasswordWindow : Window
    {
        /// <summary>Doğrulama başarılıysa true.</summary>
        public bool Verified { get; private set; }

        public WpfStockSensitivePasswordWindow()
        {
            InitializeComponent();
            WpfToolWindowTheme.Prepare(this);
        }

        public WpfStockSensitivePasswordWindow(string hint) : this()
        {
            // A null, empty or whitespace hint keeps the default text.
            if (!string.IsNullOrWhiteSpace(hint))
            {
                txtHint.Text = hint;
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

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // The password is passed as entered, empty or not. Verified is set from the result
            // whichever way it comes out.
            Verified = StockAdminPassword.Matches(pwdBox.Password);
            if (!Verified)
            {
                MessageBox.Show(this, "Şifre hatalı.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                pwdBox.Password = "";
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
