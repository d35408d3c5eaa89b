/*
 * Shows a modal update window that reads the server's update description, downloads the updater
 * package, checks its MD5 and launches the updater. Window_Loaded fills in the heading and release
 * notes, hooks the static ServerHelper progress event and starts Start on a BackgroundWorker.
 * Start refreshes _xmlModel and then calls DownloadAndStartUpdater, which retries the download,
 * extracts the zip into the updater folder under the startup path and hands off to StartUpdater.
 * Progress callbacks and failure messages arrive off the UI thread and are marshalled through the
 * Dispatcher. ShowDialogStandalone wraps the window in a full-screen dimmed backdrop.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using MelsaFen.Business;
using MelsaFen.Business.Models;
using MelsaFen.Props;
using MelsaFen.utils;

namespace MelsaFen.Component.GeneralPages
{
    /// <summary>
    /// Güncelleme paketini indirip doğrulayan ve güncelleyiciyi başlatan WPF penceresi.
    /// </summary>
    public partial class WpfFenriraUpdateWindow : Window
    {
        /// <summary>
        /// Total tries in DownloadAndStartUpdater, counting the first one; each try writes to a new
        /// local file name.
        /// </summary>
        private const int UpdaterDownloadMaxAttempts = 3;
        /// <summary>
        /// The initial empty instance is replaced in Start before DownloadAndStartUpdater reads
        /// UpdaterApplication from it, so that order must be kept.
        /// </summary>
        private XMLModel _xmlModel = new XMLModel();

        public WpfFenriraUpdateWindow()
        {
            InitializeComponent();
            WpfToolWindowTheme.Prepare(this, true);
            System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(this);
            // The handler is attached to a static event in Window_Loaded; detaching it on close
            // stops the static event from holding this window and from updating controls of a
            // closed window.
            Closed += delegate
            {
                ServerHelper.DownloadProgressEvent -= ServerHelper_DownloadProgressEvent;
            };
        }

        /// <summary>
        /// Yarı saydam arka plan penceresi üzerinde tek seferlik modal gösterim.
        /// </summary>
        public static void ShowDialogStandalone()
        {
            // The WPF application host is ensured before any WPF window is built; the window is
            // themed and made topmost so it can sit alongside the topmost backdrop.
            Program.EnsureWpfApplicationForHybridHost();
            var w = new WpfFenriraUpdateWindow();
            WpfThemeRuntime.ApplyCurrentModalColorsToWindow(w);
            w.Topmost = true;

            // The backdrop is shown first so it can act as owner; ShowDialog blocks until the
            // update window closes, and the finally closes the backdrop even if showing the dialog
            // throws.
            var backdrop = CreateUpdateBackdrop();
            backdrop.Show();
            try
            {
                w.Owner = backdrop;
                w.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                w.ShowDialog();
            }
            finally
            {
                backdrop.Close();
            }
        }

        /// <summary>
        /// Builds a borderless window the size of the primary screen, filled with black at alpha
        /// 128 (about half opacity), kept out of the taskbar and not activated on show so focus
        /// goes to the dialog.
        /// </summary>
        private static Window CreateUpdateBackdrop()
        {
            return new Window
            {
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                Left = 0,
                Top = 0,
                Width = SystemParameters.PrimaryScreenWidth,
                Height = SystemParameters.PrimaryScreenHeight,
                Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(128, 0, 0, 0)),
                AllowsTransparency = true,
                Topmost = true,
                ShowInTaskbar = false,
                ShowActivated = false,
                Focusable = false
            };
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Theme colors are applied again once loaded; any failure here is ignored so the
            // update flow still starts.
            try { WpfThemeRuntime.ApplyCurrentModalColorsToWindow(this); } catch { }

            Title = "Güncellemeler Kontrol Ediliyor...";
            txtHeading.Text = "Güncelleme";
            const string releaseNotes = "YENİ SÜRÜM (v3.25) ÖZELLİKLERİ:\n\n" +
                "🎉 Sürüm 3.25 — BÜYÜK GÜNCELLEME: modern WPF arayüz, 8 koyu tema, hızlı kullanıcı değişimi, Excel'e aktarım, Ödeal yazarkasa, terazi entegrasyonu, bölgesel raporlar, yenilenmiş etiket & yazıcı ayarları\n" +
                "✅ Sürüm 2.99 — Otomatik güncelleme akışı uçtan uca doğrulama: 2.98'deki tüm fix'ler (HashHelper stream leak, benzersiz temp dosya, AV bekleme, System.IO.Compression) sahada teyit edildi\n" +
                "🛠️ Sürüm 2.98 — Updater zip extraction artık built-in System.IO.Compression kullanıyor (DotNetZip eksikliğine bağlı kilitlenme giderildi)\n" +
                "🖥️ Sürüm 2.98 — Masaüstünde dublike TrendPOS kısayolu önleme (public + user desktop birleşmesi)\n" +
                "✅ Sürüm 2.97 — kurulum ve güncelleme ile sürüm hizalaması; sistem iyileştirmeleri\n" +
                "✅ Sürüm 2.96 — Auto-update doğrulama sürümü: 2.95'teki backdrop ve duplicate-matching fix'lerinin pilot rollout ile end-to-end teyidi (içerik değişikliği yok)\n" +
                "🛠️ Sürüm 2.95 — Güncelleme sihirbazı pilot pencerelerde artık doğru açılıyor: WPF backdrop window'unun Maximized + ShowActivated=false kombinasyonu yüzünden atılan ‘Cannot show Window’ exception'ı giderildi\n" +
                "🔄 Sürüm 2.95 — Otomatik güncelleme güvenilirliği artırıldı: pilot companyID için check.xml'de birden fazla sürüm satırı birikse bile en yüksek versiyon seçilir\n" +
                "📦 Sürüm 2.94 — Login ekranı 'Güncelleme denetleniyor' yazısı kontrol bittiğinde otomatik temizlenir\n" +
                "🧾 Programlar ve Özellikler: bozuk eski Fenrira MSI kayıtları otomatik kaldırılır\n" +
                "🧹 Eski 'fenrira' klasör temizliği: alt klasörler için per-file rename + reboot delete kuyruğu sertleştirildi\n" +
                "🛠️ FenriraUpdater EXE simgesi yenilendi; build scriptleri MD5/Versionx alanlarını otomatik senkronize eder\n" +
                "🧾 Fatura (WPF) — Koyu temada açılır liste, tarih alanı ve firma seçimi okunabilirlik düzeltmeleri\n" +
                "💳 Ödeal Yazarkasa Başvurusu — Ana sayfadan tek tıkla başvuru, yanıp sönen logo\n" +
                "🔑 Şifremi Unuttum — E-posta ile şifre sıfırlama desteği\n" +
                "⭐ Favoriler Sistemi — Hızlı satıştan sağ-tık ile favori ekleme\n" +
                "🔁 Ürün İade İyileştirmesi — Gramajlı ürünlerde otomatik miktar\n" +
                "💰 İade Toplam Fiyat — İade listesinde Toplam Fiyat sütunu\n" +
                "🖨️ Yazdır Butonu — Satış ekranında simge iyileştirmesi\n" +
                "⌨️ Ekran Klavyesi — 4 aşamalı fallback ile güvenilir açılma\n" +
                "🏷️ Yerli Üretim Logosu — Etiket ayarlarında açma/kapama toggle\n" +
                "⚡ Kritik Hata Düzeltmeleri & Performans Artışı";
            txtReleaseNotes.Text = releaseNotes;

            // The handler is attached before the worker starts so early progress callbacks are not
            // missed; Start runs on a thread-pool thread, not the UI thread.
            ServerHelper.DownloadProgressEvent += ServerHelper_DownloadProgressEvent;
            var bw = new BackgroundWorker();
            bw.DoWork += Start;
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on the worker thread. Each try downloads, waits briefly, compares the MD5 with
        /// ZipMd5 from _xmlModel, then extracts and starts the updater, returning at once on
        /// success. A failed download, a hash mismatch or an exception records lastError, deletes
        /// the local file and moves on to the next try.
        /// </summary>
        private void DownloadAndStartUpdater()
        {
            string folder = FileProps.TempFolder;
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);

            string lastError = null;
            for (int attempt = 1; attempt <= UpdaterDownloadMaxAttempts; attempt++)
            {
                // Unique per-attempt filename so AV scanners / stale handles from a
                // previous attempt can never lock the file we're about to write.
                string remoteName = _xmlModel.UpdaterApplication.UpdaterZipName;
                // Example: a remote name of updater.zip becomes updater_ plus 32 hex digits plus
                // .zip, keeping the original extension.
                string uniqueName = Path.GetFileNameWithoutExtension(remoteName)
                                    + "_" + Guid.NewGuid().ToString("N")
                                    + Path.GetExtension(remoteName);
                string local = Path.Combine(folder, uniqueName);
                try
                {
                    bool downloaded = ServerHelper.DownloadFile(local, remoteName);
                    if (!downloaded)
                    {
                        lastError = "İndirme başarısız";
                        Logger.Error("WpfFenriraUpdateWindow.StartUpdaterx", $"Deneme {attempt}: {lastError}");
                        TryDeleteQuietly(local);
                        continue;
                    }

                    // Give the OS / AV scanner a beat to release any short-lived handle
                    // on the freshly-written file before we hash and extract it.
                    System.Threading.Thread.Sleep(300);

                    string md5 = HashHelper.HashFile(local, HashType.MD5);
                    // The comparison ignores case, so upper- and lower-case hex strings from the
                    // server both match.
                    if (string.Equals(md5, _xmlModel.UpdaterApplication.ZipMd5, StringComparison.OrdinalIgnoreCase))
                    {
                        // The verified zip is extracted before it is deleted, and only after
                        // extraction is the updater process started.
                        ExtractFileToDirectory(local, FileProps.StartupPath + "\\" + FileProps.UpdaterApplicationFolder);
                        TryDeleteQuietly(local);
                        StartUpdater();
                        return;
                    }

                    lastError = "MD5 uyuşmuyor (beklenen=" + _xmlModel.UpdaterApplication.ZipMd5 + " gelen=" + md5 + ")";
                    Logger.Error("WpfFenriraUpdateWindow.StartUpdaterx", $"Deneme {attempt}: {lastError}");
                    TryDeleteQuietly(local);
                }
                catch (Exception x)
                {
                    lastError = x.Message;
                    Logger.Error("WpfFenriraUpdateWindow.StartUpdaterx", $"Deneme {attempt} exception: " + x.Message);
                    TryDeleteQuietly(local);
                }
            }

            // Reached only after every attempt failed; lastError holds the last try's reason, or a
            // fallback text if none was set.
            string failMsg = "Güncelleme paketi indirilemedi veya doğrulanamadı.\n\nSebep: " + (lastError ?? "bilinmiyor") + "\n\nLütfen daha sonra tekrar deneyin. Sorun devam ederse destek ile iletişime geçin: 0212 555 01 00";
            try
            {
                // UI work is posted to the dispatcher because this method runs on the worker
                // thread; the message is owned by the main window only when it exists and is
                // loaded, and the update window closes once the message call returns.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    var owner = System.Windows.Application.Current?.MainWindow;
                    if (owner != null && owner.IsLoaded)
                        ThemedMessageBox.Show(owner, failMsg, "Güncelleme Hatası", MessageBoxButton.OK, MessageBoxImage.Warning, true);
                    else
                        ThemedMessageBox.Show(failMsg, "Güncelleme Hatası", MessageBoxButton.OK, MessageBoxImage.Warning, true);
                    Close();
                }));
            }
            catch
            {
                // If posting to the dispatcher throws, the window still tries to close, and any
                // error from that is swallowed.
                try { Close(); } catch { }
            }
        }

        private void ServerHelper_DownloadProgressEvent(ulong downloaded, long totalbytes)
        {
            // The event can fire from the download thread; in that case the call is re-posted to
            // the UI thread and this same method runs again there.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => ServerHelper_DownloadProgressEvent(downloaded, totalbytes)));
                return;
            }
            ChangeProgress((long)downloaded, totalbytes);
        }

        /// <summary>
        /// Callbacks with a zero or negative total are ignored so there is no division by zero.
        /// Example: 512 of 2048 bytes gives 25; a count above the total is capped at 100.
        /// </summary>
        private void ChangeProgress(long downloaded, long totalbytes)
        {
            if (totalbytes <= 0)
                return;
            int num = (int)((double)downloaded / (double)totalbytes * 100.0);
            if (num > 100)
                num = 100;
            progressBar.Value = num;
            txtProgress.Text = string.Format("İndirilen {0} / {1}", FormatBytes(downloaded, 1, true), FormatBytes(totalbytes, 1, true));
        }

        /// <summary>
        /// Best-effort delete used on every failure path; a missing or locked file is left in place
        /// without raising.
        /// </summary>
        private static void TryDeleteQuietly(string path)
        {
            try
            {
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch { }
        }

        /// <summary>
        /// Extracts every file entry and overwrites existing files, skipping entries that
        /// BackupHelper.IsLiveStockDatabaseZipEntry flags.
        /// </summary>
        private static void ExtractFileToDirectory(string zipFileName, string outputDirectory)
        {
            Directory.CreateDirectory(outputDirectory);
            string rootPath = Path.GetFullPath(outputDirectory);
            // The trailing separator makes the prefix check below exact: without it, a root of
            // C:\App\Upd would also accept a path under C:\App\Updater2.
            if (!rootPath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                rootPath += Path.DirectorySeparatorChar;
            using (ZipArchive archive = ZipFile.OpenRead(zipFileName))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    // Entries with an empty Name are directory entries; the folders they stand for
                    // are created from the file paths below.
                    if (string.IsNullOrEmpty(entry.Name))
                        continue;
                    if (BackupHelper.IsLiveStockDatabaseZipEntry(entry.FullName))
                        continue;

                    string destPath = Path.GetFullPath(Path.Combine(rootPath, entry.FullName));
                    // Rejects entries whose resolved path leaves the target folder, such as one
                    // containing ..\; the exception reaches DownloadAndStartUpdater, which counts
                    // it as a failed attempt.
                    if (!destPath.StartsWith(rootPath, StringComparison.OrdinalIgnoreCase))
                        throw new IOException("Zip girdisi hedef klasörün dışına çıkıyor: " + entry.FullName);
                    string parent = Path.GetDirectoryName(destPath);
                    if (!string.IsNullOrEmpty(parent))
                        Directory.CreateDirectory(parent);
                    entry.ExtractToFile(destPath, true);
                }
            }
        }

        private void StartUpdater()
        {
            // Any running process with the updater's file name is killed first so the freshly
            // extracted copy is the one that starts.
            ProcessHelper.KillProcess(_xmlModel.UpdaterApplication.FileName);
            ProcessHelper.Start(System.Windows.Forms.Application.StartupPath + "\\" + FileProps.UpdaterApplicationFolder + "\\", _xmlModel.UpdaterApplication.FileName);
        }

        /// <summary>
        /// Scales by steps of 1024 into B, KB, MB or GB and builds a composite format string.
        /// Example: 1536 bytes with one decimal place gives value 1.5 and format {0:0.0}KB, so
        /// 1.5KB; with zero places the format stays {0}.
        /// </summary>
        private static string FormatBytes(long bytes, int decimalPlaces, bool showByteType)
        {
            double value = bytes;
            string str = "{0";
            string str2 = "B";
            if (value >= 1024.0 && value < 1048576.0)
            {
                value /= 1024.0;
                str2 = "KB";
            }
            else if (value >= 1048576.0 && value < 1073741824.0)
            {
                value /= 1048576.0;
                str2 = "MB";
            }
            else if (value >= 1073741824.0)
            {
                value /= 1073741824.0;
                str2 = "GB";
            }

            if (decimalPlaces > 0)
                str += ":0.";
            for (int i = 0; i < decimalPlaces; i++)
                str += "0";
            str += "}";
            if (showByteType)
                str += str2;
            return string.Format(str, value);
        }

        /// <summary>
        /// DoWork handler. Clears ServerHelper's cached data so XMLReader loads a fresh
        /// description, calls ProcessHelper.DeleteUpdater, records the running version, then runs
        /// the download loop. Any exception stops the flow and is shown on the UI thread before the
        /// window closes.
        /// </summary>
        private void Start(object sender, DoWorkEventArgs e)
        {
            try
            {
                ServerHelper.InvalidateCheckXmlCache();
                _xmlModel = ServerHelper.XMLReader();
                ProcessHelper.DeleteUpdater(false);
                // Stores the running assembly's major and minor version as Major.Minor.0.0 under a
                // current-user registry subkey; version 3.25.x.y is stored as 3.25.0.0.
                Registry.CurrentUser.CreateSubKey("Gardatix").SetValue("Version", Assembly.GetExecutingAssembly().GetName().Version.Major + "." + Assembly.GetExecutingAssembly().GetName().Version.Minor + ".0.0");
                DownloadAndStartUpdater();
            }
            catch (Exception ex)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    var owner = System.Windows.Application.Current?.MainWindow;
                    if (owner != null && owner.IsLoaded)
                        ThemedMessageBox.Show(owner, ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error, true);
                    else
                        ThemedMessageBox.Show(ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error, true);

                    Close();
                }));
            }
        }

    }
}
