/*
 * Runs the restaurant bill payment dialog in one of two modes: paying the whole bill, or paying
 * only the order lines the user ticks. Each amount the user adds goes into Payments. After every
 * change, Recalculate rebuilds the payment rows, works out the remaining amount and decides
 * whether Finish is enabled. Switching mode or changing the ticked items clears the collected
 * payments, because the amount due changes with them. On Finish, the dialog sets SelectedItemIds
 * and IsItemBasedPayment for the caller and returns DialogResult true. Cancel clears all outputs
 * and returns false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MelsaFen.utils;
using MelsaFen.utils.Restaurant;

namespace MelsaFen.Component.RestaurantPages
{
    /// <summary>
    /// Restoran hesap kapatma / ödeme.
    /// Tab 1: Hesap tamamı | Tab 2: Ürün bazlı ödeme.
    /// </summary>
    public partial class WpfRestaurantPaymentDialog
    {
        /// <summary>
        /// Every amount is formatted with N2 in tr-TR, which uses a comma for decimals and a dot
        /// for grouping, so 1234.5 shows as "1.234,50". The same culture is tried first when
        /// parsing.
        /// </summary>
        private static readonly CultureInfo TR = CultureInfo.GetCultureInfo("tr-TR");
        /// <summary>
        /// The net total is clamped to zero or more. It is the amount due in full mode, and also in
        /// item mode when every billable line is ticked.
        /// </summary>
        private readonly double _fullNetTotal;
        private readonly string _fullBreakdown;
        /// <summary>
        /// Only non-null, non-cancelled, non-gratis lines are kept, ordered by AddedAt. The list is
        /// fixed once the constructor finishes.
        /// </summary>
        private readonly List<RestOrderItem> _billableItems;
        /// <summary>
        /// Maps each item Id to its checkbox. BuildItemList rebuilds the map, and GetSelectedItems
        /// reads it.
        /// </summary>
        private readonly Dictionary<string, CheckBox> _itemChecks = new Dictionary<string, CheckBox>();
        /// <summary>
        /// False means full-bill mode. Only SetMode changes it.
        /// </summary>
        private bool _itemMode;

        /// <summary>
        /// Cleared on a mode switch, on any selection change in item mode, and on cancel.
        /// </summary>
        public List<PaymentEntry> Payments { get; private set; } = new List<PaymentEntry>();

        /// <summary>Ürün bazlı modda ödenecek satır id'leri; tam hesapta boş.</summary>
        public List<string> SelectedItemIds { get; private set; } = new List<string>();
        /// <summary>
        /// True only when item mode finishes with some, but not all, billable lines ticked.
        /// </summary>
        public bool IsItemBasedPayment { get; private set; }

        public WpfRestaurantPaymentDialog(
            double netTotal,
            string breakdown,
            IList<RestOrderItem> billableItems = null)
        {
            WpfToolWindowTheme.MergePresetDictionariesBeforeInitializeComponent(this);
            InitializeComponent();
            // Any exception from theme preparation is swallowed, so the dialog still opens.
            try { WpfToolWindowTheme.Prepare(this, true); } catch { }

            _fullNetTotal = Math.Max(0, netTotal);
            _fullBreakdown = breakdown ?? "";
            _billableItems = (billableItems ?? new List<RestOrderItem>())
                .Where(i => i != null && !i.Cancelled && !i.IsGratis)
                .OrderBy(i => i.AddedAt)
                .ToList();

            // Item rows are built once the window has loaded. The dialog always starts in
            // full-bill mode with the amount field prefilled and selected, so typing replaces it.
            Loaded += (s, e) =>
            {
                BuildItemList();
                SetMode(itemMode: false);
                txtAmount.SelectAll();
                txtAmount.Focus();
            };
        }

        // ── Tab / mod ───────────────────────────────────────────────────

        private double CurrentDueTotal()
        {
            // In full mode the ticked items are ignored.
            if (!_itemMode)
                return _fullNetTotal;

            var sel = GetSelectedItems();
            if (_billableItems.Count > 0 && sel.Count == _billableItems.Count)
                return _fullNetTotal;

            return Math.Round(sel.Sum(i => i.LineTotal), 2, MidpointRounding.AwayFromZero);
        }

        private List<RestOrderItem> GetSelectedItems()
        {
            // The result keeps AddedAt order. An item with no checkbox yet, as before Loaded,
            // counts as unticked.
            return _billableItems
                .Where(i => _itemChecks.ContainsKey(i.Id) && _itemChecks[i.Id].IsChecked == true)
                .ToList();
        }

        /// <summary>
        /// Collected payments are dropped because the amount due depends on the mode. SyncDueUi
        /// runs before Recalculate so the amount field and the remaining figure both reflect the
        /// new mode.
        /// </summary>
        private void SetMode(bool itemMode)
        {
            _itemMode = itemMode;
            Payments.Clear();

            // The text colour for the active tab comes from the theme when it defines one;
            // otherwise it is computed to contrast with the blue accent.
            var fgOnAccent = TryFindResource("TextOnBrightAccentBrush") as Brush
                ?? WpfToolWindowTheme.ContrastingForegroundForBrush(
                    (Brush)FindResource("AccentBlueBrush"));

            btnTabFull.Background = itemMode
                ? (Brush)FindResource("Surface1Brush")
                : (Brush)FindResource("AccentBlueBrush");
            btnTabFull.Foreground = itemMode
                ? (Brush)FindResource("TextPrimaryBrush")
                : fgOnAccent;
            // The border uses the background brush, so the tab shows no separate outline.
            btnTabFull.BorderBrush = btnTabFull.Background;
            btnTabFull.FontWeight = itemMode ? FontWeights.SemiBold : FontWeights.Bold;

            btnTabItems.Background = itemMode
                ? (Brush)FindResource("AccentBlueBrush")
                : (Brush)FindResource("Surface1Brush");
            btnTabItems.Foreground = itemMode
                ? fgOnAccent
                : (Brush)FindResource("TextPrimaryBrush");
            btnTabItems.BorderBrush = btnTabItems.Background;
            btnTabItems.FontWeight = itemMode ? FontWeights.Bold : FontWeights.SemiBold;

            pnlItemPick.Visibility = itemMode ? Visibility.Visible : Visibility.Collapsed;
            lblTotalCaption.Text = itemMode ? "SEÇİLİ ÜRÜN TOPLAMI" : "HESAP TOPLAMI";
            lblBreakdown.Text = itemMode
                ? "Seçilen ürünler ödenir ve adisyondan düşer. Kalan ürünler masada kalır."
                : _fullBreakdown;
            btnFinish.Content = itemMode ? "✓ Seçilenleri Öde" : "✓ Hesabı Kapat";

            SyncDueUi();
            Recalculate();
        }

        /// <summary>
        /// Overwrites whatever the user typed with the full amount now due.
        /// </summary>
        private void SyncDueUi()
        {
            double due = CurrentDueTotal();
            lblNetTotal.Text = "₺ " + due.ToString("N2", TR);
            txtAmount.Text = due.ToString("N2", TR);
        }

        private void BuildItemList()
        {
            // The panel and the checkbox map are cleared together so they stay in step. New
            // checkboxes start unticked.
            pnlItems.Children.Clear();
            _itemChecks.Clear();

            foreach (RestOrderItem it in _billableItems)
            {
                var row = new Border
                {
                    BorderBrush = (Brush)FindResource("Surface1Brush"),
                    BorderThickness = new Thickness(0, 0, 0, 1),
                    Padding = new Thickness(8, 6, 8, 6)
                };
                var grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var chk = new CheckBox
                {
                    Tag = it.Id,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(0, 0, 8, 0)
                };
                // Ticking and unticking go through the same handler. The select-all button fires
                // it once per checkbox it changes.
                chk.Checked += (s, ev) => OnItemSelectionChanged();
                chk.Unchecked += (s, ev) => OnItemSelectionChanged();
                Grid.SetColumn(chk, 0);
                _itemChecks[it.Id] = chk;
                grid.Children.Add(chk);

                var lblName = new TextBlock
                {
                    Text = $"{it.QuantityDisplay}× {it.Name}",
                    Foreground = (Brush)FindResource("TextPrimaryBrush"),
                    FontSize = 13,
                    FontWeight = FontWeights.SemiBold,
                    VerticalAlignment = VerticalAlignment.Center,
                    TextTrimming = TextTrimming.CharacterEllipsis
                };
                Grid.SetColumn(lblName, 1);
                grid.Children.Add(lblName);

                var lblAmt = new TextBlock
                {
                    Text = "₺ " + it.LineTotal.ToString("N2", TR),
                    Foreground = (Brush)FindResource("AccentGreenBrush"),
                    FontSize = 13,
                    FontWeight = FontWeights.Bold,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(12, 0, 0, 0)
                };
                Grid.SetColumn(lblAmt, 2);
                grid.Children.Add(lblAmt);

                row.Child = grid;
                pnlItems.Children.Add(row);
            }
        }

        private void OnItemSelectionChanged()
        {
            // Selection changes are ignored in full mode. In item mode any change invalidates the
            // payments already entered.
            if (!_itemMode) return;
            Payments.Clear();
            SyncDueUi();
            Recalculate();
        }

        private void btnTabFull_Click(object sender, RoutedEventArgs e)
        {
            SetMode(itemMode: false);
        }

        private void btnTabItems_Click(object sender, RoutedEventArgs e)
        {
            SetMode(itemMode: true);
        }

        private void btnSelectAllItems_Click(object sender, RoutedEventArgs e)
        {
            // If any box is unticked, all are ticked; if all are ticked, all are unticked. With no
            // items, nothing changes.
            bool selectAll = _itemChecks.Values.Any(c => c.IsChecked != true);
            foreach (CheckBox c in _itemChecks.Values)
                c.IsChecked = selectAll;
        }

        // ── Ödeme ekleme ────────────────────────────────────────────────

        private void btnFillRemaining_Click(object sender, RoutedEventArgs e)
        {
            // Fills the field with the remaining amount, already rounded and clamped to zero.
            double rem = ComputeRemaining();
            txtAmount.Text = rem.ToString("N2", TR);
            txtAmount.SelectAll();
            txtAmount.Focus();
        }

        private void btnAddPayment_Click(object sender, RoutedEventArgs e)
        {
            // In item mode a payment cannot be added before at least one line is ticked.
            if (_itemMode && GetSelectedItems().Count == 0)
            {
                ThemedMessageBox.Show(this, "Önce ödenecek ürünleri seçin.", "Ürün Bazlı",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Text that cannot be parsed yields 0, so it is rejected below.
            double amt = ParseTr(txtAmount.Text);
            if (amt <= 0)
            {
                ThemedMessageBox.Show(this, "Tutar 0'dan büyük olmalı.", "Ödeme",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Type is 4 for food card, 1 for card and 0 otherwise. The food-card button is checked
            // first.
            int type = 0;
            if (rbFood != null && rbFood.IsChecked == true) type = 4;
            else if (rbCard != null && rbCard.IsChecked == true) type = 1;

            double rem = ComputeRemaining();
            // Card and food-card amounts may not exceed the remaining amount, allowing a 0.005
            // tolerance; type 0 may exceed it. Example: with 100,00 remaining, a card for 100,01
            // is refused, while a type 0 entry of 150,00 is accepted and later shown as 50,00
            // change.
            if ((type == 1 || type == 4) && amt > rem + 0.005)
            {
                string kind = type == 4 ? "Yemek kartı" : "Kart";
                ThemedMessageBox.Show(this, $"{kind} tutarı kalandan büyük olamaz.\nKalan: ₺ " + rem.ToString("N2", TR),
                    kind, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            Payments.Add(new PaymentEntry { Type = type, Amount = amt });

            // Recalculate runs first so the next remaining amount already includes this payment.
            Recalculate();
            double nextRem = ComputeRemaining();
            // If anything is still due, that amount is prefilled; otherwise focus moves to Finish.
            if (nextRem > 0.005)
            {
                txtAmount.Text = nextRem.ToString("N2", TR);
                txtAmount.SelectAll();
                txtAmount.Focus();
            }
            else
            {
                txtAmount.Text = "0,00";
                btnFinish.Focus();
            }
        }

        private void Recalculate()
        {
            // Every row is rebuilt from Payments on each call, numbered from 1.
            pnlPayments.Children.Clear();
            double sum = 0;
            int n = 1;

            foreach (var p in Payments)
            {
                sum += p.Amount;

                var row = new Border
                {
                    BorderBrush = (Brush)FindResource("Surface1Brush"),
                    BorderThickness = new Thickness(0, 0, 0, 1),
                    Padding = new Thickness(10, 6, 10, 6)
                };
                var grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var num = new TextBlock
                {
                    Text = "#" + n + ".",
                    Foreground = (Brush)FindResource("TextMutedBrush"),
                    FontSize = 12,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(0, 0, 8, 0)
                };
                Grid.SetColumn(num, 0);
                grid.Children.Add(num);

                var lbl = new TextBlock
                {
                    Text = p.Label,
                    Foreground = (Brush)FindResource("TextPrimaryBrush"),
                    FontSize = 13,
                    FontWeight = FontWeights.SemiBold,
                    VerticalAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(lbl, 1);
                grid.Children.Add(lbl);

                var lblAmt = new TextBlock
                {
                    Text = "₺ " + p.Amount.ToString("N2", TR),
                    Foreground = (Brush)FindResource("AccentGreenBrush"),
                    FontSize = 14,
                    FontWeight = FontWeights.Bold,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(8, 0, 8, 0)
                };
                Grid.SetColumn(lblAmt, 2);
                grid.Children.Add(lblAmt);

                var btnDel = new Button
                {
                    Content = "×",
                    Width = 26,
                    Height = 26,
                    Background = (Brush)FindResource("AccentRedBorderMutedBrush"),
                    Foreground = (Brush)FindResource("AccentRedBrush"),
                    BorderBrush = (Brush)FindResource("AccentRedBrush"),
                    Cursor = System.Windows.Input.Cursors.Hand,
                    FontWeight = FontWeights.Bold,
                    Tag = p
                };
                btnDel.Click += (s, e) =>
                {
                    // The entry held in Tag is removed by reference, so only this row goes even
                    // when two payments have the same amount.
                    Payments.Remove((PaymentEntry)btnDel.Tag);
                    Recalculate();
                };
                Grid.SetColumn(btnDel, 3);
                grid.Children.Add(btnDel);

                row.Child = grid;
                pnlPayments.Children.Add(row);
                n++;
            }

            lblEmpty.Visibility = Payments.Count == 0 ? Visibility.Visible : Visibility.Collapsed;

            double total = CurrentDueTotal();
            // Overpayment clamps the remaining amount to zero here; the excess appears as change
            // in the hint.
            double remaining = Math.Round(total - sum, 2, MidpointRounding.AwayFromZero);
            if (remaining < 0)
                remaining = 0;
            lblRemaining.Text = "₺ " + remaining.ToString("N2", TR);

            bool hasItems = !_itemMode || GetSelectedItems().Count > 0;
            bool zero = total <= 0.005;
            // Item mode needs at least one ticked line. A zero amount due can close with no
            // payments; otherwise at most 0.005 may remain and at least one payment must exist.
            bool canFinish = hasItems && (zero || remaining <= 0.005 && Payments.Count > 0);
            btnFinish.IsEnabled = canFinish;

            if (!hasItems && _itemMode)
            {
                lblHint.Text = "Ürün seçin; tutar seçime göre güncellenir.";
                return;
            }

            if (zero)
                lblHint.Text = "Tutar ₺0,00 — ödeme almadan kapatabilirsiniz.";
            else if (canFinish)
            {
                // Change is what was paid minus what is due, e.g. 120,00 paid on 95,50 gives
                // 24,50.
                double change = Math.Round(sum - total, 2, MidpointRounding.AwayFromZero);
                if (_itemMode)
                {
                    int sel = GetSelectedItems().Count;
                    // Counts the unticked billable lines that stay on the table.
                    int left = _billableItems.Count - sel;
                    lblHint.Text = left > 0
                        ? string.Format(TR, "{0} ürün ödenecek · {1} ürün masada kalacak.", sel, left)
                        : "Tüm ürünler seçili — adisyon kapanacak.";
                    if (change > 0.005)
                        lblHint.Text += " Para üstü: ₺ " + change.ToString("N2", TR);
                }
                else
                {
                    lblHint.Text = change > 0.005
                        ? "Para üstü: ₺ " + change.ToString("N2", TR)
                        : "Tamam — kapatmaya hazır.";
                }
            }
            else
                lblHint.Text = "Kalan tutar var, ödeme eklemeye devam edin.";
        }

        /// <summary>
        /// Uses the same rounding and clamping as Recalculate, but without touching the UI. The add
        /// and fill handlers call it.
        /// </summary>
        private double ComputeRemaining()
        {
            double sum = Payments.Sum(p => p.Amount);
            double rem = Math.Round(CurrentDueTotal() - sum, 2, MidpointRounding.AwayFromZero);
            return rem < 0 ? 0 : rem;
        }

        /// <summary>
        /// Strips spaces and the lira sign, then tries tr-TR, where "1.234,50" gives 1234.5.
        /// Negative results are clamped to 0, and blank or unparsable text gives 0.
        /// </summary>
        private static double ParseTr(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return 0;
            s = s.Replace(" ", "").Replace("₺", "").Trim();
            if (double.TryParse(s, NumberStyles.Any, TR, out double v))
                return Math.Max(0, v);
            // As a fallback, commas are turned into dots and the text is parsed with the invariant
            // culture.
            if (double.TryParse(s.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out v))
                return Math.Max(0, v);
            return 0;
        }

        private void btnFinish_Click(object sender, RoutedEventArgs e)
        {
            if (_itemMode)
            {
                var sel = GetSelectedItems();
                if (sel.Count == 0)
                {
                    ThemedMessageBox.Show(this, "En az bir ürün seçin.", "Ürün Bazlı",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // Ticking every line counts as paying the whole bill, not as an item-based
                // payment.
                IsItemBasedPayment = sel.Count < _billableItems.Count;
                SelectedItemIds = sel.Select(i => i.Id).ToList();
                if (!IsItemBasedPayment)
                    SelectedItemIds = _billableItems.Select(i => i.Id).ToList();
            }
            else
            {
                IsItemBasedPayment = false;
                // Full mode reports every billable Id as paid.
                SelectedItemIds = _billableItems.Select(i => i.Id).ToList();
            }

            // A zero bill closed without payments still hands the caller one zero-amount type 0
            // entry.
            if (Payments.Count == 0 && CurrentDueTotal() <= 0.005)
                Payments.Add(new PaymentEntry { Type = 0, Amount = 0 });

            DialogResult = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Outputs are reset so a cancelled dialog reports no payments and no items.
            Payments.Clear();
            SelectedItemIds.Clear();
            IsItemBasedPayment = false;
            DialogResult = false;
            Close();
        }
    }
}
