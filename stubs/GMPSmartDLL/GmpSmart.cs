// Stand-in for GMP3\GMPSmartDLL.dll (Ingenico GMP3 ÖKC over LAN). Only the calls the program makes:
// Echo, GetDepartments, PrintReceipt. Each first opens a TCP connection to the device address (so an
// unreachable device fails as it would), then plays the ÖKC: a receipt whose totals agree is printed
// with the next Z / fiş number. GMP_STANDIN_OUTCOME=CANCELLED makes the device cancel card payments.
using System;
using System.Linq;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;

namespace GMPSmartDLL
{
    public static class GmpSmart
    {
        private static readonly object Gate = new object();
        private static int _fisNo;

        private static string Reach(string ip, int port)
        {
            try
            {
                using (var c = new TcpClient())
                {
                    if (!c.ConnectAsync(ip, port).Wait(2000)) return "ECR bağlantısı zaman aşımı: " + ip + ":" + port;
                    return null;
                }
            }
            catch (Exception ex) { return "ECR bağlantısı kurulamadı (" + ip + ":" + port + "): " + (ex.InnerException ?? ex).Message; }
        }

        private static string Fail(string error) { return new JObject { ["ok"] = false, ["error"] = error }.ToString(); }

        public static string Echo(string ip, int port, bool pair)
        {
            string err = Reach(ip, port);
            return err != null ? Fail(err) : new JObject { ["ok"] = true, ["ecrSerial"] = "JI" + port.ToString("D8") }.ToString();
        }

        public static string GetDepartments(string ip, int port)
        {
            string err = Reach(ip, port);
            if (err != null) return Fail(err);
            return new JObject
            {
                ["ok"] = true,
                ["departments"] = new JArray(new[] { 0, 1, 10, 20 }.Select((vat, i) => new JObject { ["index"] = i + 1, ["vatRate"] = vat, ["name"] = "KISIM " + (i + 1) }))
            }.ToString();
        }

        public static string PrintReceipt(string ip, int port, string receiptJson)
        {
            string err = Reach(ip, port);
            if (err != null) return Fail(err);
            JObject r = JObject.Parse(receiptJson);
            long total = (long?)r["total"] ?? 0;
            long items = (r["items"] as JArray ?? new JArray()).Sum(i => (long?)i["amount"] ?? 0);
            var pays = r["payments"] as JArray ?? new JArray();
            bool collection = (string)r["documentType"] == "COLLECTION";
            if (total <= 0 || pays.Sum(p => (long?)p["amount"] ?? 0) != total || (!collection && items != total))
                return Fail("Fiş toplamı kalem / ödeme toplamıyla uyuşmuyor.");
            if (pays.Any(p => (string)p["type"] != "CASH") && Environment.GetEnvironmentVariable("GMP_STANDIN_OUTCOME") == "CANCELLED")
                return Fail("Kart işlemi iptal edildi.");
            lock (Gate)
            {
                _fisNo++;
                return new JObject { ["ok"] = true, ["receiptNo"] = "Z0001-F" + _fisNo.ToString("D4"), ["zNo"] = 1, ["fisNo"] = _fisNo }.ToString();
            }
        }
    }
}
