// Stand-in for the Ödeal API (ODEAL_BASEURL) with the PAX terminal behind it, and for the webhook-
// outcome relay (ODEAL_CALLBACK_BASEURL, same peer): baskets are checked against their own totals,
// listed per device key, and settled by the "device" on the first list read (DeviceOutcome).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace PaymentTerminals.StandIns
{
    public sealed class OdealApiStandIn : LoopbackHttpPeer
    {
        public string SecretKey = "secret";
        public string MerchantKey = "merchant";
        public string DeviceKey = "device";
        /// <summary>COMPLETED or CANCELLED for the next basket.</summary>
        public string DeviceOutcome = "COMPLETED";
        public readonly Dictionary<string, JObject> Baskets = new Dictionary<string, JObject>(StringComparer.OrdinalIgnoreCase);
        public readonly List<string> CancelledPayments = new List<string>();
        public JObject Configuration = new JObject();

        protected override Tuple<int, JToken> Answer(PeerRequest r)
        {
            if (r.Path.StartsWith("/api/OdealCallback/", StringComparison.Ordinal))
                return Callback(r.Path.Substring("/api/OdealCallback/".Length), r.Query["refCode"] ?? "");
            if (r.Header("X-ODEAL-SECRET-KEY") != SecretKey || r.Header("X-ODEAL-MERCHANT-KEY") != MerchantKey)
                return Reply(401, new JObject { ["code"] = 1001, ["userMessage"] = "Yetkisiz: anahtarlar hatalı." });
            string path = r.Path.Substring(r.Path.IndexOf("/api/v1", StringComparison.Ordinal) >= 0 ? r.Path.IndexOf("/api/v1", StringComparison.Ordinal) + 7 : 0);
            switch (r.Method + " " + path)
            {
                case "GET /configuration":
                    return Reply(200, new JObject { ["result"] = Configuration });
                case "PUT /configuration":
                case "POST /configuration":
                    Configuration = r.Json ?? new JObject();
                    return Reply(200, new JObject { ["result"] = Configuration });
                case "DELETE /basket/delete-all-baskets":
                    foreach (var k in Baskets.Where(b => (string)b.Value["_state"] == "ACTIVE").Select(b => b.Key).ToList()) Baskets.Remove(k);
                    return Reply(200, new JObject { ["result"] = true });
                case "DELETE /basket/delete":
                    return Reply(Baskets.Remove(r.Header("referenceCode")) ? 200 : 404, new JObject());
                case "GET /basket/list":
                    return ListBaskets(r.Header("externalDeviceKey"));
                case "POST /basket":
                    return PostBasket(r.Json);
                case "GET /report/transactions":
                    Baskets.TryGetValue(r.Query["basketReferenceCode"] ?? "", out var b);
                    var rows = new JArray();
                    if (b != null && (string)b["_state"] != "ACTIVE")
                        rows.Add(new JObject { ["basketReferenceCode"] = b["referenceCode"], ["status"] = (string)b["_state"] == "COMPLETED" ? "SUCCESS" : "CANCELLED", ["amount"] = b["price"]?["grossPrice"] });
                    return Reply(200, new JObject { ["result"] = rows });
                case "PUT /payment/cancel":
                    string rc = (string)r.Json?["referenceCode"] ?? "";
                    if (!Baskets.TryGetValue(rc, out var paid) || (string)paid["_state"] != "COMPLETED")
                        return Reply(400, new JObject { ["code"] = 3004, ["userMessage"] = "İptal edilecek ödeme bulunamadı." });
                    paid["_state"] = "REFUNDED";
                    CancelledPayments.Add(rc);
                    return Reply(200, new JObject { ["result"] = new JObject { ["status"] = "CANCELLED" } });
            }
            return Reply(404, new JObject { ["userMessage"] = "no route " + path });
        }

        private Tuple<int, JToken> PostBasket(JObject b)
        {
            string rc = (string)b?["referenceCode"];
            if (string.IsNullOrEmpty(rc) || (string)b["externalDeviceKey"] != DeviceKey)
                return Reply(400, new JObject { ["code"] = 2001, ["userMessage"] = "referenceCode / externalDeviceKey hatalı." });
            decimal gross = (decimal?)b["price"]?["grossPrice"] ?? 0;
            decimal paid = (b["paymentOptions"] as JArray ?? new JArray()).Sum(p => (decimal?)p["amount"] ?? 0);
            if (gross <= 0 || Math.Abs(paid - gross) > 0.009m)
                return Reply(400, new JObject { ["code"] = 2045, ["userMessage"] = "Ödeme tutarı sepet tutarıyla uyuşmuyor." });
            b["_state"] = "ACTIVE";
            b["_outcome"] = DeviceOutcome;
            Baskets[rc] = b;
            return Reply(200, new JObject { ["result"] = new JObject { ["referenceCode"] = rc, ["status"] = "ACTIVE" } });
        }

        private Tuple<int, JToken> ListBaskets(string deviceKey)
        {
            var list = new JArray();
            foreach (var b in Baskets.Values.Where(x => (string)x["externalDeviceKey"] == deviceKey && (string)x["_state"] != "REFUNDED"))
            {
                list.Add(new JObject { ["referenceCode"] = b["referenceCode"], ["status"] = b["_state"] });
                if ((string)b["_state"] == "ACTIVE") b["_state"] = b["_outcome"];
            }
            return Reply(200, new JObject { ["result"] = new JObject { ["baskets"] = list } });
        }

        private Tuple<int, JToken> Callback(string kind, string refCode)
        {
            if (!Baskets.TryGetValue(refCode, out var b) || (string)b["_state"] == "ACTIVE")
                return Reply(200, new JObject());
            string state = (string)b["_state"];
            if (kind == "Outcome")
                return Reply(200, new JObject { ["outcome"] = state == "CANCELLED" ? "PAYMENT_CANCELLED" : "SUCCEEDED" });
            return Reply(200, kind == "PaymentCancelled" && state == "CANCELLED" ? new JObject { ["status"] = "CANCELLED" } : new JObject());
        }
    }
}
