/*
 * Modal help window for the report screen that shows a fixed HTML text, held in the class, inside
 * a browser control. It can be opened from WinForms, where the WinForms window becomes the native
 * owner. It can also be opened from WPF, where it is centered on its owner or on screen.
 * Window_Loaded translates the captions, themes the HTML and loads it through a temporary file,
 * and OnClosed deletes that file. Escape and the close button both just close the window.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using MelsaFen.utils;
using Application = System.Windows.Forms.Application;
using IWin32Window = System.Windows.Forms.IWin32Window;

namespace MelsaFen.Component.GeneralPages
{
    /// <summary>
    /// Rapor sayfası yardım penceresi (WPF). Modal bir <see cref="Window"/> olarak çalışır;
    /// <see cref="System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop"/> ile
    /// içerideki WebBrowser/zengin içeriği Tab, okla geçiş ve kısayollar ele alınır.
    /// Kapatma: Esc veya Kapat (Kapat WinForms ile uyumlu şekilde pencereyi kapatır).
    /// </summary>
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "WPF XAML ile aynı ad: WpfReportPageInfoWindow")]
    public partial class WpfReportPageInfoWindow : Window
    {
        /// <summary>Rapor ekranı yardım metninin HTML gövdesi.</summary>
        private const string HelpHtmlBody =
            "<html>\r\n<head>\r\n<meta http-equiv=\"X-UA-Compatible\" content=\"IE=edge\"/>\r\n</head>\r\n<body lang=\"TR\" style=\"tab-interval:35.4pt\">\r\n<div class=\"WordSection1\">\r\n<p class=\"MsoNormal\" style=\"text-align:justify\">\r\n<span style=\"font-family:'Segoe UI',sans-serif\">\r\n<b>1.</b> Rapor ekranına ilk giriş yapıldığında aynı günün raporu gözükür.\r\n</span></p>\r\n<p class=\"MsoNormal\" style=\"text-align:justify\">\r\n<span style=\"font-family:'Segoe UI',sans-serif\">\r\n<b>2.</b> İstenilen tarihler girildiğinde o tarih aralığındaki raporlar gösterilir.\r\n</span></p>\r\n<p class=\"MsoNormal\" style=\"text-align:justify\">\r\n<span style=\"font-family:'Segoe UI',sans-serif\">\r\n<b>3.</b> Boş kutucuklar ile kategori seçimi yapılır ve raporla tuşuna basılır bu durumda sadece seçilen kategorideki ürün satışları gösterilir.\r\n</span></p>\r\n<p class=\"MsoNormal\" style=\"text-align:justify\">\r\n<span style=\"font-family:'Arial',sans-serif\">\r\n<b>4.</b> Ürün adı yazılarak sadece o ürünün satışları raporlanabilir.\r\n</span></p>\r\n<p class=\"MsoNormal\" style=\"text-align:justify\">\r\n<span style=\"font-family:'Arial',sans-serif\">\r\n<b>4.</b> Ürün bazlı filtreleme işleminde Nakit ve K.Kartı toplamlarını etkilememektedir ve ürünlerin sepet toplamlarını göstermektedir. Satış ve Kar Toplamı, filtrelenen ürünlerin toplamlarını vermektedir.\r\n</span></p>\r\n</div>\r\n</body>\r\n</html>";

        /// <summary>
        /// Temporary HTML file path returned by the browser helper. It is deleted and reset to null
        /// in OnClosed.
        /// </summary>
        private string _htmlTempPath;

        /// <summary>
        /// Both static entry points create the window through this constructor, which sets up the
        /// theme before any owner is assigned.
        /// </summary>
        public WpfReportPageInfoWindow()
        {
            InitializeComponent();
            WpfToolWindowTheme.Prepare(this, true);
            System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(this);
        }

        /// <summary>WinForms sahibi ile merkezlenmiş modal gösterim.</summary>
        public static void ShowDialogFromWinForms(IWin32Window winFormsOwner)
        {
            // Ensures a WPF Application exists before the window is created in the hybrid host.
            Program.EnsureWpfApplicationForHybridHost();
            WpfReportPageInfoWindow window = new WpfReportPageInfoWindow();
            WpfThemeRuntime.ApplyCurrentModalColorsToWindow(window);
            // Only a non-zero WinForms handle is set as owner, and this method sets no startup
            // location.
            if (winFormsOwner != null && winFormsOwner.Handle != IntPtr.Zero)
            {
                new WindowInteropHelper(window) { Owner = winFormsOwner.Handle };
            }

            window.ShowDialog();
        }

        public static void ShowDialogFromWpf(Window owner)
        {
            Program.EnsureWpfApplicationForHybridHost();
            WpfReportPageInfoWindow window = new WpfReportPageInfoWindow();
            WpfThemeRuntime.ApplyCurrentModalColorsToWindow(window);
            // A WPF owner lets the dialog center on it. With no owner, it is centered on screen.
            if (owner != null)
            {
                window.Owner = owner;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            window.ShowDialog();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Colours are applied again on load. If that throws, the window keeps the look it
                // was created with.
                WpfThemeRuntime.ApplyCurrentModalColorsToWindow(this);
            }
            catch
            {
                /* pencere kayıtlı görünümde kalır */
            }

            Title = TranslateHelper.checkAndTranslate("Yardım");
            txtTitle.Text = TranslateHelper.checkAndTranslate("Yardım");
            btnClose.Content = TranslateHelper.checkAndTranslate("Kapat");
            txtEscHint.Text = TranslateHelper.checkAndTranslate("Esc — Kapat");

            try
            {
                // The HTML is themed first, then written to a temporary file for the browser, and
                // the returned path is kept for deletion in OnClosed. On failure, the browser
                // stays empty.
                _htmlTempPath = WpfHtmlDocumentTheming.NavigateBrowserToPreparedHtml(
                    browser,
                    WpfHtmlDocumentTheming.PrepareThemedHtml(HelpHtmlBody),
                    _htmlTempPath);
            }
            catch
            {
                /* tarayıcı hatası: içerik boş kalır, Esc kapatır */
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // Removes the temporary file before the base closing logic runs, then clears the
            // field.
            WpfHtmlDocumentTheming.DeleteTempHtmlFile(_htmlTempPath);
            _htmlTempPath = null;

            base.OnClosed(e);
        }

        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Handled in the tunnelling preview phase, before the focused element sees the key.
            // Marking it handled stops further routing.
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
    }
}
