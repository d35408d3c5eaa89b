/*
 * Shows a full-screen customer-facing window with two panels: an idle panel that runs a slideshow
 * of images from a configured folder (or built-in artwork when the folder has none) and a cart
 * panel that lists the current sale lines and total. A payment status overlay can appear over
 * either panel. ApplySnapshot switches between the idle and cart panels, and the idle panel
 * restarts its slideshow each time it is shown. The caller pushes updates through ApplySnapshot,
 * ApplyPaymentStatus and RefreshForAppMode. The fields below keep the media list, the slide
 * position and the artwork flag between these calls. Theme colours are held as frozen brushes in
 * the window's resources under fixed keys. The payment overlay changes one of those keys for each
 * phase.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using MelsaFen.Business;
using MelsaFen.utils;
using MelsaFen.utils.Restaurant;

namespace MelsaFen.CustomerDisplay
{
    /// <summary>Tam ekran müşteri görmesi için sepet özeti penceresi.</summary>
    public partial class WpfCustomerDisplayWindow : Window
    {
        /// <summary>
        /// Moves to the next image on each tick. It runs only while the idle panel is shown with at
        /// least one media file, and ShowCart stops it.
        /// </summary>
        private readonly DispatcherTimer _slideTimer = new DispatcherTimer();
        /// <summary>
        /// Hides the payment overlay once, after the status's AutoHideMs has passed.
        /// ApplyPaymentStatus stops it on every call, so an older status cannot hide a newer one.
        /// </summary>
        private readonly DispatcherTimer _paymentHideTimer = new DispatcherTimer();
        private List<string> _mediaFiles = new List<string>();
        private int _slideIndex;
        /// <summary>
        /// The folder that was last scanned. ReloadMedia compares the configured path with this
        /// value to skip a rescan. Clearing it, as RefreshForAppMode does, forces a fresh scan.
        /// </summary>
        private string _mediaPath = "";
        /// <summary>
        /// True while the built-in artwork is shown. In that state ApplyImageMode ignores the
        /// configured image mode and always fills the window.
        /// </summary>
        private bool _usingDefaultArtwork;

        public WpfCustomerDisplayWindow()
        {
            InitializeComponent();
            _slideTimer.Tick += SlideTimer_Tick;
            _paymentHideTimer.Tick += PaymentHideTimer_Tick;
            // Brushes are applied here so the window has its colours before it loads.
            // Window_Loaded applies them again.
            ApplyAppTheme();
        }

        /// <summary>Sihirbazda seçilen UI paletini uygular.</summary>
        public void ApplyAppTheme()
        {
            try
            {
                // Each colour below falls back along a ?? chain, from the sales-specific value to
                // a general UI value. SetBrush skips a key whose result is null or blank, so that
                // key keeps its previous brush.
                string presetId = WpfThemePreset.GetSavedPresetIdOrDefault();
                var scheme = WpfThemePreset.GetUiScheme(presetId, ThemeHelper.IsDark);

                string shell = scheme.SalesBaseBg ?? scheme.ModWindowBg ?? scheme.DashboardBg;
                // The overlay base always resolves to a colour because the chain ends in a
                // literal. The two Blend helpers turn it into translucent variants.
                string overlayBase = scheme.SalesBaseBg ?? scheme.ModWindowBg ?? "#0B1220";
                SetBrush("CdWindowBgBrush", shell);
                SetBrush("CdOverlayBrush", BlendOverlay(overlayBase));
                SetBrush("CdPayOverlayBrush", BlendPayOverlay(overlayBase));
                SetBrush("CdTextPrimaryBrush", scheme.SalesTextPrimary ?? scheme.TextPrimary);
                SetBrush("CdTextMutedBrush", scheme.SalesTextMuted ?? scheme.TextMuted);
                SetBrush("CdHeaderBgBrush", scheme.SalesMantelBg ?? scheme.SidebarBg);
                SetBrush("CdCardBgBrush", scheme.SalesSurfaceBg ?? scheme.SidebarHover);
                SetBrush("CdPayCardBrush", scheme.SalesSurfaceBg ?? scheme.SidebarHover ?? "#1A2438");
                SetBrush("CdAccentBrush", scheme.AccentBlue);
                // This key starts as the accent colour. ApplyPaymentStatus later replaces it for
                // each phase, and the next ApplyAppTheme call resets it.
                SetBrush("CdPayAccentBrush", scheme.AccentBlue);
                SetBrush("CdAccentFgBrush", scheme.ModAccentFg ?? "#FFFFFF");
                SetBrush("CdLinePriceBrush", scheme.AccentBlue);

                // The window background is read back from the resource so it matches whatever
                // SetBrush last stored under that key.
                Background = (Brush)Resources["CdWindowBgBrush"];
            }
            catch { }
        }

        private void SetBrush(string key, string hex)
        {
            // Blank or unparsable input leaves any existing resource under the key unchanged,
            // because the parse exception is swallowed before the assignment.
            if (string.IsNullOrWhiteSpace(hex)) return;
            try
            {
                var b = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex.Trim()));
                // Freezing makes the brush read-only and lets it be shared. To change a colour, a
                // new brush must be stored under the key, as every call here does.
                b.Freeze();
                Resources[key] = b;
            }
            catch { }
        }

        private static string BlendOverlay(string baseHex)
        {
            try
            {
                var c = (Color)ColorConverter.ConvertFromString(baseHex.Trim());
                // Keeps the base RGB and sets alpha to 153 (0x99), about 60% opacity. The fallback
                // string uses the same alpha with the same default colour that ApplyAppTheme falls
                // back to.
                c.A = 153;
                return $"#{c.A:X2}{c.R:X2}{c.G:X2}{c.B:X2}";
            }
            catch { return "#990B1220"; }
        }

        private static string BlendPayOverlay(string baseHex)
        {
            try
            {
                var c = (Color)ColorConverter.ConvertFromString(baseHex.Trim());
                // Same as BlendOverlay but with alpha 204 (0xCC), about 80% opacity, so the
                // payment overlay covers more of what is behind it.
                c.A = 204;
                return $"#{c.A:X2}{c.R:X2}{c.G:X2}{c.B:X2}";
            }
            catch { return "#CC0B1220"; }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs in this order so the image mode exists before the first slide. ShowIdle then
            // calls ReloadMedia again, but that second scan is skipped because the path and the
            // file list are already cached.
            ApplyAppTheme();
            ApplyWelcomeModeText();
            ReloadMedia();
            ApplyImageMode();
            ShowIdle();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            _slideTimer.Stop();
            _paymentHideTimer.Stop();
            // Stopping both timers and the animations ends every tick and animation this window
            // started.
            StopIdleAnimations();
        }

        public void ApplySnapshot(CustomerDisplaySnapshot snap)
        {
            if (snap == null)
            {
                ShowIdle();
                return;
            }

            // The company labels are set even when the snapshot then falls back to idle. This
            // keeps both panels' headers current.
            string company = string.IsNullOrWhiteSpace(snap.CompanyName) ? "WelsaVia" : snap.CompanyName.Trim();
            lblCompanyIdle.Text = company;
            lblCompanyCart.Text = company;

            // A snapshot that says it has items but has a null or empty line list is still shown
            // as idle.
            if (!snap.HasItems || snap.Lines == null || snap.Lines.Count == 0)
            {
                ShowIdle();
                return;
            }

            ShowCart();
            // Clearing ItemsSource first makes the list rebuild even when the caller passes the
            // same list instance again with changed contents.
            lstItems.ItemsSource = null;
            lstItems.ItemsSource = snap.Lines;
            lblTotal.Text = string.IsNullOrWhiteSpace(snap.TotalText) ? "0,00 ₺" : snap.TotalText;
        }

        public void ApplyPaymentStatus(CustomerDisplayPaymentStatus status)
        {
            _paymentHideTimer.Stop();

            // A null status or the None phase only hides the overlay, and leaves its labels as
            // they were.
            if (status == null || status.Phase == CustomerDisplayPaymentPhase.None)
            {
                pnlPayment.Visibility = Visibility.Collapsed;
                return;
            }

            lblPayProvider.Text = string.IsNullOrWhiteSpace(status.ProviderName) ? "Ödeme" : status.ProviderName.Trim();
            lblPayTitle.Text = string.IsNullOrWhiteSpace(status.Title) ? "Ödeme" : status.Title;
            lblPayMessage.Text = status.Message ?? "";
            lblPayAmount.Text = status.AmountText ?? "";
            // The amount row is hidden when no amount text is given, rather than shown empty.
            lblPayAmount.Visibility = string.IsNullOrWhiteSpace(status.AmountText)
                ? Visibility.Collapsed
                : Visibility.Visible;

            switch (status.Phase)
            {
                case CustomerDisplayPaymentPhase.Waiting:
                    lblPayIcon.Text = "⏳";
                    SetBrush("CdPayAccentBrush", status.IsCreditCard ? "#38BDF8" : "#34D399");
                    break;
                case CustomerDisplayPaymentPhase.Success:
                    lblPayIcon.Text = "✓";
                    SetBrush("CdPayAccentBrush", "#22C55E");
                    break;
                case CustomerDisplayPaymentPhase.Cancelled:
                    lblPayIcon.Text = "✕";
                    SetBrush("CdPayAccentBrush", "#F59E0B");
                    break;
                // Catches every phase not listed above, including any values added to the enum
                // later.
                default:
                    lblPayIcon.Text = "!";
                    SetBrush("CdPayAccentBrush", "#EF4444");
                    break;
            }

            pnlPayment.Visibility = Visibility.Visible;

            // When AutoHideMs is zero or less, the overlay stays visible until the next
            // ApplyPaymentStatus call hides it.
            if (status.AutoHideMs > 0)
            {
                _paymentHideTimer.Interval = TimeSpan.FromMilliseconds(status.AutoHideMs);
                _paymentHideTimer.Start();
            }
        }

        private void PaymentHideTimer_Tick(object sender, EventArgs e)
        {
            _paymentHideTimer.Stop();
            pnlPayment.Visibility = Visibility.Collapsed;
        }

        public void RefreshMediaSettings()
        {
            RefreshForAppMode(null);
        }

        /// <summary>
        /// Clears the media cache so ReloadMedia rescans the folder, then updates the welcome text
        /// and image mode for the given app mode. A null app mode falls back to
        /// RestaurantMode.IsRestaurantMode.
        /// </summary>
        public void RefreshForAppMode(string appMode)
        {
            _mediaPath = "";
            _mediaFiles.Clear();
            _slideIndex = 0;
            ReloadMedia();
            ApplyWelcomeModeText(appMode);
            ApplyImageMode();

            if (pnlIdle.Visibility == Visibility.Visible)
            {
                if (_mediaFiles.Count > 0)
                {
                    ShowSlide(_slideIndex);
                    _slideTimer.Interval = TimeSpan.FromSeconds(CustomerDisplayConfig.GetSlideSeconds());
                    _slideTimer.Start();
                    return;
                }

                _slideTimer.Stop();
                ShowDefaultArtwork(appMode);
            }
            else if (_mediaFiles.Count == 0)
            {
                ShowDefaultArtwork(appMode);
            }
        }

        private void ApplyImageMode(BitmapSource source = null)
        {
            if (_usingDefaultArtwork)
            {
                imgSlide.Stretch = Stretch.UniformToFill;
                return;
            }

            // "FILL" always covers the window. "ORIGINAL" keeps the pixel size when the image fits
            // and shrinks it otherwise. Any other value, or "ORIGINAL" with no source (as in
            // Window_Loaded), uses Uniform.
            string mode = CustomerDisplayConfig.GetImageMode();
            if (mode == "FILL")
            {
                imgSlide.Stretch = Stretch.UniformToFill;
                return;
            }

            if (mode == "ORIGINAL" && source != null)
            {
                double winW = ActualWidth > 0 ? ActualWidth : Width;
                double winH = ActualHeight > 0 ? ActualHeight : Height;
                // The size is compared with the decoded bitmap, so an image that ShowSlide already
                // scaled down usually counts as fitting. For example, 4000x3000 decoded to
                // 1440x1080 fits a 1920x1080 window, so Stretch.None is used.
                bool smallerThanWindow = source.PixelWidth <= Math.Max(1, winW) && source.PixelHeight <= Math.Max(1, winH);
                imgSlide.Stretch = smallerThanWindow ? Stretch.None : Stretch.Uniform;
                return;
            }

            imgSlide.Stretch = Stretch.Uniform;
        }

        private void ShowIdle()
        {
            ApplyWelcomeModeText();
            pnlCart.Visibility = Visibility.Collapsed;
            pnlIdle.Visibility = Visibility.Visible;
            // This reloads the file list every time the idle panel appears, so files added to the
            // same folder are only picked up when the list was empty or RefreshForAppMode cleared
            // the cache.
            ReloadMedia();

            if (_mediaFiles.Count > 0)
            {
                // Starts again from the current index rather than from the first file, then
                // restarts the timer with the configured interval.
                ShowSlide(_slideIndex);
                _slideTimer.Interval = TimeSpan.FromSeconds(CustomerDisplayConfig.GetSlideSeconds());
                _slideTimer.Start();
            }
            else
            {
                _slideTimer.Stop();
                ShowDefaultArtwork();
            }
        }

        private void ShowCart()
        {
            _slideTimer.Stop();
            StopIdleAnimations();
            pnlIdle.Visibility = Visibility.Collapsed;
            pnlCart.Visibility = Visibility.Visible;
        }

        private void ReloadMedia()
        {
            try
            {
                string path = CustomerDisplayConfig.GetMediaPath();
                // The cache is reused only when the folder matches and the last scan found files.
                // An empty result is always rescanned.
                if (string.Equals(path, _mediaPath, StringComparison.OrdinalIgnoreCase) && _mediaFiles.Count > 0)
                {
                    return;
                }

                _mediaPath = path;
                // The list is replaced, not cleared, before scanning. A missing folder or any
                // exception therefore leaves an empty list while _mediaPath still holds the new
                // path.
                _mediaFiles = new List<string>();
                if (!Directory.Exists(path))
                {
                    return;
                }

                var exts = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                    {
                        ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".webp"
                    };

                // Filters by extension without regard to case, and sorts by full path without
                // regard to case, so the slide order is stable between scans.
                _mediaFiles = Directory.GetFiles(path)
                    .Where(f => exts.Contains(Path.GetExtension(f)))
                    .OrderBy(f => f, StringComparer.OrdinalIgnoreCase)
                    .ToList();

                // Keeps the index in range when the folder now holds fewer files. For example,
                // index 5 with 3 files resets to 0.
                if (_slideIndex >= _mediaFiles.Count)
                {
                    _slideIndex = 0;
                }
            }
            catch
            {
                _mediaFiles = new List<string>();
            }
        }

        private void SlideTimer_Tick(object sender, EventArgs e)
        {
            if (_mediaFiles.Count == 0)
            {
                return;
            }

            // Wraps around the list. With 3 files the index goes 0, 1, 2, 0.
            _slideIndex = (_slideIndex + 1) % _mediaFiles.Count;
            ShowSlide(_slideIndex);
        }

        private void ShowSlide(int index)
        {
            // An index that is out of range clears the image instead of throwing.
            if (_mediaFiles.Count == 0 || index < 0 || index >= _mediaFiles.Count)
            {
                imgSlide.Source = null;
                return;
            }

            try
            {
                _usingDefaultArtwork = false;
                string path = _mediaFiles[index];

                // Büyük fotoğraflarda her slide geçişinde tam çözünürlük ile
                // ölçeklemek takılma yapar; ekran boyutuna frame içinde decode et.
                int originalWidth = 0;
                int originalHeight = 0;
                try
                {
                    // Reads only the header to get the first frame's pixel size; DelayCreation
                    // avoids decoding the pixels. If this fails, both sizes stay 0 and the image
                    // is decoded at full size below.
                    using (var stream = File.OpenRead(path))
                    {
                        var decoder = BitmapDecoder.Create(
                            stream,
                            BitmapCreateOptions.PreservePixelFormat | BitmapCreateOptions.DelayCreation,
                            BitmapCacheOption.None);
                        if (decoder.Frames.Count > 0)
                        {
                            originalWidth = decoder.Frames[0].PixelWidth;
                            originalHeight = decoder.Frames[0].PixelHeight;
                        }
                    }
                }
                catch
                {
                }

                var bmp = new BitmapImage();
                bmp.BeginInit();
                // OnLoad reads the whole file during EndInit, so the file is not held open after
                // the bitmap is frozen.
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                bmp.UriSource = new Uri(path, UriKind.Absolute);
                if (originalWidth > 0 && originalHeight > 0)
                {
                    double targetWidth = Math.Max(1, ActualWidth > 0 ? ActualWidth : Width);
                    double targetHeight = Math.Max(1, ActualHeight > 0 ? ActualHeight : Height);
                    string mode = CustomerDisplayConfig.GetImageMode();
                    // Fit scale makes the whole image fit inside the window. FILL uses the larger
                    // ratio so the image covers the window. Example: a 4000x3000 image in a
                    // 1920x1080 window gives fit = min(0.48, 0.36) = 0.36, and FILL gives 0.48.
                    double fitScale = Math.Min(targetWidth / originalWidth, targetHeight / originalHeight);
                    double desiredScale = mode == "FILL"
                        ? Math.Max(targetWidth / originalWidth, targetHeight / originalHeight)
                        : fitScale;
                    // The scale is capped at 1 so images are never decoded larger than their
                    // pixels, and held at least 0.01. Only the width is set, so the height follows
                    // the aspect ratio. In the example, fit decodes 1440 wide and FILL decodes
                    // 1920 wide.
                    desiredScale = Math.Min(1d, Math.Max(0.01, desiredScale));
                    if (desiredScale < 0.999)
                    {
                        bmp.DecodePixelWidth = Math.Max(1, (int)Math.Ceiling(originalWidth * desiredScale));
                    }
                }
                bmp.EndInit();
                bmp.Freeze();
                imgSlide.Source = bmp;
                ApplyImageMode(bmp);
                // Called for every slide, so the zoom restarts and the welcome card fades in again
                // on each change.
                BeginIdleAnimations();
            }
            catch
            {
                imgSlide.Source = null;
            }
        }

        private void ShowDefaultArtwork(string appMode = null)
        {
            try
            {
                // Set before ApplyImageMode so that method chooses UniformToFill for the artwork.
                _usingDefaultArtwork = true;
                string fileName = IsRestaurantAppMode(appMode)
                    ? "customer-display-restaurant-default.png"
                    : "customer-display-market-default.png";
                var bmp = LoadDefaultArtworkBitmap(fileName);
                if (bmp == null)
                    throw new InvalidOperationException("Varsayılan müşteri ekranı görseli yüklenemedi: " + fileName);

                imgSlide.Source = bmp;
                ApplyImageMode(bmp);
                BeginIdleAnimations();
            }
            catch
            {
                // On failure the image is cleared and the welcome card is set fully visible at its
                // resting position, because no entrance animation will run.
                _usingDefaultArtwork = false;
                imgSlide.Source = null;
                brdWelcomeCard.Opacity = 1;
                welcomeCardTranslate.Y = 0;
            }
        }

        private static bool IsRestaurantAppMode(string appMode)
        {
            if (!string.IsNullOrWhiteSpace(appMode))
                return string.Equals(RestaurantMode.NormalizeMode(appMode), "RESTAURANT", StringComparison.Ordinal);

            return RestaurantMode.IsRestaurantMode;
        }

        private static BitmapImage LoadDefaultArtworkBitmap(string fileName)
        {
            // Each pack URI is tried first as a resource stream and then as a UriSource. When all
            // four attempts fail, the method looks for a loose file under the application's images
            // folder, and it returns null only if that fails too.
            var packCandidates = new[]
            {
                "pack://application:,,,/images/" + fileName,
                "pack://application:,,,/MelsaFen;component/images/" + fileName,
            };

            foreach (var uri in packCandidates)
            {
                try
                {
                    var src = Application.GetResourceStream(new Uri(uri, UriKind.Absolute));
                    if (src?.Stream != null)
                    {
                        using (src.Stream)
                        {
                            var resourceBitmap = new BitmapImage();
                            resourceBitmap.BeginInit();
                            // OnLoad is required here because the stream is disposed when the
                            // using block ends; without it the bitmap would read from a closed
                            // stream.
                            resourceBitmap.CacheOption = BitmapCacheOption.OnLoad;
                            resourceBitmap.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                            resourceBitmap.StreamSource = src.Stream;
                            resourceBitmap.EndInit();
                            resourceBitmap.Freeze();
                            return resourceBitmap;
                        }
                    }
                }
                catch { }

                try
                {
                    var bmp = new BitmapImage();
                    bmp.BeginInit();
                    bmp.CacheOption = BitmapCacheOption.OnLoad;
                    bmp.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                    bmp.UriSource = new Uri(uri, UriKind.Absolute);
                    bmp.EndInit();
                    bmp.Freeze();
                    return bmp;
                }
                catch { }
            }

            try
            {
                // A null base directory becomes an empty string, so the path is then relative to
                // the images folder.
                string copyPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory ?? "", "images", fileName);
                if (File.Exists(copyPath))
                {
                    var bmp = new BitmapImage();
                    bmp.BeginInit();
                    bmp.CacheOption = BitmapCacheOption.OnLoad;
                    bmp.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                    bmp.UriSource = new Uri(copyPath, UriKind.Absolute);
                    bmp.EndInit();
                    bmp.Freeze();
                    return bmp;
                }
            }
            catch { }

            return null;
        }

        private void ApplyWelcomeModeText(string appMode = null)
        {
            bool restaurant = IsRestaurantAppMode(appMode);

            lblWelcomeBadge.Text = restaurant
                ? "BİZİ TERCİH ETTİĞİNİZ İÇİN TEŞEKKÜR EDERİZ"
                : "ALIŞVERİŞİNİZ İÇİN TEŞEKKÜR EDERİZ";

            lblWelcomeIdle.Text = "Hoş geldiniz";
            lblWelcomeTagline.Text = restaurant
                ? "Afiyet olsun, keyifli vakitler dileriz"
                : "Keyifli alışverişler dileriz";
        }

        /// <summary>
        /// Any running animations are removed first so that repeated calls start from a known state
        /// instead of stacking.
        /// </summary>
        private void BeginIdleAnimations()
        {
            StopIdleAnimations();

            imgSlideScale.ScaleX = 1.0;
            imgSlideScale.ScaleY = 1.0;

            // Zooms the slide from 100% to 107% over 14 seconds and back, forever, with sine
            // easing on both X and Y.
            var kenBurns = new DoubleAnimation
            {
                From = 1.0,
                To = 1.07,
                Duration = TimeSpan.FromSeconds(14),
                AutoReverse = true,
                RepeatBehavior = RepeatBehavior.Forever,
                EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut }
            };
            imgSlideScale.BeginAnimation(ScaleTransform.ScaleXProperty, kenBurns);
            imgSlideScale.BeginAnimation(ScaleTransform.ScaleYProperty, kenBurns);

            // The base values are set to the animation's start values so the card does not flash
            // at its final position before the animation begins.
            brdWelcomeCard.Opacity = 0;
            welcomeCardTranslate.Y = 22;

            // Over 700 ms the card fades from transparent to opaque and rises 22 units into place,
            // both easing out.
            var fadeIn = new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(700))
            {
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
            };
            var slideUp = new DoubleAnimation(22, 0, TimeSpan.FromMilliseconds(700))
            {
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
            };

            brdWelcomeCard.BeginAnimation(OpacityProperty, fadeIn);
            welcomeCardTranslate.BeginAnimation(TranslateTransform.YProperty, slideUp);
        }

        private void StopIdleAnimations()
        {
            try
            {
                // Passing null removes the animation from each property, which then shows its base
                // value again: scale 1 or the card values set in BeginIdleAnimations.
                imgSlideScale.BeginAnimation(ScaleTransform.ScaleXProperty, null);
                imgSlideScale.BeginAnimation(ScaleTransform.ScaleYProperty, null);
                brdWelcomeCard.BeginAnimation(OpacityProperty, null);
                welcomeCardTranslate.BeginAnimation(TranslateTransform.YProperty, null);
            }
            catch { }
        }
    }
}
