/*
 * Drives a reusable user-editing dialog whose sections (username, two password boxes, role, an
 * item picker and a cashier dashboard checklist) are switched on by the Use* setters before it is
 * shown. The owner fills lists and values through the Set* methods. It gets results back through
 * two callbacks: OnEditUserComboSelectionChanged whenever the picker selection changes while
 * visible, and OnSaveAction when the action button or Return is pressed. The role choice drives
 * RefreshRoleHint, which shows a hint text and reveals the cashier checklist only for the Kasiyer
 * role. The checklist round-trips through a ten-character string of '1' and '0', and saving leaves
 * the window open until the owner calls CloseDialog.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MelsaFen.utils;

namespace MelsaFen.Component.GeneralPages
{
    public partial class WpfUserWindow : Window
    {
        /// <summary>
        /// Receives, in order, the picker item, the trimmed username, both passwords, the role and
        /// the cashier flag string; any value whose control is not visible arrives as an empty
        /// string.
        /// </summary>
        public Action<string, string, string, string, string, string> OnSaveAction { get; set; }
        public Action<string> OnEditUserComboSelectionChanged { get; set; }

        public WpfUserWindow()
        {
            InitializeComponent();
            WpfToolWindowTheme.Prepare(this, true);
            // After load the window is fitted to the work area and the role hint is synced. The
            // current picker item is then reported again, so an owner that assigned the callback
            // after SetComboBoxItems still learns the initial selection.
            Loaded += (_, __) =>
            {
                WpfWindowPlacementHelper.FitToWorkArea(this, 0.94, 0.92);
                RefreshRoleHint();
                if (panelCombo.Visibility == Visibility.Visible
                    && cmbItems.SelectedItem != null)
                {
                    OnEditUserComboSelectionChanged?.Invoke(cmbItems.SelectedItem.ToString());
                }
            };
            KeyDown += (s, e) =>
            {
                if (e.Key == Key.Escape)
                {
                    Close();
                    return;
                }
                // Return runs the same path as the action button, passing null sender and args,
                // which the handler never reads.
                if (e.Key == Key.Return)
                {
                    BtnAction_Click(null, null);
                }
            };
        }

        public string HeaderText
        {
            get => txtTitle.Text;
            set => txtTitle.Text = value;
        }

        public string ActionButtonText { get => btnAction.Content.ToString(); set => btnAction.Content = value; }

        public bool UseUsername { set { panelUsername.Visibility = value ? Visibility.Visible : Visibility.Collapsed; } }

        public bool UsePasswords
        {
            set
            {
                panelPass1.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                panelPass2.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Hiding the role section also hides the cashier checklist, so BtnAction_Click and
        /// BuildCashierDashboardFlags then yield empty flags.
        /// </summary>
        public bool UseRole
        {
            set
            {
                panelRole.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                if (!value)
                {
                    panelCashierDash.Visibility = Visibility.Collapsed;
                }
            }
        }

        public bool UseComboBox { set { panelCombo.Visibility = value ? Visibility.Visible : Visibility.Collapsed; } }

        public void SetUsername(string username)
        {
            txtUsername.Text = username;
        }

        public void SetRole(string role)
        {
            cmbRole.SelectedItem = role;
            RefreshRoleHint();
        }

        /// <summary>
        /// Clearing the member paths makes the combo show and return the strings themselves.
        /// Selecting index 0 raises SelectionChanged, which reaches OnEditUserComboSelectionChanged
        /// when the picker is visible; an empty list leaves nothing selected.
        /// </summary>
        public void SetComboBoxItems(List<string> items)
        {
            cmbItems.DisplayMemberPath = null;
            cmbItems.SelectedValuePath = null;
            cmbItems.ItemsSource = items;
            if (items.Count > 0)
            {
                cmbItems.SelectedIndex = 0;
            }
        }

        public void SetRoleComboBoxItems(List<string> items)
        {
            cmbRole.DisplayMemberPath = null;
            cmbRole.SelectedValuePath = null;
            cmbRole.ItemsSource = items;
            if (items.Count > 0)
            {
                cmbRole.SelectedIndex = 0;
            }
            RefreshRoleHint();
        }

        private void CmbRole_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            RefreshRoleHint();
        }

        private void CmbItems_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Reports nothing while the picker is hidden or has no selection, so the callback
            // always gets a non-null item text.
            if (panelCombo.Visibility != Visibility.Visible || cmbItems.SelectedItem == null)
            {
                return;
            }
            OnEditUserComboSelectionChanged?.Invoke(cmbItems.SelectedItem.ToString());
        }

        private void RefreshRoleHint()
        {
            // This can run before the named elements are set up, so it exits while txtRoleHint is
            // still null.
            if (txtRoleHint == null)
            {
                return;
            }
            if (panelRole.Visibility != Visibility.Visible)
            {
                txtRoleHint.Visibility = Visibility.Collapsed;
                return;
            }
            // Role names are compared ordinally, ignoring case, so "kasiyer" also matches. No
            // selection becomes "" and falls into the last branch, which hides both the hint and
            // the checklist.
            string r = cmbRole.SelectedItem?.ToString() ?? "";
            if (string.Equals(r, "Kasiyer", StringComparison.OrdinalIgnoreCase))
            {
                txtRoleHint.Visibility = Visibility.Visible;
                txtRoleHint.Text = TranslateHelper.checkAndTranslate(
                    "Kasiyer: Ana sayfaya girer; aşağıda hangi kutucukları göreceğini seçin. Satış ekranına kutucuktan veya menüden geçilir.");
                if (panelRole.Visibility == Visibility.Visible)
                {
                    panelCashierDash.Visibility = Visibility.Visible;
                    lblCashierDash.Text = TranslateHelper.checkAndTranslate("Kasiyer ana ekranda görecekleri");
                }
            }
            else if (string.Equals(r, "Admin", StringComparison.OrdinalIgnoreCase))
            {
                panelCashierDash.Visibility = Visibility.Collapsed;
                txtRoleHint.Visibility = Visibility.Visible;
                txtRoleHint.Text = TranslateHelper.checkAndTranslate(
                    "Yönetici: Stok, rapor, cari, fatura ve tüm program ayarlarına erişir.");
            }
            else if (string.Equals(r, "Garson", StringComparison.OrdinalIgnoreCase))
            {
                panelCashierDash.Visibility = Visibility.Collapsed;
                txtRoleHint.Visibility = Visibility.Visible;
                txtRoleHint.Text = TranslateHelper.checkAndTranslate(
                    "Garson: Restoran masa/adisyon işlemleri. Yetki matrisi Restoran Yönetimi → Garson Yetkileri'nden ayarlanır.");
            }
            else
            {
                panelCashierDash.Visibility = Visibility.Collapsed;
                txtRoleHint.Visibility = Visibility.Collapsed;
                txtRoleHint.Text = "";
            }
        }

        public string BuildCashierDashboardFlags()
        {
            // Each box maps to one character, with its position fixed by the order below: for
            // example, only Sales and Reports checked gives "1010000000". A null box counts as
            // unchecked.
            char B(CheckBox c) => (c != null && c.IsChecked == true) ? '1' : '0';
            // Returns "" whenever the checklist is hidden, which covers every role but Kasiyer.
            if (panelCashierDash.Visibility != Visibility.Visible)
            {
                return "";
            }

            return string.Concat(
                B(chkDashSales),
                B(chkDashStock),
                B(chkDashReports),
                B(chkDashCredit),
                B(chkDashRegional),
                B(chkDashInvoices),
                B(chkDashBulkPrice),
                B(chkDashOnlineZam),
                B(chkDashSettings),
                B(chkDashTheme));
        }

        public void SetCashierDashboardFlagsFromString(string flags)
        {
            // Returns early if the checkboxes do not exist yet, leaving all boxes untouched.
            if (chkDashSales == null)
            {
                return;
            }

            // Null or empty input takes the default flags from DBOperations; any other input is
            // normalized there first. Positions past the end of f leave their box unchecked, so if
            // f were "110", only Sales and Stock would be checked.
            string f = string.IsNullOrEmpty(flags)
                ? DBOperations.DefaultUserDashboardFlags()
                : DBOperations.NormalizeUserDashboardFlags(flags);
            void S(CheckBox c, int i)
            {
                if (c != null)
                {
                    c.IsChecked = i < f.Length && f[i] == '1';
                }
            }
            S(chkDashSales, 0);
            S(chkDashStock, 1);
            S(chkDashReports, 2);
            S(chkDashCredit, 3);
            S(chkDashRegional, 4);
            S(chkDashInvoices, 5);
            S(chkDashBulkPrice, 6);
            S(chkDashOnlineZam, 7);
            S(chkDashSettings, 8);
            S(chkDashTheme, 9);
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BtnAction_Click(object sender, RoutedEventArgs e)
        {
            string combo = "";
            // Each value is taken only when its own control reports Visible; otherwise it stays
            // empty.
            if (cmbItems.Visibility == Visibility.Visible && cmbItems.SelectedItem != null)
            {
                combo = cmbItems.SelectedItem.ToString();
            }

            string u = txtUsername.Visibility == Visibility.Visible ? txtUsername.Text.Trim() : "";
            string p1 = txtPass1.Visibility == Visibility.Visible ? txtPass1.Password : "";
            string p2 = txtPass2.Visibility == Visibility.Visible ? txtPass2.Password : "";
            string role = "";
            if (cmbRole.Visibility == Visibility.Visible && cmbRole.SelectedItem != null)
            {
                role = cmbRole.SelectedItem.ToString();
            }
            string cashierFlags = "";
            // Flags are gathered only while the checklist is shown, which matches the empty result
            // BuildCashierDashboardFlags gives when it is hidden.
            if (panelCashierDash.Visibility == Visibility.Visible)
            {
                cashierFlags = BuildCashierDashboardFlags();
            }

            // The window stays open after this call, so the owner can validate the values and then
            // close it with CloseDialog.
            OnSaveAction?.Invoke(combo, u, p1, p2, role, cashierFlags);
        }

        public void CloseDialog()
        {
            Close();
        }
    }
}
