/*
 * Wraps Amazon S3 access for the backup and update code. SetDefaults builds one shared client and
 * TransferUtility from the keys, bucket and region, and UploadFile and DownloadFile depend on that
 * shared state, so they only work after SetDefaults has run. LoadXml is different: it builds its
 * own anonymous client on each call, so the manifest that holds the keys can be read before any
 * keys exist. Every client can be redirected by the BACKUP_S3_URL setting through
 * PointAtServiceUrl. A successful upload is reported to an HTTP backup-log endpoint, and a failure
 * of that report never changes the upload result.
 */
using System;
using System.Text;
using System.Data.SqlServerCe;
using MelsaFen.Props;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.Runtime;
using Amazon;
using Amazon.S3.Transfer;
using System.Xml;
using System.Net.Http;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using MelsaFen.Model.Api.Request;

namespace MelsaFen.Business
{
    internal class AWSS3Helper
    {
        public static string _accessKey;
        public static string _secretKey;
        /// <summary>
        /// The default bucket and region stay in effect until SetDefaults replaces them, and
        /// LoadXml reads both, so manifest reads made before initialization use these defaults.
        /// </summary>
        public static string _bucketName = "gardatix-inventory-bucket";
        private static RegionEndpoint _endPoint = RegionEndpoint.EUCentral1;

        private static AWSCredentials _awsCredentials;
        private static IAmazonS3 _client;
        /// <summary>
        /// SetDefaults creates the client and the TransferUtility together. IsInitialized tests
        /// only the utility, so a non-null utility is taken to mean that all of the S3 setup is in
        /// place.
        /// </summary>
        private static TransferUtility _utility;
        public static bool IsInitialized { get { return _utility != null; } }
        /// <summary>
        /// Each call replaces all shared S3 state. The endpoint must be a region system name such
        /// as "eu-central-1". ServerHelper calls this with the keys parsed from the manifest, and
        /// only while IsInitialized is false.
        /// </summary>
        public static void SetDefaults(string accessKey, string secretKey, string bucketName, string endpoint)
        {
            try
            {
                // ServicePointManager is process-wide, so enabling TLS 1.0, 1.1 and 1.2 here
                // affects every HTTP connection in the program. A failure is only logged and setup
                // carries on.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;

            }
            catch (Exception ex)
            {
                Logger.Error("AWSS3Helper SetDefaults Error", ex.Message);
            }

            _accessKey = accessKey;
            _secretKey = secretKey;
            _bucketName = bucketName;
            _awsCredentials = new BasicAWSCredentials(_accessKey, _secretKey);
            _endPoint = RegionEndpoint.GetBySystemName(endpoint);

            var _s3Config = new AmazonS3Config
            {
                RegionEndpoint = _endPoint,
                Timeout = TimeSpan.FromMinutes(45),
                ReadWriteTimeout = TimeSpan.FromMinutes(45)
            };

            // The override must be applied before the client is constructed, because the client
            // takes its endpoint from this config object.
            PointAtServiceUrl(_s3Config);
            _client = new AmazonS3Client(_awsCredentials, _s3Config);
            _utility = new TransferUtility(_client);
        }
        /// <summary>
        /// Builds a fresh anonymous client with 6-second timeouts on each call, so it needs no keys
        /// and works before SetDefaults. Any S3 or XML error propagates to the caller. With
        /// subDirectoryInBucket "UPDATER" and filename "check.xml", the request names bucket
        /// "&lt;bucket&gt;/UPDATER" and key "check.xml".
        /// </summary>
        public static XmlDocument LoadXml(string filename, string subDirectoryInBucket)
        {
            XmlDocument xmlDoc = new XmlDocument();
            AnonymousAWSCredentials cred = new AnonymousAWSCredentials();
            AmazonS3Config config = new AmazonS3Config
            {
                RegionEndpoint = _endPoint,
                Timeout = TimeSpan.FromSeconds(6),
                ReadWriteTimeout = TimeSpan.FromSeconds(6)
            };

            PointAtServiceUrl(config);
            AmazonS3Client _s3Client = new AmazonS3Client(cred, config);
            GetObjectRequest getObjectRequest = new GetObjectRequest();
            if (subDirectoryInBucket == "" || subDirectoryInBucket == null)//when read xml
            {
                getObjectRequest.BucketName = _bucketName;
            }
            else
            {
                getObjectRequest.BucketName = _bucketName + "/" + subDirectoryInBucket;
            }
            getObjectRequest.Key = filename;
            var response = _s3Client.GetObject(getObjectRequest);
            xmlDoc.Load(response.ResponseStream);

            return xmlDoc;
        }

