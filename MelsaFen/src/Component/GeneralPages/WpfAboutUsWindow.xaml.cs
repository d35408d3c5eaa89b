/*
 * Shows a modal About window with localized labels, the application version, the licensed company
 * name, a logo and a license tab, and it can be opened from a WinForms owner. The window always
 * opens on the About panel. The license tab loads its HTML only on the first click, keeps it for
 * later clicks, and loads it into a browser control once layout has run. The browser is pointed at
 * a temporary HTML file, whose path is kept in a field so OnClosed can delete it. Failures in
 * theming, the company lookup and logo loading are caught, so the window still opens without those
 * parts.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Threading;
using MelsaFen.Data.utils;
using MelsaFen.utils;
using MelsaFen.Properties;

namespace MelsaFen.Component.GeneralPages
{
    public partial class WpfAboutUsWindow : Window
    {
        /// <summary>
        /// GetHbitmap creates a GDI bitmap handle that the managed Bitmap does not free, so the
        /// logo code has to release it with this call.
        /// </summary>
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        private readonly DBOperations _dbo = new DBOperations();

        /// <summary>
        /// Window heights for the two panels. The license panel needs more room for the browser;
        /// ShowAboutPanel and TabLicense_Click switch between these heights and set matching
        /// minimum heights of 320 and 400.
        /// </summary>
        private const double HeightAbout = 360;
        private const double HeightLicense = 580;

        /// <summary>
        /// Built once on the first license click and reused, so later clicks skip
        /// LoadThemedDocument.
        /// </summary>
        private string _agreementThemedHtml;
        /// <summary>
        /// The temp HTML file currently shown in the browser. It is passed back to the navigation
        /// helper on each load and deleted in OnClosed.
        /// </summary>
        private string _agreementTempPath;

        public WpfAboutUsWindow()
        {
            InitializeComponent();
            WpfToolWindowTheme.Prepare(this, true);
            // Lets keyboard input reach this WPF window when it runs inside a WinForms message
            // loop, for example Esc and typing in text fields.
            System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(this);
        }

        public static void ShowDialogFromWinForms(System.Windows.Forms.IWin32Window winFormsOwner)
        {
            Program.EnsureWpfApplicationForHybridHost();

            var win = new WpfAboutUsWindow();
            WpfThemeRuntime.ApplyCurrentModalColorsToWindow(win);

            // With a valid WinForms handle, the WPF window is made a child of it through
            // WindowInteropHelper, so it stays on top of that form. Without a handle, it is
            // centred on the screen instead.
            if (winFormsOwner != null && winFormsOwner.Handle != IntPtr.Zero)
            {
                var owner = new WindowInteropHelper(win)
                {
                    Owner = winFormsOwner.Handle
                };
            }
            else
            {
                win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            win.ShowDialog();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The same colours were already applied in ShowDialogFromWinForms; they are
                // applied again here so the window still gets them when it is created some other
                // way.
                WpfThemeRuntime.ApplyCurrentModalColorsToWindow(this);
            }
            catch
            {
                // tema uygulanamadi; sessiz devam
            }

            Title = TranslateHelper.checkAndTranslate("About");
            txtTitle.Text = TranslateHelper.checkAndTranslate("About");
            tabAbout.Content = TranslateHelper.checkAndTranslate("Hakkinda");
            tabLicense.Content = TranslateHelper.checkAndTranslate("Lisans Sözlesmesi");
            btnClose.Content = TranslateHelper.checkAndTranslate("Kapat");
            txtEscHint.Text = TranslateHelper.checkAndTranslate("Esc — Kapat");
            lblBrand.Text = TranslateHelper.checkAndTranslate("Fenrira Innovative Solutions");
            lblUserPrefix.Text = TranslateHelper.checkAndTranslate("Kullanici:") + " ";
            lblCopyright.Text = TranslateHelper.checkAndTranslate("Fenrira 2014-2021 Tüm Haklari Saklidir. ");

            var appVersion = Assembly.GetExecutingAssembly().GetName().Version.Major.ToString() + "." +
                             Assembly.GetExecutingAssembly().GetName().Version.Minor;
            lblVersion.Text = TranslateHelper.checkAndTranslate("Version : ") + appVersion;

            try
            {
                var companyData = _dbo.lisanceInfo();
                // Takes the first licence row. A null list, an empty list, a null name or a thrown
                // exception all leave the label empty.
                lblCompany.Text = companyData != null && companyData.Count > 0
                    ? companyData[0].COMPANYNAME ?? ""
                    : "";
            }
            catch
            {
                lblCompany.Text = "";
            }

            TrySetLogoFromResources();

            linkWeb.NavigateUri = new Uri("https://www.fenrira.example/");

            // Arabic: license tab disabled.
            var lang = TranslateHelper.choosenLanguage;
            var arabic = string.Equals(lang, "AR", StringComparison.OrdinalIgnoreCase);
            tabLicense.IsEnabled = !arabic;

            ShowAboutPanel();
        }

        private void TrySetLogoFromResources()
        {
            try
            {
                Bitmap bmp = MelsaFen.Properties.Resources.welsavia_logo;
                if (bmp == null)
                    return;

                // The handle is freed in the finally block even if CreateBitmapSourceFromHBitmap
                // throws, so the GDI handle is not leaked.
                IntPtr hBitmap = bmp.GetHbitmap();
                try
                {
                    var source = Imaging.CreateBitmapSourceFromHBitmap(
                        hBitmap,
                        IntPtr.Zero,
                        Int32Rect.Empty,
                        BitmapSizeOptions.FromEmptyOptions());
                    imgLogo.Source = source;
                    imgLogo.Visibility = Visibility.Visible;
                }
                finally
                {
                    DeleteObject(hBitmap);
                }
            }
            catch
            {
                // logo yuklenemedi
            }
        }

        private void TabAbout_Click(object sender, RoutedEventArgs e)
        {
            ShowAboutPanel();
        }

        private void TabLicense_Click(object sender, RoutedEventArgs e)
        {
            // Guards against a click reaching the handler while the tab is disabled, which happens
            // for Arabic.
            if (!tabLicense.IsEnabled)
                return;

            if (_agreementThemedHtml == null)
            {
                var isArabic = string.Equals(TranslateHelper.choosenLanguage, "AR", StringComparison.OrdinalIgnoreCase);
                // Arabic gets a single space instead of the phone line that is injected into the
                // agreement HTML.
                var phoneLinePlaceholder = isArabic ? " " : "0212 555 01 00";
                _agreementThemedHtml = AboutUsAgreementProvider.LoadThemedDocument(phoneLinePlaceholder);
            }

            panelAbout.Visibility = Visibility.Collapsed;
            borderLicenseHost.Visibility = Visibility.Visible;
            Height = HeightLicense;
            MinHeight = 400;

            // One render pass so the collapsed browser has non-zero size before Navigate.
            Dispatcher.BeginInvoke(
                (Action)LoadAgreementIntoBrowser,
                DispatcherPriority.Loaded);
        }

        private void LoadAgreementIntoBrowser()
        {
            // Stores the path returned by the helper so the newest temp file is the one deleted on
            // close.
            _agreementTempPath = WpfHtmlDocumentTheming.NavigateBrowserToPreparedHtml(browser, _agreementThemedHtml, _agreementTempPath);
        }

        private void ShowAboutPanel()
        {
            panelAbout.Visibility = Visibility.Visible;
            borderLicenseHost.Visibility = Visibility.Collapsed;
            Height = HeightAbout;
            MinHeight = 320;
        }

        private void LinkWeb_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                Process.Start(e.Uri.AbsoluteUri);
            }
            catch
            {
                // browser acilamadi; yoksay
            }
            // Set even when Process.Start fails, so the Hyperlink does not try to navigate inside
            // the window.
            e.Handled = true;
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
                e.Handled = true;
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            // Cleans up the temp file from the last license load. The path is null if the tab was
            // never opened.
            WpfHtmlDocumentTheming.DeleteTempHtmlFile(_agreementTempPath);
            _agreementTempPath = null;
            base.OnClosed(e);
        }
    }
}
