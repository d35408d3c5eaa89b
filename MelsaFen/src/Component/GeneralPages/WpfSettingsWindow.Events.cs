/*
 * Handles two settings-window events: a timer tick that refreshes the mobile-access status and
 * paired-device list, and a button that downloads sample product images. The download handler asks
 * the user to confirm, then locks the button and shows a progress bar. It runs the downloader on a
 * worker thread, which reports progress through a callback marshalled onto the UI dispatcher. When
 * the work ends, it shows a colour-coded summary in the status label and a message box. A running
 * flag blocks re-entry until the finally block clears it.
 */
using System;
using System.Windows;
using System.Windows.Media;
using MelsaFen.Business;
using MelsaFen.utils;
using MelsaFen.utils.Restaurant;

namespace MelsaFen.Component.GeneralPages
{
    public partial class WpfSettingsWindow
    {
        // =====================================================
        // Event Handlers
        // =====================================================

        private async void MobileAccessRefreshTimer_Tick(object s, EventArgs ev) { if (scrMobileAccess?.Visibility == Visibility.Visible) { RefreshMobileBridgeStatusUi(); await RefreshPairedDevicesListAsync().ConfigureAwait(true); } }

        // === Bölüm: Örnek Resimler ===

        private bool _sampleImageRunning;

        private async void btnDownloadSampleImages_Click(object sender, RoutedEventArgs e)
        {
            // Because an async void handler returns to the dispatcher at its first await, a second
            // click could start a parallel download; this flag turns such clicks into no-ops until
            // the first run finishes.
            if (_sampleImageRunning) return;
            _sampleImageRunning = true;

            bool overwrite = chkSampleOverwrite?.IsChecked == true;
            string msg = overwrite
                ? "Mevcut tüm örnek ürün resimleri internetten yeniden indirilip ÜZERİNE YAZILACAK. Devam edilsin mi?"
                : "Mevcut resmi olmayan örnek ürünler için internetten resim indirilecek (~30-40 ürün, birkaç MB). Devam edilsin mi?";
            if (ThemedMessageBox.Show(this, msg, "Örnek Resimleri İndir",
                    MessageBoxButton.YesNo, MessageBoxImage.Question)
                != MessageBoxResult.Yes)
            {
                // The flag must be cleared here because this early return happens before the try,
                // so the finally block never runs.
                _sampleImageRunning = false;
                return;
            }

            try
            {
                btnDownloadSampleImages.IsEnabled = false;
                pbSampleImage.Visibility = Visibility.Visible;
                pbSampleImage.Value = 0;
                lblSampleImageStatus.Foreground = (Brush)FindResource("AccentBlueBrush");
                lblSampleImageStatus.Text = "Hazırlanıyor…";

                // The downloader calls this on its worker thread. BeginInvoke queues the label and
                // bar updates onto the UI thread without blocking the worker. For example, cur 12
                // and total 40 set the bar to 30, while total 0 skips the bar so no division by
                // zero occurs.
                void Progress(int cur, int total, string name, bool success, string source)
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (total > 0) pbSampleImage.Value = (cur / (double)total) * 100.0;
                        string mark = success ? "✔" : "✖";
                        string srcTag = string.IsNullOrEmpty(source) ? "" : " (" + source + ")";
                        lblSampleImageStatus.Text =
                            "[" + cur + "/" + total + "] " + mark + " " + name + srcTag;
                    }));
                }

                // Task.Run with an async lambda unwraps the inner task, so awaiting it yields the
                // downloader's result. ConfigureAwait(true) resumes on the UI thread, which the
                // control updates below require.
                var result = await System.Threading.Tasks.Task.Run(() =>
                    SampleProductImageDownloader.DownloadForSeedAsync(overwrite, Progress))
                    .ConfigureAwait(true);

                // Forces the bar to full whatever the last queued progress report was.
                pbSampleImage.Value = 100;
                // A zero total means no seed product matched. The first error and any diagnostic
                // lines are appended so the user can see why.
                if (result.Total == 0)
                {
                    lblSampleImageStatus.Foreground = Brushes.OrangeRed;
                    string firstErr = result.Errors.Count > 0 ? "\n\n" + result.Errors[0] : "";
                    if (result.Diagnostics.Count > 0)
                        firstErr += "\n\nÖrnek eşleşmeyen ürünler:\n  • " + string.Join("\n  • ", result.Diagnostics);
                    lblSampleImageStatus.Text = "Eşleşme yok. Detay için bilgi penceresine bakın.";
                    ThemedMessageBox.Show(this,
                        "Eşleşen seed ürünü bulunamadı." + firstErr,
                        "Örnek Resimler", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    string summary =
                        "Tamamlandı · Toplam: " + result.Total +
                        " · İndirilen: " + result.Downloaded +
                        " · Atlanan: " + result.Skipped +
                        " · Başarısız: " + result.Failed;
                    string sources =
                        "Kaynaklar → TheMealDB: " + result.FromMealDb +
                        " · Wikipedia: " + result.FromWikipedia +
                        " · Openverse: " + result.FromOpenverse;

                    // TryFindResource returns null instead of throwing when the brush is missing,
                    // so LimeGreen serves as a fallback. FindResource on the earlier line would
                    // throw in that case.
                    lblSampleImageStatus.Foreground = result.Failed > 0 ? Brushes.OrangeRed
                        : ((Brush)TryFindResource("AccentGreenBrush") ?? Brushes.LimeGreen);
                    lblSampleImageStatus.Text = summary;

                    string body = summary + "\n" + sources;
                    if (result.Errors.Count > 0) body += "\n\nİlk hata: " + result.Errors[0];
                    ThemedMessageBox.Show(this, body,
                        "Örnek Resimler",
                        MessageBoxButton.OK,
                        result.Failed > 0 ? MessageBoxImage.Warning : MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged. Errors from the download or from any of the UI
                // updates above all end up here.
                Logger.Error("btnDownloadSampleImages_Click", ex.Message);
                lblSampleImageStatus.Foreground = Brushes.OrangeRed;
                lblSampleImageStatus.Text = "Hata: " + ex.Message;
                ThemedMessageBox.Show(this,
                    "Örnek resim indirme hatası:\n" + ex.Message,
                    "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Runs after success, a handled failure, or a caught exception, so the button and
                // the re-entry flag are always restored.
                btnDownloadSampleImages.IsEnabled = true;
                _sampleImageRunning = false;
            }
        }

    }
}
