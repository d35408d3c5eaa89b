// Stand-in for the Amazon S3 bucket AWSS3Helper uses (path-style requests: /<bucket>/<key>). Objects are
// files under Root/<bucket>/<key>: the update store is Root/<bucket>/UPDATER/ (check.xml and the files it
// lists), uploaded backups land in Root/<bucket>/UPLOADED/. GET/HEAD read an object (anonymous reads
// allowed, as the code reads check.xml anonymously); PUT stores one and needs a signed request
// (Authorization header; with AccessKey set, its credential must name that key).
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace BackupServers.StandIns
{
    public sealed class S3BucketStandIn : LoopbackServer
    {
        /// <summary>When set, a PUT must be signed with this access key.</summary>
        public string AccessKey;

        public S3BucketStandIn(string root, int port = 0) : base(root, port) { }

        protected override void Answer(HttpListenerRequest request, byte[] body, HttpListenerResponse response)
        {
            string file = LocalPath(request.Url.AbsolutePath);
            if (file == null)
            {
                Error(response, 400, "InvalidRequest", request.Url.AbsolutePath);
                return;
            }
            switch (request.HttpMethod)
            {
                case "GET":
                case "HEAD":
                    if (!File.Exists(file))
                    {
                        Error(response, 404, "NoSuchKey", "The specified key does not exist.");
                        return;
                    }
                    byte[] data = File.ReadAllBytes(file);
                    response.AddHeader("ETag", ETag(data));
                    response.AddHeader("Last-Modified", File.GetLastWriteTimeUtc(file).ToString("R"));
                    if (request.HttpMethod == "HEAD")
                    {
                        response.StatusCode = 200;
                        response.ContentLength64 = data.Length;
                    }
                    else
                        Send(response, 200, "application/octet-stream", data);
                    return;
                case "PUT":
                    string auth = request.Headers["Authorization"] ?? "";
                    // Only two things are checked: that an Authorization header is present and,
                    // when AccessKey is set, that the key named after Credential= matches. The
                    // signature itself is never verified, unlike Amazon S3, which rejects a
                    // request whose signature does not match.
                    if (auth.Length == 0 || (!string.IsNullOrEmpty(AccessKey) && auth.IndexOf("Credential=" + AccessKey + "/", StringComparison.Ordinal) < 0))
                    {
                        Error(response, 403, auth.Length == 0 ? "AccessDenied" : "InvalidAccessKeyId", "Access Denied");
                        return;
                    }
                    bool chunked = (request.Headers["x-amz-content-sha256"] ?? "").StartsWith("STREAMING-", StringComparison.Ordinal)
                                   || (request.Headers["Content-Encoding"] ?? "").Contains("aws-chunked");
                    // Chunk signatures in an aws-chunked body are skipped without being checked,
                    // whereas Amazon S3 verifies each one.
                    byte[] content = chunked ? DecodeAwsChunked(body) : body;
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    File.WriteAllBytes(file, content);
                    response.AddHeader("ETag", ETag(content));
                    Send(response, 200, "application/xml", new byte[0]);
                    return;
                // DELETE and every other method get 405 here, whereas Amazon S3 also supports
                // DELETE.
                default:
                    Error(response, 405, "MethodNotAllowed", request.HttpMethod);
                    return;
            }
        }

        private static string ETag(byte[] data)
        {
            using (var md5 = MD5.Create())
                return "\"" + BitConverter.ToString(md5.ComputeHash(data)).Replace("-", "").ToLowerInvariant() + "\"";
        }

        /// <summary>aws-chunked body: "&lt;hex size&gt;;chunk-signature=…\r\n&lt;data&gt;\r\n" … up to a 0-size chunk.</summary>
        private static byte[] DecodeAwsChunked(byte[] body)
        {
            var result = new MemoryStream();
            int pos = 0;
            while (pos < body.Length)
            {
                int lineEnd = IndexOf(body, pos, (byte)'\r');
                string header = Encoding.ASCII.GetString(body, pos, lineEnd - pos);
                int size = Convert.ToInt32(header.Split(';')[0], 16);
                pos = lineEnd + 2;
                if (size == 0) break;
                result.Write(body, pos, size);
                pos += size + 2;
            }
            return result.ToArray();
        }

        private static int IndexOf(byte[] data, int start, byte value)
        {
            int i = Array.IndexOf(data, value, start);
            if (i < 0) throw new InvalidDataException("aws-chunked body is cut short.");
            return i;
        }

        private static void Error(HttpListenerResponse response, int status, string code, string message)
        {
            Send(response, status, "application/xml", Encoding.UTF8.GetBytes(
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Error><Code>" + code + "</Code><Message>" + WebUtility.HtmlEncode(message) + "</Message></Error>"));
        }
    }
}
