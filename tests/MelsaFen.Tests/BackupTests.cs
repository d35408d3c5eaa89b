using System;
using System.Data.SqlServerCe;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using BackupServers.StandIns;
using MelsaFen.Business;
using MelsaFen.DataAccess;
using MelsaFen.Props;
using Xunit;

namespace MelsaFen.Tests
{
    /// <summary>
    /// One pair of backup/update server stand-ins for the whole run: AWSS3Helper keeps the first S3 client it
    /// makes (the keys of check.xml apply once per process), so every test talks to the same S3 address.
    /// The update store holds check.xml, the updater zip it lists with its MD5, and tbackup.zip listed with a wrong MD5.
    /// </summary>
    public static class BackupServersForTests
    {
        public const string Bucket = "gardatix-inventory-bucket";
        public static readonly string Dir = Path.Combine(Path.GetTempPath(), "backup-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly S3BucketStandIn S3 = new S3BucketStandIn(Path.Combine(Dir, "s3")) { AccessKey = "AKIABACKUPTEST" };
        public static readonly BackupApiStandIn Api = new BackupApiStandIn(Path.Combine(Dir, "api"));

        static BackupServersForTests()
        {
            // The AWS SDK's own setting (read when its first client is made): the standard retry mode waits about
            // a second before giving up on an S3 that is down, where the legacy mode waits 34 s per request.
            Environment.SetEnvironmentVariable("AWS_RETRY_MODE", "standard");
            string store = Path.Combine(S3.Root, Bucket, "UPDATER");
            Directory.CreateDirectory(store);
            byte[] updater = Encoding.ASCII.GetBytes("updater package " + Guid.NewGuid());
            File.WriteAllBytes(Path.Combine(store, "FenriraUpdater.zip"), updater);
            File.WriteAllText(Path.Combine(store, "tbackup.zip"), "companion package");
            string md5;
            using (var hash = MD5.Create()) md5 = BitConverter.ToString(hash.ComputeHash(updater)).Replace("-", "");
            File.WriteAllText(Path.Combine(store, "check.xml"),
                "<FenriraUpdater><Application><Versionx>99.0.0.0</Versionx><ApplicationName>TrendPOS</ApplicationName>" +
                "<ApplicationFiles><File><FileName>TrendPOS.zip</FileName><Md5>" + md5 + "</Md5></File></ApplicationFiles></Application>" +
                "<UpdaterFiles><File><UpdaterName>FenriraUpdater.exe</UpdaterName><UpdaterZipName>FenriraUpdater.zip</UpdaterZipName><UpdaterZipMd5>" + md5 + "</UpdaterZipMd5></File></UpdaterFiles>" +
                "<GarnerixApplication><File><FileName>tbackup.zip</FileName><Md5>" + md5 + "</Md5></File></GarnerixApplication>" +
                "<AWSS3><AccessKey>AKIABACKUPTEST</AccessKey><SecretKey>backup-test-secret</SecretKey><BucketName>" + Bucket + "</BucketName><RegionEndpoint>eu-central-1</RegionEndpoint></AWSS3>" +
                "</FenriraUpdater>");
        }

        /// <summary>Points the program at the stand-ins through the SETTINGS rows of the current database.</summary>
        public static void PointSettings()
        {
            foreach (var setting in new[] { Tuple.Create("BACKUP_S3_URL", S3.BaseUrl), Tuple.Create("BACKUP_API_URL", Api.BaseUrl), Tuple.Create("BACKUP_LOG_URL", Api.BaseUrl) })
            {
                Sql(FileProps.ConnString, "DELETE FROM SETTINGS WHERE [KEY] = @p0", setting.Item1);
                Sql(FileProps.ConnString, "INSERT INTO SETTINGS ([KEY], [VALUE]) VALUES (@p0, @p1)", setting.Item1, setting.Item2);
            }
        }

        public static object Sql(string connString, string sql, params object[] values)
        {
            using (var conn = new SqlCeConnection(connString))
            using (var cmd = new SqlCeCommand(sql, conn))
            {
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                conn.Open();
                return cmd.ExecuteScalar();
            }
        }
    }

