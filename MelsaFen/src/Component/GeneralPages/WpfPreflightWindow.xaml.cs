/*
 * Runs the InstallPreflight checks when the window loads and again on each Recheck, turns each
 * result into a Row for the list, and sets the summary text and its color. Continue stays disabled
 * only when the report has a blocker. If running the checks throws, the error is logged and
 * Continue is allowed anyway. Proceed is set only by the Continue button, and the caller reads it
 * after the dialog closes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using MelsaFen.Business;
using MelsaFen.utils;
using MelsaFen.utils.Register;

namespace MelsaFen.Component.GeneralPages
{
    /// <summary>
    /// Kurulum öncesi kontrollerin sonuçlarını listeleyen pencere.
    /// </summary>
    public partial class WpfPreflightWindow : Window
    {
        /// <summary>Kullanıcı "Devam Et"'e bastığında true.</summary>
        public bool Proceed { get; private set; }

        public WpfPreflightWindow()
        {
            InitializeComponent();
            WpfToolWindowTheme.Prepare(this);
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            await RunChecksAsync().ConfigureAwait(true);
        }

        private async void BtnRecheck_Click(object sender, RoutedEventArgs e)
        {
            await RunChecksAsync().ConfigureAwait(true);
        }

        private void BtnContinue_Click(object sender, RoutedEventArgs e)
        {
            Proceed = true;
            this.DialogResult = true;
            Close();
        }

        private async System.Threading.Tasks.Task RunChecksAsync()
        {
            // Both buttons are disabled during a run, so Recheck cannot start a second run and
            // Continue cannot act on results that are being replaced.
            btnRecheck.IsEnabled = false;
            btnContinue.IsEnabled = false;
            txtSummary.Text = "Kontroller çalışıyor…";
            // Clears the old rows so they are not shown while the new checks run.
            lstChecks.ItemsSource = null;

            InstallPreflight.Report report = null;
            try
            {
                report = await InstallPreflight.RunAsync().ConfigureAwait(true);
            }
            catch (System.Exception ex)
            {
                // The full exception is logged and report stays null, which leads to the fallback
                // below.
                Logger.Error("WpfPreflightWindow", ex.ToString());
            }

            btnRecheck.IsEnabled = true;
            // A null report, from an exception or from RunAsync itself, still lets the user
            // continue.
            if (report == null)
            {
                txtSummary.Text = "Kontroller çalıştırılamadı — kuruluma devam edebilirsiniz.";
                btnContinue.IsEnabled = true;
                return;
            }

            var rows = new List<Row>(report.Checks.Count);
            foreach (var c in report.Checks)
            {
                rows.Add(ToRow(c));
            }
            lstChecks.ItemsSource = rows;

            // When both flags are set, the blocker branch wins and Continue stays disabled.
            if (report.HasBlocker)
            {
                txtSummary.Text =
                    "Kuruluma engel olan bir sorun var. " +
                    "Yukarıdaki açıklamayı uygulayıp \"Tekrar Kontrol Et\" deyin.";
                // No fallback key is given here, so a missing DangerColor resource gives gray.
                txtSummary.Foreground = Brush("DangerColor");
                btnContinue.IsEnabled = false;
            }
            else if (report.HasWarning)
            {
                txtSummary.Text =
                    "Kuruluma devam edebilirsiniz, ancak yukarıdaki uyarılara göz atın.";
                txtSummary.Foreground = Brush("AccentOrangeBrush", "TextMutedBrush");
                btnContinue.IsEnabled = true;
            }
            else
            {
                txtSummary.Text = "Her şey hazır. Kayıt ekranına geçebilirsiniz.";
                txtSummary.Foreground = Brush("AccentGreenBrush", "TextMutedBrush");
                btnContinue.IsEnabled = true;
            }
        }

        private Row ToRow(InstallPreflight.CheckResult check)
        {
            // Warning gets "!" in orange, falling back to the danger color. Error gets "✖" in the
            // danger color. Every other severity gets "✔" in green, falling back to muted.
            string icon;
            Brush color;
            switch (check.Severity)
            {
                case FieldSeverity.Warning:
                    icon = "!";
                    color = Brush("AccentOrangeBrush", "DangerColor");
                    break;
                case FieldSeverity.Error:
                    icon = "✖";
                    color = Brush("DangerColor");
                    break;
                default:
                    icon = "✔";
                    color = Brush("AccentGreenBrush", "TextMutedBrush");
                    break;
            }
            return new Row
            {
                Icon = icon,
                Title = check.Title,
                Detail = check.Detail,
                Remedy = check.Remedy,
                Color = color,
            };
        }

        /// <summary>Dinamik tema rengi çözümü (uygulama tema sözlüğü açılmadan fallback sağlar).</summary>
        private Brush Brush(string key, string fallbackKey = null)
        {
            // Tries key, then fallbackKey, then gray, so callers never get a null brush.
            var b = TryFindResource(key) as Brush;
            if (b == null && fallbackKey != null)
            {
                b = TryFindResource(fallbackKey) as Brush;
            }
            return b ?? Brushes.Gray;
        }

        /// <summary>
        /// One list item per check result, used as the list's item source.
        /// </summary>
        public sealed class Row
        {
            public string Icon { get; set; }
            public string Title { get; set; }
            public string Detail { get; set; }
            public string Remedy { get; set; }
            public Brush Color { get; set; }

            /// <summary>
            /// Collapsed for a null, empty or whitespace remedy, so rows without one take no space.
            /// </summary>
            public Visibility RemedyVisibility =>
                string.IsNullOrWhiteSpace(this.Remedy) ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
