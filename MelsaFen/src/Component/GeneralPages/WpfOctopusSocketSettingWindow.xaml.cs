/*
 * Edits an IP address and port held in two static properties shared by every instance.
 * ShowDialogFromWinForms opens the window modally over a WinForms form, Window_Loaded fills the
 * fields and lists SalesPage.sendingBarcodes, and only BtnOk_Click writes the statics back, after
 * validating the port.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using MelsaFen.utils;

namespace MelsaFen.Component.GeneralPages
{
    /// <summary>
    /// Octopus soket bağlantısı için IP / port ayar penceresi.
    /// </summary>
    public partial class WpfOctopusSocketSettingWindow : Window
    {
        /// <summary>
        /// Static values last for the whole process and change only when OK is accepted with a
        /// valid port.
        /// </summary>
        public static string IpNumber { get; set; } = "127.0.0.1";

        public static string Port { get; set; } = "28015";

        public WpfOctopusSocketSettingWindow()
        {
            InitializeComponent();
            WpfToolWindowTheme.Prepare(this, true);
            System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(this);
        }

        /// <summary>
        /// WinForms sahibinden modal açılır; sahip tanıtıcısı WPF penceresine bağlanır, sahip yoksa ekran ortasında açılır.
        /// </summary>
        public static bool? ShowDialogFromWinForms(System.Windows.Forms.IWin32Window winFormsOwner)
        {
            Program.EnsureWpfApplicationForHybridHost();
            var w = new WpfOctopusSocketSettingWindow();
            WpfThemeRuntime.ApplyCurrentModalColorsToWindow(w);
            // Setting the WPF window's owner to the WinForms handle keeps it above that form;
            // without a usable handle it opens centered on screen.
            if (winFormsOwner != null && winFormsOwner.Handle != IntPtr.Zero)
            {
                var interop = new System.Windows.Interop.WindowInteropHelper(w);
                interop.Owner = winFormsOwner.Handle;
            }
            else
                w.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            return w.ShowDialog();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try { WpfThemeRuntime.ApplyCurrentModalColorsToWindow(this); } catch { }

            // Blank stored values fall back to the defaults; null barcode items appear as empty
            // lines.
            txtIp.Text = string.IsNullOrWhiteSpace(IpNumber) ? "127.0.0.1" : IpNumber;
            txtPort.Text = string.IsNullOrWhiteSpace(Port) ? "28015" : Port;
            lstBarcodes.Items.Clear();
            foreach (var line in SalesPage.sendingBarcodes)
                lstBarcodes.Items.Add(line?.ToString() ?? "");
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Setting DialogResult closes the modal window with false, the same result as Cancel.
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                DialogResult = false;
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            string p = txtPort.Text.Trim();
            // The port must parse as an invariant-culture integer from 1 to 65535; for example "
            // 8080 " is trimmed and accepted, while 0 or 70000 shows a warning and leaves the
            // dialog open. The IP text is saved trimmed, as typed.
            if (!int.TryParse(p, System.Globalization.NumberStyles.Integer, CultureInfo.InvariantCulture, out int portVal) || portVal < 1 || portVal > 65535)
            {
                ThemedMessageBox.Show(this, "Geçerli bir port numarası girin (1–65535).", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning, true);
                return;
            }

            IpNumber = txtIp.Text.Trim();
            Port = p;
            DialogResult = true;
        }
    }
}
