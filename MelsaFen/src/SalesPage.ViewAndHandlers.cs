using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.Http;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using MetroFramework;
using MetroFramework.Controls;
using MetroFramework.Forms;
using Newtonsoft.Json;
using System.Windows.Forms.Integration;
using MelsaFen.Business;
using MelsaFen.Component.GeneralPages;
using MelsaFen.Component.SalesPages;
using MelsaFen.CustomerDisplay;
using MelsaFen.Data;
using MelsaFen.Data.utils;
using MelsaFen.Model;
using MelsaFen.Props;
using MelsaFen.utils;
using MelsaFen.utils.GardatixMessageBox;
using MelsaFen.utils.Scale;
using ZXing;
using TextBox = System.Windows.Forms.TextBox;
using Timer = System.Windows.Forms.Timer;
using Newtonsoft.Json.Linq;

namespace MelsaFen
{
    public partial class SalesPage : MetroForm
    {
        // Açık satış sekmelerinin sepetleri; metroTabControl1'in son sekmesi ("Ekle [F3]") sepetsizdir.
        private List<Cart> cart = new List<Cart>();
        private int selectedPage = 0;
        private DBOperations dbo = new DBOperations();
        private Formatter f = new Formatter();
        private int otherPrice = 0;
        private string printerType, printerName, printerTitle, printerSubTitle;
        private int printControl;
        private bool _saleInProgress;
        private int _saleOperationDepth;
        // Kasiyerin gördüğü WPF görünümü formdaki ElementHost'un içindedir (WpfThemeRuntime de onu
        // böyle bulur); WPF tipli alan tutulmaz, böylece sınıf WPF olmayan ortamda da yüklenir.
        private WpfSalesView _wpfView
        {
            get
            {
                // Scans the form's controls on every access and returns null until
                // InitializeWpfOverlay has added the host, so every caller null-checks it or runs
                // only after the overlay exists.
                foreach (ElementHost host in Controls.OfType<ElementHost>())
                    if (host.Child is WpfSalesView view)
                        return view;
                return null;
            }
        }
        // Ödenecek tutar (sepet toplamı, 2 hane); totalAmountlabel1 bunun metnidir.
        private double totalAmountlabel2;
        private bool quicksalesstatuschange, quicksalesstatuseditactive;
        private int quicksalesstatustab = 1;
        private int maxItemCount, quikSalesCount;
        private int screenWidth, screenHeight, screenHeightLimit = 800;
        private FlowLayoutPanel fmp = new FlowLayoutPanel();
        private MetroTabControl quickSalesTabs = new MetroTabControl();
        private Color BlueColor = Color.FromArgb(0, 120, 215);
        private Color GreenColor = Color.FromArgb(0, 166, 81);
        private Color GrayColor = Color.Gray;
        private Font QuickSalesFont = new Font("Segoe UI", 10F, FontStyle.Bold);
        private bool Inhibit;
        private bool isOctopusSystem;
        // Octopus soket adresi; ayar penceresinin varsayılanları (pictureBox3 ile değiştirilir).
        private string IpNumber = "127.0.0.1";
        private int Port = 28015;
        private string Gelen = "";
        private SerialScaleReader _scaleReader;
        private Timer _scaleUiTimer;
        private bool _unitCacheLoaded;
        private UNITDIMENSION _cachedKG, _cachedBarcodeScales;

        public SalesPage()
        {
            InitializeComponent();
            Rectangle screen = Screen.PrimaryScreen.Bounds;
            screenWidth = screen.Width;
            screenHeight = screen.Height;
            // The first sales tab needs a cart from the start; afterwards cart.Count always equals
            // the tab count minus the trailing "Ekle [F3]" tab.
            cart.Add(new Cart());
        }

