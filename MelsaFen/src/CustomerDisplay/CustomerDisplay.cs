/*
 * Shows a customer-facing window on a second monitor that mirrors the current cart and the
 * progress of a payment. CustomerDisplayConfig reads and writes the display settings through
 * DBOperations, applying defaults and clamping values. CustomerDisplayService is a singleton that
 * turns a Cart into a snapshot of preformatted strings on the calling thread and keeps the latest
 * one. It then hands all window work to the UI thread through QueueOnUi. The window is created
 * lazily by EnsureRunningCore, only while the feature is enabled and a non-primary screen exists,
 * and the service forgets it when it closes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using DrawingScreen = System.Windows.Forms.Screen;
using DrawingRectangle = System.Drawing.Rectangle;
using MelsaFen.Business;
using MelsaFen.Data.utils;
using MelsaFen.Props;
using MelsaFen.utils;
using MelsaFen.utils.Restaurant;
namespace MelsaFen.CustomerDisplay
{
    /// <summary>
    /// Each getter opens its own DBOperations, catches every exception and falls back to a default,
    /// so reading a setting never throws to the caller.
    /// </summary>
    internal static class CustomerDisplayConfig
    {
        public const string EnabledKey = "CUSTOMER_DISPLAY_ENABLED";
        public const string MediaPathKey = "CUSTOMER_DISPLAY_MEDIA_PATH";
        public const string SlideSecKey = "CUSTOMER_DISPLAY_SLIDE_SEC";
        public const string MonitorIndexKey = "CUSTOMER_DISPLAY_MONITOR";

        public const string ImageModeKey = "CUSTOMER_DISPLAY_IMAGE_MODE";
        public const string ImageModeFit = "FIT";
        public const string ImageModeFill = "FILL";
        public const string ImageModeOriginal = "ORIGINAL";

        /// <summary>
        /// Only a stored value of exactly "1" enables the display; any other value, or a read
        /// error, counts as disabled.
        /// </summary>
        public static bool IsEnabled()
        {
            try { return new DBOperations().GetSetting(EnabledKey) == "1"; }
            catch { return false; }
        }

        /// <summary>
        /// The stored path is used only if it is non-blank after trimming and the directory exists.
        /// Otherwise a CustomerDisplayMedia folder under the startup path (or the app base
        /// directory when StartupPath is null) is created if needed, and that path is returned even
        /// if creating it failed.
        /// </summary>
        public static string GetMediaPath()
        {
            try
            {
                var db = new DBOperations();
                string p = (db.GetSetting(MediaPathKey) ?? "").Trim();
                if (!string.IsNullOrWhiteSpace(p) && Directory.Exists(p))
                    return p;
            }
            catch { }
            string defaultPath = Path.Combine(
                FileProps.StartupPath ?? AppDomain.CurrentDomain.BaseDirectory,
                "CustomerDisplayMedia");
            try
            {
                if (!Directory.Exists(defaultPath))
                    Directory.CreateDirectory(defaultPath);
            }
            catch { }
            return defaultPath;
        }

        /// <summary>
        /// Accepts 2 to 120 inclusive; an unparsable or out-of-range value gives 5, so "1" yields 5
        /// and "30" yields 30.
        /// </summary>
        public static int GetSlideSeconds()
        {
            try
            {
                int v;
                if (int.TryParse(new DBOperations().GetSetting(SlideSecKey), out v) && v >= 2 && v <= 120)
                    return v;
            }
            catch { }
            return 5;
        }

        /// <summary>
        /// Any non-negative index passes here; PlaceOnSecondaryMonitor decides whether it names a
        /// usable screen, with 0 meaning no explicit choice.
        /// </summary>
        public static int GetPreferredMonitorIndex()
        {
            try
            {
                int v;
                if (int.TryParse(new DBOperations().GetSetting(MonitorIndexKey), out v) && v >= 0)
                    return v;
            }
            catch { }
            return 0;
        }

        /// <summary>
        /// The value is upper-cased, so "fill" matches FILL; anything other than FILL or ORIGINAL,
        /// including blank, becomes FIT.
        /// </summary>
        public static string GetImageMode()
        {
            try
            {
                string m = (new DBOperations().GetSetting(ImageModeKey) ?? "").Trim().ToUpperInvariant();
                if (m == ImageModeFill || m == ImageModeOriginal)
                    return m;
            }
            catch { }
            return ImageModeFit;
        }

        /// <summary>
        /// Clamps instead of rejecting: slideSec 1 becomes 2, 500 becomes 120, monitorIndex -1
        /// becomes 0, and an unknown mode becomes FIT. Keys are written one at a time and nothing
        /// is caught, so a failure partway leaves the earlier keys updated. The media path is
        /// stored unchecked; GetMediaPath tests whether it exists when reading it.
        /// </summary>
        public static void Save(bool enabled, string mediaPath, int slideSec, int monitorIndex, string imageMode)
        {
            var db = new DBOperations();
            db.UpdateSetting(EnabledKey, enabled ? "1" : "0");
            db.UpdateSetting(MediaPathKey, (mediaPath ?? "").Trim());
            if (slideSec < 2) slideSec = 2;
            if (slideSec > 120) slideSec = 120;
            db.UpdateSetting(SlideSecKey, slideSec.ToString());
            if (monitorIndex < 0) monitorIndex = 0;
            db.UpdateSetting(MonitorIndexKey, monitorIndex.ToString());
            imageMode = (imageMode ?? "").Trim().ToUpperInvariant();
            if (imageMode != ImageModeFill && imageMode != ImageModeOriginal)
                imageMode = ImageModeFit;
            db.UpdateSetting(ImageModeKey, imageMode);
        }
    }

    /// <summary>
    /// Every field is already formatted text, so the window does no number formatting for a cart
    /// row.
    /// </summary>
    public sealed class CustomerDisplayLine
    {
        public string Name { get; set; }
        public string QuantityText { get; set; }
        public string UnitPriceText { get; set; }
        public string LineTotalText { get; set; }
    }

    /// <summary>
    /// Built by BuildSnapshot; Lines is ordered with the last cart item first, and LastItemName is
    /// that item's name.
    /// </summary>
    public sealed class CustomerDisplaySnapshot
    {
        public bool HasItems { get; set; }
        public string CompanyName { get; set; }
        public string TotalText { get; set; }
        public string LastItemName { get; set; }
        public List<CustomerDisplayLine> Lines { get; set; } = new List<CustomerDisplayLine>();
    }

    /// <summary>
    /// The publish helpers set AutoHideMs to 0 while waiting, 3500 on success and 4000 on cancel or
    /// failure.
    /// </summary>
    public sealed class CustomerDisplayPaymentStatus
    {
        public CustomerDisplayPaymentPhase Phase { get; set; }
        public string ProviderName { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public string AmountText { get; set; }
        public bool IsCreditCard { get; set; }
        public int AutoHideMs { get; set; }
    }

    /// <summary>
    /// Public methods may be called from any thread. _gate guards _window, _lastSnapshot and
    /// _starting, and every call on the window goes through QueueOnUi.
    /// </summary>
    internal sealed class CustomerDisplayService
    {
        private static readonly Lazy<CustomerDisplayService> Lazy =
            new Lazy<CustomerDisplayService>(() => new CustomerDisplayService());

        public static CustomerDisplayService Instance => Lazy.Value;

        private readonly object _gate = new object();
        private WpfCustomerDisplayWindow _window;
        private CustomerDisplaySnapshot _lastSnapshot;
        private bool _starting;
        private string _cachedCompanyName;
        private UNITDIMENSION _cachedKg;
        private UNITDIMENSION _cachedBarcodeScale;
        private bool _unitsCached;
        /// <summary>
        /// PublishCart increments this counter and captures the new value; a queued callback whose
        /// value is no longer current returns, so only the newest cart reaches the window.
        /// </summary>
        private static int _publishGeneration;

        /// <summary>
        /// The mode-change subscription is never removed, and a failure to subscribe is ignored so
        /// construction cannot throw.
        /// </summary>
        private CustomerDisplayService()
        {
            try
            {
                RestaurantMode.ModeChanged += (s, mode) => ApplyAppMode(mode);
            }
            catch { }
        }

        public bool IsRunning
        {
            get { lock (_gate) return _window != null; }
        }

        /// <summary>
        /// The enabled check runs on the calling thread; when the feature is disabled this also
        /// closes any open window.
        /// </summary>
        public void EnsureRunningIfEnabled()
        {
            if (!CustomerDisplayConfig.IsEnabled())
            {
                Stop();
                return;
            }
            QueueOnUi(EnsureRunningCore);
        }

        public void RefreshTheme()
        {
            QueueOnUi(() => { try { _window?.ApplyAppTheme(); } catch { } });
        }

        /// <summary>
        /// Media settings are reapplied by reusing the app-mode refresh with a null mode.
        /// </summary>
        public void RefreshMediaSettings()
        {
            ApplyAppMode(null);
        }

        public void ApplyAppMode(string appMode)
        {
            QueueOnUi(() =>
            {
                try
                {
                    if (_window == null)
                        return;
                    _window.RefreshForAppMode(appMode);
                }
                catch { }
            });
        }

        /// <summary>
        /// _window is cleared under the lock before Close, so the Closed handler sees another
        /// reference and leaves the field alone. Clearing _starting lets the next publish create a
        /// fresh window.
        /// </summary>
        public void Stop()
        {
            QueueOnUi(() =>
            {
                WpfCustomerDisplayWindow win;
                lock (_gate)
                {
                    win = _window;
                    _window = null;
                    _starting = false;
                }
                if (win == null)
                    return;
                try { win.Close(); }
                catch { }
            });
        }

        /// <summary>
        /// otherPrice selects a price tier (see ResolveSalesPrice). The snapshot is stored as
        /// _lastSnapshot even if a later publish supersedes it, so a newly created window still
        /// shows the latest cart. For example, if publishes 5 and 6 are both queued, callback 5
        /// sees a counter of 6 and returns.
        /// </summary>
        public void PublishCart(Cart cart, int otherPrice = 0)
        {
            if (!CustomerDisplayConfig.IsEnabled())
                return;
            int gen = Interlocked.Increment(ref _publishGeneration);
            CustomerDisplaySnapshot snap;
            try { snap = BuildSnapshot(cart, otherPrice); }
            catch { return; }
            lock (_gate) { _lastSnapshot = snap; }
            QueueOnUi(() =>
            {
                if (gen != _publishGeneration)
                    return;
                // Publishing a cart reopens the window if it was closed and the feature is still
                // enabled.
                EnsureRunningCore();
                try { _window?.ApplySnapshot(snap); }
                catch { }
            });
        }

        /// <summary>
        /// A null cart yields an empty snapshot; it also advances the generation, so any cart
        /// publish still queued is dropped.
        /// </summary>
        public void ShowIdle()
        {
            PublishCart(null, 0);
        }

        public void PublishPaymentStatus(CustomerDisplayPaymentStatus status)
        {
            // Payment updates are not generation-checked; each queued one is applied in turn.
            if (!CustomerDisplayConfig.IsEnabled() || status == null)
                return;
            QueueOnUi(() =>
            {
                EnsureRunningCore();
                try { _window?.ApplyPaymentStatus(status); }
                catch { }
            });
        }

        /// <summary>
        /// The amount is formatted with two decimals in the current culture, and AutoHideMs 0 is
        /// passed for the waiting state.
        /// </summary>
        public void PublishPaymentWaiting(string provider, double amount, bool isCreditCard, string message = null)
        {
            PublishPaymentStatus(new CustomerDisplayPaymentStatus
            {
                Phase = CustomerDisplayPaymentPhase.Waiting,
                ProviderName = provider,
                Title = isCreditCard ? "Kart ödemesi" : "Ödeme",
                Message = message ?? (isCreditCard
                    ? "Lütfen kartınızı okutun veya cihazı bekleyin…"
                    : "Ödeme cihazında işlem devam ediyor…"),
                AmountText = amount.ToString("0.00") + " ₺",
                IsCreditCard = isCreditCard,
                AutoHideMs = 0
            });
        }

        /// <summary>
        /// The poll result is trimmed and upper-cased, so "completed" counts as success.
        /// USER_CANCEL and CANCELLED both give the cancelled phase, each with its own message. Any
        /// other code, including null or empty, gives the failed phase.
        /// </summary>
        public void PublishPaymentResult(string provider, string pollResult, double amount, bool isCreditCard)
        {
            string code = (pollResult ?? "").Trim().ToUpperInvariant();
            if (code == "COMPLETED")
            {
                PublishPaymentStatus(new CustomerDisplayPaymentStatus
                {
                    Phase = CustomerDisplayPaymentPhase.Success,
                    ProviderName = provider,
                    Title = "Ödeme alındı",
                    Message = "Teşekkür ederiz.",
                    AmountText = amount.ToString("0.00") + " ₺",
                    IsCreditCard = isCreditCard,
                    AutoHideMs = 3500
                });
                return;
            }

            if (code == "USER_CANCEL" || code == "CANCELLED")
            {
                PublishPaymentStatus(new CustomerDisplayPaymentStatus
                {
                    Phase = CustomerDisplayPaymentPhase.Cancelled,
                    ProviderName = provider,
                    Title = "Ödeme iptal",
                    Message = code == "USER_CANCEL" ? "İşlem iptal edildi." : "Cihaz ödemeyi reddetti veya iptal etti.",
                    AmountText = amount.ToString("0.00") + " ₺",
                    IsCreditCard = isCreditCard,
                    AutoHideMs = 4000
                });
                return;
            }

            PublishPaymentStatus(new CustomerDisplayPaymentStatus
            {
                Phase = CustomerDisplayPaymentPhase.Failed,
                ProviderName = provider,
                Title = "Ödeme tamamlanamadı",
                Message = "Lütfen kasaya danışın.",
                AmountText = amount.ToString("0.00") + " ₺",
                IsCreditCard = isCreditCard,
                AutoHideMs = 4000
            });
        }

        /// <summary>
        /// Sends phase None with no title, message or amount.
        /// </summary>
        public void ClearPaymentStatus()
        {
            PublishPaymentStatus(new CustomerDisplayPaymentStatus { Phase = CustomerDisplayPaymentPhase.None });
        }

        /// <summary>
        /// Runs on the UI thread through QueueOnUi. _starting blocks a second creation while one is
        /// in progress. The finally block clears it on every path, including the early return when
        /// no secondary screen exists.
        /// </summary>
        private void EnsureRunningCore()
        {
            if (!CustomerDisplayConfig.IsEnabled())
                return;
            lock (_gate)
            {
                if (_window != null || _starting)
                    return;
                _starting = true;
            }
            try
            {
                var win = new WpfCustomerDisplayWindow();
                // Lets a WPF window opened alongside WinForms forms receive keyboard input; a
                // failure here is ignored.
                try { System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(win); }
                catch { }
                // Clears _window only if it still refers to this window, so closing an old window
                // cannot wipe a newer one.
                win.Closed += (s, e) =>
                {
                    lock (_gate)
                    {
                        if (_window == win)
                            _window = null;
                    }
                };
                // Without a usable secondary screen, the service logs an info message and closes
                // the unshown window. _window stays null, so the next publish tries again.
                if (!PlaceOnSecondaryMonitor(win))
                {
                    try
                    {
                        Logger.Info("CustomerDisplay",
                               "İkinci monitör algılanmadı; müşteri ekranı açılmadı. Windows'ta Win+P → «Genişlet» seçin.");
                    }
                    catch { }
                    try { win.Close(); }
                    catch { }
                    return;
                }
                win.ApplyAppTheme();
                win.Show();
                // The window is stored only after Show, and the last snapshot is read under the
                // same lock. When nothing has been published yet, an empty snapshot is shown.
                CustomerDisplaySnapshot last;
                lock (_gate)
                {
                    _window = win;
                    last = _lastSnapshot;
                }
                if (last != null)
                    win.ApplySnapshot(last);
                else
                    win.ApplySnapshot(BuildSnapshot(null, 0));
            }
            catch (Exception ex)
            {
                try { Logger.Error("CustomerDisplay", ex.Message); }
                catch { }
                // Resetting _window after a failure lets a later call retry creation.
                lock (_gate) { _window = null; }
            }
            finally
            {
                lock (_gate) { _starting = false; }
            }
        }

        /// <summary>
        /// Tries the WPF dispatcher first, then the first WinForms form with a created handle, and
        /// finally runs inline. When the caller is already on that UI thread the action runs
        /// synchronously. Otherwise it is posted asynchronously, at Background priority on the WPF
        /// path.
        /// </summary>
        private void QueueOnUi(Action action)
        {
            if (action == null)
                return;
            try
            {
                var app = System.Windows.Application.Current;
                if (app?.Dispatcher != null)
                {
                    if (app.Dispatcher.CheckAccess())
                        action();
                    else
                        app.Dispatcher.BeginInvoke(
                            System.Windows.Threading.DispatcherPriority.Background, action);
                    return;
                }
            }
            catch { }
            try
            {
                System.Windows.Forms.Form f = null;
                foreach (System.Windows.Forms.Form of in System.Windows.Forms.Application.OpenForms)
                {
                    if (of != null && of.IsHandleCreated)
                    {
                        f = of;
                        break;
                    }
                }
                if (f != null)
                {
                    if (f.InvokeRequired)
                        f.BeginInvoke((Delegate)action);
                    else
                        action();
                    return;
                }
            }
            catch { }
            try { action(); }
            catch { }
        }

        /// <summary>
        /// A preferred index above 0 that is in range picks that screen; otherwise the first
        /// non-primary screen is used. With three screens, pref 2 selects screens[2] and pref 5
        /// falls back. If the chosen screen is primary the method returns false, so the window is
        /// never placed on the primary screen.
        /// </summary>
        private static bool PlaceOnSecondaryMonitor(Window win)
        {
            var screens = DrawingScreen.AllScreens;
            if (screens == null || screens.Length == 0)
                return false;
            DrawingScreen target = null;
            int pref = CustomerDisplayConfig.GetPreferredMonitorIndex();
            if (pref > 0 && pref < screens.Length)
                target = screens[pref];
            else
                target = screens.FirstOrDefault(s => !s.Primary);
            if (target == null || target.Primary)
                return false;

            // Uses the full Bounds, not the working area, so the window covers the taskbar area of
            // that screen. The pixel values are converted to WPF units with the system DPI scale.
            DrawingRectangle wa = target.Bounds;
            DrawingRectangle pb = DrawingScreen.PrimaryScreen.Bounds;
            // The scale is the primary screen's pixel size over its WPF size: 2880 px / 1920 gives
            // 1.5, so a target at Left 2880 is placed at 1920 WPF units. The primary screen's
            // ratio is applied to the target screen as well.
            double sx = SystemParameters.PrimaryScreenWidth > 0 ? pb.Width / SystemParameters.PrimaryScreenWidth : 1.0;
            double sy = SystemParameters.PrimaryScreenHeight > 0 ? pb.Height / SystemParameters.PrimaryScreenHeight : 1.0;
            // A zero WPF size already gives 1.0 above; these lines also replace a negative ratio
            // with 1.0.
            if (sx <= 0) sx = 1.0;
            if (sy <= 0) sy = 1.0;
            win.WindowStartupLocation = WindowStartupLocation.Manual;
            win.WindowStyle = WindowStyle.None;
            win.ResizeMode = ResizeMode.NoResize;
            win.Left = wa.Left / sx;
            win.Top = wa.Top / sy;
            win.Width = wa.Width / sx;
            win.Height = wa.Height / sy;
            win.WindowState = WindowState.Normal;
            // Topmost, absent from the taskbar, not activated on show and not focusable, so
            // opening the window does not move focus away from the main window.
            win.Topmost = true;
            win.ShowInTaskbar = false;
            win.ShowActivated = false;
            win.Focusable = false;
            return true;
        }

        /// <summary>
        /// A null or empty cart returns a snapshot with HasItems false and a fixed "0,00 ₺" total.
        /// Other amounts are formatted in the current culture.
        /// </summary>
        private CustomerDisplaySnapshot BuildSnapshot(Cart cart, int otherPrice)
        {
            string company = GetCompanyNameCached();
            var snap = new CustomerDisplaySnapshot
            {
                CompanyName = company,
                HasItems = false,
                TotalText = "0,00 ₺",
                Lines = new List<CustomerDisplayLine>()
            };
            if (cart?.cartList == null || cart.cartList.Count == 0)
                return snap;

            // Units are looked up only once the cart has items.
            EnsureUnitsCached();
            foreach (BARCODEDIMENSION item in cart.cartList)
            {
                if (item == null) continue;
                double unit = ResolveSalesPrice(item, otherPrice);
                string qty;
                // Items in the kg or barcode-scale unit show three decimals plus " kg"; others
                // show up to two decimals without trailing zeros, so 1.25 becomes "1.250 kg" and 3
                // becomes "3".
                if ((_cachedKg != null && item.UNITID == _cachedKg.UNITID) ||
                    (_cachedBarcodeScale != null && item.UNITID == _cachedBarcodeScale.UNITID))
                    qty = item.QUANTITY.ToString("0.000") + " kg";
                else
                    qty = item.QUANTITY.ToString("0.##");
                snap.Lines.Add(new CustomerDisplayLine
                {
                    Name = item.NAME ?? item.BARCODE ?? "",
                    QuantityText = qty,
                    UnitPriceText = unit.ToString("0.00") + " ₺",
                    LineTotalText = (item.QUANTITY * unit).ToString("0.00") + " ₺",
                });
            }

            // Reversing puts the last entry of cartList first, and LastItemName then takes that
            // entry's name.
            snap.Lines.Reverse();
            // Null items are skipped, so a cart that contains only nulls gives HasItems false
            // while TotalText still comes from cart.totalPrice.
            snap.HasItems = snap.Lines.Count > 0;
            snap.TotalText = cart.totalPrice.ToString("0.00") + " ₺";
            if (snap.Lines.Count > 0)
                snap.LastItemName = snap.Lines[0].Name;
            return snap;
        }

        /// <summary>
        /// Once read, the name is cached for the life of the service; a read failure caches "" and
        /// is never retried.
        /// </summary>
        private string GetCompanyNameCached()
        {
            if (_cachedCompanyName != null)
                return _cachedCompanyName;
            try
            {
                var company = new DBOperations().GetAllCompany().FirstOrDefault();
                _cachedCompanyName = company?.COMPANYNAME ?? "";
            }
            catch
            {
                _cachedCompanyName = "";
            }
            return _cachedCompanyName;
        }

        /// <summary>
        /// _unitsCached is set even after a failure, so both units stay null and every quantity
        /// uses the plain format until the process restarts.
        /// </summary>
        private void EnsureUnitsCached()
        {
            if (_unitsCached)
                return;
            try
            {
                var db = new DBOperations();
                _cachedKg = db.GetKG();
                _cachedBarcodeScale = db.GetBarcodeScales();
            }
            catch { }
            _unitsCached = true;
        }

        /// <summary>
        /// otherPrice 1 to 4 map to SALESPRICE2 to SALESPRICE5. A tier with no value, or any other
        /// otherPrice, uses SALESPRICE, so 2 with SALESPRICE3 null returns SALESPRICE.
        /// </summary>
        private static double ResolveSalesPrice(BARCODEDIMENSION item, int otherPrice)
        {
            if (otherPrice == 1 && item.SALESPRICE2.HasValue)
                return item.SALESPRICE2.Value;
            if (otherPrice == 2 && item.SALESPRICE3.HasValue)
                return item.SALESPRICE3.Value;
            if (otherPrice == 3 && item.SALESPRICE4.HasValue)
                return item.SALESPRICE4.Value;
            if (otherPrice == 4 && item.SALESPRICE5.HasValue)
                return item.SALESPRICE5.Value;
            return item.SALESPRICE;
        }
    }
}
