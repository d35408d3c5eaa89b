/*
 * Runs a WPF dialog that builds up a cash total from fixed-value buttons and a typed custom
 * amount, and exposes the result through TotalAmount and IsSaved once it closes. Every addition
 * goes through IncreaseTotal, which also remembers that addition so a single undo can take it
 * back. Keyboard shortcuts route to the same click handlers: Enter saves, Esc cancels, F1 adds the
 * typed amount and Ctrl+Z undoes. Saving first adds any valid amount still left in the text box,
 * so a typed value counts even if F1 was never pressed. ShowDialogFromWinForms lets WinForms code
 * own the window and show it modally.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ThemedMB = MelsaFen.utils.ThemedMessageBox;
using System.Windows.Forms.Integration;
using System.Windows.Interop;
using System.Windows.Media.Animation;

namespace MelsaFen.Component.SalesPages
{
    public partial class WpfAddCashWindow : Window
    {
        public double TotalAmount { get; private set; } = 0.0;
        public bool IsSaved { get; private set; } = false;
        /// <summary>
        /// Holds only the most recent addition, and undo resets it to zero, so undo works one step
        /// deep. Example: add 50 then 20 for a total of 70; Ctrl+Z gives 50, and a second Ctrl+Z
        /// leaves 50.
        /// </summary>
        private double _lastAmount = 0.0;

        public WpfAddCashWindow()
        {
            InitializeComponent();
            MelsaFen.utils.WpfToolWindowTheme.Prepare(this, true);
            this.Loaded += (_, __) =>
            {
                MelsaFen.utils.WpfWindowPlacementHelper.FitToWorkArea(this);
                txtCustomAmount.Focus();
            };
            ElementHost.EnableModelessKeyboardInterop(this);   // ← Esc hook etkin
        }

        // WinForms bind - Normalde WinForms sınıflarımızda ShowDialog() metodu WPF ile farklı şekillerde implemente edilmiştir. Bu blokta WPF ve WinForms birlikte kullanılmaktadır. 
        public static bool? ShowDialogFromWinForms(System.Windows.Forms.IWin32Window winFormsOwner, out WpfAddCashWindow window)
        {
            Program.EnsureWpfApplicationForHybridHost();
            window = new WpfAddCashWindow();
            // The owner is set through the native WinForms handle so the dialog stays above that
            // form and can center on it; without a usable handle it centers on the screen instead.
            if (winFormsOwner != null && winFormsOwner.Handle != IntPtr.Zero)
            {
                var hb = new System.Windows.Interop.WindowInteropHelper(window);
                hb.Owner = winFormsOwner.Handle;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            // Returns true only when btnSave_Click sets DialogResult; Cancel and Esc close without
            // setting it, so the caller gets false.
            return window.ShowDialog();
        }

        // WinForms bind - Normalde WinForms sınıflarımızda Form_KeyDown metodu WPF ile farklı şekillerde implemente edilmiştir. Bu blokta WPF ve WinForms birlikte kullanılmaktadır. 
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // The handlers ignore sender and event args, so passing null lets each shortcut
                // share its button's logic.
                btnSave_Click(null, null);
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                btnCancel_Click(null, null);
                e.Handled = true;
            }
            else if (e.Key == Key.F1)
            {
                btnAddCustom_Click(null, null);
                e.Handled = true;
            }
            else if (e.Key == Key.Z && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                btnUndo_Click(null, null);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Performs no validation, so callers must pass parsed, positive amounts. The total is
        /// shown with two decimals: 12.5 displays as 12.50, with the separator taken from the
        /// current culture.
        /// </summary>
        private void IncreaseTotal(double amount)
        {
            TotalAmount += amount;
            _lastAmount = amount;
            txtTotalAmount.Text = TotalAmount.ToString("0.00");
            txtCustomAmount.Focus();
        }

        /// <summary>
        /// Returns false for blank, unparsable or non-positive text and leaves that text in place.
        /// On success it clears the box, so a later save cannot add the same value a second time.
        /// </summary>
        private bool TryApplyPendingCustomAmount()
        {
            if (string.IsNullOrWhiteSpace(txtCustomAmount.Text))
                return false;

            if (!MelsaFen.utils.Formatter.TryParseCashInput(txtCustomAmount.Text, out var amount) || amount <= 0)
                return false;

            IncreaseTotal(amount);
            txtCustomAmount.Clear();
            return true;
        }

        private void AmountBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button btn))
                return;

            // Captions are parsed with the invariant culture, so they must use a dot as the
            // separator. A caption that does not parse is ignored without a message.
            if (double.TryParse(btn.Content.ToString(), System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture, out double amount))
            {
                IncreaseTotal(amount);
            }
        }

        private void btnAddCustom_Click(object sender, RoutedEventArgs e)
        {
            if (!TryApplyPendingCustomAmount())
            {
                // The warning appears only when text was present and rejected; pressing F1 on an
                // empty box just returns focus to it.
                if (!string.IsNullOrWhiteSpace(txtCustomAmount.Text))
                {
                    ThemedMB.Show(this, "Geçersiz tutar!", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }

            txtCustomAmount.Focus();
        }

        private void btnUndo_Click(object sender, RoutedEventArgs e)
        {
            TotalAmount -= _lastAmount;
            // Clamps the total at zero, so undo can never produce a negative amount.
            if (TotalAmount < 0) TotalAmount = 0;
            _lastAmount = 0;
            txtTotalAmount.Text = TotalAmount.ToString("0.00");
            txtCustomAmount.Focus();
        }

        private void txtCustomAmount_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            char c = e.Text[0];
            // Blocks any typed character that is not a digit, dot or comma. Only the first
            // character of the composition is checked.
            if (!char.IsDigit(c) && c != '.' && c != ',')
                e.Handled = true;

            // Allows a single separator, counting dot and comma together: after "12," another ","
            // or "." is refused.
            if ((c == '.' || c == ',') && (txtCustomAmount.Text.Contains(".") || txtCustomAmount.Text.Contains(",")))
                e.Handled = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            IsSaved = false;
            Close();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // The result is ignored, so an invalid pending amount is dropped silently and the save
            // goes ahead with the existing total if that total is positive.
            TryApplyPendingCustomAmount();

            if (TotalAmount > 0)
            {
                IsSaved = true;
                this.DialogResult = true;
                Close();
            }
            else
            {
                // A total of zero keeps the dialog open, IsSaved stays false and focus returns to
                // the amount box.
                ThemedMB.Show(this, "Miktar girilmemiş! Lütfen eklemek istediğiniz para miktarını giriniz.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                txtCustomAmount.Focus();
            }
        }
    }
}
