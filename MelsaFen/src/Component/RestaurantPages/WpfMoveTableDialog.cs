/*
 * Shows a dialog that lets the user choose where an open order goes: moved to a free table, or
 * merged into another table's open order. The constructor loads active areas, active tables and
 * each table's open order once. On load, and on every mode change, RenderTargets rebuilds the
 * button list from that cached data. A button click records the selection. The OK handler checks
 * it and publishes ChosenAction and the Target properties for the caller to read after the dialog
 * closes.
 */
#pragma warning disable CS0169, CS8618, CS8602, CS0649
// WpfMoveTableDialog.cs — masa taşı/birleştir dialogu (WPF, dark/light).
//
// Üstte 2 mod: "Taşı" (boş masaya al) ve "Birleştir" (dolu masayla birleştir).
// Aşağıda tüm masalar (aktif alanlar) listesi — dolu olanlar "Birleştir" modunda
// seçilsin, "Taşı" modunda taşınamaz (boşlar gri görünür).
//
// ChosenAction = "MOVE" | "MERGE" | "" (iptal); TargetTableId / TargetOrderId doldurulur.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MelsaFen.Business;
using MelsaFen.utils;
using MelsaFen.utils.Restaurant;

namespace MelsaFen.Component.RestaurantPages
{
    /// <summary>Masa taşı/birleştir dialogu — WPF / temaya uyumlu.</summary>
    public partial class WpfMoveTableDialog : Window
    {
        private readonly RestOrder _sourceOrder;
        private readonly RestArea _sourceArea;
        private readonly RestTable _sourceTable;

        private List<RestArea> _areas = new List<RestArea>();
        private List<RestTable> _tables = new List<RestTable>();
        /// <summary>
        /// Maps a table Id to its open order; only tables with an open order get an entry, so
        /// ContainsKey is the occupied test used everywhere below.
        /// </summary>
        private readonly Dictionary<int, RestOrder> _openByTable = new Dictionary<int, RestOrder>();
        /// <summary>
        /// Selection for move mode; _selectedOrderId below is the selection for merge mode, and
        /// rb_Checked clears both.
        /// </summary>
        private int? _selectedTableId;
        private string _selectedOrderId;
        /// <summary>
        /// Stays false until the data is loaded, so any Checked event raised while the window is
        /// still being built does nothing.
        /// </summary>
        private bool _ready;

        /// <summary>"MOVE" | "MERGE" | "" (iptal).</summary>
        public string ChosenAction { get; private set; } = "";
        /// <summary>
        /// Set by a target button click in either mode; the caller should read it only when
        /// ChosenAction is not empty.
        /// </summary>
        public int TargetTableId { get; private set; }
        public int TargetAreaId { get; private set; }
        public string TargetOrderId { get; private set; } = "";

        public WpfMoveTableDialog(RestOrder sourceOrder, RestArea sourceArea, RestTable sourceTable)
        {
            _sourceOrder = sourceOrder;
            _sourceArea = sourceArea;
            _sourceTable = sourceTable;

            // Preset dictionaries are merged before InitializeComponent so that XAML resource
            // lookups can resolve against them.
            WpfToolWindowTheme.MergePresetDictionariesBeforeInitializeComponent(this);
            InitializeComponent();
            // Theming errors are ignored so the dialog still opens unstyled.
            try { WpfToolWindowTheme.Prepare(this, true); } catch { }

            try
            {
                // Only active areas are shown, in SortOrder order; tables from inactive areas
                // never get a header and so are never listed.
                _areas = RestaurantDataHelper.GetAreas().Where(a => a.Active).OrderBy(a => a.SortOrder).ToList();
                var allTables = RestaurantDataHelper.GetTables();
                _tables = allTables.Where(t => t.Active).ToList();
                // TÜM masaları göster: dolu olanlar "Birleştir" modunda seçilebilir, "Taşı" modunda taşınamaz
                foreach (var t in _tables)
                {
                    // A failed lookup for one table leaves it without an entry, so it is shown as
                    // free rather than aborting the whole load.
                    try
                    {
                        var oo = RestaurantDataHelper.GetOpenOrderForTable(t.Id);
                        if (oo != null) _openByTable[t.Id] = oo;
                    }
                    catch { }
                }
            }
            catch (Exception ex)
            {
                // Any failure of the area or table load leaves both lists empty, and the dialog
                // opens with no targets.
                Logger.Error("WpfMoveTableDialog.ctor", ex.Message);
                _areas = new List<RestArea>();
                _tables = new List<RestTable>();
            }

            _ready = true;
            // Rendering waits for Loaded so that the named controls and theme brushes are
            // available.
            Loaded += (s, e) =>
            {
                if (lblSource != null)
                    lblSource.Text = "Kaynak: " + (_sourceArea != null ? _sourceArea.Name + " / " : "") + (_sourceTable != null ? _sourceTable.Name : "?")
                                   + "   (Adisyon: " + (_sourceOrder != null ? _sourceOrder.Id : "") + ")";
                RenderTargets();
            };
        }

