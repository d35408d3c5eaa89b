/*
 * Copies the stock database file to a timestamped backup, trying several per-user folders in turn
 * until one copy succeeds. The source path comes from FileProps, with two fallbacks when the
 * configured file is missing. Every failure is logged through Business.Logger and reported as a
 * false return rather than an exception, so callers can carry on after a failed backup.
 * CopyDatabaseWithRetry retries copy errors before a folder is given up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelsaFen.Props;

namespace MelsaFen.utils
{
    /// <summary>
    /// SDF şemasını (kolon/tablo) istemez — yalnız StockDatabase.sdf dosyasını
    /// yedekler.
    /// Çok konumlu sıralı deneme:
    ///   1) LocalAppData/TrendPOS/db_backups (per-user lokal, genelde izinli)
    ///   2) ApplicationData/TrendPOS/db_backups (roaming)
    ///   3) %TEMP%/TrendPOS/db_backups
    /// </summary>
    public static class DatabaseSafety
    {
        /// <summary>StockDatabase.sdf'i <c>db_backups</c> altına kopyalar.
        /// Başarısız olursa null/false döner (sessiz; çağıran devam etmeli).</summary>
        public static bool TryBackupStockDatabase(string reasonTag)
        {
            string bak;
            // This overload discards the backup path, so callers only learn whether a backup
            // succeeded.
            return TryBackupStockDatabase(reasonTag, out bak);
        }

        public static bool TryBackupStockDatabase(string reasonTag, out string backupPath)
        {
            backupPath = null;
            // The tag becomes part of the file name, so characters invalid in file names are
            // stripped. For example, "pre:update" becomes "preupdate". If nothing remains, the
            // default tag is used again.
            if (string.IsNullOrWhiteSpace(reasonTag)) reasonTag = "backup";
            reasonTag = new string(reasonTag.Where(ch => !Path.GetInvalidFileNameChars().Contains(ch)).ToArray());
            if (string.IsNullOrEmpty(reasonTag)) reasonTag = "backup";

            string src;
            try
            {
                src = FileProps.GetStockDatabasePath();
                // Geri dönüş: eski kurulum konumu, ardından exe yanındaki StockDatabase.sdf
                if (!File.Exists(src))
                {
                    string legacy = FileProps.GetLegacyInstallDatabasePath();
                    if (File.Exists(legacy))
                    {
                        src = legacy;
                    }
                    else
                    {
                        // This is the last fallback, the database file name in the executable's
                        // startup folder.
                        legacy = Path.Combine(System.Windows.Forms.Application.StartupPath, FileProps.DbName);
                        if (File.Exists(legacy)) src = legacy;
                    }
                }
                // The file is checked again because neither fallback may exist. In that case src
                // is still the configured path, and that path is what gets logged.
                if (!File.Exists(src))
                {
                    Business.Logger.Error("DB_FILE_BACKUP", "StockDatabase.sdf bulunamadı: " + src);
                    return false;
                }
            }
            catch (Exception ex)
            {
                Business.Logger.Error("DB_FILE_BACKUP", "DB konumu çözülemedi · " + ex.GetType().Name + " · " + ex.Message);
                return false;
            }

            // The timestamp has one-second resolution. Two backups with the same tag in the same
            // second get the same name, and because the copy overwrites, the later one replaces
            // the earlier.
            string ts = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            string backupName = "StockDatabase." + reasonTag + "_" + ts + ".bak.sdf";

            // Folders are tried in order. A failure in one folder is logged and the next is tried,
            // and the first successful copy returns true with backupPath set.
            foreach (string dir in GetBackupDirCandidates())
            {
                if (string.IsNullOrEmpty(dir)) continue;
                string destFull = null;
                try
                {
                    Directory.CreateDirectory(dir);
                    destFull = Path.Combine(dir, backupName);
                    CopyDatabaseWithRetry(src, destFull);
                    backupPath = destFull;
                    Business.Logger.Info("DB_FILE_BACKUP", destFull);
                    return true;
                }
                catch (UnauthorizedAccessException uaex)
                {
                    Business.Logger.Error("DB_FILE_BACKUP", "Yetki yok (" + dir + ") · " + uaex.Message);
                }
                catch (IOException ioex)
                {
                    Business.Logger.Error("DB_FILE_BACKUP", "I/O hatası (" + dir + ") · " + ioex.Message);
                }
                catch (Exception ex)
                {
                    Business.Logger.Error("DB_FILE_BACKUP", ex.GetType().Name + " (" + dir + ") · " + ex.Message);
                }
            }
            return false;
        }

        /// <summary>Yedek klasörü adayları — sıralı: per-user lokal → roaming → %TEMP%.</summary>
        private static IEnumerable<string> GetBackupDirCandidates()
        {
            // 1) LocalAppData/TrendPOS/db_backups (per-user)
            string localPath = null;
            // Each path is built in its own try block, so an exception while resolving one special
            // folder does not stop later candidates from being yielded. An empty path is skipped.
            try
            {
                localPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "TrendPOS", "db_backups");
            }
            catch { }
            if (!string.IsNullOrEmpty(localPath)) yield return localPath;

            // 2) ApplicationData/TrendPOS/db_backups (roaming)
            string roamPath = null;
            try
            {
                roamPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "TrendPOS", "db_backups");
            }
            catch { }
            if (!string.IsNullOrEmpty(roamPath)) yield return roamPath;

            // 3) %TEMP%/TrendPOS/db_backups (son çare)
            string tempPath = null;
            try
            {
                tempPath = Path.Combine(Path.GetTempPath(), "TrendPOS", "db_backups");
            }
            catch { }
            if (!string.IsNullOrEmpty(tempPath)) yield return tempPath;
        }

        /// <summary>
        /// Makes up to three attempts, waiting 150 ms before the second and 300 ms before the
        /// third. If all three fail, the last exception is thrown so that the caller's per-folder
        /// catch logs it and moves to the next folder.
        /// </summary>
        private static void CopyDatabaseWithRetry(string source, string destination)
        {
            Exception last = null;
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    if (i > 0) System.Threading.Thread.Sleep(150 * i);
                    File.Copy(source, destination, overwrite: true);
                    return;
                }
                catch (Exception ex)
                {
                    last = ex;
                }
            }
            throw last;
        }
    }
}
