/*
 * A modal window that converts an amount entered in a chosen foreign currency into Turkish lira
 * and compares it with a fixed lira total. On Loaded it shows the total, builds one radio chip per
 * currency, fetches rates through ExchangeRateHelper and runs RecalculateAll. Chip changes, text
 * edits and the refresh button each call RecalculateAll again, which updates the rate, equivalent,
 * balance and change labels. Apply checks the rate and amount again, fills the Result properties
 * and closes with DialogResult true; Cancel closes with false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MelsaFen.Business;
using MelsaFen.utils;
using MelsaFen.utils.Restaurant;

namespace MelsaFen.Component.RestaurantPages
{
    public partial class WpfCurrencyDialog : Window
    {
        /// <summary>
        /// Clamped to zero or more in the constructor and never changed afterwards; the balance
        /// check and the Apply cap both compare against it.
        /// </summary>
        private readonly double _totalTry;
        /// <summary>
        /// USD is the starting value, so its chip is pre-checked; after that only a chip's Checked
        /// handler changes it.
        /// </summary>
        private string _selectedCurrency = "USD";

        /// <summary>
        /// Chips are created in this order, and only these codes get a chip.
        /// </summary>
        private static readonly string[] DefaultCurrencies = new[] { "USD", "EUR", "GBP", "CHF", "SAR", "AED" };
        /// <summary>
        /// Lookup ignores case; a code with no entry gets no symbol on its chip and shows its bare
        /// code in lblForeignSymbol.
        /// </summary>
        private static readonly Dictionary<string, string> Symbols = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "USD", "$" }, { "EUR", "€" }, { "GBP", "£" }, { "CHF", "Fr" }, { "RUB", "₽" },
            { "SAR", "﷼" }, { "AED", "د.إ" }, { "QAR", "﷼" },
        };

        /// <summary>
        /// These three are set only in btnApply_Click just before a true DialogResult, so until
        /// then they keep 0, "TRY" and 0.
        /// </summary>
        public double ResultTryAmount { get; private set; }
        public string ResultCurrency { get; private set; } = "TRY";
        public double ResultForeignAmount { get; private set; }

        public WpfCurrencyDialog(double totalTry)
        {
            // Runs before InitializeComponent; any theming exception is swallowed, so the dialog
            // still opens.
            try { WpfToolWindowTheme.MergePresetDictionariesBeforeInitializeComponent(this); } catch { }
            InitializeComponent();
            try { WpfToolWindowTheme.Prepare(this, true); } catch { }
            _totalTry = Math.Max(0, totalTry);
            // Setup waits for Loaded so the named controls exist; InitAsync catches and logs its
            // own exceptions.
            Loaded += async (s, e) => await InitAsync();
        }

        private async Task InitAsync()
        {
            try
            {
                // With tr-TR formatting, 1234.5 is shown as "₺ 1.234,50".
                lblTotalTry.Text = "₺ " + _totalTry.ToString("N2", CultureInfo.GetCultureInfo("tr-TR"));
                BuildCurrencyChips();
                // A forced refresh is not requested, so the helper may decide whether the existing
                // rates are enough; the refresh button passes true.
                await RefreshRatesAsync(force: false);
                RecalculateAll();
            }
            catch (Exception ex) { Logger.Error("WpfCurrencyDialog.Init", ex.Message); }
        }

        private void BuildCurrencyChips()
        {
            CurrencyChips.Children.Clear();
            foreach (var code in DefaultCurrencies)
            {
                // GroupName makes the chips mutually exclusive, and Tag holds the bare code that
                // the Checked handler reads back.
                var chip = new RadioButton
                {
                    Content = code + " " + (Symbols.ContainsKey(code) ? Symbols[code] : ""),
                    Style = (Style)FindResource("CurrencyChip"),
                    GroupName = "Currency",
                    Tag = code,
                    IsChecked = string.Equals(code, _selectedCurrency, StringComparison.OrdinalIgnoreCase)
                };
                chip.Checked += (s, e) =>
                {
                    if (s is RadioButton rb && rb.Tag is string c) { _selectedCurrency = c; UpdateForeignSymbolAndLabel(); RecalculateAll(); }
                };
                CurrencyChips.Children.Add(chip);
            }
            // IsChecked is set before the Checked handler is attached, so the first selection
            // fires no event and the labels are set here instead.
            UpdateForeignSymbolAndLabel();
        }

        private void UpdateForeignSymbolAndLabel()
        {
            lblForeignSymbol.Text = Symbols.ContainsKey(_selectedCurrency) ? Symbols[_selectedCurrency] : _selectedCurrency;
            lblForeignInputLabel.Text = "MÜŞTERİ NE KADAR " + _selectedCurrency + " VERİYOR?";
        }

        private async Task RefreshRatesAsync(bool force)
        {
            try
            {
                lblRateSource.Text = "Kurlar yükleniyor…";
                // The button is disabled to prevent overlapping fetches; the finally block
                // re-enables it on every path.
                btnRefresh.IsEnabled = false;
                // ConfigureAwait(true) keeps the continuation on the UI thread, because the labels
                // are updated afterwards.
                bool ok = await ExchangeRateHelper.EnsureFreshAsync(force).ConfigureAwait(true);
                if (ok)
                {
                    string src = ExchangeRateHelper.LastSource;
                    DateTime ft = ExchangeRateHelper.LastFetch;
                    lblRateSource.Text = "Kaynak: " + src + " · " + ft.ToString("dd.MM.yyyy HH:mm");
                }
                else
                {
                    lblRateSource.Text = "Kurlar alınamadı. İnternet bağlantısını kontrol edin.";
                }
            }
            catch (Exception ex)
            {
                Logger.Error("WpfCurrencyDialog.RefreshRates", ex.Message);
                lblRateSource.Text = "Kur hatası: " + ex.Message;
            }
            finally { btnRefresh.IsEnabled = true; }
        }

        private void RecalculateAll()
        {
            try
            {
                double rate;
                // A missing rate and a rate of zero or less are both treated as having no rate.
                bool hasRate = ExchangeRateHelper.TryGet(_selectedCurrency, out rate) && rate > 0;
                var ci = CultureInfo.GetCultureInfo("tr-TR");

                if (hasRate)
                    lblCurrentRate.Text = "1 " + _selectedCurrency + " = ₺ " + rate.ToString("N4", ci);
                else
                    lblCurrentRate.Text = "1 " + _selectedCurrency + " = ₺ — (kur yok)";

                double fa;
                // Commas become dots before an invariant parse, so "12,5" and "12.5" both give
                // 12.5, while "1.234,5" becomes "1.234.5" and fails. An amount of zero or less
                // counts as no amount.
                bool hasAmount = double.TryParse((txtForeignAmount.Text ?? "").Replace(",", ".").Trim(),
                    NumberStyles.Any, CultureInfo.InvariantCulture, out fa) && fa > 0;

                double tryEquiv = 0;
                // For example, 100 USD at a rate of 32.5 gives 3250 lira; if the rate is missing
                // the value stays 0.
                if (hasRate && hasAmount) tryEquiv = fa * rate;

                lblTryEquivalent.Text = "₺ " + tryEquiv.ToString("N2", ci);

                // The Apply button is disabled only when there is no valid amount. With an amount
                // but no rate, tryEquiv stays 0, so the shortfall branch runs.
                if (!hasAmount)
                {
                    lblBalance.Text = "—";
                    lblBalance.Foreground = (System.Windows.Media.Brush)FindResource("TextMutedBrush");
                    lblChangeTry.Text = "₺ 0,00";
                    btnApply.IsEnabled = false;
                    return;
                }

                // With a total of 3000 and tryEquiv of 3250, diff is 250 and is shown as change.
                // With a total of 4000, diff is -750 and is shown as a 750 shortfall.
                double diff = tryEquiv - _totalTry;
                if (diff >= 0)
                {
                    lblBalance.Text = "✓ Yeterli (+₺" + diff.ToString("N2", ci) + ")";
                    lblBalance.Foreground = (System.Windows.Media.Brush)FindResource("AccentGreenBrush");
                    lblChangeTry.Text = "₺ " + diff.ToString("N2", ci);
                    btnApply.IsEnabled = true;
                }
                else
                {
                    lblBalance.Text = "✗ Eksik (–₺" + Math.Abs(diff).ToString("N2", ci) + ")";
                    lblBalance.Foreground = System.Windows.Media.Brushes.OrangeRed;
                    lblChangeTry.Text = "₺ 0,00";
                    // Apply stays enabled on a shortfall; btnApply_Click then records the smaller
                    // lira amount.
                    btnApply.IsEnabled = true;
                }
            }
            catch (Exception ex) { Logger.Error("WpfCurrencyDialog.Recalculate", ex.Message); }
        }

        /// <summary>
        /// Recalculates on every keystroke, so the labels follow the input live.
        /// </summary>
        private void txtForeignAmount_TextChanged(object sender, TextChangedEventArgs e) => RecalculateAll();

        private async void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            await RefreshRatesAsync(force: true);
            // Recalculates after the forced fetch so the labels use the new rate.
            RecalculateAll();
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                double rate;
                // The rate is checked again because Apply can be enabled when an amount exists but
                // no rate does.
                if (!ExchangeRateHelper.TryGet(_selectedCurrency, out rate) || rate <= 0)
                {
                    ThemedMessageBox.Show(this, _selectedCurrency + " kuru bulunamadı. ↻ Yenile butonuna basıp tekrar deneyin.",
                        "Kur Yok", MessageBoxButton.OK, MessageBoxImage.Warning, true, null, null);
                    return;
                }
                double fa;
                bool ok = double.TryParse((txtForeignAmount.Text ?? "").Replace(",", ".").Trim(),
                    NumberStyles.Any, CultureInfo.InvariantCulture, out fa) && fa > 0;
                if (!ok)
                {
                    ThemedMessageBox.Show(this, "Geçerli bir miktar girin.", "Eksik Giriş",
                        MessageBoxButton.OK, MessageBoxImage.Warning, true, null, null);
                    return;
                }
                double tryEquiv = fa * rate;
                // The lira amount recorded is capped at the total: 3250 against 3000 records 3000,
                // and 2000 against 3000 records 2000.
                ResultTryAmount = Math.Min(tryEquiv, _totalTry);
                ResultTryAmount = tryEquiv >= _totalTry ? _totalTry : tryEquiv;
                ResultCurrency = _selectedCurrency;
                ResultForeignAmount = fa;
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                Logger.Error("WpfCurrencyDialog.Apply", ex.Message);
                ThemedMessageBox.Show(this, "Hata: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error, true, null, null);
            }
        }

        /// <summary>
        /// The Result properties keep their defaults on cancel.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e) { DialogResult = false; Close(); }
    }
}
