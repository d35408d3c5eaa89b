// Stand-in for TokenHub\IntegrationHub.dll (Token/Beko ÖKC over USB). Only the calls the program makes:
// Connect, SendBasket, GetLastError, GetDeviceInfo, GetFiscalInfo, ReadEvent. It plays the device:
// a basket whose totals agree is settled at once and reported as an event; the outcome comes from the
// TOKENHUB_STANDIN_OUTCOME environment variable (COMPLETED by default, CANCELLED, SCREEN_CLOSED).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace TokenHub
{
    public static class IntegrationHub
    {
        private static readonly object Gate = new object();
        private static readonly Queue<string> Events = new Queue<string>();
        private static string _company;
        private static string _lastError;
        private static long _receiptNo = 5700404;

        public static int Connect(string companyName)
        {
            lock (Gate)
            {
                if (string.IsNullOrWhiteSpace(companyName)) { _lastError = "Firma adı boş."; return 0; }
                if (_company == null) Events.Enqueue(new JObject { ["event"] = "DEVICE_CONNECTED" }.ToString());
                _company = companyName;
                return 1;
            }
        }

        public static string GetLastError() { lock (Gate) return _lastError; }

        public static string GetDeviceInfo()
        {
            lock (Gate)
                return new JObject { ["connected"] = _company != null, ["terminalId"] = "AV00000001", ["fiscalId"] = "TK0000012345",
                    ["usbPort"] = "USB0", ["deviceName"] = "Token ÖKC (stand-in)" }.ToString();
        }

        public static string GetFiscalInfo()
        {
            return new JObject
            {
                ["receiptLimit"] = 12000,
                ["sections"] = new JArray(new[] { 0, 1, 10, 20 }.Select((vat, i) => new JObject { ["sectionNo"] = i + 1, ["vatRate"] = vat, ["limit"] = i == 3 ? 5000 : 0 }))
            }.ToString();
        }

        public static int SendBasket(string basketJson)
        {
            lock (Gate)
            {
                _lastError = null;
                if (_company == null) { _lastError = "Hub bağlı değil."; return 0; }
                JObject b;
                try { b = JObject.Parse(basketJson); } catch { _lastError = "Sepet JSON okunamadı."; return 0; }
                string id = (string)b["basketID"] ?? "";
                long gross = (long?)b["grossTotal"] ?? 0;
                long items = (b["items"] as JArray ?? new JArray()).Sum(i => (long?)i["price"] ?? 0);
                long paid = (b["paymentItems"] as JArray ?? new JArray()).Sum(p => (long?)p["amount"] ?? 0);
                if (id.Length == 0 || gross <= 0 || paid != gross || ((int?)b["documentType"] != 9002 && items + ((long?)b["taxFreeAmount"] ?? 0) != gross))
                {
                    _lastError = "Sepet tutarı kalem / ödeme toplamıyla uyuşmuyor.";
                    return 0;
                }
                string outcome = Environment.GetEnvironmentVariable("TOKENHUB_STANDIN_OUTCOME") ?? "COMPLETED";
                if (outcome == "SCREEN_CLOSED")
                {
                    _lastError = "Cihaz satış ekranında değil.";
                    Events.Enqueue(new JObject { ["event"] = "SALES_SCREEN_CLOSED" }.ToString());
                    return 0;
                }
                Events.Enqueue(outcome == "CANCELLED"
                    ? new JObject { ["event"] = "SALE_CANCELLED", ["basketID"] = id }.ToString()
                    : new JObject { ["event"] = "SALE_COMPLETED", ["basketID"] = id, ["receiptNo"] = ++_receiptNo }.ToString());
                return 1;
            }
        }

        public static string ReadEvent()
        {
            lock (Gate) return Events.Count > 0 ? Events.Dequeue() : null;
        }
    }
}
