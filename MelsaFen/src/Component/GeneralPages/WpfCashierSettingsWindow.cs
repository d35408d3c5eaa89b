/*
 * Dialog that turns three cashier permissions (report, stock and account screens) on or off as a
 * group. It is opened from WinForms through ShowDialogFromWinForms, which makes the WinForms
 * window its owner. Window_Loaded translates the labels and reads each setting. BtnSave_Click
 * writes them back as "1" or "0" and confirms with a message box before closing. Escape, Cancel
 * and the close button close the dialog without saving.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using MelsaFen.utils;
using MelsaFen.utils.GardatixMessageBox;
using IWin32Window = System.Windows.Forms.IWin32Window;

namespace MelsaFen.Component.GeneralPages
{
    /// <summary>
    /// Üç onay kutucuğu CASHIERREPORT, CASHIERSTOCK ve CASHIERONCREDIT ayarlarını okur ve yazar.
    /// Uyarı GardatixMessageBox ile.
    /// </summary>
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "WPF XAML ile aynı ad: WpfCashierSettingsWindow")]
    public partial class WpfCashierSettingsWindow : Window
    {
        /// <summary>
        /// Kept so the confirmation message box shown after saving is parented to the same WinForms
        /// window.
        /// </summary>
        private readonly IWin32Window _winFormsOwner;

        private readonly DBOperations _dbo = new DBOperations();

        private WpfCashierSettingsWindow(IWin32Window winFormsOwner)
        {
            _winFormsOwner = winFormsOwner;
            InitializeComponent();
            WpfToolWindowTheme.Prepare(this, true);
            // Lets keyboard input reach this WPF window while it runs inside the WinForms message
            // loop.
            System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(this);
        }

        /// <summary>WinForms akışı: sahip pencere modal merkezi.</summary>
        public static void ShowDialogFromWinForms(IWin32Window winFormsOwner)
        {
            // Must run before the window is built so that a WPF Application exists in the hybrid
            // host.
            Program.EnsureWpfApplicationForHybridHost();
            WpfCashierSettingsWindow window = new WpfCashierSettingsWindow(winFormsOwner);
            WpfThemeRuntime.ApplyCurrentModalColorsToWindow(window);
            if (winFormsOwner != null && winFormsOwner.Handle != System.IntPtr.Zero)
            {
                // Making the WinForms window the native owner keeps the dialog above it. Without a
                // usable handle, the dialog is centered on screen instead.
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

            Title = TranslateHelper.checkAndTranslate("Kasiyer Yetkisi");
            txtHeader.Text = TranslateHelper.checkAndTranslate("Kasiyer Yetkisi");
            lblGroup.Text = TranslateHelper.checkAndTranslate("Kasiyerlerin Yetki Alanı");
            txtInfo.Text =
                TranslateHelper.checkAndTranslate(
                    "Ana ekranda hangi kutucukların görüneceğini kullanıcı başına «Kullanıcı Ekle / Düzenle» ekranından seçebilirsiniz. Bu menü, eski veritabanlarında kutu kaydı olmayan kasiyerler için stok, rapor ve cari erişimini (WinForms araç çubuğu ile uyumlu) toplu açar/kapatır.");
            chkReport.Content = TranslateHelper.checkAndTranslate("Rapor Ekranı");
            chkStock.Content = TranslateHelper.checkAndTranslate("Stok Ekranı");
            chkOnCredit.Content = TranslateHelper.checkAndTranslate("Cari Ekranı");
            btnSave.Content = TranslateHelper.checkAndTranslate("Ekle");
            btnCancel.Content = TranslateHelper.checkAndTranslate("İptal");

            // Only the exact string "1" checks a box. A missing setting or any other value leaves
            // it unchecked.
            chkReport.IsChecked = _dbo.GetSetting("CASHIERREPORT") == "1";
            chkStock.IsChecked = _dbo.GetSetting("CASHIERSTOCK") == "1";
            chkOnCredit.IsChecked = _dbo.GetSetting("CASHIERONCREDIT") == "1";
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // An indeterminate (null) check state is saved as "0".
            _dbo.UpdateSetting("CASHIERREPORT", chkReport.IsChecked.GetValueOrDefault() ? "1" : "0");
            _dbo.UpdateSetting("CASHIERSTOCK", chkStock.IsChecked.GetValueOrDefault() ? "1" : "0");
            _dbo.UpdateSetting("CASHIERONCREDIT", chkOnCredit.IsChecked.GetValueOrDefault() ? "1" : "0");

            // The window closes only when the message box returns OK.
            if (GardatixMessageBox.Show(
                    _winFormsOwner,
                    string.Format(TranslateHelper.checkAndTranslate("Yetkiler değiştirildi."), System.Array.Empty<object>()),
                    string.Format(TranslateHelper.checkAndTranslate("Bilgi!"), System.Array.Empty<object>()),
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Asterisk,
                    true) == System.Windows.Forms.DialogResult.OK)
            {
                Close();
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // PreviewKeyDown tunnels, so Escape is caught before the focused control can consume
            // it. Marking it handled stops further routing.
            if (e.Key == Key.Escape)
            {
                Close();
                e.Handled = true;
            }
        }
    }
}
