/*
 * A reusable input dialog: callers set the header, the action label, and which inputs show (a text
 * box, a plain combo box, or a searchable brand picker), assign OnSaveAction, and then show the
 * window. The action button and the Enter key both go through BtnAction_Click. It reads whichever
 * picker is active plus the trimmed text and passes both to OnSaveAction. The window does not
 * close itself there, so the callback uses SetBusy while it works and CloseDialog when it is done.
 * _busy and _defaultActionText are shared by ActionButtonText and SetBusy, so the button label
 * survives busy periods.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using MelsaFen.Component.StockPages;
using MelsaFen.utils;
namespace MelsaFen.Component.GeneralPages
{
    public partial class WpfCrudWindow : Window
    {
        /// <summary>
        /// Receives the selected combo text and the trimmed text input. It is invoked without
        /// closing the window.
        /// </summary>
        public Action<string, string> OnSaveAction { get; set; }
        /// <summary>
        /// Set by UseSearchableBrandCombo. It makes BtnAction_Click read the brand picker instead
        /// of cmbItems.
        /// </summary>
        private bool _useBrandSearch;
        /// <summary>
        /// Set by SetBusy. It stops repeat submissions, including those from the Enter key.
        /// </summary>
        private bool _busy;
        private string _defaultActionText = "Kaydet";

        public WpfCrudWindow()
        {
            InitializeComponent();
            WpfToolWindowTheme.Prepare(this, true);
            Loaded += (_, __) =>
            {
                WpfWindowPlacementHelper.FitToWorkArea(
                    this,
                    0.94,
                    0.92,
                    null,
                    null);
            };
            this.KeyDown += (s, e) =>
            {
                if (e.Key == System.Windows.Input.Key.Escape) this.Close();
                // Enter reuses the button handler with null arguments, which the handler never
                // reads.
                if (e.Key == System.Windows.Input.Key.Enter) BtnAction_Click(null, null);
            };
        }

        public string HeaderText { get => txtTitle.Text; set => txtTitle.Text = value; }

        public string ActionButtonText
        {
            // Returns the current content, so while busy it gives the busy label rather than the
            // stored default.
            get => btnAction.Content.ToString();
            set
            {
                // While busy, only the stored label changes, and SetBusy(false) shows it later.
                _defaultActionText = value ?? "Kaydet";
                if (!_busy)
                    btnAction.Content = _defaultActionText;
            }
        }

        public bool UseTextBox { set => panelText.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }

        public string TextBoxLabel { set => lblText.Text = value; }

        public string TextBoxWatermark { set { } }

        public bool UseComboBox
        {
            set
            {
                if (value)
                {
                    _useBrandSearch = false;
                    panelBrandSearch.Visibility = Visibility.Collapsed;
                    panelCombo.Visibility = Visibility.Visible;
                }
                else
                {
                    // In brand search mode panelCombo is left alone, because
                    // UseSearchableBrandCombo has already collapsed it.
                    if (!_useBrandSearch)
                        panelCombo.Visibility = Visibility.Collapsed;
                }
            }
        }

        public string ComboBoxLabel
        {
            set
            {
                lblCombo.Text = value;
                // Both labels are set so the text fits whichever picker ends up visible.
                lblBrandSearch.Text = value;
            }
        }

        public void UseSearchableBrandCombo(string label = "Marka Seçimi")
        {
            _useBrandSearch = true;
            panelCombo.Visibility = Visibility.Collapsed;
            panelBrandSearch.Visibility = Visibility.Visible;
            lblBrandSearch.Text = label ?? "Marka Seçimi";
            brandSearch.Configure(null, false, 60, "Marka yazarak arayın…");
        }

        public void SetComboBoxItems(Dictionary<string, string> items)
        {
            // The Key is shown, but BtnAction_Click reports the Key, not the Value. For example,
            // {"Red","7"} displays "Red" and OnSaveAction receives "Red".
            cmbItems.DisplayMemberPath = "Key";
            cmbItems.SelectedValuePath = "Value";
            cmbItems.ItemsSource = items;
            // An empty collection leaves nothing selected, so the combo contributes "".
            if (items.Count > 0)
                cmbItems.SelectedIndex = 0;
        }

        /// <summary>Düz liste; DisplayMemberPath olmadan string gösterilir</summary>
        public void SetComboBoxItems(List<string> items)
        {
            // Clears the paths a previous dictionary call may have set, so plain strings show as
            // themselves.
            cmbItems.DisplayMemberPath = null;
            cmbItems.SelectedValuePath = null;
            cmbItems.ItemsSource = items;
            if (items.Count > 0)
                cmbItems.SelectedIndex = 0;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e) => this.Close();

        public void SetBusy(bool busy)
        {
            _busy = busy;
            btnAction.IsEnabled = !busy;
            cmbItems.IsEnabled = !busy;
            txtInput.IsEnabled = !busy;
            brandSearch.IsEnabled = !busy;
            btnAction.Content = busy ? "İşleniyor..." : _defaultActionText;
            // A null cursor restores the inherited cursor.
            this.Cursor = busy ? System.Windows.Input.Cursors.Wait : null;
        }

        private void BtnAction_Click(object sender, RoutedEventArgs e)
        {
            if (_busy) return;

            string selectedCombo = "";
            // Brand mode wins only while its panel is visible.
            if (_useBrandSearch && panelBrandSearch.Visibility == Visibility.Visible)
            {
                selectedCombo = (brandSearch.SelectedBrandName ?? "").Trim();
                // A brand counts only with a positive id and a non-empty name. A typed name with a
                // null id sends "".
                if (!brandSearch.SelectedBrandId.HasValue || brandSearch.SelectedBrandId.Value <= 0 || string.IsNullOrEmpty(selectedCombo))
                    selectedCombo = "";
            }
            else if (cmbItems.Visibility == Visibility.Visible && cmbItems.SelectedItem != null)
            {
                // Items from the List overload are not pairs and fall back to ToString.
                if (cmbItems.SelectedItem is KeyValuePair<string, string> kvp)
                    selectedCombo = kvp.Key;
                else
                    selectedCombo = cmbItems.SelectedItem.ToString();
            }

            // The text box is read even when its panel is collapsed.
            string textVal = txtInput.Text.Trim();
            // No validation happens here; the callback decides whether empty values are
            // acceptable.
            OnSaveAction?.Invoke(selectedCombo, textVal);
        }

        public void CloseDialog() => this.Close();
    }
}
