/*
 * Stores and reads account ledger entries (ACCOUNTHISTORY), account lists with balances, sales
 * receipt lines and purchase invoices. Some methods use the entity context and others run
 * hand-built SqlCe queries on FileProps.ConnString. Where a method checks
 * DataServiceFactory.UseRemote, a true value sends the call to the remote client and skips the
 * local database. Ledger rows are soft-deleted through the DELETED flag, and every balance sum
 * leaves those rows out. The invoice methods work together when an invoice is edited: the stock of
 * its old lines is reversed, then the lines are deleted, and then the header is updated.
 */
using Microsoft.Win32.TaskScheduler;
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Linq;
using System.Net.Http;
using System.Text;
using MelsaFen.Business;
using MelsaFen.DataAccess;
using MelsaFen.Props;
using MelsaFen.utils;

namespace MelsaFen
{
    public partial class DBOperations
    {
        #region account transaction (ACCOUNTHISTORY)

        /// <summary>
        /// Writes one ledger row through InsertAccountHistoryWithExplicitId. A null note becomes
        /// empty, and a note longer than AccountHistoryNoteMaxLen keeps only its first
        /// AccountHistoryNoteMaxLen characters. Any insert failure is logged and rethrown as
        /// InvalidOperationException, with the full exception chain in the message and the original
        /// exception as the inner exception.
        /// </summary>
        public void AddAccountHistoryLocal(int accountid, DateTime timestamp, int type, int paymenstatus, double price, string note, long transactionid, int invoiceid = -1)
        {
            note = note ?? "";
            if (note.Length > AccountHistoryNoteMaxLen)
            {
                note = note.Substring(0, AccountHistoryNoteMaxLen);
            }

            // The user id is resolved before the try block, so an error while resolving it reaches
            // the caller unwrapped.
            int uid = GetValidUserIdForAccountHistoryInsert();
            try
            {
                InsertAccountHistoryWithExplicitId(accountid, timestamp, type, paymenstatus, price, note, transactionid, invoiceid, uid);
            }
            catch (Exception ex)
            {
                Logger.Error("AddAccountHistory", ex.ToString());
                throw new InvalidOperationException(
                    "Cari hareket (ACCOUNTHISTORY) kaydedilemedi. " + FormatExceptionChain(ex),
                    ex);
            }
        }

