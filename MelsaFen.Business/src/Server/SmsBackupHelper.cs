/*
 * Uploads a local backup file to a backup web API as multipart form data and reports the outcome
 * to a separate backup-log endpoint. UploadFile first tries through the system proxy and, on a
 * non-200 reply or any exception, calls itself once more with a direct connection; each failure is
 * logged and appended to BackupHelper.LastError. The upload result is the server's JSON boolean
 * reply, and a success or failure record is posted for the company whenever that reply arrives.
 */
using Renci.SshNet;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace MelsaFen.Business.Server
{
    class SmsBackupHelper
    {
        static readonly HttpClient client = new HttpClient();
        /// <summary>
        /// Both URLs are rebuilt on each read from the BACKUP_API_URL setting, falling back to the
        /// default host.
        /// </summary>
        static string apiBackupUrl => ServerHelper.Setting("BACKUP_API_URL", "https://backup-api.example") + "/api/Backup/UploadBackup";
        static string apiBackupLogUrl => ServerHelper.Setting("BACKUP_API_URL", "https://backup-api.example") + "/api/BackupLog/AddBackupLog";

        public static bool UploadFile(string localPath, string company_id, bool useHttp = false, bool useProxy = true)
        {
            // role_desc tags log and LastError entries with the route used, e.g. "SMS(Proxy)" or
            // "SMS(Direct)".
            string url = apiBackupUrl, role_desc = "SMS(" + (useProxy ? "Proxy" : "Direct") + ")";
            try
            {
                // These ServicePointManager settings are process-wide and affect other HTTP
                // connections in the process as well, not just this upload.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                ServicePointManager.Expect100Continue = false;
                // Only certificates that validate with no SSL policy errors are accepted.
                ServicePointManager.ServerCertificateValidationCallback = (s, cert, chain, error) => { return error == SslPolicyErrors.None; };

                var handler = new HttpClientHandler();
                if (useProxy)
                {
                    handler.UseProxy = true;
                    handler.Proxy = WebRequest.GetSystemWebProxy();
                }
                else
                {
                    handler.UseProxy = false;
                    handler.Proxy = null;
                }
                using (var httpClient = new HttpClient(handler))
                {
                    // A 45-minute timeout; a slower upload throws and goes to the catch below.
                    httpClient.Timeout = TimeSpan.FromMinutes(45);
                    httpClient.DefaultRequestHeaders.UserAgent.ParseAdd("MelsaFen/1.0");
                    httpClient.DefaultRequestHeaders.ConnectionClose = true;

                    using (FileStream fileStream = File.OpenRead(localPath))
                    using (var multipartContent = new MultipartFormDataContent())
                    {
                        var streamContent = new StreamContent(fileStream);
                        multipartContent.Add(streamContent, "backupFile", Path.GetFileName(localPath));

                        // Blocks on .Result; the file stream stays open until the reply arrives.
                        using (var response = httpClient.PostAsync(url, multipartContent).Result)
                        {
                            if (response.StatusCode == System.Net.HttpStatusCode.OK)
                            {
                                // The body must be a JSON boolean; anything else throws and is
                                // handled by the catch below.
                                bool result = Newtonsoft.Json.JsonConvert.DeserializeObject<bool>(response.Content.ReadAsStringAsync().Result);
                                if (result == true)
                                {
                                    try
                                    {
                                        // Log reporting does not change the upload result, so any
                                        // exception here is ignored.
                                        SendBackupLog(company_id, true, "SMS", "SMS", "", apiBackupLogUrl);
                                    }
                                    catch
                                    { }
                                }
                                else
                                {
                                    try
                                    {
                                        SendBackupLog(company_id, false, "SMS", "SMS", "Server returned false", apiBackupLogUrl);
                                    }
                                    catch { }
                                }
                                return result;
                            }
                            else
                            {
                                var reason = response.StatusCode.ToString() + " " + response.ReasonPhrase;
                                Logger.Error(string.Format("SmsBackupHelper UploadFile Fail {0} ({1})", role_desc, url), reason);
                                BackupHelper.LastError += string.Format("{0}:{1}|", role_desc, reason);
                                // Recursion is bounded: the retry passes useProxy false, so it
                                // ends in a return instead of calling again. E.g. proxy gives 407,
                                // then direct gives 200 with true: LastError holds one SMS(Proxy)
                                // entry and the result is true.
                                if (useProxy == true)
                                    return UploadFile(localPath, company_id, false, false);
                                return false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is reduced to a single reason string, with 280 passed as the
                // length argument.
                var reason = BackupHelper.FlattenException(ex, 280);
                Logger.Error(string.Format("SmsBackupHelper UploadBackup Error {0} ({1})", role_desc, url), reason);

                BackupHelper.LastError += string.Format("{0}:{1}|", role_desc, reason);
                if (useProxy == true)
                    return UploadFile(localPath, company_id, false, false);
                return false;
            }
        }
        /// <summary>
        /// Posts one log record for the company, sending the same fields both as a JSON body and as
        /// query string values. Returns the server's boolean reply, or false on a non-200 status or
        /// any exception, which is logged.
        /// </summary>
        public static bool SendBackupLog(string company_id, bool backupstatus, string backup_method, string protocol_or_port, string errormessage, string url)
        {
            var content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(new Model.Api.Request.BackupLogRequest
            {
                CompanyId = company_id,
                BackupStatus = backupstatus,
                BackupMethod = backup_method,
                ProtocolOrPort = protocol_or_port,
                ErrorMessage = errormessage
            }), Encoding.UTF8, "application/json");
            try
            {
                using (var response = client.PostAsync(
                     string.Format("{0}?company_id={1}&backup_status={2}&backup_method={3}&protocol_or_port={4}&error={5}", url, company_id, backupstatus, backup_method, protocol_or_port, errormessage),
                   content).Result)
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        bool result = Newtonsoft.Json.JsonConvert.DeserializeObject<bool>(response.Content.ReadAsStringAsync().Result);
                        return result;
                    }
                    else { return false; }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("SmsBackupHelper SendBackupLog", BackupHelper.FlattenException(ex, 200));
                return false;
            }
        }
    }
}