        /// <summary>
        /// Returns the themed resource for key, or fallback when the theme does not define it.
        /// </summary>
        private Brush BrushOf(string key, Brush fallback) => WpfToolWindowTheme.TryGetBrush(this, key, fallback);
        private Brush TextBrush() => BrushOf("TextPrimaryBrush", WpfToolWindowTheme.ContrastingForeground(Colors.White));
        private Brush MutedBrush() => BrushOf("TextMutedBrush", Brushes.Gray);

        private void rb_Checked(object sender, RoutedEventArgs e)
        {
            if (!_ready) return;
            // Switching mode drops the old selection, because a table Id chosen for move has no
            // meaning as a merge target and vice versa.
            _selectedTableId = null;
            _selectedOrderId = null;
            UpdateSelLabel();
            RenderTargets();
        }

        private void RenderTargets()
        {
            // Rebuilds the panel from the cached lists on each call; it does not query the data
            // layer again.
            if (!_ready || pnlTargets == null || _areas == null || _tables == null) return;
            pnlTargets.Children.Clear();
            bool merging = rbMerge != null && rbMerge.IsChecked == true;

            foreach (var area in _areas)
            {
                if (area == null) continue;

                var header = new TextBlock
                {
                    Text = area.Name ?? "",
                    Foreground = MutedBrush(),
                    FontSize = 11,
                    FontWeight = FontWeights.Bold,
                    Margin = new Thickness(4, 8, 4, 4),
                };
                pnlTargets.Children.Add(header);

                // Tables are matched to their area by AreaId and sorted by name within it.
                var tablesInArea = _tables.Where(t => t != null && t.AreaId == area.Id).OrderBy(t => t.Name).ToList();
                foreach (var rt in tablesInArea)
                {
                    bool hasOrder = _openByTable.ContainsKey(rt.Id);
                    bool isSource = _sourceTable != null && rt.Id == _sourceTable.Id;
                    bool canUse;
                    string info;

                    if (merging)
                    {
                        // Merge needs another table that has an open order; the source table is
                        // excluded even though it is occupied.
                        canUse = hasOrder && !isSource;
                        info = hasOrder
                            ? "Açık adisyon: " + _openByTable[rt.Id].Id + "  •  ₺" + _openByTable[rt.Id].ComputeNetTotal().ToString("N2", CultureInfo.GetCultureInfo("tr-TR"))
                            : "(boş — birleştirilemez)";
                    }
                    else
                    {
                        // Move needs a table with no open order that is not the source table.
                        canUse = !hasOrder && !isSource;
                        info = hasOrder ? "(dolu — taşınamaz)" : isSource ? "(zaten bu masadasınız)" : "Boş — taşımaya uygun";
                    }

                    // Usable buttons get the raised surface colour; disabled ones blend into the
                    // background.
                    Brush bg = BrushOf(canUse ? "Surface1Brush" : "SurfaceBgBrush", Brushes.LightGray);

                    var btn = new Button
                    {
                        Tag = merging ? (hasOrder ? (object)_openByTable[rt.Id].Id : null) : (object)rt.Id,
                        Cursor = canUse ? Cursors.Hand : Cursors.No,
                        Margin = new Thickness(0, 0, 0, 4),
                        IsEnabled = canUse,
                        Background = bg,
                        Foreground = TextBrush(),
                        BorderBrush = BrushOf(canUse ? "AccentBlueBrush" : "SurfaceBgBrush", Brushes.SteelBlue),
                        BorderThickness = new Thickness(canUse ? 1 : 0),
                        HorizontalContentAlignment = HorizontalAlignment.Stretch,
                        Padding = new Thickness(10, 8, 10, 8),
                    };

                    var content = new StackPanel { Orientation = Orientation.Vertical };
                    content.Children.Add(new TextBlock { Text = (rt.Name ?? "?") + "  (" + rt.Capacity + " kişilik)", FontSize = 13, FontWeight = FontWeights.SemiBold, Foreground = TextBrush() });
                    content.Children.Add(new TextBlock
                    {
                        Text = info,
                        FontSize = 11,
                        Foreground = BrushOf(canUse ? "AccentGreenBrush" : "TextMutedBrush", Brushes.Gray),
                    });
                    btn.Content = content;

                    // Copies the Ids into locals so each button's click handler keeps its own
                    // table and area.
                    int tid = rt.Id, aid = rt.AreaId;
                    btn.Click += (s, ev) =>
                    {
                        // merging is the mode at render time; a mode change re-renders, so stale
                        // buttons never outlive their mode.
                        if (merging) _selectedOrderId = btn.Tag as string;
                        else _selectedTableId = tid;
                        TargetAreaId = aid;
                        TargetTableId = tid;
                        UpdateSelLabel();
                    };
                    pnlTargets.Children.Add(btn);
                }
            }
        }

