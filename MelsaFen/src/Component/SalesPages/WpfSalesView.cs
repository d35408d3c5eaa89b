/*
 * Implements the WPF point-of-sale screen: buttons, toggles, grid gestures and keys become public
 * events, while the host pushes state back through properties and methods such as
 * RefreshGridItems, SetSalesTabs and AddQuickSalesButton. Preview key and text handlers forward
 * function keys, route stray typing into the barcode box, and tell scanner bursts from manual
 * typing by their timing. The amount box is held to five digits, and an idle timer returns focus
 * to the barcode box. Sales tabs, quick-sale tiles with a two-press removal mode, theme resources,
 * a saved splitter height, a wired device status strip, exchange-rate hints and payment toggles
 * are also built and kept in sync here.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using MelsaFen.Business;
using MelsaFen.Model;
using MelsaFen.utils;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using RadioButton = System.Windows.Controls.RadioButton;
using TextBox = System.Windows.Controls.TextBox;

namespace MelsaFen.Component.SalesPages
{
    public partial class WpfSalesView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Most of these events carry no data and only report a click; the host reads the current
        /// state back through the public properties. The int-typed ones carry either an index (tab
        /// positions, the selected price level or scale port) or the payment code chosen in
        /// PaymentType_Changed.
        /// </summary>
        public event EventHandler CloseRequested;
        public event EventHandler MinimizeRequested;
        public event EventHandler HelpClicked;
        public event EventHandler KeyboardClicked;
        public event EventHandler CurrencyClicked;
        public event EventHandler SearchClicked;
        public event EventHandler ClearCartClicked;
        public event EventHandler RemoveProductClicked;
        public event EventHandler SubmitClicked;
        public event EventHandler PackageClicked;
        public event EventHandler PrintClicked;
        public event EventHandler ReturnClicked;
        public event EventHandler DiscountClicked;
        public event EventHandler SeePriceClicked;
        public event EventHandler MiscClicked;
        public event EventHandler AddSalesTabClicked;
        public event EventHandler ToggleQuickSalesClicked;
        public event EventHandler<int> SalesTabChanged;
        public event EventHandler<int> SalesTabCloseRequested;
        public event EventHandler<int> QuickSalesTabChanged;
        public event EventHandler<int> PaymentTypeChanged;
        public event EventHandler<int> SalesPriceChanged;
        public event EventHandler<int> ScalePortChanged;
        public event EventHandler ScaleSettingsRequested;
        public event EventHandler GridDoubleClicked;
        public event EventHandler GridClicked;
        public event EventHandler<Tuple<int, string>> QuickSalesTabRenamed;
        public event EventHandler<Tuple<string, string>> QuickSalesImageChanged;
        public event EventHandler<QuickSalesBarcodesEventArgs> QuickSalesRemoveBarcodesRequested;
        public event EventHandler<CartQuantityChangeEventArgs> CartItemQuantityChangeRequested;
        public event EventHandler BarcodeTextChanged;
        public event EventHandler AmountTextChanged;
        public event EventHandler ReceivedMoneyTextChanged;
        /// <summary>
        /// BarcodeKeyDown is raised from three places: the view-level Enter handler, the barcode
        /// box's KeyDown and the scanner auto-submit timer. All three pass WinForms Keys.Return, so
        /// listeners can treat every raise as a submit request. FKeyPressed carries F1–F12 except
        /// F7.
        /// </summary>
        public event EventHandler<System.Windows.Forms.KeyEventArgs> BarcodeKeyDown;
        public event EventHandler<System.Windows.Forms.KeyEventArgs> FKeyPressed;

        /// <summary>
        /// The grid is bound to this one collection instance in the constructor. Callers must
        /// change its contents rather than replace it, because assigning a new collection to the
        /// property does not rebind dgSalesGrid.
        /// </summary>
        public ObservableCollection<SalesGridItem> GridItems { get; set; }

        /// <summary>
        /// These two fields record the index of the last checked sales tab and quick-sale tab.
        /// </summary>
        private int _activeSalesTab = 0;
        private int _activeQuickSalesTab = 0;
        /// <summary>
        /// This flag is true only inside SetSalesTabs. While it is set, SalesTabToggle_Checked
        /// ignores checks caused by the rebuild and does not raise SalesTabChanged.
        /// </summary>
        private bool _rebuildingSalesTabs;
        /// <summary>
        /// This flag is the two-press removal mode. While it is true, the remove badges are visible
        /// and tile presses toggle a selection instead of selling. btnQuickSalesRemove_Click then
        /// either submits the selection or cancels the mode.
        /// </summary>
        private bool _armQuickSalesRemove;
        /// <summary>
        /// The stored handler lets the static DeviceConnectionChanged subscription be added once
        /// and removed later. _tokenUsbWasConnected holds the previous state so a drop can be
        /// detected. _tokenUsbDisconnectWarned limits the warning box to one per drop, until a
        /// connect report resets it.
        /// </summary>
        private EventHandler<TokenDeviceConnectionEventArgs> _tokenUsbConnectionHandler;
        private bool _tokenUsbWasConnected;
        private bool _tokenUsbDisconnectWarned;
        private Window _tokenUsbOwnerWindow;
        /// <summary>
        /// Holds the tiles currently highlighted for removal, whether picked in armed mode or by
        /// Ctrl+click in edit mode. btnQuickSalesRemove_Click reads their Tag barcodes.
        /// </summary>
        private readonly HashSet<System.Windows.Controls.Button> _quickSalesSelectedButtons =
            new HashSet<System.Windows.Controls.Button>();
        /// <summary>
        /// Maps each quick-sale tile that has a barcode to its corner badge, so
        /// UpdateQuickSalesRemoveBadgeVisibility can show or hide them all at once. It is cleared
        /// together with the tiles.
        /// </summary>
        private readonly Dictionary<System.Windows.Controls.Button, FrameworkElement> _quickSalesRemoveBadges =
            new Dictionary<System.Windows.Controls.Button, FrameworkElement>();
        /// <summary>
        /// The quick-sales row height is kept as a single number in a text file beside the
        /// executable. GridSplitter_DragCompleted writes it and ApplySavedQuickSalesRowHeight reads
        /// it.
        /// </summary>
        private string quickSalesPxFile = System.IO.Path.Combine(
            AppDomain.CurrentDomain.BaseDirectory, "quicksales_height.txt");
        /// <summary>
        /// Upper bound in pixels, applied both when saving and when restoring the row height.
        /// </summary>
        private const double MaxQuickSalesRowHeight = 550.0;

        public WpfSalesView()
        {
            // ApplyTheme runs right after InitializeComponent. Later code reads brushes such as
            // AccentGreenBrush, SurfaceBgBrush and TextPrimaryBrush through FindResource, and
            // ApplyTheme is what fills them from the saved theme preset.
            InitializeComponent();
            ApplyTheme();
            GridItems = new ObservableCollection<SalesGridItem>();
            dgSalesGrid.ItemsSource = GridItems;

            PreviewKeyDown += WpfSalesView_PreviewKeyDown;
            PreviewTextInput += WpfSalesView_PreviewTextInput;

            // This work is deferred to Loaded. There the exchange-rate line is computed from the
            // total text present at that time, and the cash-drawer button is matched to the
            // current setting.
            Loaded += (s, e) =>
            {
                UpdateFxEquivalents(ParseTryAmount(TotalAmountText));
                RefreshCashDrawerButtonVisibility();
            };

            // The print button is shown only when GetPrintControl returns 3, and the price-level
            // combo only when the stored setting equals "1". Any failure while reading settings is
            // swallowed, and both controls keep their existing visibility.
            try
            {
                MelsaFen.DBOperations oDB = new MelsaFen.DBOperations();
                int printControl = oDB.GetPrintControl();
                string multiPriceStatus = oDB.GetSetting("MULTISALESPRICESTATUS");
                if (printControl == 3)
                    btnPrint.Visibility = System.Windows.Visibility.Visible;
                else
                    btnPrint.Visibility = System.Windows.Visibility.Collapsed;
                if (multiPriceStatus == "1")
                    cmbSalesPrice.Visibility = System.Windows.Visibility.Visible;
                else
                    cmbSalesPrice.Visibility = System.Windows.Visibility.Collapsed;
            }
            catch { }

            LoadWelsaviaHeaderLogo();
        }

        private void LoadWelsaviaHeaderLogo()
        {
            // A missing logo gives null, which clears the image instead of throwing. The null
            // check on the element tolerates a layout without the header image.
            ImageSource logo = TryCreateWelsaviaLogoSource();
            if (imgWelsaviaSalesHeader != null)
                imgWelsaviaSalesHeader.Source = logo;
        }

        private static ImageSource TryCreateWelsaviaLogoSource()
        {
            // The embedded bitmap resource is tried first; any failure falls through to loading a
            // PNG file from disk.
            try
            {
                System.Drawing.Bitmap mipmap = MelsaFen.Properties.Resources.welsavia_logo;
                if (mipmap != null)
                    return BitmapToImageSource(mipmap);
            }
            catch { }

            try
            {
                // The fallback looks for either candidate file name in an images folder next to
                // the executable and loads the first one that exists. If neither exists or loading
                // fails, the method returns null.
                string baseDir = AppDomain.CurrentDomain.BaseDirectory;
                string[] candidates = { "welsavia_logo.png", "welsavia-logo.png" };
                foreach (string name in candidates)
                {
                    string path = System.IO.Path.Combine(baseDir, "images", name);
                    if (File.Exists(path))
                        return new BitmapImage(new Uri(System.IO.Path.GetFullPath(path)));
                }
            }
            catch { }

            return null;
        }

        private static BitmapImage BitmapToImageSource(System.Drawing.Bitmap bitmap)
        {
            // Converts a GDI+ bitmap by re-encoding it as PNG into memory. CacheOption OnLoad
            // makes the BitmapImage decode the whole stream during EndInit, which allows the using
            // block to dispose the MemoryStream before the image is ever shown.
            using (MemoryStream memory = new MemoryStream())
            {
                bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
                memory.Position = 0;
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = memory;
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.EndInit();
                return image;
            }
        }

        public void ApplyTheme()
        {
            // Colours come from the saved preset combined with the dark or light flag. Most
            // colours are stored twice in this control's Resources: as a Color under a plain key
            // and as a SolidColorBrush under the same key with a Brush suffix. This way lookups
            // needing either kind find an entry.
            bool dark = MelsaFen.utils.ThemeHelper.IsDark;
            string presetId = MelsaFen.utils.WpfThemePreset.GetSavedPresetIdOrDefault();
            MelsaFen.utils.WpfThemePreset.UiScheme s =
                MelsaFen.utils.WpfThemePreset.GetUiScheme(presetId, dark);
            Func<string, Color> hex = h => (Color)ColorConverter.ConvertFromString(h);
            Func<string, SolidColorBrush> brush = h => new SolidColorBrush(hex(h));

            Background = brush(s.SalesBaseBg);

            Resources["BaseBgBrush"]     = brush(s.SalesBaseBg);
            Resources["MantelBgBrush"]  = brush(s.SalesMantelBg);
            Resources["SurfaceBgBrush"] = brush(s.SalesSurfaceBg);
            Resources["Surface1Brush"]  = brush(s.SalesSurface1);
            Resources["OverlayBrush"]   = brush(s.SalesOverlay);
            Resources["TextPrimaryBrush"] = brush(s.SalesTextPrimary);
            Resources["TextMutedBrush"]   = brush(s.SalesTextMuted);

            Resources["BaseBg"]     = hex(s.SalesBaseBg);
            Resources["MantelBg"]   = hex(s.SalesMantelBg);
            Resources["SurfaceBg"]  = hex(s.SalesSurfaceBg);
            Resources["Surface1"]   = hex(s.SalesSurface1);
            Resources["Overlay"]    = hex(s.SalesOverlay);
            Resources["TextPrimary"] = hex(s.SalesTextPrimary);
            Resources["TextMuted"]   = hex(s.SalesTextMuted);
            Resources["AccentBlue"]  = hex(s.AccentBlue);
            // The Green, Red and Orange accents come from the scheme's success, danger and warning
            // colours, and Teal comes from the dimmed blue, not from separately named accents.
            Resources["AccentGreen"] = hex(s.ModSuccess);
            Resources["AccentRed"]   = hex(s.ModDanger);
            Resources["AccentOrange"] = hex(s.ModMsgWarning);
            Resources["AccentTeal"]  = hex(s.AccentBlueDim);

            Resources["AccentBlueBrush"]  = brush(s.AccentBlue);
            Resources["AccentGreenBrush"] = brush(s.ModSuccess);
            Resources["AccentRedBrush"]   = brush(s.ModDanger);
            Resources["AccentOrangeBrush"] = brush(s.ModMsgWarning);
            Resources["AccentTealBrush"]  = brush(s.AccentBlueDim);

            // The total card gradient keeps only the RGB of the accent and mantel colours and
            // replaces their alpha. 0x1A is 26/255, about 10% opacity, and 0x0D is 13/255, about
            // 5%.
            Color mantelC = hex(s.SalesMantelBg);
            Color accentC = hex(s.AccentBlue);
            Resources["TotalCardGradientHi"] = Color.FromArgb(0x1A, accentC.R, accentC.G, accentC.B);
            Resources["TotalCardGradientLo"] = Color.FromArgb(0x0D, mantelC.R, mantelC.G, mantelC.B);

            Resources["TextOnBrightAccent"] = hex(s.ModAccentFg);
            Resources["TextOnBrightAccentBrush"] = brush(s.ModAccentFg);

            Color greenAcc = hex(s.ModSuccess);
            // A translucent copy of the success colour at 18% opacity, used for muted green fills.
            Resources["AccentGreenMutedBrush"] = new SolidColorBrush(greenAcc) { Opacity = 0.18 };

            MelsaFen.utils.WpfToolWindowTheme.ApplySalesAlignedBrushes(this);
        }

        private bool IsInMainSalesTextInput(DependencyObject source)
        {
            // Walks up the visual tree from the element. It returns true when the element is, or
            // sits inside, the price-level combo or one of the four main inputs (barcode, amount,
            // received money, weight). Walking upward matters because the focused element or
            // original source is often an inner part of the control, not the TextBox or ComboBox
            // itself.
            if (source == null) return false;
            for (DependencyObject d = source; d != null; d = VisualTreeHelper.GetParent(d))
            {
                if (d == cmbSalesPrice) return true;
                if (d is System.Windows.Controls.TextBox tb)
                {
                    if (tb == txtBarcode || tb == txtAmount || tb == txtReceivedMoney || tb == txtWeight)
                        return true;
                }
            }
            return false;
        }

        public bool IsMainSalesTextInputKeyboardFocused()
        {
            // Wrapped in try because the focused element can be any object; on failure the answer
            // is false.
            try
            {
                DependencyObject focused = Keyboard.FocusedElement as DependencyObject;
                return IsInMainSalesTextInput(focused);
            }
            catch { }
            return false;
        }

        private void WpfSalesView_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Both the keyboard-focused element and the event's original source are checked. A key
            // counts as text input if either of them lies in a main input.
            DependencyObject focusedByKeyboard = Keyboard.FocusedElement as DependencyObject;
            DependencyObject directSource = e.OriginalSource as DependencyObject;
            bool inTextInput = IsInMainSalesTextInput(focusedByKeyboard) || IsInMainSalesTextInput(directSource);

            // F1–F12 except F7 are translated to WinForms key codes and forwarded through
            // FKeyPressed. They are marked handled before any other check, so function keys work
            // even while typing in a main input and never reach that input.
            System.Windows.Forms.Keys? fKey = null;
            switch (e.Key)
            {
                case Key.F1: fKey = System.Windows.Forms.Keys.F1; break;
                case Key.F2: fKey = System.Windows.Forms.Keys.F2; break;
                case Key.F3: fKey = System.Windows.Forms.Keys.F3; break;
                case Key.F4: fKey = System.Windows.Forms.Keys.F4; break;
                case Key.F5: fKey = System.Windows.Forms.Keys.F5; break;
                case Key.F6: fKey = System.Windows.Forms.Keys.F6; break;
                case Key.F8: fKey = System.Windows.Forms.Keys.F8; break;
                case Key.F9: fKey = System.Windows.Forms.Keys.F9; break;
                case Key.F10: fKey = System.Windows.Forms.Keys.F10; break;
                case Key.F11: fKey = System.Windows.Forms.Keys.F11; break;
                case Key.F12: fKey = System.Windows.Forms.Keys.F12; break;
            }
            if (fKey.HasValue)
            {
                FKeyPressed?.Invoke(this, new System.Windows.Forms.KeyEventArgs(fKey.Value));
                e.Handled = true;
                return;
            }

            // Inside a main input only Escape is intercepted. In the barcode box it clears the
            // text and refocuses; in the other inputs it is swallowed without any change. Every
            // other key, Enter included, is left to the input's own handlers such as
            // txtBarcode_KeyDown.
            if (inTextInput)
            {
                if (e.Key == Key.Escape)
                {
                    e.Handled = true;
                    if (Keyboard.FocusedElement == txtBarcode)
                    {
                        BarcodeText = "";
                        FocusBarcode();
                    }
                    return;
                }
                return;
            }

            // Outside the main inputs, Escape brings focus back to the barcode box.
            if (e.Key == Key.Escape)
            {
                FocusBarcode();
                e.Handled = true;
                return;
            }

            // Enter outside the inputs submits whatever is in the barcode box. For example, "
            // 8690001 " trims to a non-empty code and raises BarcodeKeyDown, while an empty or
            // whitespace-only box only refocuses. Other keys fall through unhandled.
            if (e.Key == Key.Enter)
            {
                string bc = (txtBarcode.Text ?? "").Trim();
                if (bc.Length > 0)
                {
                    e.Handled = true;
                    BarcodeKeyDown?.Invoke(this, new System.Windows.Forms.KeyEventArgs(System.Windows.Forms.Keys.Return));
                }
                else
                {
                    FocusBarcode();
                    e.Handled = true;
                }
            }
        }

        private void WpfSalesView_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Redirects printable typing to the barcode box when focus is elsewhere, so a scan or
            // typed code lands there without a click first. Only unmodified or Shift-modified
            // input qualifies; Ctrl or Alt combinations are left alone.
            ModifierKeys mods = Keyboard.Modifiers;
            if (mods != ModifierKeys.None && mods != ModifierKeys.Shift)
                return;

            // Input that is already inside a main field, in any other TextBox, or in a ComboBox
            // keeps its normal behaviour.
            DependencyObject focused = Keyboard.FocusedElement as DependencyObject;
            if (IsInMainSalesTextInput(focused))
                return;

            var tb = focused as TextBox;
            if (tb != null && tb != txtBarcode && tb != txtAmount && tb != txtReceivedMoney && tb != txtWeight)
                return;

            if (focused is ComboBox)
                return;

            if (string.IsNullOrEmpty(e.Text))
                return;

            // Control characters such as a carriage return are dropped. If nothing printable
            // remains, the event is left untouched.
            var sb = new StringBuilder();
            foreach (char ch in e.Text)
            {
                if (!char.IsControl(ch))
                    sb.Append(ch);
            }
            if (sb.Length == 0)
                return;

            e.Handled = true;

            // The text is inserted at the barcode box's caret rather than appended, and the caret
            // is first clamped into the text. Example: with "123" and the caret at 1, typing "9"
            // gives "1923" and moves the caret to 2.
            txtBarcode.Focus();
            Keyboard.Focus(txtBarcode);

            string cur = txtBarcode.Text ?? "";
            int caret = txtBarcode.CaretIndex;
            if (caret < 0 || caret > cur.Length) caret = cur.Length;
            string add = sb.ToString();
            txtBarcode.Text = cur.Substring(0, caret) + add + cur.Substring(caret);
            txtBarcode.CaretIndex = caret + add.Length;
            BarcodeTextChanged?.Invoke(this, EventArgs.Empty);
        }

        private void ApplySavedQuickSalesRowHeight()
        {
            try
            {
                // A missing file, unparsable text, a value of 40 or less, or any exception all
                // leave the row height unchanged.
                if (!File.Exists(quickSalesPxFile))
                    return;
                string txt = (File.ReadAllText(quickSalesPxFile) ?? string.Empty).Trim();
                // Parsing tries the current culture first, then falls back to the invariant
                // culture that GridSplitter_DragCompleted writes with.
                double px;
                if (!double.TryParse(txt, out px))
                {
                    if (!double.TryParse(txt, System.Globalization.NumberStyles.Any,
                            System.Globalization.CultureInfo.InvariantCulture, out px))
                        return;
                }
                if (px <= 40)
                    return;
                // The value is capped at MaxQuickSalesRowHeight. Once the control has a height, it
                // is also capped at the space left after the tab row and the grid's minimum
                // height. Example: saved 600, ActualHeight 800, tab row 50, grid minimum 300 gives
                // min(550, 450), so 450 pixels.
                px = Math.Min(MaxQuickSalesRowHeight, px);
                if (this.ActualHeight > 0.0)
                {
                    double maxPx = this.ActualHeight - rowTabs.Height.Value - rowGrid.MinHeight;
                    if (maxPx > 0)
                        px = Math.Min(px, maxPx);
                }
                rowQuickSales.Height = new GridLength(px, GridUnitType.Pixel);
            }
            catch { }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The paste handler is attached here so that pastes into the amount box go through the
            // five-digit filter in txtAmount_Paste. The watermark text is passed through
            // translation.
            DataObject.AddPastingHandler(txtAmount, txtAmount_Paste);
            MelsaFen.Component.GeneralPages.WpfWatermark.Attach(txtAmount,
                MelsaFen.utils.TranslateHelper.checkAndTranslate("Miktar giriniz"));
            // The height is applied once now and once more at ContextIdle priority. The second
            // call runs after layout, when ActualHeight is known, so the available-space clamp can
            // take effect.
            ApplySavedQuickSalesRowHeight();
            this.Dispatcher.BeginInvoke(new Action(ApplySavedQuickSalesRowHeight), System.Windows.Threading.DispatcherPriority.ContextIdle);
            // The video button, the wired device strip and the wireless panel re-read their
            // settings each time the view is loaded.
            RefreshYouTubeButtonState();
            InitTokenUsbStatusIndicator();
            RefreshTokenWirelessPanel();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unloading removes the static event subscription, so the device helper stops calling
            // into this view. Loaded adds it again through InitTokenUsbStatusIndicator.
            TeardownTokenUsbStatusIndicator();
        }

        /// <summary>Satış ekranında USB bağlantı göstergesi.</summary>
        public void InitTokenUsbStatusIndicator()
        {
            // The strip is shown only when token integration is active and in wired hub mode. Any
            // exception while checking counts as not wired.
            bool wired = false;
            try
            {
                wired = TokenIntegrationHelper.IsTokenIntegrationActive() && TokenIntegrationHelper.IsWiredIntegrationHubMode();
            }
            catch
            {
                wired = false;
            }

            if (pnlTokenUsbStatus == null)
                return;
            // When not wired, the strip is hidden and any earlier subscription is removed, so
            // switching modes between loads does not leave a stale handler behind.
            if (!wired)
            {
                pnlTokenUsbStatus.Visibility = System.Windows.Visibility.Collapsed;
                TeardownTokenUsbStatusIndicator();
                return;
            }

            pnlTokenUsbStatus.Visibility = System.Windows.Visibility.Visible;

            // Subscribing only when no handler is stored keeps repeated Loaded events from adding
            // duplicate handlers.
            if (_tokenUsbConnectionHandler == null)
            {
                _tokenUsbConnectionHandler = TokenUsb_DeviceConnectionChanged;
                TokenWiredHubHelper.DeviceConnectionChanged += _tokenUsbConnectionHandler;
            }

            try
            {
                _tokenUsbOwnerWindow = Window.GetWindow(this);
            }
            catch
            {
                _tokenUsbOwnerWindow = null;
            }

            bool flagConnected = false;
            try { flagConnected = TokenWiredHubHelper.IsDeviceConnectedFlag; }
            catch { }

            // The initial state comes from the helper's last known values and never shows the
            // disconnect warning. PublishCurrentDeviceConnectionState is then asked to report the
            // live state, and any exception it throws is ignored.
            ApplyTokenUsbStatusUi(
                flagConnected,
                TokenWiredHubHelper.LastConnectedTerminalId,
                TokenWiredHubHelper.LastUsbPortInfo,
                TokenWiredHubHelper.TryGetActiveDeviceLabel(),
                TokenWiredHubHelper.LastFiscalId,
                false);

            try { TokenWiredHubHelper.PublishCurrentDeviceConnectionState(); }
            catch { }
        }

        /// <summary>Satış ekranı kapanırken olay aboneliğini kaldırır.</summary>
        public void TeardownTokenUsbStatusIndicator()
        {
            if (_tokenUsbConnectionHandler != null)
            {
                try { TokenWiredHubHelper.DeviceConnectionChanged -= _tokenUsbConnectionHandler; }
                catch { }
                _tokenUsbConnectionHandler = null;
            }
        }

        private void TokenUsb_DeviceConnectionChanged(object sender, TokenDeviceConnectionEventArgs e)
        {
            // Device events may arrive on another thread. The call is re-posted to the UI
            // dispatcher and this invocation returns; the posted call runs this method again on
            // the UI thread.
            if (!this.Dispatcher.CheckAccess())
            {
                try
                {
                    this.Dispatcher.BeginInvoke(new Action(() => TokenUsb_DeviceConnectionChanged(sender, e)));
                }
                catch { }
                return;
            }

            // A warning is requested only for a change from connected to disconnected, judged
            // against the state recorded by the previous ApplyTokenUsbStatusUi call. Null event
            // args count as disconnected, with empty details and no warning.
            bool warnOnDrop = e != null && !e.IsConnected && _tokenUsbWasConnected;
            ApplyTokenUsbStatusUi(
                e != null && e.IsConnected,
                e != null ? e.TerminalId : "",
                e != null ? e.UsbPortInfo : "",
                e != null ? e.ActiveDeviceLabel : "",
                e != null ? e.FiscalId : "",
                warnOnDrop);
        }

        private void ApplyTokenUsbStatusUi(bool connected, string terminalId, string usbPortInfo, string deviceLabel,
            string fiscalId, bool showDisconnectWarning)
        {
            // Updates the dot, the status text, the tooltip and, when asked, a one-time warning
            // box. Each UI element is null-checked, so a layout without them is tolerated.
            if (pnlTokenUsbStatus == null)
                return;

            pnlTokenUsbStatus.Visibility = System.Windows.Visibility.Visible;

            if (ellTokenUsbDot != null)
                ellTokenUsbDot.Fill = new SolidColorBrush(
                    connected ? Color.FromRgb(0x28, 0xB4, 0x46) : Color.FromRgb(0xD2, 0x2D, 0x2D));

            // The shown identifier falls back in order: the fiscal id passed in, then the helper's
            // last fiscal id, then the terminal id. Example: an empty fiscalId with an empty
            // helper value and terminalId "T1" gives fid "T1".
            string tid = (terminalId ?? "").Trim();
            string fid = (fiscalId ?? "").Trim();
            if (string.IsNullOrEmpty(fid))
            {
                try { fid = (TokenWiredHubHelper.LastFiscalId ?? "").Trim(); }
                catch { }
            }
            if (string.IsNullOrEmpty(fid))
                fid = tid;

            string statusText;
            // A connected report clears _tokenUsbDisconnectWarned, which re-arms the warning for
            // the next drop.
            if (connected)
            {
                statusText = TranslateHelper.checkAndTranslate("YAZARKASA BAĞLI");
                if (!string.IsNullOrEmpty(fid))
                    statusText += " · " + TranslateHelper.checkAndTranslate("Fiscal ID") + ": " + fid;
                _tokenUsbDisconnectWarned = false;
            }
            else
            {
                statusText = TranslateHelper.checkAndTranslate("YAZARKASA BAĞLI DEĞİL");
            }

            if (txtTokenUsbStatus != null)
            {
                txtTokenUsbStatus.Text = statusText;
                txtTokenUsbStatus.Foreground = new SolidColorBrush(
                    connected ? Color.FromRgb(0x1E, 0x8C, 0x37) : Color.FromRgb(0xBE, 0x28, 0x28));
            }

            // The tooltip lists the identifier, then the terminal only when it differs from the
            // identifier ignoring case, then the port and the device label. Each part goes on its
            // own line and only when it is non-empty.
            string tip = connected
                ? TranslateHelper.checkAndTranslate("ÖKC USB bağlı")
                : TranslateHelper.checkAndTranslate("ÖKC USB bağlantısı koptu");
            if (!string.IsNullOrEmpty(fid))
                tip += "\n" + TranslateHelper.checkAndTranslate("Fiscal ID") + ": " + fid;
            if (!string.IsNullOrEmpty(tid) && !string.Equals(tid, fid, StringComparison.OrdinalIgnoreCase))
                tip += "\n" + TranslateHelper.checkAndTranslate("Terminal") + ": " + tid;
            if (!string.IsNullOrEmpty(usbPortInfo))
                tip += "\n" + TranslateHelper.checkAndTranslate("Port") + ": " + usbPortInfo;
            if (!string.IsNullOrEmpty(deviceLabel))
                tip += "\n" + deviceLabel;
            try
            {
                System.Windows.Controls.ToolTipService.SetToolTip(pnlTokenUsbStatus, tip);
            }
            catch { }

            // The warning appears once per drop: the flag is set before the box is shown, so
            // further disconnect reports while still disconnected do not repeat it. The message
            // names the fiscal id or, failing that, the terminal, and adds the last port.
            if (showDisconnectWarning && !_tokenUsbDisconnectWarned)
            {
                _tokenUsbDisconnectWarned = true;
                string msg = TranslateHelper.checkAndTranslate("ÖKC cihaz bağlantısı koptu.");
                if (!string.IsNullOrEmpty(fid))
                    msg += "\n" + TranslateHelper.checkAndTranslate("Fiscal ID") + ": " + fid;
                else if (!string.IsNullOrEmpty(tid))
                    msg += "\n" + TranslateHelper.checkAndTranslate("Terminal") + ": " + tid;
                if (!string.IsNullOrEmpty(usbPortInfo))
                    msg += "\n" + TranslateHelper.checkAndTranslate("Son port") + ": " + usbPortInfo;
                try
                {
                    // The message box is parented to a visible WinForms form whose type name is
                    // SalesPage, found by scanning the open forms. Without such a form a plain WPF
                    // MessageBox is used. Any failure while showing is ignored.
                    System.Windows.Forms.Form winSales = null;
                    try
                    {
                        foreach (System.Windows.Forms.Form f in System.Windows.Forms.Application.OpenForms)
                        {
                            if (f == null || !f.Visible) continue;
                            if (f.GetType().Name == "SalesPage") { winSales = f; break; }
                        }
                    }
                    catch { }
                    if (winSales != null)
                    {
                        MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show(winSales, "\n\n" + msg,
                            TranslateHelper.checkAndTranslate("USB bağlantı uyarısı"),
                            System.Windows.Forms.MessageBoxButtons.OK,
                            System.Windows.Forms.MessageBoxIcon.Warning, true);
                    }
                    else
                    {
                        MessageBox.Show(msg, TranslateHelper.checkAndTranslate("USB bağlantı uyarısı"),
                            MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
                catch { }
            }

            // Recorded last, after the warning decision, so the next call compares against this
            // one.
            _tokenUsbWasConnected = connected;
        }

        private void txtAmount_Paste(object sender, DataObjectPastingEventArgs e)
        {
            // Pastes are reduced to their digits and capped at five before insertion. Pastes that
            // carry no Unicode text are left to default handling.
            if (!e.DataObject.GetDataPresent(DataFormats.UnicodeText, true))
                return;

            string pasted = e.DataObject.GetData(DataFormats.UnicodeText) as string ?? "";
            var digitsBuilder = new StringBuilder();
            foreach (char ch in pasted)
                if (char.IsDigit(ch))
                    digitsBuilder.Append(ch);

            string digits = digitsBuilder.ToString();
            if (digits.Length > 5)
                digits = digits.Substring(0, 5);

            // The default paste is cancelled and replaced by manual insertion into the actual
            // value behind the watermark.
            e.CancelCommand();

            // When the box shows its placeholder (Tag text equal to Text), the value is treated as
            // empty and insertion starts at 0. Otherwise the selection start and length are
            // clamped to the text so Substring cannot run past its end.
            string ph = txtAmount.Tag as string;
            string raw = txtAmount.Text ?? "";
            bool isPlaceholder = !string.IsNullOrEmpty(ph) && raw == ph;
            string actual = isPlaceholder ? "" : MelsaFen.Component.GeneralPages.WpfWatermark.GetActualText(txtAmount);
            int start = isPlaceholder ? 0 : txtAmount.SelectionStart;
            if (start < 0) start = 0;
            int rawLen = isPlaceholder ? 0 : raw.Length;
            if (start > rawLen) start = rawLen;
            int sel = txtAmount.SelectionLength;
            if (sel < 0) sel = 0;
            if (start + sel > rawLen) sel = rawLen - start;

            // The selection is replaced by the pasted digits and the result is cut to five
            // characters. Example: value "12" with the caret at 2 and clipboard "3a4" gives digits
            // "34" and the value "1234"; clipboard "987654" becomes "98765" before insertion.
            string left = actual.Substring(0, start);
            string right = actual.Substring(start + sel);
            string newValue = left + digits + right;
            if (newValue.Length > 5)
                newValue = newValue.Substring(0, 5);

            // The value is set through WpfWatermark so the watermark state stays consistent. The
            // caret is then placed after the inserted digits, clamped to the text length.
            MelsaFen.Component.GeneralPages.WpfWatermark.SetBoundValue(txtAmount, newValue);
            try
            {
                txtAmount.CaretIndex = Math.Min(start + digits.Length, txtAmount.Text.Length);
            }
            catch { }

            e.Handled = true;
        }

        private void GridSplitter_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            try
            {
                // Only a fixed pixel height is saved; star or auto heights, and heights of 40 or
                // less, are not written. This matches the 40-pixel floor used when restoring.
                // Write errors are ignored.
                if (!rowQuickSales.Height.IsAbsolute)
                    return;
                double px = rowQuickSales.Height.Value;
                if (px > 40)
                {
                    px = Math.Min(MaxQuickSalesRowHeight, px);
                    File.WriteAllText(quickSalesPxFile, px.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            catch { }
        }

        public string BarcodeText
        {
            get { return txtBarcode.Text; }
            set { txtBarcode.Text = value; }
        }

        public string AmountText
        {
            // Reads and writes go through WpfWatermark, so the placeholder text is never returned
            // as a value. A null assignment is stored as empty.
            get { return MelsaFen.Component.GeneralPages.WpfWatermark.GetActualText(txtAmount); }
            set { MelsaFen.Component.GeneralPages.WpfWatermark.SetBoundValue(txtAmount, value ?? string.Empty); }
        }

        public string TotalAmountText
        {
            get { return txtTotalAmount.Text; }
            set
            {
                // Every change to the total refreshes the exchange-rate line with the parsed lira
                // value.
                txtTotalAmount.Text = value;
                UpdateFxEquivalents(ParseTryAmount(value));
            }
        }

        public string ReceivedMoneyText
        {
            get { return txtReceivedMoney.Text; }
            set { txtReceivedMoney.Text = value; }
        }

        public string ChangeText
        {
            get { return txtChange.Text; }
            set
            {
                txtChange.Text = value;
                double changeValue;
                // The colour changes only when the text parses as a number after the lira sign is
                // removed, using the current culture. Zero or more turns green and negative turns
                // red; empty or unparsable text keeps the previous colour.
                if (!string.IsNullOrEmpty(value) && double.TryParse(value.Replace("₺", "").Trim(), out changeValue))
                {
                    if (changeValue >= 0)
                        txtChange.Foreground = (Brush)FindResource("AccentGreenBrush");
                    else
                        txtChange.Foreground = (Brush)FindResource("AccentRedBrush");
                }
            }
        }

        public void SetChangeDisplay(string text, System.Drawing.Color winColor)
        {
            txtChange.Text = text ?? "";
            // Empty text uses the muted brush. Otherwise the WinForms colour chosen by the caller
            // is mapped to a theme brush.
            if (string.IsNullOrEmpty(text))
            {
                txtChange.Foreground = (Brush)FindResource("TextMutedBrush");
                return;
            }
            txtChange.Foreground = MapRemainderWinColorToThemeBrush(winColor);
        }

        private Brush MapRemainderWinColorToThemeBrush(System.Drawing.Color winColor)
        {
            // Reddish colours (R above 160, G and B below 130) map to the theme red. Greenish ones
            // (G above 100, R and B below 160) map to the theme green, as does any other colour
            // with luma below 100. Remaining colours keep their own ARGB: white (255,255,255)
            // fails both tests, has luma 255 and is used as is.
            int R = winColor.R, G = winColor.G, B = winColor.B;
            if (R > 160 && G < 130 && B < 130)
                return (Brush)FindResource("AccentRedBrush");
            if (G > 100 && R < 160 && B < 160)
                return (Brush)FindResource("AccentGreenBrush");
            double luma = 0.299 * R + 0.587 * G + 0.114 * B;
            if (luma < 100)
                return (Brush)FindResource("AccentGreenBrush");
            return new SolidColorBrush(Color.FromArgb(winColor.A, winColor.R, winColor.G, winColor.B));
        }

        public string WeightText
        {
            get { return txtWeight.Text; }
            set { txtWeight.Text = value; }
        }

        public bool IsCashChecked { get { return togCash.IsChecked == true; } }
        public bool IsCardChecked { get { return togCard.IsChecked == true; } }
        public bool IsCreditChecked { get { return togCredit.IsChecked == true; } }
        public bool IsPartialChecked { get { return togPartial.IsChecked == true; } }

        public int SelectedSalesPriceIndex
        {
            get { return cmbSalesPrice.SelectedIndex; }
            set { cmbSalesPrice.SelectedIndex = value; }
        }

        public void SetPrintButtonVisible(bool visible)
        {
            btnPrint.Visibility = visible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        public void SetSeePriceVisible(bool visible)
        {
            btnSeePrice.Visibility = visible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        public void SetMultiSalesPriceVisible(bool visible)
        {
            cmbSalesPrice.Visibility = visible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        public void SetSupportText(string text)
        {
        }

        public void SetCurrencySymbol(string symbol)
        {
            btnCurrency.Content = symbol;
        }

        public void FocusBarcode()
        {
            // Focus is posted at Input priority instead of being set directly, so it takes effect
            // after the current input event has been processed.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                txtBarcode.Focus();
                Keyboard.Focus(txtBarcode);
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        public void ClearGrid()
        {
            GridItems.Clear();
        }

        public void AddGridItem(SalesGridItem item)
        {
            // New rows are inserted at the top, so the newest item appears first.
            GridItems.Insert(0, item);
        }

        public void RefreshGridItems(List<SalesGridItem> items)
        {
            // A null list is treated as empty. If the new list has the same count and the same
            // barcodes in the same order (ordinal comparison), the existing row objects are
            // updated field by field. This leaves the grid's selection and scroll position
            // untouched.
            if (items == null) items = new List<SalesGridItem>();
            bool sameShape = (items.Count == GridItems.Count);
            if (sameShape)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    string gb = items[i].Barcode ?? "";
                    string gg = GridItems[i].Barcode ?? "";
                    if (!string.Equals(gb, gg, StringComparison.Ordinal))
                    {
                        sameShape = false;
                        break;
                    }
                }
            }

            if (sameShape)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    SalesGridItem dst = GridItems[i];
                    SalesGridItem src = items[i];
                    dst.Index = src.Index;
                    dst.Name = src.Name;
                    dst.Quantity = src.Quantity;
                    dst.SalesPrice = src.SalesPrice;
                    dst.Kdv = src.Kdv;
                    dst.StockQuantity = src.StockQuantity;
                    dst.TotalPrice = src.TotalPrice;
                    dst.RowBackground = src.RowBackground;
                }
                return;
            }

            // Otherwise the collection is rebuilt. The selected row's barcode and the vertical
            // scroll offset are captured first so they can be restored afterwards.
            string selBarcode = null;
            try
            {
                SalesGridItem sel = dgSalesGrid.SelectedItem as SalesGridItem;
                if (sel != null)
                    selBarcode = sel.Barcode;
            }
            catch { }

            double scrollOffset = 0;
            ScrollViewer sv = null;
            try
            {
                sv = FindDescendantScrollViewer(dgSalesGrid);
                if (sv != null)
                    scrollOffset = sv.VerticalOffset;
            }
            catch { }

            GridItems.Clear();
            foreach (SalesGridItem item in items)
                GridItems.Add(item);

            // The first row with the same barcode is selected again. If no row matches, none is
            // selected.
            if (!string.IsNullOrEmpty(selBarcode))
            {
                for (int i = 0; i < GridItems.Count; i++)
                {
                    string bc = GridItems[i].Barcode ?? "";
                    if (string.Equals(bc, selBarcode, StringComparison.Ordinal))
                    {
                        try { dgSalesGrid.SelectedIndex = i; }
                        catch { }
                        break;
                    }
                }
            }

            // Scrolling back is posted at Background priority so it runs after the grid has
            // generated its rows for the new items.
            if (sv != null && scrollOffset > 0.0)
            {
                try
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        try { sv.ScrollToVerticalOffset(scrollOffset); }
                        catch { }
                    }), System.Windows.Threading.DispatcherPriority.Background);
                }
                catch { }
            }
        }

        private static ScrollViewer FindDescendantScrollViewer(DependencyObject parent)
        {
            // Searches the visual tree depth-first and returns the first ScrollViewer it meets. It
            // returns null when none exists or the grid has no visual children yet.
            if (parent == null) return null;
            int count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
                if (child is ScrollViewer) return (ScrollViewer)child;
                ScrollViewer found = FindDescendantScrollViewer(child);
                if (found != null) return found;
            }
            return null;
        }

        private void btnRowIncrement_Click(object sender, RoutedEventArgs e)
        {
            // The row +/− buttons carry the row's barcode in Tag, and a button without one does
            // nothing. The host receives the barcode with a delta of +1 or −1.
            string barcode = (sender as System.Windows.Controls.Button)?.Tag as string;
            if (string.IsNullOrEmpty(barcode)) return;
            CartItemQuantityChangeRequested?.Invoke(this, new CartQuantityChangeEventArgs(barcode, 1));
        }

        private void btnRowDecrement_Click(object sender, RoutedEventArgs e)
        {
            string barcode = (sender as System.Windows.Controls.Button)?.Tag as string;
            if (string.IsNullOrEmpty(barcode)) return;
            CartItemQuantityChangeRequested?.Invoke(this, new CartQuantityChangeEventArgs(barcode, -1));
        }

        public string GetSelectedBarcode()
        {
            // Returns null when no row is selected.
            var selected = dgSalesGrid.SelectedItem as SalesGridItem;
            return selected?.Barcode;
        }

        public int GetSelectedRowCount()
        {
            return dgSalesGrid.SelectedItems.Count;
        }

        public void SetSalesTabs(int count, int selectedIndex)
        {
            // Rebuilds the tab strip from scratch. Each entry is a horizontal StackPanel with the
            // toggle at index 0 and its close button at index 1; SalesTabToggle_Checked relies on
            // that order.
            _rebuildingSalesTabs = true;
            try
            {
                pnlSalesTabs.Children.Clear();
                for (int i = 0; i < count; i++)
                {
                    // Copied on each pass so that each close handler reports its own index. Labels
                    // are 1-based: index 0 is shown as 1.
                    int tabIdx = i;
                    var tBtn = new System.Windows.Controls.Primitives.ToggleButton
                    {
                        Content = (tabIdx + 1) + ". Satış",
                        Style = (Style)FindResource("SalesTabBtn"),
                        Tag = tabIdx,
                        IsChecked = tabIdx == selectedIndex,
                        Margin = new Thickness(2, 0, 2, 0),
                        VerticalAlignment = System.Windows.VerticalAlignment.Center,
                        MinHeight = 34
                    };
                    tBtn.Checked += SalesTabToggle_Checked;

                    // The close button appears only when there is more than one tab, so the last
                    // remaining tab cannot be closed from here.
                    var closeBtn = new System.Windows.Controls.Button
                    {
                        Content = "×",
                        Width = 26,
                        Height = 28,
                        Margin = new Thickness(0, 0, 6, 0),
                        Padding = new Thickness(0),
                        FontSize = 16,
                        FontWeight = FontWeights.SemiBold,
                        VerticalAlignment = System.Windows.VerticalAlignment.Center,
                        Cursor = System.Windows.Input.Cursors.Hand,
                        Style = (Style)FindResource("SmallBtn"),
                        ToolTip = "Sekmeyi kapat",
                        Visibility = count > 1 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed
                    };
                    closeBtn.Click += (s, ev) =>
                    {
                        // Marking the click handled stops the routed event from bubbling further.
                        ev.Handled = true;
                        SalesTabCloseRequested?.Invoke(this, tabIdx);
                    };

                    var pair = new StackPanel
                    {
                        Orientation = System.Windows.Controls.Orientation.Horizontal,
                        VerticalAlignment = System.Windows.VerticalAlignment.Center
                    };
                    pair.Children.Add(tBtn);
                    pair.Children.Add(closeBtn);
                    pnlSalesTabs.Children.Add(pair);
                }
                // The selected index is recorded without raising SalesTabChanged.
                _activeSalesTab = selectedIndex;
            }
            finally
            {
                // Reset in finally, so an exception while building cannot leave tab checks ignored
                // for good.
                _rebuildingSalesTabs = false;
            }
        }

        private void SalesTabToggle_Checked(object s, RoutedEventArgs ev)
        {
            // Checking a tab unchecks every other tab's toggle (the first child of each pair) and
            // reports the index. Checks made during SetSalesTabs are ignored.
            if (_rebuildingSalesTabs)
                return;
            var tBtn = (System.Windows.Controls.Primitives.ToggleButton)s;
            int idx = (int)tBtn.Tag;
            _activeSalesTab = idx;
            foreach (var child in pnlSalesTabs.Children)
            {
                var pair = child as StackPanel;
                if (pair == null || pair.Children.Count == 0)
                    continue;
                var btn = pair.Children[0] as System.Windows.Controls.Primitives.ToggleButton;
                if (btn != null && btn != tBtn)
                    btn.IsChecked = false;
            }
            SalesTabChanged?.Invoke(this, idx);
        }

        public void SetQuickSalesTabs(List<string> tabNames)
        {
            // Quick-sale tab buttons are direct children of the panel, unlike the sales tabs. The
            // first tab starts checked, and Tag holds the index.
            pnlQuickSalesTabs.Children.Clear();
            for (int i = 0; i < tabNames.Count; i++)
            {
                int capturedIndex = i;
                var tBtn = new System.Windows.Controls.Primitives.ToggleButton
                {
                    Content = tabNames[i],
                    Style = (Style)FindResource("QuickSalesTabBtn"),
                    Tag = i,
                    IsChecked = (i == 0),
                    Margin = new Thickness(2, 0, 2, 0)
                };
                // Checking one tab unchecks the rest and reports the new index through
                // QuickSalesTabChanged.
                tBtn.Checked += (s, ev) =>
                {
                    int idx = (int)((System.Windows.Controls.Primitives.ToggleButton)s).Tag;
                    _activeQuickSalesTab = idx;
                    // Diğer tabları uncheck et
                    foreach (var child in pnlQuickSalesTabs.Children)
                    {
                        var btn = child as System.Windows.Controls.Primitives.ToggleButton;
                        if (btn != null && btn != s) btn.IsChecked = false;
                    }
                    QuickSalesTabChanged?.Invoke(this, idx);
                };
                // A double-click starts inline renaming and is marked handled.
                tBtn.MouseDoubleClick += (s, ev) =>
                {
                    BeginQuickSalesTabRename((System.Windows.Controls.Primitives.ToggleButton)s);
                    ev.Handled = true;
                };
                pnlQuickSalesTabs.Children.Add(tBtn);
            }
        }

        public void UpdateQuickSalesTabLabel(int index, string name)
        {
            // Finds the toggle whose Tag equals the index and sets its label. If that tab is being
            // renamed (its content is the edit TextBox), it is left alone so the edit is not
            // overwritten. An unknown index changes nothing.
            if (pnlQuickSalesTabs == null)
                return;
            foreach (UIElement ch in pnlQuickSalesTabs.Children)
            {
                var tBtn = ch as System.Windows.Controls.Primitives.ToggleButton;
                if (tBtn == null || !(tBtn.Tag is int) || (int)tBtn.Tag != index)
                    continue;
                if (tBtn.Content is System.Windows.Controls.TextBox)
                    return;
                tBtn.Content = name ?? "";
                return;
            }
        }

        /// <summary>Satış sırasında çift tıklama ile sekme başlığını inline düzenleme.
        /// Enter / focus kaybı = kaydet, Esc = iptal.</summary>
        private void BeginQuickSalesTabRename(System.Windows.Controls.Primitives.ToggleButton tBtn)
        {
            // Guards against a null button. A second double-click during editing is ignored.
            if (tBtn == null) return;
            if (tBtn.Content is System.Windows.Controls.TextBox) return; // zaten düzenleniyor

            string originalText = (tBtn.Content != null ? tBtn.Content.ToString() : "") ?? "";
            // The committed flag makes finish take effect at most once. Enter followed by a
            // LostFocus, or Escape followed by one, must not commit a second time.
            bool committed = false;

            var txtEdit = new System.Windows.Controls.TextBox
            {
                Text = originalText,
                Margin = new Thickness(0),
                Padding = new Thickness(4, 0, 4, 0),
                MinWidth = 60,
                VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
                MaxLength = 50
            };

            Action finish = () =>
            {
                if (committed) return;
                committed = true;
                // Blank input keeps the original label. If that is also blank, a default label
                // with the tab number is used: Tag 2 gives the suffix 3. Names are cut to 50
                // characters to match MaxLength.
                string raw = (txtEdit.Text ?? "").Trim();
                string finalName = string.IsNullOrWhiteSpace(raw) ? originalText : raw;
                if (string.IsNullOrWhiteSpace(finalName))
                    finalName = "Hızlı Satış " + ((tBtn.Tag is int ? (int)tBtn.Tag : 0) + 1);
                if (finalName.Length > 50)
                    finalName = finalName.Substring(0, 50);
                tBtn.Content = finalName;
                // The rename is reported only when the label actually changed and the tab has an
                // int Tag. It is posted to the dispatcher, so the host runs after the edit box has
                // been replaced. Exceptions from handlers are logged instead of propagating.
                if (!string.Equals(finalName, originalText, StringComparison.Ordinal))
                {
                    int idx = (tBtn.Tag is int ? (int)tBtn.Tag : -1);
                    if (idx >= 0)
                    {
                        // Yeni adı dispatcher üzerinden ertelenmiş olarak bildir.
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            try
                            {
                                QuickSalesTabRenamed?.Invoke(this, new Tuple<int, string>(idx, finalName));
                            }
                            catch (Exception ex)
                            {
                                try { MelsaFen.Business.Logger.Error("QuickSalesTabRenamed", ex.Message); } catch { }
                            }
                        }));
                    }
                }
            };

            txtEdit.LostFocus += (ss, efocus) =>
            {
                finish();
            };
            txtEdit.KeyDown += (ss, ekey) =>
            {
                if (ekey.Key == Key.Enter)
                {
                    ekey.Handled = true;
                    finish();
                }
                else if (ekey.Key == Key.Escape)
                {
                    ekey.Handled = true;
                    // Escape marks the edit as committed, so the LostFocus that follows does not
                    // save, and then restores the original label.
                    committed = true;
                    tBtn.Content = originalText;
                }
            };

            // The edit box replaces the button content and takes focus with its text selected, so
            // typing overwrites the old name.
            tBtn.Content = txtEdit;
            txtEdit.Focus();
            txtEdit.SelectAll();
        }

        public void SetQuickSalesVisible(bool visible)
        {
            pnlQuickSales.Visibility = visible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        public void ClearQuickSalesButtons()
        {
            // Selection, badges and the armed mode are reset before the tiles themselves are
            // removed, so no state refers to removed buttons.
            ClearQuickSalesTileVisualSelection();
            _quickSalesRemoveBadges.Clear();
            _armQuickSalesRemove = false;
            pnlQuickSalesButtons.Children.Clear();
        }

        public event EventHandler<bool> QuickSalesEditModeChanged;

        private void togEditQuickSales_Changed(object sender, RoutedEventArgs e)
        {
            // Leaving edit mode drops any Ctrl+click selection highlight; the new mode is then
            // reported.
            if (!togEditQuickSales.IsChecked.GetValueOrDefault())
                ClearQuickSalesTileVisualSelection();
            QuickSalesEditModeChanged?.Invoke(this, togEditQuickSales.IsChecked.GetValueOrDefault());
        }

        public void ClearQuickSalesRemoveSelection()
        {
            ClearQuickSalesTileVisualSelection();
            _armQuickSalesRemove = false;
            UpdateQuickSalesRemoveBadgeVisibility();
            // Grid row selection is cleared too, because btnQuickSalesRemove_Click also collects
            // barcodes from selected grid rows. If UnselectAll throws, the selected index is reset
            // instead.
            try { dgSalesGrid.UnselectAll(); }
            catch { dgSalesGrid.SelectedIndex = -1; }
        }

        private void UpdateQuickSalesRemoveBadgeVisibility()
        {
            // Applies the armed state to every registered badge at once.
            var v = _armQuickSalesRemove ? Visibility.Visible : Visibility.Collapsed;
            foreach (var kv in _quickSalesRemoveBadges)
            {
                if (kv.Value != null)
                    kv.Value.Visibility = v;
            }
        }

        private void ClearQuickSalesTileVisualSelection()
        {
            // Iterates over a copy of the set, then clears the set.
            foreach (var b in _quickSalesSelectedButtons.ToList())
                SetQuickSalesTileSelected(b, false);
            _quickSalesSelectedButtons.Clear();
        }

        private void SetQuickSalesTileSelected(System.Windows.Controls.Button btn, bool selected)
        {
            if (btn == null)
                return;
            if (selected)
            {
                // Selection shows as an orange glow: a drop shadow with zero depth spreads evenly
                // around the tile.
                btn.Effect = new DropShadowEffect
                {
                    Color = new Color { A = 255, R = 255, G = 140, B = 0 },
                    BlurRadius = 14,
                    ShadowDepth = 0,
                    Opacity = 0.95
                };
            }
            else
            {
                btn.Effect = null;
            }
        }

        private void QuickSalesButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Handles presses before Click, and tiles without a barcode are never selectable.
            // Setting Handled on this preview event keeps the button from processing the press, so
            // no Click and no sale happens while a selection is toggled.
            var btn = sender as System.Windows.Controls.Button;
            if (btn == null)
                return;
            string bc = btn.Tag as string;
            if (string.IsNullOrEmpty(bc))
                return;

            // In armed removal mode, every press toggles the tile in or out of the selection.
            if (_armQuickSalesRemove)
            {
                e.Handled = true;
                if (_quickSalesSelectedButtons.Contains(btn))
                {
                    _quickSalesSelectedButtons.Remove(btn);
                    SetQuickSalesTileSelected(btn, false);
                }
                else
                {
                    _quickSalesSelectedButtons.Add(btn);
                    SetQuickSalesTileSelected(btn, true);
                }
                return;
            }

            // Outside armed mode, toggling needs edit mode and Ctrl as the only modifier. Any
            // other press is left to become a normal Click.
            if (togEditQuickSales.IsChecked != true)
                return;
            if (Keyboard.Modifiers != ModifierKeys.Control)
                return;

            e.Handled = true;
            if (_quickSalesSelectedButtons.Contains(btn))
            {
                _quickSalesSelectedButtons.Remove(btn);
                SetQuickSalesTileSelected(btn, false);
            }
            else
            {
                _quickSalesSelectedButtons.Add(btn);
                SetQuickSalesTileSelected(btn, true);
            }
        }

        private void btnQuickSalesRemove_Click(object sender, RoutedEventArgs e)
        {
            // The barcodes to remove are the union of selected grid rows and selected tiles. They
            // are trimmed and de-duplicated ignoring case, so a product picked in both places is
            // sent once.
            var set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var item in dgSalesGrid.SelectedItems)
            {
                var g = item as SalesGridItem;
                if (g != null && !string.IsNullOrWhiteSpace(g.Barcode))
                    set.Add(g.Barcode.Trim());
            }

            foreach (var btn in _quickSalesSelectedButtons.ToList())
            {
                string bc = btn.Tag as string;
                if (!string.IsNullOrWhiteSpace(bc))
                    set.Add(bc.Trim());
            }

            // This is the two-press flow when nothing is selected. The first press arms removal
            // and shows the badges and an instruction box; a second press with still nothing
            // selected disarms and clears. Example: press, tap two tiles, press again, and the
            // event carries two barcodes.
            if (set.Count == 0)
            {
                if (_armQuickSalesRemove)
                {
                    _armQuickSalesRemove = false;
                    ClearQuickSalesTileVisualSelection();
                    UpdateQuickSalesRemoveBadgeVisibility();
                    return;
                }
                _armQuickSalesRemove = true;
                UpdateQuickSalesRemoveBadgeVisibility();
                MessageBox.Show(
                    TranslateHelper.checkAndTranslate("Kaldırmak istediğiniz hızlı satış kutularına tek tek tıklayın. Bitince Kaldır'a tekrar basın. Vazgeçmek için seçim yapmadan Kaldır'a tekrar basın."),
                    TranslateHelper.checkAndTranslate("Bilgi"), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // With a non-empty set, the mode is disarmed and the barcodes are handed to the host.
            // The tile highlight is not cleared here.
            _armQuickSalesRemove = false;
            UpdateQuickSalesRemoveBadgeVisibility();

            QuickSalesRemoveBarcodesRequested?.Invoke(this, new QuickSalesBarcodesEventArgs(set.ToList()));
        }

        public void AddQuickSalesButton(string text, string barcode, string imagePath, int tabIndex, Action<string, bool> onClick)
        {
            // Each tile is a 110×85 button whose Tag holds the barcode, which is how selection and
            // removal identify it.
            var btn = new System.Windows.Controls.Button
            {
                Width = 110,
                Height = 85,
                Margin = new Thickness(3),
                Cursor = System.Windows.Input.Cursors.Hand,
                Tag = barcode
            };

            BitmapImage bmp = null;
            // An image is loaded only when the path exists. OnLoad caching reads the file during
            // EndInit, and any load failure falls back to a text-only tile.
            if (!string.IsNullOrEmpty(imagePath) && File.Exists(imagePath))
            {
                try
                {
                    bmp = new BitmapImage();
                    bmp.BeginInit();
                    bmp.CacheOption = BitmapCacheOption.OnLoad;
                    bmp.UriSource = new Uri(imagePath);
                    bmp.EndInit();
                }
                catch { bmp = null; }
            }

            // Metin TextBlock olarak oluştur — hem resimli hem resimsiz tema için
            var txtBlock = new System.Windows.Controls.TextBlock
            {
                Text = text,
                TextWrapping = System.Windows.TextWrapping.Wrap,
                TextAlignment = System.Windows.TextAlignment.Center,
                FontSize = 11,
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.White,
                VerticalAlignment = System.Windows.VerticalAlignment.Bottom,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                Margin = new Thickness(2, 0, 2, 4)
            };

            UIElement buttonContent;
            // With an image, the picture fills the tile and the white label sits on a dark
            // translucent strip at the bottom. Without one, the label uses the theme text colour,
            // centred on the surface colour.
            if (bmp != null)
            {
                var grid = new System.Windows.Controls.Grid();

                var image = new System.Windows.Controls.Image
                {
                    Source = bmp,
                    Stretch = Stretch.UniformToFill,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center
                };
                grid.Children.Add(image);

                // Yarı şeffaf siyah overlay + alt ortaya metin
                var overlay = new System.Windows.Controls.Border
                {
                    Background = new SolidColorBrush(Color.FromArgb(210, 0, 0, 0)),
                    VerticalAlignment = System.Windows.VerticalAlignment.Bottom,
                    CornerRadius = new CornerRadius(0, 0, 6, 6),
                    Padding = new Thickness(2, 2, 2, 2)
                };
                overlay.Child = txtBlock;
                grid.Children.Add(overlay);
                buttonContent = grid;
            }
            else
            {
                var stack = new StackPanel
                {
                    VerticalAlignment = System.Windows.VerticalAlignment.Center,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center
                };
                txtBlock.Foreground = (Brush)FindResource("TextPrimaryBrush");
                txtBlock.FontWeight = FontWeights.SemiBold;
                stack.Children.Add(txtBlock);
                buttonContent = stack;
            }

            // Kaldır rozeti: sağ üst köşe
            if (!string.IsNullOrEmpty(barcode))
            {
                // Tiles with a barcode get a remove badge in the top-right corner, layered over
                // the content in a Grid and registered in _quickSalesRemoveBadges. Its starting
                // visibility follows the current armed state, so a tile added while armed shows
                // the badge at once.
                var wrapGrid = new System.Windows.Controls.Grid();
                wrapGrid.Children.Add(buttonContent);
                var badge = new System.Windows.Controls.Border
                {
                    Visibility = _armQuickSalesRemove ? Visibility.Visible : Visibility.Collapsed,
                    Background = new SolidColorBrush(Color.FromArgb(0xE6, 0xB4, 0x37, 0x37)), // #B43737
                    CornerRadius = new CornerRadius(4),
                    Padding = new Thickness(5, 2, 5, 2),
                    Margin = new Thickness(4, 3, 4, 0),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    Child = new System.Windows.Controls.TextBlock
                    {
                        Text = TranslateHelper.checkAndTranslate("Kaldır"),
                        FontSize = 9,
                        FontWeight = FontWeights.Bold,
                        Foreground = Brushes.White
                    }
                };
                wrapGrid.Children.Add(badge);
                _quickSalesRemoveBadges[btn] = badge;
                btn.Content = wrapGrid;
            }
            else
            {
                btn.Content = buttonContent;
            }

            // A custom template replaces the default button look: a rounded Border around a
            // stretched ContentPresenter, with opacity dropping to 0.85 on hover. The Border's
            // background is bound to the button's own Background, which is set below to
            // transparent for image tiles and to the surface brush otherwise.
            var template = new ControlTemplate(typeof(System.Windows.Controls.Button));
            var borderFactory = new FrameworkElementFactory(typeof(System.Windows.Controls.Border));
            borderFactory.SetValue(System.Windows.Controls.Border.BackgroundProperty,
                (Brush)(bmp != null ? Brushes.Transparent : (Brush)FindResource("SurfaceBgBrush")));
            borderFactory.SetValue(System.Windows.Controls.Border.CornerRadiusProperty, new CornerRadius(8));
            borderFactory.SetValue(System.Windows.Controls.Border.PaddingProperty, new Thickness(0));
            borderFactory.SetValue(System.Windows.Controls.Border.BorderThicknessProperty, new Thickness(1));
            borderFactory.SetValue(System.Windows.Controls.Border.BorderBrushProperty, (Brush)FindResource("Surface1Brush"));
            borderFactory.SetBinding(System.Windows.Controls.Border.BackgroundProperty,
                new System.Windows.Data.Binding("Background") { RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.TemplatedParent) });
            var contentPresenterFactory = new FrameworkElementFactory(typeof(System.Windows.Controls.ContentPresenter));
            contentPresenterFactory.SetValue(System.Windows.FrameworkElement.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Stretch);
            contentPresenterFactory.SetValue(System.Windows.FrameworkElement.VerticalAlignmentProperty, System.Windows.VerticalAlignment.Stretch);
            borderFactory.AppendChild(contentPresenterFactory);
            template.VisualTree = borderFactory;
            var trigger = new Trigger { Property = System.Windows.UIElement.IsMouseOverProperty, Value = true };
            trigger.Setters.Add(new Setter(System.Windows.UIElement.OpacityProperty, 0.85));
            template.Triggers.Add(trigger);

            // ClipToBounds keeps the stretched image inside the tile.
            btn.ClipToBounds = true;
            if (bmp != null)
            {
                btn.Background = Brushes.Transparent;
            }
            else
            {
                btn.Background = (Brush)FindResource("SurfaceBgBrush");
            }

            btn.Template = template;
            btn.PreviewMouseLeftButtonDown += QuickSalesButton_PreviewMouseLeftButtonDown;
            // While armed, clicks on barcode tiles do nothing, since the preview handler is
            // toggling selection. Otherwise the host receives the barcode and whether edit mode is
            // on.
            btn.Click += (s, ev) =>
            {
                if (_armQuickSalesRemove && !string.IsNullOrEmpty(barcode))
                    return;
                onClick?.Invoke(barcode, togEditQuickSales.IsChecked == true);
            };

            // Sağ tık context menu (sadece resim düzenleme)
            if (!string.IsNullOrEmpty(barcode))
            {
                // Only tiles with a barcode get a context menu. Choosing a file in the dialog
                // raises QuickSalesImageChanged with the barcode and the file path; clearing
                // raises it with an empty path.
                var ctx = new System.Windows.Controls.ContextMenu();
                var miImage = new System.Windows.Controls.MenuItem { Header = "🖼️ Resim Seç / Değiştir" };
                miImage.Click += (s, ev) =>
                {
                    var dlg = new Microsoft.Win32.OpenFileDialog { Filter = "Resim |*.png;*.jpg;*.jpeg;*.bmp" };
                    if (dlg.ShowDialog() == true)
                        QuickSalesImageChanged?.Invoke(this, new Tuple<string, string>(barcode, dlg.FileName));
                };
                var miImgClear = new System.Windows.Controls.MenuItem { Header = "🗑️ Resmi Kaldır" };
                miImgClear.Click += (s, ev) => QuickSalesImageChanged?.Invoke(this, new Tuple<string, string>(barcode, ""));
                ctx.Items.Add(miImage);
                ctx.Items.Add(miImgClear);
                btn.ContextMenu = ctx;
            }

            pnlQuickSalesButtons.Children.Add(btn);
        }

        public void AddScalePort(string portName)
        {
            cmbScalePort.Items.Add(portName);
        }

        public int ScalePortIndex
        {
            get { return cmbScalePort.SelectedIndex; }
            set { cmbScalePort.SelectedIndex = value; }
        }

        public string ScalePortText
        {
            // Returns an empty string when no port is selected.
            get { return cmbScalePort.SelectedItem?.ToString() ?? ""; }
        }

        public void SetKdvColumnVisible(bool visible)
        {
            colKdv.Visibility = visible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            MinimizeRequested?.Invoke(this, EventArgs.Empty);
        }

        private void btnYouTube_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The button is refreshed after toggling so its opacity and tooltip match the new
                // open state. Failures are ignored.
                global::MelsaFen.Component.GeneralPages.WpfYouTubePlayerWindow.Toggle();
                RefreshYouTubeButtonState();
            }
            catch { }
        }

        public void RefreshYouTubeButtonState()
        {
            try
            {
                if (btnYouTube == null)
                    return;
                // The button is hidden entirely when the feature is off. When shown, full opacity
                // means the player is open and 0.75 means it is closed.
                bool featureOn = global::MelsaFen.Component.GeneralPages.WpfYouTubePlayerWindow.IsFeatureEnabled();
                btnYouTube.Visibility = featureOn ? Visibility.Visible : Visibility.Collapsed;
                bool open = global::MelsaFen.Component.GeneralPages.WpfYouTubePlayerWindow.IsOpen;
                btnYouTube.Opacity = open ? 1.0 : 0.75;
                btnYouTube.ToolTip = open
                    ? "YouTube kapat"
                    : "YouTube aç";
            }
            catch { }
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            HelpClicked?.Invoke(this, EventArgs.Empty);
        }

        private void btnKeyboard_Click(object sender, RoutedEventArgs e)
        {
            KeyboardClicked?.Invoke(this, EventArgs.Empty);
        }

        private void btnCurrency_Click(object sender, RoutedEventArgs e)
        {
            CurrencyClicked?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Toplam metnindeki ('518,56 ₺') TL değerini double'a çevirir.</summary>
        private static double ParseTryAmount(string raw)
        {
            // Blank text gives 0. The lira sign and the TL suffix are removed, then the Turkish
            // number format is tried before the invariant one. Example: "518,56 ₺" becomes
            // "518,56", which tr-TR reads as 518.56. Unparsable text also gives 0.
            if (string.IsNullOrWhiteSpace(raw))
                return 0.0;
            string cleaned = raw.Replace("₺", "").Replace("TL", "").Trim();
            double v;
            if (double.TryParse(cleaned, System.Globalization.NumberStyles.Number,
                    System.Globalization.CultureInfo.GetCultureInfo("tr-TR"), out v))
                return v;
            if (double.TryParse(cleaned, System.Globalization.NumberStyles.Number,
                    System.Globalization.CultureInfo.InvariantCulture, out v))
                return v;
            return 0.0;
        }

        /// <summary>Arka planda ExchangeRateHelper.EnsureFreshAsync → TL ödemesi ≈ USD/EUR satırı.</summary>
        private void UpdateFxEquivalents(double netTry)
        {
            try
            {
                // Builds the foreign-currency hint from cached USD and EUR rates; a rate counts
                // only when it is positive.
                if (lblFxEquivalents == null)
                    return;
                var trCult = System.Globalization.CultureInfo.GetCultureInfo("tr-TR");
                double usdRate, eurRate;
                bool gotUsd = global::MelsaFen.utils.Restaurant.ExchangeRateHelper.TryGet("USD", out usdRate) && usdRate > 0;
                bool gotEur = global::MelsaFen.utils.Restaurant.ExchangeRateHelper.TryGet("EUR", out eurRate) && eurRate > 0;
                // Without any rate, the text shows the failure message if a refresh was already
                // started, and the loading message otherwise.
                if (gotUsd || gotEur)
                {
                    // Example: a total of 640 with a USD rate of 32 and no EUR rate gives "≈
                    // $20,00  (1$=₺32,00)", with Turkish separators.
                    string line = "";
                    if (gotUsd)
                        line += "≈ $" + (netTry / usdRate).ToString("N2", trCult);
                    if (gotUsd && gotEur)
                        line += "  ·  ";
                    if (gotEur)
                        line += "≈ €" + (netTry / eurRate).ToString("N2", trCult);
                    if (gotUsd)
                        line += "  (1$=₺" + usdRate.ToString("N2", trCult) + ")";
                    lblFxEquivalents.Text = line;
                }
                else if (_fxLoadStarted)
                {
                    lblFxEquivalents.Text = "Döviz kurları alınamadı — tıklayıp deneyin";
                }
                else
                {
                    lblFxEquivalents.Text = "Döviz kurları yükleniyor…";
                }

                // The background refresh starts at most once per view instance. When it completes,
                // the line is recomputed on the UI thread from the current total. If the refresh
                // failed and no USD or EUR rate is available, the failure text is set; exceptions
                // are logged.
                if (!_fxLoadStarted)
                {
                    _fxLoadStarted = true;
                    System.Threading.Tasks.Task.Run(async () =>
                    {
                        try
                        {
                            bool ok = await global::MelsaFen.utils.Restaurant.ExchangeRateHelper
                                .EnsureFreshAsync(false)
                                .ConfigureAwait(false);
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                try { UpdateFxEquivalents(ParseTryAmount(TotalAmountText)); } catch { }
                                if (!ok && lblFxEquivalents != null)
                                {
                                    double u, e;
                                    bool anyNow = global::MelsaFen.utils.Restaurant.ExchangeRateHelper.TryGet("USD", out u) ||
                                                  global::MelsaFen.utils.Restaurant.ExchangeRateHelper.TryGet("EUR", out e);
                                    if (!anyNow)
                                        lblFxEquivalents.Text = "Döviz kurları alınamadı — tıklayıp deneyin";
                                }
                            }));
                        }
                        catch (Exception ex)
                        {
                            MelsaFen.Business.Logger.Error("WpfSalesView.UpdateFxEquivalents.Bg", ex.Message);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                MelsaFen.Business.Logger.Error("WpfSalesView.UpdateFxEquivalents", ex.Message);
            }
        }

        /// <summary>Döviz hesaplayıcı: küçük bir modal açar, TL karşılığını nakit alınan tutara yazar.</summary>
        private void btnFxConverter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The converter needs a positive basket total. A zero or unparsable total only
                // shows a notice.
                double saleTry = ParseTryAmount(TotalAmountText);
                if (saleTry <= 0)
                {
                    MelsaFen.utils.ThemedMessageBox.Show(
                        Window.GetWindow(this),
                        "Sepet toplamı sıfır. Önce ürün ekleyin.",
                        "Döviz",
                        MessageBoxButton.OK,
                        MessageBoxImage.Asterisk,
                        true);
                    return;
                }

                var dlg = new MelsaFen.Component.RestaurantPages.WpfCurrencyDialog(saleTry)
                {
                    Owner = Window.GetWindow(this)
                };
                if (dlg.ShowDialog() != true)
                    return;

                // A paid amount of zero or less from the dialog is ignored.
                double paidTry = dlg.ResultTryAmount;
                if (paidTry <= 0)
                    return;

                // SetActivePaymentType suppresses the toggle handlers, so cash is reported to the
                // host explicitly right after it.
                SetActivePaymentType(0);
                PaymentTypeChanged?.Invoke(this, 0);

                var trCult = System.Globalization.CultureInfo.GetCultureInfo("tr-TR");
                // The lira amount is written with two decimals in Turkish format: 1234.5 becomes
                // "1234,50". The received-money TextChanged then notifies the host.
                ReceivedMoneyText = paidTry.ToString("0.00", trCult);

                // The rate is looked up again only for the summary text shown to the user.
                double rate = 0.0;
                MelsaFen.utils.Restaurant.ExchangeRateHelper.TryGet(dlg.ResultCurrency, out rate);

                MelsaFen.utils.ThemedMessageBox.Show(
                    Window.GetWindow(this),
                    string.Format(trCult,
                        "Döviz ile ödeme hesaplandı:\n\n" +
                        "• Verilen: {0:N2} {1}\n" +
                        "• Kur: 1 {1} = ₺{2:N4}\n" +
                        "• TL karşılığı: ₺{3:N2}\n\n" +
                        "Alınan tutar nakit olarak dolduruldu. Satışı tamamlayabilirsiniz.",
                        dlg.ResultForeignAmount, dlg.ResultCurrency, rate, paidTry),
                    "Döviz",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information,
                    true);

                try
                {
                    txtReceivedMoney.Focus();
                    txtReceivedMoney.SelectAll();
                }
                catch { }
            }
            catch (Exception ex)
            {
                // Any failure is logged and shown to the user with its message.
                MelsaFen.Business.Logger.Error("WpfSalesView.btnFxConverter_Click", ex.Message);
                MelsaFen.utils.ThemedMessageBox.Show(
                    Window.GetWindow(this),
                    "Döviz hesaplayıcı açılamadı.\n\n" + ex.Message,
                    "Uyarı",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning,
                    true);
            }
        }

        private bool _fxLoadStarted;

        public void RefreshCashDrawerButtonVisibility()
        {
            try
            {
                if (btnOpenCashDrawer == null) return;
                // The button is shown only while the cash-drawer feature is enabled.
                btnOpenCashDrawer.Visibility = CashDrawerHelper.IsEnabled()
                    ? System.Windows.Visibility.Visible
                    : System.Windows.Visibility.Collapsed;
            }
            catch { }
        }

        private void btnOpenCashDrawer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // When the drawer setting is off, a notice is shown instead of sending a command.
                // A false result from TryOpen shows a warning; exceptions are only logged.
                if (!CashDrawerHelper.IsEnabled())
                {
                    MelsaFen.utils.ThemedMessageBox.Show(
                        Window.GetWindow(this),
                        "Para çekmecesi ayarı kapalı.\nAyarlar → Yazıcı / Terazi’den açabilirsiniz.",
                        "Para çekmecesi",
                        MessageBoxButton.OK, MessageBoxImage.Information, true);
                    return;
                }
                bool ok = CashDrawerHelper.TryOpen(true);
                if (!ok)
                {
                    MelsaFen.utils.ThemedMessageBox.Show(
                        Window.GetWindow(this),
                        "Çekmece komutu gönderilemedi.\nYazıcı seçili ve açık mı?",
                        "Para çekmecesi",
                        MessageBoxButton.OK, MessageBoxImage.Warning, true);
                }
            }
            catch (Exception ex) { MelsaFen.Business.Logger.Error("WpfSalesView.btnOpenCashDrawer", ex.Message); }
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            SearchClicked?.Invoke(this, EventArgs.Empty);
        }

        private void btnClearCart_Click(object sender, RoutedEventArgs e)
        {
            ClearCartClicked?.Invoke(this, EventArgs.Empty);
        }

        private void btnRemoveProduct_Click(object sender, RoutedEventArgs e)
        {
            RemoveProductClicked?.Invoke(this, EventArgs.Empty);
        }

        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            SubmitClicked?.Invoke(this, EventArgs.Empty);
        }

        private void btnPackage_Click(object sender, RoutedEventArgs e)
        {
            PackageClicked?.Invoke(this, EventArgs.Empty);
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            PrintClicked?.Invoke(this, EventArgs.Empty);
        }

        private void btnReturn_Click(object sender, RoutedEventArgs e)
        {
            ReturnClicked?.Invoke(this, EventArgs.Empty);
        }

        private void btnDiscount_Click(object sender, RoutedEventArgs e)
        {
            DiscountClicked?.Invoke(this, EventArgs.Empty);
        }

        private void btnSeePrice_Click(object sender, RoutedEventArgs e)
        {
            SeePriceClicked?.Invoke(this, EventArgs.Empty);
        }

        private void btnMisc_Click(object sender, RoutedEventArgs e)
        {
            MiscClicked?.Invoke(this, EventArgs.Empty);
        }

        private void btnAddSalesTab_Click(object sender, RoutedEventArgs e)
        {
            AddSalesTabClicked?.Invoke(this, EventArgs.Empty);
        }

        private void btnToggleQuickSales_Click(object sender, RoutedEventArgs e)
        {
            ToggleQuickSalesClicked?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Ödeme türünü (0 = Nakit, 1 = Kart, vb.) event tetiklemeden UI'ye uygular.</summary>
        public void SetActivePaymentType(int type)
        {
            // Codes are 0 cash, 1 card, 2 credit, 3 partial, 4 togFood and 8 togOkcPay. Every
            // toggle is set so that only the matching one is checked, and an unknown code leaves
            // all unchecked. The suppression flag, reset in finally, stops PaymentType_Changed
            // from reacting or raising events.
            if (togCash == null || togCard == null || togFood == null || togCredit == null || togPartial == null)
                return;
            _suppressPaymentEvents = true;
            try
            {
                togCash.IsChecked = (type == 0);
                togCard.IsChecked = (type == 1);
                togFood.IsChecked = (type == 4);
                togCredit.IsChecked = (type == 2);
                togPartial.IsChecked = (type == 3);
                if (togOkcPay != null)
                    togOkcPay.IsChecked = (type == 8);
            }
            finally { _suppressPaymentEvents = false; }
        }

        /// <summary>Token kablosuz modunda ödenmemiş (bulut) satış seçili mi.</summary>
        public bool IsTokenWirelessUnpaidSelected
        {
            get { return togOkcPay != null && togOkcPay.IsChecked == true; }
        }

        /// <summary>ÖKC'ye giden fiş notu (metin alanı).</summary>
        public string GetTokenWirelessNote()
        {
            return (txtTokenNote?.Text ?? "").Trim();
        }

        /// <summary>Seçili belge türü kodu; 0 = belge türü gönderilmez.</summary>
        public int GetTokenWirelessDocumentType()
        {
            // Maps the combo index to a document type code: 1 gives 9007, 2 gives 9006 and 3 gives
            // 9008. Index 0, no selection, or a missing combo all give 0.
            switch (cmbTokenDocType?.SelectedIndex ?? 0)
            {
                case 1: return 9007;
                case 2: return 9006;
                case 3: return 9008;
                default: return 0;
            }
        }

        /// <summary>Kablosuz bulut modunda paneli gösterir; değilse ÖKC ödeme seçimini kaldırır.</summary>
        public void RefreshTokenWirelessPanel()
        {
            bool wireless = false;
            // An error while reading the mode counts as not wireless.
            try { wireless = TokenIntegrationHelper.IsWirelessCloudMode(); } catch { wireless = false; }
            if (pnlTokenWireless != null)
                pnlTokenWireless.Visibility = wireless ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            // Outside wireless mode, the device-payment toggle is unchecked without raising
            // events, so a hidden option cannot stay selected.
            if (!wireless && togOkcPay != null)
            {
                _suppressPaymentEvents = true;
                try { togOkcPay.IsChecked = false; }
                finally { _suppressPaymentEvents = false; }
            }
        }

        private void PaymentType_Changed(object sender, RoutedEventArgs e)
        {
            // Changes made while suppressed are ignored, as are changes arriving before all the
            // payment toggles exist.
            if (_suppressPaymentEvents)
                return;
            var tog = sender as System.Windows.Controls.Primitives.ToggleButton;
            if (tog == null)
                return;
            if (togCash == null || togCard == null || togFood == null || togCredit == null || togPartial == null)
                return;

            // An uncheck is undone when it would leave no payment type selected, so clicking the
            // active toggle keeps it on. When another toggle is already checked, the uncheck finds
            // one still checked and returns.
            if (tog.IsChecked == false)
            {
                bool anyChecked = togCash.IsChecked == true || togCard.IsChecked == true || togFood.IsChecked == true
                    || togCredit.IsChecked == true || togPartial.IsChecked == true
                    || (togOkcPay != null && togOkcPay.IsChecked == true);
                if (!anyChecked)
                    tog.IsChecked = true;
                return;
            }

            // Checking a toggle clears the others and raises its code: cash 0, card 1, togFood 4,
            // credit 2, partial 3, togOkcPay 8. Any uncheck this causes that reaches this handler
            // finds a toggle still checked and returns, so no extra event follows.
            if (tog == togCash)
            {
                togCard.IsChecked = false;
                togFood.IsChecked = false;
                togCredit.IsChecked = false;
                togPartial.IsChecked = false;
                if (togOkcPay != null)
                    togOkcPay.IsChecked = false;
                PaymentTypeChanged?.Invoke(this, 0);
            }
            else if (tog == togCard)
            {
                togCash.IsChecked = false;
                togFood.IsChecked = false;
                togCredit.IsChecked = false;
                togPartial.IsChecked = false;
                if (togOkcPay != null)
                    togOkcPay.IsChecked = false;
                PaymentTypeChanged?.Invoke(this, 1);
            }
            else if (tog == togFood)
            {
                togCash.IsChecked = false;
                togCard.IsChecked = false;
                togCredit.IsChecked = false;
                togPartial.IsChecked = false;
                if (togOkcPay != null)
                    togOkcPay.IsChecked = false;
                PaymentTypeChanged?.Invoke(this, 4);
            }
            else if (tog == togCredit)
            {
                togCash.IsChecked = false;
                togCard.IsChecked = false;
                togFood.IsChecked = false;
                togPartial.IsChecked = false;
                if (togOkcPay != null)
                    togOkcPay.IsChecked = false;
                PaymentTypeChanged?.Invoke(this, 2);
            }
            else if (tog == togPartial)
            {
                togCash.IsChecked = false;
                togCard.IsChecked = false;
                togFood.IsChecked = false;
                togCredit.IsChecked = false;
                if (togOkcPay != null)
                    togOkcPay.IsChecked = false;
                PaymentTypeChanged?.Invoke(this, 3);
            }
            else if (tog == togOkcPay)
            {
                togCash.IsChecked = false;
                togCard.IsChecked = false;
                togFood.IsChecked = false;
                togCredit.IsChecked = false;
                togPartial.IsChecked = false;
                PaymentTypeChanged?.Invoke(this, 8);
            }
        }

        private bool _suppressPaymentEvents;
        /// <summary>
        /// This is the scanner-detection state. _barcodeAutoSubmitTimer debounces text changes,
        /// _scannerLikeInput records whether recent characters came fast, and _lastBarcodeCharTime
        /// is the UTC time of the previous change.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _barcodeAutoSubmitTimer;
        private bool _scannerLikeInput;
        private DateTime _lastBarcodeCharTime = DateTime.MinValue;
        /// <summary>
        /// _amountIdleTimer moves focus back to the barcode box once the amount has been left idle.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _amountIdleTimer;
        private const int MaxAmountDigits = 5;

        private void txtBarcode_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            BarcodeTextChanged?.Invoke(this, EventArgs.Empty);

            // Her değişiklikte otomatik gönderim zamanlayıcısını yeniden kur; alan boşalınca durumu sıfırla.
            if (string.IsNullOrEmpty(txtBarcode.Text))
            {
                _barcodeAutoSubmitTimer?.Stop();
                _scannerLikeInput = false;
                _lastBarcodeCharTime = DateTime.MinValue;
                return;
            }

            // Tuş aralığına bakarak okuyucu girişini elle yazımdan ayır.
            DateTime now = DateTime.UtcNow;
            // Changes less than 50 ms apart mark the input as scanner-like, gaps over 250 ms mark
            // it as manual, and gaps in between keep the previous verdict. The first character
            // after a reset only records its time. Example: a code arriving at about 10 ms per
            // character is scanner-like; typing at 300 ms per key is not.
            if (_lastBarcodeCharTime != DateTime.MinValue)
            {
                double msSincePrev = (now - _lastBarcodeCharTime).TotalMilliseconds;
                if (msSincePrev < 50)
                    _scannerLikeInput = true;
                else if (msSincePrev > 250)
                    _scannerLikeInput = false;
            }
            _lastBarcodeCharTime = now;

            // The 120 ms timer is created once and restarted on every change, so it fires only
            // after the input pauses.
            if (_barcodeAutoSubmitTimer == null)
            {
                _barcodeAutoSubmitTimer = new System.Windows.Threading.DispatcherTimer
                {
                    Interval = TimeSpan.FromMilliseconds(120)
                };
                _barcodeAutoSubmitTimer.Tick += BarcodeAutoSubmitTimer_Tick;
            }
            _barcodeAutoSubmitTimer.Stop();
            _barcodeAutoSubmitTimer.Start();
        }

        private void BarcodeAutoSubmitTimer_Tick(object sender, EventArgs e)
        {
            _barcodeAutoSubmitTimer.Stop();
            // On the pause, scanner-like input of at least six characters after trimming is
            // submitted as if Enter were pressed. The flag is cleared first so a later pause
            // cannot submit the same burst again. Manual or shorter input waits for Enter.
            if (!_scannerLikeInput)
                return; // Kullanıcı klavyeden manuel yazıyor — Enter'a kadar bekle

            _scannerLikeInput = false;
            string bc = (txtBarcode.Text ?? "").Trim();
            if (bc.Length < 6)
                return; // Kısa giriş — tarama değil

            BarcodeKeyDown?.Invoke(this, new System.Windows.Forms.KeyEventArgs(System.Windows.Forms.Keys.Return));
        }

        private void txtAmount_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Each change is reported, then a 350 ms idle check is scheduled. The timer starts
            // only when the box has an actual value and keyboard focus, and every change restarts
            // it.
            AmountTextChanged?.Invoke(this, EventArgs.Empty);
            if (_amountIdleTimer == null)
            {
                _amountIdleTimer = new System.Windows.Threading.DispatcherTimer
                {
                    Interval = TimeSpan.FromMilliseconds(350)
                };
                _amountIdleTimer.Tick += AmountIdleTimer_Tick;
            }
            _amountIdleTimer.Stop();
            if (string.IsNullOrEmpty(MelsaFen.Component.GeneralPages.WpfWatermark.GetActualText(txtAmount)))
                return;
            if (System.Windows.Input.Keyboard.FocusedElement != txtAmount)
                return;
            _amountIdleTimer.Start();
        }

        private void AmountIdleTimer_Tick(object sender, EventArgs e)
        {
            // When the amount has sat unchanged with focus for the interval, focus moves to the
            // barcode box with the caret at the end, ready for the next scan. Losing focus or the
            // value in the meantime cancels the move.
            _amountIdleTimer.Stop();
            if (System.Windows.Input.Keyboard.FocusedElement != txtAmount)
                return;
            if (string.IsNullOrEmpty(MelsaFen.Component.GeneralPages.WpfWatermark.GetActualText(txtAmount)))
                return;
            txtBarcode.Focus();
            System.Windows.Input.Keyboard.Focus(txtBarcode);
            try
            {
                txtBarcode.CaretIndex = (txtBarcode.Text?.Length ?? 0);
            }
            catch { }
        }

        private void txtReceivedMoney_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            ReceivedMoneyTextChanged?.Invoke(this, EventArgs.Empty);
        }

        private void txtBarcode_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter in the barcode box submits once and cancels any pending auto-submit. A scanner
            // that sends its own Enter therefore does not also trigger a submission from the
            // timer.
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                // Manuel Enter — auto-submit timer'ı durdur, tek submission yap
                try { _barcodeAutoSubmitTimer?.Stop(); _scannerLikeInput = false; } catch { }
                BarcodeKeyDown?.Invoke(this, new System.Windows.Forms.KeyEventArgs(System.Windows.Forms.Keys.Return));
            }
        }

        private void txtBarcode_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }

        private void txtAmount_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Navigation keys, Tab, Backspace and Delete pass through. Enter is consumed: it stops
            // the idle timer and, when an amount is present, sends focus to the barcode box.
            if (e.Key == Key.Tab || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Home || e.Key == Key.End)
                return;
            if (e.Key == Key.Back || e.Key == Key.Delete)
                return;
            if (e.Key == Key.Return || e.Key == Key.Return)
            {
                e.Handled = true;
                _amountIdleTimer?.Stop();
                if (!string.IsNullOrEmpty(MelsaFen.Component.GeneralPages.WpfWatermark.GetActualText(txtAmount)))
                {
                    txtBarcode.Focus();
                    System.Windows.Input.Keyboard.Focus(txtBarcode);
                    try { txtBarcode.CaretIndex = (txtBarcode.Text?.Length ?? 0); } catch { }
                }
                return;
            }
            // Top-row and numpad digits are allowed until the value has five characters; every
            // other key is blocked. Example: with "12345" in the box, another digit is swallowed.
            if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
            {
                if (MelsaFen.Component.GeneralPages.WpfWatermark.GetActualText(txtAmount).Length >= 5)
                    e.Handled = true;
                return;
            }
            e.Handled = true;
        }

        private void txtAmount_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // A second check on typed text: any non-digit character is rejected, and so is any
            // input once five digits are present.
            if (string.IsNullOrEmpty(e.Text))
                return;
            foreach (var ch in e.Text)
            {
                if (!char.IsDigit(ch))
                {
                    e.Handled = true;
                    return;
                }
            }
            if (MelsaFen.Component.GeneralPages.WpfWatermark.GetActualText(txtAmount).Length >= 5)
                e.Handled = true;
        }

        private void NumpadDigit_Click(object sender, RoutedEventArgs e)
        {
            // On-screen digit buttons append their single-digit Content to the actual amount, up
            // to five digits, then focus the box with the caret at the end. Buttons whose content
            // is not exactly one digit are ignored.
            string digit = (sender as System.Windows.Controls.Button)?.Content?.ToString();
            if (string.IsNullOrEmpty(digit) || digit.Length != 1 || !char.IsDigit(digit[0]))
                return;
            string cur = MelsaFen.Component.GeneralPages.WpfWatermark.GetActualText(txtAmount);
            if (cur.Length >= 5)
                return;
            MelsaFen.Component.GeneralPages.WpfWatermark.SetBoundValue(txtAmount, cur + digit);
            txtAmount.Focus();
            try
            {
                txtAmount.CaretIndex = txtAmount.Text.Length;
            }
            catch { }
        }

        private static bool TryParseQuantityText(string text, out double value)
        {
            // Tries the Turkish format first, then the invariant culture after turning commas into
            // dots. Blank text fails with a value of 0. Example: "1,5" reads as 1.5.
            value = 0;
            if (string.IsNullOrWhiteSpace(text))
                return false;
            string t = text.Trim();
            if (double.TryParse(t, System.Globalization.NumberStyles.Number,
                    System.Globalization.CultureInfo.GetCultureInfo("tr-TR"), out value))
                return true;
            if (double.TryParse(t.Replace(',', '.'), System.Globalization.NumberStyles.Number,
                    System.Globalization.CultureInfo.InvariantCulture, out value))
                return true;
            return false;
        }

        private static string FormatQuantityForAmountBox(double v)
        {
            // NaN and infinity give an empty string.
            if (double.IsNaN(v) || double.IsInfinity(v))
                return "";
            if (Math.Abs(v - Math.Round(v, 3)) < 0.0001)
                return Math.Round(v, 0).ToString("0", System.Globalization.CultureInfo.InvariantCulture);
            return v.ToString("0.###", System.Globalization.CultureInfo.GetCultureInfo("tr-TR"));
        }

        private void txtReceivedMoney_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }

        private void cmbSalesPrice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A negative index, meaning no selection, is not reported.
            if (cmbSalesPrice.SelectedIndex >= 0)
                SalesPriceChanged?.Invoke(this, cmbSalesPrice.SelectedIndex);
        }

        private void cmbScalePort_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Only real selections are reported; a cleared selection gives -1 and raises nothing.
            if (cmbScalePort.SelectedIndex >= 0)
                ScalePortChanged?.Invoke(this, cmbScalePort.SelectedIndex);
        }

        private void btnScaleSettings_Click(object sender, RoutedEventArgs e)
        {
            ScaleSettingsRequested?.Invoke(this, EventArgs.Empty);
        }

        private void dgSalesGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicks that start inside a Button, such as the row +/− buttons, are found by
            // walking up the visual tree and swallowed. Only double-clicks elsewhere on the grid
            // are reported.
            var dep = e.OriginalSource as System.Windows.DependencyObject;
            if (dep != null)
            {
                var parent = dep;
                while (parent != null)
                {
                    if (parent is System.Windows.Controls.Button)
                    { e.Handled = true; return; }
                    parent = System.Windows.Media.VisualTreeHelper.GetParent(parent);
                }
            }
            GridDoubleClicked?.Invoke(this, EventArgs.Empty);
        }

        private void dgSalesGrid_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Every selection change is reported as GridClicked, including one made in code by
            // RefreshGridItems or ClearQuickSalesRemoveSelection.
            GridClicked?.Invoke(this, EventArgs.Empty);
        }
    }
}
