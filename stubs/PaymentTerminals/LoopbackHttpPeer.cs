// Stand-in support: a plain HTTP peer on 127.0.0.1 (free port) that answers JSON computed from each
// request. It replaces the payment clouds and devices (Token, Ödeal, Hugin) when the program runs here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json.Linq;

namespace PaymentTerminals.StandIns
{
    public sealed class PeerRequest
    {
        public string Method;
        public string Path;
        public System.Collections.Specialized.NameValueCollection Query;
        public WebHeaderCollection Headers;
        public string Body;
        public JObject Json;
        public string Header(string name) { return Headers[name] ?? ""; }
    }

    /// <summary>An HTTP listener on 127.0.0.1 (free port unless one is given) that can be stopped and
    /// started again on the same port (a server that is "down" refuses connections).</summary>
    public abstract class LoopbackListener : IDisposable
    {
        private HttpListener _listener;

        /// <summary>http://127.0.0.1:port — the value the program's base-URL setting is pointed at.</summary>
        public string BaseUrl { get; }

        protected LoopbackListener(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            BaseUrl = "http://127.0.0.1:" + port;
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

        /// <summary>Answers one request.</summary>
        protected abstract void Serve(HttpListenerContext ctx);

        public void Dispose() => Stop();
    }

    public abstract class LoopbackHttpPeer : LoopbackListener
    {
        /// <summary>"METHOD /path" of every request, in order.</summary>
        public List<string> Log { get; } = new List<string>();

        protected override void Serve(HttpListenerContext ctx)
        {
            var r = new PeerRequest { Method = ctx.Request.HttpMethod, Path = ctx.Request.Url.AbsolutePath, Headers = (WebHeaderCollection)ctx.Request.Headers };
            r.Query = HttpUtility.ParseQueryString(ctx.Request.Url.Query);
            using (var sr = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) r.Body = sr.ReadToEnd();
            try { r.Json = r.Body.TrimStart().StartsWith("{") ? JObject.Parse(r.Body) : null; } catch { r.Json = null; }
            lock (Log) Log.Add(r.Method + " " + r.Path);
            int status;
            JToken answer;
            try
            {
                lock (this) { var a = Answer(r); status = a.Item1; answer = a.Item2; }
            }
            catch (Exception ex) { status = 500; answer = new JObject { ["message"] = ex.Message }; }
            byte[] bytes = Encoding.UTF8.GetBytes(answer == null ? "" : answer.ToString());
            try
            {
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "application/json; charset=utf-8";
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
            catch { }
        }

        /// <summary>Status code and JSON body for one request (called under the peer's lock).</summary>
        protected abstract Tuple<int, JToken> Answer(PeerRequest r);

        protected static Tuple<int, JToken> Reply(int status, JToken body) { return Tuple.Create(status, body); }
    }
}
