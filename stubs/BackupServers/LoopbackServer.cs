// Stand-in support for the backup/update servers: the loopback listener (stopped and started again on
// its port for a server that is "down") answering with raw bytes and keeping files under Root.
using System;
using System.IO;
using System.Net;
using PaymentTerminals.StandIns;

namespace BackupServers.StandIns
{
    public abstract class LoopbackServer : LoopbackListener
    {
        /// <summary>Files the server keeps (bucket objects, uploaded backups).</summary>
        public string Root { get; }

        protected LoopbackServer(string root, int port) : base(port)
        {
            Root = root;
            Directory.CreateDirectory(root);
        }

        protected override void Serve(HttpListenerContext ctx)
        {
            try
            {
                byte[] body;
                using (var ms = new MemoryStream())
                {
                    ctx.Request.InputStream.CopyTo(ms);
                    body = ms.ToArray();
                }
                lock (this) Answer(ctx.Request, body, ctx.Response);
            }
            catch (Exception ex)
            {
                try { Send(ctx.Response, 500, "text/plain", System.Text.Encoding.UTF8.GetBytes(ex.Message)); } catch { }
            }
            finally
            {
                try { ctx.Response.Close(); } catch { }
            }
        }

        /// <summary>Writes the answer to one request (called under the server's lock).</summary>
        protected abstract void Answer(HttpListenerRequest request, byte[] body, HttpListenerResponse response);

        protected static void Send(HttpListenerResponse response, int status, string contentType, byte[] bytes)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>The path under Root for a request path; null when it would leave Root.</summary>
        protected string LocalPath(string relative)
        {
            relative = Uri.UnescapeDataString(relative ?? "").TrimStart('/');
            if (relative.Length == 0 || relative.Contains("..")) return null;
            return Path.Combine(Root, relative.Replace('/', Path.DirectorySeparatorChar));
        }
    }
}
