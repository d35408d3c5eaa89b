/*
 * Shows a modal WPF picker for one product's modifier options and returns the user's picks. On
 * Loaded it builds one bordered panel per group. A group allowing exactly one choice gets radio
 * buttons and any other group gets checkboxes; the controls are kept in two dictionaries keyed by
 * group id. Every check or uncheck reruns Recalc, which updates the total and locks checkboxes
 * once a group is full. OK checks the minimums, then fills SelectedOptions, TotalExtraPrice and
 * SelectionJson and closes with DialogResult true, so callers should read those only after a true
 * result.
 */
namespace MelsaFen.Component.RestaurantPages
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using MelsaFen.utils;
    using MelsaFen.utils.Restaurant;

    public partial class WpfModifierPickDialog : Window
    {
        private readonly string _productName;
        private readonly double _basePrice;
        private readonly List<RestModifierGroup> _groups;
        /// <summary>
        /// Controls for multi-select groups, keyed by group id; Build rebuilds it, and
        /// CollectSelected, Recalc and ValidateRequired read it back.
        /// </summary>
        private readonly Dictionary<int, List<CheckBox>> _checkboxesByGroup = new Dictionary<int, List<CheckBox>>();
        /// <summary>
        /// Radio buttons for groups whose MaxSelect is exactly 1, keyed the same way.
        /// </summary>
        private readonly Dictionary<int, List<RadioButton>> _radiosByGroup = new Dictionary<int, List<RadioButton>>();

        /// <summary>
        /// The three result properties are set only in btnOk_Click; after a cancel they keep these
        /// empty or zero defaults.
        /// </summary>
        public List<RestModifierOption> SelectedOptions { get; private set; } = new List<RestModifierOption>();
        public string SelectionJson { get; private set; } = "";
        public double TotalExtraPrice { get; private set; } = 0d;

        public WpfModifierPickDialog(string productName, double basePrice, List<RestModifierGroup> groups)
        {
            WpfToolWindowTheme.MergePresetDictionariesBeforeInitializeComponent(this);
            InitializeComponent();
            try
            {
                // A failure while preparing the theme is swallowed, so the dialog still opens.
                WpfToolWindowTheme.Prepare(this, true);
            }
            catch
            {
            }

            _productName = productName ?? "";
            _basePrice = basePrice;
            // A null list becomes empty, which shows no groups and lets OK pass with no selection.
            // Sorting once here fixes the order for layout, collection and validation alike.
            _groups = (groups ?? new List<RestModifierGroup>())
                .OrderBy(g => g.SortOrder)
                .ToList();

            // Build waits for Loaded, so the named controls and theme resources exist when it
            // runs.
            Loaded += (s, e) => Build();
        }

        private void Build()
        {
            lblProductName.Text = _productName;
            lblBasePrice.Text = string.Format(
                CultureInfo.GetCultureInfo("tr-TR"),
                "Temel fiyat: ₺ {0:N2}", _basePrice);

            // Clearing first lets Build run again without duplicate panels or stale dictionary
            // entries; any earlier selections are lost.
            pnlGroups.Children.Clear();
            _checkboxesByGroup.Clear();
            _radiosByGroup.Clear();

            foreach (var g in _groups)
            {
                var groupBorder = new Border
                {
                    Background = new SolidColorBrush(Color.FromRgb(31, 38, 56)),
                    CornerRadius = new CornerRadius(10),
                    Padding = new Thickness(12),
                    Margin = new Thickness(0, 0, 0, 12)
                };
                var sp = new StackPanel();

                // Grup başlığı
                string requiredMark = g.IsRequired ? "  ★ Zorunlu" : "";
                sp.Children.Add(new TextBlock
                {
                    Text = g.Name + requiredMark,
                    FontSize = 15,
                    FontWeight = FontWeights.Bold,
                    Foreground = (Brush)FindResource("TextPrimaryBrush")
                });
                sp.Children.Add(new TextBlock
                {
                    Text = string.Format("En az {0}, en çok {1} seçim", g.MinSelect, g.MaxSelect),
                    FontSize = 11,
                    Foreground = (Brush)FindResource("TextMutedBrush"),
                    Margin = new Thickness(0, 2, 0, 8)
                });

                // Only MaxSelect of exactly 1 gives radios. A MaxSelect of 0 or below gives
                // checkboxes, and Recalc skips such groups, so no upper limit is enforced for
                // them.
                bool isSingle = (g.MaxSelect == 1);
                if (isSingle)
                    _radiosByGroup[g.Id] = new List<RadioButton>();
                else
                    _checkboxesByGroup[g.Id] = new List<CheckBox>();

                // Radio/checkbox grup adı (WPF runtime grup ayırımı için)
                string radioGroupName = "GRP_" + g.Id.ToString();

                // Inactive options get no control and so can never be selected. A null option list
                // leaves only the header, and a group with MinSelect above 0 then always fails
                // validation.
                foreach (var opt in (g.Options ?? new List<RestModifierOption>())
                    .Where(x => x.Active).OrderBy(x => x.SortOrder))
                {
                    var dock = new DockPanel
                    {
                        Margin = new Thickness(2, 4, 2, 4)
                    };

                    string optLabel = opt.Name;
                    // The price text appears only for a positive extra, but zero or negative
                    // extras still count in every sum.
                    string priceLabel = opt.ExtraPrice > 0
                        ? string.Format(CultureInfo.GetCultureInfo("tr-TR"), "+ ₺ {0:N2}", opt.ExtraPrice)
                        : "";

                    if (isSingle)
                    {
                        // Tag carries the option itself, so CollectSelected can map a checked
                        // control back to its data.
                        var rb = new RadioButton
                        {
                            Content = optLabel,
                            Tag = opt,
                            GroupName = radioGroupName,
                            Foreground = (Brush)FindResource("TextPrimaryBrush"),
                            FontSize = 14,
                            VerticalContentAlignment = VerticalAlignment.Center
                        };
                        // Switching radios fires Unchecked on the old one and Checked on the new,
                        // so Recalc runs twice; each run recomputes from scratch.
                        rb.Checked += (s, e) => Recalc();
                        rb.Unchecked += (s, e) => Recalc();
                        _radiosByGroup[g.Id].Add(rb);
                        dock.Children.Add(rb);
                    }
                    else
                    {
                        var cb = new CheckBox
                        {
                            Content = optLabel,
                            Tag = opt,
                            Foreground = (Brush)FindResource("TextPrimaryBrush"),
                            FontSize = 14,
                            VerticalContentAlignment = VerticalAlignment.Center
                        };
                        cb.Checked += (s, e) => { Recalc(); };
                        cb.Unchecked += (s, e) => { Recalc(); };
                        _checkboxesByGroup[g.Id].Add(cb);
                        dock.Children.Add(cb);
                    }

                    var priceText = new TextBlock
                    {
                        Text = priceLabel,
                        Foreground = (Brush)FindResource("AccentGreenBrush"),
                        FontSize = 13,
                        FontWeight = FontWeights.SemiBold,
                        VerticalAlignment = VerticalAlignment.Center,
                        HorizontalAlignment = HorizontalAlignment.Right
                    };
                    DockPanel.SetDock(priceText, Dock.Right);
                    dock.Children.Add(priceText);

                    sp.Children.Add(dock);
                }

                groupBorder.Child = sp;
                pnlGroups.Children.Add(groupBorder);
            }

            // The first run shows the base price as the total before anything is clicked.
            Recalc();
        }

        /// <summary>
        /// Uses the same MaxSelect == 1 test as Build to pick the dictionary, so it looks up the
        /// list Build created. The result is in group order, then option order.
        /// </summary>
        private List<RestModifierOption> CollectSelected()
        {
            var list = new List<RestModifierOption>();
            foreach (var g in _groups)
            {
                if (g.MaxSelect == 1)
                {
                    if (_radiosByGroup.TryGetValue(g.Id, out var radios))
                        foreach (var r in radios)
                            if (r.IsChecked == true && r.Tag is RestModifierOption opt)
                                list.Add(opt);
                }
                else
                {
                    if (_checkboxesByGroup.TryGetValue(g.Id, out var cbs))
                        foreach (var cb in cbs)
                            if (cb.IsChecked == true && cb.Tag is RestModifierOption opt)
                                list.Add(opt);
                }
            }
            return list;
        }

        private void Recalc()
        {
            // Example: a base of 50 with extras 5 and 7.5 shows "₺ 62,50", because tr-TR uses a
            // comma as the decimal separator.
            double extra = CollectSelected().Sum(o => o.ExtraPrice);
            lblTotal.Text = string.Format(
                CultureInfo.GetCultureInfo("tr-TR"),
                "₺ {0:N2}", _basePrice + extra);

            // max dolunca diğerlerini kilitle
            foreach (var g in _groups)
            {
                // Radio groups need no locking, since only one radio in a group can be checked.
                if (g.MaxSelect <= 1) continue;
                if (!_checkboxesByGroup.TryGetValue(g.Id, out var cbs)) continue;
                int checkedCount = cbs.Count(c => c.IsChecked == true);
                // Example with MaxSelect 2: checking a second box disables the rest. Unchecking
                // one drops the count to 1, and the else branch re-enables every box.
                if (checkedCount >= g.MaxSelect)
                {
                    foreach (var cb in cbs)
                        if (cb.IsChecked != true)
                            cb.IsEnabled = false;
                }
                else
                {
                    foreach (var cb in cbs)
                        cb.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Reports the first group in sort order with fewer checks than MinSelect. Only MinSelect
        /// decides here; IsRequired affects just the header star.
        /// </summary>
        private bool ValidateRequired(out string error)
        {
            foreach (var g in _groups)
            {
                if (g.MinSelect <= 0) continue;
                int count;
                if (g.MaxSelect == 1)
                {
                    count = _radiosByGroup.TryGetValue(g.Id, out var radios)
                        ? radios.Count(r => r.IsChecked == true)
                        : 0;
                }
                else
                {
                    count = _checkboxesByGroup.TryGetValue(g.Id, out var cbs)
                        ? cbs.Count(c => c.IsChecked == true)
                        : 0;
                }
                if (count < g.MinSelect)
                {
                    error = string.Format("'{0}' grubunda en az {1} seçim yapmalısınız.", g.Name, g.MinSelect);
                    return false;
                }
            }
            error = null;
            return true;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // On failure the message is shown and the dialog stays open for correction.
            if (!ValidateRequired(out string err))
            {
                ThemedMessageBox.Show(this, err, "Eksik Seçim", MessageBoxButton.OK, MessageBoxImage.Exclamation, true, null, null);
                return;
            }

            // Selections are recollected from the controls rather than taken from the total label.
            SelectedOptions = CollectSelected();
            TotalExtraPrice = SelectedOptions.Sum(o => o.ExtraPrice);

            // Short keys keep the JSON compact: g is the group id, o the option id, n the name and
            // p the extra price. Example: [{"g":3,"o":12,"n":"x","p":5.0}].
            var payload = SelectedOptions.Select(o => new
            {
                g = o.GroupId,
                o = o.Id,
                n = o.Name,
                p = o.ExtraPrice
            }).ToList();
            SelectionJson = JsonConvert.SerializeObject(payload, Formatting.None);

            // Setting DialogResult closes a window opened with ShowDialog and makes that call
            // return true.
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // The result properties keep their defaults, and ShowDialog returns false.
            DialogResult = false;
        }
    }
}
