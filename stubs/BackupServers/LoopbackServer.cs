// Stand-in support for the backup/update servers: an HTTP listener on 127.0.0.1 that can be stopped
// and started again on the same port (a server that is "down" refuses connections).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace BackupServers.StandIns
{
    public abstract class LoopbackServer : IDisposable
    {
        private HttpListener _listener;

        /// <summary>http://127.0.0.1:port — the value the program's SETTINGS key is pointed at.</summary>
        public string BaseUrl { get; }

        /// <summary>Files the server keeps (bucket objects, uploaded backups).</summary>
        public string Root { get; }

        protected LoopbackServer(string root, int port)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            BaseUrl = "http://127.0.0.1:" + port;
            Root = root;
            Directory.CreateDirectory(root);
            Start();
        }

        public void Start()
        {
            if (_listener != null) return;
            _listener = new HttpListener();
            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();
            var listener = _listener;
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = await listener.GetContextAsync().ConfigureAwait(false); }
                    catch { return; }
                    var _ = Task.Run(() => Serve(ctx));
                }
            });
        }

        /// <summary>Stops listening: the server is down until Start.</summary>
        public void Stop()
        {
            if (_listener == null) return;
            try { _listener.Close(); } catch { }
            _listener = null;
        }

        private void Serve(HttpListenerContext ctx)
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

        public void Dispose() => Stop();
    }
}
