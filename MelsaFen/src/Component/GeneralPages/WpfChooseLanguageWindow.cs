/*
 * Dialog for choosing the application language among Turkish, English and Arabic, stored in the
 * LANGUAGE setting as TR, EN and AR. Window_Loaded fills the combo box in that fixed order and
 * selects the entry matching the stored code, so list index and code must stay aligned. On save,
 * the code is written together with ChangeUnitName and then read back. Only when the stored value
 * matches the selection is the user told and the application restarted; otherwise the dialog just
 * closes.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using MelsaFen.utils;
using MelsaFen.utils.GardatixMessageBox;
using Application = System.Windows.Forms.Application;
using IWin32Window = System.Windows.Forms.IWin32Window;

namespace MelsaFen.Component.GeneralPages
{
    /// <summary>
    /// TR / EN / AR dil seçimi. Kaydet dili <see cref="DBOperations"/> ile yazar;
    /// kayıt doğrulanırsa uygulama yeniden başlatılır.
    /// Kapatma: Kaydet/İptal veya Esc. Uyarılar <see cref="utils.GardatixMessageBox.GardatixMessageBox"/> ile.
    /// </summary>
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "WPF XAML ile aynı ad: WpfChooseLanguageWindow")]
    public partial class WpfChooseLanguageWindow : Window
    {
        /// <summary>
        /// Parent for the restart notice shown after a successful save.
        /// </summary>
        private readonly IWin32Window _winFormsOwner;

        private readonly DBOperations _dbo = new DBOperations();

        private WpfChooseLanguageWindow(IWin32Window winFormsOwner)
        {
            _winFormsOwner = winFormsOwner;
            InitializeComponent();
            WpfToolWindowTheme.Prepare(this, true);
            System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(this);
        }

        /// <summary>WinForms penceresi ile modal; <paramref name="topMost"/> pencerenin en üstte kalmasını belirler.</summary>
        public static void ShowDialogFromWinForms(IWin32Window winFormsOwner, bool topMost = false)
        {
            Program.EnsureWpfApplicationForHybridHost();
            WpfChooseLanguageWindow window = new WpfChooseLanguageWindow(winFormsOwner);
            WpfThemeRuntime.ApplyCurrentModalColorsToWindow(window);
            // Topmost comes from the caller and defaults to false.
            window.Topmost = topMost;
            // With a valid WinForms handle, the dialog is owned by that window; otherwise it is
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

            Title = TranslateHelper.checkAndTranslate("Uygulama Dili");
            txtHeader.Text = TranslateHelper.checkAndTranslate("Uygulama Dili");
            lblPrompt.Text = TranslateHelper.checkAndTranslate("Dil");
            btnSave.Content = TranslateHelper.checkAndTranslate("Kaydet");
            btnCancel.Content = TranslateHelper.checkAndTranslate("İptal");

            // Items are cleared first so that repeated loads do not duplicate the three entries.
            cmbLanguage.Items.Clear();
            cmbLanguage.Items.Add(TranslateHelper.checkAndTranslate("Türkçe"));
            cmbLanguage.Items.Add(TranslateHelper.checkAndTranslate("İngilizce"));
            cmbLanguage.Items.Add(TranslateHelper.checkAndTranslate("Arapça"));

            // An unknown or missing code leaves nothing selected (index -1), so Save does nothing
            // until the user picks a language.
            string lang = _dbo.GetSetting("LANGUAGE");
            if (lang == "TR")
            {
                cmbLanguage.SelectedIndex = 0;
            }
            else if (lang == "EN")
            {
                cmbLanguage.SelectedIndex = 1;
            }
            else if (lang == "AR")
            {
                cmbLanguage.SelectedIndex = 2;
            }
            else
            {
                cmbLanguage.SelectedIndex = -1;
            }
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // With no selection nothing is written, and the dialog stays open.
            if (cmbLanguage.SelectedIndex < 0)
            {
                return;
            }

            if (cmbLanguage.SelectedIndex == 0)
            {
                _dbo.UpdateSetting("LANGUAGE", "TR");
                // The unit names are switched to the same language code as the setting.
                _dbo.ChangeUnitName("TR");
            }
            else if (cmbLanguage.SelectedIndex == 1)
            {
                _dbo.UpdateSetting("LANGUAGE", "EN");
                _dbo.ChangeUnitName("EN");
            }
            else if (cmbLanguage.SelectedIndex == 2)
            {
                _dbo.UpdateSetting("LANGUAGE", "AR");
                _dbo.ChangeUnitName("AR");
            }

            // Reading the setting back confirms the write took effect before restarting. If it did
            // not, the window only closes.
            string lang = _dbo.GetSetting("LANGUAGE");
            if ((lang == "TR" && cmbLanguage.SelectedIndex == 0) ||
                (lang == "EN" && cmbLanguage.SelectedIndex == 1) ||
                (lang == "AR" && cmbLanguage.SelectedIndex == 2))
            {
                GardatixMessageBox.Show(
                    _winFormsOwner,
                    "\n\n" + string.Format(TranslateHelper.checkAndTranslate("Uygulama dili değiştirildi. Değişikliklerin aktif olabilmesi için uygulama yeniden başlatılıyor."), Array.Empty<object>()),
                    string.Format(TranslateHelper.checkAndTranslate("Uyarı!"), Array.Empty<object>()),
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Asterisk,
                    true);
                // A new instance is started from the same executable, and the current WinForms
                // application is told to exit. The return skips Close on this path.
                Process.Start(Application.ExecutablePath);
                Application.Exit();
                return;
            }

            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape is caught in the tunnelling preview phase and marked handled, so it closes
            // the dialog without reaching the focused control.
            if (e.Key == Key.Escape)
            {
                Close();
                e.Handled = true;
            }
        }
    }
}
