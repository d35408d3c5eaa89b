/*
 * Runs a modal WPF dialog that takes a basket discount either as an amount or as a percentage, and
 * returns the trimmed raw text of both fields through DiscountAmountText and PercentDiscountText
 * for the caller to parse. Typing in one field clears the other, and saving is refused when both
 * fields or neither field is filled. Cancel and Esc leave both results empty, so a caller can
 * treat two empty strings as no discount. No number parsing happens here; only the key filter
 * limits which characters can be typed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ThemedMB = MelsaFen.utils.ThemedMessageBox;
using System.Windows.Forms.Integration;
using System.Windows.Interop;
using System.Windows.Media.Animation;

namespace MelsaFen.Component.SalesPages
{
    public partial class WpfDiscountWindow : Window
    {
        // Result
        public string DiscountAmountText { get; private set; } = "";
        /// <summary>
        /// After a successful save, exactly one of these two strings is non-empty.
        /// </summary>
        public string PercentDiscountText { get; private set; } = "";

        public WpfDiscountWindow()
        {
            InitializeComponent();
            MelsaFen.utils.WpfToolWindowTheme.Prepare(this, true);
            this.Loaded += (_, __) => MelsaFen.utils.WpfWindowPlacementHelper.FitToWorkArea(this);
            _ = txtDiscount.Focus();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return) { btnSave_Click(null, null); e.Handled = true; }
            else if (e.Key == Key.Escape) { btnCancel_Click(null, null); e.Handled = true; }
        }

        // Alanlardan biri doldurulunca diğerini temizle
        private void txtDiscount_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Clearing the other box raises that box's TextChanged, but the handler there sees its
            // own field empty and does nothing, so the two handlers do not loop.
            if (!string.IsNullOrEmpty(txtDiscount.Text) && !string.IsNullOrEmpty(txtPercentDiscount.Text))
                txtPercentDiscount.Clear();
        }

        private void txtPercentDiscount_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtPercentDiscount.Text) && !string.IsNullOrEmpty(txtDiscount.Text))
                txtDiscount.Clear();
        }

        // (Ortak numerik kontrol)
        private void CurrencyTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            char c = e.Text[0];
            if (!char.IsDigit(c) && c != '.' && c != ',')
                e.Handled = true;

            var tb = sender as TextBox;
            // If the sender is not a TextBox, tb is null, the separator check is false and only
            // the character filter applies. A box holding "5." refuses a further "," or ".".
            if ((c == '.' || c == ',') && (tb?.Text.Contains(".") == true || tb?.Text.Contains(",") == true))
                e.Handled = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Resetting both results ensures a cancel never returns a partly entered value.
            DiscountAmountText = "";
            PercentDiscountText = "";
            Close();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Doğrulama
            if (!string.IsNullOrWhiteSpace(txtDiscount.Text) && !string.IsNullOrWhiteSpace(txtPercentDiscount.Text))
            {
                // Normally unreachable because each TextChanged handler clears the other box, but
                // the check keeps the one-field rule enforced on save.
                ThemedMB.Show(this, "Hatalı Giriş! Lütfen alanlardan sadece birini doldurun.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                txtDiscount.Focus();
                return;
            }
            if (string.IsNullOrWhiteSpace(txtDiscount.Text) && string.IsNullOrWhiteSpace(txtPercentDiscount.Text))
            {
                ThemedMB.Show(this, "İndirim girilmemiş! Lütfen sepetin indirimini giriniz.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                txtDiscount.Focus();
                return;
            }

            // Sonucu dön
            DiscountAmountText = txtDiscount.Text.Trim();
            PercentDiscountText = txtPercentDiscount.Text.Trim();
            // DialogResult is not set, so ShowDialog returns false on both save and cancel; the
            // caller must read the two text properties instead.
            Close();
        }
    }
}
