/*
 * Wraps an SFTP connection for a fixed host and user with key authentication, and transfers files
 * over it. Connect must succeed before LoadXml, UploadFile, Rename, FileSize or DownloadFile are
 * called, since they all use the shared client field; it tries port 22, then 443. UploadFile also
 * reports success or failure to the backup-log API, and Dispose closes the connection.
 */
using Microsoft.Win32.TaskScheduler;
using Renci.SshNet;
using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Xml;

namespace MelsaFen.Business
{
    class SftpHelper
    {
        public string dns = "sftp.example";
        public string user = "sftpuser";
        public int port = 22;
        public SftpClient client;
        /// <summary>
        /// Parses the embedded key text into a key file each time a client is built.
        /// </summary>
        private static PrivateKeyFile GetPrivateKey()
        {
            #region [Key]

            string keyContent = @"<SFTP_PRIVATE_KEY>";

            #endregion
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(keyContent)))
            {
                return new PrivateKeyFile(stream);
            }
        }
        /// <summary>
        /// tryAttempt picks the port: 0 gives 22, 1 gives 443, anything higher returns false.
        /// </summary>
        public bool Connect(int tryAttempt = 0)
        {
            try
            {
                // An already connected client is reused; an exception while checking its state is
                // ignored and a new connection is attempted.
                if (client != null && client.IsConnected) return true;
            }
            catch { }

            try
            {
                switch (tryAttempt)
                {
                    case 0:
                        port = 22;
                        break;
                    case 1:
                        port = 443;
                        break;
                    default:
                        return false;
                }

                // A new client replaces the field on every attempt; the chosen port stays in the
                // port field and is later reported to the log API.
                client = new SftpClient(dns, port, user, GetPrivateKey() );
                client.ConnectionInfo.Timeout = TimeSpan.FromSeconds(60);
                client.Connect();
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("SftpHelper Connect Error", "Port:" + port + " " + ex.Message);
                // E.g. port 22 refused: logged, then a retry on 443; if that also fails, the third
                // call hits the default case and returns false.
                return Connect(tryAttempt + 1);
            }
        }
        /// <summary>
        /// Only a connected client is disconnected, disposed and cleared; an unconnected client
        /// stays in the field.
        /// </summary>
        public void Dispose()
        {
            if (client != null && client.IsConnected)
            {
                client.Disconnect();
                client.Dispose();
                client = null;
            }
        }
        public XmlDocument LoadXml(string path)
        {
            var doc = new XmlDocument();
            // The whole remote file is read into memory before parsing.
            doc.Load(new MemoryStream(client.ReadAllBytes(path)));
            return doc;
        }

        public delegate void UploadProgressChanged(ulong uploadedBytes);
        static readonly HttpClient httpclient = new HttpClient();
        static string apiBackupLogUrl => ServerHelper.Setting("BACKUP_API_URL", "https://backup-api.example") + "/api/BackupLog/AddBackupLog";
        public bool UploadFile(string sourcePath, string destinationPath, string company_id, UploadProgressChanged callback = null)
        {
            bool result = false;
            try
            {
                using (FileStream fs = File.OpenRead(sourcePath))
                {
                    // The true argument lets an existing remote file be overwritten; the callback
                    // gets the running total of bytes sent.
                    client.UploadFile(fs, destinationPath, true,
                        (uploaded) =>
                        {
                            if (callback != null) callback(uploaded);
                        });
                    result = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("SftpHelper UploadFile Error", ex.Message);
                result = false;
                // If reporting throws, the same record is sent again over plain http.
                try
                {
                    SendBackupLog(company_id, false, "SFTP", port.ToString(), ex.Message, apiBackupLogUrl);
                }
                catch
                {
                    SendBackupLog(company_id, false, "SFTP", port.ToString(), ex.Message, apiBackupLogUrl.Replace("https://", "http://"));
                }

            }

            // A success is reported only after the local stream has been closed.
            if (result == true)
            {
                try
                {
                    SendBackupLog(company_id, true, "SFTP", port.ToString(), "", apiBackupLogUrl);
                }
                catch
                {
                    SendBackupLog(company_id, true, "SFTP", port.ToString(), "", apiBackupLogUrl.Replace("https://", "http://"));
                }
            }
            return result;
        }
        /// <summary>
        /// Fields go both in the JSON body and in the query string; the result is the server's
        /// boolean, or false on a non-200 reply or any exception, which is logged.
        /// </summary>
        public static bool SendBackupLog(string company_id, bool backupstatus, string backup_method, string protocol_or_port, string errormessage, string url)
        {
            var content = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(new Model.Api.Request.BackupLogRequest
            {
                CompanyId = company_id,
                BackupStatus = backupstatus,
                BackupMethod = backup_method,
                ProtocolOrPort = protocol_or_port,
                ErrorMessage = errormessage
            }), Encoding.UTF8, "application/json");
            try
            {
                using (var response = httpclient.PostAsync(
                     string.Format("{0}?company_id={1}&backup_status={2}&backup_method={3}&protocol_or_port={4}&error={5}", url, company_id, backupstatus, backup_method, protocol_or_port, errormessage),
                   content).Result)
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        bool result = Newtonsoft.Json.JsonConvert.DeserializeObject<bool>(response.Content.ReadAsStringAsync().Result);
                        return result;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("SftpHelper SendBackupLog", BackupHelper.FlattenException(ex, 200));
                return false;
            }
        }
        
        public void Rename(string sourcePath, string destinationPath)
        {
            // Passes false for the POSIX flag, so the standard SFTP rename request is used.
            client.RenameFile(sourcePath, destinationPath, false);
        }
        public long FileSize(string sourcePath)
        {
            var r = client.Get(sourcePath);
            // Size in bytes, read from the remote file's attributes.
            return r.Attributes.Size;
        }
        public delegate void DownloadProgressChanged(ulong downloadedBytes, long totalbytes);
        public bool DownloadFile(string sourcePath, string destinationPath, DownloadProgressChanged callback = null)
        {
            long totalbytes;
            bool result = false;
            try
            {
                // The size is fetched first so every progress callback can pass it as the total; a
                // missing remote file fails here, before any local file is created.
                totalbytes = FileSize(sourcePath);

                // File.Create truncates an existing local file; after a failed transfer a partial
                // file stays at destinationPath.
                using (FileStream fs = File.Create(destinationPath))
                {
                    client.DownloadFile(sourcePath, fs, (downloaded) =>
                    {
                        if (callback != null) callback(downloaded, totalbytes);
                    });
                    result = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("SftpHelper DownloadFile Error", ex.Message);
                result = false;
            }
            return result;
        }
    }
}
