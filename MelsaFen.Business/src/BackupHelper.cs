/*
 * Produces the internet backup of the live stock database and keeps local fallback copies of it.
 * DatabaseBackUp names the archive from the first COMPANY row, copies the live database into a
 * smaller one (whole tables, but only the last seven days of the history tables), packs it with
 * 7z.exe, uploads it, and only after a successful upload stamps LAST_BACKUP_DATE in SETTINGS. Each
 * step signals failure by returning false and setting the static LastError, which
 * UserFriendlyLastError turns into user text. The static IsRunning flag blocks overlapping runs,
 * and BackUpWithCheckDate uses the temp folder's age to decide whether to start a run.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using MelsaFen.Props;
using System.Diagnostics;
using System.Net.NetworkInformation;

using MelsaFen.Business.Models;

namespace MelsaFen.Business
{
    /// <summary>
    /// LastError and IsRunning are static, so every instance shares one error text and one running
    /// flag, while version and marketName belong to the instance that runs DatabaseBackUp.
    /// </summary>
    public class BackupHelper
    {
        
        
        /// <summary>
        /// Holds the text of the last failure, written by whichever step failed. DatabaseBackUp
        /// clears it when a run starts, so after a false return callers read the reason from it.
        /// UploadBackup fills in its generic message only when this is still empty.
        /// </summary>
        public static string LastError = "";
        /// <summary>
        /// Set at the start of DatabaseBackUp and cleared in its finally block, so early returns
        /// and exceptions also release it. A call made while it is true returns false at once.
        /// </summary>
        public static bool IsRunning = false;

        /// <summary>
        /// Appends one line, stamped with the time of day only (HH:mm:ss), to a fixed log file in a
        /// folder on drive C, creating the folder first. Any I/O error is swallowed, so logging can
        /// never fail a backup step.
        /// </summary>
        public static void WriteLog(string message)
        {
            try
            {
                string logDir = @"C:\Fenrira";
                if (!Directory.Exists(logDir)) Directory.CreateDirectory(logDir);
                string logPath = Path.Combine(logDir, "FenriraYedekLog.txt");
                File.AppendAllText(logPath, $"{DateTime.Now:HH:mm:ss} - {message}{Environment.NewLine}");
            }
            catch { }
        }

        /// <summary>
        /// SQL CE / ağ hatalarında sadece "Server not available" üst seviyesi yerine iç mesajları birleştirir.
        /// </summary>
        public static string FlattenException(Exception ex, int maxLen = 400)
        {
            if (ex == null) return "";
            var parts = new List<string>();
            void Walk(Exception e)
            {
                if (e == null) return;
                // An AggregateException carries only a generic message of its own, so its
                // flattened inner exceptions are walked instead and its own text is skipped.
                if (e is AggregateException ag)
                {
                    foreach (var inner in ag.Flatten().InnerExceptions) Walk(inner);
                    return;
                }
                if (!string.IsNullOrWhiteSpace(e.Message)) parts.Add(e.Message.Trim());
                if (e.InnerException != null) Walk(e.InnerException);
            }
            Walk(ex);
            // Distinct drops messages that repeat along the chain. For example, an outer 'Server
            // not available' with an inner 'No connection could be made' gives 'Server not
            // available → No connection could be made'.
            var s = string.Join(" → ", parts.Distinct());
            // A maxLen of 0 or less disables the cut. With the default of 400, a longer text keeps
            // 397 characters plus '...'.
            if (maxLen > 0 && s.Length > maxLen) s = s.Substring(0, maxLen - 3) + "...";
            return s;
        }

        /// <summary>Kullanıcıya gösterilecek teknik özet (UI\'da ekstra AppendText gerektirmez).</summary>
        public static string UserFriendlyLastError()
        {
            var s = LastError ?? "";
            if (string.IsNullOrWhiteSpace(s))
                return "Sunucuya bağlanılamadı. İnternet veya güvenlik duvarını kontrol edin.";

            // The text counts as a network failure when it contains the Turkish 'cannot connect'
            // wording, socket or timeout terms, or the remote-server phrase. Only then is the
            // firewall hint about ports 443 and 22 put in front of it.
            bool wan = s.IndexOf("bağlanılamıyor", StringComparison.OrdinalIgnoreCase) >= 0
                       || s.IndexOf("bağlanılamadı", StringComparison.OrdinalIgnoreCase) >= 0
                       || s.IndexOf("SocketException", StringComparison.OrdinalIgnoreCase) >= 0
                       || s.IndexOf("timed out", StringComparison.OrdinalIgnoreCase) >= 0
                       || s.IndexOf("Timeout", StringComparison.OrdinalIgnoreCase) >= 0
                       || s.IndexOf("Uzak sunucu", StringComparison.OrdinalIgnoreCase) >= 0;

            // The text is cut to 500 characters (497 plus '...') before the hint is added, so the
            // hint itself is never truncated.
            if (s.Length > 500) s = s.Substring(0, 497) + "...";
            if (wan)
            {
                return "İnternet yedeği sunucularına bağlanılamadı. Güvenlik duvarında HTTPS (443) ve SFTP (22) açık olmalı.\n\n" + s;
            }

            return s;
        }

        /// <summary>
        /// Both are filled by DatabaseBackUp and used only while it builds the archive name.
        /// </summary>
        private string version;
        private string marketName;

        /// <summary>Gerçek canlı envanter DB adıyla eşleşen ZIP iç yolu (yedek karşılaştırması / geri yükleme ayıklama).</summary>
        public static bool IsLiveStockDatabaseZipEntry(string zipEntryPath)
        {
            if (string.IsNullOrEmpty(zipEntryPath)) return false;
            // ZIP entry paths use '/', so it is turned into the local separator before the file
            // name is taken. For example, 'data/StockDatabase_old.sdf' yields
            // 'StockDatabase_old.sdf', which matches the StockDatabase*.sdf rule even when it
            // differs from FileProps.DbName.
            var fileOnly = Path.GetFileName(zipEntryPath.Replace('/', Path.DirectorySeparatorChar));
            if (string.Equals(fileOnly, FileProps.DbName, StringComparison.OrdinalIgnoreCase))
                return true;
            if (fileOnly.StartsWith("StockDatabase", StringComparison.OrdinalIgnoreCase)
                && fileOnly.EndsWith(".sdf", StringComparison.OrdinalIgnoreCase))
                return true;
            return false;
        }

        public bool DatabaseBackUp()
        {
            // A run already in progress makes this call fail at once with a 'please wait'
            // LastError, rather than waiting for the other run.
            if (IsRunning)
            {
                WriteLog("BackupHelper: Backup already running. Skipping.");
                LastError = "Yedekleme zaten devam ediyor. Lütfen bekleyiniz.";
                return false;
            }

            IsRunning = true;
            bool result = false;

            // This connection is used only to read the company row. It is closed before the mini
            // database and upload steps, and the finally block closes it if an exception left it
            // open.
            var connection = new SqlCeConnection(FileProps.ConnString);
            try
            {
                WriteLog("BackupHelper: DatabaseBackUp Start");
                Logger.Info("BackupHelper", "DatabaseBackUp started");
                LastError = "";

                var command = new SqlCeCommand("SELECT * FROM COMPANY", connection);
                var company = new COMPANYModel();

                connection.Open();
                WriteLog("BackupHelper: DB Connection Opened");
                Logger.Info("BackupHelper", "DB Connection Opened");

                var dr = command.ExecuteReader();
                // Only the first row is read (see the break below). With an empty COMPANY table
                // every field stays null, so the archive name starts with '-' in place of the ID
                // and the upload gets a null company id.
                while (dr.Read())
                {
                    // Returns null for DBNull, and also for a column the reader cannot supply, so
                    // an absent optional column does not abort the backup.
                    Func<string, string> safeGet = col =>
                    {
                        try
                        {
                            var val = dr[col];
                            return (val == null || val == DBNull.Value) ? null : Convert.ToString(val);
                        }
                        catch { return null; }
                    };

                    company.COMPANYNAME = safeGet("COMPANYNAME");
                    company.ID = safeGet("ID");
                    company.COMPANYADRESS = safeGet("COMPANYADRESS");
                    company.CONTACTEMAIL = safeGet("CONTACTEMAIL");
                    company.CONTACTMOBILE = safeGet("CONTACTMOBILE");
                    company.CONTACTNAME = safeGet("CONTACTNAME");
                    company.CONTACTSURNAME = safeGet("CONTACTSURNAME");
                    // Unlike the columns above, this read is not wrapped, so an absent
                    // REGISTRATIONDATE column throws into the outer catch and is reported as a DB
                    // error.
                    company.REGISTRATIONDATE = (dr["REGISTRATIONDATE"] != null && dr["REGISTRATIONDATE"] != DBNull.Value)
                                               ? (DateTime?)Convert.ToDateTime(dr["REGISTRATIONDATE"]) : null;
                    break;
                }

                command.Dispose();
                connection.Close();

                version = "";
                // The version is taken from the product version, then from the entry assembly's
                // version, and falls back to '0.0'.
                try { version = Application.ProductVersion ?? ""; } catch { }
                if (string.IsNullOrWhiteSpace(version))
                {
                    try { version = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? ""; } catch { }
                }
                if (string.IsNullOrWhiteSpace(version)) version = "0.0";
                var versionParts = new List<string>(version.Split('.'));
                while (versionParts.Count > 1 && versionParts[versionParts.Count - 1] == "0")
                    versionParts.RemoveAt(versionParts.Count - 1);
                version = string.Join("", versionParts);
                // Only the first 8 characters of this value are used below. A shorter value would
                // make Substring throw into the outer catch.
                var IDs = HashHelper.GetIDs(company);

                // Builds a file-name-friendly name. The text is uppercased and decomposed so that
                // accents become separate marks, the marks are dropped, then everything except
                // digits, Latin letters, space, comma and U+0621–U+064A is removed, and spaces
                // become dashes. For example, 'Şeker & Çay' becomes 'ŞEKER & ÇAY', then 'SEKER &
                // CAY', then 'SEKER  CAY', then 'SEKER--CAY'.
                marketName = (company.COMPANYNAME ?? "").ToUpper();
                marketName = string.Join("", marketName.Normalize(NormalizationForm.FormD).Where(c => System.Globalization.UnicodeCategory.NonSpacingMark != System.Char.GetUnicodeCategory(c)));
                marketName = Regex.Replace(marketName, "[^0-9A-Za-z\u0621-\u064A ,]", "");
                marketName = marketName.Replace(" ", "-");

                // The archive name follows market_ID-hash8 v version_timestamp.7z, for example
                // 'SEKER--CAY_5-abcd1234v12_yyyyMMdd-HHmmss.7z'. BackupTempFolder is joined by
                // plain concatenation, so it has to end with a separator.
                var itemName = company.ID + "-" + IDs.Substring(0, 8) + "v" + version;
                var filename = marketName + "_" + itemName + "_" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".7z";
                var fileNameForDialogue = FileProps.BackupTempFolder + filename;

                Directory.CreateDirectory(FileProps.BackupTempFolder);
                
                // --- 7-Günlük Delta Yedek Paketi ---
                // Canlı stok DB'den son 7 güne ait kayıtları (SalesFact, Log, History vb.) kopyalayan küçük bir DB oluşturur.
                
                WriteLog("BackupHelper: Delta Transfer Mini-DB Creation Starting..");
                Logger.Info("BackupHelper", "Creating 7-Day Delta Mini DB...");
                
                string srcDb = FileProps.GetStockDatabasePath();
                // The mini database gets the live database's file name inside the temp folder.
                // BackupTempFile later looks for it under exactly that name.
                string tempNewDb = FileProps.BackupTempFolder + FileProps.DbName;
                
                // Returns inside the try still pass through finally, so IsRunning is reset on
                // these early failures too. DeleteTemp first moves any partly built mini database
                // to the hourly temp slot, then removes the folder.
                if (!CreateMiniDatabase(srcDb, tempNewDb))
                {
                    WriteLog("BackupHelper: Mini DB Creation Failed - " + LastError);
                    DeleteTemp();
                    return false;
                }

                WriteLog("BackupHelper: Compression Starting for " + fileNameForDialogue);
                Logger.Info("BackupHelper", "Starting Compression: " + fileNameForDialogue);
                // 7z reads the mini database and writes the .7z archive next to it in the temp
                // folder.
                if (!CompressFile(fileNameForDialogue, tempNewDb))
                {
                    WriteLog("BackupHelper: Compression Failed - " + LastError);
                    Logger.Error("BackupHelper", "Compression Failed");
                    DeleteTemp();
                    return false;
                }
                WriteLog("BackupHelper: Compression Success");
                Logger.Info("BackupHelper", "Compression Success");
                
                try
                {
                    WriteLog("BackupHelper: Upload Starting");
                    Logger.Info("BackupHelper", "Starting Upload");
                    // UploadBackup takes the bare file name and rebuilds the full path from
                    // BackupTempFolder.
                    if (this.UploadBackup(filename, company.ID))
                    {
                        WriteLog("BackupHelper: Upload Success");
                        Logger.Info("BackupHelper", "Upload Success");
                        // On success the mini database is kept as the hourly local copy and only
                        // the archive is removed. The temp folder itself stays, and
                        // BackUpWithCheckDate later treats it as a marker of a recent run.
                        BackupTempFile();
                        if (File.Exists(FileProps.BackupTempFolder + filename))
                            File.Delete(FileProps.BackupTempFolder + filename);
                        result = true;
                        // Sunucu onayı sonrası: sadece BAŞARIDA tarih damgası.
                        SaveLastBackupDateStamp();
                    }
                    else
                    {
                        // Long upload errors are cut to 800 characters (797 plus '...') for the
                        // log only; LastError keeps the full text.
                        var detail = string.IsNullOrEmpty(LastError) ? "(ayrıntı yok)" : LastError;
                        if (detail.Length > 800) detail = detail.Substring(0, 797) + "...";
                        WriteLog("BackupHelper: Upload Failed. LastError: " + detail);
                        Logger.Info("BackupHelper", "Upload Failed (returned false): " + detail);
                        // UploadBackup has already called DeleteTemp on a false result, so this
                        // second call usually finds no folder left.
                        DeleteTemp();
                        result = false;
                    }
                }
                catch (Exception e)
                {
                    WriteLog("BackupHelper Upload Error: " + e.Message);
                    DeleteTemp();
                    Logger.Error("Backup upload file error", "Upload has unknown error: " + e.Message);
                    // Any message UploadBackup left in LastError is replaced by the text of this
                    // exception.
                    LastError = "Yükleme hatası: " + e.Message;
                    result = false;
                }
            }
            catch (Exception e)
            {
                WriteLog("BackupHelper DB Error: " + e.Message);
                Logger.Error("BackupHelper DB Error", e.Message);
                // Failures outside the upload block land here with a 'DB Error' prefix, for
                // example reading the company row, building the names or creating the temp folder.
                LastError = "DB Error: " + e.Message;
                result = false;
            }
            finally
            {
                if (connection != null && connection.State == System.Data.ConnectionState.Open) 
                    connection.Close();
                IsRunning = false;
            }

            return result;
        }

        /// <summary>
        /// Canlı veritabanındaki SETTINGS tablosuna son başarılı yedeklemenin tarihini yazar.
        /// LAST_BACKUP_DATE: <c>yyyy-MM-dd HH:mm:ss</c>; BACKUP_ENFORCEMENT_LAST_PROMPT kaydı silinir.
        /// </summary>
        private void SaveLastBackupDateStamp()
        {
            var stampText = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            try
            {
                using (var conn = new SqlCeConnection(FileProps.ConnString))
                {
                    conn.Open();
                    using (var trx = conn.BeginTransaction())
                    {
                        try
                        {
                            // Keys are compared trimmed and uppercased, so rows stored with other
                            // casing or padding are removed too. After the insert exactly one
                            // LAST_BACKUP_DATE row is left. removedLast is only logged.
                            int removedLast = new SqlCeCommand(
                                    "DELETE FROM SETTINGS WHERE UPPER(LTRIM(RTRIM([KEY]))) = 'LAST_BACKUP_DATE'",
                                    conn, trx)
                                .ExecuteNonQuery();

                            var insLast = new SqlCeCommand(
                                "INSERT INTO SETTINGS ([KEY], [VALUE]) VALUES ('LAST_BACKUP_DATE', @val)", conn, trx);
                            insLast.Parameters.AddWithValue("@val", stampText);
                            insLast.ExecuteNonQuery();

                            // The BACKUP_ENFORCEMENT_LAST_PROMPT row is removed in the same
                            // transaction, so either both changes apply or neither does.
                            new SqlCeCommand(
                                    "DELETE FROM SETTINGS WHERE UPPER(LTRIM(RTRIM([KEY]))) = 'BACKUP_ENFORCEMENT_LAST_PROMPT'",
                                    conn, trx)
                                .ExecuteNonQuery();

                            trx.Commit();
                            WriteLog($"BackupHelper: LAST_BACKUP_DATE saved = {stampText} (replaced rows: {removedLast}); BACKUP_ENFORCEMENT_LAST_PROMPT cleared");
                        }
                        catch (Exception exInner)
                        {
                            // Rollback failures are ignored, so the error that gets rethrown to
                            // the outer catch is the original one.
                            try { trx.Rollback(); } catch { }
                            throw exInner;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures here are only logged. The archive has already been uploaded, so
                // DatabaseBackUp still returns true.
                WriteLog("BackupHelper: SaveLastBackupDate Error: " + ex.Message);
                Logger.Error("BackupHelper SaveLastBackupDate", ex.Message);
            }
        }

        /// <summary>
        /// Canlı veritabanının şemasını ve verisini (delta tablolarında son 7 gün) hedef dosyaya kopyalar.
        /// </summary>
        private bool CreateMiniDatabase(string sourceDbPath, string destDbPath)
        {
            try
            {
                // An older mini database at the destination is removed first, because creating a
                // database over an existing file would fail.
                if (File.Exists(destDbPath)) File.Delete(destDbPath);

                // Max Database Size is given in megabytes. 4091 is the engine's upper limit, so
                // even large live databases can be opened and copied.
                string sourceConnStr = "Data Source=" + sourceDbPath + ";Max Database Size=4091;";
                string destConnStr = "Data Source=" + destDbPath + ";Max Database Size=4091;";

                // 1. Boş hedef veritabanını oluştur
                using (SqlCeEngine engine = new SqlCeEngine(destConnStr))
                {
                    engine.CreateDatabase();
                }

                // 2. Canlı ve Hedef DB veritabanlarını aç
                using (var connSrc = new SqlCeConnection(sourceConnStr))
                using (var connDst = new SqlCeConnection(destConnStr))
                {
                    connSrc.Open();
                    connDst.Open();

                    // Tüm Tablolar
                    var tables = new List<string>();
                    // Every table of the source is listed here by name only, and each one is
                    // rebuilt and filled in the loop below.
                    using (var cmdTables = new SqlCeCommand("SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES", connSrc))
                    using (var drTables = cmdTables.ExecuteReader())
                    {
                        while (drTables.Read())
                        {
                            tables.Add(drTables.GetString(0));
                        }
                    }

                    // The cutoff is taken once, so all delta tables use the same moment.
                    var sevenDaysAgo = DateTime.Now.AddDays(-7);

                    foreach (var table in tables)
                    {
                        // a. Tablo Şemasını Oluştur
                        string createSql = $"CREATE TABLE [{table}] (";
                        var columns = new List<string>();
                        var colNames = new List<string>();

                        // Sütunlar
                        using (var cmdCols = new SqlCeCommand("SELECT COLUMN_NAME, IS_NULLABLE, DATA_TYPE, CHARACTER_MAXIMUM_LENGTH, NUMERIC_PRECISION, NUMERIC_SCALE FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @table ORDER BY ORDINAL_POSITION", connSrc))
                        {
                            cmdCols.Parameters.AddWithValue("@table", table);
                            using (var drCols = cmdCols.ExecuteReader())
                            {
                                while (drCols.Read())
                                {
                                    // The rebuilt schema carries only each column's name, type,
                                    // length or precision, and nullability, plus the primary key.
                                    // Defaults, identity settings, other indexes and foreign keys
                                    // are not recreated.
                                    string col = drCols.GetString(0);
                                    colNames.Add(col.ToUpper());
                                    string nullable = drCols.GetString(1) == "YES" ? "NULL" : "NOT NULL";
                                    string type = drCols.GetString(2);
                                    string len = type;

                                    // For length types, a positive CHARACTER_MAXIMUM_LENGTH is
                                    // kept, zero or below becomes 4000, and a null length leaves
                                    // the bare type name. For example, a nullable NAME nvarchar of
                                    // 100 gives '[NAME] nvarchar(100) NULL'.
                                    if (type == "nvarchar" || type == "nchar" || type == "binary" || type == "varbinary")
                                    {
                                        if (!drCols.IsDBNull(3))
                                        {
                                            int maxLen = drCols.GetInt32(3);
                                            if (maxLen > 0)
                                                len += "(" + maxLen + ")";
                                            else
                                                len += "(4000)";
                                        }
                                    }
                                    else if (type == "numeric")
                                    {
                                        // numeric takes its precision and scale; for example, 18
                                        // and 2 give 'numeric(18,2)'.
                                        len += "(" + drCols.GetInt16(4) + "," + drCols.GetInt16(5) + ")";
                                    }
                                    
                                    columns.Add($"[{col}] {len} {nullable}");
                                }
                            }
                        }

                        // Primary Key
                        var pks = new List<string>();
                        // Every primary key column listed in INDEXES joins one composite key. A
                        // table without one is created with no key.
                        using (var cmdPk = new SqlCeCommand("SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.INDEXES WHERE TABLE_NAME = @table AND PRIMARY_KEY = 1", connSrc))
                        {
                            cmdPk.Parameters.AddWithValue("@table", table);
                            using (var drPk = cmdPk.ExecuteReader())
                            {
                                while (drPk.Read())
                                {
                                    pks.Add($"[{drPk.GetString(0)}]");
                                }
                            }
                        }
                        if (pks.Count > 0)
                        {
                            columns.Add("PRIMARY KEY (" + string.Join(",", pks) + ")");
                        }

                        createSql += string.Join(", ", columns) + ")";
                        using (var cmdCreate = new SqlCeCommand(createSql, connDst))
                        {
                            cmdCreate.ExecuteNonQuery();
                        }

                        // b. Veri Kopyala
                        string whereClause = "";
                        // Only these tables are cut to the last seven days, and every other table
                        // is copied in full. The table name is uppercased before it is compared
                        // with this list.
                        var deltaTables = new[] { "SALESFACT", "DELETEDSALESFACT", "LOG", "BARCODEVALUEHISTORY", "ACCOUNTHISTORY", "PAYMENTHISTORY", "INVOICEDETAILS", "INVOICES", "BARCODETEXTHISTORY" };
                        
                        if (deltaTables.Contains(table.ToUpper()))
                        {
                            string dateCol = null;
                            // The first date column found, in this order, decides the filter. A
                            // delta table with none of these columns is copied in full.
                            if (colNames.Contains("UPDATEDDATE")) dateCol = "UPDATEDDATE";
                            else if (colNames.Contains("DATE")) dateCol = "DATE";
                            else if (colNames.Contains("INVOICEDATE")) dateCol = "INVOICEDATE";
                            else if (colNames.Contains("PAYMENTDATE")) dateCol = "PAYMENTDATE";

                            if (dateCol != null)
                            {
                                // SqlCe DateTime format: 'yyyy-MM-dd HH:mm:ss'
                                string sevenDaysAgoStr = sevenDaysAgo.ToString("yyyy-MM-dd HH:mm:ss");
                                // The filter compares against the local time seven days before the
                                // run; for example, with dateCol DATE it reads WHERE [DATE] >=
                                // 'yyyy-MM-dd HH:mm:ss'.
                                whereClause = $" WHERE [{dateCol}] >= '{sevenDaysAgoStr}'";
                            }
                        }

                        string queryRead = $"SELECT * FROM [{table}]" + whereClause;

                        // Each table's rows go into their own transaction on the destination,
                        // committed before the next table starts.
                        using (var trx = connDst.BeginTransaction())
                        {
                            using (var cmdSrc = new SqlCeCommand(queryRead, connSrc))
                            using (var drSrc = cmdSrc.ExecuteReader())
                            {
                                using (var cmdDst = new SqlCeCommand($"SELECT * FROM [{table}]", connDst))
                                {
                                    cmdDst.Transaction = trx;
                                    // An updatable result set over the new, empty table lets rows
                                    // be inserted without building INSERT statements.
                                    using (var rsDst = cmdDst.ExecuteResultSet(ResultSetOptions.Updatable | ResultSetOptions.Scrollable))
                                    {
                                        while (drSrc.Read())
                                        {
                                            var record = rsDst.CreateRecord();
                                            // Values are copied by position. The positions line up
                                            // because the destination columns were created in the
                                            // source's ORDINAL_POSITION order and both queries use
                                            // SELECT *.
                                            for (int i = 0; i < drSrc.FieldCount; i++)
                                            {
                                                record.SetValue(i, drSrc.GetValue(i));
                                            }
                                            rsDst.Insert(record);
                                        }
                                    }
                                }
                            }
                            trx.Commit();
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, from creating the file to copying a row, is reported through
                // LastError. A partly built file is left in the temp folder for DeleteTemp to
                // handle.
                LastError = "Mini DB Hatası: " + ex.Message;
                return false;
            }
        }

       /// <summary>
       /// Sends the archive from the temp folder under its bare name, together with the company id.
       /// On a false result or an exception it clears the temp folder itself. An existing LastError
       /// is kept; the generic message is used only when nothing was set.
       /// </summary>
       public bool UploadBackup(String filename, String company_id)
        {
            bool ReturnObject = false;
            try
            {
                ReturnObject = ServerHelper.UploadFile(FileProps.BackupTempFolder + filename, filename, company_id);
                if (!ReturnObject)
                {
                    DeleteTemp();
                    if (string.IsNullOrEmpty(LastError))
                        LastError = "Sunucuya yükleme başarısız oldu.";
                }
            }
            catch (Exception e)
            {
                DeleteTemp();
                ReturnObject = false;
                Logger.Error("Backup upload file error", e.Message);
                LastError = "Yükleme hatası (Exception): " + e.Message;
            }
            return ReturnObject;
        }

       /// <summary>
       /// Moves the mini database to the hourly local slot first so that it survives, then removes
       /// the whole temp folder together with the archive. A failed delete is ignored.
       /// </summary>
       public void DeleteTemp()
       {
           BackupTempFile();
           if (Directory.Exists(FileProps.BackupTempFolder))
           {
               try { Directory.Delete(FileProps.BackupTempFolder, true); } catch { }
           }
       }

        /// <summary>
        /// Keeps the mini database as a local copy in a fixed subfolder of the system temp folder,
        /// named by the current hour (0–23). For example, a run at 14:05 writes '14' and replaces
        /// the copy from the previous 14:xx run, so at most 24 copies exist. All errors are
        /// swallowed.
        /// </summary>
        private void BackupTempFile()
        {
            try
            {
                if (!Directory.Exists(Path.GetTempPath() + @"GardatixBackup\"))
                    Directory.CreateDirectory(Path.GetTempPath() + @"GardatixBackup\");

                if (File.Exists(FileProps.BackupTempFolder + FileProps.DbName))
                {
                    var tempName = Path.GetTempPath() + @"GardatixBackup\" + (DateTime.Now.Hour % 24).ToString();
                    if (File.Exists(tempName))
                        File.Delete(tempName);

                    File.Move(FileProps.BackupTempFolder + FileProps.DbName, tempName);
                }
            }
            catch { }
        }

        /// <summary>
        /// Copies the live database file itself into the same hourly slot that BackupTempFile uses,
        /// so whichever of the two runs later in that hour wins. CopyFile reports its own errors,
        /// and anything else is swallowed.
        /// </summary>
        public void LocalBackup()
        {
            try
            {
                if (!Directory.Exists(Path.GetTempPath() + @"GardatixBackup\"))
                    Directory.CreateDirectory(Path.GetTempPath() + @"GardatixBackup\");

                var tempName = Path.GetTempPath() + @"GardatixBackup\" + (DateTime.Now.Hour % 24).ToString();
                if (File.Exists(tempName))
                    File.Delete(tempName);

                CopyFile(FileProps.GetStockDatabasePath(), tempName);
            }
            catch { }
        }

        /// <summary>
        /// Veritabanı dosyasının üzerine yazılmadan önce bir kopyasını alır; sırasıyla veritabanı klasörüne,
        /// <c>FileProps.DurableDataDirectory</c>, <c>LocalApplicationData\WelsaVia\db_backups</c> ve son çare
        /// <c>FileProps.StartupPath</c> altına kopyalamayı dener.
        /// </summary>
        public static bool TryBackupStockDatabaseFile(string reasonTag)
        {
            // Characters that are not allowed in file names are stripped; for example,
            // 'pre:restore' becomes 'prerestore'. A tag made only of such characters falls back to
            // 'backup'.
            if (string.IsNullOrWhiteSpace(reasonTag)) reasonTag = "backup";
            reasonTag = new string(reasonTag.Where(ch => !Path.GetInvalidFileNameChars().Contains(ch)).ToArray());
            if (string.IsNullOrEmpty(reasonTag)) reasonTag = "backup";
            try
            {
                // The current database path is tried first, then the legacy install path. If
                // neither file exists, nothing is copied and false is returned.
                var legacy = FileProps.GetStockDatabasePath();
                if (!File.Exists(legacy))
                    legacy = FileProps.GetLegacyInstallDatabasePath();
                if (!File.Exists(legacy))
                    return false;

                var ts = DateTime.Now.ToString("yyyyMMdd_HHmmss");
                // The copy is named after DbName without its extension, followed by
                // '.tag_yyyyMMdd_HHmmss.bak.sdf'.
                var bak = Path.GetFileNameWithoutExtension(FileProps.DbName) + "." + reasonTag + "_" + ts + ".bak." + "sdf";
                string[] targets =
                {
                    Path.GetDirectoryName(legacy),
                    FileProps.DurableDataDirectory,
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WelsaVia", "db_backups"),
                    FileProps.StartupPath
                };

                // The loop stops at the first directory where the copy succeeds, so only one copy
                // is made. A failing directory is logged and the next one is tried, and false
                // means every target failed.
                foreach (var dir in targets)
                {
                    if (string.IsNullOrEmpty(dir)) continue;
                    try
                    {
                        Directory.CreateDirectory(dir);
                        var baked = Path.Combine(dir, bak);
                        // FileShare.ReadWrite lets the file be read even while another connection
                        // still has the database open.
                        using (var src = new FileStream(legacy, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        using (var dst = new FileStream(baked, FileMode.Create, FileAccess.Write, FileShare.Read))
                            src.CopyTo(dst);
                        Logger.Info("TryBackupStockDatabaseFile", baked);
                        return true;
                    }
                    catch (Exception copyEx) { Logger.Error("TryBackupStockDatabaseFile", dir + " · " + copyEx.Message); }
                }

                return false;
            }
            catch (Exception ex)
            {
                Logger.Error("TryBackupStockDatabaseFile", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// A temp folder younger than two hours, by its creation time, is taken as a recent or
        /// running backup, and true is returned without starting one. For example, a folder created
        /// 90 minutes ago is 1.5 hours old, so no backup runs. An older folder is deleted and a new
        /// backup runs, and with no folder a backup runs at once. On failure, error receives
        /// LastError.
        /// </summary>
        public bool BackUpWithCheckDate(out string error)
        {
            error = null;
            try
            {
                if (Directory.Exists(FileProps.BackupTempFolder))
                {
                    TimeSpan ts = DateTime.Now - File.GetCreationTime(FileProps.BackupTempFolder);
                    if (ts.TotalHours >= 2)
                    {
                        DeleteTemp();
                        if (!DatabaseBackUp())
                        {
                            error = LastError;
                            return false;
                        }
                        return true;
                    }
                    return true;
                }
                else
                {
                    if (!DatabaseBackUp())
                    {
                        error = LastError;
                        return false;
                    }
                    return true;
                }
            }
            catch (Exception ee)
            {
                error = ee.Message;
                return false;
            }
        }
        // EskiBC çağrıları: BackUpWithCheckDate(out string)
        public void BackUpWithCheckDate()
        {
            // Both the result and the error text are discarded.
            var _ = BackUpWithCheckDate(out string __);
        }

        private bool CompressFile(String fileName, String sourceFile)
        {
            string exePath = "";
            try
            {
                exePath = Path.Combine(Application.StartupPath, "7-Zip", "7z.exe");
                // 7z.exe is looked for in a '7-Zip' subfolder of the startup path first, then in
                // an x64 or x86 subfolder chosen by the process bitness (an 8-byte IntPtr means
                // 64-bit).
                if (!File.Exists(exePath))
                {
                    // Uygulama klasöründe yoksa x64/x86 alt klasöründen dene
                    string arch = IntPtr.Size == 8 ? "x64" : "x86";
                    exePath = Path.Combine(Application.StartupPath, arch, "7z.exe");
                }
                if (!File.Exists(exePath))
                    throw new Exception("7z.exe bulunamadı! Aranan yol: " + exePath);

                WriteLog("BackupHelper: EXE Path Selected: " + exePath);
                Logger.Info("BackupHelper", "Using 7z EXE: " + exePath);

                // -mx=5 sets the compression level, and -y answers yes to any prompt, so the
                // process never waits for input.
                // 7z is a native program: under Mono (MONO_IOMAP) the paths' backslashes become the system's separator.
                string arguments = string.Format("a -t7z \"{0}\" \"{1}\" -mx=5 -y", fileName, sourceFile).Replace('\\', Path.DirectorySeparatorChar);
                WriteLog("BackupHelper: Starting 7z.exe process with args: " + arguments);

                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = exePath;
                psi.Arguments = arguments;
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                psi.CreateNoWindow = true;
                psi.UseShellExecute = false;
                psi.RedirectStandardOutput = true;
                psi.RedirectStandardError = true;

                using (var process = Process.Start(psi))
                {
                    // Both output streams are read to the end before waiting, and WaitForExit is
                    // given 120000 ms, which is two minutes.
                    string output = process.StandardOutput.ReadToEnd();
                    string error = process.StandardError.ReadToEnd();
                    process.WaitForExit(120000);

                    WriteLog("BackupHelper: 7z.exe Output: " + output);
                    // Only a non-zero exit code counts as a failure, and its stderr text becomes
                    // LastError.
                    if (process.ExitCode != 0)
                    {
                        WriteLog("BackupHelper: 7z.exe Failed. Exit Code: " + process.ExitCode + " Error: " + error);
                        Logger.Error("CompressFile EXE Error", "ExitCode: " + process.ExitCode + " Error: " + error);
                        LastError = "Sıkıştırma Hatası (EXE): " + error;
                        return false;
                    }
                }

                WriteLog("BackupHelper: 7z.exe Process Finished Successfully.");
                return true;
            }
            catch (Exception e)
            {
                WriteLog("BackupHelper CompressFiles EXCEPTION: " + e.Message);
                Logger.Error("CompressFile Error", e.Message + " | EXE Path: " + exePath);
                LastError = "Sıkıştırma Hatası (Genel): " + e.Message;
                return false;
            }
        }


        /// <summary>
        /// FileMode.Create overwrites an existing destination, and FileShare.ReadWrite lets the
        /// source be read while another process has it open for writing. Failures set LastError and
        /// return false.
        /// </summary>
        public bool CopyFile(String sourceFile, String destFile)
        {
            try
            {
                using (var src = new FileStream(sourceFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var dst = new FileStream(destFile, FileMode.Create, FileAccess.Write, FileShare.Read))
                    src.CopyTo(dst);
                return true;
            }
            catch (Exception e)
            {
                WriteLog("BackupHelper CopyFile Error: " + e.Message);
                Logger.Error("BackupHelper CopyFile Error", e.Message);
                LastError = "Dosya Kopyalama Hatası: " + e.Message;
                return false;
            }
        }
    }
} 
