/*
 * Creates, repairs and cleans a SQL Server Compact database reached through FileProps.ConnString.
 * Schema setup for the BARCODEVALUEHISTORY table runs at most once per process while it succeeds,
 * guarded by a volatile flag and a lock. The general runners differ only in what happens on
 * failure: it is logged and shown to the user, logged only, or swallowed. Every helper opens and
 * disposes its own connection except ExecNonQuery, which joins a caller's connection and
 * transaction. ClearUnusedProducts and MergeDuplicateBarcodeRows build on these, doing their
 * multi-step rewrites of product, sales and history rows inside transactions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using MelsaFen.Props;
using Microsoft.Win32.TaskScheduler;
using Task = System.Threading.Tasks.Task;
using MelsaFen.utils;
using MelsaFen.Business;

using Microsoft.Win32;
using System.Management;

namespace MelsaFen
{
    public partial class DBOperations
    {
        /// <summary>
        /// Set from DateTime.Now once, when the class's static fields are initialized; nothing in
        /// this code updates it afterwards.
        /// </summary>
        public static DateTime regDate = DateTime.Now;

        /// <summary>
        /// Volatile so the unlocked first check in EnsureBarcodeValueHistorySchema sees a write
        /// made under the lock by another thread. It stays false after a failed attempt, so a later
        /// call tries the schema work again.
        /// </summary>
        private static volatile bool _barcodeValueHistorySchemaEnsured;

        /// <summary>Ayarlar > Kullanıcı dashboard katsayıları (DSETTINGS anahtar öneki).</summary>
        public const string UserDashboardSettingPrefix = "USERDASH_";

        /// <summary>Her USERDASH_{kullanıcı ID} anahtarında tutulan dashboard bayrağı sayısı.</summary>
        public const int UserDashboardFlagCount = 10;

        /// <summary>Stok sorgusunda ada göre sıralama ayarının anahtarı.</summary>
        public const string StockSortByNameSettingKey = "STOCKSORTBYNAME";

        /// <summary>Hesap hareketi açıklaması için üst sınır.</summary>
        private const int AccountHistoryNoteMaxLen = 100;

        /// <summary>
        /// Private lock object that serializes the schema check and create/alter work across
        /// threads.
        /// </summary>
        private static readonly object BarcodeValueHistorySchemaLock = new object();

        /// <summary>
        /// Uses double-checked locking. If the table is missing it is created with the USERID
        /// column and a composite key; if it exists without USERID, the column is added. After one
        /// successful pass, later calls return at the first check without opening a connection.
        /// </summary>
        private static void EnsureBarcodeValueHistorySchema()
        {
            // Fast path with no locking, taken on every call after the first success.
            if (_barcodeValueHistorySchemaEnsured)
                return;

            lock (BarcodeValueHistorySchemaLock)
            {
                // Checked again inside the lock because another thread may have finished the work
                // while this one waited.
                if (_barcodeValueHistorySchemaEnsured)
                    return;

                try
                {
                    using (SqlCeConnection con = new SqlCeConnection(FileProps.ConnString))
                    {
                        con.Open();

                        // Asks INFORMATION_SCHEMA whether the table exists; COUNT(*) comes back as
                        // an int here, which the cast relies on.
                        var tableCheck = new SqlCeCommand(
                            "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'BARCODEVALUEHISTORY'",
                            con);
                        int exists = 0;
                        // If the existence query throws, exists stays 0 and CREATE TABLE is
                        // attempted. When the table does exist, that CREATE throws, the outer
                        // catch logs it and the flag stays false.
                        try { exists = (int)tableCheck.ExecuteScalar(); }
                        catch { }

                        if (exists == 0)
                        {
                            // The primary key is (BARCODE, DATE, TYPE), so two history entries for
                            // the same barcode and type must differ in timestamp or the second
                            // insert fails.
                            var cmd = new SqlCeCommand(
                                "CREATE TABLE [BARCODEVALUEHISTORY] ([BARCODE] NVARCHAR(25) NOT NULL, [DATE] DATETIME NOT NULL, [TYPE] SMALLINT NOT NULL, [OLDVALUE] FLOAT NULL, [NEWVALUE] FLOAT NULL, [USERID] INT NOT NULL DEFAULT 1, CONSTRAINT [PK_BARCODEVALUEHISTORY] PRIMARY KEY ([BARCODE],[DATE],[TYPE]))",
                                con);
                            cmd.ExecuteNonQuery();
                        }
                        else
                        {
                            // Handles tables created before USERID existed by looking the column
                            // up in INFORMATION_SCHEMA.COLUMNS.
                            var checkCmd = new SqlCeCommand(
                                "SELECT COUNT(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'BARCODEVALUEHISTORY' AND COLUMN_NAME = 'USERID'",
                                con);
                            int colCount = 0;
                            // As with the table check, a failed lookup leaves 0, which leads to an
                            // ALTER attempt.
                            try { colCount = (int)checkCmd.ExecuteScalar(); }
                            catch { }

                            if (colCount == 0)
                            {
                                // The column is NOT NULL, so it carries DEFAULT 1; inserts that
                                // omit USERID then store 1.
                                var alterCmd = new SqlCeCommand(
                                    "ALTER TABLE [BARCODEVALUEHISTORY] ADD [USERID] INT NOT NULL DEFAULT 1",
                                    con);
                                alterCmd.ExecuteNonQuery();
                            }
                        }
                    }

                    // Reached only if the connection block finished without an exception; this is
                    // the single place the flag becomes true.
                    _barcodeValueHistorySchemaEnsured = true;
                }
                catch (Exception ex)
                {
                    // Failures are logged only and never rethrown, so callers cannot tell whether
                    // the schema is in place.
                    Logger.Error("EnsureBarcodeValueHistorySchema", ex.Message);
                }
            }
        }

        /// <summary>
        /// ACTIVE_INTEGRATION ayarı boşsa veya 0-3 aralığında geçerli bir sayı değilse 0 olarak yazar.
        /// </summary>
        public static void EnsureActiveIntegrationDefaultForFreshInstall()
        {
            // Any exception, such as a missing settings table, is swallowed, so this can run
            // safely before the database is fully set up.
            try
            {
                var db = new DBOperations();
                string raw = db.GetSetting("ACTIVE_INTEGRATION");
                // Null, empty or whitespace-only values are written as "0" and the method stops
                // there.
                if (string.IsNullOrWhiteSpace(raw))
                {
                    db.UpdateSetting("ACTIVE_INTEGRATION", "0");
                    return;
                }

                int v;
                // The trimmed value must parse as an int from 0 to 3. Example: " 2 " parses to 2
                // and is kept; "7", "-1" or "abc" are all overwritten with "0".
                if (!int.TryParse(raw.Trim(), out v) || v < 0 || v > 3)
                    db.UpdateSetting("ACTIVE_INTEGRATION", "0");
            }
            catch { /* DB / tablo yoksa sessiz */ }
        }

        /// <summary>
        /// BARCODEVALUEHISTORY tablosu yoksa oluşturur, [USERID] kolonu yoksa ekler.
        /// </summary>
        public static void EnsureLegacyBarcodeValueHistorySchema()
        {
            // Public entry to the private one-time routine, sharing its flag and lock. Once it has
            // succeeded, repeat calls cost only a field read.
            EnsureBarcodeValueHistorySchema();
        }

        #region helpers
        /// <summary>
        /// Returns true only when the count query succeeds and finds zero rows. Any exception
        /// returns false, so a database that cannot be read is never reported as a fresh, empty
        /// one.
        /// </summary>
        public bool IsCompanyTableEmpty()
        {
            int count = 0;
            try
            {
                using (SqlCeConnection con = new SqlCeConnection(FileProps.ConnString))
                {
                    SqlCeCommand cmd = new SqlCeCommand("SELECT COUNT(*) FROM COMPANY", con);
                    con.Open();
                    count = (int)cmd.ExecuteScalar();
                }
            }
            catch
            {
                // Bozuk db varsayılacak
                return false;
            }
            return count == 0;
        }

        /// <summary>
        /// Returns true when the statement runs without an exception. On failure it logs a
        /// shortened query plus the error, shows a blocking message box, and returns false instead
        /// of throwing. Callers that must not raise UI should use ExecuteNonQueryQuiet.
        /// </summary>
        public bool executeQuery(String query)
        {
            bool executed = false;
            try
            {
                using (SqlCeConnection con = new SqlCeConnection(FileProps.ConnString))
                {
                    SqlCeCommand cmd = new SqlCeCommand(query, con);
                    con.Open();
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                    executed = true;
                }
            }
            catch (Exception ex)
            {
                // Shortens the query for the log. Example: a 300-character query becomes its first
                // 160 characters, trimmed, followed by an ellipsis; a null query gives an empty
                // prefix and no " | " separator.
                string q = query == null ? "" : (query.Length > 160 ? query.Substring(0, 160).Trim() + "…" : query.Trim());
                string msg = (string.IsNullOrEmpty(q) ? "" : q + " | ") + ex.Message;
                // Caps the combined query and message at 250 characters before logging; the
                // message box still shows the full exception text.
                if (msg.Length > 250) msg = msg.Substring(0, 250);
                Logger.Error("executeQuery", msg);
                ShowDbMessage("Veritabanı işlemi tamamlanamadı.\n\n" + ex.Message, "Hata", true);
            }
            return executed;
        }

        /// <summary>Mesaj kutusu ayrı metotta: veri metotları WPF türlerine dokunmadan yüklenir.</summary>
        private static void ShowDbMessage(string text, string caption, bool hand) =>
            ThemedMessageBox.ShowFromWinForms(null, text, caption, MessageBoxButton.OK, hand ? MessageBoxImage.Hand : MessageBoxImage.Exclamation, true, null, null);

        /// <summary>Sessiz NonQuery (MessageBox yok); hata yalnızca loglanır.</summary>
        public bool ExecuteNonQueryQuiet(string query)
        {
            // Like executeQuery but with no UI: success returns true, and any failure logs at most
            // 250 characters of the exception message and returns false.
            try
            {
                using (SqlCeConnection con = new SqlCeConnection(FileProps.ConnString))
                {
                    con.Open();
                    using (SqlCeCommand cmd = new SqlCeCommand(query, con))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                string m = ex.Message ?? "";
                if (m.Length > 250)
                    m = m.Substring(0, 250);

                Logger.Error("ExecuteNonQueryQuiet", m);
                return false;
            }
        }

        /// <summary>
        /// The name is placed inside square brackets as given. Every error, including a missing
        /// table, is ignored, so this can be called before a CREATE without checking whether the
        /// table exists.
        /// </summary>
        private void TryDropTableQuiet(string tableName)
        {
            try
            {
                using (SqlCeConnection con = new SqlCeConnection(FileProps.ConnString))
                {
                    con.Open();
                    using (SqlCeCommand cmd = new SqlCeCommand("DROP TABLE [" + tableName + "];", con))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch { }
        }

        /// <summary>Verilen transaction içinde NonQuery çalıştırır.</summary>
        private static void ExecNonQuery(SqlCeConnection cn, SqlCeTransaction tr, string sql)
        {
            // Runs on the caller's open connection and transaction and does not catch exceptions.
            // They propagate so the caller can roll back the whole transaction.
            using (SqlCeCommand c = new SqlCeCommand(sql, cn, tr))
            {
                c.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs the statement with ExecuteScalar and discards the result. Returns true if nothing
        /// threw; any error returns false with no log and no message.
        /// </summary>
        public bool ExecuteQuerySilent(String query)
        {
            try
            {
                using (SqlCeConnection connection = new SqlCeConnection(FileProps.ConnString))
                {
                    SqlCeCommand command = new SqlCeCommand(query, connection);
                    connection.Open();
                    command.ExecuteScalar();
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Veritabanını kurtarmak için son çare. Foreign Key (Yabancı Anahtar) kısıtlamalarını siler.
        /// Eğer bu metot çağrılırsa, bazı bütünlük garantileri (ör. satılmış ürünü silememe) artık sağlanmaz,
        /// ancak veritabanı satış kayıtları girebilir hale gelir.
        /// </summary>
        public void UseNuclearOption_DropFK()
        {
            // Drops the SALESFACT constraint first, then the DELETEDSALESFACT one on the same
            // connection. If the first drop throws, the second is never attempted. Because all
            // errors are swallowed, the caller cannot tell whether either constraint was removed.
            try
            {
                using (SqlCeConnection con = new SqlCeConnection(FileProps.ConnString))
                {
                    SqlCeCommand cmd1 = new SqlCeCommand("ALTER TABLE SALESFACT DROP CONSTRAINT FK_SALESFACT_BARCODEDIMENSION", con);
                    con.Open();
                    cmd1.ExecuteNonQuery();
                    
                    SqlCeCommand cmd2 = new SqlCeCommand("ALTER TABLE DELETEDSALESFACT DROP CONSTRAINT FK_DELETEDSALESFACT_BARCODEDIMENSION", con);
                    cmd2.ExecuteNonQuery();
                }
            }
            catch (Exception)
            {
                // Hata tespit edilemez.
            }
        }

        /// <summary>
        /// BARCODEDIMENSION tablosunu TEMP_BARCODEDIMENSION geçici tablosuna kopyalar.
        /// </summary>
        public bool TryBarcodedimensionTempBackup()
        {
            // Removes any previous copy so the CREATE below does not fail on an existing table.
            TryDropTableQuiet("TEMP_BARCODEDIMENSION");

            // The copy below uses "select *", so this column list must match BARCODEDIMENSION in
            // count, order and types. A column added to BARCODEDIMENSION must be added here as
            // well.
            if (
                !ExecuteNonQueryQuiet(
                    "CREATE TABLE [TEMP_BARCODEDIMENSION] ([BARCODE] NVARCHAR(25) NOT NULL,[PRODUCTCODE] NVARCHAR(50) NOT NULL,[NAME] NVARCHAR(100) NOT NULL,[CATID] INT NOT NULL, [SUBCATID] INT NOT NULL, [BRANDID] INT NOT NULL,[UNITID] INT NOT NULL,[QUANTITY] FLOAT NOT NULL,[SALESPRICE] FLOAT NOT NULL,[BUYINGPRICE] FLOAT NOT NULL,[KDV] FLOAT NOT NULL,[DELETED] BIT NOT NULL DEFAULT 0,[YERLI] BIT NOT NULL DEFAULT 0,[CRITICALSTOCK] INT NOT NULL DEFAULT 10,[QUICKSALES] INT NOT NULL DEFAULT 0,[UPDATEDDATE] DATETIME,[SALESPRICE2] FLOAT, [SALESPRICE3] FLOAT, [SALESPRICE4] FLOAT, [SALESPRICE5] FLOAT); "))
                return false;

            // Returns false if the copy fails. The table is left as it is, and the next call drops
            // it before creating it again.
            return ExecuteNonQueryQuiet("insert into TEMP_BARCODEDIMENSION select * from BARCODEDIMENSION;");
        }

        /// <summary>
        /// Deletes nothing: it only writes an info log entry saying the call was ignored.
        /// </summary>
        public void salesfactClear()
        {
            // Veri güvenliği: finansal veriler bu yoldan silinmez; fonksiyon yalnızca çağrıyı loglar.
            Logger.Info("salesfactClear", "Çağrı yok sayıldı (veri güvenliği).");
        }

        #endregion

        #region databaseclean_fenrirav5(dmo.ClearUnusedProductsFromDB)

        /// <summary>
        /// Satış ve tarihsel referansları olmayan fiziki ürünleri (hayalet ürünleri) veritabanından kalıcı olarak siler.
        /// </summary>
        public void ClearUnusedProducts()
        {
            // A stock database backup must succeed before anything is changed; otherwise the
            // method logs the failure and returns.
            if (!DatabaseSafety.TryBackupStockDatabase("ClearUnusedProducts"))
            {
                Logger.Error("ClearUnusedProducts", "SDF yedeği alınamadı; işlem iptal.");
                return;
            }

            // Eski bir işlemden kalmış geçici tablolar varsa önlem amaçlı sil.
            TryDropTableQuiet("TEMP_BARCODEDIMENSION");
            // Leftover TEMP_ tables from an interrupted earlier run would make the CREATE
            // statements below fail, so they are dropped first.
            TryDropTableQuiet("TEMP_SALESFACT");
            TryDropTableQuiet("TEMP_BARCODETEXTHISTORY");
            TryDropTableQuiet("TEMP_BARCODEVALUEHISTORY");

            try
            {
                // All copy, delete and restore steps share one connection and one transaction, so
                // they commit or roll back together.
                using (SqlCeConnection cn = new SqlCeConnection(FileProps.ConnString))
                {
                    cn.Open();

                    using (SqlCeTransaction tx = cn.BeginTransaction())
                    {
                        try
                        {
                            // 1- Tabloları kopyalamak için geçici tablolar oluştur
                            ExecNonQuery(cn, tx, "CREATE TABLE [TEMP_BARCODEDIMENSION] ([BARCODE] NVARCHAR(25) NOT NULL,[PRODUCTCODE] NVARCHAR(50) NOT NULL,[NAME] NVARCHAR(100) NOT NULL,[CATID] INT NOT NULL, [SUBCATID] INT NOT NULL, [BRANDID] INT NOT NULL,[UNITID] INT NOT NULL,[QUANTITY] FLOAT NOT NULL,[SALESPRICE] FLOAT NOT NULL,[BUYINGPRICE] FLOAT NOT NULL,[KDV] FLOAT NOT NULL,[DELETED] BIT NOT NULL DEFAULT 0,[YERLI] BIT NOT NULL DEFAULT 0,[CRITICALSTOCK] INT NOT NULL DEFAULT 10,[QUICKSALES] INT NOT NULL DEFAULT 0,[UPDATEDDATE] DATETIME,[SALESPRICE2] FLOAT, [SALESPRICE3] FLOAT, [SALESPRICE4] FLOAT, [SALESPRICE5] FLOAT); ");
                            // Each TEMP_ table must match its source table's column order and
                            // count, because every copy uses "insert ... select *" in both
                            // directions.
                            ExecNonQuery(cn, tx, "CREATE TABLE [TEMP_SALESFACT] ( [TRANSACTIONID] BIGINT NOT NULL, [BARCODE] NVARCHAR(25) NOT NULL, [TIMESTAMP] DATETIME NOT NULL, [QUANTITY] FLOAT NOT NULL, [SALESPRICE] FLOAT NOT NULL, [BUYINGPRICE] FLOAT NOT NULL, [KDV] FLOAT NOT NULL, [USERID] INT NOT NULL DEFAULT 1 );");
                            ExecNonQuery(cn, tx, "CREATE TABLE [TEMP_BARCODETEXTHISTORY] ( [OLDBARCODE] NVARCHAR(25) NOT NULL, [NEWBARCODE] NVARCHAR(25), [DATE] DATETIME NOT NULL, [TYPE] SMALLINT NOT NULL, [OLDNAME] NVARCHAR(100), [NEWNAME] NVARCHAR(100), [USERID] INT NOT NULL DEFAULT 1 );");
                            ExecNonQuery(cn, tx, "CREATE TABLE [TEMP_BARCODEVALUEHISTORY] ( [BARCODE] NVARCHAR(25) NOT NULL, [DATE] DATETIME NOT NULL, [TYPE] SMALLINT NOT NULL, [OLDVALUE] FLOAT, [NEWVALUE] FLOAT, [USERID] INT NOT NULL DEFAULT 1 );");

                            // 2- Referansı olan ürünleri temp_barcodedimension'a aktar
                            ExecNonQuery(cn, tx, "insert into TEMP_BARCODEDIMENSION select * from barcodedimension where barcode in ( select barcode from ( select barcode from salesfact union all select oldbarcode as barcode from barcodetexthistory union all select barcode from barcodevaluehistory union all select barcode from barcodedimension where deleted = 0 ) as t group by barcode );");
                            // Sales and both history tables are copied in full; they are only
                            // parked here so that BARCODEDIMENSION can be emptied.
                            ExecNonQuery(cn, tx, "insert into TEMP_SALESFACT select * from salesfact;");
                            ExecNonQuery(cn, tx, "insert into TEMP_BARCODETEXTHISTORY select * from BARCODETEXTHISTORY;");
                            ExecNonQuery(cn, tx, "insert into TEMP_BARCODEVALUEHISTORY select * from BARCODEVALUEHISTORY;");

                            // 3- Ana tabloları temizle
                            ExecNonQuery(cn, tx, "DELETE FROM SALESFACT;");
                            ExecNonQuery(cn, tx, "DELETE FROM BARCODETEXTHISTORY;");
                            ExecNonQuery(cn, tx, "DELETE FROM BARCODEVALUEHISTORY;");
                            ExecNonQuery(cn, tx, "DELETE FROM BARCODEDIMENSION;");

                            // 4- Temp tablolardaki (kurtarılmış) verileri ana tablolara geri yaz
                            ExecNonQuery(cn, tx, "insert into BARCODEDIMENSION select * from TEMP_BARCODEDIMENSION;");
                            ExecNonQuery(cn, tx, "insert into SALESFACT select * from TEMP_SALESFACT;");
                            ExecNonQuery(cn, tx, "insert into BARCODETEXTHISTORY select * from TEMP_BARCODETEXTHISTORY;");
                            ExecNonQuery(cn, tx, "insert into BARCODEVALUEHISTORY select * from TEMP_BARCODEVALUEHISTORY;");

                            // Nothing is committed until every step has succeeded.
                            tx.Commit();
                        }
                        catch (Exception ex)
                        {
                            // After a rollback the method returns without the cleanup below; any
                            // TEMP_ tables left behind are dropped at the start of the next run.
                            try { tx.Rollback(); } catch { }
                            Logger.Error("ClearUnusedProducts", ex.Message);
                            return;
                        }
                    }
                }

                // 5- Geçici tabloları sil ve veritabanını küçült
                TryDropTableQuiet("TEMP_BARCODEDIMENSION");
                TryDropTableQuiet("TEMP_SALESFACT");
                TryDropTableQuiet("TEMP_BARCODETEXTHISTORY");
                TryDropTableQuiet("TEMP_BARCODEVALUEHISTORY");

                try
                {
                    // Shrink compacts the database file to reclaim space. Its failure is logged
                    // separately and does not affect the data already committed.
                    SqlCeEngine en = new SqlCeEngine(FileProps.ConnString);
                    en.Shrink();
                }
                catch (Exception ex)
                {
                    Logger.Error("ClearUnusedProducts_Shrink", ex.Message);
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the transaction, such as the connection failing to
                // open, and logs them.
                Logger.Error("ClearUnusedProducts", ex.Message);
            }
        }

        /// <summary>
        /// Program her açıldığında çalışan veritabanı sağlama asistanı.
        /// 1. Barkodların başındaki/sonundaki boşlukları temizler.
        /// 2. Boş kalmış güncelleme tarihlerini bugün olarak ayarlar.
        /// 3. Mükerrer barkod satırlarını birleştirir.
        /// Hatalarda Logger.Error() satırı ile sessizce geçer, kullanıcıyı uğraştırmaz.
        /// </summary>
        public void FixBarcodesAtStartup()
        {
            // Each statement goes through executeQuery, which returns false instead of throwing. A
            // failing statement is therefore logged and shown in a message box, and the remaining
            // steps still run.
            try
            {
                // LIKE ' %' and '% ' match only a leading or trailing space character; other
                // whitespace such as tabs is not matched by these filters.
                this.executeQuery("UPDATE BARCODEDIMENSION SET BARCODE = LTRIM(RTRIM(BARCODE)) WHERE BARCODE LIKE ' %' OR BARCODE LIKE '% '");
                // Sales barcodes are trimmed the same way so they keep matching the trimmed
                // product barcodes.
                this.executeQuery("UPDATE SALESFACT SET BARCODE = LTRIM(RTRIM(BARCODE)) WHERE BARCODE LIKE ' %' OR BARCODE LIKE '% '");
                // Rows with a NULL UPDATEDDATE get the current date and time.
                this.executeQuery("UPDATE BARCODEDIMENSION SET UPDATEDDATE = GETDATE() WHERE UPDATEDDATE IS NULL");

                // Runs after trimming. Rows whose UPDATE did not trim them are still caught here,
                // because grouping uses the trimmed barcode.
                MergeDuplicateBarcodeRows();
            }
            catch (Exception ex)
            {
                Logger.Error("FixBarcodesAtStartup", ex.Message);
            }
        }

        /// <summary>
        /// Boşluklar kırpıldığında aynı BARCODE'a sahip mükerrer satırları
        /// tek satıra indirir; stok miktarlarını toplar.
        /// </summary>
        private void MergeDuplicateBarcodeRows()
        {
            // Any failure while opening the connection or scanning rows is logged and ends the
            // whole merge. A failure inside one group only rolls back that group.
            try
            {
                using (SqlCeConnection cn = new SqlCeConnection(FileProps.ConnString))
                {
                    cn.Open();
                    // Maps each trimmed barcode to every (raw barcode, quantity) row that trims to
                    // it. The comparison is ordinal, so "abc" and "ABC" fall into separate groups.
                    var groups = new Dictionary<string, System.Collections.Generic.List<System.Tuple<string, double>>>(StringComparer.Ordinal);
                    using (SqlCeCommand cmd = new SqlCeCommand("SELECT BARCODE, QUANTITY FROM BARCODEDIMENSION", cn))
                    using (SqlCeDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            // Rows with a NULL barcode, or a barcode that is blank after trimming,
                            // take part in no group.
                            if (rdr.IsDBNull(0)) continue;
                            string raw = rdr.GetString(0) ?? "";
                            string key = raw.Trim();
                            if (key.Length == 0) continue;
                            double q = rdr.IsDBNull(1) ? 0d : Convert.ToDouble(rdr.GetValue(1));
                            System.Collections.Generic.List<System.Tuple<string, double>> lst;
                            if (!groups.TryGetValue(key, out lst))
                            {
                                lst = new System.Collections.Generic.List<System.Tuple<string, double>>();
                                groups[key] = lst;
                            }
                            lst.Add(System.Tuple.Create(raw, q));
                        }
                    }
                    foreach (var kv in groups)
                    {
                        // Groups with a single row have nothing to merge and are skipped.
                        if (kv.Value == null || kv.Value.Count < 2) continue;
                        string keepBc = kv.Key;
                        double totalQty = 0d;
                        foreach (var pair in kv.Value) totalQty += pair.Item2;
                        string keepRaw = null;
                        // Prefers a row whose raw barcode already equals the trimmed form,
                        // otherwise the first row read. Example: "ABC", " ABC" and "ABC " keep
                        // "ABC"; " X" and "X " keep " X".
                        foreach (var pair in kv.Value)
                        {
                            if (string.Equals(pair.Item1, keepBc, StringComparison.Ordinal)) { keepRaw = pair.Item1; break; }
                        }
                        if (keepRaw == null) keepRaw = kv.Value[0].Item1;

                        // Each group gets its own transaction, so a failure in one group leaves
                        // groups merged earlier committed.
                        using (SqlCeTransaction tr = cn.BeginTransaction())
                        {
                            try
                            {
                                string pc = "", name = "";
                                int cat = 0, sub = 0, brand = 0, unit = 0;
                                double sp = 0, bp = 0, kdv = 0;
                                bool del = false, yerli = false;
                                int critical = 10, qs = 0;
                                // Defaults used when a column is NULL; they feed the rebuilt row
                                // below only if that step is needed.
                                object ud = System.DateTime.Now, sp2 = DBNull.Value, sp3 = DBNull.Value, sp4 = DBNull.Value, sp5 = DBNull.Value;
                                // Reads the kept row's fields, since it may have to be deleted and
                                // re-inserted with the same values further down.
                                using (SqlCeCommand q = new SqlCeCommand(
                                    "SELECT TOP(1) PRODUCTCODE,NAME,CATID,SUBCATID,BRANDID,UNITID,SALESPRICE,BUYINGPRICE,KDV,DELETED,YERLI,CRITICALSTOCK,QUICKSALES,UPDATEDDATE,SALESPRICE2,SALESPRICE3,SALESPRICE4,SALESPRICE5 FROM BARCODEDIMENSION WHERE BARCODE = @bc", cn, tr))
                                {
                                    q.Parameters.AddWithValue("@bc", keepRaw);
                                    using (SqlCeDataReader r2 = q.ExecuteReader())
                                    {
                                        if (r2.Read())
                                        {
                                            pc = r2.IsDBNull(0) ? "" : r2.GetString(0);
                                            name = r2.IsDBNull(1) ? "" : r2.GetString(1);
                                            cat = r2.IsDBNull(2) ? 0 : r2.GetInt32(2);
                                            sub = r2.IsDBNull(3) ? 0 : r2.GetInt32(3);
                                            brand = r2.IsDBNull(4) ? 0 : r2.GetInt32(4);
                                            unit = r2.IsDBNull(5) ? 0 : r2.GetInt32(5);
                                            sp = r2.IsDBNull(6) ? 0d : Convert.ToDouble(r2.GetValue(6));
                                            bp = r2.IsDBNull(7) ? 0d : Convert.ToDouble(r2.GetValue(7));
                                            kdv = r2.IsDBNull(8) ? 0d : Convert.ToDouble(r2.GetValue(8));
                                            del = !r2.IsDBNull(9) && Convert.ToBoolean(r2.GetValue(9));
                                            yerli = !r2.IsDBNull(10) && Convert.ToBoolean(r2.GetValue(10));
                                            critical = r2.IsDBNull(11) ? 10 : Convert.ToInt32(r2.GetValue(11));
                                            qs = r2.IsDBNull(12) ? 0 : Convert.ToInt32(r2.GetValue(12));
                                            if (!r2.IsDBNull(13)) ud = r2.GetValue(13);
                                            if (!r2.IsDBNull(14)) sp2 = r2.GetValue(14);
                                            if (!r2.IsDBNull(15)) sp3 = r2.GetValue(15);
                                            if (!r2.IsDBNull(16)) sp4 = r2.GetValue(16);
                                            if (!r2.IsDBNull(17)) sp5 = r2.GetValue(17);
                                        }
                                        else
                                        {
                                            // The kept row is no longer found, so this group is
                                            // rolled back and skipped; leaving the using block
                                            // disposes the transaction.
                                            tr.Rollback();
                                            continue;
                                        }
                                    }
                                }

                                // Every variant with a raw barcode other than keepRaw is deleted.
                                // Rows whose raw barcode equals keepRaw exactly are left for the
                                // update below.
                                foreach (var pair in kv.Value)
                                {
                                    if (string.Equals(pair.Item1, keepRaw, StringComparison.Ordinal)) continue;
                                    using (SqlCeCommand d = new SqlCeCommand("DELETE FROM BARCODEDIMENSION WHERE BARCODE = @bc", cn, tr))
                                    {
                                        d.Parameters.AddWithValue("@bc", pair.Item1);
                                        d.ExecuteNonQuery();
                                    }
                                    // Sales rows under each removed variant are pointed at the
                                    // trimmed barcode. A failure here is ignored and the merge
                                    // continues.
                                    try
                                    {
                                        using (SqlCeCommand upd = new SqlCeCommand("UPDATE SALESFACT SET BARCODE = @keep WHERE BARCODE = @old", cn, tr))
                                        {
                                            upd.Parameters.AddWithValue("@keep", keepBc);
                                            upd.Parameters.AddWithValue("@old", pair.Item1);
                                            upd.ExecuteNonQuery();
                                        }
                                    }
                                    catch { }
                                }

                                // Renames every row still under keepRaw to the trimmed barcode and
                                // sets the summed quantity. Example: rows with quantities 3, 2 and
                                // 5 end as stock 10.
                                using (SqlCeCommand upd2 = new SqlCeCommand(
                                    "UPDATE BARCODEDIMENSION SET BARCODE = @keep, QUANTITY = @qty, UPDATEDDATE = @ud WHERE BARCODE = @old", cn, tr))
                                {
                                    upd2.Parameters.AddWithValue("@keep", keepBc);
                                    upd2.Parameters.AddWithValue("@qty", totalQty);
                                    upd2.Parameters.AddWithValue("@ud", ud ?? System.DateTime.Now);
                                    upd2.Parameters.AddWithValue("@old", keepRaw);
                                    upd2.ExecuteNonQuery();
                                }

                                // More than one match means several rows had exactly the keepRaw
                                // barcode, so all of them were renamed together.
                                int leftMatching;
                                using (SqlCeCommand cnt = new SqlCeCommand("SELECT COUNT(*) FROM BARCODEDIMENSION WHERE BARCODE = @bc", cn, tr))
                                {
                                    cnt.Parameters.AddWithValue("@bc", keepBc);
                                    leftMatching = Convert.ToInt32(cnt.ExecuteScalar());
                                }
                                // In that case every copy is deleted and a single row is inserted
                                // again from the values read above, with the total quantity.
                                if (leftMatching > 1)
                                {
                                    using (SqlCeCommand d2 = new SqlCeCommand("DELETE FROM BARCODEDIMENSION WHERE BARCODE = @bc", cn, tr))
                                    {
                                        d2.Parameters.AddWithValue("@bc", keepBc);
                                        d2.ExecuteNonQuery();
                                    }
                                    using (SqlCeCommand add = new SqlCeCommand(
                                        "INSERT INTO BARCODEDIMENSION (BARCODE,PRODUCTCODE,NAME,CATID,SUBCATID,BRANDID,UNITID,QUANTITY,SALESPRICE,BUYINGPRICE,KDV,DELETED,YERLI,CRITICALSTOCK,QUICKSALES,UPDATEDDATE,SALESPRICE2,SALESPRICE3,SALESPRICE4,SALESPRICE5) VALUES (@bc,@pc,@name,@cat,@sub,@brand,@unit,@qty,@sp,@bp,@kdv,@del,@yerli,@crit,@qs,@ud,@sp2,@sp3,@sp4,@sp5)", cn, tr))
                                    {
                                        add.Parameters.AddWithValue("@bc", keepBc);
                                        add.Parameters.AddWithValue("@pc", pc ?? "");
                                        add.Parameters.AddWithValue("@name", name ?? "");
                                        add.Parameters.AddWithValue("@cat", cat);
                                        add.Parameters.AddWithValue("@sub", sub);
                                        add.Parameters.AddWithValue("@brand", brand);
                                        add.Parameters.AddWithValue("@unit", unit);
                                        add.Parameters.AddWithValue("@qty", totalQty);
                                        add.Parameters.AddWithValue("@sp", sp);
                                        add.Parameters.AddWithValue("@bp", bp);
                                        add.Parameters.AddWithValue("@kdv", kdv);
                                        add.Parameters.AddWithValue("@del", del);
                                        add.Parameters.AddWithValue("@yerli", yerli);
                                        add.Parameters.AddWithValue("@crit", critical);
                                        add.Parameters.AddWithValue("@qs", qs);
                                        add.Parameters.AddWithValue("@ud", ud ?? System.DateTime.Now);
                                        add.Parameters.AddWithValue("@sp2", sp2 ?? DBNull.Value);
                                        add.Parameters.AddWithValue("@sp3", sp3 ?? DBNull.Value);
                                        add.Parameters.AddWithValue("@sp4", sp4 ?? DBNull.Value);
                                        add.Parameters.AddWithValue("@sp5", sp5 ?? DBNull.Value);
                                        add.ExecuteNonQuery();
                                    }
                                }

                                // Commits only after the delete, rename and any rebuild have all
                                // succeeded for this group.
                                tr.Commit();
                                // Records each merge with its row count and total. Example: 'ABC'
                                // (3 satır → 1, stok=10).
                                Logger.Error("FixBarcodesAtStartup.MergeDuplicate",
                                    "Birleştirildi: '" + keepBc + "' (" + kv.Value.Count + " satır → 1, stok=" + totalQty + ")");
                            }
                            catch (Exception ex)
                            {
                                // Rolls back only this group; the loop then moves on to the next
                                // group.
                                try { tr.Rollback(); } catch { }
                                Logger.Error("FixBarcodesAtStartup.MergeDuplicate", keepBc + ": " + ex.Message);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs failures that end the whole merge, such as the scan query failing.
                Logger.Error("MergeDuplicateBarcodeRows", ex.Message);
            }
        }

        #endregion
    }
}
