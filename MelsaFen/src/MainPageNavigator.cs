using System;
using System.Linq;
using System.Windows.Forms;
using MelsaFen.utils;

namespace MelsaFen
{
    /// <summary>
    /// MainPage host navigation
    /// </summary>
    public static class MainPageNavigator
    {
        /// <summary>
        /// Modul form/pencere kapanınca ana ekranı yeniden goster.
        /// </summary>
        public static void ShowMainPageAfterChildClose(Form child)
        {
            if (child == null)
                return;

            // The owner form is tried first, then a visible open MainPage, then any undisposed
            // one. A new MainPage is created only when none exists.
            var main = child.Owner as MainPage;
            if (main != null)
            {
                main.ShowInTaskbar = true;
                // Show comes before Activate and BringToFront so they act on a visible window.
                main.Show();
                main.ApplyWorkingAreaBounds();
                main.Activate();
                main.BringToFront();
                return;
            }

            // Fallback: any open MainPage instance.
            var mainForms = Application.OpenForms.OfType<MainPage>().ToList();
            var mainPage = mainForms.LastOrDefault(m => m.Visible && !m.IsDisposed) ?? mainForms.LastOrDefault(m => !m.IsDisposed);
            if (mainPage != null)
            {
                mainPage.ShowInTaskbar = true;
                mainPage.Show();
                mainPage.ApplyWorkingAreaBounds();
                mainPage.Activate();
                mainPage.BringToFront();
                return;
            }

            // Last fallback: create a new MainPage instance.
            ThemeHelper.ReloadFromDatabase();
            new MainPage().Show();
        }

        /// <summary>
        /// Kasa satış ekranından çıkış: giriş ekranı açılır, ana ekran kapatılır.
        /// </summary>
        public static void ExitToLoginFromCashierSales(SalesPage salesPage)
        {
            var main = salesPage?.Owner as MainPage ?? Application.OpenForms.OfType<MainPage>().FirstOrDefault();
            if (main == null)
                return;

            // The flag is set before main.Close so it is already in place while the main page
            // closes.
            main.SuppressExitOnCloseForCashierFlow = true;
            main.Hide();

            var login = new LoginPage
            {
                ShowInTaskbar = true,
                WindowState = FormWindowState.Maximized
            };
            // The login form is shown before the main page closes, so an open form remains
            // throughout.
            login.Show();
            login.Activate();

            // WinForms closes owned forms together with their owner. Detaching keeps salesPage
            // from being closed by main.Close.
            if (salesPage != null)
                salesPage.Owner = null;
            main.Close();
        }
       
        /// <summary>
        /// Ana ekran gecisi
        /// </summary>
        public static void OpenChildFormNonModal(MainPage main, Form child, bool restoreMainWhenChildCloses = true)
        {
            if (main == null || child == null)
                return;

            child.ShowInTaskbar = true;
            // SalesPage always gets this title, replacing any existing one. Other forms get it
            // only when their title is blank.
            if (string.IsNullOrWhiteSpace(child.Text) || child is SalesPage)
            {
                var appBase = "TrendPOS";
                child.Text = appBase + " — Satış";
            }

            // SalesPage kendi tam ekran yerleşimini yapıyor.
            if (!(child is SalesPage))
            {
                child.WindowState = FormWindowState.Maximized;
            }

            child.Show();
            // Activation errors are ignored because the form is already shown.
            try
            {
                child.Activate();
                child.BringToFront();
            }
            catch
            {
            }
        }

        public static void OpenWpfWindow(MainPage main, Func<System.Windows.Window> createWindow)
        {
            if (main == null || createWindow == null)
                return;

            // Hibrit host'ta WPF Application.Current hazır olmayabilir; burada application'ı hazırla.
            Program.EnsureWpfApplicationForHybridHost();

            // createWindow runs only after the WPF application is prepared, and a null window is
            // ignored.
            var window = createWindow();
            if (window == null)
                return;
            MelsaFen.utils.WpfWindowPlacementHelper.MaximizeModuleToWorkArea(window);
            window.ShowInTaskbar = true;
            window.Show();
            try
            {
                // WPF Show() pencereyi her zaman öne getirmeyebilir.
                window.Activate();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Ayarlar / sadakat vb. Windows formlari — form pencereleri ana ekrandan bagimsiz acilir.
        /// </summary>
        public static void ShowOwnedModalAndRestoreMain(MainPage main, Form dialog)
        {
            // Opens the form non-modally through OpenChildFormNonModal. No owner is set and the
            // call returns at once.
            OpenChildFormNonModal(main, dialog);
        }
    }
}
