/*
 * Shows a themed modal message. Apply sets caption, message, icon glyph, light or dark colours, an
 * optional copyable value and the button set, and must run before the window is shown so that the
 * primary button's focus hook fires on Loaded. Each button and the Esc key close through
 * CloseWith, which stores Result and sets DialogResult. Result stays None if the window is closed
 * any other way.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MelsaFen.utils;

namespace MelsaFen.Component.GeneralPages
{
    /// <summary>
    /// ThemedMessageBox'ın gösterdiği saydam kabuklu mesaj penceresi: başlık, simge, metin, isteğe
    /// bağlı kopyalanabilir değer ve düğme seti. Seçilen düğme <see cref="Result"/> ile okunur.
    /// </summary>
    public partial class WpfThemedMessageBox : Window
    {
        /// <summary>
        /// Kept for the Esc mapping in Window_PreviewKeyDown.
        /// </summary>
        private MessageBoxButton _buttons = MessageBoxButton.OK;

        public MessageBoxResult Result { get; private set; } = MessageBoxResult.None;

        public WpfThemedMessageBox()
        {
            InitializeComponent();
            WpfToolWindowTheme.PrepareForMessageBox(this);
        }

        public void Apply(string message, string caption, MessageBoxButton button, MessageBoxImage icon,
            bool dark, string copyableLabel, string copyableValue)
        {
            _buttons = button;
            // A null caption becomes empty for both the window title and the header text.
            Title = caption ?? "";
            txtCaption.Text = caption ?? "";
            txtMessage.Text = message ?? "";
            txtIcon.Text = IconGlyph(icon);
            // The icon area collapses when IconGlyph returns an empty string, e.g. for
            // MessageBoxImage.None.
            txtIcon.Visibility = txtIcon.Text.Length > 0 ? Visibility.Visible : Visibility.Collapsed;

            // Hex returns frozen brushes, so each call creates a new read-only brush.
            Brush bg = Hex(dark ? "#1E1E2E" : "#FFFFFF");
            Brush fg = Hex(dark ? "#CDD6F4" : "#1F2937");
            ShellBorder.Background = bg;
            ShellBorder.BorderBrush = Hex(dark ? "#45475A" : "#D1D5DB");
            txtCaption.Foreground = fg;
            txtMessage.Foreground = fg;
            txtCopyLabel.Foreground = fg;

            // The copy panel is only made visible when there is a value; otherwise its visibility
            // is left as the XAML sets it.
            if (!string.IsNullOrEmpty(copyableValue))
            {
                CopyPanel.Visibility = Visibility.Visible;
                txtCopyLabel.Text = copyableLabel ?? "";
                txtCopyValue.Text = copyableValue;
            }

            // Clearing first keeps repeated Apply calls from stacking buttons.
            ButtonPanel.Children.Clear();
            switch (button)
            {
                case MessageBoxButton.OKCancel:
                    AddButton("Tamam", MessageBoxResult.OK, true);
                    AddButton("İptal", MessageBoxResult.Cancel, false);
                    break;
                case MessageBoxButton.YesNo:
                    AddButton("Evet", MessageBoxResult.Yes, true);
                    AddButton("Hayır", MessageBoxResult.No, false);
                    break;
                case MessageBoxButton.YesNoCancel:
                    AddButton("Evet", MessageBoxResult.Yes, true);
                    AddButton("Hayır", MessageBoxResult.No, false);
                    AddButton("İptal", MessageBoxResult.Cancel, false);
                    break;
                // OK and any other MessageBoxButton value get a single Tamam button.
                default:
                    AddButton("Tamam", MessageBoxResult.OK, true);
                    break;
            }
        }

        private void AddButton(string text, MessageBoxResult result, bool primary)
        {
            // IsDefault on the primary button lets Enter trigger it.
            var b = new Button { Content = text, MinWidth = 90, Height = 32, Margin = new Thickness(8, 0, 0, 0), IsDefault = primary };
            if (primary)
            {
                // Theme brushes are used when found, with fixed fallbacks otherwise.
                b.Background = WpfToolWindowTheme.TryGetBrush(this, "ModalAccentBrush", Hex("#0195AE"));
                b.Foreground = WpfToolWindowTheme.TryGetBrush(this, "ModalAccentFgBrush", Brushes.White);
            }
            b.Click += (s, e) => CloseWith(result);
            ButtonPanel.Children.Add(b);
            // Focus is deferred to Loaded because the window is not shown yet while Apply builds
            // the buttons.
            if (primary)
                Loaded += (s, e) => b.Focus();
        }

        private void CloseWith(MessageBoxResult result)
        {
            Result = result;
            // OK and Yes give DialogResult true, Cancel and No give false; setting DialogResult
            // throws InvalidOperationException when the window was not opened with ShowDialog, and
            // then the window is just closed.
            try { DialogResult = result != MessageBoxResult.Cancel && result != MessageBoxResult.No; }
            catch (InvalidOperationException) { Close(); }
        }

        /// <summary>Esc: İptal varsa İptal, Evet/Hayır'da Hayır, yalnız Tamam'da Tamam.</summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Escape)
                return;
            // Marking the key handled stops Esc from reaching other handlers.
            e.Handled = true;
            if (_buttons == MessageBoxButton.OKCancel || _buttons == MessageBoxButton.YesNoCancel)
                CloseWith(MessageBoxResult.Cancel);
            else if (_buttons == MessageBoxButton.YesNo)
                CloseWith(MessageBoxResult.No);
            else
                CloseWith(MessageBoxResult.OK);
        }

        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws InvalidOperationException when the left button is no longer pressed;
            // that case is ignored.
            try { DragMove(); } catch (InvalidOperationException) { }
        }

        private void BtnCopy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Clipboard.SetText(txtCopyValue.Text ?? "");
                // The button text confirms that copying worked.
                btnCopy.Content = "Kopyalandı";
            }
            catch
            {
                // Pano başka bir uygulamada kilitliyse değer kutudan elle seçilebilir.
                txtCopyValue.Focus();
                txtCopyValue.SelectAll();
            }
        }

        private static string IconGlyph(MessageBoxImage icon)
        {
            // Hand, Stop, Exclamation and Asterisk share values with Error, Warning and
            // Information, so they get the same glyphs; None and any other value get no glyph.
            switch (icon)
            {
                case MessageBoxImage.Error: return "⛔";
                case MessageBoxImage.Warning: return "⚠";
                case MessageBoxImage.Question: return "❓";
                case MessageBoxImage.Information: return "ℹ";
                default: return "";
            }
        }

        private static SolidColorBrush Hex(string hex)
        {
            // ColorConverter parses the "#RRGGBB" string; freezing lets the brush be shared
            // without being changed.
            var b = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
            b.Freeze();
            return b;
        }
    }
}