        /// <summary>
        /// Kasiyerin gördüğü WPF satış görünümünü formun üstüne yerleştirir ve her olayını gizli
        /// WinForms denetimlerinin işleyicisine bağlar.
        /// </summary>
        private void InitializeWpfOverlay()
        {
            // Must run before a WpfSalesView is created inside a WinForms form.
            Program.EnsureWpfApplicationForHybridHost();
            ElementHost host = new ElementHost { Dock = DockStyle.Fill, Child = new WpfSalesView(), BackColor = BackColor };
            Controls.Add(host);
            // The WinForms controls under the host stay alive as state holders; the host only has
            // to cover them.
            host.BringToFront();

            // Başlangıç durumu olaylar bağlanmadan aktarılır, böylece geri yansımaz.
            foreach (object port in cmbTeraziPortu.Items)
                _wpfView.AddScalePort(port.ToString());
            _wpfView.ScalePortIndex = cmbTeraziPortu.SelectedIndex;
            _wpfView.SelectedSalesPriceIndex = salesPriceComboBox.SelectedIndex;
            _wpfView.SetCurrencySymbol(remainderPageButton.Text);
            _wpfView.SetActivePaymentType(0);
            _wpfView.SetSalesTabs(cart.Count, selectedPage);
            _wpfView.SetQuickSalesTabs(quickSalesTabs.TabPages.Cast<TabPage>().Select(t => t.Text).ToList());
            _wpfView.SetQuickSalesVisible(quicksalesstatuschange);
            RefreshWpfQuickSales();

            _wpfView.CloseRequested += (s, e) => Close();
            _wpfView.MinimizeRequested += (s, e) => WindowState = FormWindowState.Minimized;
            _wpfView.HelpClicked += HelpButton_Click;
            _wpfView.KeyboardClicked += keyboardButton_Click;
            _wpfView.CurrencyClicked += RemainderPageButton_Click;
            _wpfView.SearchClicked += filterProductByNameButton_Click;
            _wpfView.ClearCartClicked += ClearCartButton_Click;
            _wpfView.RemoveProductClicked += RemoveProductButton_Click;
            _wpfView.SubmitClicked += SubmitButton_Click;
            _wpfView.PackageClicked += PaketServisButton_Click;
            _wpfView.PrintClicked += PrintButton_Click;
            _wpfView.ReturnClicked += ProductReturnButton_Click;
            _wpfView.DiscountClicked += discountTile_Click;
            _wpfView.SeePriceClicked += SeePriceButton_Click;
            _wpfView.MiscClicked += addCashButton_Click;
            // Selecting the last tab lets metroTabControl1_SelectedIndexChanged insert the new
            // sales tab and cart, so the add logic lives in one place.
            _wpfView.AddSalesTabClicked += (s, e) => metroTabControl1.SelectedIndex = metroTabControl1.TabCount - 1;
            _wpfView.ToggleQuickSalesClicked += (s, e) =>
            {
                QuicksalesOpenCloseMetroTile_Click(s, e);
                _wpfView.SetQuickSalesVisible(dbo.QuickSalesStatus());
                RefreshWpfQuickSales();
            };
            _wpfView.SalesTabChanged += (s, index) => metroTabControl1.SelectedIndex = index;
            _wpfView.SalesTabCloseRequested += (s, index) => removeNewSalesPage(index);
            _wpfView.QuickSalesTabChanged += (s, index) =>
            {
                // Setting the same index raises no SelectedIndexChanged, so the handler is called
                // directly to still reload that tab's tiles.
                if (quickSalesTabs.SelectedIndex != index) quickSalesTabs.SelectedIndex = index;
                else QuickSalesTabs_SelectedIndexChanged(quickSalesTabs, EventArgs.Empty);
            };
            _wpfView.QuickSalesTabRenamed += (s, tab) => RenameQuickSalesTab(tab.Item1, tab.Item2);
            _wpfView.QuickSalesImageChanged += WpfView_QuickSalesImageChanged;
            _wpfView.QuickSalesRemoveBarcodesRequested += (s, e) =>
            {
                foreach (string barcode in e.Barcodes)
                    dbo.DeleteQuickSalesProduct(barcode);
                createBox();
                _wpfView.ClearQuickSalesRemoveSelection();
                RefreshWpfQuickSales();
            };
            _wpfView.QuickSalesEditModeChanged += (s, on) =>
            {
                if (on) AddProductQuickSalesFunction(s, EventArgs.Empty);
                else CloseEditQuickSales(s, EventArgs.Empty);
                RefreshWpfQuickSales();
            };
            _wpfView.PaymentTypeChanged += (s, code) =>
            {
                // WPF kodları: 0 nakit, 1 kart, 2 cari, 3 parçalı, 4 yemek kartı, 8 ÖKC'de öde (hiçbir radyo).
                cashRadio.Checked = code == 0;
                creditCardRadio.Checked = code == 1;
                onCreditRadio.Checked = code == 2;
                partialRadio.Checked = code == 3;
                foodCardRadio.Checked = code == 4;
            };
            _wpfView.SalesPriceChanged += (s, index) =>
            {
                // The combo box handler may revert the selection, which is why the view is re-read
                // against it right after.
                salesPriceComboBox.SelectedIndex = index;
                // Kullanıcı vazgeçerse gizli liste eski fiyata döner; görünüm de ona uyar.
                if (_wpfView.SelectedSalesPriceIndex != salesPriceComboBox.SelectedIndex)
                    _wpfView.SelectedSalesPriceIndex = salesPriceComboBox.SelectedIndex;
            };
            _wpfView.ScalePortChanged += (s, index) => cmbTeraziPortu.SelectedIndex = index;
            _wpfView.ScaleSettingsRequested += (s, e) =>
            {
                OpenScaleSettingsDialog();
                _wpfView.ScalePortIndex = cmbTeraziPortu.SelectedIndex;
            };
            _wpfView.GridDoubleClicked += salesGrid_DoubleClick;
            _wpfView.GridClicked += (s, e) => SyncWpfSelectionToGrid();
            _wpfView.CartItemQuantityChangeRequested += WpfView_CartItemQuantityChangeRequested;
            // Each WPF text write lands in a hidden box whose TextChanged handler writes back only
            // when the texts differ, so the round trip stops after one step.
            _wpfView.BarcodeTextChanged += (s, e) => barcodeTextBox.Text = _wpfView.BarcodeText;
            _wpfView.AmountTextChanged += (s, e) => amountTextBox.Text = _wpfView.AmountText;
            _wpfView.ReceivedMoneyTextChanged += (s, e) => remainderTextBox.Text = _wpfView.ReceivedMoneyText;
            _wpfView.BarcodeKeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Return)
                    AddBarcode((_wpfView.BarcodeText ?? "").Trim());
            };
            _wpfView.FKeyPressed += SalesPage_KeyDown;

