/*
 * Keeps client device sessions and a per-device queue of fiscal jobs in SQL Server Compact. Every
 * public method first calls EnsureTables, which creates the two tables and the poll index once per
 * process. A session becomes Online through UpsertSession, which ClaimNextJob also calls as a
 * heartbeat. It becomes Offline through MarkOffline, or through ExpireStaleSessions once its
 * last-seen time is older than a cutoff. A job is queued as Pending only for an online device, is
 * claimed oldest first by that device with a lease and an attempt count, and is completed as
 * Succeeded or Failed only while Claimed by that same device. Each call opens its own connection;
 * Gate guards only table creation.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using MelsaFen.Business;
using MelsaFen.Props;

namespace MelsaFen.DesktopClient
{
    /// <summary>
    /// Ek kasa oturum ve mali yazarkasa iş kuyruğu (SQLCE).
    /// </summary>
    public static class EkKasaFiscalStore
    {
        /// <summary>
        /// These exact strings are stored in the STATUS column of EK_KASA_SESSION, and the SQL
        /// filters compare against them.
        /// </summary>
        public const string StatusOnline = "Online";
        public const string StatusOffline = "Offline";

        /// <summary>
        /// Values for EK_FISCAL_JOB.STATUS. The methods here move a job from Pending to Claimed,
        /// then to Succeeded or Failed.
        /// </summary>
        public const string JobPending = "Pending";
        public const string JobClaimed = "Claimed";
        public const string JobSucceeded = "Succeeded";
        public const string JobFailed = "Failed";
        public const string JobCancelled = "Cancelled";
        public const string JobExpired = "Expired";

        /// <summary>
        /// Gate makes sure only one thread runs the table-creation statements. _ensured becomes
        /// true only after that block finishes without an exception.
        /// </summary>
        private static readonly object Gate = new object();
        private static bool _ensured;

        /// <summary>
        /// Each statement goes through TryExec, which swallows SqlCeException, so a table or index
        /// that already exists does not stop the rest. Other failures, such as opening the
        /// connection, are logged, and _ensured stays false, so the next call tries again.
        /// </summary>
        public static void EnsureTables()
        {
            lock (Gate)
            {
                if (_ensured)
                    return;
                try
                {
                    using (var con = new SqlCeConnection(FileProps.ConnString))
                    {
                        con.Open();
                        TryExec(con,
                            "CREATE TABLE [EK_KASA_SESSION] ("
                            + "[DEVICEID] NVARCHAR(64) NOT NULL, "
                            + "[DEVICENAME] NVARCHAR(100) NULL, "
                            + "[USERID] INT NULL, "
                            + "[LASTSEENUTC] DATETIME NOT NULL, "
                            + "[STATUS] NVARCHAR(20) NOT NULL, "
                            + "[CAPABILITIES] NVARCHAR(100) NULL, "
                            + "CONSTRAINT [PK_EK_KASA_SESSION] PRIMARY KEY ([DEVICEID]))");
                        // ATTEMPTS is NOT NULL, so EnqueueJob inserts 0. LEASEUNTILUTC is set when
                        // a job is claimed and cleared when it is completed.
                        TryExec(con,
                            "CREATE TABLE [EK_FISCAL_JOB] ("
                            + "[ID] BIGINT IDENTITY(1,1) NOT NULL, "
                            + "[DEVICEID] NVARCHAR(64) NOT NULL, "
                            + "[CREATEDUTC] DATETIME NOT NULL, "
                            + "[CLAIMEDUTC] DATETIME NULL, "
                            + "[COMPLETEDUTC] DATETIME NULL, "
                            + "[STATUS] NVARCHAR(20) NOT NULL, "
                            + "[PROVIDER] TINYINT NOT NULL, "
                            + "[JOBTYPE] NVARCHAR(30) NOT NULL, "
                            + "[TRANSACTIONID] BIGINT NULL, "
                            + "[AMOUNT] FLOAT NOT NULL, "
                            + "[ISCARD] BIT NOT NULL, "
                            + "[PAYLOADJSON] NTEXT NOT NULL, "
                            + "[RESULTJSON] NTEXT NULL, "
                            + "[ATTEMPTS] INT NOT NULL, "
                            + "[LEASEUNTILUTC] DATETIME NULL, "
                            + "[CORRELATIONID] NVARCHAR(64) NULL, "
                            + "CONSTRAINT [PK_EK_FISCAL_JOB] PRIMARY KEY ([ID]))");
                        // Covers ClaimNextJob's lookup, which filters by device and status and
                        // takes the lowest ID.
                        TryExec(con,
                            "CREATE INDEX [IX_EK_FISCAL_JOB_POLL] ON [EK_FISCAL_JOB] ([DEVICEID], [STATUS], [ID])");
                    }
                    _ensured = true;
                    Logger.Info("EkKasaFiscalStore", "EK_KASA_SESSION / EK_FISCAL_JOB hazır.");
                }
                catch (Exception ex)
                {
                    Logger.Error("EkKasaFiscalStore.EnsureTables", ex.Message);
                }
            }
        }

        /// <summary>
        /// Inserts or updates one session row and always sets LASTSEENUTC to now and STATUS to
        /// Online. A blank deviceId does nothing. The id is trimmed, so " A1 " and "A1" map to the
        /// same row.
        /// </summary>
        public static void UpsertSession(string deviceId, string deviceName, int? userId, string capabilities)
        {
            EnsureTables();
            if (string.IsNullOrWhiteSpace(deviceId))
                return;
            deviceId = deviceId.Trim();

            using (var con = new SqlCeConnection(FileProps.ConnString))
            {
                con.Open();
                using (var cmd = con.CreateCommand())
                {
                    if (SessionExists(con, deviceId))
                    {
                        // COALESCE keeps the stored name, user and capabilities when the new value
                        // is null. So the heartbeat from ClaimNextJob, which passes only nulls,
                        // just refreshes the time and status.
                        cmd.CommandText =
                            "UPDATE [EK_KASA_SESSION] SET [DEVICENAME]=COALESCE(@n,[DEVICENAME]), [USERID]=COALESCE(@u,[USERID]), "
                            + "[LASTSEENUTC]=@t, [STATUS]=@s, [CAPABILITIES]=COALESCE(@c,[CAPABILITIES]) WHERE [DEVICEID]=@id";
                    }
                    else
                    {
                        cmd.CommandText =
                            "INSERT INTO [EK_KASA_SESSION] ([DEVICEID],[DEVICENAME],[USERID],[LASTSEENUTC],[STATUS],[CAPABILITIES]) "
                            + "VALUES (@id,@n,@u,@t,@s,@c)";
                    }
                    cmd.Parameters.AddWithValue("@id", deviceId);
                    // Blank names and blank capabilities become DBNull, so an update also keeps
                    // the existing values for them.
                    cmd.Parameters.AddWithValue("@n", string.IsNullOrWhiteSpace(deviceName) ? DBNull.Value : (object)deviceName);
                    cmd.Parameters.AddWithValue("@u", (object)userId ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@t", DateTime.UtcNow);
                    cmd.Parameters.AddWithValue("@s", StatusOnline);
                    cmd.Parameters.AddWithValue("@c", string.IsNullOrWhiteSpace(capabilities) ? DBNull.Value : (object)capabilities);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Sets Offline and stamps the current time. For an unknown device id the update matches no
        /// row and changes nothing.
        /// </summary>
        public static void MarkOffline(string deviceId)
        {
            EnsureTables();
            if (string.IsNullOrWhiteSpace(deviceId))
                return;
            using (var con = new SqlCeConnection(FileProps.ConnString))
            {
                con.Open();
                using (var cmd = con.CreateCommand())
                {
                    cmd.CommandText = "UPDATE [EK_KASA_SESSION] SET [STATUS]=@s, [LASTSEENUTC]=@t WHERE [DEVICEID]=@id";
                    cmd.Parameters.AddWithValue("@s", StatusOffline);
                    cmd.Parameters.AddWithValue("@t", DateTime.UtcNow);
                    cmd.Parameters.AddWithValue("@id", deviceId.Trim());
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public static void ExpireStaleSessions(int staleSeconds = 90)
        {
            EnsureTables();
            // The cutoff is never less than 30 seconds ago. A staleSeconds of 10 gives now minus
            // 30s; the default of 90 turns Online rows last seen more than 90s ago into Offline.
            var cutoff = DateTime.UtcNow.AddSeconds(-Math.Max(30, staleSeconds));
            using (var con = new SqlCeConnection(FileProps.ConnString))
            {
                con.Open();
                using (var cmd = con.CreateCommand())
                {
                    cmd.CommandText =
                        "UPDATE [EK_KASA_SESSION] SET [STATUS]=@off WHERE [STATUS]=@on AND [LASTSEENUTC]<@c";
                    cmd.Parameters.AddWithValue("@off", StatusOffline);
                    cmd.Parameters.AddWithValue("@on", StatusOnline);
                    cmd.Parameters.AddWithValue("@c", cutoff);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public static bool IsDeviceOnline(string deviceId)
        {
            EnsureTables();
            // Stale sessions are expired first, so a device that stopped sending heartbeats reads
            // as offline here.
            ExpireStaleSessions();
            if (string.IsNullOrWhiteSpace(deviceId))
                return false;
            using (var con = new SqlCeConnection(FileProps.ConnString))
            {
                con.Open();
                using (var cmd = con.CreateCommand())
                {
                    cmd.CommandText =
                        "SELECT [STATUS] FROM [EK_KASA_SESSION] WHERE [DEVICEID]=@id";
                    cmd.Parameters.AddWithValue("@id", deviceId.Trim());
                    var o = cmd.ExecuteScalar();
                    // ExecuteScalar returns null when no row exists, so an unknown device reads as
                    // offline.
                    return o != null && string.Equals(Convert.ToString(o), StatusOnline, StringComparison.OrdinalIgnoreCase);
                }
            }
        }

        /// <summary>
        /// Returns the new job's ID. It returns null and writes nothing when deviceId or
        /// payloadJson is blank, or when the device is not online. A null jobType is stored as
        /// "Sale".
        /// </summary>
        public static long? EnqueueJob(string deviceId, byte provider, string jobType, long? transactionId, double amount, bool isCard, string payloadJson, string correlationId = null)
        {
            EnsureTables();
            if (string.IsNullOrWhiteSpace(deviceId) || string.IsNullOrWhiteSpace(payloadJson))
                return null;
            if (!IsDeviceOnline(deviceId))
            {
                Logger.Info("EkKasaFiscalStore.EnqueueJob", "Cihaz offline, iş yazılmadı: " + deviceId);
                return null;
            }

            using (var con = new SqlCeConnection(FileProps.ConnString))
            {
                con.Open();
                using (var cmd = con.CreateCommand())
                {
                    cmd.CommandText =
                        "INSERT INTO [EK_FISCAL_JOB] ([DEVICEID],[CREATEDUTC],[STATUS],[PROVIDER],[JOBTYPE],[TRANSACTIONID],[AMOUNT],[ISCARD],[PAYLOADJSON],[ATTEMPTS],[CORRELATIONID]) "
                        + "VALUES (@d,@t,@st,@p,@jt,@tid,@a,@c,@pay,0,@corr)";
                    cmd.Parameters.AddWithValue("@d", deviceId.Trim());
                    cmd.Parameters.AddWithValue("@t", DateTime.UtcNow);
                    cmd.Parameters.AddWithValue("@st", JobPending);
                    cmd.Parameters.AddWithValue("@p", provider);
                    cmd.Parameters.AddWithValue("@jt", jobType ?? "Sale");
                    cmd.Parameters.AddWithValue("@tid", (object)transactionId ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@a", amount);
                    cmd.Parameters.AddWithValue("@c", isCard);
                    cmd.Parameters.AddWithValue("@pay", payloadJson);
                    cmd.Parameters.AddWithValue("@corr", (object)correlationId ?? DBNull.Value);
                    cmd.ExecuteNonQuery();
                }

                using (var idCmd = con.CreateCommand())
                {
                    // @@IDENTITY is read on the same open connection as the insert, which is why
                    // this second command stays inside the same using block.
                    idCmd.CommandText = "SELECT @@IDENTITY";
                    var o = idCmd.ExecuteScalar();
                    return Convert.ToInt64(o);
                }
            }
        }

        /// <summary>
        /// The call to UpsertSession also counts as a heartbeat, so a polling device stays Online.
        /// The method picks the lowest Pending ID and then claims it with a conditional update. It
        /// returns null when there is no pending job, or when the job is no longer Pending by the
        /// time of the update.
        /// </summary>
        public static Dictionary<string, object> ClaimNextJob(string deviceId, int leaseSeconds = 120)
        {
            EnsureTables();
            if (string.IsNullOrWhiteSpace(deviceId))
                return null;

            UpsertSession(deviceId, null, null, null);

            using (var con = new SqlCeConnection(FileProps.ConnString))
            {
                con.Open();
                long id;
                using (var pick = con.CreateCommand())
                {
                    pick.CommandText =
                        "SELECT TOP (1) [ID] FROM [EK_FISCAL_JOB] WHERE [DEVICEID]=@d AND [STATUS]=@st ORDER BY [ID]";
                    pick.Parameters.AddWithValue("@d", deviceId.Trim());
                    pick.Parameters.AddWithValue("@st", JobPending);
                    var o = pick.ExecuteScalar();
                    if (o == null || o == DBNull.Value)
                        return null;
                    id = Convert.ToInt64(o);
                }

                // The lease is never shorter than 30 seconds; the default of 120 sets it to now
                // plus 120s. Each successful claim also adds one to ATTEMPTS.
                var until = DateTime.UtcNow.AddSeconds(Math.Max(30, leaseSeconds));
                using (var upd = con.CreateCommand())
                {
                    upd.CommandText =
                        "UPDATE [EK_FISCAL_JOB] SET [STATUS]=@st, [CLAIMEDUTC]=@c, [LEASEUNTILUTC]=@l, [ATTEMPTS]=[ATTEMPTS]+1 "
                        + "WHERE [ID]=@id AND [STATUS]=@pend";
                    upd.Parameters.AddWithValue("@st", JobClaimed);
                    upd.Parameters.AddWithValue("@c", DateTime.UtcNow);
                    upd.Parameters.AddWithValue("@l", until);
                    upd.Parameters.AddWithValue("@id", id);
                    upd.Parameters.AddWithValue("@pend", JobPending);
                    // The update requires STATUS to still be Pending. Zero affected rows means the
                    // job changed state after the select, so nothing is returned.
                    if (upd.ExecuteNonQuery() == 0)
                        return null;
                }

                // The row is reloaded so the caller gets the Claimed status, the updated attempt
                // count and the lease time.
                return LoadJob(con, id);
            }
        }

        /// <summary>
        /// Finishes a job only if it is Claimed by the same (trimmed) device, and clears its lease.
        /// Returns false for an unknown ID, a different device, or a job that is not Claimed, such
        /// as one already completed. A null deviceId becomes an empty string, which EnqueueJob
        /// never stores.
        /// </summary>
        public static bool CompleteJob(long jobId, string deviceId, bool success, string resultJson)
        {
            EnsureTables();
            using (var con = new SqlCeConnection(FileProps.ConnString))
            {
                con.Open();
                using (var cmd = con.CreateCommand())
                {
                    cmd.CommandText =
                        "UPDATE [EK_FISCAL_JOB] SET [STATUS]=@st, [COMPLETEDUTC]=@t, [RESULTJSON]=@r, [LEASEUNTILUTC]=NULL "
                        + "WHERE [ID]=@id AND [DEVICEID]=@d AND [STATUS]=@claimed";
                    cmd.Parameters.AddWithValue("@st", success ? JobSucceeded : JobFailed);
                    cmd.Parameters.AddWithValue("@t", DateTime.UtcNow);
                    cmd.Parameters.AddWithValue("@r", (object)resultJson ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@id", jobId);
                    cmd.Parameters.AddWithValue("@d", (deviceId ?? "").Trim());
                    cmd.Parameters.AddWithValue("@claimed", JobClaimed);
                    return cmd.ExecuteNonQuery() > 0;
                }
            }
        }

        /// <summary>
        /// Stale sessions are expired first. The result holds one dictionary per Online row, keyed
        /// in camelCase. The nullable columns are turned from DBNull into null.
        /// </summary>
        public static List<Dictionary<string, object>> ListOnlineSessions()
        {
            EnsureTables();
            ExpireStaleSessions();
            var list = new List<Dictionary<string, object>>();
            using (var con = new SqlCeConnection(FileProps.ConnString))
            {
                con.Open();
                using (var cmd = con.CreateCommand())
                {
                    cmd.CommandText = "SELECT [DEVICEID],[DEVICENAME],[USERID],[LASTSEENUTC],[STATUS],[CAPABILITIES] FROM [EK_KASA_SESSION] WHERE [STATUS]=@s";
                    cmd.Parameters.AddWithValue("@s", StatusOnline);
                    using (var r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            list.Add(new Dictionary<string, object>
                            {
                                ["deviceId"] = r["DEVICEID"],
                                ["deviceName"] = r["DEVICENAME"] == DBNull.Value ? null : r["DEVICENAME"],
                                ["userId"] = r["USERID"] == DBNull.Value ? null : r["USERID"],
                                ["lastSeenUtc"] = r["LASTSEENUTC"],
                                ["status"] = r["STATUS"],
                                ["capabilities"] = r["CAPABILITIES"] == DBNull.Value ? null : r["CAPABILITIES"]
                            });
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Returns null when no row has the ID. Of the other columns, only the nullable ones are
        /// turned from DBNull into null.
        /// </summary>
        private static Dictionary<string, object> LoadJob(SqlCeConnection con, long id)
        {
            using (var cmd = con.CreateCommand())
            {
                cmd.CommandText = "SELECT [ID],[DEVICEID],[CREATEDUTC],[STATUS],[PROVIDER],[JOBTYPE],[TRANSACTIONID],[AMOUNT],[ISCARD],[PAYLOADJSON],[ATTEMPTS],[CORRELATIONID],[LEASEUNTILUTC] FROM [EK_FISCAL_JOB] WHERE [ID]=@id";
                cmd.Parameters.AddWithValue("@id", id);
                using (var r = cmd.ExecuteReader())
                {
                    if (!r.Read())
                        return null;
                    return new Dictionary<string, object>
                    {
                        ["id"] = r["ID"],
                        ["deviceId"] = r["DEVICEID"],
                        ["createdUtc"] = r["CREATEDUTC"],
                        ["status"] = r["STATUS"],
                        ["provider"] = r["PROVIDER"],
                        ["jobType"] = r["JOBTYPE"],
                        ["transactionId"] = r["TRANSACTIONID"] == DBNull.Value ? null : r["TRANSACTIONID"],
                        ["amount"] = r["AMOUNT"],
                        ["isCard"] = r["ISCARD"],
                        ["payloadJson"] = r["PAYLOADJSON"] == DBNull.Value ? null : r["PAYLOADJSON"],
                        ["attempts"] = r["ATTEMPTS"],
                        ["correlationId"] = r["CORRELATIONID"] == DBNull.Value ? null : r["CORRELATIONID"],
                        ["leaseUntilUtc"] = r["LEASEUNTILUTC"] == DBNull.Value ? null : r["LEASEUNTILUTC"]
                    };
                }
            }
        }

        /// <summary>
        /// Runs on the caller's open connection. It returns true when at least one row has this
        /// device ID.
        /// </summary>
        private static bool SessionExists(SqlCeConnection con, string deviceId)
        {
            using (var cmd = con.CreateCommand())
            {
                cmd.CommandText = "SELECT COUNT(1) FROM [EK_KASA_SESSION] WHERE [DEVICEID]=@id";
                cmd.Parameters.AddWithValue("@id", deviceId);
                return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
            }
        }

        /// <summary>
        /// Runs one DDL statement and ignores SqlCeException. Any other exception type reaches the
        /// catch block in EnsureTables.
        /// </summary>
        private static void TryExec(SqlCeConnection con, string sql)
        {
            try
            {
                using (var cmd = con.CreateCommand())
                {
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
            }
            catch (SqlCeException)
            {
            }
        }
    }
}
