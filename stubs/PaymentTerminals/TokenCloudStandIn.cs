// Stand-in for the Token (Beko ÖKC) integration cloud at TOKEN_API_BASEURL and its token endpoint at
// TOKEN_AUTH_URL, plus the terminal behind it: baskets are checked against their own totals, kept per
// terminal, and settled by the "device" when first polled (DeviceOutcome).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Newtonsoft.Json.Linq;

namespace PaymentTerminals.StandIns
{
    public sealed class TokenCloudStandIn : LoopbackHttpPeer
    {
        public string ClientId = "client";
        public string ClientSecret = "secret";
        /// <summary>What the terminal does with the next basket: COMPLETED, CANCELLED or PENDING.</summary>
        public string DeviceOutcome = "COMPLETED";
        /// <summary>Basket polls answered 429 before the normal answer.</summary>
        public int RateLimitPolls;
        public double ReceiptLimitTl = 12000;
        public readonly Dictionary<string, JObject> Baskets = new Dictionary<string, JObject>(StringComparer.OrdinalIgnoreCase);
        private int _receiptNo = 5700400;

        public string AuthUrl => BaseUrl + "/app-store/external/v1/auth/token";

        protected override Tuple<int, JToken> Answer(PeerRequest r)
        {
            if (r.Path.EndsWith("/auth/token", StringComparison.Ordinal))
            {
                var form = HttpUtility.ParseQueryString(r.Body ?? "");
                if (form["grant_type"] != "client_credentials" || form["client_id"] != ClientId || form["client_secret"] != ClientSecret)
                    return Reply(401, new JObject { ["error"] = "invalid_client", ["error_description"] = "Client Id / Secret hatalı." });
                return Reply(200, new JObject { ["access_token"] = "tok-" + form["client_id"], ["expires_in"] = 3600 });
            }
            if (r.Header("Authorization") != "Bearer tok-" + ClientId)
                return Reply(401, new JObject { ["message"] = "Unauthorized" });

            string[] seg = r.Path.Trim('/').Split('/');
            if (r.Method == "POST" && (r.Path.EndsWith("/v1/basket") || r.Path.EndsWith("/v1/instant-basket")))
                return PostBasket(r);
            if (seg.Length >= 3 && seg[seg.Length - 3] == "basket" && seg[seg.Length - 1] == "unlock")
                return Reply(Baskets.ContainsKey(seg[seg.Length - 2]) ? 200 : 404, new JObject());
            if (seg.Length >= 2 && seg[seg.Length - 2] == "basket")
                return r.Method == "DELETE" ? DeleteBasket(seg[seg.Length - 1]) : GetBasket(seg[seg.Length - 1]);
            if (r.Path.EndsWith("/open-baskets"))
            {
                string tid = seg[seg.Length - 2];
                var ids = Baskets.Values.Where(b => (string)b["_terminal"] == tid && (string)b["_state"] == "ACTIVE")
                    .Select(b => new JObject { ["basketId"] = b["basketId"] });
                return Reply(200, new JObject { ["data"] = new JArray(ids) });
            }
            if (r.Path.EndsWith("/fiscal-parameters"))
                return Reply(200, new JObject
                {
                    ["data"] = new JObject
                    {
                        ["terminalId"] = seg[seg.Length - 2],
                        ["receiptLimit"] = ReceiptLimitTl,
                        ["sections"] = new JArray(new[] { 0, 1, 10, 20 }.Select((vat, i) => new JObject { ["sectionNo"] = i + 1, ["vatRate"] = vat, ["limit"] = 0 }))
                    }
                });
            return Reply(404, new JObject { ["message"] = "no route " + r.Path });
        }

        private Tuple<int, JToken> PostBasket(PeerRequest r)
        {
            var b = r.Json;
            if (b == null || string.IsNullOrEmpty((string)b["basketId"]))
                return Reply(400, new JObject { ["message"] = "basketId zorunlu." });
            string terminal = r.Header("X-Terminal-Id");
            if (terminal.Length == 0)
                return Reply(400, new JObject { ["message"] = "Terminal başlığı yok." });
            long gross = (long?)b["grossTotal"] ?? 0;
            long items = (b["items"] as JArray ?? new JArray()).Sum(i => (long?)i["price"] ?? 0);
            long taxFree = (long?)b["taxFreeAmount"] ?? 0;
            var pays = b["paymentItems"] as JArray ?? new JArray();
            long paid = pays.Sum(p => (long?)p["amount"] ?? 0);
            if (gross <= 0 || ((string)b["documentType"] != "9002" && items + taxFree != gross) || (pays.Count > 0 && paid != gross))
                return Reply(400, new JObject { ["status"] = -1, ["message"] = "Sepet tutarı kalem / ödeme toplamıyla uyuşmuyor." });
            if (ReceiptLimitTl > 0 && gross > ReceiptLimitTl * 100)
                return Reply(400, new JObject { ["status"] = -1, ["message"] = "Fiş limiti aşıldı: tek fişte en fazla " + ReceiptLimitTl.ToString("N2", System.Globalization.CultureInfo.GetCultureInfo("tr-TR")) + " TL." });
            b["_terminal"] = terminal;
            b["_state"] = "ACTIVE";
            b["_outcome"] = DeviceOutcome;
            Baskets[(string)b["basketId"]] = b;
            return Reply(200, new JObject { ["basketId"] = b["basketId"], ["status"] = 1111, ["message"] = "OK" });
        }

        private Tuple<int, JToken> GetBasket(string id)
        {
            if (RateLimitPolls > 0)
            {
                RateLimitPolls--;
                return Reply(429, new JObject { ["message"] = "Too Many Requests" });
            }
            if (!Baskets.TryGetValue(id, out var b))
                return Reply(404, new JObject { ["message"] = "Basket not found" });
            if ((string)b["_state"] == "ACTIVE" && (string)b["_outcome"] != "PENDING")
            {
                b["_state"] = (string)b["_outcome"];
                if ((string)b["_state"] == "COMPLETED") b["_receiptNo"] = ++_receiptNo;
            }
            switch ((string)b["_state"])
            {
                case "COMPLETED":
                    return Reply(200, new JObject
                    {
                        ["result"] = new JObject
                        {
                            ["status"] = 1, ["receiptNo"] = b["_receiptNo"], ["grossTotal"] = b["grossTotal"],
                            ["paymentItems"] = new JArray((b["paymentItems"] as JArray ?? new JArray()).Select(p => new JObject { ["type"] = p["type"], ["amount"] = p["amount"], ["TxnNo"] = b["_receiptNo"] }))
                        }
                    });
                case "CANCELLED":
                    return Reply(200, new JObject { ["result"] = new JObject { ["status"] = -1, ["message"] = "Kullanıcı iptal etti" } });
                default:
                    return Reply(200, new JObject { ["status"] = 1111, ["message"] = "Basket is waiting" });
            }
        }

        private Tuple<int, JToken> DeleteBasket(string id)
        {
            if (!Baskets.TryGetValue(id, out var b))
                return Reply(404, new JObject { ["message"] = "Basket not found" });
            if ((string)b["_state"] == "COMPLETED")
                return Reply(409, new JObject { ["message"] = "Sepet ödendi, silinemez." });
            Baskets.Remove(id);
            return Reply(200, new JObject { ["message"] = "deleted" });
        }
    }
}
