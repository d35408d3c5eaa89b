/*
 * Builds the settings window's whole WPF visual tree in code and keeps each control the page logic
 * needs in an internal field. InitializeComponent lays out a close button across the top, a
 * scrollable column of tab buttons on the left and a single-cell Grid that fills the rest. Each
 * Build*Page method then adds one collapsed page to that Grid. Small static helpers create a
 * control, append it to the given panel and attach any handler, so the order of calls is the
 * on-screen order. Handlers are attached by name as controls are created; nothing here loads
 * values or makes a page visible.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;

namespace MelsaFen.Component.GeneralPages
{
    public partial class WpfSettingsWindow : Window
    {
        /// <summary>
        /// Close button docked along the top edge, above both the tab column and the page area.
        /// </summary>
        internal Button btnChromeClose;
        /// <summary>
        /// Navigation column: TabContainer must exist before AddTabButton runs, because each new
        /// tab button is appended to it. The fourteen buttons below carry the key strings from
        /// InitializeComponent in their Tag. Those keys do not always match the field names; the
        /// printer tab's key is "PointOfSale".
        /// </summary>
        internal StackPanel TabContainer;
        internal Button btnTabQuickSales;
        internal Button btnTabPrinter;
        internal Button btnTabLabels;
        internal Button btnTabMultiPrice;
        internal Button btnTabStockTools;
        internal Button btnTabLanguage;
        internal Button btnTabTheme;
        internal Button btnTabKdvRates;
        internal Button btnTabBarcode;
        internal Button btnTabOdeal;
        internal Button btnTabAppMode;
        internal Button btnTabLicense;
        internal Button btnTabMobileAccess;
        internal Button btnTabCustomerDisplay;
        /// <summary>
        /// First child of the content Grid and collapsed at start. Because it is added before every
        /// page, any page made visible draws above it in the shared cell.
        /// </summary>
        internal WindowsFormsHost HostPanel;

        /// <summary>
        /// Multi-price page, a plain collapsed StackPanel from AddPage. Its two radios use group
        /// "MultiPrice", so they exclude each other but not the identically captioned radios on the
        /// stock page.
        /// </summary>
        internal StackPanel pnlMultiPrice;
        internal RadioButton radMultiPriceOff;
        internal RadioButton radMultiPriceOn;
        internal Button btnSaveMultiPrice;

        /// <summary>
        /// The ScrollViewer is the element that sits in the content Grid, so page visibility has to
        /// be switched on scrStockTools, not on the inner pnlStockTools body.
        /// </summary>
        internal ScrollViewer scrStockTools;
        internal StackPanel pnlStockTools;
        internal Button btnStockImportSettings;
        internal Button btnStockExportSettings;
        internal Button btnStockResetSettings;
        internal RadioButton radPaginationOff;
        internal RadioButton radPaginationOn;
        internal Button btnSavePagination;

        /// <summary>
        /// Quick-sales page: one activation checkbox and five radios from 20 to 40 in steps of 5,
        /// all in group "QuickSales", so at most one layout size is checked.
        /// </summary>
        internal StackPanel pnlQuickSales;
        internal CheckBox chkQuickSalesActive;
        internal RadioButton optQuickSales20;
        internal RadioButton optQuickSales25;
        internal RadioButton optQuickSales30;
        internal RadioButton optQuickSales35;
        internal RadioButton optQuickSales40;
        internal Button btnSaveQuickSales;

        /// <summary>
        /// KDV-rate page: the ListBox is fixed at 160 units high, and txtNewKdvRate is a free-text
        /// entry whose content the add and remove handlers work with.
        /// </summary>
        internal StackPanel pnlKdvRates;
        internal ListBox lstKdvRates;
        internal TextBox txtNewKdvRate;
        internal Button btnKdvAdd;
        internal Button btnKdvRemove;
        internal Button btnSaveKdvRates;

        /// <summary>
        /// Language combo items are added in the order Türkçe, English, Arabic, so SelectedIndex 0,
        /// 1 and 2 map to those three.
        /// </summary>
        internal StackPanel pnlLanguage;
        internal ComboBox cmbLanguage;
        internal Button btnSaveLanguage;

        /// <summary>
        /// Barcode page container; BuildBarcodePage leaves it empty.
        /// </summary>
        internal StackPanel pnlBarcode;

        /// <summary>
        /// Printer page: scrollPrinterSettings is the Grid child and pnlPrinterSettings its body.
        /// The preview TextBlocks from lblPreviewTitle on start with empty text.
        /// </summary>
        internal ScrollViewer scrollPrinterSettings;
        internal StackPanel pnlPrinterSettings;
        internal ComboBox cmbPrinterSelect;
        internal RadioButton optPrintPos58;
        internal RadioButton optPrintPos80;
        internal RadioButton optPrintOldLabel;
        internal RadioButton optPrintNewLabel;
        internal RadioButton optPrintAlways;
        internal RadioButton optPrintWithButton;
        internal RadioButton optPrintNever;
        internal CheckBox chkPackageServiceReceipt;
        internal CheckBox chkCashDrawer;
        internal Button btnTestCashDrawer;
        internal TextBox txtScaleBegin;
        internal TextBox txtScaleEnd;
        internal ComboBox cmbScaleType;
        internal TextBox txtPrintTitle;
        internal TextBox txtPrintSubTitle;
        internal TextBox txtPrintHeaderFont;
        internal TextBox txtPrintBodyFont;
        internal TextBox txtPrintFooterFont;
        internal TextBox txtPrintLineChar;
        internal Button btnSavePrinterSettings;
        internal TextBlock lblPreviewTitle;
        internal TextBlock lblPreviewSubTitle;
        internal TextBlock lblPreviewBody1;
        internal TextBlock lblPreviewBody1Price;
        internal TextBlock lblPreviewBody2;
        internal TextBlock lblPreviewBody2Price;
        internal TextBlock lblPreviewTotalTitle;
        internal TextBlock lblPreviewTotal;
        internal TextBlock lblPreviewFooter;

        /// <summary>
        /// Despite its pnl prefix, this field is the ScrollViewer returned by AddScrollPage, and it
        /// is the element to show or hide for the label page.
        /// </summary>
        internal ScrollViewer pnlLabelSettings;
        internal CheckBox chkHideLabelHeader;
        internal TextBox txtLabelHeaderFont;
        internal CheckBox chkHideLabelProduct;
        internal TextBox txtLabelProductFont;
        internal CheckBox chkHideLabelPrice;
        internal TextBox txtLabelPriceFont;
        internal CheckBox chkHideLabelBarcode;
        internal TextBox txtLabelBarcodeHeight;
        internal TextBox txtLabelWidth;
        internal TextBox txtLabelHeight;
        internal ComboBox cmbLabelTextAlign;
        internal ComboBox cmbLabelVerticalAlign;
        internal RadioButton rbLabelPortrait;
        internal RadioButton rbLabelLandscape;
        internal CheckBox chkLabelYerliUretim;
        internal Button btnSaveLabelSettings;
        /// <summary>
        /// Label preview tree: brdLabelPreview wraps pnlLabelPreviewContent, which holds the market
        /// name, the product name, the barcode Border (bars and text), the logo Border around
        /// imgLabelYerli, the price and the date. Wrapping each block in a Border lets it be hidden
        /// as one unit.
        /// </summary>
        internal Border brdLabelPreview;
        internal StackPanel pnlLabelPreviewContent;
        internal TextBlock lblLabelMarketName;
        internal TextBlock lblLabelProductName;
        internal Border brdLabelBarcode;
        internal TextBlock lblLabelBarcodeBars;
        internal TextBlock lblLabelBarcodeText;
        internal Border brdLabelYerli;
        internal Image imgLabelYerli;
        internal TextBlock lblLabelPrice;
        internal TextBlock lblLabelDate;

        /// <summary>
        /// ScrollViewer for the payment-device page. Despite its name it hosts the settings of all
        /// four integrations, with one shared save button at the bottom.
        /// </summary>
        internal ScrollViewer pnlOdealSettings;
        internal CheckBox chkPosEnableOdeal;
        internal CheckBox chkPosEnableToken;
        internal CheckBox chkPosEnableHugin;
        internal CheckBox chkPosEnableIngenico;
        /// <summary>
        /// pnlPosPrimary and pnlPosLocalPreferred each wrap only their combo and its caption, so
        /// collapsing the wrapper hides both together.
        /// </summary>
        internal StackPanel pnlPosPrimary;
        internal ComboBox cmbPosPrimary;
        internal Border pnlPosThisPc;
        internal CheckBox chkPosUseLocalPreferred;
        internal StackPanel pnlPosLocalPreferred;
        internal ComboBox cmbPosLocalPreferred;
        internal ComboBox cmbOdealIntegrationType;
        internal StackPanel pnlPosConfigPicker;
        internal ComboBox cmbPosConfigPanel;
        internal TextBlock txtPosConfigEmpty;
        /// <summary>
        /// The TabControl receives its items in the order Odeal, Token, Hugin, Ingenico, so those
        /// tabs take indices 0 to 3.
        /// </summary>
        internal TabControl tabPosIntegrations;

        /// <summary>
        /// Odeal tab: its environment radios share group "OdealEnv", and the five action buttons
        /// and the status text sit below the credential boxes.
        /// </summary>
        internal TabItem tabOdealDetails;
        internal StackPanel pnlOdealInnerDetails;
        internal RadioButton radOdealProd;
        internal RadioButton radOdealStage;
        internal TextBox txtOdealDeviceKey;
        internal TextBlock lblOdealDeviceKeyAge;
        internal TextBox txtOdealSecret;
        internal TextBox txtOdealPaxId;
        internal TextBox txtOdealMerchant;
        internal TextBox txtOdealFoodCardBrand;
        internal Button btnOdealSyncConfiguration;
        internal Button btnOdealEnableCancelHooks;
        internal Button btnOdealRepairD2D;
        internal Button btnOdealClearAllBaskets;
        internal Button btnOdealCopySupportCurl;
        internal TextBlock lblOdealClearStatus;

        /// <summary>
        /// Token tab: pnlTokenHubOnly and pnlTokenCloudOnly are sibling panels, so either set of
        /// fields can be hidden without touching the other. txtTokenHubCompanyName sits outside
        /// both of them.
        /// </summary>
        internal TabItem tabTokenDetails;
        internal StackPanel pnlTokenInnerDetails;
        internal TextBlock txtTokenComponentVersions;
        internal CheckBox chkTokenUseIntegrationHub;
        internal TextBox txtTokenHubCompanyName;
        internal StackPanel pnlTokenHubOnly;
        internal Button btnTokenTestHub;
        internal TextBlock txtTokenHubStatus;
        internal StackPanel pnlTokenCloudOnly;
        internal RadioButton radTokenProd;
        internal RadioButton radTokenTest;
        internal TextBox txtTokenApiBaseUrl;
        internal TextBox txtTokenAuthUrl;
        internal TextBox txtTokenClientId;
        internal TextBox txtTokenMerchantId;
        internal TextBox txtTokenTerminalId;
        internal TextBox txtTokenDeviceSerial;
        internal TextBox txtTokenClientSecret;
        internal TextBox txtTokenBranchId;
        internal ComboBox cmbTokenBasketMode;
        internal TextBox txtTokenFoodOperatorId;
        internal Button btnTokenTestConnection;
        internal TextBlock txtTokenFiscalHint;
        internal Button btnTokenFetchFiscal;
        internal TextBlock txtTokenFiscalMap;

        /// <summary>
        /// Hugin tab: three link radios share group "HuginLink". The TSM token box lives inside
        /// pnlHuginTsmToken, so it can be collapsed together with its caption.
        /// </summary>
        internal TabItem tabHuginDetails;
        internal StackPanel pnlHuginInnerDetails;
        internal RadioButton radHuginWifi;
        internal RadioButton radHuginWired;
        internal RadioButton radHuginTsm;
        internal TextBlock txtHuginLinkHint;
        internal TextBlock lblHuginBaseUrl;
        internal TextBox txtHuginBaseUrl;
        internal StackPanel pnlHuginTsmToken;
        internal TextBox txtHuginTsmToken;
        internal TextBox txtHuginSoftwareId;
        internal TextBox txtHuginSerialNo;
        internal TextBox txtHuginHardwareId;
        internal Button btnHuginDetectMac;
        internal ComboBox cmbHuginFoodType;
        internal Button btnHuginTestConnection;
        internal Button btnHuginFetchDepts;
        internal TextBlock txtHuginDeptMap;
        internal TextBlock txtHuginStatus;

        /// <summary>
        /// Ingenico tab: the NIC combo starts with no items, and the boxes for PC IP, mask, device
        /// IP and port are free text.
        /// </summary>
        internal TabItem tabIngenicoDetails;
        internal StackPanel pnlIngenicoInnerDetails;
        internal ComboBox cmbIngenicoNic;
        internal Button btnIngenicoRefreshNic;
        internal Button btnIngenicoSuggestLan;
        internal TextBox txtIngenicoPcIp;
        internal TextBox txtIngenicoPcMask;
        internal Button btnIngenicoApplyPcIp;
        internal Button btnIngenicoCopyNetsh;
        internal TextBlock txtIngenicoLanHint;
        internal TextBox txtIngenicoIp;
        internal TextBox txtIngenicoPort;
        internal Button btnIngenicoCopyDeviceIp;
        internal TextBlock txtIngenicoDeviceGuide;
        internal Button btnIngenicoTestConnection;
        internal Button btnIngenicoFetchDepts;
        internal TextBlock txtIngenicoDeptMap;
        internal TextBlock txtIngenicoStatus;
        internal Button btnSaveOdealSettings;

        /// <summary>
        /// Theme gallery: two captioned sections, each with an empty WrapPanel that lays tiles out
        /// in rows as space allows.
        /// </summary>
        internal ScrollViewer scrThemeGallery;
        internal TextBlock lblThemeSectionGradient;
        internal TextBlock lblThemeSectionGradientHint;
        internal WrapPanel pnlThemeTilesGradient;
        internal TextBlock lblThemeSectionSolid;
        internal TextBlock lblThemeSectionSolidHint;
        internal WrapPanel pnlThemeTilesSolid;

        /// <summary>
        /// App-mode page: the market and restaurant radios share group "AppMode", so exactly one
        /// can be checked once either is set.
        /// </summary>
        internal ScrollViewer scrAppMode;
        internal StackPanel pnlAppMode;
        internal RadioButton radAppModeMarket;
        internal RadioButton radAppModeRestaurant;
        internal TextBlock lblAppModeInfo;
        internal CheckBox chkYouTubePlayerEnabled;
        internal Button btnSaveAppMode;

        /// <summary>
        /// Cancel-password page: a collapsed Border, built by hand instead of through AddPage,
        /// holding two PasswordBoxes for the new password and its repeat.
        /// </summary>
        internal Border borderCancelPassword;
        internal TextBlock lblCancelPasswordStatus;
        internal PasswordBox pwdCancelNew;
        internal PasswordBox pwdCancelRepeat;
        internal Button btnClearCancelPassword;
        internal Button btnSaveCancelPassword;

        /// <summary>
        /// Sample-image download controls: a status line, a 16-unit ProgressBar, an overwrite
        /// checkbox and the start button.
        /// </summary>
        internal TextBlock lblSampleImageStatus;
        internal ProgressBar pbSampleImage;
        internal CheckBox chkSampleOverwrite;
        internal Button btnDownloadSampleImages;

        /// <summary>
        /// Mobile-access page covers cloud sending, QR pairing, the local LAN bridge and the
        /// paired-device grid.
        /// </summary>
        internal ScrollViewer scrMobileAccess;
        internal TextBlock lblMobileCloudStatus;
        internal CheckBox chkMobileCloudEnabled;
        internal TextBox txtMobileCloudGatewayUrl;
        internal Button btnShowPairQr;
        internal Button btnRefreshPairQr;
        internal TextBlock lblQrCountdown;
        internal Image imgPairQr;
        internal TextBlock lblBridgeStatus;
        internal CheckBox chkMobileBridgeEnabled;
        internal TextBox txtMobileGatewayUrl;
        internal TextBlock lblLocalLanHint;
        internal Button btnRefreshLanIp;
        internal TextBox txtLanIpOverride;
        internal CheckBox chkLockLanIp;
        internal Button btnShowDesktopPairQr;
        internal TextBlock lblPairManualHint;
        internal TextBox txtPairPasteJson;
        internal Button btnCopyPairCode;
        internal Button btnSaveMobileBridge;
        internal TextBlock lblPairedDevicesHint;
        internal TextBlock lblPairedDevice;
        internal DataGrid dgPairedDevices;
        internal Button btnRefreshDevices;

        /// <summary>
        /// Customer-display page: the media path, slide seconds and monitor are free-text boxes.
        /// </summary>
        internal ScrollViewer scrCustomerDisplay;
        internal CheckBox chkCustomerDisplayEnabled;
        internal Button btnBrowseCustomerMedia;
        internal TextBox txtCustomerMediaPath;
        internal ComboBox cmbCustomerImageMode;
        internal TextBox txtCustomerSlideSec;
        internal TextBox txtCustomerMonitor;
        internal TextBlock lblCustomerDisplayHint;
        internal Button btnSaveCustomerDisplay;

        /// <summary>
        /// License page: a 160×160 QR image, a support text, the new-license box and an info line.
        /// </summary>
        internal ScrollViewer pnlLicensePanel;
        internal Image imgLicenseQr;
        internal TextBlock lblLicenseSupport;
        internal TextBox txtNewLicense;
        internal Button btnSaveLicense;
        internal TextBlock lblLicenseInfo;

        /// <summary>
        /// Runs once at construction. It hooks Loaded and PreviewKeyDown, where PreviewKeyDown
        /// tunnels, so the window sees keys before the focused control does. It then fills a
        /// DockPanel in a fixed order: close button on top, tab column on the left, then the
        /// content Grid last. DockPanel lets its last child fill the remaining space by default, so
        /// moving the Grid earlier would change the layout. All sixteen pages and HostPanel share
        /// the Grid's single cell and start collapsed. If several were visible at once, the one
        /// added later would draw on top.
        /// </summary>
        private void InitializeComponent()
        {
            Loaded += Window_Loaded;
            PreviewKeyDown += Window_PreviewKeyDown;

            var root = new DockPanel();
            Content = root;

            btnChromeClose = new Button { Content = "✕", HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(4), Padding = new Thickness(10, 2, 10, 2) };
            btnChromeClose.Click += BtnChromeClose_Click;
            DockPanel.SetDock(btnChromeClose, Dock.Top);
            root.Children.Add(btnChromeClose);

            TabContainer = new StackPanel { Width = 200 };
            var tabScroll = new ScrollViewer { Content = TabContainer, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            DockPanel.SetDock(tabScroll, Dock.Left);
            root.Children.Add(tabScroll);

            btnTabQuickSales = AddTabButton("QuickSales", "Hızlı Satış");
            btnTabPrinter = AddTabButton("PointOfSale", "Yazıcı");
            btnTabLabels = AddTabButton("Labels", "Etiket");
            btnTabMultiPrice = AddTabButton("MultiPrice", "Fiyat Çoklama");
            btnTabStockTools = AddTabButton("StockTools", "Stok Araçları");
            btnTabLanguage = AddTabButton("Language", "Dil");
            btnTabTheme = AddTabButton("Theme", "Tema");
            btnTabKdvRates = AddTabButton("KdvRates", "KDV Oranları");
            btnTabBarcode = AddTabButton("Barcode", "Barkod");
            btnTabOdeal = AddTabButton("Odeal", "Ödeme Cihazları");
            btnTabAppMode = AddTabButton("AppMode", "Uygulama Modu");
            btnTabLicense = AddTabButton("License", "Lisans");
            btnTabMobileAccess = AddTabButton("MobileAccess", "Mobil Erişim");
            btnTabCustomerDisplay = AddTabButton("CustomerDisplay", "Müşteri Ekranı");

            var content = new Grid();
            root.Children.Add(content);

            HostPanel = new WindowsFormsHost { Visibility = Visibility.Collapsed };
            content.Children.Add(HostPanel);

            BuildMultiPricePage(content);
            BuildStockToolsPage(content);
            BuildQuickSalesPage(content);
            BuildKdvRatesPage(content);
            BuildLanguagePage(content);
            BuildBarcodePage(content);
            BuildPrinterPage(content);
            BuildLabelPage(content);
            BuildPosDevicePage(content);
            BuildThemePage(content);
            BuildAppModePage(content);
            BuildCancelPasswordPage(content);
            BuildSampleImagePage(content);
            BuildMobileAccessPage(content);
            BuildCustomerDisplayPage(content);
            BuildLicensePage(content);
        }

        /// <summary>
        /// Creates one navigation button whose Tag holds the key string. Every tab shares
        /// Tab_Click, so the handler can only tell tabs apart through the sender, for example its
        /// Tag "Labels".
        /// </summary>
        private Button AddTabButton(string tag, string text)
        {
            // Left-aligned content keeps captions flush in the 200-unit-wide column; the 8/6
            // padding gives a larger hit area than page buttons have.
            var btn = new Button { Tag = tag, Content = text, Margin = new Thickness(4), Padding = new Thickness(8, 6, 8, 6), HorizontalContentAlignment = HorizontalAlignment.Left };
            btn.Click += Tab_Click;
            // TabContainer must already be assigned, or this line fails; InitializeComponent
            // creates it before the first call.
            TabContainer.Children.Add(btn);
            return btn;
        }

        /// <summary>
        /// Builds the smallest kind of page: a heading, two radios in one group and a save button,
        /// all in AddPage's collapsed StackPanel.
        /// </summary>
        private void BuildMultiPricePage(Grid host)
        {
            pnlMultiPrice = AddPage(host);
            AddText(pnlMultiPrice, "Fiyat Çoklama");
            // Group name "MultiPrice" keeps these radios separate from the Kapalı/Açık pair on the
            // stock page, even though both pages live in the same window.
            radMultiPriceOff = AddRadio(pnlMultiPrice, "Kapalı", "MultiPrice");
            radMultiPriceOn = AddRadio(pnlMultiPrice, "Açık", "MultiPrice");
            btnSaveMultiPrice = AddButton(pnlMultiPrice, "Kaydet", btnSaveMultiPrice_Click);
        }

        /// <summary>
        /// The body is created first and then wrapped by AddScrollPage. Controls are still added to
        /// the body, while the returned ScrollViewer is what the Grid holds.
        /// </summary>
        private void BuildStockToolsPage(Grid host)
        {
            pnlStockTools = new StackPanel { Margin = new Thickness(16) };
            scrStockTools = AddScrollPage(host, pnlStockTools);
            AddText(pnlStockTools, "Stok Araçları");
            // Import, export and reset each have their own handler and no confirmation step here;
            // any prompting happens in those handlers.
            btnStockImportSettings = AddButton(pnlStockTools, "Aktar", btnStockImportSettings_Click);
            btnStockExportSettings = AddButton(pnlStockTools, "Dışa Aktar", btnStockExportSettings_Click);
            btnStockResetSettings = AddButton(pnlStockTools, "Sıfırla", btnStockResetSettings_Click);
            AddText(pnlStockTools, "Sayfalama");
            // Pagination radios use their own group, so choosing one does not clear a multi-price
            // choice.
            radPaginationOff = AddRadio(pnlStockTools, "Kapalı", "Pagination");
            radPaginationOn = AddRadio(pnlStockTools, "Açık", "Pagination");
            btnSavePagination = AddButton(pnlStockTools, "Kaydet", btnSavePagination_Click);
        }

        /// <summary>
        /// The activation checkbox has no change handler, so only btnSaveQuickSales_Click sees its
        /// state.
        /// </summary>
        private void BuildQuickSalesPage(Grid host)
        {
            pnlQuickSales = AddPage(host);
            AddText(pnlQuickSales, "Hızlı Satış");
            chkQuickSalesActive = AddCheck(pnlQuickSales, "Hızlı satış aktif");
            // Each radio is one grid size. Picking optQuickSales30 unchecks whichever of the other
            // four was checked, because they share "QuickSales".
            optQuickSales20 = AddRadio(pnlQuickSales, "20 tuş", "QuickSales");
            optQuickSales25 = AddRadio(pnlQuickSales, "25 tuş", "QuickSales");
            optQuickSales30 = AddRadio(pnlQuickSales, "30 tuş", "QuickSales");
            optQuickSales35 = AddRadio(pnlQuickSales, "35 tuş", "QuickSales");
            optQuickSales40 = AddRadio(pnlQuickSales, "40 tuş", "QuickSales");
            btnSaveQuickSales = AddButton(pnlQuickSales, "Kaydet", btnSaveQuickSales_Click);
        }

        /// <summary>
        /// The rate list, the entry box and three buttons sit in one StackPanel; the add and remove
        /// handlers work on lstKdvRates and txtNewKdvRate.
        /// </summary>
        private void BuildKdvRatesPage(Grid host)
        {
            pnlKdvRates = AddPage(host);
            AddText(pnlKdvRates, "KDV Oranları");
            // Add returns the ListBox with its own type, so it can be created, placed and stored
            // in one expression.
            lstKdvRates = Add(pnlKdvRates, new ListBox { Height = 160, Margin = new Thickness(4) });
            txtNewKdvRate = AddTextBox(pnlKdvRates, "Yeni oran");
            btnKdvAdd = AddButton(pnlKdvRates, "Ekle", BtnKdvAdd_Click);
            btnKdvRemove = AddButton(pnlKdvRates, "Sil", BtnKdvRemove_Click);
            btnSaveKdvRates = AddButton(pnlKdvRates, "Kaydet", BtnSaveKdvRates_Click);
        }

        /// <summary>
        /// The language page has no heading text; the combo's caption from AddComboBox is the only
        /// label.
        /// </summary>
        private void BuildLanguagePage(Grid host)
        {
            pnlLanguage = AddPage(host);
            // Items are plain strings in this order, so index-based code must keep it, for example
            // English at index 1.
            cmbLanguage = AddComboBox(pnlLanguage, "Dil", "Türkçe", "English", "العربية");
            btnSaveLanguage = AddButton(pnlLanguage, "Kaydet", btnSaveLanguage_Click);
        }

        /// <summary>
        /// The barcode page gets only a collapsed container and no controls here.
        /// </summary>
        private void BuildBarcodePage(Grid host)
        {
            pnlBarcode = AddPage(host);
        }

        /// <summary>
        /// Layout order on the printer page: printer choice, paper, label design, print mode, extra
        /// options, scale settings, text and font boxes, save button, then the live preview below
        /// the button.
        /// </summary>
        private void BuildPrinterPage(Grid host)
        {
            pnlPrinterSettings = new StackPanel { Margin = new Thickness(16) };
            scrollPrinterSettings = AddScrollPage(host, pnlPrinterSettings);

            // No fixed items are passed, so this combo starts empty with SelectedIndex -1.
            cmbPrinterSelect = AddComboBox(pnlPrinterSettings, "Yazıcı");
            AddText(pnlPrinterSettings, "Kağıt genişliği");
            // Three independent radio groups (paper, label design, print mode) sit on one page, so
            // a choice in one never clears the others.
            optPrintPos58 = AddRadio(pnlPrinterSettings, "58 mm", "PrintPaper");
            optPrintPos80 = AddRadio(pnlPrinterSettings, "80 mm", "PrintPaper");
            AddText(pnlPrinterSettings, "Etiket tasarımı");
            optPrintOldLabel = AddRadio(pnlPrinterSettings, "Eski etiket", "PrintLabel");
            optPrintNewLabel = AddRadio(pnlPrinterSettings, "Yeni etiket", "PrintLabel");
            AddText(pnlPrinterSettings, "Fiş yazdırma");
            optPrintAlways = AddRadio(pnlPrinterSettings, "Her zaman", "PrintMode");
            optPrintWithButton = AddRadio(pnlPrinterSettings, "Buton ile", "PrintMode");
            optPrintNever = AddRadio(pnlPrinterSettings, "Hiçbir zaman", "PrintMode");
            chkPackageServiceReceipt = AddCheck(pnlPrinterSettings, "Paket servis fişi");
            chkCashDrawer = AddCheck(pnlPrinterSettings, "Para çekmecesi");
            btnTestCashDrawer = AddButton(pnlPrinterSettings, "Çekmeceyi Test Et", btnTestCashDrawer_Click);
            txtScaleBegin = AddTextBox(pnlPrinterSettings, "Terazi başlangıç");
            txtScaleEnd = AddTextBox(pnlPrinterSettings, "Terazi bitiş");
            // Scale type index 0 is the weight entry and index 1 the price entry.
            cmbScaleType = AddComboBox(pnlPrinterSettings, "Terazi tipi", "Ağırlık (gram)", "Fiyat");
            txtPrintTitle = AddTextBox(pnlPrinterSettings, "Başlık");
            // The title, subtitle and three font-size boxes all raise Preview_TextChanged. Setting
            // Text from code also raises TextChanged, so the handler can run while saved values
            // are being loaded.
            txtPrintTitle.TextChanged += Preview_TextChanged;
            txtPrintSubTitle = AddTextBox(pnlPrinterSettings, "Alt başlık");
            txtPrintSubTitle.TextChanged += Preview_TextChanged;
            txtPrintHeaderFont = AddTextBox(pnlPrinterSettings, "Başlık yazı boyutu");
            txtPrintHeaderFont.TextChanged += Preview_TextChanged;
            txtPrintBodyFont = AddTextBox(pnlPrinterSettings, "Gövde yazı boyutu");
            txtPrintBodyFont.TextChanged += Preview_TextChanged;
            txtPrintFooterFont = AddTextBox(pnlPrinterSettings, "Alt bilgi yazı boyutu");
            txtPrintFooterFont.TextChanged += Preview_TextChanged;
            txtPrintLineChar = AddTextBox(pnlPrinterSettings, "Ayraç karakteri");
            btnSavePrinterSettings = AddButton(pnlPrinterSettings, "Kaydet", btnSavePrinterSettings_Click);

            // The preview is a fixed 280-unit-wide StackPanel of empty TextBlocks placed after the
            // save button; its texts are assigned by other code.
            var preview = Add(pnlPrinterSettings, new StackPanel { Margin = new Thickness(4), Width = 280, HorizontalAlignment = HorizontalAlignment.Left });
            lblPreviewTitle = AddText(preview, "");
            lblPreviewSubTitle = AddText(preview, "");
            lblPreviewBody1 = AddText(preview, "");
            lblPreviewBody1Price = AddText(preview, "");
            lblPreviewBody2 = AddText(preview, "");
            lblPreviewBody2Price = AddText(preview, "");
            lblPreviewTotalTitle = AddText(preview, "");
            lblPreviewTotal = AddText(preview, "");
            lblPreviewFooter = AddText(preview, "");
        }

        /// <summary>
        /// Every option on this page except the two orientation radios is wired to
        /// LabelPreview_Changed. Because the same method is used as a routed, text and selection
        /// handler, its argument parameter must be RoutedEventArgs or a base of it.
        /// </summary>
        private void BuildLabelPage(Grid host)
        {
            var body = new StackPanel { Margin = new Thickness(16) };
            pnlLabelSettings = AddScrollPage(host, body);

            // This AddCheck overload wires both Checked and Unchecked, so the preview reacts to
            // hiding and to showing the header.
            chkHideLabelHeader = AddCheck(body, "Başlığı gizle", LabelPreview_Changed);
            txtLabelHeaderFont = AddTextBox(body, "Başlık yazı boyutu");
            txtLabelHeaderFont.TextChanged += LabelPreview_Changed;
            chkHideLabelProduct = AddCheck(body, "Ürün adını gizle", LabelPreview_Changed);
            txtLabelProductFont = AddTextBox(body, "Ürün yazı boyutu");
            txtLabelProductFont.TextChanged += LabelPreview_Changed;
            chkHideLabelPrice = AddCheck(body, "Fiyatı gizle", LabelPreview_Changed);
            txtLabelPriceFont = AddTextBox(body, "Fiyat yazı boyutu");
            txtLabelPriceFont.TextChanged += LabelPreview_Changed;
            chkHideLabelBarcode = AddCheck(body, "Barkodu gizle", LabelPreview_Changed);
            txtLabelBarcodeHeight = AddTextBox(body, "Barkod yüksekliği");
            txtLabelBarcodeHeight.TextChanged += LabelPreview_Changed;
            txtLabelWidth = AddTextBox(body, "Etiket genişliği");
            txtLabelWidth.TextChanged += LabelPreview_Changed;
            txtLabelHeight = AddTextBox(body, "Etiket yüksekliği");
            txtLabelHeight.TextChanged += LabelPreview_Changed;
            // Alignment items run left, centre, right and top, middle, bottom, so index 1 is
            // centre in both combos.
            cmbLabelTextAlign = AddComboBox(body, "Yatay hizalama", "Sola", "Ortaya", "Sağa");
            cmbLabelTextAlign.SelectionChanged += LabelPreview_Changed;
            cmbLabelVerticalAlign = AddComboBox(body, "Dikey hizalama", "Üste", "Ortaya", "Alta");
            cmbLabelVerticalAlign.SelectionChanged += LabelPreview_Changed;
            // The orientation radios have no change handler here; their state is read only by
            // whoever inspects them.
            rbLabelPortrait = AddRadio(body, "Dikey", "LabelOrientation");
            rbLabelLandscape = AddRadio(body, "Yatay", "LabelOrientation");
            chkLabelYerliUretim = AddCheck(body, "Yerli üretim logosu", LabelPreview_Changed);
            btnSaveLabelSettings = AddButton(body, "Kaydet", btnSaveLabelSettings_Click);

            // The preview content panel is created before its Border so that the Border can take
            // it as Child in its initializer.
            pnlLabelPreviewContent = new StackPanel();
            brdLabelPreview = Add(body, new Border { Child = pnlLabelPreviewContent, BorderThickness = new Thickness(1), BorderBrush = System.Windows.Media.Brushes.Gray, Margin = new Thickness(4), HorizontalAlignment = HorizontalAlignment.Left });
            lblLabelMarketName = AddText(pnlLabelPreviewContent, "");
            lblLabelProductName = AddText(pnlLabelPreviewContent, "");
            // The barcode bars and text are grouped in their own Border, so hiding it removes both
            // lines at once.
            var barcodeContent = new StackPanel();
            brdLabelBarcode = Add(pnlLabelPreviewContent, new Border { Child = barcodeContent });
            lblLabelBarcodeBars = AddText(barcodeContent, "");
            lblLabelBarcodeText = AddText(barcodeContent, "");
            // The logo image is fixed at 32 units high and wrapped in brdLabelYerli;
            // chkLabelYerliUretim is the option tied to it.
            imgLabelYerli = new Image { Height = 32 };
            brdLabelYerli = Add(pnlLabelPreviewContent, new Border { Child = imgLabelYerli });
            lblLabelPrice = AddText(pnlLabelPreviewContent, "");
            lblLabelDate = AddText(pnlLabelPreviewContent, "");
        }

        /// <summary>
        /// Order of the POS page: enable checkboxes, primary POS, this-PC override, integration
        /// type, config picker, the four-tab detail area and the shared save button.
        /// </summary>
        private void BuildPosDevicePage(Grid host)
        {
            var body = new StackPanel { Margin = new Thickness(16) };
            pnlOdealSettings = AddScrollPage(host, body);

            // All four enable checkboxes share ChkPosEnable_Changed, which runs on both check and
            // uncheck.
            chkPosEnableOdeal = AddCheck(body, "Odeal", ChkPosEnable_Changed);
            chkPosEnableToken = AddCheck(body, "Token", ChkPosEnable_Changed);
            chkPosEnableHugin = AddCheck(body, "Hugin", ChkPosEnable_Changed);
            chkPosEnableIngenico = AddCheck(body, "Ingenico", ChkPosEnable_Changed);

            pnlPosPrimary = Add(body, new StackPanel());
            // Primary POS index 0 is Ödeal, 1 Token, 2 Hugin and 3 Ingenico. The local-preferred
            // combo below uses the same order.
            cmbPosPrimary = AddComboBox(pnlPosPrimary, "Ana POS", "Ödeal", "Token (Beko)", "Hugin", "Ingenico");

            var thisPcContent = new StackPanel();
            // The this-PC block is a Border around a StackPanel, so it can be hidden as a whole.
            // The inner pnlPosLocalPreferred can be hidden alone while the checkbox stays visible.
            pnlPosThisPc = Add(body, new Border { Child = thisPcContent, Margin = new Thickness(4) });
            chkPosUseLocalPreferred = AddCheck(thisPcContent, "Bu bilgisayarda farklı POS kullan", ChkPosLocalPreferred_Changed);
            pnlPosLocalPreferred = Add(thisPcContent, new StackPanel());
            cmbPosLocalPreferred = AddComboBox(pnlPosLocalPreferred, "Bu bilgisayarın POS'u", "Ödeal", "Token (Beko)", "Hugin", "Ingenico");

            // This combo has "Kapalı" at index 0, so each device sits one index higher than in the
            // primary combo; for example Hugin is 3 here and 2 in cmbPosPrimary.
            cmbOdealIntegrationType = AddComboBox(body, "Entegrasyon tipi", "Kapalı", "Ödeal", "Token (Beko)", "Hugin", "Ingenico");
            cmbOdealIntegrationType.SelectionChanged += cmbOdealIntegrationType_SelectionChanged;

            // Only the combo and its caption sit in pnlPosConfigPicker. txtPosConfigEmpty is added
            // to the page body, so it stays visible when the picker is collapsed.
            pnlPosConfigPicker = Add(body, new StackPanel());
            cmbPosConfigPanel = AddComboBox(pnlPosConfigPicker, "Cihaz ayarları");
            cmbPosConfigPanel.SelectionChanged += CmbPosConfigPanel_SelectionChanged;
            txtPosConfigEmpty = AddText(body, "");

            // Each detail panel is built, wrapped in a TabItem and added in turn. Items.Add order
            // fixes the tab indices.
            tabPosIntegrations = Add(body, new TabControl { Margin = new Thickness(4) });

            pnlOdealInnerDetails = new StackPanel { Margin = new Thickness(8) };
            tabOdealDetails = new TabItem { Header = "Odeal", Content = pnlOdealInnerDetails };
            tabPosIntegrations.Items.Add(tabOdealDetails);
            // Odeal environment: the "Canlı" and "Test" radios share "OdealEnv".
            radOdealProd = AddRadio(pnlOdealInnerDetails, "Canlı", "OdealEnv");
            radOdealStage = AddRadio(pnlOdealInnerDetails, "Test", "OdealEnv");
            txtOdealDeviceKey = AddTextBox(pnlOdealInnerDetails, "Cihaz anahtarı");
            // Empty TextBlock placed directly under the device-key box.
            lblOdealDeviceKeyAge = AddText(pnlOdealInnerDetails, "");
            txtOdealSecret = AddTextBox(pnlOdealInnerDetails, "Gizli anahtar");
            txtOdealPaxId = AddTextBox(pnlOdealInnerDetails, "Cihaz no");
            txtOdealMerchant = AddTextBox(pnlOdealInnerDetails, "Üye işyeri");
            txtOdealFoodCardBrand = AddTextBox(pnlOdealInnerDetails, "Yemek kartı markası");
            btnOdealSyncConfiguration = AddButton(pnlOdealInnerDetails, "Yapılandırmayı Eşitle", btnOdealSyncConfiguration_Click);
            btnOdealEnableCancelHooks = AddButton(pnlOdealInnerDetails, "İptal Bildirimlerini Aç", btnOdealEnableCancelHooks_Click);
            btnOdealRepairD2D = AddButton(pnlOdealInnerDetails, "Cihaz Eşlemesini Onar", btnOdealRepairD2D_Click);
            btnOdealClearAllBaskets = AddButton(pnlOdealInnerDetails, "Tüm Sepetleri Temizle", btnOdealClearAllBaskets_Click);
            btnOdealCopySupportCurl = AddButton(pnlOdealInnerDetails, "Destek Komutunu Kopyala", btnOdealCopySupportCurl_Click);
            lblOdealClearStatus = AddText(pnlOdealInnerDetails, "");

            pnlTokenInnerDetails = new StackPanel { Margin = new Thickness(8) };
            tabTokenDetails = new TabItem { Header = "Token", Content = pnlTokenInnerDetails };
            tabPosIntegrations.Items.Add(tabTokenDetails);
            // Empty TextBlock at the top of the Token tab.
            txtTokenComponentVersions = AddText(pnlTokenInnerDetails, "");
            // Hub checkbox handler runs on check and uncheck; the hub-only and cloud-only panels
            // are its obvious targets.
            chkTokenUseIntegrationHub = AddCheck(pnlTokenInnerDetails, "Entegrasyon merkezi kullan", ChkTokenUseIntegrationHub_Changed);
            txtTokenHubCompanyName = AddTextBox(pnlTokenInnerDetails, "Firma adı");
            pnlTokenHubOnly = Add(pnlTokenInnerDetails, new StackPanel());
            btnTokenTestHub = AddButton(pnlTokenHubOnly, "Bağlantıyı Test Et", btnTokenTestHub_Click);
            txtTokenHubStatus = AddText(pnlTokenHubOnly, "");
            pnlTokenCloudOnly = Add(pnlTokenInnerDetails, new StackPanel());
            radTokenProd = AddRadio(pnlTokenCloudOnly, "Canlı", "TokenEnv");
            // Checked fires only on the radio that becomes checked, so one handler on both radios
            // catches every switch in either direction.
            radTokenProd.Checked += RadTokenEnv_Checked;
            radTokenTest = AddRadio(pnlTokenCloudOnly, "Test", "TokenEnv");
            radTokenTest.Checked += RadTokenEnv_Checked;
            txtTokenApiBaseUrl = AddTextBox(pnlTokenCloudOnly, "API adresi");
            txtTokenAuthUrl = AddTextBox(pnlTokenCloudOnly, "Kimlik doğrulama adresi");
            txtTokenClientId = AddTextBox(pnlTokenCloudOnly, "İstemci no");
            txtTokenMerchantId = AddTextBox(pnlTokenCloudOnly, "Üye işyeri no");
            txtTokenTerminalId = AddTextBox(pnlTokenCloudOnly, "Terminal no");
            txtTokenDeviceSerial = AddTextBox(pnlTokenCloudOnly, "Cihaz seri no");
            txtTokenClientSecret = AddTextBox(pnlTokenCloudOnly, "İstemci gizli anahtarı");
            txtTokenBranchId = AddTextBox(pnlTokenCloudOnly, "Şube no");
            // Basket mode index 0 is the single instant basket and index 1 multiple baskets.
            cmbTokenBasketMode = AddComboBox(pnlTokenCloudOnly, "Sepet modu", "Anlık (tek sepet)", "Çoklu sepet");
            txtTokenFoodOperatorId = AddTextBox(pnlTokenCloudOnly, "Yemek kartı operatörü");
            btnTokenTestConnection = AddButton(pnlTokenCloudOnly, "Bağlantıyı Test Et", btnTokenTestConnection_Click);
            txtTokenFiscalHint = AddText(pnlTokenCloudOnly, "");
            btnTokenFetchFiscal = AddButton(pnlTokenCloudOnly, "Departmanları Getir", btnTokenFetchFiscal_Click);
            txtTokenFiscalMap = AddText(pnlTokenCloudOnly, "");

            pnlHuginInnerDetails = new StackPanel { Margin = new Thickness(8) };
            tabHuginDetails = new TabItem { Header = "Hugin", Content = pnlHuginInnerDetails };
            tabPosIntegrations.Items.Add(tabHuginDetails);
            // All three link radios share RadHuginLink_Checked; by the same Checked rule, it runs
            // once per change of link type.
            radHuginWifi = AddRadio(pnlHuginInnerDetails, "Wi-Fi", "HuginLink");
            radHuginWifi.Checked += RadHuginLink_Checked;
            radHuginWired = AddRadio(pnlHuginInnerDetails, "Kablolu", "HuginLink");
            radHuginWired.Checked += RadHuginLink_Checked;
            radHuginTsm = AddRadio(pnlHuginInnerDetails, "TSM", "HuginLink");
            radHuginTsm.Checked += RadHuginLink_Checked;
            txtHuginLinkHint = AddText(pnlHuginInnerDetails, "");
            // The base-URL caption and box are built separately instead of with AddTextBox, so the
            // caption TextBlock is kept in lblHuginBaseUrl and can be changed or hidden with the
            // box.
            lblHuginBaseUrl = AddText(pnlHuginInnerDetails, "Cihaz adresi");
            txtHuginBaseUrl = Add(pnlHuginInnerDetails, new TextBox { Margin = new Thickness(4) });
            pnlHuginTsmToken = Add(pnlHuginInnerDetails, new StackPanel());
            // Calling AddTextBox on pnlHuginTsmToken puts both the caption and the box inside that
            // panel, so collapsing the panel hides the caption too.
            txtHuginTsmToken = AddTextBox(pnlHuginTsmToken, "TSM anahtarı");
            txtHuginSoftwareId = AddTextBox(pnlHuginInnerDetails, "Yazılım no");
            txtHuginSerialNo = AddTextBox(pnlHuginInnerDetails, "Seri no");
            txtHuginHardwareId = AddTextBox(pnlHuginInnerDetails, "Donanım no");
            btnHuginDetectMac = AddButton(pnlHuginInnerDetails, "MAC Adresini Bul", btnHuginDetectMac_Click);
            // Food type index 0 is VOUCHER_POS and index 1 VOUCHER, as the captions show.
            cmbHuginFoodType = AddComboBox(pnlHuginInnerDetails, "Yemek kartı tipi", "POS üzerinden (VOUCHER_POS)", "Yemek çeki (VOUCHER)");
            btnHuginTestConnection = AddButton(pnlHuginInnerDetails, "Bağlantıyı Test Et", btnHuginTestConnection_Click);
            btnHuginFetchDepts = AddButton(pnlHuginInnerDetails, "Departmanları Getir", btnHuginFetchDepts_Click);
            txtHuginDeptMap = AddText(pnlHuginInnerDetails, "");
            txtHuginStatus = AddText(pnlHuginInnerDetails, "");

            pnlIngenicoInnerDetails = new StackPanel { Margin = new Thickness(8) };
            tabIngenicoDetails = new TabItem { Header = "Ingenico", Content = pnlIngenicoInnerDetails };
            tabPosIntegrations.Items.Add(tabIngenicoDetails);
            // The NIC combo starts empty; CmbIngenicoNic_SelectionChanged runs on each selection
            // change, including when code changes the selection.
            cmbIngenicoNic = AddComboBox(pnlIngenicoInnerDetails, "Ağ kartı");
            cmbIngenicoNic.SelectionChanged += CmbIngenicoNic_SelectionChanged;
            btnIngenicoRefreshNic = AddButton(pnlIngenicoInnerDetails, "Yenile", btnIngenicoRefreshNic_Click);
            btnIngenicoSuggestLan = AddButton(pnlIngenicoInnerDetails, "Ağ Öner", btnIngenicoSuggestLan_Click);
            txtIngenicoPcIp = AddTextBox(pnlIngenicoInnerDetails, "Bilgisayar IP");
            txtIngenicoPcMask = AddTextBox(pnlIngenicoInnerDetails, "Alt ağ maskesi");
            // Apply and copy-command are separate buttons next to the PC IP and mask boxes, each
            // with its own handler.
            btnIngenicoApplyPcIp = AddButton(pnlIngenicoInnerDetails, "IP Uygula", btnIngenicoApplyPcIp_Click);
            btnIngenicoCopyNetsh = AddButton(pnlIngenicoInnerDetails, "Komutu Kopyala", btnIngenicoCopyNetsh_Click);
            txtIngenicoLanHint = AddText(pnlIngenicoInnerDetails, "");
            txtIngenicoIp = AddTextBox(pnlIngenicoInnerDetails, "Cihaz IP");
            txtIngenicoPort = AddTextBox(pnlIngenicoInnerDetails, "Port");
            btnIngenicoCopyDeviceIp = AddButton(pnlIngenicoInnerDetails, "Cihaz IP Kopyala", btnIngenicoCopyDeviceIp_Click);
            txtIngenicoDeviceGuide = AddText(pnlIngenicoInnerDetails, "");
            btnIngenicoTestConnection = AddButton(pnlIngenicoInnerDetails, "Bağlantıyı Test Et", btnIngenicoTestConnection_Click);
            btnIngenicoFetchDepts = AddButton(pnlIngenicoInnerDetails, "Departmanları Getir", btnIngenicoFetchDepts_Click);
            txtIngenicoDeptMap = AddText(pnlIngenicoInnerDetails, "");
            txtIngenicoStatus = AddText(pnlIngenicoInnerDetails, "");

            // Added to the page body after the TabControl, so it stays visible whichever detail
            // tab is selected and serves all four integrations.
            btnSaveOdealSettings = AddButton(body, "Kaydet", btnSaveOdealSettings_Click);
        }

        /// <summary>
        /// Theme page: a heading and an empty hint for gradient themes, then the same for solid
        /// themes. Each section gets a WrapPanel with no tiles.
        /// </summary>
        private void BuildThemePage(Grid host)
        {
            var body = new StackPanel { Margin = new Thickness(16) };
            scrThemeGallery = AddScrollPage(host, body);
            lblThemeSectionGradient = AddText(body, "Geçişli Temalar");
            lblThemeSectionGradientHint = AddText(body, "");
            pnlThemeTilesGradient = Add(body, new WrapPanel());
            lblThemeSectionSolid = AddText(body, "Düz Temalar");
            lblThemeSectionSolidHint = AddText(body, "");
            pnlThemeTilesSolid = Add(body, new WrapPanel());
        }

        /// <summary>
        /// The YouTube checkbox reacts immediately through ChkYouTubePlayer_Changed, while the mode
        /// radios have no handler here and are read by btnSaveAppMode_Click.
        /// </summary>
        private void BuildAppModePage(Grid host)
        {
            pnlAppMode = new StackPanel { Margin = new Thickness(16) };
            scrAppMode = AddScrollPage(host, pnlAppMode);
            radAppModeMarket = AddRadio(pnlAppMode, "Market", "AppMode");
            radAppModeRestaurant = AddRadio(pnlAppMode, "Restoran", "AppMode");
            lblAppModeInfo = AddText(pnlAppMode, "");
            chkYouTubePlayerEnabled = AddCheck(pnlAppMode, "YouTube oynatıcı", ChkYouTubePlayer_Changed);
            btnSaveAppMode = AddButton(pnlAppMode, "Kaydet", btnSaveAppMode_Click);
        }

        /// <summary>
        /// This page is added to the Grid directly rather than through AddPage, so it has no
        /// 16-unit margin and no ScrollViewer. Its margin sits on the inner body instead.
        /// </summary>
        private void BuildCancelPasswordPage(Grid host)
        {
            var body = new StackPanel { Margin = new Thickness(16) };
            borderCancelPassword = new Border { Child = body, Visibility = Visibility.Collapsed };
            host.Children.Add(borderCancelPassword);
            lblCancelPasswordStatus = AddText(body, "");
            AddText(body, "Yeni şifre");
            // PasswordBox is added with plain Add plus a separate caption, because AddTextBox only
            // builds TextBoxes.
            pwdCancelNew = Add(body, new PasswordBox { Margin = new Thickness(4) });
            AddText(body, "Şifre tekrar");
            pwdCancelRepeat = Add(body, new PasswordBox { Margin = new Thickness(4) });
            btnClearCancelPassword = AddButton(body, "Temizle", btnClearCancelPassword_Click);
            btnSaveCancelPassword = AddButton(body, "Kaydet", btnSaveCancelPassword_Click);
        }

        /// <summary>
        /// AddPage's StackPanel is kept only in a local; this page's controls are reached through
        /// their own fields.
        /// </summary>
        private void BuildSampleImagePage(Grid host)
        {
            var body = AddPage(host);
            lblSampleImageStatus = AddText(body, "");
            // The ProgressBar keeps WPF's default range of 0 to 100.
            pbSampleImage = Add(body, new ProgressBar { Height = 16, Margin = new Thickness(4) });
            chkSampleOverwrite = AddCheck(body, "Mevcut görsellerin üzerine yaz");
            btnDownloadSampleImages = AddButton(body, "Örnek Görselleri İndir", btnDownloadSampleImages_Click);
        }

        /// <summary>
        /// Order: cloud section with QR pairing, LAN bridge section, manual pairing code, save
        /// button, then the paired-device list.
        /// </summary>
        private void BuildMobileAccessPage(Grid host)
        {
            var body = new StackPanel { Margin = new Thickness(16) };
            scrMobileAccess = AddScrollPage(host, body);

            lblMobileCloudStatus = AddText(body, "");
            chkMobileCloudEnabled = AddCheck(body, "Bulut gönderimi");
            txtMobileCloudGatewayUrl = AddTextBox(body, "Bulut ağ geçidi adresi");
            // The show, refresh and desktop-QR buttons all share btnShowPairQr_Click, so that
            // handler can tell them apart only by its sender.
            btnShowPairQr = AddButton(body, "QR Göster", btnShowPairQr_Click);
            btnRefreshPairQr = AddButton(body, "QR Yenile", btnShowPairQr_Click);
            lblQrCountdown = AddText(body, "");
            // Fixed 220×220 image, left-aligned so it does not stretch across the page width.
            imgPairQr = Add(body, new Image { Width = 220, Height = 220, HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(4) });
            lblBridgeStatus = AddText(body, "");
            chkMobileBridgeEnabled = AddCheck(body, "Yerel ağ köprüsü");
            txtMobileGatewayUrl = AddTextBox(body, "Ağ geçidi adresi");
            lblLocalLanHint = AddText(body, "");
            btnRefreshLanIp = AddButton(body, "IP Yenile", btnRefreshLanIp_Click);
            txtLanIpOverride = AddTextBox(body, "Sabit IP");
            chkLockLanIp = AddCheck(body, "IP kilitle");
            btnShowDesktopPairQr = AddButton(body, "Masaüstü QR", btnShowPairQr_Click);
            lblPairManualHint = AddText(body, "");
            // Read-only and wrapping, with at least 60 units of height, so the pairing text can be
            // selected and read but not edited.
            txtPairPasteJson = Add(body, new TextBox { Margin = new Thickness(4), TextWrapping = TextWrapping.Wrap, IsReadOnly = true, MinHeight = 60 });
            btnCopyPairCode = AddButton(body, "Eşleme Kodunu Kopyala", btnCopyPairCode_Click);
            btnSaveMobileBridge = AddButton(body, "Kaydet", btnSaveMobileBridge_Click);
            lblPairedDevicesHint = AddText(body, "");
            lblPairedDevice = AddText(body, "");
            // AutoGenerateColumns is off, so only the columns added below appear, whatever
            // properties the row objects have.
            dgPairedDevices = Add(body, new DataGrid { IsReadOnly = true, Margin = new Thickness(4), MinHeight = 120, AutoGenerateColumns = false });
            // Each entry is "BindingPath|Header". For "LastSeenText|Son erişim", Split('|')[0]
            // gives the path LastSeenText and [1] the header "Son erişim", so neither part may
            // contain '|'.
            foreach (var col in new[] { "DeviceModel|Cihaz", "TypeLabel|Tür", "LastSeenText|Son erişim", "Status|Durum" })
                dgPairedDevices.Columns.Add(new DataGridTextColumn { Header = col.Split('|')[1], Binding = new System.Windows.Data.Binding(col.Split('|')[0]) });
            // Column 4: the row's disconnect button carries its PairedDeviceInfo in Tag (btnDisconnectDevice_Click).
            var disconnect = new FrameworkElementFactory(typeof(Button));
            // FrameworkElementFactory describes a Button that WPF creates once per row, so these
            // settings apply to every row's button.
            disconnect.SetValue(ContentControl.ContentProperty, "Kopar");
            // A Binding with no path binds to the row's DataContext itself, so Tag receives the
            // whole row item rather than one of its properties.
            disconnect.SetBinding(FrameworkElement.TagProperty, new System.Windows.Data.Binding());
            // AddHandler attaches the click handler to every generated button. All rows share one
            // handler and differ only in the Tag of the sender.
            disconnect.AddHandler(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, new RoutedEventHandler(btnDisconnectDevice_Click));
            dgPairedDevices.Columns.Add(new DataGridTemplateColumn { Header = "Bağlantı", CellTemplate = new DataTemplate { VisualTree = disconnect } });
            btnRefreshDevices = AddButton(body, "Cihazları Yenile", btnRefreshDevices_Click);
        }

        /// <summary>
        /// Customer-display page: a flat list with enable, media folder, image mode, slide seconds,
        /// monitor, hint and save.
        /// </summary>
        private void BuildCustomerDisplayPage(Grid host)
        {
            var body = new StackPanel { Margin = new Thickness(16) };
            scrCustomerDisplay = AddScrollPage(host, body);
            chkCustomerDisplayEnabled = AddCheck(body, "Müşteri ekranı aktif");
            btnBrowseCustomerMedia = AddButton(body, "Gözat", btnBrowseCustomerMedia_Click);
            txtCustomerMediaPath = AddTextBox(body, "Medya klasörü");
            // Image mode index 0 is fit, 1 fill and 2 original size.
            cmbCustomerImageMode = AddComboBox(body, "Görsel modu", "Sığdır", "Doldur", "Orijinal boyut");
            txtCustomerSlideSec = AddTextBox(body, "Slayt süresi (sn)");
            txtCustomerMonitor = AddTextBox(body, "Monitör");
            lblCustomerDisplayHint = AddText(body, "");
            btnSaveCustomerDisplay = AddButton(body, "Kaydet", btnSaveCustomerDisplay_Click);
        }

        /// <summary>
        /// License page: the QR image comes first at 160×160, with the info line after the save
        /// button.
        /// </summary>
        private void BuildLicensePage(Grid host)
        {
            var body = new StackPanel { Margin = new Thickness(16) };
            pnlLicensePanel = AddScrollPage(host, body);
            imgLicenseQr = Add(body, new Image { Width = 160, Height = 160, HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(4) });
            lblLicenseSupport = AddText(body, "");
            txtNewLicense = AddTextBox(body, "Yeni lisans");
            btnSaveLicense = AddButton(body, "Kaydet", btnSaveLicense_Click);
            lblLicenseInfo = AddText(body, "");
        }

        /// <summary>
        /// Creates a page body with a 16-unit margin, adds it to the content Grid collapsed and
        /// returns it; callers add controls to it afterward.
        /// </summary>
        private static StackPanel AddPage(Grid host)
        {
            var page = new StackPanel { Margin = new Thickness(16), Visibility = Visibility.Collapsed };
            host.Children.Add(page);
            return page;
        }

        /// <summary>
        /// For scrolling pages, the caller builds the body first and this wraps it. The
        /// ScrollViewer, not the body, becomes the Grid child and carries the collapsed state.
        /// Vertical scrolling is Auto, so a bar appears only when the body is taller than the view.
        /// </summary>
        private static ScrollViewer AddScrollPage(Grid host, StackPanel body)
        {
            var scroll = new ScrollViewer { Content = body, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Visibility = Visibility.Collapsed };
            host.Children.Add(scroll);
            return scroll;
        }

        /// <summary>
        /// Appends the child and returns it with its own type, so a field can be created, placed
        /// and assigned in one expression.
        /// </summary>
        private static T Add<T>(Panel parent, T child) where T : UIElement
        {
            parent.Children.Add(child);
            return child;
        }

        private static TextBlock AddText(Panel parent, string text)
        {
            // Wrapping lets long captions and status texts break inside the page width instead of
            // being clipped.
            return Add(parent, new TextBlock { Text = text, Margin = new Thickness(4), TextWrapping = TextWrapping.Wrap });
        }

        private static Button AddButton(Panel parent, string text, RoutedEventHandler click)
        {
            // Left alignment keeps a button at its content width; without it, a button in a
            // vertical StackPanel stretches across the page.
            var btn = Add(parent, new Button { Content = text, Margin = new Thickness(4), Padding = new Thickness(12, 4, 12, 4), HorizontalAlignment = HorizontalAlignment.Left });
            btn.Click += click;
            return btn;
        }

        /// <summary>
        /// WPF makes radios with the same GroupName mutually exclusive within the window, so each
        /// group string must be unique across all pages, as "MultiPrice" and "Pagination" are.
        /// </summary>
        private static RadioButton AddRadio(Panel parent, string text, string group)
        {
            return Add(parent, new RadioButton { Content = text, GroupName = group, Margin = new Thickness(4) });
        }

        private static CheckBox AddCheck(Panel parent, string text)
        {
            // Base overload with no handler; its state is read only when other code inspects
            // IsChecked.
            return Add(parent, new CheckBox { Content = text, Margin = new Thickness(4) });
        }

        /// <summary>
        /// Wires one handler to both Checked and Unchecked, so it runs on every user toggle.
        /// Indeterminate is not wired, and because IsThreeState stays false, a click never reaches
        /// that state.
        /// </summary>
        private static CheckBox AddCheck(Panel parent, string text, RoutedEventHandler changed)
        {
            var chk = AddCheck(parent, text);
            chk.Checked += changed;
            chk.Unchecked += changed;
            return chk;
        }

        private static TextBox AddTextBox(Panel parent, string label)
        {
            // The caption TextBlock is added just before the box but not returned, so collapsing
            // only the returned box leaves the caption visible.
            AddText(parent, label);
            return Add(parent, new TextBox { Margin = new Thickness(4) });
        }

        /// <summary>
        /// Only the ComboBox is returned. As with AddTextBox, its caption stays visible if only the
        /// box is collapsed. Fixed items are given in the order of the index mapping the page code
        /// uses; combos without them (printer, NIC, device panel) are filled elsewhere.
        /// </summary>
        private static ComboBox AddComboBox(Panel parent, string label, params string[] items)
        {
            // Caption goes first, then the combo, matching AddTextBox's layout.
            AddText(parent, label);
            var cmb = Add(parent, new ComboBox { Margin = new Thickness(4) });
            // Items are added as plain strings, so SelectedItem is the caption string itself. With
            // no items, the loop does nothing and SelectedIndex stays -1.
            foreach (var item in items)
                cmb.Items.Add(item);
            return cmb;
        }
    }
}
