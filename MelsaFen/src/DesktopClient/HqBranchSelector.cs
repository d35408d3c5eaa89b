/*
 * Ties a WPF combo box, its host element, an optional branch grid column and an optional add
 * button to HqBranchCatalog. When the catalog is inactive, Attach hides these and clears the
 * window override. Otherwise the combo lists a "general" entry with a null id first, then each
 * catalog branch. Every user selection pushes the chosen branch to ApplyWindowOverride, shows the
 * branch column only in the general view, and runs the change callback. Reload suppresses that
 * callback while it refills the list, and the add button pairs a new branch, saves it to the
 * config and reloads.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MelsaFen.utils;

namespace MelsaFen.DesktopClient
{
    /// <summary>
    /// HQ ana kasada Şube sütunu + seçici (ek kullanıcı dalda de görünür).
    /// </summary>
    public sealed class HqBranchSelector
    {
        private ComboBox _combo;
        private DataGridTextColumn _colBranch;
        /// <summary>
        /// False while Reload swaps the items, so selection events raised by the refill do not
        /// reach the callback.
        /// </summary>
        private bool _ready;
        private Action _onChanged;
        /// <summary>
        /// Kept so the list can be rebuilt with the same title after a branch is added.
        /// </summary>
        private string _generalTitle;

        public string SelectedBranchId { get; private set; }
        public bool IsActive { get; private set; }
        /// <summary>
        /// General means the leading null-id entry is selected; it is false whenever the selector
        /// is inactive.
        /// </summary>
        public bool IsGeneral =>
            IsActive && string.IsNullOrWhiteSpace(SelectedBranchId);

        /// <summary>
        /// Null in the general view, because that entry has no Branch.
        /// </summary>
        public HqBranchEntry SelectedBranch => _combo?.SelectedItem is HqBranchPickItem p ? p.Branch : null;

        public void Attach(
            ComboBox combo,
            FrameworkElement host,
            DataGridTextColumn colBranch,
            string generalTitle,
            Action onChanged,
            Button addButton = null)
        {
            _combo = combo;
            _colBranch = colBranch;
            _onChanged = onChanged;
            _generalTitle = generalTitle ?? "Genel";

            if (!HqBranchCatalog.IsActive)
            {
                IsActive = false;
                if (host != null) host.Visibility = Visibility.Collapsed;
                if (colBranch != null) colBranch.Visibility = Visibility.Collapsed;
                if (addButton != null) addButton.Visibility = Visibility.Collapsed;
                HqBranchCatalog.ApplyWindowOverride(null);
                return;
            }

            IsActive = true;
            if (host != null) host.Visibility = Visibility.Visible;
            if (addButton != null)
            {
                addButton.Visibility = Visibility.Visible;
                // Removing before adding keeps a single handler when Attach runs more than once on
                // the same button.
                addButton.Click -= AddBranch_Click;
                addButton.Click += AddBranch_Click;
            }

            Reload(generalTitle ?? "Genel");
            ApplyOverrideAndColumn();
        }

        public void Reload(string generalTitle)
        {
            if (_combo == null || !IsActive)
                return;

            // The general entry is always index 0, so index 0 is the fallback selection below.
            var items = new System.Collections.Generic.List<HqBranchPickItem>
            {
                new HqBranchPickItem { Id = null, Title = generalTitle ?? "Genel" }
            };

            foreach (var b in HqBranchCatalog.Branches())
            {
                if (b == null) continue;
                items.Add(new HqBranchPickItem
                {
                    Id = b.BranchId,
                    Title = b.DisplayName,
                    Branch = b
                });
            }

            _ready = false;
            _combo.DisplayMemberPath = "Title";
            _combo.ItemsSource = items;

            // The previous selection survives a reload by a case-insensitive id match. If that
            // branch is gone, index 0 (general) is chosen.
            var pick = 0;
            if (!string.IsNullOrWhiteSpace(SelectedBranchId))
            {
                for (var i = 0; i < items.Count; i++)
                {
                    if (string.Equals(items[i].Id, SelectedBranchId, StringComparison.OrdinalIgnoreCase))
                    {
                        pick = i;
                        break;
                    }
                }
            }

            // Detached while setting the index, so the assignment does not trigger the handler.
            // Reattaching after removal also keeps exactly one subscription.
            _combo.SelectionChanged -= Combo_SelectionChanged;
            _combo.SelectedIndex = pick;
            _combo.SelectionChanged += Combo_SelectionChanged;

            var picked = _combo.SelectedItem as HqBranchPickItem;
            // Re-read from the combo, so a branch that disappeared clears the stored id.
            SelectedBranchId = picked?.Id;
            _ready = true;
            ApplyOverrideAndColumn();
        }

        /// <summary>Kaydet: yalnızca genelde reddet.</summary>
        public bool RequireSpecificBranch(Window owner)
        {
            // True lets the caller go on saving; only an active selector in the general view
            // blocks it.
            if (!IsActive)
                return true;
            if (!IsGeneral)
                return true;

            ThemedMessageBox.Show(owner,
                "Ekleme veya düzenleme için önce bir şube seçin.\nGenel görünüm yalnızca listedir.",
                "Şube seçin",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
            return false;
        }

        public void ClearOverride() => HqBranchCatalog.ApplyWindowOverride(null);

        public void Reapply()
        {
            if (IsActive)
                ApplyOverrideAndColumn();
        }

        private void Combo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_ready)
                return;
            var picked = _combo.SelectedItem as HqBranchPickItem;
            SelectedBranchId = picked?.Id;
            ApplyOverrideAndColumn();
            _onChanged?.Invoke();
        }

        private void ApplyOverrideAndColumn()
        {
            HqBranchCatalog.ApplyWindowOverride(SelectedBranch);
            if (_colBranch != null)
                _colBranch.Visibility = IsGeneral ? Visibility.Visible : Visibility.Collapsed;
        }

        private void AddBranch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var win = new WpfDesktopClientPairWindow();
                var ok = win.ShowDialog();
                // A cancelled dialog or an unpaired result leaves the saved config untouched.
                if (ok != true || win.ResultConfig == null || !win.ResultConfig.IsPaired)
                    return;

                var main = DesktopClientConfig.Load() ?? new DesktopClientConfig();
                main.IsHqMode = true;
                main.Enabled = true;
                var entry = HqBranchEntry.FromClientConfig(win.ResultConfig);
                main.UpsertBranch(entry);
                // The first branch ever added also becomes the active branch.
                if (main.GetBranches().Count == 1)
                    main.ApplyBranchAsActive(entry);
                main.RemoteSdfUncPath = "remote-api";
                main.Save();
                DesktopClientRuntime.Activate(main);
                // Set directly because Attach may have run while the catalog was inactive, and
                // Reload returns early when IsActive is false.
                IsActive = true;
                Reload(_generalTitle);
                _onChanged?.Invoke();
            }
            catch (Exception ex)
            {
                // Failures in the dialog, config load or save, or activation are shown to the user
                // instead of escaping the click handler.
                ThemedMessageBox.Show(Window.GetWindow(_combo),
                    ex.Message,
                    "Şube bağla",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }
    }
}