        /// <summary>
        /// Makes up to two attempts. The first folds the subdirectory into the object key; if it
        /// throws, the second appends the subdirectory to the bucket name. A failure appends to
        /// BackupHelper.LastError, writes the backup log and returns false. Only a successful
        /// attempt reaches the backup-log report and returns true.
        /// </summary>
        public static bool UploadFile(string localPath, string subDirectoryInBucket, string remotePath, string company_id)
        {
            try
            {
                try
                {
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
                    // Turning off Expect: 100-continue makes each request send its body at once,
                    // instead of waiting for the server's interim reply first.
                    System.Net.ServicePointManager.Expect100Continue = false;
                }
                catch { }

                // Without SetDefaults there is no utility. This check returns before either
                // attempt, so the legacy retry below is never tried in that case.
                if (_utility == null)
                {
                    BackupHelper.LastError += "AWS Not Init | ";
                    BackupHelper.WriteLog("AWSS3Helper: upload aborted — client not initialized");
                    return false;
                }

                // Obje anahtarı: prefix/ad.zip
                string sub = (subDirectoryInBucket ?? "").Trim().Trim('/');
                // Whitespace is trimmed before slashes. For example, " /UPLOADED/ " with
                // remotePath "a.zip" gives key "UPLOADED/a.zip", while an empty or null
                // subdirectory leaves just "a.zip".
                string objectKey = string.IsNullOrEmpty(sub)
                    ? (remotePath ?? "")
                    : sub + "/" + (remotePath ?? "");

                BackupHelper.WriteLog($"AWSS3Helper: PUT s3://{_bucketName}/{objectKey}");
                var _uploadRequest = new TransferUtilityUploadRequest
                {
                    BucketName = _bucketName,
                    Key = objectKey,
                    FilePath = localPath
                };
                _uploadRequest.UploadProgressEvent += Request_UploadProgressEvent;
                _utility.Upload(_uploadRequest);
                BackupHelper.WriteLog("AWSS3Helper: PUT success");
            }
            catch (Exception ex)
            {
                // Eski şema: bucket=<bucket>/<alt dizin>, anahtar=dosya.zip
                try
                {
                    // A bare throw here rethrows the first attempt's exception into the catch
                    // below, so it is logged and reported in the same way as a failed retry.
                    if (_utility == null) throw;
                    var _uploadRequest = new TransferUtilityUploadRequest();
                    // Unlike the first attempt, the subdirectory is used untrimmed here.
                    if (string.IsNullOrEmpty(subDirectoryInBucket))
                        _uploadRequest.BucketName = _bucketName;
                    else
                        _uploadRequest.BucketName = _bucketName + "/" + subDirectoryInBucket;
                    _uploadRequest.Key = remotePath;
                    _uploadRequest.FilePath = localPath;
                    BackupHelper.WriteLog("AWSS3Helper: retry legacy bucket/prefix after: " + BackupHelper.FlattenException(ex, 180));
                    _utility.Upload(_uploadRequest);
                    BackupHelper.WriteLog("AWSS3Helper: legacy PUT success");
                }
                catch (Exception ex2)
                {
                    string msg = BackupHelper.FlattenException(ex2, 280);
                    Logger.Error("AWSS3Helper UploadFile Error", msg);
                    BackupHelper.LastError += "AWS Err: " + msg + " | ";
                    BackupHelper.WriteLog("AWSS3Helper: PUT failed: " + msg);
                    return false;
                }
            }

            try
            {
                // The report is best effort: its result is ignored and any exception is swallowed,
                // so the upload still counts as done.
                SendBackupLog(company_id, true, "AWS", "TLS", "", apiBackupLogUrl);
            }
            catch
            {
                // best-effort
            }
            return true;
        }

