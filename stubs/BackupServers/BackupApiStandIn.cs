// Stand-in for the backup API SmsBackupHelper / SftpHelper / AWSS3Helper post to:
//   POST /api/Backup/UploadBackup      multipart form, file part "backupFile" -> saved as Root/UPLOADED/<file name>; answers true,
//                                      or false when no non-empty file part came
//   POST /api/BackupLog/AddBackupLog?company_id=&backup_status=&backup_method=&protocol_or_port=&error=
//                                      -> kept in Logs; answers true, or false without company_id
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace BackupServers.StandIns
{
    public sealed class BackupApiStandIn : LoopbackServer
    {
        public sealed class LogEntry { public string CompanyId, Status, Method, ProtocolOrPort, Error; }

        public readonly List<LogEntry> Logs = new List<LogEntry>();

        public BackupApiStandIn(string root, int port = 0) : base(root, port) { }

        protected override void Answer(HttpListenerRequest request, byte[] body, HttpListenerResponse response)
        {
            string path = request.Url.AbsolutePath.TrimEnd('/');
            bool result;
            if (request.HttpMethod == "POST" && path.EndsWith("/api/Backup/UploadBackup", StringComparison.OrdinalIgnoreCase))
                result = SaveUpload(request.ContentType ?? "", body);
            else if (request.HttpMethod == "POST" && path.EndsWith("/api/BackupLog/AddBackupLog", StringComparison.OrdinalIgnoreCase))
            {
                var q = request.QueryString;
                result = !string.IsNullOrEmpty(q["company_id"]);
                if (result)
                    Logs.Add(new LogEntry { CompanyId = q["company_id"], Status = q["backup_status"], Method = q["backup_method"], ProtocolOrPort = q["protocol_or_port"], Error = q["error"] });
            }
            else
            {
                Send(response, 404, "text/plain", Encoding.UTF8.GetBytes("no route " + path));
                return;
            }
            Send(response, 200, "application/json", Encoding.UTF8.GetBytes(result ? "true" : "false"));
        }

        /// <summary>Finds the "backupFile" part of the multipart body and stores it under its file name.</summary>
        private bool SaveUpload(string contentType, byte[] body)
        {
            var m = Regex.Match(contentType, "boundary=\"?([^\";]+)\"?");
            if (!m.Success) return false;
            string text = Encoding.GetEncoding(28591).GetString(body); // one char per byte, so indexes are byte offsets
            string delimiter = "--" + m.Groups[1].Value;
            int start = text.IndexOf(delimiter, StringComparison.Ordinal);
            while (start >= 0)
            {
                int headersStart = start + delimiter.Length + 2;
                int headersEnd = text.IndexOf("\r\n\r\n", headersStart, StringComparison.Ordinal);
                int next = headersEnd < 0 ? -1 : text.IndexOf("\r\n" + delimiter, headersEnd, StringComparison.Ordinal);
                if (headersEnd < 0 || next < 0) return false;
                string headers = text.Substring(headersStart, headersEnd - headersStart);
                var name = Regex.Match(headers, "filename=\"?([^\";\r\n]+)\"?");
                if (Regex.IsMatch(headers, "name=\"?backupFile\"?[;\r\n]") && name.Success && next > headersEnd + 4)
                {
                    string file = LocalPath("UPLOADED/" + Path.GetFileName(name.Groups[1].Value));
                    if (file == null) return false;
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    using (var fs = File.Create(file))
                        fs.Write(body, headersEnd + 4, next - headersEnd - 4);
                    return true;
                }
                start = next + 2;
            }
            return false;
        }
    }
}
