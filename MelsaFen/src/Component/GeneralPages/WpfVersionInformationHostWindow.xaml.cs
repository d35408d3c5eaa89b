/*
 * Shows the release notes for the running major.minor version, using either a major-release layout
 * or a simpler line-based layout, both themed to match the app. All content and events come from
 * RootView; this window only fills it with data and reacts to its close, minimize and enter
 * events. Choosing "hide next time" adds the version to a comma-separated VERSIONINFOPAGE setting.
 */
using System;
using System.Windows;
using System.Windows.Input;
using MelsaFen.utils;

namespace MelsaFen.Component.GeneralPages
{
    public partial class WpfVersionInformationHostWindow : Window
    {
        public WpfVersionInformationHostWindow()
        {
            InitializeComponent();
            WpfToolWindowTheme.Prepare(this, true);
            System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(this);
        }

        public static void ShowDialogFromWinForms(System.Windows.Forms.IWin32Window winFormsOwner)
        {
            Program.EnsureWpfApplicationForHybridHost();

            var win = new WpfVersionInformationHostWindow();

            if (winFormsOwner != null && winFormsOwner.Handle != IntPtr.Zero)
            {
                var owner = new System.Windows.Interop.WindowInteropHelper(win)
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
            // The version key is major.minor, for example "4.2". The release notes are looked up
            // by this key.
            string appVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Major.ToString() + "." +
                                System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Minor.ToString();

            var notes = VersionReleaseNotesProvider.GetNotesForVersion(appVersion);

            // Tema
            RootView.ApplyTheme(ThemeHelper.IsDark);

            // İçerik
            if (notes.IsMajorRelease)
            {
                // Major releases get a hero layout with a feature list. Other releases show four
                // text lines and a critical flag.
                RootView.SetMajorReleaseData(appVersion, notes.HeroBadge, notes.HeroTitle, notes.HeroSubtitle, notes.Features, notes.FooterNote);
            }
            else
            {
                RootView.SetVersionData(appVersion, notes.Line1, notes.Line2, notes.Line3, notes.Line4, notes.IsCritical);
            }

            // Kapatma olayları
            RootView.CloseRequested += (_, __) => Close();
            // The handlers are attached after the content is set, so RootView events only reach
            // this window once Loaded has run.
            RootView.MinimizeRequested += (_, __) => WindowState = WindowState.Minimized;
            RootView.EnterClicked += RootView_EnterClicked;
        }

        private void RootView_EnterClicked(object sender, VersionInfoEventArgs e)
        {
            if (e.HideNextTime)
            {
                try
                {
                    var db = new DBOperations();
                    var appVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Major.ToString() + "." +
                                     System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Minor.ToString();

                    var tempVersion = db.GetSetting("VERSIONINFOPAGE");
                    // The setting builds up a list of versions to hide. An empty value becomes
                    // "4.2", and a later version is appended to give "4.2,4.3".
                    if (tempVersion == "")
                        db.UpdateSetting("VERSIONINFOPAGE", appVersion);
                    else
                        db.UpdateSetting("VERSIONINFOPAGE", tempVersion + "," + appVersion);
                }
                catch
                {
                    // ignore
                }
            }

            // The window closes whether or not the setting was saved, because any failure is
            // ignored.
            Close();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
                e.Handled = true;
            }
        }
    }
}
