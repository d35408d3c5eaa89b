/*
 * Form for creating or editing one account. An _accountId of -1 starts an empty form. A larger id
 * loads that account into the fields on load and locks the type choice. Saving validates the
 * required fields and maps the two combo box indexes to the codes 1 and 2. It then calls
 * AddAccount or UpdateAccount and closes the window only if that call succeeds. Any error text
 * returned by the call is shown and the form stays open.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Windows.Interop;
using MelsaFen.utils;

namespace MelsaFen.Component.SaleOnCreditPages
{
    public partial class WpfNewAccountWindow : Window
    {
        /// <summary>
        /// -1 means a new account. A value below -1 skips loading in Window_Loaded but still takes
        /// the update path in BtnSave_Click.
        /// </summary>
        private readonly int _accountId;
        private readonly DBOperations _dbo = new DBOperations();

        public WpfNewAccountWindow(int accountId)
        {
            _accountId = accountId;
            InitializeComponent();
            WpfToolWindowTheme.Prepare(this, true);
            // After load, the window is sized to 94% of the work area's width and 92% of its
            // height.
            this.Loaded += (_, __) =>
            {
                WpfWindowPlacementHelper.FitToWorkArea(
                    this,
                    widthRatio: 0.94,
                    heightRatio: 0.92);
            };
            // Lets keyboard input reach this WPF window while it runs inside a Windows Forms
            // message loop.
            ElementHost.EnableModelessKeyboardInterop(this);
        }

        public static void ShowDialogFromWinForms(System.Windows.Forms.IWin32Window winFormsOwner, int accountId)
        {
            var w = new WpfNewAccountWindow(accountId);
            // The owner is set through the native handle so the dialog stays tied to its WinForms
            // parent; a null owner or a zero handle leaves it unowned.
            if (winFormsOwner != null && winFormsOwner.Handle != IntPtr.Zero)
            {
                var interop = new WindowInteropHelper(w);
                interop.Owner = winFormsOwner.Handle;
            }

            w.ShowDialog();
        }

        private System.Windows.Forms.IWin32Window Win32Owner()
        {
            // Creates the native handle first if it does not exist yet, so a real handle is passed
            // to NativeWindow.FromHandle.
            var interop = new WindowInteropHelper(this);
            if (interop.Handle == IntPtr.Zero)
            {
                interop.EnsureHandle();
            }

            return System.Windows.Forms.NativeWindow.FromHandle(interop.Handle);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Title = TranslateHelper.checkAndTranslate("Cari");
            grpInfo.Header = TranslateHelper.checkAndTranslate("Cari Bilgileri");
            grpExtra.Header = TranslateHelper.checkAndTranslate("Cari İşlemleri");
            btnCancel.Content = TranslateHelper.checkAndTranslate("İptal");
            btnSave.Content = TranslateHelper.checkAndTranslate("Kaydet");
            lblUnvan.Text = TranslateHelper.checkAndTranslate("Ünvan");
            lblYetkili.Text = TranslateHelper.checkAndTranslate("Yetkili Kişi");
            lblTelefon.Text = TranslateHelper.checkAndTranslate("Telefon");
            lblTelefon2.Text = TranslateHelper.checkAndTranslate("Telefon2");
            lblHesapTipi.Text = TranslateHelper.checkAndTranslate("Hesap Tipi");
            lblAdres.Text = TranslateHelper.checkAndTranslate("Adres");
            lblIl.Text = TranslateHelper.checkAndTranslate("İl");
            lblIlce.Text = TranslateHelper.checkAndTranslate("İlçe");
            lblVergiDairesi.Text = TranslateHelper.checkAndTranslate("Vergi Dairesi");
            lblVkn.Text = TranslateHelper.checkAndTranslate("VKN");
            lblEmail.Text = TranslateHelper.checkAndTranslate("E-Posta");
            lblLimit.Text = TranslateHelper.checkAndTranslate("Limit");
            lblDurum.Text = TranslateHelper.checkAndTranslate("Cari Durumu");

            // The combo items are rebuilt on each load. Their order matters because index 0 maps
            // to code 1 and index 1 to code 2, both when loading and when saving.
            cbType.Items.Clear();
            cbType.Items.Add(TranslateHelper.checkAndTranslate("Müşteri"));
            cbType.Items.Add(TranslateHelper.checkAndTranslate("Firma"));
            cbStatus.Items.Clear();
            cbStatus.Items.Add(TranslateHelper.checkAndTranslate("Aktif"));
            cbStatus.Items.Add(TranslateHelper.checkAndTranslate("Pasif"));

            if (_accountId > -1)
            {
                // Expects the query to return at least one account for this id and reads only the
                // first one.
                var acc = _dbo.GetAccounts(_accountId, null, -1, null)[0];
                txtName.Text = acc.NAME;
                txtContact.Text = acc.CONTACT;
                txtPhone.Text = acc.PHONE;
                txtPhone2.Text = acc.PHONE2;
                // Any TYPE other than 1 selects the second entry, and the same holds for STATUS at
                // the status combo.
                cbType.SelectedIndex = acc.TYPE == 1 ? 0 : 1;
                txtAddress.Text = acc.ADDRESS;
                txtCity.Text = acc.CITY;
                txtDistrict.Text = acc.DISTRICT;
                txtVdaire.Text = acc.VDAIRE;
                txtVkn.Text = acc.VKN;
                txtEmail.Text = acc.MAIL;
                // The limit is written in the current culture, which may use a comma as the
                // decimal mark. The input filter on the limit box accepts either separator.
                txtLimit.Text = acc.LIMIT.HasValue ? acc.LIMIT.Value.ToString(System.Globalization.CultureInfo.CurrentCulture) : "";
                cbStatus.SelectedIndex = acc.STATUS == 1 ? 0 : 1;
                btnSave.Content = TranslateHelper.checkAndTranslate("Düzenle");
                // The account type cannot be changed once the account exists.
                cbType.IsEnabled = false;
            }
            else
            {
                // A new account starts with no selection, so saving stays blocked until the user
                // picks both the type and the status.
                cbType.SelectedIndex = -1;
                cbStatus.SelectedIndex = -1;
            }

            txtName.Focus();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
                e.Handled = true;
                return;
            }
            // Enter saves the form unless focus is in a multi-line TextBox, where Enter must
            // insert a new line.
            if (e.Key == Key.Return)
            {
                if (!(Keyboard.FocusedElement is TextBox tb) || !tb.AcceptsReturn)
                {
                    BtnSave_Click(sender, e);
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Limits typed input to digits and a single decimal separator. For example, "12" plus ","
        /// gives "12,", after which a further "." or "," is rejected.
        /// </summary>
        private void TxtLimit_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var tb = (TextBox)sender;
            // The check runs on the text as it would look after insertion at the caret, not just
            // on the typed character.
            var proposed = tb.Text.Insert(tb.SelectionStart, e.Text);
            if (!System.Text.RegularExpressions.Regex.IsMatch(proposed, @"^[0-9.,]*$"))
            {
                e.Handled = true;
                return;
            }
            if (e.Text == "." || e.Text == ",")
            {
                if (tb.Text.Contains(".") || tb.Text.Contains(","))
                {
                    e.Handled = true;
                }
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // The name, the phone number and both combo selections are required; anything else may
            // be left empty.
            if (string.IsNullOrWhiteSpace(txtName.Text) || string.IsNullOrWhiteSpace(txtPhone.Text) ||
                cbType.SelectedIndex < 0 || cbStatus.SelectedIndex < 0)
            {
                ThemedMessageBox.Show(
                    this,
                    string.Format(TranslateHelper.checkAndTranslate("Lütfen bilgileri kontrol edin!"), Array.Empty<object>()),
                    string.Format(TranslateHelper.checkAndTranslate("Uyarı!"), Array.Empty<object>()),
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (string.IsNullOrWhiteSpace(txtLimit.Text))
            {
                // An empty limit defaults to 1000 and is written back into the box before parsing.
                txtLimit.Text = "1000";
            }

            // Index 0 is stored as code 1 and index 1 as code 2, for both the type and the status.
            int type = cbType.SelectedIndex == 0 ? 1 : 2;
            var formatter = new Formatter();
            double limit = formatter.formatCurrency(txtLimit.Text);
            int status = cbStatus.SelectedIndex == 0 ? 1 : 2;

            if (_accountId == -1)
            {
                string error;
                // The name is stored in invariant upper case. On failure, the returned error is
                // translated and shown, or a default text is used if the error is empty, and the
                // form stays open.
                if (!_dbo.AddAccount(type, txtName.Text.ToUpperInvariant(), txtContact.Text, txtPhone.Text, txtPhone2.Text,
                        txtAddress.Text, txtCity.Text, txtDistrict.Text, txtVdaire.Text, txtVkn.Text, txtEmail.Text, limit, status, out error))
                {
                    ThemedMessageBox.Show(
                        this,
                        TranslateHelper.checkAndTranslate(string.IsNullOrEmpty(error) ? "Kayıt yapılamadı." : error),
                        TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
            else
            {
                string error;
                if (!_dbo.UpdateAccount(_accountId, type, txtName.Text.ToUpperInvariant(), txtContact.Text, txtPhone.Text, txtPhone2.Text,
                        txtAddress.Text, txtCity.Text, txtDistrict.Text, txtVdaire.Text, txtVkn.Text, txtEmail.Text, limit, status, out error))
                {
                    ThemedMessageBox.Show(
                        this,
                        TranslateHelper.checkAndTranslate(string.IsNullOrEmpty(error) ? "Güncelleme yapılamadı." : error),
                        TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }

            // Reached only after a successful add or update, because every failure path returns
            // early.
            this.Close();
        }
    }
}
