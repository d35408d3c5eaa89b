/*
 * Records which product lines on a customer account's purchase receipts have been paid off, in a
 * CARI_PRODUCT_PAYMENT table that it creates on first use in the SQL CE database. Each public
 * method opens its own connection and calls EnsureTables first, except GetLatestHistoryId, which
 * reads only ACCOUNTHISTORY. Payments are keyed by transaction id plus barcode through MakeKey.
 * LoadProductLedger joins these sums with the quantities sold in SALESFACT for the account's
 * recent ACCOUNTHISTORY transactions to compute the remaining quantity and amount per line.
 * Database errors are logged and turned into empty, partial or zero results instead of being
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Globalization;
using MelsaFen.Business;
using MelsaFen.Props;

namespace MelsaFen.utils
{
    /// <summary>Cari ürün alışı ödeme / kapama kayıtları (CARI_PRODUCT_PAYMENT).</summary>
    public static class CariProductPaymentStore
    {
        /// <summary>
        /// Gate serialises table creation. _ensured records that it succeeded, so later calls
        /// return without touching the database.
        /// </summary>
        private static readonly object Gate = new object();
        private static bool _ensured;

        public static void EnsureTables()
        {
            lock (Gate)
            {
                // _ensured is set only after both statements succeed. After a failure, the next
                // call tries the whole creation again.
                if (_ensured) return;
                try
                {
                    using (var c = new SqlCeConnection(FileProps.ConnString))
                    {
                        c.Open();
                        // The table is created before its index, because the index statement
                        // refers to it.
                        TryExec(c,
                            "CREATE TABLE [CARI_PRODUCT_PAYMENT] (" +
                            "[ID] INT IDENTITY(1,1) NOT NULL, " +
                            "[ACCOUNTID] INT NOT NULL, " +
                            "[TRANSACTIONID] BIGINT NOT NULL, " +
                            "[BARCODE] NVARCHAR(25) NOT NULL, " +
                            "[NAME] NVARCHAR(100) NULL, " +
                            "[QUANTITY] FLOAT NOT NULL, " +
                            "[UNITPRICE] FLOAT NOT NULL, " +
                            "[LINEAMOUNT] FLOAT NOT NULL, " +
                            "[VATPERCENT] INT NOT NULL DEFAULT 0, " +
                            "[HISTORYID] INT NULL, " +
                            "[TIMESTAMP] DATETIME NOT NULL, " +
                            "[DELETED] BIT NOT NULL DEFAULT 0, " +
                            "CONSTRAINT [PK_CARI_PRODUCT_PAYMENT] PRIMARY KEY ([ID]))");
                        TryExec(c,
                            "CREATE INDEX [IX_CARI_PROD_PAY_ACC] ON [CARI_PRODUCT_PAYMENT] ([ACCOUNTID], [DELETED])");
                    }
                    _ensured = true;
                    Logger.Info("CariProductPaymentStore", "CARI_PRODUCT_PAYMENT hazır.");
                }
                catch (Exception ex)
                {
                    Logger.Error("CariProductPaymentStore.EnsureTables", ex.Message);
                }
            }
        }

        /// <summary>
        /// Runs one DDL statement. A SqlCeException whose NativeError is one of the three listed
        /// codes is ignored, and any other is rethrown to EnsureTables, which logs it and leaves
        /// _ensured false.
        /// </summary>
        private static void TryExec(SqlCeConnection con, string sql)
        {
            try
            {
                using (var cmd = new SqlCeCommand(sql, con)) cmd.ExecuteNonQuery();
            }
            catch (SqlCeException sex)
            {
                if (sex.NativeError != 2714 && sex.NativeError != 2501 && sex.NativeError != 2504)
                    throw;
            }
        }

        /// <summary>Faturada kapatılan toplam (barkod+fiş bazında).</summary>
        public static Dictionary<string, double> GetPaidQuantityMap(int accountId)
        {
            // Returns total paid quantity per MakeKey key for the account's non-deleted payments.
            // Keys compare case-insensitively, so rows (1001, "ABC", 2) and (1001, "abc", 1.5)
            // merge into one entry of 3.5, under the spelling seen first. If reading fails, the
            // entries summed so far are returned.
            EnsureTables();
            var map = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            try
            {
                using (var c = new SqlCeConnection(FileProps.ConnString))
                {
                    c.Open();
                    using (var cmd = new SqlCeCommand(
                        "SELECT [TRANSACTIONID], [BARCODE], [QUANTITY] FROM [CARI_PRODUCT_PAYMENT] WHERE [ACCOUNTID]=@a AND [DELETED]=0", c))
                    {
                        cmd.Parameters.AddWithValue("@a", accountId);
                        using (var r = cmd.ExecuteReader())
                        {
                            while (r.Read())
                            {
                                long tid = Convert.ToInt64(r.GetValue(0));
                                // Barcodes are trimmed here as in MakeKey, so keys built from
                                // SALESFACT rows line up with keys built from payment rows.
                                string bc = r.IsDBNull(1) ? "" : r.GetString(1).Trim();
                                double q = Convert.ToDouble(r.GetValue(2));
                                string key = MakeKey(tid, bc);
                                double prev;
                                // TryGetValue leaves prev at 0 for a new key, so the first row
                                // just stores its own quantity.
                                map.TryGetValue(key, out prev);
                                map[key] = prev + q;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("CariProductPaymentStore.GetPaidQuantityMap", ex.Message);
            }
            return map;
        }

        public static string MakeKey(long transactionId, string barcode)
        {
            // For example, (1001, " ABC ") gives "1001|ABC" and a null barcode gives "1001|".
            // LoadProductLedger relies on the first '|' to split the key back into its two parts.
            return transactionId.ToString(CultureInfo.InvariantCulture) + "|" + (barcode ?? "").Trim();
        }

        public static void AddPayments(int accountId, int historyId, IList<OdealIntegrationHelper.OdealCariSaleLine> lines)
        {
            // Nothing is written for a non-positive account id or an empty line list, and
            // EnsureTables is not even called.
            if (accountId <= 0 || lines == null || lines.Count == 0) return;
            EnsureTables();
            try
            {
                using (var c = new SqlCeConnection(FileProps.ConnString))
                {
                    c.Open();
                    foreach (var line in lines)
                    {
                        // Lines with quantity at or below 0.0001 or with a blank barcode are
                        // skipped one by one. The remaining lines are still inserted.
                        if (line == null || line.Quantity <= 0.0001) continue;
                        string bc = (line.Barcode ?? "").Trim();
                        if (bc.Length == 0) continue;
                        double unit = line.UnitGrossPrice;
                        // The line amount is rounded to cents away from zero. For example, 0.5 ×
                        // 2.25 = 1.125 is stored as 1.13, while UNITPRICE keeps the unrounded unit
                        // price.
                        double amt = Math.Round(line.Quantity * unit, 2, MidpointRounding.AwayFromZero);
                        // Each line is its own INSERT on the shared connection with no surrounding
                        // transaction. If one insert throws, rows already written stay and the
                        // remaining lines are not attempted.
                        using (var cmd = new SqlCeCommand(
                            "INSERT INTO [CARI_PRODUCT_PAYMENT] " +
                            "([ACCOUNTID],[TRANSACTIONID],[BARCODE],[NAME],[QUANTITY],[UNITPRICE],[LINEAMOUNT],[VATPERCENT],[HISTORYID],[TIMESTAMP],[DELETED]) VALUES " +
                            "(@a,@t,@b,@n,@q,@u,@l,@v,@h,@ts,0)", c))
                        {
                            cmd.Parameters.AddWithValue("@a", accountId);
                            cmd.Parameters.AddWithValue("@t", line.TransactionId);
                            // Barcode and name are cut to 25 and 100 characters to fit the column
                            // sizes declared in EnsureTables.
                            cmd.Parameters.AddWithValue("@b", bc.Length > 25 ? bc.Substring(0, 25) : bc);
                            string nm = line.Name ?? "";
                            if (nm.Length > 100) nm = nm.Substring(0, 100);
                            cmd.Parameters.AddWithValue("@n", nm);
                            cmd.Parameters.AddWithValue("@q", line.Quantity);
                            cmd.Parameters.AddWithValue("@u", unit);
                            cmd.Parameters.AddWithValue("@l", amt);
                            cmd.Parameters.AddWithValue("@v", line.VatPercent);
                            // A historyId of zero or less is stored as NULL. GetPayments reads
                            // NULL back as 0.
                            cmd.Parameters.AddWithValue("@h", historyId > 0 ? (object)historyId : DBNull.Value);
                            // The local clock time is stored. GetPayments orders by this value.
                            cmd.Parameters.AddWithValue("@ts", DateTime.Now);
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                Logger.Info("CariProductPaymentStore", string.Format("Cari ürün ödemesi kaydedildi: account={0}, kalem={1}, history={2}",
                    accountId, lines.Count, historyId));
            }
            catch (Exception ex)
            {
                Logger.Error("CariProductPaymentStore.AddPayments", ex.Message);
            }
        }

        /// <summary>
        /// One non-deleted CARI_PRODUCT_PAYMENT row as read by GetPayments. A NULL VATPERCENT or
        /// HISTORYID becomes 0, and a NULL barcode or name becomes "".
        /// </summary>
        public sealed class PaymentRow
        {
            public int Id;
            public int AccountId;
            public long TransactionId;
            public string Barcode;
            public string Name;
            public double Quantity;
            public double UnitPrice;
            public double LineAmount;
            public int VatPercent;
            public int HistoryId;
            public DateTime Timestamp;
        }

        /// <summary>
        /// Lists the account's non-deleted payments, newest timestamp first, with ties broken by
        /// higher ID first. Rows read before an error are still returned.
        /// </summary>
        public static List<PaymentRow> GetPayments(int accountId)
        {
            EnsureTables();
            var list = new List<PaymentRow>();
            try
            {
                using (var c = new SqlCeConnection(FileProps.ConnString))
                {
                    c.Open();
                    using (var cmd = new SqlCeCommand(
                        "SELECT [ID],[ACCOUNTID],[TRANSACTIONID],[BARCODE],[NAME],[QUANTITY],[UNITPRICE],[LINEAMOUNT],[VATPERCENT],[HISTORYID],[TIMESTAMP] " +
                        "FROM [CARI_PRODUCT_PAYMENT] WHERE [ACCOUNTID]=@a AND [DELETED]=0 ORDER BY [TIMESTAMP] DESC, [ID] DESC", c))
                    {
                        cmd.Parameters.AddWithValue("@a", accountId);
                        using (var r = cmd.ExecuteReader())
                        {
                            while (r.Read())
                            {
                                list.Add(new PaymentRow
                                {
                                    Id = Convert.ToInt32(r.GetValue(0)),
                                    AccountId = Convert.ToInt32(r.GetValue(1)),
                                    TransactionId = Convert.ToInt64(r.GetValue(2)),
                                    Barcode = r.IsDBNull(3) ? "" : r.GetString(3),
                                    Name = r.IsDBNull(4) ? "" : r.GetString(4),
                                    Quantity = Convert.ToDouble(r.GetValue(5)),
                                    UnitPrice = Convert.ToDouble(r.GetValue(6)),
                                    LineAmount = Convert.ToDouble(r.GetValue(7)),
                                    VatPercent = r.IsDBNull(8) ? 0 : Convert.ToInt32(r.GetValue(8)),
                                    HistoryId = r.IsDBNull(9) ? 0 : Convert.ToInt32(r.GetValue(9)),
                                    Timestamp = Convert.ToDateTime(r.GetValue(10))
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("CariProductPaymentStore.GetPayments", ex.Message);
            }
            return list;
        }

        /// <summary>Aynı cari hareketten (type) son ACCOUNTHISTORY ID.</summary>
        public static int GetLatestHistoryId(int accountId, int type)
        {
            // Returns 0 when no matching row exists and also on any error, so callers cannot tell
            // the two apart.
            try
            {
                using (var c = new SqlCeConnection(FileProps.ConnString))
                {
                    c.Open();
                    using (var cmd = new SqlCeCommand(
                        "SELECT TOP (1) [ID] FROM [ACCOUNTHISTORY] WHERE [ACCOUNTID]=@a AND [TYPE]=@t AND [DELETED]=0 ORDER BY [ID] DESC", c))
                    {
                        cmd.Parameters.AddWithValue("@a", accountId);
                        cmd.Parameters.AddWithValue("@t", type);
                        object o = cmd.ExecuteScalar();
                        if (o == null || o == DBNull.Value) return 0;
                        return Convert.ToInt32(o);
                    }
                }
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>Son alış fişlerinden satırlar (SALESFACT) ve ödeme tablosundan kalan adetler.</summary>
        public sealed class LedgerLine
        {
            /// <summary>
            /// TransactionId and Barcode identify the line. SoldQty, PaidQty and RemainQty are
            /// rounded to three decimals, and RemainAmount is RemainQty × UnitPrice rounded to two.
            /// </summary>
            public long TransactionId;
            public DateTime SaleDate;
            public string Barcode;
            public string Name;
            public int VatPercent;
            public double SoldQty;
            public double PaidQty;
            public double RemainQty;
            public double UnitPrice;
            public double RemainAmount;
            public bool IsFullyPaid;
        }

        /// <summary>
        /// Cari hareketlerinden (ACCOUNTHISTORY TYPE=1) son işlemler → SALESFACT kalemleri.
        /// unpaidOnly=true ise PaidQty ≥ SoldQty olanlar listede gösterilmez.
        /// </summary>
        public static List<LedgerLine> LoadProductLedger(int accountId, bool unpaidOnly)
        {
            // Steps, all on one connection: collect recent TYPE=1 transactions, sum payments per
            // key, sum SALESFACT quantities per key, look up product names, then compute the
            // remaining quantity per key and sort.
            EnsureTables();
            var result = new List<LedgerLine>();
            // A non-positive account returns an empty list without querying.
            if (accountId <= 0) return result;
            try
            {
                using (var c = new SqlCeConnection(FileProps.ConnString))
                {
                    c.Open();

                    var transactionIds = new List<Tuple<long, DateTime>>();
                    using (var cmd = new SqlCeCommand(
                        "SELECT [TRANSACTIONID], [TIMESTAMP] FROM [ACCOUNTHISTORY] " +
                        "WHERE [ACCOUNTID]=@a AND [DELETED]=0 AND [TYPE]=1 AND [TRANSACTIONID] IS NOT NULL AND [TRANSACTIONID]>0 " +
                        "ORDER BY [TIMESTAMP] DESC", c))
                    {
                        cmd.Parameters.AddWithValue("@a", accountId);
                        using (var r = cmd.ExecuteReader())
                        {
                            // Because the query sorts newest first, stopping at 200 rows keeps the
                            // 200 most recent history entries. Repeated transaction ids count
                            // toward that limit.
                            while (r.Read() && transactionIds.Count < 200)
                            {
                                long tid = Convert.ToInt64(r.GetValue(0));
                                DateTime ts = Convert.ToDateTime(r.GetValue(1));
                                transactionIds.Add(Tuple.Create(tid, ts));
                            }
                        }
                    }
                    if (transactionIds.Count == 0) return result;

                    var tidSet = new HashSet<long>();
                    var tidDate = new Dictionary<long, DateTime>();
                    foreach (var x in transactionIds)
                    {
                        // The first time a transaction id is seen it carries its newest timestamp,
                        // because the rows are ordered by descending TIMESTAMP. Later duplicates
                        // are ignored, so SaleDate is the latest history timestamp for that
                        // transaction.
                        if (tidSet.Add(x.Item1))
                            tidDate[x.Item1] = x.Item2;
                    }

                    // This builds the same per-key sums as GetPaidQuantityMap, but on the already
                    // open connection.
                    var paidMap = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
                    using (var cmd = new SqlCeCommand(
                        "SELECT [TRANSACTIONID], [BARCODE], [QUANTITY] FROM [CARI_PRODUCT_PAYMENT] WHERE [ACCOUNTID]=@a AND [DELETED]=0", c))
                    {
                        cmd.Parameters.AddWithValue("@a", accountId);
                        using (var r = cmd.ExecuteReader())
                        {
                            while (r.Read())
                            {
                                long tid = Convert.ToInt64(r.GetValue(0));
                                string bc = r.IsDBNull(1) ? "" : r.GetString(1).Trim();
                                double q = Convert.ToDouble(r.GetValue(2));
                                string key = MakeKey(tid, bc);
                                double prev;
                                paidMap.TryGetValue(key, out prev);
                                paidMap[key] = prev + q;
                            }
                        }
                    }

                    var soldMap = new Dictionary<string, Tuple<double, double, double>>(StringComparer.OrdinalIgnoreCase);
                    var tidList = new List<long>(tidSet);
                    // Ids are sent as IN-list parameters in groups of 40 to keep each command's
                    // parameter count bounded. For example, 95 ids run as three queries of 40, 40
                    // and 15 parameters named @t0 onward.
                    for (int offset = 0; offset < tidList.Count; offset += 40)
                    {
                        int take = Math.Min(40, tidList.Count - offset);
                        var paramNames = new List<string>(take);
                        for (int i = 0; i < take; i++) paramNames.Add("@t" + i);
                        string sql =
                            "SELECT [TRANSACTIONID], [BARCODE], [QUANTITY], [SALESPRICE], [KDV] FROM [SALESFACT] " +
                            "WHERE [TRANSACTIONID] IN (" + string.Join(",", paramNames) + ")";
                        using (var cmd = new SqlCeCommand(sql, c))
                        {
                            for (int i = 0; i < take; i++)
                                cmd.Parameters.AddWithValue("@t" + i, tidList[offset + i]);
                            using (var r = cmd.ExecuteReader())
                            {
                                while (r.Read())
                                {
                                    long tid = Convert.ToInt64(r.GetValue(0));
                                    string bc = r.IsDBNull(1) ? "" : r.GetString(1).Trim();
                                    // SALESFACT rows with a blank barcode are dropped, so they
                                    // never appear in the ledger.
                                    if (bc.Length == 0) continue;
                                    double qty = Convert.ToDouble(r.GetValue(2));
                                    double price = Convert.ToDouble(r.GetValue(3));
                                    double kdv = r.IsDBNull(4) ? 0 : Convert.ToDouble(r.GetValue(4));
                                    string key = MakeKey(tid, bc);
                                    Tuple<double, double, double> prev;
                                    // Several SALESFACT rows with the same transaction and barcode
                                    // add up their quantities. Price and KDV are taken from the
                                    // first such row only.
                                    if (soldMap.TryGetValue(key, out prev))
                                    {
                                        soldMap[key] = Tuple.Create(prev.Item1 + qty, prev.Item2, prev.Item3);
                                    }
                                    else
                                    {
                                        soldMap[key] = Tuple.Create(qty, price, kdv);
                                    }
                                }
                            }
                        }
                    }

                    // Distinct barcodes are taken back out of the keys, from the text after the
                    // first '|', to look up display names.
                    var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var kv in soldMap)
                    {
                        int sep = kv.Key.IndexOf('|');
                        if (sep >= 0 && sep + 1 < kv.Key.Length)
                            names.Add(kv.Key.Substring(sep + 1));
                    }
                    var nameCache = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    var bcList = new List<string>(names);
                    // The name lookup uses the same 40-parameter batching as the SALESFACT query,
                    // with parameters @b0 onward.
                    for (int off = 0; off < bcList.Count; off += 40)
                    {
                        int take = Math.Min(40, bcList.Count - off);
                        var pn = new List<string>(take);
                        for (int i = 0; i < take; i++) pn.Add("@b" + i);
                        string sql =
                            "SELECT [BARCODE], [NAME] FROM [BARCODEDIMENSION] WHERE [DELETED]=0 AND [BARCODE] IN (" + string.Join(",", pn) + ")";
                        using (var cmd = new SqlCeCommand(sql, c))
                        {
                            for (int i = 0; i < take; i++)
                                cmd.Parameters.AddWithValue("@b" + i, bcList[off + i]);
                            using (var r = cmd.ExecuteReader())
                            {
                                while (r.Read())
                                {
                                    string bc = r.IsDBNull(0) ? "" : r.GetString(0).Trim();
                                    if (bc.Length == 0) continue;
                                    // If BARCODEDIMENSION has several non-deleted rows for one
                                    // barcode, the last one read wins.
                                    nameCache[bc] = r.IsDBNull(1) ? "" : r.GetString(1);
                                }
                            }
                        }
                    }

                    foreach (var kv in soldMap)
                    {
                        // Keys whose summed sold quantity rounds to 0.0001 or less (including
                        // returns that net to zero or below) produce no line.
                        double sold = Math.Round(kv.Value.Item1, 3, MidpointRounding.AwayFromZero);
                        if (sold <= 0.0001) continue;

                        double paid;
                        paidMap.TryGetValue(kv.Key, out paid);
                        paid = Math.Round(paid, 3, MidpointRounding.AwayFromZero);
                        if (paid < 0) paid = 0;
                        // Paid is clamped into [0, sold], so overpayment never shows a negative
                        // remainder. For example, sold 5 and paid 6 gives paid 5, rem 0 and full =
                        // true.
                        if (paid > sold) paid = sold;

                        double rem = Math.Round(sold - paid, 3, MidpointRounding.AwayFromZero);
                        // The 0.0001 tolerance absorbs floating-point leftovers from the
                        // subtraction. With unpaidOnly, fully paid lines are left out, but they
                        // are still included when unpaidOnly is false.
                        bool full = rem <= 0.0001;
                        if (unpaidOnly && full) continue;

                        int sep = kv.Key.IndexOf('|');
                        long tid = 0;
                        string bc = kv.Key;
                        // Keys from MakeKey always start with the transaction digits, so sep > 0
                        // holds and both parts are recovered. For example, "1001|ABC" gives tid
                        // 1001 and barcode "ABC".
                        if (sep > 0)
                        {
                            long.TryParse(kv.Key.Substring(0, sep), NumberStyles.Integer, CultureInfo.InvariantCulture, out tid);
                            bc = kv.Key.Substring(sep + 1);
                        }

                        DateTime sd;
                        // A transaction missing from tidDate leaves SaleDate at DateTime.MinValue.
                        tidDate.TryGetValue(tid, out sd);

                        string nm;
                        // The barcode itself serves as the name when no name was found or the
                        // stored name is blank.
                        if (!nameCache.TryGetValue(bc, out nm) || string.IsNullOrWhiteSpace(nm)) nm = bc;

                        int vat = 0;
                        // Convert.ToInt32 rounds a fractional KDV to the nearest integer (ties to
                        // even). A conversion failure yields 0 instead of aborting the ledger.
                        try { vat = Convert.ToInt32(kv.Value.Item3); } catch { vat = 0; }

                        double price = kv.Value.Item2;
                        // For example, rem 1.5 at unit price 12.4 gives a RemainAmount of 18.6.
                        double remainAmt = Math.Round(rem * price, 2, MidpointRounding.AwayFromZero);

                        result.Add(new LedgerLine
                        {
                            TransactionId = tid,
                            SaleDate = sd,
                            Barcode = bc,
                            Name = nm,
                            VatPercent = vat,
                            SoldQty = sold,
                            PaidQty = paid,
                            RemainQty = rem,
                            UnitPrice = price,
                            RemainAmount = remainAmt,
                            IsFullyPaid = full
                        });
                    }

                    // Lines are sorted by newest sale date first, then by name, case-insensitively
                    // in the current culture, within the same date.
                    result.Sort(delegate(LedgerLine a, LedgerLine b)
                    {
                        int dc = b.SaleDate.CompareTo(a.SaleDate);
                        if (dc != 0) return dc;
                        return String.Compare(a.Name, b.Name, StringComparison.CurrentCultureIgnoreCase);
                    });
                }
            }
            catch (Exception ex)
            {
                // On error the lines built so far are returned unsorted, or an empty list if the
                // failure came earlier.
                Logger.Error("CariProductPaymentStore.LoadProductLedger", ex.Message);
            }
            return result;
        }
    }
}
