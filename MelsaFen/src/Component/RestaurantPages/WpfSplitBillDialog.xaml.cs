/*
 * Lets the user tick non-cancelled order items and choose an empty table to move them to. The
 * constructor filters and sorts the items; on Loaded, BuildItems makes one checkbox row per item,
 * kept in _checks by item Id, and BuildEmptyTables lists active tables in active areas that have
 * no open order, leaving out the source table. Ticking a box or clicking a table refreshes the
 * summary through UpdateSelectionInfo. Split requires at least one but not every item and a chosen
 * table, then copies the choice into the public properties and closes with DialogResult true.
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
    public partial class WpfSplitBillDialog : Window
    {
        private static readonly CultureInfo TR = CultureInfo.GetCultureInfo("tr-TR");
        private readonly List<RestOrderItem> _items;
        private readonly int _sourceTableId;
        /// <summary>
        /// Keyed by item Id; if two items share an Id, the later row's checkbox replaces the
        /// earlier one here and both items read that checkbox's state.
        /// </summary>
        private readonly Dictionary<string, CheckBox> _checks = new Dictionary<string, CheckBox>();
        /// <summary>
        /// Null means no target is chosen; _selectedAreaId and _selectedLabel are only read while
        /// this has a value.
        /// </summary>
        private int? _selectedTableId;
        private int _selectedAreaId;

        public List<string> SelectedItemIds { get; private set; } = new List<string>();
        public int TargetAreaId { get; private set; }
        public int TargetTableId { get; private set; }
        public string TargetTableLabel { get; private set; } = "";
        private string _selectedLabel = "";

        public WpfSplitBillDialog(List<RestOrderItem> items, int sourceTableId)
        {
            WpfToolWindowTheme.MergePresetDictionariesBeforeInitializeComponent(this);
            InitializeComponent();
            try
            {
                WpfToolWindowTheme.Prepare(this, true);
            }
            catch
            {
            }

            _sourceTableId = sourceTableId;
            // A null list becomes empty. This filtered, AddedAt-ordered list is what the split
            // compares its selection count against, and it sets the order of rows and of
            // SelectedItemIds.
            _items = (items ?? new List<RestOrderItem>())
                .Where(i => !i.Cancelled)
                .OrderBy(i => i.AddedAt)
                .ToList();

            Loaded += (s, e) =>
            {
                BuildItems();
                BuildEmptyTables();
            };
        }

        /// <summary>
        /// Every themed brush in the dialog goes through this helper, each call supplying its own
        /// hard-coded fallback brush.
        /// </summary>
        private Brush BrushOf(string key, Brush fallback) =>
            WpfToolWindowTheme.TryGetBrush(this, key, fallback);

        private Brush TextBrush() => BrushOf("TextPrimaryBrush",
            WpfToolWindowTheme.ContrastingForeground(Colors.White));

        private void BuildItems()
        {
            pnlItems.Children.Clear();
            _checks.Clear();

            foreach (var item in _items)
            {
                // Gratis items are dimmed to 0.55 opacity but can still be ticked and moved.
                var border = new Border
                {
                    BorderBrush = BrushOf("Surface1Brush", Brushes.Gray),
                    BorderThickness = new Thickness(0, 0, 0, 1),
                    Padding = new Thickness(8, 6, 8, 6),
                    Opacity = item.IsGratis ? 0.55 : 1.0
                };

                var grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var chk = new CheckBox
                {
                    Tag = item.Id,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(0, 0, 8, 0)
                };
                // Both tick and untick refresh the count, amount and target summary.
                chk.Checked += (s, ev) => UpdateSelectionInfo();
                chk.Unchecked += (s, ev) => UpdateSelectionInfo();
                Grid.SetColumn(chk, 0);
                _checks[item.Id] = chk;
                grid.Children.Add(chk);

                var tName = new TextBlock
                {
                    Text = item.QuantityDisplay + "× " + item.Name,
                    Foreground = TextBrush(),
                    FontSize = 13,
                    FontWeight = FontWeights.SemiBold,
                    VerticalAlignment = VerticalAlignment.Center,
                    TextTrimming = TextTrimming.CharacterEllipsis
                };
                Grid.SetColumn(tName, 1);
                grid.Children.Add(tName);

                // Gratis items show "İKRAM" instead of an amount and are left out of the selected
                // total.
                var tTotal = new TextBlock
                {
                    Text = item.IsGratis ? "İKRAM" : "₺ " + item.LineTotal.ToString("N2", TR),
                    Foreground = BrushOf(item.IsGratis ? "TextMutedBrush" : "AccentGreenBrush",
                        Brushes.DarkGreen),
                    FontSize = 13,
                    FontWeight = FontWeights.Bold,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(12, 0, 0, 0)
                };
                Grid.SetColumn(tTotal, 2);
                grid.Children.Add(tTotal);

                border.Child = grid;
                pnlItems.Children.Add(border);
            }

            // Called after the rows are built so the summary starts at "0 kalem" and ₺ 0,00.
            UpdateSelectionInfo();
        }

        private void BuildEmptyTables()
        {
            pnlTables.Children.Clear();
            // The previous buttons are gone after the clear, so any earlier target choice is
            // dropped too.
            _selectedTableId = null;

            var areas = RestaurantDataHelper.GetAreas()
                .Where(a => a.Active).OrderBy(a => a.SortOrder).ToList();
            var allTables = RestaurantDataHelper.GetTables()
                .Where(t => t.Active).ToList();

            int shownCount = 0;
            foreach (var area in areas)
            {
                // Tables whose AreaId matches no active area are never listed, because tables are
                // only gathered per active area.
                var areaTables = allTables
                    .Where(t => t.AreaId == area.Id && t.Id != _sourceTableId)
                    .OrderBy(t => t.Name)
                    .ToList();

                var empty = new List<RestTable>();
                foreach (var tbl in areaTables)
                {
                    // A table whose open-order lookup throws is left out instead of aborting the
                    // whole list.
                    try
                    {
                        if (RestaurantDataHelper.GetOpenOrderForTable(tbl.Id) == null)
                            empty.Add(tbl);
                    }
                    catch
                    {
                    }
                }

                // Areas with no empty table get no heading.
                if (empty.Count == 0) continue;

                pnlTables.Children.Add(new TextBlock
                {
                    Text = area.Name,
                    Foreground = BrushOf("TextMutedBrush", Brushes.Gray),
                    FontSize = 11,
                    FontWeight = FontWeights.Bold,
                    Margin = new Thickness(4, 8, 4, 4)
                });

                foreach (var tbl in empty)
                {
                    shownCount++;
                    var emptyBg = BrushOf("Surface1Brush", Brushes.LightGray);

                    var btn = new Button
                    {
                        Cursor = System.Windows.Input.Cursors.Hand,
                        Margin = new Thickness(0, 0, 0, 4),
                        Background = emptyBg,
                        Foreground = TextBrush(),
                        BorderBrush = BrushOf("AccentBlueBrush", Brushes.SteelBlue),
                        BorderThickness = new Thickness(1),
                        HorizontalContentAlignment = HorizontalAlignment.Stretch,
                        Padding = new Thickness(10, 8, 10, 8),
                        Tag = tbl
                    };

                    var inner = new StackPanel();
                    inner.Children.Add(new TextBlock
                    {
                        Text = tbl.Name + $"  ({tbl.Capacity} kişilik)",
                        FontSize = 13,
                        FontWeight = FontWeights.SemiBold,
                        Foreground = TextBrush()
                    });
                    inner.Children.Add(new TextBlock
                    {
                        Text = "Boş — bölmeye uygun",
                        FontSize = 11,
                        Foreground = BrushOf("AccentGreenBrush", Brushes.DarkGreen)
                    });
                    btn.Content = inner;

                    // Copied into locals so each button's click handler keeps its own table's
                    // values.
                    int tid = tbl.Id;
                    int aid = tbl.AreaId;
                    // Example: area "Bahçe" and table "5" give the label "Bahçe / 5", shown in the
                    // summary and returned as TargetTableLabel.
                    string label = area.Name + " / " + tbl.Name;

                    btn.Click += (s, e) =>
                    {
                        _selectedTableId = tid;
                        _selectedAreaId = aid;
                        _selectedLabel = label;
                        HighlightSelectedTable(tid);
                        UpdateSelectionInfo();
                    };
                    pnlTables.Children.Add(btn);
                }
            }

            lblNoEmpty.Visibility = shownCount == 0 ? Visibility.Visible : Visibility.Collapsed;
            if (shownCount == 0)
                lblNoEmpty.Text = "Boş masa yok. Önce başka bir masayı boşaltın veya yeni masa ekleyin.";

            UpdateSelectionInfo();
        }

        /// <summary>
        /// Area headings are TextBlocks, not Buttons, and are skipped; buttons are matched through
        /// the RestTable in their Tag. The selected one gets a 2-pixel border and the accent
        /// background, the rest go back to the default look.
        /// </summary>
        private void HighlightSelectedTable(int tableId)
        {
            foreach (var child in pnlTables.Children)
            {
                if (!(child is Button b)) continue;
                var tbl = b.Tag as RestTable;
                bool selected = tbl != null && tbl.Id == tableId;
                b.BorderThickness = new Thickness(selected ? 2 : 1);
                b.Background = BrushOf(selected ? "AccentBlueBrush" : "Surface1Brush",
                    selected ? Brushes.SteelBlue : Brushes.LightGray);
                b.Foreground = selected
                    ? BrushOf("TextOnBrightAccentBrush",
                        WpfToolWindowTheme.ContrastingForegroundForBrush(b.Background))
                    : TextBrush();

                // The inner TextBlocks had Foreground set directly when created, so they do not
                // inherit the button's new Foreground and must be updated one by one.
                if (b.Content is StackPanel inner)
                {
                    foreach (var ic in inner.Children)
                    {
                        if (ic is TextBlock tb) tb.Foreground = b.Foreground;
                    }
                }
            }
        }

        private void UpdateSelectionInfo()
        {
            // Example: ticking 2× Çay at 30,00 and a gratis 1× Kek gives "2 kalem" and ₺ 30,00,
            // since gratis lines count as items but add nothing to the amount.
            var selected = _items.Where(i => _checks.ContainsKey(i.Id) && _checks[i.Id].IsChecked == true).ToList();
            double total = selected.Where(i => !i.IsGratis).Sum(i => i.LineTotal);

            lblSelCount.Text = selected.Count + " kalem";
            lblSelAmount.Text = "₺ " + total.ToString("N2", TR);
            lblSelTarget.Text = _selectedTableId.HasValue
                ? "Hedef: " + _selectedLabel
                : "Hedef masa seçin →";
        }

        private void btnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            // True when any box is unticked: one unticked box makes the button tick all, and only
            // when every box is ticked does it untick all.
            bool allChecked = _checks.Values.Any(c => c.IsChecked != true);
            foreach (var c in _checks.Values)
                c.IsChecked = allChecked;
        }

        private void btnSplit_Click(object sender, RoutedEventArgs e)
        {
            var selectedIds = _items
                .Where(i => _checks.ContainsKey(i.Id) && _checks[i.Id].IsChecked == true)
                .Select(i => i.Id)
                .ToList();

            if (selectedIds.Count == 0)
            {
                ThemedMessageBox.Show(this, "En az bir kalem seçin.", "Hesap Böl",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Matching the full item count means every listed item would move, which is refused so
            // the source bill keeps at least one item.
            if (selectedIds.Count == _items.Count)
            {
                ThemedMessageBox.Show(this,
                    "Tüm kalemleri aktaramazsınız (asıl adisyon boş kalır).\nSeçimi azaltın.",
                    "Hesap Böl", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // The target is checked last, so the item-count warnings are shown first.
            if (_selectedTableId == null)
            {
                ThemedMessageBox.Show(this, "Boş bir hedef masa seçin.",
                    "Hesap Böl", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The public properties are only assigned here; after Cancel or closing the window
            // they keep their defaults of an empty list, 0 and "".
            SelectedItemIds = selectedIds;
            TargetTableId = _selectedTableId.Value;
            TargetAreaId = _selectedAreaId;
            TargetTableLabel = _selectedLabel;
            DialogResult = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
