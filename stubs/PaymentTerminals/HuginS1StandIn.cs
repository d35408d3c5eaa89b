// Stand-in for the Hugin S1 fiscal cash register's REST API (HUGIN_BASEURL): documents are opened,
// filled with items and payments whose totals must agree, and closed with a receipt number; the
// device outcome (DeviceOutcome) decides card results and paper-out (206, then /resume).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace PaymentTerminals.StandIns
{
    public sealed class HuginS1StandIn : LoopbackHttpPeer
    {
        public string SerialNo = "HUG0000123";
        /// <summary>COMPLETED, CANCELLED (card declined on the device) or PAPER_OUT (206 once, then resume).</summary>
        public string DeviceOutcome = "COMPLETED";
        public readonly Dictionary<string, JObject> Documents = new Dictionary<string, JObject>();
        public readonly List<JObject> Refunds = new List<JObject>();
        private int _docNo, _receiptNo = 100, _eftNo = 9000;

        private static JObject Ok(JObject data) { return new JObject { ["status"] = "SUCCESS", ["data"] = data ?? new JObject() }; }

        private static Tuple<int, JToken> Error(int status, string title, string code)
        {
            return Reply(status, new JObject { ["status"] = "ERROR", ["error"] = new JObject { ["title"] = title, ["code"] = code } });
        }

        private static decimal Sum(JToken arr)
        {
            return (arr as JArray ?? new JArray()).Sum(t => decimal.Parse((string)t["amount"] ?? "0", CultureInfo.InvariantCulture));
        }

        protected override Tuple<int, JToken> Answer(PeerRequest r)
        {
            if (r.Header("X-SoftwareId").Length == 0 || r.Header("X-HardwareId").Length == 0)
                return Error(400, "Yazılım / donanım kimliği eksik", "ERR_HEADERS");
            string[] seg = r.Path.Trim('/').Split('/');
            if (r.Path == "/v1/settings")
                return Reply(200, Ok(new JObject
                {
                    ["serialNo"] = SerialNo,
                    ["departments"] = new JArray(new[] { 0, 1, 10, 20 }.Select((vat, i) => new JObject { ["id"] = i + 1, ["vatRate"] = vat, ["name"] = "KDV %" + vat }))
                }));
            if (r.Header("X-SerialNo") != SerialNo)
                return Error(403, "Mali sicil eşleşmiyor", "ERR_SERIAL");
            if (r.Path == "/v1/status")
                return Reply(200, Ok(new JObject { ["state"] = "IDLE", ["openDocuments"] = new JArray(Documents.Where(d => (string)d.Value["state"] != "CLOSED").Select(d => d.Key)) }));
            if (r.Method == "POST" && r.Path == "/v1/documents")
            {
                string id = "DOC" + (++_docNo);
                Documents[id] = new JObject { ["state"] = "OPEN", ["docCategory"] = r.Json?["docCategory"] };
                return Reply(200, Ok(new JObject { ["documentId"] = id }));
            }
            if (seg.Length >= 3 && seg[1] == "documents" && Documents.TryGetValue(seg[2], out var doc))
            {
                string action = seg.Length > 3 ? seg[3] : "";
                if (r.Method == "PUT" && action == "")
                    return Finalize(doc, r.Json ?? new JObject());
                if (action == "resume")
                    return (string)doc["state"] == "PARTIAL" ? Close(doc) : Error(409, "Devam edecek belge yok", "ERR_NO_PARTIAL");
                if (action == "cancel")
                {
                    doc["state"] = "CANCELLED";
                    return Reply(200, Ok(null));
                }
            }
            if (r.Method == "POST" && r.Path == "/v1/pos/refunds")
            {
                Refunds.Add(new JObject { ["amount"] = r.Json?["amount"] });
                return Reply(200, Ok(new JObject { ["transactionId"] = ++_eftNo }));
            }
            if (r.Method == "POST" && seg.Length == 5 && seg[2] == "transactions" && seg[4] == "void")
            {
                Refunds.Add(new JObject { ["void"] = seg[3] });
                return Reply(200, Ok(null));
            }
            return Error(404, "Bilinmeyen uç " + r.Path, "ERR_NOT_FOUND");
        }

        private Tuple<int, JToken> Finalize(JObject doc, JObject body)
        {
            if ((string)doc["state"] != "OPEN")
                return Error(409, "Belge açık değil", "ERR_INVALID_STATE");
            var payments = body["payments"] as JArray ?? new JArray();
            bool charge = (string)doc["docCategory"] == "CHARGE_ACCOUNT";
            if (payments.Count == 0 || (!charge && Sum(body["items"]) != Sum(payments)))
                return Error(400, "Kalem ve ödeme toplamı uyuşmuyor", "ERR_TOTAL_MISMATCH");
            doc["body"] = body;
            bool card = payments.Any(p => (string)p["type"] == "EFT_POS");
            if (card && DeviceOutcome == "CANCELLED")
            {
                doc["state"] = "OPEN";
                return Error(400, "Kart işlemi iptal edildi", "ERR_EFT_CANCELLED");
            }
            if (card) doc["eft"] = ++_eftNo;
            if (DeviceOutcome == "PAPER_OUT")
            {
                DeviceOutcome = "COMPLETED";
                doc["state"] = "PARTIAL";
                return Reply(206, new JObject { ["status"] = "PARTIAL", ["error"] = new JObject { ["title"] = "Kâğıt yok", ["code"] = "ERR_PAPER_OUT" },
                    ["data"] = new JObject { ["eftPayment"] = new JObject { ["transactionId"] = doc["eft"] ?? 0 } } });
            }
            return Close(doc);
        }

        private Tuple<int, JToken> Close(JObject doc)
        {
            doc["state"] = "CLOSED";
            doc["receiptNo"] = (++_receiptNo).ToString("D4", CultureInfo.InvariantCulture);
            var data = new JObject { ["receiptNo"] = doc["receiptNo"] };
            if (doc["eft"] != null) data["eftPayment"] = new JObject { ["transactionId"] = doc["eft"] };
            return Reply(200, Ok(data));
        }
    }
}
