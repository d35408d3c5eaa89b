/*
 * Collects a split payment for a fixed sale total across cash, credit, food and, in cari mode, an
 * on-credit amount, and shows a warning while the entries add up to more than the total. The
 * TextChanged handlers share three flags. Text written by code goes through SetBoxText, which
 * raises _suppressAutoFill, so it is never taken for user typing. While the user has not typed
 * into txtCredit, it is refilled with the remainder. On save the inputs must be non-negative, must
 * use at least two methods and must add up exactly to the total. Then either PaymentHistoryResult
 * gets one entry per method, or an account is picked and the non-cari amounts go to
 * PendingCollections before DialogResult becomes true.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using MelsaFen.Component.SaleOnCreditPages;
using MelsaFen.Data.utils;
using MelsaFen.utils;

namespace MelsaFen.Component.SalesPages
{
    /// <summary>Parçalı ödeme — XAML aynı; arka plan RadioButton/TextBox.</summary>
    public partial class WpfPartialPaymentWindow : Window
    {
        /// <summary>
        /// Used for every on-screen amount, so separators follow Turkish rules: N2 turns 1234.5
        /// into "1.234,50". Parsing does not use it.
        /// </summary>
        private static readonly CultureInfo Tr = CultureInfo.GetCultureInfo("tr-TR");

        // Alan bir tuşla değiştirirken otomatik dolum devreye girmesin diye.
        private bool _suppressAutoFill;
        // Kullanıcı Parçalı (kredi) alanına manuel yazdı mı? Yazdıysa otomatik üstüne yazma.
        private bool _creditUserEdited;
        // Kullanıcı Yemek alanına manuel yazdı mı?
        private bool _foodUserEdited;

        /// <summary>
        /// Rebuilt by btnSave_Click only after all checks pass. It stays empty when the window is
        /// cancelled or the account dialog is abandoned.
        /// </summary>
        public List<PAYMENTHISTORY> PaymentHistoryResult { get; private set; }

        /// <summary>
        /// Rounded to kuruş in the constructor. Every sum check and remainder calculation compares
        /// against this value.
        /// </summary>
        private double totalprice;

        /// <summary>Nakit + Cari seçildiğinde açılan cari satış penceresinden dönen cari hesap.</summary>
        public int SelectedAccountId { get; private set; }

        /// <summary>Tahsilat seçilince kaydetmeden önce sekmeyi kapatıp tahsilat penceresini açmak için doldurulur.</summary>
        public List<Tuple<int, double, string>> PendingCollections { get; private set; }

        private DBOperations dbo = new DBOperations();

        /// <summary>
        /// Totals are normalised here before any box can be edited.
        /// </summary>
        public WpfPartialPaymentWindow(double totalprice)
        { 
            InitializeComponent();
            WpfToolWindowTheme.Prepare(this);
            Loaded += (_, __) => WpfWindowPlacementHelper.FitToWorkArea(this, 0.94, 0.92);

            // AwayFromZero sends an exact half kuruş up: 10.125 becomes 10.13, not the banker's
            // 10.12.
            this.totalprice = Math.Round(totalprice, 2, MidpointRounding.AwayFromZero);
            PaymentHistoryResult = new List<PAYMENTHISTORY>();
            PendingCollections = new List<Tuple<int, double, string>>();
            // -1 means no account has been chosen. Only the cari branch of btnSave_Click replaces
            // it, and only with a positive id.
            SelectedAccountId = -1;
            if (txtTotalPrice != null)
                txtTotalPrice.Text = this.totalprice.ToString("N2", Tr);
            txtCash.Focus();
        }

        /// <summary>Pencereyi bir WinForms sahibine bağlayarak modal açar.</summary>
        public static bool? ShowDialogFromWinForms(System.Windows.Forms.IWin32Window winFormsOwner, double totalPrice, out WpfPartialPaymentWindow window)
        {
            window = new WpfPartialPaymentWindow(totalPrice);
            // The WinForms handle is set as the Win32 owner, so the WPF dialog stays above that
            // form and can centre on it. With no usable handle it centres on the screen instead.
            if (winFormsOwner != null && winFormsOwner.Handle != IntPtr.Zero)
            {
                var helper = new WindowInteropHelper(window);
                helper.Owner = winFormsOwner.Handle;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // Returns true only after btnSave_Click passes every check. Cancel, Escape and closing
            // the window give false.
            return window.ShowDialog();
        }

        /// <summary>Cari (Kart) seçeneği değişince girdiler sıfırlanır ve cari alanı gösterilir/gizlenir.</summary>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Checked can fire while the XAML is still loading, before these named controls exist,
            // so the handler returns early in that case.
            if (lblCari == null || txtOnCredit == null)
                return;

            bool cari = rbNakitKrediCari != null && rbNakitKrediCari.IsChecked == true;
            lblCari.Visibility = cari ? Visibility.Visible : Visibility.Collapsed;
            txtOnCredit.Visibility = cari ? Visibility.Visible : Visibility.Collapsed;

            // Mod değişince dolum durumunu ve alanları tamamen sıfırla.
            _creditUserEdited = false;
            _foodUserEdited = false;
            // Clearing the boxes under suppression stops the txtCash and txtCredit handlers from
            // autofilling or marking a user edit. txtOnCredit_TextChanged ignores the flag but
            // only recalculates.
            _suppressAutoFill = true;
            try
            {
                txtCash.Text = "";
                txtCredit.Text = "";
                if (txtFood != null)
                    txtFood.Text = "";
                txtOnCredit.Text = "";
            }
            finally { _suppressAutoFill = false; }
            Recalculate();
        }

        #region Uyarı / hesaplama
        private void ShowWarning(string msg)
        {
            lblWarning.Visibility = Visibility.Visible;
            lblWarning.Text = msg;
        }

        private void HideWarning() => lblWarning.Visibility = Visibility.Collapsed;
        #endregion

        #region TextBox kuralları
        /// <summary>
        /// Sadece sayı, en fazla 10 hane (max limit) ve ondalık ayracı (., ,) girişine izin verir.
        /// </summary>
        private void CurrencyTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only the first character of the composition is examined.
            char c = e.Text[0];
            TextBox? tb = sender as TextBox;

            // Sadece sayı ve ondalık ayracı (., ,) dışındaki her şeyi engelle
            if (!char.IsDigit(c) && c != '.' && c != ',')
            {
                e.Handled = true;
                return;
            }

            // Zaten bir virgül/nokta varsa başkaca birini engelle (ikilem olmasın)
            if ((c == '.' || c == ',') && tb != null && (tb.Text.Contains(".") || tb.Text.Contains(",")))
            {
                e.Handled = true;
                return;
            }

            // Eğer silme tuşu (Backspace) değilse ve max limitte 12 (maxlength="10" + virgül/nokta + 2 ondalık) karakteri geçiyorsa engelle
            if (c != '\b' && tb != null && tb.Text.Length > 12)
            {
                // The check uses the current length, so typing is refused once the text already
                // has 13 or more characters.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Escape runs the same path as the cancel button and Enter the same path as save. Marking
        /// the key handled keeps the focused TextBox from also acting on it.
        /// </summary>
        private void Window_PreviewKeyDown(object sender,KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                btnCancel_Click(null, null);
                e.Handled = true;
                return;
            }
            if (e.Key == Key.Return)
            {
                btnSave_Click(null, null);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Türk ve eski/nokta klavye ayracı: son ayraç = ondalık.
        /// 30,30 → 30.30; 100.00 → 100 (3 hane sonrası binlik); 95,70 → 95.70 (eski parse bozmuyordu)
        /// </summary>
        private static double ParseMoney(string? text)
        {
            // The last separator is treated as the decimal point. When there is only one
            // separator, exactly three digits after it mean thousands. "1.234,56" and "1,234.56"
            // both give 1234.56, "30,30" gives 30.30, and "1,500" and "1.500" both give 1500.
            if (string.IsNullOrWhiteSpace(text))
                return 0;

            string t = text!.Trim().Replace(" ", "").Replace("₺", "");
            if (t.Length == 0)
                return 0;

            bool comma = t.IndexOf(',') >= 0;
            bool dot = t.IndexOf('.') >= 0;

            if (comma && dot)
            {
                if (t.LastIndexOf(',') > t.LastIndexOf('.'))
                    t = t.Replace(".", "").Replace(',', '.');
                else
                    t = t.Replace(",", "");
            }
            else if (comma)
            {
                int ci = t.IndexOf(',');
                string frac = t.Substring(ci + 1);
                if (frac.Length == 3 && frac.All(char.IsDigit) && t.IndexOf(',', ci + 1) < 0)
                    t = t.Replace(",", "");
                else
                    t = t.Replace(',', '.');
            }
            else if (dot)
            {
                int di = t.IndexOf('.');
                string frac = t.Substring(di + 1);
                if (frac.Length == 3 && frac.All(char.IsDigit) && t.IndexOf('.', di + 1) < 0)
                    t = t.Replace(".", "");
            }

            // Anything that still fails to parse counts as 0, so a malformed box adds nothing to
            // the sums. NumberStyles.Number accepts a leading sign, so a value such as "-5" parses
            // as negative.
            if (!double.TryParse(t, NumberStyles.Number, CultureInfo.InvariantCulture, out double value))
                return 0;

            return Math.Round(value, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// A missing box counts as 0, which lets optional fields like txtFood take part in every
        /// sum.
        /// </summary>
        private double ParseBox(TextBox? box)
        {
            return box == null ? 0 : ParseMoney(box.Text);
        }

        /// <summary>Kuruş yuvarlama + görsel olarak 28,95 biçiminde ekrana bas.</summary>
        private static string FormatMoney(double amount)
        {
            // With the Tr culture the output uses a comma: 28.5 becomes "28,50".
            double r = Math.Round(amount, 2, MidpointRounding.AwayFromZero);
            // Ondalığı dahil ettiğimiz için "2 sıfır" standardında basılır.
            return r.ToString("0.00", Tr);
        }

        /// <summary>Toplam = fiyat (ondalıklı float kaymasına dayanıklı); uyarı.</summary>
        private void Recalculate()
        {
            // This can run from TextChanged while the XAML is still loading. The early return
            // covers the moment when lblWarning does not exist yet.
            if (lblWarning == null) return;

            double cash = ParseBox(txtCash);
            double credit = ParseBox(txtCredit);
            double food = ParseBox(txtFood);
            double onCredit = ParseBox(txtOnCredit);

            // The on-credit box only counts in cari mode. Its text is ignored while it is hidden.
            double sum = Math.Round(cash + credit + food + (WithCari ? onCredit : 0), 2, MidpointRounding.AwayFromZero);
            // The 0.004 margin, under half a kuruş, absorbs floating-point residue. Only
            // overpayment warns here; an underpaid sum is caught at save time.
            if (sum > totalprice + 0.004)
            {
                ShowWarning(string.Format(Tr, "Uyarı: Toplam, {0:N2} ₺'den büyük olamaz.", totalprice));
            }
            else
            {
                HideWarning();
            }
        }
        #endregion

        #region Otomatik dolum
        /// <summary>
        /// True only while the cari radio button is checked. It decides whether the on-credit box
        /// counts in sums and in the remainder.
        /// </summary>
        private bool WithCari => rbNakitKrediCari != null && rbNakitKrediCari.IsChecked == true;

        /// <summary>Otomatik dolumu tetiklemeden kutuya metin yazar.</summary>
        private void SetBoxText(TextBox box, string? value)
        {
            if (box == null) return;
            // Raising the flag routes the resulting TextChanged into its suppressed branch, so
            // programmatic text never sets _creditUserEdited. The finally block restores the flag
            // even if the assignment throws.
            _suppressAutoFill = true;
            try { box.Text = value ?? ""; }
            finally { _suppressAutoFill = false; }
        }

        /// <summary>Bir alan değişince (ve kullanıcı Parçalı'ya yazmadıysa) Parçalı = kalan otomatik dolar.</summary>
        private void AutoFillRemainingIntoCredit()
        {
            // Once the user has typed into credit, the autofill leaves that box alone until it is
            // emptied again.
            if (_creditUserEdited) return; // kullanıcı Parçalı'ya kendi yazdıysa dokunma
            var cashBoxRef = txtCash;
            var creditBoxRef = txtCredit;
            if (cashBoxRef == null || creditBoxRef == null)
                return;
            bool cashBoxEmpty = string.IsNullOrWhiteSpace(cashBoxRef.Text);
            // The remainder is written only after cash has been entered. An empty cash box clears
            // credit even if food already has a value.
            if (cashBoxEmpty)
            {
                SetBoxText(creditBoxRef, "");
                return;
            }

            // Example: total 100, cash 30, food 20, not in cari mode. The remainder is 50, written
            // as "50,00".
            double rem = Math.Round(totalprice - ParseBox(txtCash) - ParseBox(txtFood)
                - (WithCari ? ParseBox(txtOnCredit) : 0), 2, MidpointRounding.AwayFromZero);
            // A remainder of zero or less is shown as an empty box, never as 0 or a negative
            // number.
            SetBoxText(creditBoxRef, rem > 0.004 ? FormatMoney(rem) : "");
        }

        private void txtCash_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Under suppression this only recalculates, so programmatic writes cannot start
            // another autofill.
            if (_suppressAutoFill) { Recalculate(); return; }
            AutoFillRemainingIntoCredit();
            Recalculate();
        }

        /// <summary>Parçalı (kredi) kutusuna manuel giriş varsa otomatik dolum devre dışı kalır.</summary>
        private void txtCredit_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_suppressAutoFill) { Recalculate(); return; }
            // Eğer yazı "0.00" ise, kullanıcı yazmıyor demektir, temizle ve edited kapat
            if (txtCredit.Text == "0.00" || txtCredit.Text == "0,00")
            {
                // Clearing through SetBoxText avoids re-entering this handler in its normal
                // branch. Autofill is then allowed again.
                SetBoxText(txtCredit, "");
                _creditUserEdited = false;
                Recalculate();
                return;
            }
            // Any non-empty text the user types pins the credit value. Clearing the box re-enables
            // autofill.
            _creditUserEdited = !string.IsNullOrWhiteSpace(txtCredit.Text);
            Recalculate();
        }

        /// <summary>Yemek kartı alanı değiştiğinde (ve Parçalı'ya manuel yazılmadıysa) Parçalı = kalan otomatik dolar.</summary>
        private void txtFood_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Same suppression rule as the other boxes: programmatic changes only recalculate.
            if (_suppressAutoFill) { Recalculate(); return; }
            if (txtFood != null)
            {
                // Eğer yazı "0.00" ise, kullanıcı yazmıyor demektir, temizle ve edited kapat
                if (txtFood.Text == "0.00" || txtFood.Text == "0,00")
                {
                    SetBoxText(txtFood, "");
                    _foodUserEdited = false;
                    Recalculate();
                    return;
                }
            }
            _foodUserEdited = txtFood != null && !string.IsNullOrWhiteSpace(txtFood.Text);

            // Typing in food refills credit with the new remainder while credit has not been typed
            // by hand.
            if (!_creditUserEdited)
                AutoFillRemainingIntoCredit();

            Recalculate();
        }

        /// <summary>Cari tutarı artık Parçalı alanını değiştirmez; yalnızca toplam/uyarı için hesaplanır.</summary>
        private void txtOnCredit_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Setting the text to empty raises this handler once more, and that second call only
            // recalculates.
            if (txtOnCredit.Text == "0.00")
            {
                txtOnCredit.Text = "";
            }
            Recalculate();
        }
        #endregion

        private void btnCancel_Click(object? sender, RoutedEventArgs? e)
        {
            // Cancelling leaves the result lists as they were before the window opened or after
            // the last successful save.
            DialogResult = false;
            Close();
        }

        private void btnSave_Click(object? sender, RoutedEventArgs? e)
        {
            // Everything is reparsed from the boxes at save time rather than taken from earlier
            // Recalculate results.
            double cash = ParseBox(txtCash);
            double credit = ParseBox(txtCredit);
            double food = ParseBox(txtFood);
            double onCredit = ParseBox(txtOnCredit);

            bool cariOn = WithCari;
            // The on-credit value is only checked in cari mode. Outside it, that box is ignored
            // everywhere.
            if (cash < 0 || credit < 0 || food < 0 || (cariOn && onCredit < 0))
            {
                ThemedMessageBox.Show(this, "Girilen tutarlar negatif olamaz!", "Uyarı!",
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                txtCash.Focus();
                return;
            }
            double sum = Math.Round(cariOn ? (cash + credit + food + onCredit) : (cash + credit + food), 2, MidpointRounding.AwayFromZero);
            // An amount counts as used only above 0.001, so a leftover 0.00 does not count as a
            // payment method.
            int nonZeroFields = 0;
            if (cash > 0.001) nonZeroFields++;
            if (credit > 0.001) nonZeroFields++;
            if (food > 0.001) nonZeroFields++;
            if (cariOn && onCredit > 0.001) nonZeroFields++;

            // A single method is rejected. For example, cash 100 alone against a total of 100
            // cannot be saved here.
            if (nonZeroFields < 2)
            {
                ThemedMessageBox.Show(this, "Parçalı ödeme için en az 2 farklı ödeme yöntemi girin (nakit, kart, yemek kartı…).", "Uyarı!",
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                txtCash.Focus();
                return;
            }
            // The sum must equal the total to the kuruş. Total 100 with cash 60 and credit 39.99
            // gives 99.99 and is rejected below.
            if (Math.Round(sum, 2) > Math.Round(totalprice, 2))
            {
                ThemedMessageBox.Show(this, "Girilen tutarlar satış toplamından büyük olamaz!", "Uyarı!",
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                txtCash.Focus();
                return;
            }
            if (Math.Round(sum, 2) < Math.Round(totalprice, 2))
            {
                ThemedMessageBox.Show(this, "Girilen tutarlar satış toplamından küçük olamaz!", "Uyarı!",
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                txtCash.Focus();
                return;
            }

            // Both lists are rebuilt on every accepted save, so a save retried after abandoning
            // the account dialog does not duplicate entries.
            PaymentHistoryResult.Clear();
            PendingCollections.Clear();
            SelectedAccountId = -1;

            if (cariOn && onCredit > 0.001)
            {
                // The account dialog receives the full sale total, not just the on-credit amount.
                bool? r = WpfOnCreditAddWindow.ShowDialogWithWpfOwner(this, totalprice, out int accId);
                // If no account is chosen, the window stays open with DialogResult unset. The
                // cleared lists stay empty.
                if (r != true || accId <= 0) return;

                SelectedAccountId = accId;
                // In cari mode the whole total is booked as one ON_CREDIT entry. Cash, credit and
                // food become pending collections of method code, amount and note, and only food
                // carries a note text.
                PaymentHistoryResult.Add(new PAYMENTHISTORY { TRANSACTIONID = 0, TYPE = (byte)PaymentMethod.ON_CREDIT, VALUE = Math.Round(totalprice, 2) });
                if (cash > 0.001) PendingCollections.Add(Tuple.Create((int)PaymentMethod.CASH, Math.Round(cash, 2), ""));
                if (credit > 0.001) PendingCollections.Add(Tuple.Create((int)PaymentMethod.CREDIT, Math.Round(credit, 2), ""));
                // Yemek kartı tutarı da bekleyen tahsilatlara eklenir.
                if (food > 0.001) PendingCollections.Add(Tuple.Create((int)PaymentMethod.FOOD, Math.Round(food, 2), "Yemek kartı"));
            }
            else
            {
                // Without cari, each method used becomes its own payment entry. The entries add up
                // exactly to the total.
                if (cash > 0.001) PaymentHistoryResult.Add(new PAYMENTHISTORY { TRANSACTIONID = 0, TYPE = (byte)PaymentMethod.CASH, VALUE = Math.Round(cash, 2) });
                if (credit > 0.001) PaymentHistoryResult.Add(new PAYMENTHISTORY { TRANSACTIONID = 0, TYPE = (byte)PaymentMethod.CREDIT, VALUE = Math.Round(credit, 2) });
                if (food > 0.001) PaymentHistoryResult.Add(new PAYMENTHISTORY { TRANSACTIONID = 0, TYPE = (byte)PaymentMethod.FOOD, VALUE = Math.Round(food, 2) });
            }

            // Setting DialogResult to true makes ShowDialog return true, which signals that the
            // result properties are filled.
            DialogResult = true;
            Close();
        }
    }
}