    /// <summary>Internet and local backup through BackupHelper, against the S3 and backup-API stand-ins.</summary>
    [Collection("StockDatabase")]
    public class BackupTests : IDisposable
    {
        private readonly string _companyId = Guid.NewGuid().ToString("N").Substring(0, 8);
        private string Archives(string folder) => Directory.Exists(folder) ? Directory.GetFiles(folder, "SEN-MARKET_" + _companyId + "-*.7z").SingleOrDefault() : null;

        public BackupTests()
        {
            FileProps.SetRemoteDatabasePath(Path.Combine(BackupServersForTests.Dir, "db-" + _companyId, FileProps.DbName));
            StockDatabaseSchema.EnsureCreated();
            BackupServersForTests.PointSettings();
            BackupServersForTests.Sql(FileProps.ConnString, "INSERT INTO COMPANY (ID, COMPANYNAME, REGISTRATIONDATE) VALUES (@p0, 'Şen Market', @p1)", _companyId, DateTime.Now);
            // As the README's install step does beside MelsaFen.exe: Debian's 7z linked as 7-Zip/7z.exe beside the program.
            string link = Path.Combine(Application.StartupPath, "7-Zip", "7z.exe");
            if (Path.DirectorySeparatorChar == '/' && !File.Exists(link))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(link));
                Process.Start("ln", "-sf /usr/bin/7z \"" + link + "\"").WaitForExit();
            }
        }

        public void Dispose() => FileProps.ClearRemoteDatabasePath();

        [Fact]
        public void InternetBackup_UploadedLoggedAndStamped()
        {
            string insert = "INSERT INTO SALESFACT (TRANSACTIONID, BARCODE, [TIMESTAMP], QUANTITY, SALESPRICE, BUYINGPRICE, KDV) VALUES (@p0, '869', @p1, 1, 10, 8, 20)";
            BackupServersForTests.Sql(FileProps.ConnString, insert, 1, DateTime.Now.AddDays(-1));

            Assert.True(new BackupHelper().DatabaseBackUp(), BackupHelper.LastError);

            string archive = Archives(Path.Combine(BackupServersForTests.S3.Root, BackupServersForTests.Bucket, "UPLOADED"));
            string unpacked = Path.Combine(BackupServersForTests.Dir, "unpacked-" + _companyId);
            Process.Start("7z", "e \"" + archive + "\" -o\"" + unpacked + "\" -y").WaitForExit();
            // The mini database holds the day's sale.
            Assert.Equal(1L, Convert.ToInt64(BackupServersForTests.Sql("Data Source=" + Path.Combine(unpacked, FileProps.DbName), "SELECT COUNT(*) FROM SALESFACT")));
            Assert.Contains(BackupServersForTests.Api.Logs, l => l.CompanyId == _companyId && l.Method == "AWS" && l.Status == "True");
            Assert.NotNull(BackupServersForTests.Sql(FileProps.ConnString, "SELECT [VALUE] FROM SETTINGS WHERE [KEY] = 'LAST_BACKUP_DATE'"));
        }

        [Fact]
        public void InternetBackup_S3Down_FallsBackToBackupApi()
        {
            BackupServersForTests.S3.Stop();
            try { Assert.True(new BackupHelper().DatabaseBackUp(), BackupHelper.LastError); }
            finally { BackupServersForTests.S3.Start(); }

            Assert.NotNull(Archives(Path.Combine(BackupServersForTests.Api.Root, "UPLOADED")));
            Assert.Contains(BackupServersForTests.Api.Logs, l => l.CompanyId == _companyId && l.Method == "SMS" && l.Status == "True");
        }

        [Fact]
        public void LocalBackup_CopiesDatabaseIntoHourlySlot()
        {
            new BackupHelper().LocalBackup();

            Assert.Equal(File.ReadAllBytes(FileProps.DatabasePath), File.ReadAllBytes(Path.GetTempPath() + @"GardatixBackup\" + DateTime.Now.Hour));
        }
    }
}
