/*
 * Modal help window that shows a title and an HTML document supplied by the caller. Window_Loaded
 * translates the title and captions, themes the HTML and loads it into the browser through a
 * temporary file whose path is stored. OnClosed deletes that file when the window closes. Browser
 * or theming failures are swallowed, so the window still opens and can be closed with Escape.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using MelsaFen.utils;
using IWin32Window = System.Windows.Forms.IWin32Window;

namespace MelsaFen.Component.GeneralPages
{
    /// <summary>
    /// Başlık ve HTML içerikli yardım penceresi; WebBrowser içeriği <see cref="WpfHtmlDocumentTheming"/> ile temalanır.
    /// </summary>
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "WPF XAML ile aynı ad: WpfPageInfoWindow")]
    public partial class WpfPageInfoWindow : Window
    {
        private readonly string _windowTitle;

        private readonly string _htmlDocument;

        /// <summary>
        /// Path of the temporary HTML file created for the browser. It stays null until loading
        /// succeeds and is reset to null after OnClosed.
        /// </summary>
        private string _htmlTempPath;

        private WpfPageInfoWindow(string windowTitle, string htmlDocument)
        {
            // Null arguments fall back to a default title and an empty HTML page. A
            // whitespace-only title is replaced again in Window_Loaded.
            _windowTitle = windowTitle ?? "Yardım";
            _htmlDocument = htmlDocument ?? "<html><body></body></html>";
            InitializeComponent();
            WpfToolWindowTheme.Prepare(this, true);
            System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(this);
        }

        /// <summary>WinForms üst penceresinde modal olarak açar.</summary>
        public static void ShowDialogFromWinForms(IWin32Window winFormsOwner, string title, string htmlDocument)
        {
            Program.EnsureWpfApplicationForHybridHost();
            WpfPageInfoWindow window = new WpfPageInfoWindow(title, htmlDocument);
            WpfThemeRuntime.ApplyCurrentModalColorsToWindow(window);
            // With a usable WinForms handle, the dialog is owned by that window; otherwise it is
            // centered on screen.
            if (winFormsOwner != null && winFormsOwner.Handle != IntPtr.Zero)
            {
                new WindowInteropHelper(window) { Owner = winFormsOwner.Handle };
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
                WpfThemeRuntime.ApplyCurrentModalColorsToWindow(this);
            }
            catch
            {
                /* pencere kayıtlı görünümde kalır */
            }

            string winTitle = string.IsNullOrWhiteSpace(_windowTitle) ? "Yardım" : _windowTitle;
            Title = TranslateHelper.checkAndTranslate(winTitle);
            txtTitle.Text = TranslateHelper.checkAndTranslate(winTitle);
            btnClose.Content = TranslateHelper.checkAndTranslate("Kapat");
            txtEscHint.Text = TranslateHelper.checkAndTranslate("Esc — Kapat");

            try
            {
                // The current path is passed in and the returned one is kept, so OnClosed can
                // remove the file afterwards.
                _htmlTempPath = WpfHtmlDocumentTheming.NavigateBrowserToPreparedHtml(
                    browser,
                    WpfHtmlDocumentTheming.PrepareThemedHtml(_htmlDocument),
                    _htmlTempPath);
            }
            catch
            {
                /* tarayıcı hatası: içerik boş kalır, Esc kapatır */
            }
        }

        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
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
            // Removes the temporary HTML file written for the browser, then clears the field.
            WpfHtmlDocumentTheming.DeleteTempHtmlFile(_htmlTempPath);
            _htmlTempPath = null;

            base.OnClosed(e);
        }
    }
}
