/*
 * Works out where the application keeps its files: the install folder, the stock database, temp
 * and log folders, and the per-user application data folder. DatabasePath is the center of this.
 * It returns the remote override when one is set, otherwise StockDatabase.sdf in the install
 * folder, and ConnString builds on it. SetRemoteDatabasePath and ClearRemoteDatabasePath switch
 * that shared static override and keep the AppDomain "DataDirectory" value pointing at the
 * matching folder. The static fields are filled once, in declaration order, when the type is first
 * used, so StartupPath can read MainApplicationExe declared above it.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace MelsaFen.Props
{
    public class FileProps
    {
        /// <summary>
        /// Null or blank means no override; only SetRemoteDatabasePath and ClearRemoteDatabasePath
        /// change it.
        /// </summary>
        private static string _databasePathOverride;

        /// <summary>
        /// Uygulama adı.
        /// </summary>
        public const string AppName = "TrendPOS";

        /// <summary>Eski klasör adı.</summary>
        public const string GarnerixFolderName = "Garnerix";

        /// <summary>Önceki sürümlerin kurulum klasörü.</summary>
        public const string LegacyInstallDirectoryName = "MelsaFen";

        /// <summary>Yeni kurulum dizini adı.</summary>
        public const string PreferredInstallDirectoryName = "TrendPOS";

        /// <summary>
        /// Uygulamanın çalıştığı kurulum klasörü.
        /// </summary>
        public static string InstallDataDirectory
        {
            get
            {
                try
                {
                    // Trailing separators are trimmed so GetFullPath can collapse the parent step
                    // StartupPath may end with; for example "C:\App\bin\..\" becomes
                    // "C:\App\bin\.." and then "C:\App".
                    var s = StartupPath ?? "";
                    if (!string.IsNullOrWhiteSpace(s))
                        return Path.GetFullPath(s.TrimEnd('\\', '/'));
                }
                catch { }

                // Falls back to the raw Application.StartupPath, trimmed and normalized, or
                // unchanged if normalizing throws.
                try { return Path.GetFullPath((Application.StartupPath ?? "").TrimEnd('\\', '/')); }
                catch { return Application.StartupPath ?? ""; }
            }
        }

        /// <summary>
        /// Resolves to &lt;common application data&gt;\TrendPOS\Data, shared by all users of the
        /// machine.
        /// </summary>
        public static string ProgramDataArchiveDirectory =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TrendPOS", "Data");

        public static string DurableDataDirectory => InstallDataDirectory;

        /// <summary>
        /// Uzak veritabanı yolu ayarlıysa o, değilse kurulum klasöründeki StockDatabase.sdf.
        /// </summary>
        public static string DatabasePath
        {
            get
            {
                // A non-blank override always wins over the install folder copy.
                if (!string.IsNullOrWhiteSpace(_databasePathOverride))
                    return _databasePathOverride;
                return GetInstallDatabasePath();
            }
        }

        public static string GetInstallDatabasePath()
        {
            return Path.Combine(InstallDataDirectory, DbName);
        }

        /// <summary>Kurulum veritabanı yolu ile aynı.</summary>
        public static string GetDurableDatabasePath()
        {
            return GetInstallDatabasePath();
        }

        /// <summary>
        /// The .sdf file and the Max Database Size keyword are SQL Server Compact conventions; that
        /// size is in megabytes.
        /// </summary>
        public static string ConnString =>
            "Data Source=" + DatabasePath + ";Max Database Size=4091;";

        /// <summary>Uzak veritabanı yolu ayarlı mı.</summary>
        public static bool HasRemoteDatabaseOverride => !string.IsNullOrWhiteSpace(_databasePathOverride);

        public static void SetRemoteDatabasePath(string fullSdfPath)
        {
            // A blank argument clears the override but, unlike ClearRemoteDatabasePath, leaves
            // DataDirectory as it was.
            if (string.IsNullOrWhiteSpace(fullSdfPath))
            {
                _databasePathOverride = null;
                return;
            }

            // The trimmed path is kept even if the directory lookup below fails, because any
            // exception there is swallowed.
            _databasePathOverride = fullSdfPath.Trim();

            try
            {
                string dir = Path.GetDirectoryName(_databasePathOverride);
                // Pointing DataDirectory at the remote folder lets "|DataDirectory|" in connection
                // strings resolve there.
                if (!string.IsNullOrEmpty(dir))
                    AppDomain.CurrentDomain.SetData("DataDirectory", dir);
            }
            catch
            {
            }
        }

        public static void ClearRemoteDatabasePath()
        {
            _databasePathOverride = null;
            try
            {
                // Restores DataDirectory to the install folder so it matches DatabasePath again.
                AppDomain.CurrentDomain.SetData("DataDirectory", InstallDataDirectory);
            }
            catch
            {
            }
        }

        public static string GetPath()
        {
            try
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            }
            catch (Exception)
            {
                // Used only if GetFolderPath throws; this keeps the trailing backslash, unlike the
                // normal result.
                return Environment.ExpandEnvironmentVariables(@"%appdata%\");
            }
        }

        /// <summary>
        /// Stok veritabanı yolu (DatabasePath ile aynı).
        /// </summary>
        public static string GetStockDatabasePath() => DatabasePath;

        /// <summary>GetInstallDatabasePath ile aynı.</summary>
        public static string GetLegacyInstallDatabasePath() => GetInstallDatabasePath();

        /// <summary>
        /// GetTempPath ends with a separator, so this is "&lt;temp&gt;\FenriraTemp" with no
        /// trailing backslash, unlike the next two folders.
        /// </summary>
        public static string TempFolder = Path.GetTempPath() + "FenriraTemp";
        /// <summary>
        /// Ends with a backslash so file names can be appended directly.
        /// </summary>
        public static string BackupTempFolder = Path.GetTempPath() + "Gardatix\\";
        public static string GarnerixTempFolder = Path.GetTempPath() + "GarnerixTemp\\";
        public static string MainApplicationExe = "MelsaFen.exe";
        public static string UpdaterApplicationExe = "FenriraUpdater.exe";
        public static string UpdaterApplicationFolder = "FenriraUpdater";
        public static string FenriraLoggerFolder = Path.GetTempPath() + "FenriraLogger";
        public static string FenriraUpdaterLoggerTXT = "FenriraUpdaterLogger.txt";
        public static string GarnerixLoggerTXT = "GarnerixLogger.txt";
        /// <summary>
        /// If the main exe is not next to the running binary, the parent folder is assumed;
        /// InstallDataDirectory later normalizes the "\..\" suffix.
        /// </summary>
        public static string StartupPath = File.Exists(Path.Combine(Application.StartupPath, MainApplicationExe))
            ? Application.StartupPath
            : Application.StartupPath + "\\..\\";
        public static string DbName = "StockDatabase.sdf";
        /// <summary>
        /// Evaluated once at type initialization, so later environment changes are not seen.
        /// </summary>
        public static string AppdataPath = GetPath();
        public static string GarnerixUpdaterApplicationExe = "Garnerix.FenriraUpdater.exe";
    }
}
