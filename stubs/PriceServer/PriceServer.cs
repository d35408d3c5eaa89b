// Stand-in for the vendor's price server that UpdateDatabaseHelper (001 utils) calls; the real service
// cannot be had. It listens on 127.0.0.1 and answers the two GET calls the helper makes with JSON files
// from a folder:
//   api/UpdateProduct/GetUpdateProducts?companyId=..        -> update-products.json  (GetUpdateProductListResponse[])
//   api/UpdateProduct/GetOnlineUpdateProducts?companyId=..  -> online-update-products.json (DateAndUpdateProductsResponse)
// A file named <name>-<companyId>.json is preferred when present. Missing file: 404.
// Start: PriceServer.exe [data folder] [prefix, default http://127.0.0.1:8471/]; the program's SETTINGS key
// PRICESERVICEURL points it here.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace PriceServer
{
    public sealed class PriceServer : IDisposable
    {
        public const string DefaultPrefix = "http://127.0.0.1:8471/";
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _dataDir;
        private readonly Thread _thread;

        public string Prefix { get; }

        public PriceServer(string dataDir, string prefix = DefaultPrefix)
        {
            _dataDir = dataDir;
            Prefix = prefix.EndsWith("/") ? prefix : prefix + "/";
            _listener.Prefixes.Add(Prefix);
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true, Name = "PriceServer" };
            _thread.Start();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); }
                catch (Exception) { return; }
                try { Answer(ctx); }
                catch (Exception) { }
                finally { ctx.Response.Close(); }
            }
        }

        private void Answer(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath.TrimEnd('/');
            string name = path.EndsWith("/api/UpdateProduct/GetUpdateProducts", StringComparison.OrdinalIgnoreCase) ? "update-products"
                : path.EndsWith("/api/UpdateProduct/GetOnlineUpdateProducts", StringComparison.OrdinalIgnoreCase) ? "online-update-products"
                : null;
            string companyId = ctx.Request.QueryString["companyId"] ?? "";
            string file = name == null ? null : Path.Combine(_dataDir, name + "-" + companyId + ".json");
            if (file != null && !File.Exists(file))
                file = Path.Combine(_dataDir, name + ".json");
            if (ctx.Request.HttpMethod != "GET" || file == null || !File.Exists(file))
            {
                ctx.Response.StatusCode = 404;
                return;
            }
            byte[] body = Encoding.UTF8.GetBytes(File.ReadAllText(file, Encoding.UTF8));
            ctx.Response.ContentType = "application/json; charset=utf-8";
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
        }

        public void Dispose()
        {
            try { _listener.Stop(); _listener.Close(); } catch (Exception) { }
        }

        public static void Main(string[] args)
        {
            string dir = args.Length > 0 ? args[0] : Environment.CurrentDirectory;
            using (var server = new PriceServer(dir, args.Length > 1 ? args[1] : DefaultPrefix))
            {
                Console.WriteLine("Fiyat sunucusu (yerel): " + server.Prefix + "  veri: " + dir);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
