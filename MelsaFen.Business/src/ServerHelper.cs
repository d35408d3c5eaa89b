/*
 * Fetches and caches the update manifest check.xml, and moves files through a chain of transports.
 * LoadXml tries anonymous S3 first, then SFTP, then FTP. XMLReader parses the result into a static
 * XMLModel that it keeps for 15 minutes, and uses its AWS keys to initialize AWSS3Helper, which
 * UploadFile and DownloadFile depend on. Downloads fall back from S3 to SFTP, and uploads go from
 * S3 to the SMS helper to SFTP, collecting error text in BackupHelper.LastError. Setting reads
 * overrides from the local SETTINGS table, and OnDownloading passes transfer progress to
 * DownloadProgressEvent subscribers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlServerCe;
using System.Xml;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using MelsaFen.Props;
using MelsaFen.Business.Models;
using MelsaFen.Business.Server;
namespace MelsaFen.Business
{
    public static class ServerHelper
    {
        /// <summary>
        /// Holds the last fully parsed manifest; it is replaced only when a parse completes without
        /// error.
        /// </summary>
        public static XMLModel xmlModelResult = new XMLModel();
        /// <summary>
        /// Time of the last load attempt; DateTime.MinValue marks the cache as empty.
        /// </summary>
        public static DateTime lastRead;
        /// <summary>
        /// The type parameters ULong and Long are not used in the signature, so every handler
        /// receives a ulong byte count and a long total.
        /// </summary>
        public delegate void EventHandler<ULong, Long>(ulong downloaded, long totalbytes);
        public static event EventHandler<ulong, long> DownloadProgressEvent;
        /// <summary>
        /// Makes the next XMLReader call reload the manifest instead of serving the cached model.
        /// </summary>
        public static void InvalidateCheckXmlCache() => lastRead = DateTime.MinValue;
        public static XMLModel XMLReader() => XMLReader(skipSlowFallbacks: false);

        /// <summary>
        /// Serves the cached model while it is under 15 minutes old and has a MainApplication. For
        /// example, a model loaded at 10:00 is served again at 10:14, but at 10:15 or later it is
        /// reloaded. The cache path still calls TryApplyAwsKeys, so S3 can be initialized later if
        /// an earlier attempt failed.
        /// </summary>
        public static XMLModel XMLReader(bool skipSlowFallbacks)
        {
            try
            {
                if (lastRead != DateTime.MinValue && (DateTime.Now - lastRead).TotalMinutes < 15
                    && xmlModelResult != null && xmlModelResult.MainApplication != null)
                {
                    TryApplyAwsKeys(xmlModelResult);
                    return xmlModelResult;
                }
                // lastRead is stamped before loading. A null document resets it so the next call
                // retries. A parse exception leaves it stamped, so any older cached model with a
                // MainApplication keeps being served for the next 15 minutes.
                lastRead = DateTime.Now;
                XMLModel xmlModel = new XMLModel();
                XmlDocument doc = LoadXml("check.xml", "UPDATER", skipSlowFallbacks);
                if (doc == null)
                {
                    lastRead = DateTime.MinValue;
                    return null;
                }

                XmlNodeList nodes = doc.DocumentElement.SelectNodes("/FenriraUpdater/Application");
                XmlNodeList updaterNodes = doc.DocumentElement.SelectNodes("/FenriraUpdater/UpdaterFiles/File");
                XmlNodeList garnerixNodes = doc.DocumentElement.SelectNodes("/FenriraUpdater/GarnerixApplication/File");
                XmlNodeList newGarnerixNodes = doc.DocumentElement.SelectNodes("/FenriraUpdater/NewGarnerixApplication/File");
                XmlNodeList s3Nodes = doc.DocumentElement.SelectNodes("/FenriraUpdater/AWSS3");

                // Each loop assigns a fresh object for every matching node, so when a section
                // repeats, the last node wins; a missing section leaves that property unassigned.
                // A missing child element makes InnerText throw on the null returned by
                // SelectSingleNode, and an invalid Versionx makes Version.Parse throw. Either way
                // the catch below returns null.
                foreach (XmlNode node in nodes)
                {
                    xmlModel.MainApplication = new MainApplication();
                    xmlModel.MainApplication.VersionX = Version.Parse(node.SelectSingleNode("Versionx").InnerText);
                    xmlModel.MainApplication.ApplicationName = node.SelectSingleNode("ApplicationName").InnerText;
                    xmlModel.MainApplication.FileName = node.SelectSingleNode("ApplicationFiles/File/FileName").InnerText;
                    string md5 = node.SelectSingleNode("ApplicationFiles/File/Md5").InnerText;
                    xmlModel.MainApplication.Md5 = md5;
                    xmlModel.MainApplicationMd5Original = md5;
                }
                foreach (XmlNode updaterNode in updaterNodes)
                {
                    xmlModel.UpdaterApplication = new UpdaterApplication();
                    xmlModel.UpdaterApplication.FileName = updaterNode.SelectSingleNode("UpdaterName").InnerText;
                    xmlModel.UpdaterApplication.UpdaterZipName = updaterNode.SelectSingleNode("UpdaterZipName").InnerText;
                    xmlModel.UpdaterApplication.ZipMd5 = updaterNode.SelectSingleNode("UpdaterZipMd5").InnerText;
                }
                foreach (XmlNode garnerixNode in garnerixNodes)
                {
                    xmlModel.GarnerixApplication = new GarnerixApplication();
                    xmlModel.GarnerixApplication.FileName = garnerixNode.SelectSingleNode("FileName").InnerText;
                    xmlModel.GarnerixApplication.Md5 = garnerixNode.SelectSingleNode("Md5").InnerText;
                }

                foreach (XmlNode newGarnerixNode in newGarnerixNodes)
                {
                    xmlModel.NewGarnerixApplication = new GarnerixApplication();
                    xmlModel.NewGarnerixApplication.FileName = newGarnerixNode.SelectSingleNode("FileName").InnerText;
                    xmlModel.NewGarnerixApplication.Md5 = newGarnerixNode.SelectSingleNode("Md5").InnerText;
                }
                foreach (XmlNode s3Node in s3Nodes)
                {
                    xmlModel.AWSS3Keys = new AWSS3Keys();
                    xmlModel.AWSS3Keys.AccessKey = s3Node.SelectSingleNode("AccessKey").InnerText;
                    xmlModel.AWSS3Keys.SecretKey = s3Node.SelectSingleNode("SecretKey").InnerText;
                    xmlModel.AWSS3Keys.BucketName = s3Node.SelectSingleNode("BucketName").InnerText;
                    xmlModel.AWSS3Keys.RegionEndpoint = s3Node.SelectSingleNode("RegionEndpoint").InnerText;
                    // Called once per AWSS3 node, but only the first node with non-blank keys
                    // takes effect, because later calls see IsInitialized as true.
                    TryApplyAwsKeys(xmlModel);
                }

                // <UpgradeCompanies><ID version="..." hash="...">...</ID>...</UpgradeCompanies>
                var upgradeNodes = doc.DocumentElement.SelectNodes("/FenriraUpdater/UpgradeCompanies/ID");
                // When there are no UpgradeCompanies entries, the result is an empty list, so
                // callers can enumerate it without a null check.
                if (upgradeNodes == null || upgradeNodes.Count == 0)
                {
                    xmlModel.UpdatebleCompanies = new List<UpdateCompany>();
                }
                else
                {
                    // For example, <ID version=" 2.1 ">  42 </ID> yields ID "42", Version "2.1"
                    // and Hash null, while an empty hash attribute gives Hash "" rather than null.
                    xmlModel.UpdatebleCompanies = upgradeNodes.Cast<XmlNode>()
                        .Select(s => new UpdateCompany()
                        {
                            ID = (s.InnerText ?? "").Trim(),
                            Version = s.Attributes.GetNamedItem("version") != null ? (s.Attributes.GetNamedItem("version").InnerText ?? "").Trim() : null,
                            Hash = s.Attributes.GetNamedItem("hash") != null ? (s.Attributes.GetNamedItem("hash").InnerText ?? "").Trim() : null
                        }).ToList();
                }
                // The cache is replaced only after every section has parsed without error.
                xmlModelResult = xmlModel;
                return xmlModel;
            }
            catch (Exception ex)
            {
                Logger.Error("Could not read XMLFile", ex.Message);
                return null;
            }
        }

        /// <summary>Tek XML okuma: AWS → isteğe bağlı SFTP / FTP.</summary>
        public static XmlDocument LoadXml(string checkXMLName, string subDirectoryInBucket)
            => LoadXml(checkXMLName, subDirectoryInBucket, skipSlowFallbacks: false);

        /// <param name="skipSlowFallbacks">true: sadece AWS XML.</param>
        public static XmlDocument LoadXml(string checkXMLName, string subDirectoryInBucket, bool skipSlowFallbacks)
        {
            // Each source is tried only while the result is still null, and every exception is
            // logged and swallowed. The method therefore returns null, rather than throwing, when
            // S3, SFTP and FTP all fail.
            XmlDocument xmlDoc = null;
            try
            {
                // The S3 read is anonymous, so it works before any keys are known; this is how the
                // keys themselves are first obtained.
                xmlDoc = AWSS3Helper.LoadXml(checkXMLName, subDirectoryInBucket);
                Logger.Info("ServerHelper AWSS3Helper LoadXml Success", "Successfully readed xml");
            }
            catch (Exception ex)
            {
                Logger.Error("ServerHelper AWSS3Helper LoadXml Error", ex.Message);
            }

            // When skipSlowFallbacks is true, the method stops after S3, so the caller avoids
            // waiting on SFTP and FTP connections.
            if (xmlDoc == null && skipSlowFallbacks)
                return null;

            if (xmlDoc == null)
            {
                var sftpHelper = new SftpHelper();
                try
                {
                    sftpHelper.Connect(0);
                    // SFTP uses the subdirectory as a path prefix, for example
                    // "UPDATER/check.xml".
                    xmlDoc = sftpHelper.LoadXml(subDirectoryInBucket + "/" + checkXMLName);
                    Logger.Info("ServerHelper SftpHelper LoadXml Success", "Successfully readed xml");
                }
                catch (Exception ex)
                {
                    Logger.Error("ServerHelper SFTP LoadXml Error", ex.Message);
                }
                finally
                {
                    sftpHelper.Dispose();
                }
            }
            if (xmlDoc == null)
            {
                try
                {
                    FTPHelper ftpHelper = new FTPHelper();
                    // FTP receives only the file name; the subdirectory is not part of the FTP
                    // path.
                    xmlDoc = ftpHelper.LoadXml(checkXMLName);
                    Logger.Info("ServerHelper FtpHelper LoadXml Success", "Successfully readed xml");
                }
                catch (Exception ex)
                {
                    Logger.Error("ServerHelper FTP LoadXml Error", ex.Message);
                }
            }

            return xmlDoc;
        }

        private static void TryApplyAwsKeys(XMLModel xmlModel)
        {
            // Once AWSS3Helper is initialized, this method never replaces its keys, so the first
            // keys applied here stay in effect. Blank access or secret keys are skipped rather
            // than passed on.
            if (xmlModel == null || xmlModel.AWSS3Keys == null || AWSS3Helper.IsInitialized)
                return;
            var k = xmlModel.AWSS3Keys;
            if (string.IsNullOrWhiteSpace(k.AccessKey) || string.IsNullOrWhiteSpace(k.SecretKey))
                return;
            try
            {
                AWSS3Helper.SetDefaults(k.AccessKey, k.SecretKey, k.BucketName, k.RegionEndpoint);
            }
            catch (Exception ex)
            {
                Logger.Error("ServerHelper TryApplyAwsKeys", ex.Message);
            }
        }

        /// <summary>
        /// Tries S3 from the UPDATER folder first, then SFTP from the same path.
        /// AWSS3Helper.DownloadFile reports failure as false, including when S3 was never
        /// initialized, and that false is what triggers the fallback. The SFTP attempt passes
        /// progress through OnDownloading, just as the S3 path does.
        /// </summary>
        public static bool DownloadFile(string localPath, string remotePath)
        {
            bool result = false;
            try
            {
                result = AWSS3Helper.DownloadFile(localPath, "UPDATER", remotePath);
                Logger.Info("ServerHelper AWS DownloadFile Success", "Successfully sended");
            }
            catch (Exception ex)
            {
                Logger.Error("ServerHelper AWS DownloadFile Error", ex.Message);
            }
            if (!result)
            {
                SftpHelper sftpHelper = new SftpHelper();
                try
                {
                    sftpHelper.Connect(0);
                    result = sftpHelper.DownloadFile("UPDATER/" + remotePath, localPath,
                        delegate (ulong downloaded, long totalbytes) { OnDownloading(downloaded, totalbytes); });
                    Logger.Info("ServerHelper SftpHelper DownloadFile Success", "Successfully sended");
                }
                catch (Exception ex)
                {
                    Logger.Error("ServerHelper SFTP DownloadFile Error", ex.Message);
                }
                finally
                {
                    sftpHelper.Dispose();
                }
            }
            return result;
        }
        /// <summary>
        /// Resets LastError, then tries S3 into UPLOADED, the SMS helper, and SFTP in turn, each
        /// only while nothing has yet succeeded. Failure fragments end in " | " and accumulate in
        /// LastError, so after a full failure it holds the reasons from every stage that recorded
        /// one, in order.
        /// </summary>
        public static bool UploadFile(string localPath, string remotePath, string company_id)
        {
            bool result = false;
            BackupHelper.LastError = "";

            // S3 keys come only from the manifest, so an uninitialized helper triggers a manifest
            // read first. If that read fails, the S3 step returns false and the fallbacks still
            // run.
            if (!AWSS3Helper.IsInitialized)
            {
                try
                {
                    BackupHelper.WriteLog("ServerHelper: AWS not initialized — XMLReader before upload");
                    XMLReader();
                }
                catch (Exception ex)
                {
                    BackupHelper.WriteLog("ServerHelper: XMLReader before upload failed: " + ex.Message);
                }
            }

            // The size is used only in the log line. Integer division rounds down, so 5,500,000
            // bytes is logged as 5 MB.
            long fileBytes = 0;
            try
            {
                if (File.Exists(localPath))
                    fileBytes = new FileInfo(localPath).Length;
            }
            catch { }

            try
            {
                var sw = System.Diagnostics.Stopwatch.StartNew();
                BackupHelper.WriteLog($"ServerHelper: Upload begin, file={fileBytes} bytes (~{fileBytes / (1024 * 1024)} MB), remote={remotePath}");
                result = AWSS3Helper.UploadFile(localPath, "UPLOADED", remotePath, company_id);
                sw.Stop();
                BackupHelper.WriteLog($"ServerHelper: AWS finished in {sw.ElapsedMilliseconds} ms, success={result}");
                if (result)
                    Logger.Info("ServerHelper AWS UploadFile Success", "Successfully sended");
                else
                    Logger.Error("ServerHelper AWS UploadFile Error", "AWS returned false");
            }
            catch (Exception ex)
            {
                string msg = BackupHelper.FlattenException(ex, 400);
                Logger.Error("ServerHelper AWS UploadFile Error", msg);
                BackupHelper.LastError += "AWS Error: " + msg + " | ";
            }

            if (!result)
            {
                try
                {
                    var ssw = System.Diagnostics.Stopwatch.StartNew();
                    BackupHelper.WriteLog("ServerHelper: SMS upload starting (fallback after AWS)");
                    result = SmsBackupHelper.UploadFile(localPath, company_id, false, true);
                    ssw.Stop();
                    BackupHelper.WriteLog($"ServerHelper: SMS finished in {ssw.ElapsedMilliseconds} ms, success={result}");
                    // LastError accumulates across stages, so this log shows its first 500
                    // characters followed by "...", and the text may begin with the earlier S3
                    // reason.
                    if (!result && !string.IsNullOrEmpty(BackupHelper.LastError))
                        BackupHelper.WriteLog("ServerHelper: SMS LastError tail: " + (BackupHelper.LastError.Length > 500 ? BackupHelper.LastError.Substring(0, 500) + "..." : BackupHelper.LastError));
                    if (result)
                        Logger.Info("ServerHelper SMS UploadFile Success", "Successfully sended");
                    else
                        Logger.Error("ServerHelper SMS UploadFile Error", "SMS returned false");
                }
                catch (Exception ex)
                {
                    Logger.Error("ServerHelper SMS UploadFile Error", ex.Message);
                    BackupHelper.WriteLog("ServerHelper: SMS exception: " + ex.Message);
                    BackupHelper.LastError += "SMS: " + BackupHelper.FlattenException(ex, 180) + " | ";
                }
            }

            if (!result)
            {
                SftpHelper sftpHelper = new SftpHelper();
                try
                {
                    var swSftp = System.Diagnostics.Stopwatch.StartNew();
                    BackupHelper.WriteLog("ServerHelper: SFTP upload starting (fallback)");
                    // A failed connection is recorded in LastError and the upload is skipped,
                    // which leaves result false.
                    if (!sftpHelper.Connect(0))
                    {
                        BackupHelper.LastError += "SFTP: sunucuya bağlanılamadı (22/443) | ";
                        BackupHelper.WriteLog("ServerHelper: SFTP connect failed");
                    }
                    else
                    {
                        // The file is written under UPLOADING and renamed to UPLOADED only after
                        // the upload reports success, so a partial transfer never sits under the
                        // UPLOADED name.
                        bool up = sftpHelper.UploadFile(localPath, "UPLOADING/" + remotePath, company_id, null);
                        swSftp.Stop();
                        BackupHelper.WriteLog($"ServerHelper: SFTP finished in {swSftp.ElapsedMilliseconds} ms, uploaded={up}");
                        if (up)
                        {
                            sftpHelper.Rename("UPLOADING/" + remotePath, "UPLOADED/" + remotePath);
                            Logger.Info("ServerHelper SftpHelper UploadFile Success", "Successfully sended");
                            result = true;
                        }
                        else
                            BackupHelper.LastError += "SFTP: dosya yüklenemedi | ";
                    }
                }
                catch (Exception ex)
                {
                    string msg = BackupHelper.FlattenException(ex, 400);
                    Logger.Error("ServerHelper SFTP UploadFile Error", msg);
                    BackupHelper.WriteLog("ServerHelper: SFTP exception: " + msg);
                    BackupHelper.LastError += "SFTP: " + msg + " | ";
                }
                finally
                {
                    sftpHelper.Dispose();
                }
            }
            return result;
        }
        /// <summary>
        /// Sunucu adresi ayarı: SETTINGS tablosunda [KEY] satırı varsa onun değeri, yoksa (ya da
        /// veritabanı okunamazsa) koddaki varsayılan adres.
        /// </summary>
        internal static string Setting(string key, string defaultValue)
        {
            // Each call opens its own connection, and any database error returns the default, so
            // callers such as PointAtServiceUrl never see an exception from here.
            try
            {
                using (var conn = new SqlCeConnection(FileProps.ConnString))
                using (var cmd = new SqlCeCommand("SELECT [VALUE] FROM SETTINGS WHERE [KEY] = @key", conn))
                {
                    cmd.Parameters.AddWithValue("@key", key);
                    conn.Open();
                    // A missing row gives null, and the as cast also turns a non-string value into
                    // null. Both cases, and whitespace-only values, fall back to the default;
                    // anything else is trimmed, so " abc " returns "abc".
                    var value = cmd.ExecuteScalar() as string;
                    return string.IsNullOrWhiteSpace(value) ? defaultValue : value.Trim();
                }
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
        public static void OnDownloading(ulong downloaded, long totalbytes)
        {
            // With no subscribers, the null-conditional invoke does nothing, so both S3 and SFTP
            // progress can be reported without first checking for listeners.
            DownloadProgressEvent?.Invoke(downloaded, totalbytes);

        }
    }
}