        /// <summary>SETTINGS BACKUP_S3_URL verilmişse S3 istekleri bölge adresi yerine o adrese (yol biçiminde) gider.</summary>
        private static void PointAtServiceUrl(AmazonS3Config config)
        {
            string serviceUrl = ServerHelper.Setting("BACKUP_S3_URL", "");
            // An empty value leaves the regional endpoint in place. Setting also returns this
            // empty default for a missing or blank row.
            if (serviceUrl.Length == 0) return;
            config.ServiceURL = serviceUrl;
            // Path-style addressing puts the bucket in the URL path, so a custom service URL does
            // not need a host name for each bucket.
            config.ForcePathStyle = true;
        }

        /// <summary>
        /// Computed on every access, so each read queries the SETTINGS table and picks up a changed
        /// BACKUP_LOG_URL without a restart.
        /// </summary>
        private static string apiBackupLogUrl => ServerHelper.Setting("BACKUP_LOG_URL", "https://logs.example") + "/api/BackupLog/AddBackupLog";
        /// <summary>
        /// Sends the same fields twice, once as a JSON body and once as query parameters, and
        /// blocks on the result with an 8-second timeout. It returns true only when the server
        /// answers 200 with a JSON body of true. Any other status, a body that is not a JSON
        /// boolean, a timeout or any other exception gives false, and exceptions are logged.
        /// </summary>
        public static bool SendBackupLog(string company_id, bool backupstatus, string backup_method, string protocol_or_port, string errormessage, string url)
        {
            var parameters = new BackupLogRequest()
            {
                CompanyId = company_id,
                BackupStatus = backupstatus,
                BackupMethod = backup_method,
                ProtocolOrPort = protocol_or_port,
                ErrorMessage = errormessage
            };
            HttpContent c = new StringContent(JsonConvert.SerializeObject(parameters), Encoding.UTF8, "application/json");

            try
            {
                using (var _httpClient = new HttpClient())
                {
                    _httpClient.Timeout = TimeSpan.FromSeconds(8);
                    using (var resp = _httpClient.PostAsync($"{url}?company_id={company_id}&backup_status={backupstatus}&backup_method={backup_method}&protocol_or_port={protocol_or_port}&error={errormessage}", c).Result)
                    {
                        if (resp.StatusCode != System.Net.HttpStatusCode.OK)
                            return false;

                        return JsonConvert.DeserializeObject<bool>(resp.Content.ReadAsStringAsync().Result);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("AWSS3Helper SendBackupLog", BackupHelper.FlattenException(ex, 300));
                return false;
            }
        }
        private static readonly HttpClient client = new HttpClient();
        /// <summary>
        /// Uses the shared TransferUtility with the same bucket/subdirectory naming as LoadXml,
        /// reports progress through ServerHelper, and returns false instead of throwing when the
        /// transfer fails.
        /// </summary>
        public static bool DownloadFile(string localPath, string subDirectoryInBucket, string remotePath)
        {
            TransferUtilityDownloadRequest _downloadRequest = new TransferUtilityDownloadRequest();
            if (subDirectoryInBucket == "" || subDirectoryInBucket == null)
            {
                _downloadRequest.BucketName = _bucketName;
            }
            else
            {
                _downloadRequest.BucketName = _bucketName + "/" + subDirectoryInBucket;
            }
            _downloadRequest.Key = remotePath;
            _downloadRequest.FilePath = localPath;
            _downloadRequest.WriteObjectProgressEvent += Request_WriteObjectProgressEvent;
            try
            {
                // If SetDefaults never ran, _utility is null and this call throws inside the try.
                // The method then returns false, which makes ServerHelper.DownloadFile move on to
                // its SFTP fallback.
                _utility.Download(_downloadRequest);
            }
            catch (Exception ex)
            {
                Logger.Error("AWSS3Helper DownloadFile Error", ex.Message);
                return false;
            }

            return true;
        }

        private static void Request_WriteObjectProgressEvent(object sender, WriteObjectProgressArgs e)
        {
            // TransferredBytes is cast to ulong to match ServerHelper's progress signature, while
            // TotalBytes passes through as a long.
            ServerHelper.OnDownloading((ulong)e.TransferredBytes, e.TotalBytes);
        }

        private static void Request_UploadProgressEvent(object sender, UploadProgressArgs e)
        {
        }
    }
}
