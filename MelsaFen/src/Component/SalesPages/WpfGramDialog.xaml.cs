/*
 * Shows a gram entry dialog that takes a weight either typed by hand or read from an open scale,
 * and returns it in GramValue as a string of digits. On Loaded, the scale panel is filled once and
 * then refreshed every 200 ms by a DispatcherTimer. Each refresh asks ScaleWeightBridge whether a
 * port is open and what it currently reads. Every way out of the dialog (save, scale button,
 * cancel or close) sets DialogResult and closes. Closing always stops and detaches the timer.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using MelsaFen.utils;

namespace MelsaFen.Component.SalesPages
{
    /// <summary>
    /// Gramaj girişi — WpfToolWindowTheme ile.
    /// </summary>
    public partial class WpfGramDialog : Window
    {
        /// <summary>
        /// Created in Loaded and cleared by StopLiveTimer, so it is null before the window is
        /// loaded and after it closes.
        /// </summary>
        private DispatcherTimer _liveTimer;
        /// <summary>
        /// Holds the trimmed typed text or a whole number of grams on success, and the empty string
        /// after cancel.
        /// </summary>
        public string GramValue { get; private set; } = "";

        public WpfGramDialog()
        {
            InitializeComponent();
            WpfToolWindowTheme.Prepare(this, true);
            // Hooked before Loaded, so the timer cannot outlive the window even if it was never
            // started.
            Closed += (_, __) => StopLiveTimer();
            Loaded += (_, __) =>
            {
                WpfWindowPlacementHelper.FitToWorkArea(this, 0.94, 0.92);
                // Filled once right away, so the hint and reading show at once instead of after
                // the first 200 ms tick.
                RefreshScaleUi();
                _liveTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(200) };
                _liveTimer.Tick += LiveTimer_Tick;
                _liveTimer.Start();
                txtGram.Focus();
            };
        }

        private void StopLiveTimer()
        {
            // The null check makes repeated calls, or a call before Loaded ran, do nothing.
            if (_liveTimer == null) return;
            _liveTimer.Stop();
            _liveTimer.Tick -= LiveTimer_Tick;
            _liveTimer = null;
        }

        private void LiveTimer_Tick(object sender, EventArgs e)
        {
            RefreshScaleUi();
        }

        private void RefreshScaleUi()
        {
            if (ScaleWeightBridge.IsScaleOpen)
            {
                // Hides or shows the scale button on every tick, so plugging in or closing the
                // scale port while the dialog is open changes the layout live.
                lblScaleHint.Text =
                    "Terazi: " + ScaleWeightBridge.ActivePortName +
                    " — Bu port yalnızca tartı içindir. Barkod okuyucuyu bu porta takmayın; USB klavye (HID) " +
                    "veya başka COM kullanın.";
                btnFromScale.Visibility = Visibility.Visible;

                decimal g;
                // Zero or negative readings count as no reading. For example, 1234.4 g shows as
                // "1234 g (1,234 kg)" with the Turkish decimal comma.
                if (ScaleWeightBridge.TryGetReadingGrams(out g) && g > 0)
                    lblLiveReading.Text = string.Format(CultureInfo.GetCultureInfo("tr-TR"), "{0:0} g ({1:0.###} kg)", g, g / 1000m);
                else
                    lblLiveReading.Text = "— Tartı bekleniyor —";
            }
            else
            {
                lblScaleHint.Text =
                    "Terazi bağlı değil. Gramajı aşağıdan manuel girin veya satış ekranından terazi COM portunu " +
                    "seçin (Port Seçiniz listesi). Barkod okuyucu ile terazi portu aynı olmamalıdır.";
                lblLiveReading.Text = "";
                btnFromScale.Visibility = Visibility.Collapsed;
            }
        }

        private void BtnFromScale_Click(object sender, RoutedEventArgs e)
        {
            decimal g;
            // Reads the scale again instead of trusting the label text, which may be up to 200 ms
            // old.
            if (!ScaleWeightBridge.TryGetReadingGrams(out g) || g <= 0)
            {
                lblLiveReading.Text = "Geçerli tartı yok. Ürünü teraziye koyun.";
                return;
            }
            // Rounds half away from zero, so 12.5 g becomes 13 and 0.4 g becomes 0, which the next
            // check turns down.
            var rounded = (long)Math.Round(g, MidpointRounding.AwayFromZero);
            if (rounded <= 0)
            {
                lblLiveReading.Text = "Ağırlık çok küçük.";
                return;
            }
            GramValue = rounded.ToString(CultureInfo.InvariantCulture);
            DialogResult = true;
            Close();
        }

        private void TxtGram_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Drops the whole input event if any character is not a digit, so one bad character in
            // a multi-character composition blocks all of it.
            foreach (var ch in e.Text)
                if (!char.IsDigit(ch)) { e.Handled = true; return; }
        }

        private void TxtGram_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return) BtnSave_Click(sender, e);
            else if (e.Key == Key.Escape) BtnCancel_Click(sender, e);
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Only emptiness is checked here; whatever digits remain after trimming become
            // GramValue.
            if (!string.IsNullOrWhiteSpace(txtGram.Text))
            {
                GramValue = txtGram.Text.Trim();
                DialogResult = true;
                Close();
                return;
            }
            // Falls back to IndianRed when the theme has no AccentRedBrush resource.
            txtGram.BorderBrush = TryFindResource("AccentRedBrush") as Brush ?? Brushes.IndianRed;
            txtGram.Focus();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            GramValue = "";
            DialogResult = false;
            Close();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            BtnCancel_Click(sender, e);
        }
    }
}
