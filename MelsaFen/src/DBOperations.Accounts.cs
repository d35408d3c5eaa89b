/*
 * Creates, updates and deletes account (cari) rows, and appends rows to their history, either
 * through a remote client or against the local SQL Server Compact database. When
 * DataServiceFactory.UseRemote is set, each public method hands its arguments straight to the
 * remote side and returns its result. Otherwise text fields are trimmed and length-checked, and
 * Entity Framework does the lookups, updates and deletes. New rows are written with raw SqlCe
 * commands through a three-step fallback inside one transaction: a plain insert that lets the
 * database assign ID, then an explicit MAX(ID)+1 under IDENTITY_INSERT, then the same explicit ID
 * without IDENTITY_INSERT. Failures reach the user as Turkish messages built from validation
 * errors or from the chain of exception messages.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Validation;
using System.Data.SqlServerCe;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using MelsaFen.Business;
using MelsaFen.Data.utils;
using MelsaFen.DataAccess;
using MelsaFen.Props;

namespace MelsaFen
{
    public partial class DBOperations
    {
        /// <summary>
        /// Turns Entity Framework validation failures into one user message, with one line per
        /// mapped error and a generic fallback. Example: errors on NAME and PHONE give their two
        /// fixed length messages, separated by a newline.
        /// </summary>
        private static string FormatAccountEntityValidationErrors(System.Data.Entity.Validation.DbEntityValidationException ex)
        {
            // A null exception and an exception whose errors all map to null end in the same
            // generic message, so the caller always gets non-empty text.
            if (ex == null)
            {
                return "Kayıt doğrulanamadı. Alan uzunluklarını kontrol edin.";
            }

            var sb = new StringBuilder();
            foreach (var ev in ex.EntityValidationErrors)
            {
                foreach (var ve in ev.ValidationErrors)
                {
                    var line = MapAccountPropertyToUserMessage(ve.PropertyName, ve.ErrorMessage);
                    if (!string.IsNullOrEmpty(line))
                    {
                        // The separator goes only before the second and later lines, so the result
                        // has no leading or trailing newline.
                        if (sb.Length > 0)
                        {
                            sb.AppendLine();
                        }

                        sb.Append(line);
                    }
                }
            }

            if (sb.Length == 0)
            {
                return "Kayıt doğrulanamadı. Alan uzunluklarını kontrol edin.";
            }

            return sb.ToString();
        }

        /// <summary>
        /// Known ACCOUNTS columns get a fixed message stating their maximum length, for example 100
        /// for NAME and 15 for PHONE, whatever the raw validation text said. The raw text is used
        /// only for other properties.
        /// </summary>
        private static string MapAccountPropertyToUserMessage(string propertyName, string rawError)
        {
            // With no property name, an empty raw message gives null, which the caller skips
            // rather than printing an empty line.
            if (string.IsNullOrEmpty(propertyName))
            {
                return string.IsNullOrEmpty(rawError) ? null : rawError;
            }

            switch (propertyName)
            {
                case "NAME": return "Ünvan en fazla 100 karakter olabilir.";
                case "CONTACT": return "Yetkili kişi en fazla 50 karakter olabilir.";
                case "PHONE": return "Telefon en fazla 15 karakter olabilir.";
                case "PHONE2": return "İkinci telefon en fazla 15 karakter olabilir.";
                case "ADDRESS": return "Adres en fazla 200 karakter olabilir.";
                case "CITY": return "İl en fazla 50 karakter olabilir.";
                case "DISTRICT": return "İlçe en fazla 50 karakter olabilir.";
                case "VDAIRE": return "Vergi dairesi en fazla 50 karakter olabilir.";
                case "VKN": return "VKN / TCKN alanı en fazla 15 karakter olabilir.";
                case "MAIL": return "E-posta en fazla 50 karakter olabilir.";
                default:
                    // An unknown property with no raw text still produces a line: property "FOO"
                    // gives "FOO geçersiz.".
                    return string.IsNullOrEmpty(rawError) ? propertyName + " geçersiz." : rawError;
            }
        }

        /// <summary>
        /// Null becomes an empty string and other values lose their outer whitespace, so "  Ali "
        /// becomes "Ali" and "   " becomes "". The length check and the duplicate-name check then
        /// see these normalized values.
        /// </summary>
        private static string NormalizeAccountString(string s)
        {
            return string.IsNullOrEmpty(s) ? "" : s.Trim();
        }

        /// <summary>
        /// Inserts one ACCOUNTS row and reports failure through the return value and a user message
        /// rather than an exception. The three insert attempts share one connection and one
        /// transaction, and Commit runs only after one of them returns normally.
        /// </summary>
        private static bool InsertAccountRowWithExplicitId(int type, string name, string contact, string phone, string phone2, string address, string city, string district, string vdaire, string vkn, string mail, double limit, int status, DateTime updatedDate, out string errorMessage)
        {
            errorMessage = null;
            try
            {
                using (var con = new SqlCeConnection(FileProps.ConnString))
                {
                    con.Open();
                    using (var tx = con.BeginTransaction())
                    {
                        try
                        {
                            // The first attempt lets the database pick ID. Each later attempt runs
                            // only if the one before it threw.
                            InsertAccountWithoutIdColumn(con, tx, type, name, contact, phone, phone2, address, city, district, vdaire, vkn, mail, limit, status, updatedDate);
                        }
                        catch (Exception exNoId)
                        {
                            // Failed attempts are logged at info level. Only the final failure,
                            // caught by the outer handler, is logged as an error.
                            Logger.Info("InsertAccount", "ID olmadan INSERT başarısız: " + exNoId);
                            try
                            {
                                InsertAccountWithIdentityInsertExplicitId(con, tx, type, name, contact, phone, phone2, address, city, district, vdaire, vkn, mail, limit, status, updatedDate);
                            }
                            catch (Exception exIdent)
                            {
                                Logger.Info("InsertAccount", "IDENTITY_INSERT ile INSERT başarısız: " + exIdent);
                                // If this last attempt also throws, control leaves the using
                                // blocks without reaching Commit, so the transaction is disposed
                                // uncommitted and the outer catch builds the message.
                                InsertAccountExplicitIdNonIdentityTable(con, tx, type, name, contact, phone, phone2, address, city, district, vdaire, vkn, mail, limit, status, updatedDate);
                            }
                        }

                        tx.Commit();
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("InsertAccountRowWithExplicitId", ex.ToString());
                // The message includes every nested exception message joined by
                // FormatExceptionChain, so inner causes reach the user as well as the outermost
                // one.
                errorMessage = "Cari kaydedilemedi. " + FormatExceptionChain(ex);
                return false;
            }
        }

        /// <summary>
        /// Omits ID so an identity column can assign it. Null strings become empty strings, so no
        /// text column receives NULL from this path.
        /// </summary>
        private static void InsertAccountWithoutIdColumn(SqlCeConnection con, SqlCeTransaction tx, int type, string name, string contact, string phone, string phone2, string address, string city, string district, string vdaire, string vkn, string mail, double limit, int status, DateTime updatedDate)
        {
            using (var cmd = new SqlCeCommand(
                "INSERT INTO [ACCOUNTS] ([TYPE], [NAME], [CONTACT], [PHONE], [PHONE2], [ADDRESS], [CITY], [DISTRICT], [VDAIRE], [VKN], [MAIL], [LIMIT], [STATUS], [UPDATEDDATE]) "
                + "VALUES (@TYPE, @NAME, @CONTACT, @PHONE, @PHONE2, @ADDRESS, @CITY, @DISTRICT, @VDAIRE, @VKN, @MAIL, @LIMIT, @STATUS, @UPDATEDDATE)",
                con,
                tx))
            {
                cmd.Parameters.AddWithValue("@TYPE", type);
                cmd.Parameters.AddWithValue("@NAME", name ?? "");
                cmd.Parameters.AddWithValue("@CONTACT", contact ?? "");
                cmd.Parameters.AddWithValue("@PHONE", phone ?? "");
                cmd.Parameters.AddWithValue("@PHONE2", phone2 ?? "");
                cmd.Parameters.AddWithValue("@ADDRESS", address ?? "");
                cmd.Parameters.AddWithValue("@CITY", city ?? "");
                cmd.Parameters.AddWithValue("@DISTRICT", district ?? "");
                cmd.Parameters.AddWithValue("@VDAIRE", vdaire ?? "");
                cmd.Parameters.AddWithValue("@VKN", vkn ?? "");
                cmd.Parameters.AddWithValue("@MAIL", mail ?? "");
                cmd.Parameters.AddWithValue("@LIMIT", limit);
                cmd.Parameters.AddWithValue("@STATUS", status);
                cmd.Parameters.AddWithValue("@UPDATEDDATE", updatedDate);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Computes the next ID as the current maximum plus one, read inside the caller's
        /// transaction. Example: MAX(ID) = 41 gives 42.
        /// </summary>
        private static int GetNextAccountId(SqlCeConnection con, SqlCeTransaction tx)
        {
            using (var cmd = new SqlCeCommand("SELECT MAX(ID) FROM ACCOUNTS", con, tx))
            {
                var o = cmd.ExecuteScalar();
                // An empty table makes MAX return SQL NULL, which arrives as DBNull, so the first
                // row gets ID 1.
                if (o == null || o == System.DBNull.Value)
                {
                    return 1;
                }

                // The scalar is converted to int with the invariant culture, whatever numeric type
                // the provider returns.
                return Convert.ToInt32(o, CultureInfo.InvariantCulture) + 1;
            }
        }

        /// <summary>
        /// Writes the row with an explicit ID while IDENTITY_INSERT is on for ACCOUNTS. The ID is
        /// read before the setting is switched on, and all three commands run in the caller's
        /// transaction.
        /// </summary>
        private static void InsertAccountWithIdentityInsertExplicitId(SqlCeConnection con, SqlCeTransaction tx, int type, string name, string contact, string phone, string phone2, string address, string city, string district, string vdaire, string vkn, string mail, double limit, int status, DateTime updatedDate)
        {
            var nextId = GetNextAccountId(con, tx);
            using (var onCmd = new SqlCeCommand("SET IDENTITY_INSERT [ACCOUNTS] ON", con, tx))
            {
                onCmd.ExecuteNonQuery();
            }

            // The finally block turns IDENTITY_INSERT off again even when the insert throws. The
            // next fallback step and any later commands on this connection therefore run with the
            // setting off.
            try
            {
                using (var cmd = new SqlCeCommand(
                    "INSERT INTO [ACCOUNTS] ([ID], [TYPE], [NAME], [CONTACT], [PHONE], [PHONE2], [ADDRESS], [CITY], [DISTRICT], [VDAIRE], [VKN], [MAIL], [LIMIT], [STATUS], [UPDATEDDATE]) "
                    + "VALUES (@ID, @TYPE, @NAME, @CONTACT, @PHONE, @PHONE2, @ADDRESS, @CITY, @DISTRICT, @VDAIRE, @VKN, @MAIL, @LIMIT, @STATUS, @UPDATEDDATE)",
                    con,
                    tx))
                {
                    cmd.Parameters.AddWithValue("@ID", nextId);
                    cmd.Parameters.AddWithValue("@TYPE", type);
                    cmd.Parameters.AddWithValue("@NAME", name ?? "");
                    cmd.Parameters.AddWithValue("@CONTACT", contact ?? "");
                    cmd.Parameters.AddWithValue("@PHONE", phone ?? "");
                    cmd.Parameters.AddWithValue("@PHONE2", phone2 ?? "");
                    cmd.Parameters.AddWithValue("@ADDRESS", address ?? "");
                    cmd.Parameters.AddWithValue("@CITY", city ?? "");
                    cmd.Parameters.AddWithValue("@DISTRICT", district ?? "");
                    cmd.Parameters.AddWithValue("@VDAIRE", vdaire ?? "");
                    cmd.Parameters.AddWithValue("@VKN", vkn ?? "");
                    cmd.Parameters.AddWithValue("@MAIL", mail ?? "");
                    cmd.Parameters.AddWithValue("@LIMIT", limit);
                    cmd.Parameters.AddWithValue("@STATUS", status);
                    cmd.Parameters.AddWithValue("@UPDATEDDATE", updatedDate);
                    cmd.ExecuteNonQuery();
                }
            }
            finally
            {
                using (var offCmd = new SqlCeCommand("SET IDENTITY_INSERT [ACCOUNTS] OFF", con, tx))
                {
                    offCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>IDENTITY'siz ACCOUNTS (eski / elle oluşturulmuş yerel DB) için: MAX(ID)+1 ile INSERT.</summary>
        private static void InsertAccountExplicitIdNonIdentityTable(SqlCeConnection con, SqlCeTransaction tx, int type, string name, string contact, string phone, string phone2, string address, string city, string district, string vdaire, string vkn, string mail, double limit, int status, DateTime updatedDate)
        {
            // Uses the same column list and values as the identity-insert variant but never
            // toggles IDENTITY_INSERT. It suits a table where ID is an ordinary column that must
            // be supplied.
            var nextId = GetNextAccountId(con, tx);
            using (var cmd = new SqlCeCommand(
                "INSERT INTO [ACCOUNTS] ([ID], [TYPE], [NAME], [CONTACT], [PHONE], [PHONE2], [ADDRESS], [CITY], [DISTRICT], [VDAIRE], [VKN], [MAIL], [LIMIT], [STATUS], [UPDATEDDATE]) "
                + "VALUES (@ID, @TYPE, @NAME, @CONTACT, @PHONE, @PHONE2, @ADDRESS, @CITY, @DISTRICT, @VDAIRE, @VKN, @MAIL, @LIMIT, @STATUS, @UPDATEDDATE)",
                con,
                tx))
            {
                cmd.Parameters.AddWithValue("@ID", nextId);
                cmd.Parameters.AddWithValue("@TYPE", type);
                cmd.Parameters.AddWithValue("@NAME", name ?? "");
                cmd.Parameters.AddWithValue("@CONTACT", contact ?? "");
                cmd.Parameters.AddWithValue("@PHONE", phone ?? "");
                cmd.Parameters.AddWithValue("@PHONE2", phone2 ?? "");
                cmd.Parameters.AddWithValue("@ADDRESS", address ?? "");
                cmd.Parameters.AddWithValue("@CITY", city ?? "");
                cmd.Parameters.AddWithValue("@DISTRICT", district ?? "");
                cmd.Parameters.AddWithValue("@VDAIRE", vdaire ?? "");
                cmd.Parameters.AddWithValue("@VKN", vkn ?? "");
                cmd.Parameters.AddWithValue("@MAIL", mail ?? "");
                cmd.Parameters.AddWithValue("@LIMIT", limit);
                cmd.Parameters.AddWithValue("@STATUS", status);
                cmd.Parameters.AddWithValue("@UPDATEDDATE", updatedDate);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Adds an account and returns false with a user message when validation, the
        /// duplicate-name check or the insert fails. In remote mode the trimming and checks below
        /// are skipped, and the remote client's answer and message are returned unchanged.
        /// </summary>
        public bool AddAccount(int type, String name, string contact, string phone,string phone2, string address, string city,string district, string vdaire,string vkn, string mail,double limit, int status, out string errorMessage)
        {
            if (DataServiceFactory.UseRemote)
            {
                return RemoteDbClient.AddAccount(type, name, contact, phone, phone2, address, city, district, vdaire, vkn, mail, limit, status, out errorMessage);
            }

            // errorMessage is assigned before any return path below, so the out parameter is
            // always set.
            errorMessage = null;
            name = NormalizeAccountString(name);
            contact = NormalizeAccountString(contact);
            phone = NormalizeAccountString(phone);
            phone2 = NormalizeAccountString(phone2);
            address = NormalizeAccountString(address);
            city = NormalizeAccountString(city);
            district = NormalizeAccountString(district);
            vdaire = NormalizeAccountString(vdaire);
            vkn = NormalizeAccountString(vkn);
            mail = NormalizeAccountString(mail);

            // A non-null result is the user message for a field over its limit, and it stops the
            // save before any database work.
            errorMessage = ValidateAccountFieldLengths(name, contact, phone, phone2, address, city, district, vdaire, vkn, mail);
            if (errorMessage != null)
            {
                return false;
            }

            // The duplicate check uses its own short-lived context and compares against the
            // already trimmed name, so a typed " Acme" is checked as "Acme".
            using (var stockEntities = new StockDatabaseEntities())
            {
                var existing = stockEntities.ACCOUNTS.Where(x => x.NAME.Equals(name)).FirstOrDefault();
                if (existing != null)
                {
                    errorMessage = "Bu isim daha önce kaydedilmiş. Lütfen değiştiriniz.";
                    return false;
                }
            }

            // The local clock time becomes the UPDATEDDATE of the new row.
            var updatedDate = DateTime.Now;
            if (!InsertAccountRowWithExplicitId(
                    type,
                    name,
                    contact,
                    phone,
                    phone2,
                    address,
                    city,
                    district,
                    vdaire,
                    vkn,
                    mail,
                    limit,
                    status,
                    updatedDate,
                    out errorMessage))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Removes an account together with all its ACCOUNTHISTORY rows. An ID with no matching
        /// account is ignored without error. In remote mode the call is forwarded and nothing
        /// happens locally.
        /// </summary>
        public void DeleteAccount(int id)
        {
            if (DataServiceFactory.UseRemote)
            {
                RemoteDbClient.DeleteAccount(id);
                return;
            }
            //select
            using (var stockEntities = new StockDatabaseEntities())
            {
                ACCOUNTS selectAccount = stockEntities.ACCOUNTS.Where(x => x.ID.Equals(id)).FirstOrDefault();
                if (selectAccount != null)
                {
                    try
                    {
                        // History rows are loaded and marked for removal first. A single
                        // SaveChanges then deletes them together with the account, so they are
                        // saved as one unit.
                        var rows = stockEntities.ACCOUNTHISTORY.Where(x => x.ACCOUNTID == id).ToList();
                        stockEntities.ACCOUNTHISTORY.RemoveRange(rows);
                        stockEntities.ACCOUNTS.Remove(selectAccount);
                        stockEntities.SaveChanges();
                    }
                    catch (Exception e)
                    {
                        Logger.Error("DeleteAccount", e.Message);
                        // The error is logged and rethrown, so callers still see the failure.
                        throw e;
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites every editable column of an existing account and stamps UPDATEDDATE with the
        /// local time. Returns false with a message on length, validation or update failures.
        /// Remote mode forwards everything unchanged.
        /// </summary>
        public bool UpdateAccount(int accountid, int type, string name, string contact, string phone,string phone2, string address, string city,string district, string vdaire, string  vkn, string mail, double limit, int status, out string errorMessage)
        {
            if (DataServiceFactory.UseRemote)
            {
                return RemoteDbClient.UpdateAccount(accountid, type, name, contact, phone, phone2, address, city, district, vdaire, vkn, mail, limit, status, out errorMessage);
            }

            errorMessage = null;
            name = NormalizeAccountString(name);
            contact = NormalizeAccountString(contact);
            phone = NormalizeAccountString(phone);
            phone2 = NormalizeAccountString(phone2);
            address = NormalizeAccountString(address);
            city = NormalizeAccountString(city);
            district = NormalizeAccountString(district);
            vdaire = NormalizeAccountString(vdaire);
            vkn = NormalizeAccountString(vkn);
            mail = NormalizeAccountString(mail);

            // Trimming and length checks match AddAccount, so both paths store values in the same
            // form.
            errorMessage = ValidateAccountFieldLengths(name, contact, phone, phone2, address, city, district, vdaire, vkn, mail);
            if (errorMessage != null)
            {
                return false;
            }

            using (var stockEntities = new StockDatabaseEntities())
            {
                // First throws InvalidOperationException when no account has this ID. That
                // exception is not caught here and reaches the caller.
                ACCOUNTS selectAccount = stockEntities.ACCOUNTS.Where(x => x.ID.Equals(accountid)).First();

                selectAccount.TYPE = type;
                selectAccount.NAME = name;
                selectAccount.CONTACT = contact;
                selectAccount.PHONE = phone;
                selectAccount.PHONE2 = phone2;
                selectAccount.ADDRESS = address;
                selectAccount.CITY = city;
                selectAccount.DISTRICT = district;
                selectAccount.VDAIRE = vdaire;
                selectAccount.VKN = vkn;
                selectAccount.MAIL = mail;
                selectAccount.LIMIT = limit;
                selectAccount.STATUS = status;
                selectAccount.UPDATEDDATE = DateTime.Now;
                try
                {
                    stockEntities.SaveChanges();
                    return true;
                }
                catch (DbEntityValidationException dbEx)
                {
                    // Entity validation failures become per-field length messages. Exception types
                    // other than these two propagate to the caller.
                    errorMessage = FormatAccountEntityValidationErrors(dbEx);
                    Logger.Error("UpdateAccount", dbEx.ToString());
                    return false;
                }
                catch (System.Data.Entity.Infrastructure.DbUpdateException dbUpdateEx)
                {
                    Logger.Error("UpdateAccount", dbUpdateEx.ToString());
                    // Database-level update failures show the whole chain of messages after a
                    // fixed prefix.
                    errorMessage = "Kayıt güncellenemedi. " + FormatExceptionChain(dbUpdateEx);
                    return false;
                }
            }
        }

        /// <summary>İç içe hataları tek satırda birleştirir (konsol / uyarı için).</summary>
        private static string FormatExceptionChain(System.Exception ex)
        {
            // Joins the messages of the exception and of each InnerException in order with " → ".
            // Example: an outer "A" wrapping "B" gives "A → B"; a null exception gives an empty
            // string.
            if (ex == null)
            {
                return "";
            }

            var sb = new System.Text.StringBuilder();
            System.Exception current = ex;
            while (current != null)
            {
                if (sb.Length > 0)
                {
                    sb.Append(" → ");
                }

                sb.Append(current.Message);
                current = current.InnerException;
            }

            return sb.ToString();
        }

        /// <summary>USERID FK → geçerli, silinmemiş bir USER olmalı; önce <see cref="activeUser"/> aktifse kullanılır.</summary>
        private int GetValidUserIdForAccountHistoryInsert()
        {
            // Picks the USERID to write on a history row. The active user is used when it is
            // positive and names a USER row with DELETED false. Otherwise the lowest such user ID
            // is used and the substitution is logged.
            try
            {
                using (var e = new StockDatabaseEntities())
                {
                    if (activeUser > 0 && e.USER.Any(u => u.ID == activeUser && u.DELETED == false))
                    {
                        return activeUser;
                    }

                    int i = e.USER
                        .Where(u => u.DELETED == false)
                        .OrderBy(u => u.ID)
                        .Select(u => u.ID)
                        .FirstOrDefault();
                    // FirstOrDefault yields 0 when no undeleted user exists, so this check falls
                    // through. Example: activeUser 0 with undeleted users 3 and 5 gives 3.
                    if (i > 0)
                    {
                        Logger.Info(
                            "AddAccountHistory",
                            "activeUser FK için geçersiz; USERID=" + i + " kullanıldı.");
                        return i;
                    }
                }
            }
            catch
            {
            }

            // Reached when no valid user is found, or when the lookup throws and the empty catch
            // discards the exception. activeUser is then returned as is.
            return activeUser;
        }

        /// <summary>
        /// Writes one ACCOUNTHISTORY row with the same three-step fallback used for accounts, in
        /// one transaction committed after the first attempt that succeeds. There is no outer
        /// catch, so if the last attempt fails the exception reaches the caller after the
        /// transaction is disposed uncommitted.
        /// </summary>
        private void InsertAccountHistoryWithExplicitId(int accountid, DateTime timestamp, int type, int paymenstatus, double price, string note, long transactionid, int invoiceid, int userIdForRow)
        {
            using (var con = new SqlCeConnection(FileProps.ConnString))
            {
                con.Open();
                using (var tx = con.BeginTransaction())
                {
                    try
                    {
                        InsertAccountHistoryWithoutIdColumn(con, tx, accountid, timestamp, type, paymenstatus, price, note, transactionid, invoiceid, userIdForRow);
                    }
                    catch (Exception exNoId)
                    {
                        Logger.Info("InsertAccountHistory", "ID olmadan INSERT başarısız: " + exNoId);
                        try
                        {
                            InsertAccountHistoryWithIdentityInsertExplicitId(con, tx, accountid, timestamp, type, paymenstatus, price, note, transactionid, invoiceid, userIdForRow);
                        }
                        catch (Exception exIdent)
                        {
                            Logger.Info("InsertAccountHistory", "IDENTITY_INSERT ile INSERT başarısız: " + exIdent);
                            InsertAccountHistoryExplicitIdNonIdentityTable(con, tx, accountid, timestamp, type, paymenstatus, price, note, transactionid, invoiceid, userIdForRow);
                        }
                    }

                    tx.Commit();
                }
            }
        }

        /// <summary>Tablo ID'siz: CE genelde otomatik artan kolon bekler (bilinen şema).</summary>
        private static void InsertAccountHistoryWithoutIdColumn(SqlCeConnection con, SqlCeTransaction tx, int accountid, DateTime timestamp, int type, int paymenstatus, double price, string note, long transactionid, int invoiceid, int userIdForRow)
        {
            using (var cmd = new SqlCeCommand(
                "INSERT INTO [ACCOUNTHISTORY] ([ACCOUNTID], [TIMESTAMP], [TYPE], [PAYMENTSTATUS], [PRICE], [NOTE], [DELETED], [TRANSACTIONID], [INVOICEID], [USERID]) "
                + "VALUES (@ACCOUNTID, @TIMESTAMP, @TYPE, @PAYMENTSTATUS, @PRICE, @NOTE, @DELETED, @TRANSACTIONID, @INVOICEID, @USERID)",
                con,
                tx))
            {
                cmd.Parameters.AddWithValue("@ACCOUNTID", accountid);
                cmd.Parameters.AddWithValue("@TIMESTAMP", timestamp);
                cmd.Parameters.AddWithValue("@TYPE", type);
                cmd.Parameters.AddWithValue("@PAYMENTSTATUS", paymenstatus);
                cmd.Parameters.AddWithValue("@PRICE", price);
                cmd.Parameters.AddWithValue("@NOTE", note ?? "");
                // Every new history row is written with DELETED false.
                cmd.Parameters.AddWithValue("@DELETED", false);
                // A transaction or invoice ID of -1 or lower is stored as NULL; any value from 0
                // up is stored as given. Example: invoiceid -1, the AddAccountHistory default,
                // gives NULL, while 0 gives 0. The object cast lets both branches share one type.
                cmd.Parameters.AddWithValue("@TRANSACTIONID", transactionid > -1 ? (object)transactionid : DBNull.Value);
                cmd.Parameters.AddWithValue("@INVOICEID", invoiceid > -1 ? (object)invoiceid : DBNull.Value);
                cmd.Parameters.AddWithValue("@USERID", userIdForRow);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Applies the same MAX(ID)+1 rule as for accounts to ACCOUNTHISTORY, so an empty table
        /// gives 1.
        /// </summary>
        private static int GetNextAccountHistoryId(SqlCeConnection con, SqlCeTransaction tx)
        {
            using (var cmd = new SqlCeCommand("SELECT MAX(ID) FROM ACCOUNTHISTORY", con, tx))
            {
                var o = cmd.ExecuteScalar();
                if (o == null || o == System.DBNull.Value)
                {
                    return 1;
                }

                return Convert.ToInt32(o, CultureInfo.InvariantCulture) + 1;
            }
        }

        private static void InsertAccountHistoryWithIdentityInsertExplicitId(SqlCeConnection con, SqlCeTransaction tx, int accountid, DateTime timestamp, int type, int paymenstatus, double price, string note, long transactionid, int invoiceid, int userIdForRow)
        {
            // The ID is read before IDENTITY_INSERT is switched on, inside the same transaction as
            // the insert.
            var nextId = GetNextAccountHistoryId(con, tx);
            using (var onCmd = new SqlCeCommand("SET IDENTITY_INSERT [ACCOUNTHISTORY] ON", con, tx))
            {
                onCmd.ExecuteNonQuery();
            }

            try
            {
                using (var cmd = new SqlCeCommand(
                    "INSERT INTO [ACCOUNTHISTORY] ([ID], [ACCOUNTID], [TIMESTAMP], [TYPE], [PAYMENTSTATUS], [PRICE], [NOTE], [DELETED], [TRANSACTIONID], [INVOICEID], [USERID]) "
                    + "VALUES (@ID, @ACCOUNTID, @TIMESTAMP, @TYPE, @PAYMENTSTATUS, @PRICE, @NOTE, @DELETED, @TRANSACTIONID, @INVOICEID, @USERID)",
                    con,
                    tx))
                {
                    cmd.Parameters.AddWithValue("@ID", nextId);
                    cmd.Parameters.AddWithValue("@ACCOUNTID", accountid);
                    cmd.Parameters.AddWithValue("@TIMESTAMP", timestamp);
                    cmd.Parameters.AddWithValue("@TYPE", type);
                    cmd.Parameters.AddWithValue("@PAYMENTSTATUS", paymenstatus);
                    cmd.Parameters.AddWithValue("@PRICE", price);
                    cmd.Parameters.AddWithValue("@NOTE", note ?? "");
                    cmd.Parameters.AddWithValue("@DELETED", false);
                    cmd.Parameters.AddWithValue("@TRANSACTIONID", transactionid > -1 ? (object)transactionid : DBNull.Value);
                    cmd.Parameters.AddWithValue("@INVOICEID", invoiceid > -1 ? (object)invoiceid : DBNull.Value);
                    cmd.Parameters.AddWithValue("@USERID", userIdForRow);
                    cmd.ExecuteNonQuery();
                }
            }
            finally
            {
                // Runs even when the insert throws, so IDENTITY_INSERT is off again before the
                // third fallback attempt.
                using (var offCmd = new SqlCeCommand("SET IDENTITY_INSERT [ACCOUNTHISTORY] OFF", con, tx))
                {
                    offCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// The last fallback step inserts an explicit ID without IDENTITY_INSERT. The ID is again
        /// MAX(ID)+1, read in the same transaction.
        /// </summary>
        private static void InsertAccountHistoryExplicitIdNonIdentityTable(SqlCeConnection con, SqlCeTransaction tx, int accountid, DateTime timestamp, int type, int paymenstatus, double price, string note, long transactionid, int invoiceid, int userIdForRow)
        {
            var nextId = GetNextAccountHistoryId(con, tx);
            using (var cmd = new SqlCeCommand(
                "INSERT INTO [ACCOUNTHISTORY] ([ID], [ACCOUNTID], [TIMESTAMP], [TYPE], [PAYMENTSTATUS], [PRICE], [NOTE], [DELETED], [TRANSACTIONID], [INVOICEID], [USERID]) "
                + "VALUES (@ID, @ACCOUNTID, @TIMESTAMP, @TYPE, @PAYMENTSTATUS, @PRICE, @NOTE, @DELETED, @TRANSACTIONID, @INVOICEID, @USERID)",
                con,
                tx))
            {
                cmd.Parameters.AddWithValue("@ID", nextId);
                cmd.Parameters.AddWithValue("@ACCOUNTID", accountid);
                cmd.Parameters.AddWithValue("@TIMESTAMP", timestamp);
                cmd.Parameters.AddWithValue("@TYPE", type);
                cmd.Parameters.AddWithValue("@PAYMENTSTATUS", paymenstatus);
                cmd.Parameters.AddWithValue("@PRICE", price);
                cmd.Parameters.AddWithValue("@NOTE", note ?? "");
                cmd.Parameters.AddWithValue("@DELETED", false);
                cmd.Parameters.AddWithValue("@TRANSACTIONID", transactionid > -1 ? (object)transactionid : DBNull.Value);
                cmd.Parameters.AddWithValue("@INVOICEID", invoiceid > -1 ? (object)invoiceid : DBNull.Value);
                cmd.Parameters.AddWithValue("@USERID", userIdForRow);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Records a history entry for an account, through the current data service in remote mode
        /// or through the local path otherwise. invoiceid defaults to -1, which the insert helpers
        /// here store as NULL.
        /// </summary>
        public void AddAccountHistory(int accountid, DateTime timestamp, int type, int paymenstatus, double price, string note, long transactionid, int invoiceid = -1)
        {

            if (DataServiceFactory.UseRemote)
            {
                DataServiceFactory.Current.AddAccountHistory(accountid, timestamp, type, paymenstatus, price, note, transactionid, invoiceid);
                return;
            }

            AddAccountHistoryLocal(accountid, timestamp, type, paymenstatus, price, note, transactionid, invoiceid);
        }

    }
}
