/*
 * A brand picker made of a text box and a popup list: typing is debounced for 160 ms and then
 * searched through DBOperations, and a row picked from the list becomes the selected brand id and
 * name. Programmatic writes to the text box are wrapped in the _suppress flag, so
 * TxtBrand_TextChanged treats only user edits as edits. User edits clear the picked id when the
 * text stops matching the picked name and restart the search timer. Configure sets the mode that
 * every other method reads: in "all" mode the id -1 is a pseudo brand shown as the first row. The
 * key -2 marks a "no results" row that can never be picked.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using MelsaFen.Data;

namespace MelsaFen.Component.StockPages
{
    public partial class WpfBrandSearchField : UserControl
    {
        private readonly DBOperations _dbo = new DBOperations();
        /// <summary>
        /// Restarted on every user edit, so a search runs only once typing has paused for 160 ms.
        /// </summary>
        private readonly DispatcherTimer _debounce;
        /// <summary>
        /// True only while this control writes txtBrand.Text itself. This keeps TextChanged from
        /// dropping the selection or starting a search.
        /// </summary>
        private bool _suppress;
        /// <summary>
        /// Row limit passed to SearchBrands. Configure keeps it in the range 1 to 120.
        /// </summary>
        private int _take = 60;
        private string _headerTitle;
        private bool _includeAllOption;
        /// <summary>
        /// The watermark is real text in the box, not an overlay. That is why every reader of
        /// txtBrand.Text compares against it.
        /// </summary>
        private string _watermark = "Marka yazın…";
        /// <summary>Tüm listede seçili marka ID</summary>
        private int? _selectedId;
        /// <summary>Listeden seçilen tam marka adı (NAME)</summary>
        private string _selectedName = "";

        /// <summary>
        /// Raised only by ApplyPick, so SetSelectedBrandId and ClearSelection change the selection
        /// silently.
        /// </summary>
        public event System.EventHandler SelectionChanged;

        public WpfBrandSearchField()
        {
            InitializeComponent();
            _debounce = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(160) };
            _debounce.Tick += (s, e) =>
            {
                // Stopping inside Tick makes the timer fire once per pause instead of repeating.
                _debounce.Stop();
                RunSearch(txtBrand.Text, true);
            };
            Loaded += (_, __) =>
            {
                // A selection made before the control loads is left in place instead of being
                // covered by the watermark.
                if (!_selectedId.HasValue && string.IsNullOrEmpty(_selectedName))
                    ShowWatermarkIfEmpty();
            };
        }

        /// <param name="headerTitle">Başlık; <paramref name="includeAllOption"/> true ise listede ilk satır ve varsayılan seçim (ör. "Tüm Markalar").</param>
        public void Configure(string headerTitle = null, bool includeAllOption = false, int take = 60, string searchWatermark = null)
        {
            _headerTitle = headerTitle;
            _includeAllOption = includeAllOption;
            // For example, a take of 0 becomes 60, 200 becomes 120, and 30 stays 30.
            _take = take < 1 ? 60 : Math.Min(take, 120);
            // A blank watermark argument keeps the current one.
            if (!string.IsNullOrWhiteSpace(searchWatermark))
                _watermark = searchWatermark.Trim();

            if (_includeAllOption)
            {
                // All mode starts with the pseudo brand -1 already selected. Its name is written
                // under _suppress so TextChanged does not clear it again.
                _selectedId = -1;
                _selectedName = _headerTitle ?? "Tümü";
                _suppress = true;
                try { txtBrand.Text = _selectedName; }
                finally { _suppress = false; }
            }
            else
            {
                ShowWatermarkIfEmpty();
            }
        }

        /// <summary>
        /// Null means nothing is picked, or the text was edited away from the pick; -1 means the
        /// all option.
        /// </summary>
        public int? SelectedBrandId => _selectedId;

        /// <summary>Boş = marka seçilmedi.</summary>
        public string SelectedBrandName
        {
            get
            {
                var t = (txtBrand.Text ?? "").Trim();
                // Returns empty when the box shows the watermark, the header title or nothing.
                if (t == _watermark || t == (_headerTitle ?? "") || t.Length == 0)
                    return "";
                // When the text matches the picked name ignoring case, the stored name is returned
                // with its own casing. For example, a pick of "Bosch" with the text "bosch "
                // returns "Bosch"; any other text is returned as typed.
                if (!string.IsNullOrEmpty(_selectedName) && _selectedName != _watermark &&
                    string.Equals(t, _selectedName.Trim(), StringComparison.OrdinalIgnoreCase))
                    return _selectedName;
                return t;
            }
        }

        public void SetSelectedBrandId(int brandId)
        {
            // The id -1 is accepted only in all mode; otherwise it falls into the non-positive
            // branch below and clears the selection.
            if (brandId == -1 && _includeAllOption)
            {
                _selectedId = -1;
                _selectedName = _headerTitle ?? "Tümü";
                _suppress = true;
                try { txtBrand.Text = _selectedName; }
                finally { _suppress = false; }
                popResults.IsOpen = false;
                return;
            }

            if (brandId <= 0)
            {
                ClearSelection();
                return;
            }

            MelsaFen.Data.utils.BRANDDIMENSION br = null;
            // Lookup errors are swallowed and the id is still kept. A missing row shows as "#"
            // plus the id, so 42 becomes "#42".
            try { br = _dbo.GetBrandById(brandId); }
            catch { }
            _selectedId = brandId;
            _selectedName = br != null ? (br.NAME ?? "") : "#" + brandId;
            _suppress = true;
            try { txtBrand.Text = _selectedName; }
            finally { _suppress = false; }
            popResults.IsOpen = false;
        }

        public void ClearSelection()
        {
            // Clearing returns to the all option in all mode and to no selection otherwise.
            _selectedId = _includeAllOption ? (int?)-1 : null;
            _selectedName = _includeAllOption ? (_headerTitle ?? "Tümü") : "";

            _suppress = true;
            try
            {
                txtBrand.Text = _includeAllOption ? _selectedName : "";
                if (!_includeAllOption)
                    ShowWatermarkIfEmpty();
            }
            finally { _suppress = false; }
            popResults.IsOpen = false;
        }

        /// <summary>
        /// Does nothing in all mode, or when the box already holds real text. The muted brush is
        /// used only if the resource resolves; otherwise the current brush stays.
        /// </summary>
        private void ShowWatermarkIfEmpty()
        {
            if (_includeAllOption)
                return;
            if (!string.IsNullOrWhiteSpace(txtBrand.Text) && txtBrand.Text != _watermark)
                return;
            _suppress = true;
            try
            {
                txtBrand.Text = _watermark;
                txtBrand.Foreground = TryFindResource("TextMutedBrush") as System.Windows.Media.Brush
                                       ?? txtBrand.Foreground;
            }
            finally { _suppress = false; }
        }

        private void ClearWatermarkForTyping()
        {
            // Only the exact watermark text is removed, so a real entry stays and is highlighted
            // by the SelectAll that follows.
            if (txtBrand.Text == _watermark)
            {
                _suppress = true;
                try
                {
                    txtBrand.Text = "";
                    var fg = TryFindResource("TextPrimaryBrush") as System.Windows.Media.Brush;
                    if (fg != null) txtBrand.Foreground = fg;
                }
                finally { _suppress = false; }
            }
        }

        private void TxtBrand_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            ClearWatermarkForTyping();
            txtBrand.SelectAll();
        }

        private void TxtBrand_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Writes made by the control itself must not clear the selection or trigger a search.
            if (_suppress) return;
            // Any picked id, including the "all brands" id -1, is dropped when the text no longer
            // matches the picked name.
            if (_selectedId.HasValue)
            {
                if (!string.Equals((txtBrand.Text ?? "").Trim(), _selectedName, StringComparison.OrdinalIgnoreCase))
                {
                    _selectedId = null;
                    _selectedName = "";
                }
            }

            // Stop followed by Start restarts the full interval, so each keystroke pushes the
            // search back.
            _debounce.Stop();
            _debounce.Start();
        }

        private void TxtBrand_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down)
            {
                // Searches at once when the popup is closed, so the list is filled before focus
                // moves into it.
                if (!popResults.IsOpen)
                    RunSearch(txtBrand.Text, true);
                if (lstResults.Items.Count > 0)
                {
                    lstResults.Focus();
                    lstResults.SelectedIndex = 0;
                    // The container can be missing if the list has not generated it yet; in that
                    // case only the list itself gets focus.
                    if (lstResults.ItemContainerGenerator.ContainerFromIndex(0) is ListBoxItem lbi)
                        lbi.Focus();
                }

                e.Handled = true;
                return;
            }

            if (e.Key == Key.Return)
            {
                // Cancels any pending debounced search, so it cannot reopen or refill the list
                // after this key.
                _debounce.Stop();
                // Enter picks the highlighted row only while the popup is open; otherwise it runs
                // the search immediately.
                if (popResults.IsOpen && lstResults.SelectedItem is WpfKeyValueComboItem p && p.Key != -2)
                {
                    ApplyPick(p);
                    e.Handled = true;
                    return;
                }

                RunSearch(txtBrand.Text, true);
                e.Handled = true;
            }

            if (e.Key == Key.Escape && popResults.IsOpen)
            {
                popResults.IsOpen = false;
                e.Handled = true;
            }
        }

        private void LstResults_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The click may land on an item that is not yet selected, so the item is read from
            // the clicked element's DataContext.
            var item = (e.OriginalSource as FrameworkElement)?.DataContext as WpfKeyValueComboItem;
            // Falls back to walking up the visual tree to the enclosing ListBoxItem when the
            // clicked element does not carry an item as its DataContext.
            if (item == null)
            {
                var d = e.OriginalSource as DependencyObject;
                while (d != null && !(d is System.Windows.Controls.ListBoxItem))
                    d = System.Windows.Media.VisualTreeHelper.GetParent(d);
                if (d is System.Windows.Controls.ListBoxItem lbi)
                    item = lbi.DataContext as WpfKeyValueComboItem;
            }

            // Clicks on the "no results" row fall through without picking anything.
            if (item != null && item.Key != -2)
            {
                ApplyPick(item);
                e.Handled = true;
            }
        }

        private void LstResults_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && lstResults.SelectedItem is WpfKeyValueComboItem item && item.Key != -2)
            {
                ApplyPick(item);
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Escape)
            {
                popResults.IsOpen = false;
                // Focus goes back to the text box, so typing can continue after the popup closes.
                txtBrand.Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Order matters: the id and name are set before the suppressed text write, so the text
        /// already matches the stored name when handlers run.
        /// </summary>
        private void ApplyPick(WpfKeyValueComboItem item)
        {
            if (item == null || item.Key == -2) return;
            _selectedId = item.Key;
            _selectedName = item.Value ?? "";
            _suppress = true;
            try
            {
                txtBrand.Text = _selectedName;
                // Restores the normal text colour in case the muted watermark brush is still
                // applied.
                var fg = TryFindResource("TextPrimaryBrush") as System.Windows.Media.Brush;
                if (fg != null) txtBrand.Foreground = fg;
            }
            finally { _suppress = false; }
            popResults.IsOpen = false;
            txtBrand.CaretIndex = txtBrand.Text.Length;

            try
            {
                // Exceptions thrown by subscribers are swallowed, so the pick has already been
                // applied and the popup stays closed.
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            }
            catch
            {
                /* ignore */
            }
        }

        /// <summary>Kaydetmeden önce: serbest yazı reddedilir; yalnız listeden seçilen <see cref="SelectedBrandName"/> ile eşleşir.</summary>
        public bool TryGetValidatedBrandId(out int brandId, out string errorMessage)
        {
            // Outcomes: -1 and true for the all option; 0 and true for an empty box; otherwise
            // true only when a positive id is picked and the text still matches its name ignoring
            // case.
            brandId = 0;
            errorMessage = null;
            var t = (txtBrand.Text ?? "").Trim();
            if (t == _watermark)
                t = "";

            if (_includeAllOption)
            {
                // In all mode, the -1 selection, the header text or an empty box all count as the
                // all option.
                if (_selectedId == -1 || t == (_headerTitle ?? "Tümü") || t.Length == 0)
                {
                    brandId = -1;
                    return true;
                }
            }

            // Outside all mode, an empty box is valid and means no brand, reported as id 0.
            if (t.Length == 0)
            {
                brandId = 0;
                return true;
            }

            // Free text with no list pick reaches this point with a null id and is rejected.
            if (!_selectedId.HasValue || _selectedId.Value <= 0)
            {
                errorMessage = "Lütfen listeden bir marka seçiniz. Yazılan marka adı kayıtlı değil veya seçilmedi.";
                return false;
            }

            var expected = (_selectedName ?? "").Trim();
            if (!string.Equals(t, expected, StringComparison.OrdinalIgnoreCase))
            {
                errorMessage =
                    "Marka adı listeden seçilenle uyuşmuyor.\nLütfen arayıp listeden seçin; serbest yazılan marka kaydedilmez.";
                return false;
            }

            brandId = _selectedId.Value;
            return true;
        }

        private void RunSearch(string query, bool showPopup)
        {
            var raw = (query ?? "").Trim();
            // The watermark and the header title are placeholders, so they are searched as an
            // empty query.
            if (raw == _watermark || raw == (_headerTitle ?? ""))
                raw = "";

            // An empty query shows only the all row in all mode, and closes and empties the list
            // otherwise.
            if (raw.Length == 0)
            {
                if (_includeAllOption)
                {
                    lstResults.ItemsSource = new List<WpfKeyValueComboItem>
                    {
                        new WpfKeyValueComboItem { Key = -1, Value = _headerTitle ?? "Tümü" }
                    };
                    if (showPopup) popResults.IsOpen = true;
                }
                else
                {
                    popResults.IsOpen = false;
                    lstResults.ItemsSource = null;
                }

                return;
            }

            List<MelsaFen.Data.utils.BRANDDIMENSION> brands;
            try
            {
                // A null result and a failed query both become an empty list, so a failure looks
                // like no matches.
                brands = _dbo.SearchBrands(raw, _take, null, false) ?? new List<MelsaFen.Data.utils.BRANDDIMENSION>();
            }
            catch
            {
                brands = new List<MelsaFen.Data.utils.BRANDDIMENSION>();
            }

            var combo = new List<WpfKeyValueComboItem>();
            // The all row always comes first, ahead of the search results.
            if (_includeAllOption)
                combo.Add(new WpfKeyValueComboItem { Key = -1, Value = _headerTitle ?? "Tümü" });

            foreach (var b in brands)
                combo.Add(new WpfKeyValueComboItem { Key = b.BRANDID, Value = b.NAME ?? "" });

            // The placeholder row is added only when the search returned no brands, beyond the
            // optional all row.
            if (combo.Count == (_includeAllOption ? 1 : 0))
                combo.Add(new WpfKeyValueComboItem { Key = -2, Value = "Sonuç yok" });

            lstResults.ItemsSource = combo;
            if (showPopup) popResults.IsOpen = true;
        }
    }
}