        private void UpdateSelLabel()
        {
            if (lblSelTarget == null) return;
            bool merging = rbMerge != null && rbMerge.IsChecked == true;
            // The label follows the mode currently checked, so a selection made in the other mode
            // is not shown.
            if (merging && !string.IsNullOrEmpty(_selectedOrderId))
                lblSelTarget.Text = "Hedef adisyon: " + _selectedOrderId;
            else if (!merging && _selectedTableId != null)
                lblSelTarget.Text = "Hedef masa: " + _selectedTableId.Value;
            else
                lblSelTarget.Text = "Hedef seçin →";
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Without a source order Id there is nothing to move or merge, so this check runs
            // before the target checks.
            if (_sourceOrder == null || string.IsNullOrWhiteSpace(_sourceOrder.Id))
            {
                ThemedMessageBox.Show(this, "Kaynak adisyon bulunamadı.", "Masa", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            if (rbMerge != null && rbMerge.IsChecked == true)
            {
                if (string.IsNullOrEmpty(_selectedOrderId))
                {
                    ThemedMessageBox.Show(this, "Birleştirilecek hedef adisyonu seçin.", "Masa", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                // TargetTableId and TargetAreaId were already set by the same click that set
                // _selectedOrderId.
                ChosenAction = "MERGE";
                TargetOrderId = _selectedOrderId;
            }
            else
            {
                if (_selectedTableId == null)
                {
                    ThemedMessageBox.Show(this, "Hedef boş masayı seçin.", "Masa", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                // A move publishes no order Id; TargetOrderId stays at its previous value and
                // TargetTableId identifies the destination.
                ChosenAction = "MOVE";
            }

            // Setting DialogResult to true makes ShowDialog return true to the caller.
            DialogResult = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Resets the action so that a cancel always reads as empty, even if a selection was
            // made.
            ChosenAction = "";
            DialogResult = false;
            Close();
        }
    }
}