            updateListView();
        }

        /// <summary>
        /// Sepeti gizli tabloya ve WPF tabloya yazar, toplamı günceller ve müşteri ekranına gönderir.
        /// </summary>
        private void updateListView()
        {
            List<SalesGridItem> items = BuildSalesGridItemsFromCart();
            SyncHiddenSalesGridFromItems(items);
            _wpfView?.RefreshGridItems(items);
            // Guards against a selectedPage past the end during tab changes; e.g. a total of
            // 12.345 is shown as 12.35 and used for change.
            totalAmountlabel2 = selectedPage < cart.Count ? Math.Round(cart[selectedPage].totalPrice, 2) : 0;
            totalAmountlabel1.Text = totalAmountlabel2.ToString("0.00");
            PublishCustomerDisplay();
        }

        /// <summary>
        /// Okutulan barkodu (miktar kutusundaki adetle) seçili sepete ekler. Octopus açıksa barkod
        /// ayrıca Octopus programına gönderilir.
        /// </summary>
        private void AddBarcode(string barcode)
        {
            if (!string.IsNullOrWhiteSpace(barcode))
            {
                double pieces;
                // Empty, non-numeric or zero input gives a null piece count, which leaves the
                // quantity choice to Cart.AddToCart.
                double? pieceCount = double.TryParse(amountTextBox.Text, out pieces) && pieces > 0 ? pieces : (double?)null;
                // Octopus is told only about barcodes the cart actually accepted.
                if (cart[selectedPage].AddToCart(this, barcode, true, otherPrice, 0, pieceCount) && isOctopusSystem)
                {
                    sendToSocketOctopus(barcode);
                    sendingBarcodes.Add(barcode);
                }
            }
            // Inputs are cleared even for a blank barcode, so Enter on whitespace simply resets
            // the fields.
            barcodeTextBox.Text = string.Empty;
            amountTextBox.Text = string.Empty;
            updateListView();
            FocusSalesBarcodeInput();
        }

        private void FocusSalesBarcodeInput()
        {
            if (_wpfView != null)
            {
                // Focusing must never break a sales action, so errors from the WPF view are
                // ignored here.
                try { _wpfView.FocusBarcode(); } catch { }
            }
            else if (barcodeTextBox.CanFocus)
                barcodeTextBox.Focus();
        }

        /// <summary>
        /// Satış ekranı açıkken ana ekran gizli kalır; bir diyalog onu öne getirdiyse yeniden gizlenir
        /// ve satış ekranı öne alınır.
        /// </summary>
        private void ReassertMainHiddenAndSalesInFront()
        {
            try
            {
                // Takes a list first, then hides each main page, so the hiding does not change the
                // sequence being walked.
                foreach (MainPage main in Application.OpenForms.OfType<MainPage>().Where(m => m.Visible).ToList())
                    main.Hide();
                // A closed or hidden sales page must not be pulled to the front.
                if (IsDisposed || !Visible)
                    return;
                BringToFront();
                Activate();
            }
            catch { }
        }

        private void PublishCustomerDisplay()
        {
            // Customer display errors are ignored so they cannot interrupt a sale; with no valid
            // page the cart passed is null.
            try { CustomerDisplayService.Instance.PublishCart(selectedPage < cart.Count ? cart[selectedPage] : null, otherPrice); }
            catch { }
        }

        public void RefreshYouTubeUi()
        {
            _wpfView?.RefreshYouTubeButtonState();
        }

        private void SelectSalesPage(int index)
        {
            selectedPage = index;
            updateListView();
            _wpfView?.SetSalesTabs(cart.Count, selectedPage);
            FocusSalesBarcodeInput();
        }

        /// <summary>Satışı biten ya da kapatılan ek satış sekmesini sepetiyle birlikte kaldırır.</summary>
        private void removeNewSalesPage(int index)
        {
            // At least one cart always remains; out-of-range indexes are ignored.
            if (index < 0 || index >= cart.Count || cart.Count < 2)
                return;
            // While Inhibit is set, metroTabControl1_SelectedIndexChanged ignores the index shifts
            // caused by removal; otherwise the selection could land on the add tab and open a new
            // cart.
            Inhibit = true;
            cart.RemoveAt(index);
            metroTabControl1.TabPages.RemoveAt(index);
            // Titles are renumbered so they stay 1-based and gapless, e.g. after removing tab 2 of
            // 3, the old "3." becomes "2. Satış Ekranı".
            for (int i = 0; i < cart.Count; i++)
                metroTabControl1.TabPages[i].Text = (i + 1) + ". Satış Ekranı";
            // Açık kalan sekme korunur; kapanan sekme açıksa bir öncekine geçilir.
            int next = selectedPage > index ? selectedPage - 1 : selectedPage == index ? Math.Max(0, index - 1) : selectedPage;
            metroTabControl1.SelectedIndex = next;
            Inhibit = false;
            // Called after Inhibit is cleared so the grid, total and WPF tabs follow the new
            // selection.
            SelectSalesPage(next);
        }

        private void metroTabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            int index = metroTabControl1.SelectedIndex;
            // An index of -1 occurs when no tab is selected.
            if (Inhibit || index < 0)
                return;
            // Son sekme "Ekle [F3]": önüne yeni bir satış sekmesi ve boş sepet açılır.
            if (index == metroTabControl1.TabCount - 1)
            {
                Inhibit = true;
                cart.Add(new Cart());
                metroTabControl1.TabPages.Insert(index, new MetroTabPage { Text = (index + 1) + ". Satış Ekranı" });
                // Inserting before the selected tab can move the selection, so the new tab is
                // selected again explicitly.
                metroTabControl1.SelectedIndex = index;
                Inhibit = false;
            }
            SelectSalesPage(index);
        }

        public static bool HasCartLineItemsForOdeal(SalesPage page)
        {
            // A static helper so other code can check whether the selected cart has lines without
            // access to this form's private fields.
            return page != null && page.selectedPage >= 0 && page.selectedPage < page.cart.Count
                && page.cart[page.selectedPage].cartList.Count > 0;
        }

        public static void StampPaymentTransactionIds(List<PAYMENTHISTORY> payments, long transactionId)
        {
            // A null list is a no-op and null entries are skipped.
            if (payments == null)
                return;
            foreach (PAYMENTHISTORY payment in payments)
                if (payment != null)
                    payment.TRANSACTIONID = transactionId;
        }

        /// <summary>
        /// Cari satışta müşterinin borcunu (satış tutarı) ve parçalı ödemede alınan her tahsilatı
        /// (nakit 0 / kart 1 / yemek kartı 4, eksi tutar) satışın işlem numarasıyla ACCOUNTHISTORY'ye yazar.
        /// </summary>
        public static void CommitOnCreditAccountLinks(DBOperations dbo, long transactionId, double total, int accountId, List<Tuple<int, double, string>> pendingCollections)
        {
            if (accountId <= 0)
                return;
            // The sale is written as a positive debt; each collection below is written as a
            // negative amount against the same transaction.
            dbo.AddAccountHistory(accountId, DateTime.Now, (int)Constants.ACCOUNT_HISTORY_TYPE.SALE, 0, total, "", transactionId);
            if (pendingCollections == null)
                return;
            foreach (Tuple<int, double, string> collection in pendingCollections)
                if (collection != null && collection.Item2 > 0.0001)
                    dbo.AddAccountHistory(accountId, DateTime.Now, (int)Constants.ACCOUNT_HISTORY_TYPE.PAYMENT, collection.Item1, -collection.Item2, collection.Item3 ?? "", transactionId);
        }

        /// <summary>Sepet tutarı cihazdan okunan Token fiş limitini aşıyorsa uyarır ve true döner.</summary>
        public static bool TryShowTokenLocalLimitBlock(IWin32Window owner, List<BARCODEDIMENSION> cartList, double total)
        {
            double? limit = TokenIntegrationHelper.GetCachedReceiptLimitTl();
            // With no limit or a limit of zero or less, nothing is blocked; a total equal to the
            // limit passes.
            if (!limit.HasValue || limit.Value <= 0 || total <= limit.Value)
                return false;
            GardatixMessageBox.Show(owner, "\n\n" + TranslateHelper.checkAndTranslate("Fiş limiti aşıldı.") + " " + total.ToString("N2") + " TL > " + limit.Value.ToString("N2") + " TL",
                "Fiş Limiti", MessageBoxButtons.OK, MessageBoxIcon.Warning, true);
            return true;
        }

        /// <summary>Kablosuz bulut modunda Token'ın döndürdüğü sebep, cihaz hatası kalıbına sokulmadan gösterilir.</summary>
        public static bool IsTokenWirelessPassThroughError(string error)
        {
            return !string.IsNullOrWhiteSpace(error) && TokenIntegrationHelper.IsWirelessCloudMode();
        }

        // ───────── Hızlı satış kutucukları ─────────

        private Button CreateQuickSalesButton(string barcode, string text)
        {
            // Tiles are 1.5 times as wide as tall with integer division: 57 high gives 85 wide, 74
            // high gives 111 wide.
            int height = screenHeight < screenHeightLimit ? 57 : 74;
            Button btn = new Button
            {
                Name = barcode ?? "",
                Text = text,
                TabIndex = flowLayoutPanel2.Controls.Count,
                Size = new Size(height * 3 / 2, height),
                Margin = new Padding(3),
                FlatStyle = FlatStyle.Flat,
                Font = QuickSalesFont,
                ForeColor = Color.White,
                BackColor = string.IsNullOrEmpty(barcode) ? GreenColor : BlueColor
            };
            btn.FlatAppearance.BorderSize = 0;
            btn.Click += butonClick;
            btn.MouseEnter += ButtonMouseEnter;
            btn.MouseLeave += ButtonMouseLeave;
            if (!string.IsNullOrEmpty(barcode))
            {
                ApplyQuickSalesImage(btn, barcode);
                UpdateButtonContextMenu(btn);
            }
            return btn;
        }

        private string GetQuickSalesImagesDir()
        {
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "QuickSalesImages");
            // Creating an existing directory does nothing, so this is safe to call on every
            // lookup.
            Directory.CreateDirectory(dir);
            return dir;
        }

        private string GetQuickSalesImagePath(string barcode)
        {
            if (string.IsNullOrEmpty(barcode))
                return null;
            // The first existing file in this extension order wins.
            foreach (string ext in new[] { ".png", ".jpg", ".jpeg", ".bmp" })
            {
                string path = Path.Combine(GetQuickSalesImagesDir(), barcode + ext);
                if (File.Exists(path))
                    return path;
            }
            return null;
        }

        private void ApplyQuickSalesImage(Button btn, string barcode)
        {
            string path = GetQuickSalesImagePath(barcode);
            if (path == null)
                return;
            // Dosya kilitlenmesin (sonra silinebilsin) diye resim bellekten yüklenir.
            btn.BackgroundImage = Image.FromStream(new MemoryStream(File.ReadAllBytes(path)));
            btn.BackgroundImageLayout = ImageLayout.Zoom;
            btn.TextAlign = ContentAlignment.BottomCenter;
        }

        /// <summary>WPF kutucuklarını gizli WinForms kutucuklarından yeniden kurar; tıklama aynı işleyiciye gider.</summary>
        private void RefreshWpfQuickSales()
        {
            if (_wpfView == null)
                return;
            _wpfView.ClearQuickSalesButtons();
            // Works on a list copy because a tile click can rebuild flowLayoutPanel2.
            foreach (Button tile in flowLayoutPanel2.Controls.OfType<Button>().ToList())
            {
                Button target = tile;
                // quicksalesstatustab is 1-based; the WPF view takes a 0-based tab index.
                _wpfView.AddQuickSalesButton(target.Text, target.Name, GetQuickSalesImagePath(target.Name), quicksalesstatustab - 1,
                    (barcode, editMode) => { butonClick(target, EventArgs.Empty); RefreshWpfQuickSales(); });
            }
            // Düzenleme modunda başlık "Kutucuk Ekle" düğmesini taşır (fmp'de 2'den fazla denetim).
            if (fmp.Controls.Count > 2)
                _wpfView.AddQuickSalesButton(TranslateHelper.checkAndTranslate("Kutucuk Ekle"), null, null, quicksalesstatustab - 1,
                    (barcode, editMode) => { ProductAddCount(fmp, EventArgs.Empty); RefreshWpfQuickSales(); });
        }

        private void WpfView_QuickSalesImageChanged(object sender, Tuple<string, string> image)
        {
            try
            {
                // The old image is removed first, whatever its extension; otherwise a file with an
                // earlier extension in the lookup order would still be shown.
                DeleteQuickSalesImage(image.Item1);
                // Boş yol resmin kaldırılması demektir.
                if (!string.IsNullOrEmpty(image.Item2))
                    File.Copy(image.Item2, Path.Combine(GetQuickSalesImagesDir(), image.Item1 + Path.GetExtension(image.Item2)), true);
            }
            catch (Exception ex)
            {
                GardatixMessageBox.Show(this, "\n\nResim eklenirken hata oluştu: " + ex.Message, "Hata!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            // Tiles are rebuilt even after a failed copy so they show what is actually on disk.
            createBox();
            RefreshWpfQuickSales();
        }

        private void QuickSalesTabs_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The tab number passed on is 1-based.
            QuickSalesTabsFunction(sender, e, quickSalesTabs.SelectedIndex + 1);
            RefreshWpfQuickSales();
            FocusSalesBarcodeInput();
        }

        private void RenameTabMenuItem_Click(object sender, EventArgs e)
        {
            if (quickSalesTabs.SelectedIndex < 0)
                return;
            string name = ShowInputDialog(TranslateHelper.checkAndTranslate("Tab Adı"), quickSalesTabs.SelectedTab.Text);
            if (!string.IsNullOrWhiteSpace(name))
                RenameQuickSalesTab(quickSalesTabs.SelectedIndex, name);
            FocusSalesBarcodeInput();
        }

        private void RenameQuickSalesTab(int index, string name)
        {
            if (index < 0 || index >= quickSalesTabs.TabPages.Count)
                return;
            // The index is stored as a short; any larger tab count would not fit.
            dbo.SaveQuickSalesTabName((short)index, name);
            quickSalesTabs.TabPages[index].Text = name.Trim();
            _wpfView?.UpdateQuickSalesTabLabel(index, name.Trim());
        }

        // ───────── Designer'ın bağladığı işleyiciler ─────────

        private void SalesPage_Shown(object sender, EventArgs e)
        {
            ReassertMainHiddenAndSalesInFront();
            FocusSalesBarcodeInput();
        }

        private void SalesPage_Activated(object sender, EventArgs e)
        {
            FocusSalesBarcodeInput();
        }

        private void SalesPage_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The scale port, the Token indicator and the customer display are released for every
            // close reason; only a user close changes the navigation.
            CloseScaleSerialPort();
            try { _wpfView?.TeardownTokenUsbStatusIndicator(); } catch { }
            try { CustomerDisplayService.Instance.ShowIdle(); } catch { }
            if (e.CloseReason != CloseReason.UserClosing)
                return;
            // Kasiyer satış ekranından çıkınca giriş ekranına döner; diğerleri ana ekrana.
            if (string.Equals(MainPage.user?.FirstOrDefault()?.STATUS, "Kasiyer", StringComparison.OrdinalIgnoreCase))
                MainPageNavigator.ExitToLoginFromCashierSales(this);
            else
                MainPageNavigator.ShowMainPageAfterChildClose(this);
        }

        /// <summary>F1 satış, F2 çıktı al, F3 yeni satış, F5 indirim, F6 iade, F8 yardım, F9 sepeti temizle, F10 ürün sil, F11 fiyat gör.</summary>
        private void SalesPage_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.F1: SubmitButton_Click(sender, e); break;
                // F2 prints only when printControl is 3; otherwise the key is still marked
                // handled.
                case Keys.F2: if (printControl == 3) PrintButton_Click(sender, e); break;
                case Keys.F3: metroTabControl1.SelectedIndex = metroTabControl1.TabCount - 1; break;
                case Keys.F5: discountTile_Click(sender, e); break;
                case Keys.F6: ProductReturnButton_Click(sender, e); break;
                case Keys.F8: HelpButton_Click(sender, e); break;
                case Keys.F9: ClearCartButton_Click(sender, e); break;
                case Keys.F10: RemoveProductButton_Click(sender, e); break;
                case Keys.F11: SeePriceButton_Click(sender, e); break;
                // Unlisted keys return before Handled is set, so they keep their normal behaviour.
                default: return;
            }
            e.Handled = true;
        }

        private async void SubmitButton_Click(object sender, EventArgs e)
        {
            await SubmitSaleAsync();
        }

        private void PrintButton_Click(object sender, EventArgs e)
        {
            printerButton_Click(sender, e);
        }

        /// <summary>Paket servis satışı: nakit (5) ya da kart seçiliyse kart (6) ödeme satırıyla kaydedilir.</summary>
        private void PaketServisButton_Click(object sender, EventArgs e)
        {
            // Ignored while another sale is running or when the selected cart is empty.
            if (!_saleInProgress && cart[selectedPage].cartList.Count > 0)
            {
                byte type = creditCardRadio.Checked ? PaymentTypeCodes.PackageCard : PaymentTypeCodes.PackageCash;
                long transactionId = dbo.NewTransactionId();
                // The single payment row takes the rounded total shown to the cashier.
                List<PAYMENTHISTORY> payments = new List<PAYMENTHISTORY> { new PAYMENTHISTORY { TRANSACTIONID = transactionId, TYPE = type, VALUE = totalAmountlabel2 } };
                try
                {
                    cart[selectedPage].submitSales(transactionId, type, dbo.GetPrintControl(), dbo.GetPrinterName(), dbo.GetPrintType(), dbo.GetPrintTitle(), dbo.GetPrintSubTitle(), otherPrice, payments);
                }
                catch (Exception ex)
                {
                    Logger.Error("PaketServis", ex.Message);
                    GardatixMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate(ex.Message), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButtons.OK, MessageBoxIcon.Warning, true);
                }
                // Runs whether or not submitSales threw; the first sales tab is never closed here.
                remainderTextBox.Text = "";
                updateListView();
                if (selectedPage != 0)
                    removeNewSalesPage(selectedPage);
            }
            FocusSalesBarcodeInput();
        }

        private string SelectedCartBarcode()
        {
            // The WPF selection is copied first so the hidden grid row matches what the cashier
            // picked.
            SyncWpfSelectionToGrid();
            return salesGrid.SelectedRows.Count > 0 ? salesGrid.SelectedRows[0].Cells["BARCODE"].Value?.ToString() : null;
        }

        private void ClearCartButton_Click(object sender, EventArgs e)
        {
            cart[selectedPage].ClearCart();
            remainderTextBox.Text = "";
            updateListView();
            FocusSalesBarcodeInput();
        }

        private void RemoveProductButton_Click(object sender, EventArgs e)
        {
            string barcode = SelectedCartBarcode();
            if (barcode != null)
                cart[selectedPage].removeFromCart(barcode, otherPrice);
            updateListView();
            FocusSalesBarcodeInput();
        }

        /// <summary>Seçili satırın miktarını miktar kutusundaki değere çevirir (KG ürünlerde gram).</summary>
        private void changeAmountButton_Click(object sender, EventArgs e)
        {
            string barcode = SelectedCartBarcode();
            double quantity;
            // Nothing changes unless a row is selected and the input parses as a quantity above
            // zero.
            if (barcode != null && Formatter.TryParseCashInput(amountTextBox.Text, out quantity) && quantity > 0)
            {
                cart[selectedPage].changeAmount(barcode, quantity, otherPrice);
                amountTextBox.Text = string.Empty;
                updateListView();
            }
            FocusSalesBarcodeInput();
        }

        private void WpfView_CartItemQuantityChangeRequested(object sender, CartQuantityChangeEventArgs e)
        {
            // System sales lines are not adjusted with the plus and minus buttons.
            if (DBOperations.IsSystemSalesBarcode(e.Barcode))
                return;
            if (e.Delta > 0)
                cart[selectedPage].AddToCart(this, e.Barcode, true, otherPrice);
            else
                cart[selectedPage].decrementFromCart(e.Barcode, -e.Delta, otherPrice);
            updateListView();
        }

        /// <summary>Çift tıklanan ürün düzenleme ekranında açılır; sepet satırı yeni bilgileriyle aynı miktarda yeniden kurulur.</summary>
        private void salesGrid_DoubleClick(object sender, EventArgs e)
        {
            string barcode = SelectedCartBarcode();
            // System lines and barcodes with no product record cannot be edited.
            if (string.IsNullOrEmpty(barcode) || DBOperations.IsSystemSalesBarcode(barcode) || dbo.GetProduct(barcode) == null)
                return;
            Component.StockPages.WpfAddEditProductWindow.ShowDialogFromWinForms(this, barcode);
            Cart current = cart[selectedPage];
            // The line and total are captured before removal so they can be put back if re-adding
            // fails.
            BARCODEDIMENSION line = current.cartList.First(x => x.BARCODE == barcode);
            double totalBefore = current.totalPrice;
            current.removeFromCart(barcode, otherPrice);
            // The old quantity is passed twice so the refreshed line keeps the same amount with
            // the new product data.
            if (!current.AddToCart(this, barcode, true, otherPrice, line.QUANTITY, line.QUANTITY))
            {
                current.cartList.Add(line);
                current.totalPrice = totalBefore;
            }
            updateListView();
            FocusSalesBarcodeInput();
        }

        private void filterProductByNameButton_Click(object sender, EventArgs e)
        {
            WpfGetProductByNameWindow window = new WpfGetProductByNameWindow();
            ShowWpfDialog(window);
            if (!string.IsNullOrEmpty(window.SelectedBarcode))
                AddBarcode(window.SelectedBarcode);
        }

        private void SeePriceButton_Click(object sender, EventArgs e)
        {
            ShowWpfDialog(new WpfSeePriceWindow());
        }

        private void RemainderPageButton_Click(object sender, EventArgs e)
        {
            ShowWpfDialog(new WpfRemainderWindow(totalAmountlabel2));
        }

        private void RemainderPageButton_Enter(object sender, EventArgs e)
        {
            FocusSalesBarcodeInput();
        }

        private void ProductReturnButton_Click(object sender, EventArgs e)
        {
            ShowWpfDialog(new WpfPartialReturnWindow(dbo.GetPrinterName(), dbo.GetPrintType(), dbo.GetPrintTitle(), dbo.GetPrintSubTitle()));
        }

        private void HelpButton_Click(object sender, EventArgs e)
        {
            WpfPageInfoWindow.ShowDialogFromWinForms(this, TranslateHelper.checkAndTranslate("Yardım"), PagesHelper.SalesPageComment);
            FocusSalesBarcodeInput();
        }

        private bool? ShowWpfDialog(System.Windows.Window window)
        {
            // Setting the owner keeps the WPF dialog modal over this form.
            new System.Windows.Interop.WindowInteropHelper(window).Owner = Handle;
            bool? result = window.ShowDialog();
            // A dialog can bring the main page back, so it is hidden again after every dialog.
            ReassertMainHiddenAndSalesInFront();
            FocusSalesBarcodeInput();
            return result;
        }

        private void CashRadio_CheckedChanged(object sender, EventArgs e)
        {
            FocusSalesBarcodeInput();
        }

        private void CreditCardRadio_CheckedChanged(object sender, EventArgs e)
        {
            FocusSalesBarcodeInput();
        }

        private void BarcodeTextBox_TextChanged(object sender, EventArgs e)
        {
            if (_wpfView != null && _wpfView.BarcodeText != barcodeTextBox.Text)
                _wpfView.BarcodeText = barcodeTextBox.Text;
        }

        private void BarcodeTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar != (char)Keys.Return)
                return;
            e.Handled = true;
            AddBarcode(barcodeTextBox.Text.Trim());
        }

        private void AmountTextBox_TextChanged(object sender, EventArgs e)
        {
            if (_wpfView != null && _wpfView.AmountText != amountTextBox.Text)
                _wpfView.AmountText = amountTextBox.Text;
        }

        /// <summary>Miktar kutusu yalnız rakam alır, en çok 5 hane.</summary>
        private void AmountTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Control keys always pass; the box then holds at most five digits, so typed
            // quantities are whole numbers up to 99999.
            if (!char.IsControl(e.KeyChar) && (!char.IsDigit(e.KeyChar) || amountTextBox.Text.Length >= 5))
                e.Handled = true;
        }

        /// <summary>Enter: sepette seçili satır varsa miktarını değiştirir, yoksa barkoda geçer.</summary>
        private void AmountTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return)
                return;
            e.SuppressKeyPress = true;
            // The barcode check also pulls the WPF selection into the hidden grid first.
            if (SelectedCartBarcode() != null)
                changeAmountButton_Click(sender, e);
            else
                FocusSalesBarcodeInput();
        }

        private void TotalAmountlabel1_TextChanged(object sender, EventArgs e)
        {
            if (_wpfView != null)
                _wpfView.TotalAmountText = totalAmountlabel1.Text;
            // A new total changes the change amount, so it is recalculated even with the received
            // text unchanged.
            RemainderTextBox_TextChanged(sender, e);
        }

        /// <summary>Alınan paraya göre para üstünü ya da alınacak kalan tutarı gösterir.</summary>
        private void RemainderTextBox_TextChanged(object sender, EventArgs e)
        {
            if (_wpfView != null && _wpfView.ReceivedMoneyText != remainderTextBox.Text)
                _wpfView.ReceivedMoneyText = remainderTextBox.Text;
            double received;
            // Blank or unparsable input clears both change displays instead of showing a stale
            // value.
            if (string.IsNullOrWhiteSpace(remainderTextBox.Text) || !Formatter.TryParseCashInput(remainderTextBox.Text, out received))
            {
                remainderLabel.Text = "";
                _wpfView?.SetChangeDisplay("", Color.Black);
                return;
            }
            // Example: a total of 37.50 and 50 received gives 12.50 to return; 30 received gives
            // -7.50, shown as 7.50 still to collect.
            double change = Math.Round(received - totalAmountlabel2, 2);
            if (change < 0)
            {
                remainderLabel.Text = (-change).ToString("0.00") + TranslateHelper.checkAndTranslate("TL daha alınacak.");
                remainderLabel.ForeColor = Color.Red;
            }
            else if (change == 0)
            {
                remainderLabel.Text = TranslateHelper.checkAndTranslate("Para üstü tam alındı.");
                remainderLabel.ForeColor = Color.Green;
            }
            else
            {
                remainderLabel.Text = change.ToString("0.00") + TranslateHelper.checkAndTranslate("TL para üstü verilecek.");
                remainderLabel.ForeColor = Color.Black;
            }
            _wpfView?.SetChangeDisplay(change.ToString("0.00") + " ₺", remainderLabel.ForeColor);
        }

        /// <summary>Rakam, silme ve tek bir ondalık ayıracı ('.' ya da ',').</summary>
        private void RemainderTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            bool separator = e.KeyChar == '.' || e.KeyChar == ',';
            if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar) && !separator)
                e.Handled = true;
            // Either separator counts, so "12,5" rejects a following '.' as well as ','.
            if (separator && (remainderTextBox.Text.IndexOf('.') > -1 || remainderTextBox.Text.IndexOf(',') > -1))
                e.Handled = true;
        }
    }
}
