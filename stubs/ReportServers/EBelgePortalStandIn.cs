// Stand-in for the Ödeal e-Belge portal (ODEAL_EBELGE_BASEURL): logs users in with a JWT-shaped token
// and lists the outgoing / incoming invoices it holds for a date range, totals computed from their lines.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using PaymentTerminals.StandIns;

namespace ReportServers.StandIns
{
    public sealed class EBelgePortalStandIn : LoopbackHttpPeer
    {
        public readonly Dictionary<string, string> Users = new Dictionary<string, string>();
        /// <summary>Each invoice: direction (OUTGOING/INCOMING), issueDate, invoiceNumber, ettn, lines[] {name, quantity, unitPrice, vatRate}.</summary>
        public readonly List<JObject> Invoices = new List<JObject>();
        private readonly HashSet<string> _tokens = new HashSet<string>();

        protected override Tuple<int, JToken> Answer(PeerRequest r)
        {
            if (r.Method == "POST" && r.Path == "/api/v1/auth/login")
            {
                string user = (string)r.Json?["username"] ?? "", pass = (string)r.Json?["password"] ?? "";
                if (!Users.TryGetValue(user, out string known) || known != pass)
                    return Reply(401, new JObject { ["message"] = "Kullanıcı adı veya şifre hatalı." });
                string token = Jwt(user);
                _tokens.Add(token);
                return Reply(200, new JObject { ["token"] = token, ["expiresIn"] = 3600 });
            }
            if (r.Method == "GET" && r.Path == "/api/v1/invoices")
            {
                string auth = r.Header("Authorization");
                if (!auth.StartsWith("Bearer ") || !_tokens.Contains(auth.Substring(7)))
                    return Reply(401, new JObject { ["message"] = "Oturum geçersiz." });
                string dir = r.Query["direction"] ?? "";
                if (dir != "OUTGOING" && dir != "INCOMING")
                    return Reply(400, new JObject { ["message"] = "direction OUTGOING veya INCOMING olmalı." });
                if (!DateTime.TryParseExact(r.Query["startDate"], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime start)
                    || !DateTime.TryParseExact(r.Query["endDate"], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime end) || end < start)
                    return Reply(400, new JObject { ["message"] = "startDate / endDate yyyy-MM-dd olmalı." });
                if ((end - start).TotalDays > 95)
                    return Reply(400, new JObject { ["message"] = "En fazla 3 aylık aralık sorgulanabilir." });
                var content = new JArray(Invoices
                    .Where(i => (string)i["direction"] == dir)
                    .Where(i => { DateTime d = (DateTime)i["issueDate"]; return d.Date >= start && d.Date <= end; })
                    .Select(WithTotals));
                return Reply(200, new JObject { ["content"] = content, ["totalElements"] = content.Count });
            }
            return Reply(404, new JObject { ["message"] = "no route " + r.Path });
        }

        /// <summary>Line prices include VAT: payableAmount is their sum, taxTotal the VAT part of it.</summary>
        private static JObject WithTotals(JObject inv)
        {
            var copy = (JObject)inv.DeepClone();
            double gross = 0, vat = 0;
            foreach (JObject l in (copy["lines"] as JArray ?? new JArray()).OfType<JObject>())
            {
                double total = (double)l["quantity"] * (double)l["unitPrice"], rate = (double?)l["vatRate"] ?? 0;
                l["lineTotal"] = Math.Round(total, 2);
                gross += total;
                vat += total - total / (1 + rate / 100.0);
            }
            copy["payableAmount"] = Math.Round(gross, 2);
            copy["taxTotal"] = Math.Round(vat, 2);
            return copy;
        }

        private string Jwt(string user)
        {
            string B64(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            string head = B64("{\"alg\":\"HS256\",\"typ\":\"JWT\"}");
            string body = B64(new JObject { ["sub"] = user, ["iat"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), ["n"] = _tokens.Count }.ToString(Newtonsoft.Json.Formatting.None));
            using (var h = new HMACSHA256(Encoding.UTF8.GetBytes(BaseUrl)))
                return head + "." + body + "." + Convert.ToBase64String(h.ComputeHash(Encoding.UTF8.GetBytes(head + "." + body))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