        /// <summary>
        /// Finds the row by TRANSACTIONID, not by ID, and adds the amount to the stored PRICE
        /// instead of replacing it. For example, 100 plus -30 saves 70. If several rows share the
        /// transaction id, only the first one found is changed.
        /// </summary>
        public void UpdateAccountHistoryPrice(double price, long id)
        {
            using (var db = new Data.utils.StockDatabaseEntities())
            {
                var forupdate = db.ACCOUNTHISTORY.Where(x => x.TRANSACTIONID == id).FirstOrDefault();
                forupdate.PRICE += price;
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Returns false when the transaction already has a row for this barcode with negative
        /// QUANTITY, meaning a return is recorded. Returns true when there is no such row.
        /// </summary>
        public bool ReturnedAccountCheck(string barcode, long transactionid)
        {
            using (var db = new Data.utils.StockDatabaseEntities())
            {
                var returnedcount = db.SALESFACT.Where(x => x.TRANSACTIONID == transactionid && x.BARCODE == barcode && x.QUANTITY < 0).ToList();
                if (returnedcount.Count > 0)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }

        }

        /// <summary>
        /// Overwrites the row with this ID and throws if no row matches. The note is trimmed in the
        /// same way as on insert. TRANSACTIONID and INVOICEID are written only when the argument is
        /// above -1, so the default -1 keeps the stored values. USERID is replaced with the current
        /// valid user on every update.
        /// </summary>
        public void UpdateAccountHistory(int id, int accountid, DateTime timestamp, int type, double price, string note, int transactionid = -1, int invoiceid = -1)
        {
            note = note ?? "";
            if (note.Length > AccountHistoryNoteMaxLen)
            {
                note = note.Substring(0, AccountHistoryNoteMaxLen);
            }

            using (var db = new Data.utils.StockDatabaseEntities())
            {
                var forupdate = db.ACCOUNTHISTORY.FirstOrDefault(x => x.ID.Equals(id));
                if (forupdate == null)
                {
                    throw new InvalidOperationException("Cari hareket kaydı bulunamadı (ID=" + id + ").");
                }

                forupdate.ACCOUNTID = accountid;
                forupdate.TIMESTAMP = timestamp;
                forupdate.TYPE = type;
                forupdate.PRICE = price;
                forupdate.NOTE = note;
                if (transactionid > -1) forupdate.TRANSACTIONID = transactionid;
                if (invoiceid > -1) forupdate.INVOICEID = invoiceid;
                forupdate.USERID = GetValidUserIdForAccountHistoryInsert();
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Each filter is skipped at its sentinel value (-1 or null), and the active filters are
        /// combined with AND. Name and phone match by prefix. For example, name "AL" with the other
        /// arguments left at default returns every account whose NAME starts with "AL", of any
        /// type.
        /// </summary>
        public List<Data.utils.ACCOUNTS>
            GetAccounts(int accountid = -1, string name = null, int type = -1, string phone = null)
        {
            using (var db = new Data.utils.StockDatabaseEntities())
            {
                return
                    db.ACCOUNTS.Where(x => (accountid == -1 || x.ID == accountid) &&
                    (name == null || x.NAME.StartsWith(name)) &&
                    (type == -1 || x.TYPE == type) &&
                    (phone == null || x.PHONE.StartsWith(phone)))
                    .ToList();
            }
        }

        /// <summary>
        /// Returns the remote report when UseRemote is set. Otherwise it builds the report from the
        /// local database.
        /// </summary>
        public List<utils.ReportAccounts> GetAccountsReport(int filteredType, string filteredName, int filteredStatus, string filteredPhone, int filteredTotal)
        {
            if (DataServiceFactory.UseRemote)
            {
                return DataServiceFactory.Current.GetAccountsReport(filteredType, filteredName, filteredStatus, filteredPhone, filteredTotal);
            }
            return GetAccountsReportLocal(filteredType, filteredName, filteredStatus, filteredPhone, filteredTotal);
        }

        /// <summary>
        /// Returns one row per account, with its balance taken as the sum of PRICE over the
        /// account's non-deleted ledger rows. Any filter left at -1 or "" adds no SQL clause. Any
        /// filteredTotal value other than -1 keeps only accounts whose balance is not zero.
        /// </summary>
        public List<utils.ReportAccounts> GetAccountsReportLocal(int filteredType, string filteredName, int filteredStatus, string filteredPhone, int filteredTotal)
        {
            using (var db = new Data.utils.StockDatabaseEntities())
            {
                SqlCeConnection ConnectionRuntime = new SqlCeConnection(FileProps.ConnString);
                // Each fragment is either a single space or a clause that begins with AND, or with
                // HAVING for the total. This lets the fragments be concatenated in any
                // combination.
                StringBuilder
                    MediaFilterSettingType = filteredType == -1 ? new StringBuilder(" ") : new StringBuilder(" AND A.TYPE = @TYPE "),
                    MediaFilterSettingName = filteredName.Equals("") ? new StringBuilder(" ") : new StringBuilder(" AND A.NAME LIKE @NAME "),
                    MediaFilterSettingStatus = filteredStatus == -1 ? new StringBuilder(" ") : new StringBuilder(" AND A.STATUS = @STATUS "),
                    MediaFilterSettingPhone = filteredPhone.Equals("") ? new StringBuilder(" ") : new StringBuilder(" AND PHONE LIKE @PHONE "),
                    MediaFilterSettingTotal = filteredTotal == -1 ? new StringBuilder(" ") : new StringBuilder(" HAVING SUM(CASE WHEN AH.DELETED IS NULL OR AH.DELETED = 0 THEN AH.PRICE ELSE 0 END) != 0 ");

                // WHERE 1=1 gives every AND fragment a condition to follow. The total fragment
                // comes after GROUP BY because it filters on the aggregated sum. The LEFT OUTER
                // JOIN keeps accounts that have no ledger rows.
                SqlCeCommand Sqlcmd = new SqlCeCommand("SELECT A.ID,A.NAME,A.TYPE,A.PHONE,A.UPDATEDDATE,A.LIMIT,A.STATUS,SUM(CASE WHEN AH.DELETED IS NULL OR AH.DELETED = 0 THEN AH.PRICE ELSE 0 END) AS PRICE FROM ACCOUNTS AS A LEFT OUTER JOIN ACCOUNTHISTORY AS AH ON A.ID=AH.ACCOUNTID WHERE 1=1 " + MediaFilterSettingType + MediaFilterSettingName + MediaFilterSettingStatus + MediaFilterSettingPhone + "GROUP BY A.ID,A.NAME,A.TYPE,A.PHONE,A.UPDATEDDATE,A.LIMIT,A.STATUS" + MediaFilterSettingTotal, ConnectionRuntime);
                Sqlcmd.Parameters.AddWithValue("@TYPE", filteredType);
                // The name is uppercased and wrapped in % signs, so it matches anywhere in A.NAME.
                // The phone at 136 is wrapped the same way but keeps its case.
                Sqlcmd.Parameters.AddWithValue("@NAME", "%" + filteredName.ToUpper() + "%");
                Sqlcmd.Parameters.AddWithValue("@STATUS", filteredStatus);
                Sqlcmd.Parameters.AddWithValue("@PHONE", "%" + filteredPhone + "%");
                ConnectionRuntime.Open();
                SqlCeDataReader dr = Sqlcmd.ExecuteReader();

                List<utils.ReportAccounts> _namepool = new List<utils.ReportAccounts>();
                while (dr.Read())
                {
                    utils.ReportAccounts _list = new utils.ReportAccounts();
                    _list.ID = Convert.ToInt32(dr["ID"]);
                    _list.NAME = dr["NAME"].ToString();
                    _list.TYPE = Convert.ToInt32(dr["TYPE"]);
                    _list.PHONE = dr["PHONE"].ToString();
                    _list.TIMESTAMP = Convert.ToDateTime(dr["UPDATEDDATE"].ToString());
                    _list.LIMIT = Convert.ToDouble(dr["LIMIT"]);
                    _list.STATUS = Convert.ToInt32(dr["STATUS"]);

                    // An account with no ledger rows gets a single joined row whose AH.PRICE is
                    // null, so the sum is DBNull. That case is reported as a balance of 0.
                    _list.ACCOUNTHISTORYPRICE = dr["PRICE"] == DBNull.Value ? 0 : Convert.ToDouble(dr["PRICE"]);

                    _namepool.Add(_list);
                }
                ConnectionRuntime.Close();

                return _namepool;
            }
        }

        public List<Data.utils.ACCOUNTHISTORY> GetAccountHistory(int accountid, int type)
        {
            if (DataServiceFactory.UseRemote)
            {
                return RemoteDbClient.GetAccountHistory(accountid, type);
            }
            using (var db = new Data.utils.StockDatabaseEntities())
            {
                return
                    db.ACCOUNTHISTORY.Where(x => x.DELETED == false && x.ACCOUNTID == accountid && (type == -1 || x.TYPE == type))
                    .OrderByDescending(x => x.TIMESTAMP).ToList();
            }
        }

        public void RemoveAccountHistory(int id)
        {
            if (DataServiceFactory.UseRemote)
            {
                RemoteDbClient.RemoveAccountHistory(id);
                return;
            }
            using (var db = new Data.utils.StockDatabaseEntities())
            {
                var _deleted = db.ACCOUNTHISTORY.Where(x => x.ID == id).First();
                _deleted.DELETED = true;
                _deleted.USERID = activeUser;
                db.SaveChanges();
            }
        }

        #endregion

        /// <summary>
        /// Lists the lines of one sales transaction with product names, newest first. The inner
        /// join with BARCODEDIMENSION drops any line whose barcode has no product row. Return
        /// lines, which have negative quantity, are included.
        /// </summary>
        public List<utils.ReportSalesDimension> ReceipyDetails(int id)
        {
            using (var db = new Data.utils.StockDatabaseEntities())
            {
                SqlCeConnection ConnectionRuntime = new SqlCeConnection(FileProps.ConnString);
                StringBuilder
                    MediaFilterSettingReceipy = new StringBuilder(" TRANSACTIONID = @TRANSACTIONID ");
                SqlCeCommand Sqlcmd = new SqlCeCommand("SELECT TRANSACTIONID,S.BARCODE,TIMESTAMP,S.QUANTITY,S.SALESPRICE,S.BUYINGPRICE,NAME FROM SALESFACT AS S INNER JOIN BARCODEDIMENSION AS B ON S.BARCODE=B.BARCODE WHERE " + MediaFilterSettingReceipy + " ORDER BY TIMESTAMP DESC", ConnectionRuntime);
                Sqlcmd.Parameters.AddWithValue("@TRANSACTIONID", id);
                ConnectionRuntime.Open();
                SqlCeDataReader dr = Sqlcmd.ExecuteReader();

                List<utils.ReportSalesDimension> _namepool = new List<utils.ReportSalesDimension>();
                while (dr.Read())
                {
                    utils.ReportSalesDimension _list = new utils.ReportSalesDimension();
                    _list.TRANSACTIONID = Convert.ToInt64(dr["TRANSACTIONID"]);
                    _list.BARCODE = dr["BARCODE"].ToString();
                    _list.TIMESTAMP = Convert.ToDateTime(dr["TIMESTAMP"]);
                    _list.QUANTITY = Convert.ToDouble(dr["QUANTITY"]);
                    _list.SALESPRICE = Convert.ToDouble(dr["SALESPRICE"]);
                    _list.NAME = dr["NAME"].ToString();

                    _namepool.Add(_list);
                }
                ConnectionRuntime.Close();

                return _namepool;
            }
        }

        /// <summary>
        /// Takes the account from the first ledger row that has this transaction id. It then
        /// returns the balance of that whole account, not the amount of this transaction. For
        /// example, non-deleted rows of 100 and -40 plus a deleted row of 20 give 60. If no row
        /// matches, FirstOrDefault yields 0 and the method returns 0.
        /// </summary>
        public double GetAccountBalanceByTransactionId(long transactionid)
        {
            using (var db = new Data.utils.StockDatabaseEntities())
            {
                var accountId = db.ACCOUNTHISTORY.Where(x => x.TRANSACTIONID == transactionid).Select(x => x.ACCOUNTID).FirstOrDefault();
                if (accountId > 0)
                {
                    // The cast to double? makes Sum return null on an empty set instead of
                    // throwing, and the null is then turned into 0.
                    var result = db.ACCOUNTHISTORY.Where(x => x.ACCOUNTID == accountId && x.DELETED == false).Sum(x => (double?)x.PRICE);
                    return result ?? 0;
                }
                return 0;
            }
        }

        /// <summary>
        /// Returns the ACCOUNTID of the ledger row with the latest TIMESTAMP, and deleted rows are
        /// counted too. First throws if ACCOUNTHISTORY has no rows.
        /// </summary>
        public int GetLastAccountForOnSales()
        {
            using (var db = new Data.utils.StockDatabaseEntities())
            {
                var maxAccountTimestamp = db.ACCOUNTHISTORY.OrderByDescending(x => x.TIMESTAMP).Select(y => y.ACCOUNTID).First();
                maxAccountTimestamp = int.Parse(maxAccountTimestamp.ToString());
                return maxAccountTimestamp;
            }
        }

        #region invoices

        /// <summary>
        /// Lists invoices dated up to the current time, newest first, with optional
        /// contains-filters on invoice number and account name. TOTALQUANTITY and TOTALPRICE are
        /// summed over the detail lines, so lines of 2×10 and 3×5 give quantity 5 and price 35. KDV
        /// and DISCOUNT come from the header and are not applied to that total. The inner joins
        /// leave out invoices that have no detail lines or no matching account.
        /// </summary>
        public List<utils.ReportInvoices> GetInvoices(string invoiceno, string companyname)
        {
            if (DataServiceFactory.UseRemote)
            {
                return RemoteDbClient.GetInvoices(invoiceno, companyname, null);
            }
            SqlCeConnection ConnectionRuntime = new SqlCeConnection(FileProps.ConnString);
            StringBuilder
                MediaFilterSettingInvoiceNo = invoiceno.Equals("") ? new StringBuilder(" ") : new StringBuilder(" AND (I.INVOICENO LIKE @INVOICENO) "),
                MediaFilterSettingCompanyName = companyname.Equals("") ? new StringBuilder(" ") : new StringBuilder(" AND (A.NAME LIKE @NAME) ");
            SqlCeCommand Sqlcmd = new SqlCeCommand("SELECT I.ID, I.INVOICENO, I.KDV, I.DISCOUNT, I.INVOICETYPE, A.NAME as OWNERNAME, SUM(D.QUANTITY) as TOTALQUANTITY, SUM(D.QUANTITY * D.BUYINGPRICE) as TOTALPRICE, I.TIMESTAMP FROM INVOICES AS I JOIN ACCOUNTS AS A ON I.ACCOUNTID=A.ID JOIN INVOICEDETAILS AS D ON I.ID = D.INVOICEID " +
                " WHERE I.TIMESTAMP <= @STARTDATE " + MediaFilterSettingInvoiceNo + MediaFilterSettingCompanyName +
                " GROUP BY I.ID, I.INVOICENO, I.KDV, I.DISCOUNT, I.INVOICETYPE, A.NAME, I.TIMESTAMP " +
                " ORDER BY TIMESTAMP DESC", ConnectionRuntime);
            // Only the company name is uppercased. The invoice number is matched with its case
            // unchanged.
            Sqlcmd.Parameters.AddWithValue("@NAME", "%" + companyname.ToUpper() + "%");
            Sqlcmd.Parameters.AddWithValue("@INVOICENO", "%" + invoiceno.ToString() + "%");
            Sqlcmd.Parameters.AddWithValue("@STARTDATE", DateTime.Now);
            ConnectionRuntime.Open();
            SqlCeDataReader dr = Sqlcmd.ExecuteReader();

            List<utils.ReportInvoices> _namepool = new List<utils.ReportInvoices>();
            while (dr.Read())
            {
                utils.ReportInvoices _list = new utils.ReportInvoices();
                _list.ID = Convert.ToInt32(dr["ID"]);
                _list.INVOICENO = dr["INVOICENO"].ToString();
                _list.OWNERNAME = dr["OWNERNAME"].ToString();
                _list.INVOICETYPE = Convert.ToInt32(dr["INVOICETYPE"]);
                _list.QUANTITY = Convert.ToDouble(dr["TOTALQUANTITY"]);
                _list.PRICE = Convert.ToDouble(dr["TOTALPRICE"]);
                _list.KDV = Convert.ToDouble(dr["KDV"]);
                _list.DISCOUNT = Convert.ToDouble(dr["DISCOUNT"]);
                _list.TIMESTAMP = Convert.ToDateTime(dr["TIMESTAMP"]);

                _namepool.Add(_list);
            }
            ConnectionRuntime.Close();

            return _namepool;
        }

        /// <summary>
        /// Returns one entry per detail line of the invoice, with the header fields repeated on
        /// each entry. Each entry's PRICE is the line's unit buying price.
        /// </summary>
        public List<utils.ReportInvoices> GetInvoiceDetails(int invoiceid)
        {
            if (DataServiceFactory.UseRemote)
            {
                return RemoteDbClient.GetInvoiceDetails(invoiceid);
            }
            SqlCeConnection ConnectionRuntime = new SqlCeConnection(FileProps.ConnString);
            // A null waybill number becomes an empty string. The inner joins drop lines whose
            // barcode or unit is not found.
            SqlCeCommand Sqlcmd = new SqlCeCommand("SELECT I.INVOICENO, I.ACCOUNTID,I.SERIALNO, I.INVOICETYPE, U.NAME as UNITNAME, I.WAYBILLDATE, CASE WHEN I.WAYBILLNO IS NULL THEN '' ELSE I.WAYBILLNO END as WAYBILLNO, I.KDV as TOTALKDV, I.DISCOUNT as TOTALDISCOUNT, D.DISCOUNT, D.KDV, D.BARCODE, I.ETTN, I.TAPDK, B.NAME as BARCODENAME, D.QUANTITY, I.TIMESTAMP, D.BUYINGPRICE FROM INVOICEDETAILS AS D JOIN BARCODEDIMENSION AS B ON D.BARCODE = B.BARCODE JOIN INVOICES AS I ON D.INVOICEID = I.ID JOIN UNITDIMENSION AS U ON D.UNITID = U.UNITID" +
                " WHERE D.INVOICEID = @INVOICEID ORDER BY I.TIMESTAMP DESC", ConnectionRuntime);
            Sqlcmd.Parameters.AddWithValue("@INVOICEID", invoiceid);
            ConnectionRuntime.Open();
            SqlCeDataReader dr = Sqlcmd.ExecuteReader();

            List<utils.ReportInvoices> _namepool = new List<utils.ReportInvoices>();
            while (dr.Read())
            {
                utils.ReportInvoices _list = new utils.ReportInvoices();
                _list.INVOICENO = dr["INVOICENO"].ToString();
                _list.SERIALNO = dr["SERIALNO"].ToString();
                _list.INVOICETYPE = Convert.ToInt32(dr["INVOICETYPE"]);
                _list.ACCOUNTID = Convert.ToInt32(dr["ACCOUNTID"]);
                _list.WAYBILLNO = dr["WAYBILLNO"].ToString();
                _list.BARCODE = dr["BARCODE"].ToString();
                _list.PRODUCTNAME = dr["BARCODENAME"].ToString();
                _list.UNITNAME = dr["UNITNAME"].ToString();
                _list.QUANTITY = Convert.ToDouble(dr["QUANTITY"]);
                _list.PRICE = Convert.ToDouble(dr["BUYINGPRICE"]);
                _list.TOTALKDV = Convert.ToDouble(dr["TOTALKDV"]);
                _list.TOTALDISCOUNT = Convert.ToDouble(dr["TOTALDISCOUNT"]);
                _list.KDV = Convert.ToDouble(dr["KDV"]);
                _list.DISCOUNT = Convert.ToDouble(dr["DISCOUNT"]);
                _list.TIMESTAMP = Convert.ToDateTime(dr["TIMESTAMP"]);
                // A null waybill date is read as DateTime.MinValue, which callers show as no date.
                _list.WAYBILLDATE = dr["WAYBILLDATE"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(dr["WAYBILLDATE"]);
                _list.ETTN = dr["ETTN"].ToString();
                _list.TAPDK = dr["TAPDK"].ToString();
                _namepool.Add(_list);
            }
            ConnectionRuntime.Close();

            return _namepool;
        }

        /// <summary>
        /// Does nothing when no invoice has this id. The invoice number is passed through ClampLen
        /// with limit 20. For type 1, the waybill (null when blank) and the serial number are
        /// written. For type 2, ETTN and TAPDK are written; the waybill changes only when a
        /// non-blank number is given, and an empty serial becomes the literal string "NULL". For
        /// type 0, the serial is written and the waybill is cleared. Any other type updates only
        /// the common fields.
        /// </summary>
        public void UpdateInvoiceHeader(int id, string invoiceno, int accountid, DateTime timestamp, string serialno, string waybillno, DateTime? waybilldate, double kdv, double discount, string ettn, string tapdk, int type)
        {
            using (var db = new Data.utils.StockDatabaseEntities())
            {
                var _updateinvoices = db.INVOICES.Where(x => x.ID == id).FirstOrDefault();
                if (_updateinvoices != null)
                {
                    _updateinvoices.INVOICENO = ClampLen(invoiceno, 20);
                    _updateinvoices.ACCOUNTID = accountid;
                    _updateinvoices.TIMESTAMP = timestamp;
                    _updateinvoices.KDV = kdv;
                    _updateinvoices.DISCOUNT = discount;
                    // Convert.ToByte throws OverflowException for a type outside 0–255.
                    _updateinvoices.INVOICETYPE = Convert.ToByte(type);
                    if (type == 1)
                    {
                        _updateinvoices.WAYBILLNO = string.IsNullOrWhiteSpace(waybillno) ? null : ClampLen(waybillno.Trim(), 20);
                        _updateinvoices.WAYBILLDATE = waybilldate;
                        _updateinvoices.SERIALNO = ClampLen(serialno ?? "", 10);
                    }
                    else if (type == 2)
                    {
                        _updateinvoices.ETTN = string.IsNullOrWhiteSpace(ettn) ? null : ClampLen(ettn.Trim(), 50);
                        _updateinvoices.TAPDK = string.IsNullOrWhiteSpace(tapdk) ? null : ClampLen(tapdk.Trim(), 50);
                        if (!string.IsNullOrWhiteSpace(waybillno))
                        {
                            _updateinvoices.WAYBILLNO = ClampLen(waybillno.Trim(), 20);
                            _updateinvoices.WAYBILLDATE = waybilldate;
                        }
                        if (string.IsNullOrEmpty(_updateinvoices.SERIALNO))
                        {
                            _updateinvoices.SERIALNO = "NULL";
                        }
                    }
                    else if (type == 0)
                    {
                        _updateinvoices.SERIALNO = ClampLen(serialno ?? "", 10);
                        _updateinvoices.WAYBILLNO = null;
                        _updateinvoices.WAYBILLDATE = null;
                    }
                    db.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Removes every detail line of the invoice. The id is an int, so the concatenated SQL
        /// always contains a number. A failure is logged with its message only and is not rethrown,
        /// so the caller cannot see that it failed.
        /// </summary>
        public void DeleteInvoiceDetails(int invoiceId)
        {
            try
            {
                executeQuery("DELETE FROM INVOICEDETAILS WHERE INVOICEID = " + invoiceId);
            }
            catch (Exception ex)
            {
                Logger.Error("DeleteInvoiceDetails", ex.Message);
            }
        }

        /// <summary>
        /// Calls UpdateQuantity for each current line with the negated quantity, so a line of 12
        /// passes -12. This must run before DeleteInvoiceDetails, because after the delete there
        /// are no lines left to reverse. Lines that the joins in GetInvoiceDetails drop are not
        /// reversed.
        /// </summary>
        public void RevertInvoiceStock(int invoiceId)
        {
            List<utils.ReportInvoices> oldDetails = GetInvoiceDetails(invoiceId);
            foreach (var item in oldDetails)
            {
                UpdateQuantity(item.BARCODE, -item.QUANTITY);
            }
        }

        /// <summary>
        /// Refuses to run on a terminal and requires an account id of at least 1. It then
        /// normalizes the text fields and inserts the header through
        /// InsertInvoiceRowWithIdFallbacks, returning the id that helper gives. Insert errors are
        /// logged and rethrown as InvalidOperationException, with the original exception as the
        /// inner exception.
        /// </summary>
        public int AddInvoices(string invoiceno, int accountid, DateTime timestamp, string serialno, string waybillno, DateTime? waybilldate, double kdv, double discount, string ettn, string tapdk, int type)
        {
            TerminalGuard.ThrowIfTerminal("Mal kabul / fatura kaydı yalnızca ana kasada yapılabilir.");
            if (accountid <= 0)
                throw new InvalidOperationException("Geçersiz firma (ACCOUNTID). Fatura sahibi seçilmemiş.");

            invoiceno = ClampLen(invoiceno, 20);
            // A blank serial becomes "NULL" for type 2 and empty for other types. That empty value
            // is rejected by the next check. For example, type 1 with "  " throws, type 2 with "
            // " stores "NULL", and type 0 with " A12 " stores "A12".
            serialno = string.IsNullOrWhiteSpace(serialno) ? (type == 2 ? "NULL" : "") : ClampLen(serialno.Trim(), 10);
            if (type != 2 && string.IsNullOrEmpty(serialno))
                throw new InvalidOperationException("Seri numarası boş olamaz.");

            // Blank waybill, ETTN and TAPDK values are stored as null rather than as empty
            // strings. Non-blank values are trimmed and then passed through ClampLen.
            waybillno = string.IsNullOrWhiteSpace(waybillno) ? null : ClampLen(waybillno.Trim(), 20);
            ettn = string.IsNullOrWhiteSpace(ettn) ? null : ClampLen(ettn.Trim(), 50);
            tapdk = string.IsNullOrWhiteSpace(tapdk) ? null : ClampLen(tapdk.Trim(), 50);
            if (type == 2 && string.IsNullOrEmpty(serialno))
                serialno = "NULL";

            // The current time is passed separately from the caller's invoice timestamp, so the
            // insert receives both the document date and the time of entry.
            DateTime now = DateTime.Now;
            try
            {
                return InsertInvoiceRowWithIdFallbacks(invoiceno, serialno, accountid, (byte)type, waybillno,
                    waybilldate, kdv, timestamp, now, discount, ettn, tapdk);
            }
            catch (Exception ex)
            {
                Logger.Error("AddInvoices", ex.ToString());
                throw new InvalidOperationException(
                    "Fatura kaydedilemedi. " + FormatExceptionChain(ex),
                    ex);
            }
        }

        #endregion
    }
}
