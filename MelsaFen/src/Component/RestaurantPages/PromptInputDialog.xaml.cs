/*
 * Three modal WPF windows follow the same pattern. Each constructor merges the theme dictionaries
 * before InitializeComponent, fills its controls from the arguments and focuses the first input
 * once Loaded fires. The static Show opens the window modally under an optional owner and returns
 * null unless OK set DialogResult to true. OK handlers store the control values in Result before
 * setting DialogResult, so Result is only meaningful after a true result. Cancel and Escape set
 * DialogResult to false, which closes the window.
 */
using System.Windows;
using System.Windows.Input;
using MelsaFen.utils;
using MelsaFen.utils.Restaurant;

namespace MelsaFen.Component.RestaurantPages
{
    public partial class PromptInputDialog : Window
    {
        /// <summary>
        /// Set once in the constructor and read by the Loaded handler and OK, so all three agree on
        /// which control holds the value.
        /// </summary>
        private readonly bool _mask;

        public string Result { get; private set; }

        public PromptInputDialog(string prompt, string title, string defaultValue, bool mask = false)
        {
            // Any exception from Prepare is caught and ignored, so a theming failure never stops
            // the dialog from opening; a null title falls back to "Giriş".
            WpfToolWindowTheme.MergePresetDictionariesBeforeInitializeComponent(this);
            InitializeComponent();            try { WpfToolWindowTheme.Prepare(this, false); } catch { }            Title = title ?? "Giriş";
            lblPrompt.Text = prompt ?? "";
            _mask = mask;
            // Only one input is visible at a time, and the default value goes into whichever one
            // is shown.
            if (_mask)
            {
                txtInput.Visibility = Visibility.Collapsed;
                pwdInput.Visibility = Visibility.Visible;
                pwdInput.Password = defaultValue ?? "";
            }
            else
            {
                txtInput.Text = defaultValue ?? "";
            }
            // Focus and select-all wait until the window is loaded, so the user can type straight
            // over the default.
            Loaded += (s, e) =>
            {
                if (_mask) { pwdInput.Focus(); pwdInput.SelectAll(); }
                else { txtInput.Focus(); txtInput.SelectAll(); }
            };
        }

        public static string Show(Window owner, string prompt, string title, string defaultValue, bool mask = false)
        {
            var dlg = new PromptInputDialog(prompt, title, defaultValue, mask);
            if (owner != null) dlg.Owner = owner;
            // ShowDialog returns a nullable bool, so both false and null give null here; an empty
            // string instead means OK was pressed with empty input.
            if (dlg.ShowDialog() != true) return null;
            return dlg.Result;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Plain text is trimmed but a password is kept exactly as typed: "  abc " becomes
            // "abc" when unmasked and stays unchanged when masked.
            if (!_mask) Result = txtInput.Text?.Trim() ?? "";
            else Result = pwdInput.Password ?? "";
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e) => DialogResult = false;

        private void txtInput_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape acts like Cancel; other keys pass through untouched.
            if (e.Key == Key.Escape) DialogResult = false;
        }
    }

    /// <summary>Sabit listelerden seçim.</summary>
    public partial class PromptSelectDialog : Window
    {
        public string Result { get; private set; }

        public PromptSelectDialog(string prompt, string title, System.Collections.Generic.IEnumerable<string> items, string defaultValue)
        {
            WpfToolWindowTheme.MergePresetDictionariesBeforeInitializeComponent(this);
            InitializeComponent();            try { WpfToolWindowTheme.Prepare(this, false); } catch { }            Title = title ?? "Seçim";
            lblPrompt.Text = prompt ?? "";
            // Blank items are skipped and the rest are trimmed, and case-sensitive duplicates are
            // dropped keeping the first: {" A", "A", "a", ""} becomes {"A", "a"}.
            var list = new System.Collections.Generic.List<string>();
            if (items != null)
            {
                foreach (var it in items)
                {
                    if (string.IsNullOrWhiteSpace(it)) continue;
                    var t = it.Trim();
                    if (!list.Contains(t)) list.Add(t);
                }
            }
            cmbSelect.ItemsSource = list;
            if (!string.IsNullOrWhiteSpace(defaultValue))
            {
                var dv = defaultValue.Trim();
                // An exact case-insensitive match wins; otherwise the first prefix match is used.
                // For example, with {"Kasa", "Kart"} the default "kar" has no exact match and
                // selects "Kart" at index 1.
                var idx = list.FindIndex(x => string.Equals(x, dv, System.StringComparison.OrdinalIgnoreCase));
                if (idx < 0)
                    idx = list.FindIndex(x => x.StartsWith(dv, System.StringComparison.OrdinalIgnoreCase));
                if (idx >= 0) cmbSelect.SelectedIndex = idx;
            }
            // With no match, the first item is preselected, so OK on an untouched combo still
            // returns a value; an empty list leaves nothing selected.
            if (cmbSelect.SelectedIndex < 0 && list.Count > 0)
                cmbSelect.SelectedIndex = 0;
            Loaded += (s, e) => { cmbSelect.Focus(); };
        }

        public static string Show(Window owner, string prompt, string title, System.Collections.Generic.IEnumerable<string> items, string defaultValue)
        {
            var dlg = new PromptSelectDialog(prompt, title, items, defaultValue);
            if (owner != null) dlg.Owner = owner;
            if (dlg.ShowDialog() != true) return null;
            return dlg.Result;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // The selected string wins, then the combo's trimmed text, then "", so OK with an
            // empty list returns "" rather than null.
            Result = cmbSelect.SelectedItem as string ?? cmbSelect.Text?.Trim() ?? "";
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e) => DialogResult = false;
    }

    /// <summary>Paket sipariş bilgisi (WPF).</summary>
    public partial class WpfTakeawayInfoDialog : Window
    {
        public TakeawayInfo Result { get; private set; }

        public WpfTakeawayInfoDialog(TakeawayInfo initial = null)
        {
            WpfToolWindowTheme.MergePresetDictionariesBeforeInitializeComponent(this);
            // A null initial leaves the fields as the XAML defines them.
            InitializeComponent();            try { WpfToolWindowTheme.Prepare(this, false); } catch { }            if (initial != null)
            {
                txtName.Text = initial.CustomerName ?? "";
                txtPhone.Text = initial.Phone ?? "";
                txtAddress.Text = initial.Address ?? "";
                txtNote.Text = initial.Note ?? "";
            }
            Loaded += (s, e) => { txtName.Focus(); txtName.SelectAll(); };
        }

        public static TakeawayInfo Show(Window owner, TakeawayInfo initial = null)
        {
            var dlg = new WpfTakeawayInfoDialog(initial);
            if (owner != null) dlg.Owner = owner;
            if (dlg.ShowDialog() != true) return null;
            return dlg.Result;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // No field is required, and null text becomes "", so OK with every box blank returns
            // an object with four empty strings.
            Result = new TakeawayInfo
            {
                CustomerName = (txtName.Text ?? "").Trim(),
                Phone = (txtPhone.Text ?? "").Trim(),
                Address = (txtAddress.Text ?? "").Trim(),
                Note = (txtNote.Text ?? "").Trim()
            };
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e) => DialogResult = false;

        private void OnFieldKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape) DialogResult = false;
        }
    }
}
