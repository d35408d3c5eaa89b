/*
 * Serves the data-service calls from a remote HTTP API rather than local storage. Each call builds
 * a new API client from the effective client config and blocks on its async method with
 * GetAwaiter().GetResult(), so every method is synchronous to its caller. Product replies pass
 * through MapProductList and MapProduct, which try several field names per value and fall back to
 * zero, null or empty text. Settings and the two units come from a single "ayarlar/pos" reply that
 * EnsurePosBootstrap loads lazily and keeps until InvalidateSettingsCache resets it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MelsaFen.Data.utils;
using MelsaFen.DesktopClient;

namespace MelsaFen.DataAccess
{
    /// <summary>
    /// İstemci bilgisayarda yerel SQL yerine Ana Kasa REST API kullanılır.
    /// </summary>
    public sealed class RemoteApiDataService : IDataService
    {
        /// <summary>
        /// Filled by EnsurePosBootstrap with upper-cased keys and a case-insensitive comparer; null
        /// before the first load and after invalidation.
        /// </summary>
        private Dictionary<string, string> _settingsCache;
        /// <summary>
        /// Set only when the bootstrap reply has the matching object; invalidation does not clear
        /// these, so a later reply lacking the object keeps the earlier unit.
        /// </summary>
        private UNITDIMENSION _kgUnit;
        private UNITDIMENSION _scalesUnit;
        /// <summary>
        /// Set even after a failed load, so a failure is not retried until InvalidateSettingsCache
        /// clears it.
        /// </summary>
        private bool _posBootstrapped;

        /// <summary>
        /// A new client per call reads the effective config each time, so config changes apply on
        /// the next request.
        /// </summary>
        private DesktopClientApi Api()
        {
            return new DesktopClientApi(HqBranchCatalog.EffectiveClientConfig());
        }

        public BARCODEDIMENSION GetProduct(string barcode)
        {
            // Returns null when the reply is null or carries no barcode field.
            return MapProduct(Api().GetProductByBarcodeAsync(barcode).GetAwaiter().GetResult());
        }

        public BARCODEDIMENSION GetBarcodeScalesProduct(string barcodePrefix)
        {
            // Same lookup with the second argument set to true; the prefix is passed where a full
            // barcode would go.
            return MapProduct(Api().GetProductByBarcodeAsync(barcodePrefix, true).GetAwaiter().GetResult());
        }

        public List<BARCODEDIMENSION> GetQuickSalesProducts()
        {
            return MapProductList(Api().GetAsync("stok/hizlisatis").GetAwaiter().GetResult());
        }

        public List<BARCODEDIMENSION> SearchProducts(string name, int take = 20)
        {
            // A null name becomes an empty search, and escaping keeps characters such as '&' from
            // splitting the query string.
            string q = Uri.EscapeDataString((name ?? "").Trim());
            // Take is clamped to at least 1, so take 0 or -5 sends limit=1.
            string path = "stok?search=" + q + "&limit=" + Math.Max(1, take).ToString();
            return MapProductList(Api().GetAsync(path).GetAwaiter().GetResult());
        }

        public long NewTransactionId()
        {
            var resp = Api().NewTransactionIdAsync().GetAwaiter().GetResult();
            // Accepts either key casing; a missing ID throws, and a non-numeric value throws in
            // the conversion.
            var tid = resp["transactionId"] ?? resp["TransactionId"];
            if (tid == null) throw new Exception("Ana kasadan fiş numarası alınamadı.");
            return tid.Value<long>();
        }

        public void CommitSale(List<SALESFACT> salesfact, List<PAYMENTHISTORY> phl)
        {
            // A null or empty sale sends nothing and reports no error.
            if (salesfact == null || salesfact.Count == 0) return;

            var lines = new List<object>();
            foreach (SALESFACT line in salesfact)
            {
                // Timestamps use the "o" round-trip format with invariant culture, so the text
                // does not depend on the local culture.
                lines.Add(new
                {
                    Barcode = line.BARCODE,
                    line.QUANTITY,
                    line.SALESPRICE,
                    line.BUYINGPRICE,
                    line.KDV,
                    Timestamp = line.TIMESTAMP.ToString("o", CultureInfo.InvariantCulture)
                });
            }

            var payments = new List<object>();
            if (phl != null)
            {
                foreach (PAYMENTHISTORY p in phl)
                    payments.Add(new { p.TYPE, p.VALUE, p.TRANSACTIONID });
            }

            // The transaction ID comes from the first line only; the IDs on the other lines are
            // not compared.
            var sale = new
            {
                transactionId = salesfact[0].TRANSACTIONID,
                lines,
                payments
            };

            // Network or server exceptions from the client propagate to the caller unchanged.
            var result = Api().SaleAsync(sale).GetAwaiter().GetResult();
            // Success is accepted under either an "ok" or a "success" flag. Any other reply throws,
            // with the "error" field as the message when present.
            bool ok = result["ok"] != null && result["ok"].Value<bool>()
                      || result["success"] != null && result["success"].Value<bool>();
            if (!ok)
                throw new Exception(result["error"]?.ToString() ?? "Satış ana kasaya kaydedilemedi.");
        }

        public void SetActiveUser(int userId)
        {
            // The active user is always set; it is written to the config only when the config is
            // not an HQ-with-branches setup, and a failed save is swallowed so the switch still
            // takes effect.
            DBOperations.activeUser = userId;
            var cfg = DesktopClientRuntime.Config;
            if (cfg != null && !cfg.IsHqWithBranches)
            {
                cfg.UserId = userId.ToString(CultureInfo.InvariantCulture);
                try { cfg.Save(); } catch { }
            }
        }

        public void InvalidateSettingsCache()
        {
            // Clearing both makes the next GetSetting, GetKgUnit or GetBarcodeScalesUnit reload
            // from the server.
            _posBootstrapped = false;
            _settingsCache = null;
        }

        public UNITDIMENSION GetKgUnit()
        {
            EnsurePosBootstrap();
            return _kgUnit;
        }

        public UNITDIMENSION GetBarcodeScalesUnit()
        {
            EnsurePosBootstrap();
            return _scalesUnit;
        }

        public string GetSetting(string key)
        {
            // Payment keys are answered by PosPaymentSettings and never reach the server or the
            // cache.
            if (MelsaFen.utils.PosPaymentSettings.IsPaymentKey(key))
                return MelsaFen.utils.PosPaymentSettings.Get(key);

            EnsurePosBootstrap();
            // The bootstrap runs before the blank-key check, so even a blank key can trigger the
            // first load.
            if (string.IsNullOrWhiteSpace(key)) return "";
            string v;
            // The key is trimmed and upper-cased to match the stored form, so " vat " looks up
            // "VAT".
            if (_settingsCache != null && _settingsCache.TryGetValue(key.Trim().ToUpperInvariant(), out v))
                return v ?? "";
            try
            {
                // On a cache miss each call makes its own request, because the reply is not added
                // to the cache; any failure yields "".
                var resp = Api().GetAsync("ayarlar/" + Uri.EscapeDataString(key.Trim())).GetAwaiter().GetResult();
                return resp["value"]?.ToString() ?? resp["VALUE"]?.ToString() ?? "";
            }
            catch
            {
                return "";
            }
        }

        public List<MelsaFen.utils.ReportAccounts> GetAccountsReport(int filteredType, string filteredName,
            int filteredStatus, string filteredPhone, int filteredTotal)
        {
            return RemoteDbClient.GetAccountsReport(filteredType, filteredName, filteredStatus, filteredPhone, filteredTotal);
        }

        public void AddAccountHistory(int accountId, DateTime timestamp, int type, int paymentStatus,
            double price, string note, long transactionId, int invoiceId = -1)
        {
            // A null note is sent as "", and invoiceId defaults to -1 when the caller omits it.
            var body = new
            {
                AccountId = accountId,
                Timestamp = timestamp.ToString("o", CultureInfo.InvariantCulture),
                Type = type,
                PaymentStatus = paymentStatus,
                Price = price,
                Note = note ?? "",
                TransactionId = transactionId,
                InvoiceId = invoiceId
            };
            // The reply is ignored; only exceptions signal failure.
            Api().PostUserAsync("cari/hareket", body).GetAwaiter().GetResult();
        }

        public List<COMPANY> GetCompanies()
        {
            var cfg = DesktopClientRuntime.Config;
            try
            {
                var resp = Api().GetAsync("analiz/company").GetAwaiter().GetResult();
                // ID falls back to licenceId and then to "1"; REGISTRATIONDATE is the local
                // current time, not a server value.
                var c = new COMPANY
                {
                    ID = resp["id"]?.ToString() ?? resp["licenceId"]?.ToString() ?? "1",
                    COMPANYNAME = resp["companyName"]?.ToString() ?? cfg?.CompanyName ?? "",
                    CONTACTMOBILE = resp["contactMobile"]?.ToString() ?? "",
                    LICENSEKEY = resp["licenceKey"]?.ToString() ?? "REMOTE",
                    LICENSEID = resp["licenceId"]?.ToString() ?? "",
                    REGISTRATIONDATE = DateTime.Now
                };
                // Storing the name in the config lets the catch branch below build a company when
                // the server cannot be reached.
                if (!string.IsNullOrWhiteSpace(c.COMPANYNAME) && cfg != null)
                {
                    cfg.CompanyName = c.COMPANYNAME;
                    try { cfg.Save(); } catch { }
                }
                return new List<COMPANY> { c };
            }
            catch
            {
                // If the request fails, a single company is built from the stored name, or an
                // empty list is returned when no name is stored.
                if (cfg != null && !string.IsNullOrWhiteSpace(cfg.CompanyName))
                {
                    return new List<COMPANY>
                    {
                        new COMPANY
                        {
                            ID = "1",
                            COMPANYNAME = cfg.CompanyName,
                            LICENSEKEY = "REMOTE",
                            REGISTRATIONDATE = DateTime.Now
                        }
                    };
                }
                return new List<COMPANY>();
            }
        }

        private void EnsurePosBootstrap()
        {
            if (_posBootstrapped) return;
            try
            {
                var json = Api().GetAsync("ayarlar/pos").GetAwaiter().GetResult();
                // A fresh dictionary on success drops any keys that the new reply no longer
                // contains.
                _settingsCache = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                var settings = json["settings"] as Newtonsoft.Json.Linq.JObject;
                if (settings != null)
                {
                    foreach (var prop in settings.Properties())
                        _settingsCache[prop.Name.ToUpperInvariant()] = prop.Value?.ToString() ?? "";
                }
                var kg = json["kgUnit"] as Newtonsoft.Json.Linq.JObject;
                if (kg != null)
                {
                    _kgUnit = new UNITDIMENSION
                    {
                        UNITID = ToInt(kg["id"] ?? kg["UNITID"]),
                        NAME = kg["name"]?.ToString() ?? "KG"
                    };
                }
                var su = json["scalesBarcodeUnit"] as Newtonsoft.Json.Linq.JObject;
                if (su != null)
                {
                    _scalesUnit = new UNITDIMENSION
                    {
                        UNITID = ToInt(su["id"] ?? su["UNITID"]),
                        NAME = su["name"]?.ToString() ?? ""
                    };
                }
            }
            catch
            {
                // On failure the existing cache is kept, or an empty one is created, so lookups
                // fall through to per-key requests instead of failing on null.
                _settingsCache = _settingsCache ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            }
            _posBootstrapped = true;
        }

        internal static List<BARCODEDIMENSION> MapProductList(JToken resp)
        {
            var list = new List<BARCODEDIMENSION>();
            JArray arr = null;
            var obj = resp as JObject;
            if (obj != null)
            {
                // Arrays are searched in this order: "items", then "products", then the first
                // property whose value is an array.
                arr = obj["items"] as JArray ?? obj["products"] as JArray;
                if (arr == null)
                {
                    foreach (var prop in obj.Properties())
                    {
                        var v = prop.Value as JArray;
                        if (v != null) { arr = v; break; }
                    }
                }
            }
            else
            {
                // A reply that is a bare array is used directly, and any other token type yields
                // an empty list.
                arr = resp as JArray;
            }
            if (arr == null) return list;
            foreach (JToken el in arr)
            {
                // Elements that are not objects, or that lack a barcode, map to null and are
                // skipped.
                var p = MapProduct(el as JObject);
                if (p != null) list.Add(p);
            }
            return list;
        }

        private static BARCODEDIMENSION MapProduct(JObject resp)
        {
            if (resp == null || (resp["barcode"] == null && resp["BARCODE"] == null)) return null;
            var p = new BARCODEDIMENSION
            {
                BARCODE = resp["barcode"]?.ToString() ?? resp["BARCODE"]?.ToString() ?? "",
                PRODUCTCODE = resp["productCode"]?.ToString() ?? resp["PRODUCTCODE"]?.ToString(),
                NAME = resp["name"]?.ToString() ?? resp["urunAdi"]?.ToString() ?? resp["NAME"]?.ToString() ?? "",
                CATID = ToInt(resp["catId"] ?? resp["CATID"]),
                SUBCATID = ToInt(resp["subCatId"] ?? resp["SUBCATID"]),
                BRANDID = ToInt(resp["brandId"] ?? resp["BRANDID"]),
                UNITID = ToInt(resp["unitId"] ?? resp["UNITID"]),
                QUANTITY = ToDouble(resp["quantity"] ?? resp["miktar"] ?? resp["QUANTITY"]),
                SALESPRICE = ToDouble(resp["salesPrice"] ?? resp["satisFiyati"] ?? resp["SALESPRICE"]),
                BUYINGPRICE = ToDouble(resp["buyingPrice"] ?? resp["alisFiyati"] ?? resp["BUYINGPRICE"]),
                KDV = ToDouble(resp["kdv"] ?? resp["KDV"]),
                DELETED = false,
                CRITICALSTOCK = ToInt(resp["criticalStock"] ?? resp["kritikStok"] ?? resp["CRITICALSTOCK"]),
                QUICKSALES = ToInt(resp["quickSales"] ?? resp["QUICKSALES"]),
                SALESPRICE2 = ToNullableDouble(resp["salesPrice2"] ?? resp["SALESPRICE2"]),
                SALESPRICE3 = ToNullableDouble(resp["salesPrice3"] ?? resp["SALESPRICE3"]),
                SALESPRICE4 = ToNullableDouble(resp["salesPrice4"] ?? resp["SALESPRICE4"]),
                SALESPRICE5 = ToNullableDouble(resp["salesPrice5"] ?? resp["SALESPRICE5"])
            };
            // A unit is attached only when there is a name or a positive unit ID; unitId 3 with no
            // name gives a unit 3 with NAME "".
            string unitName = resp["unitName"]?.ToString() ?? resp["birim"]?.ToString();
            if (!string.IsNullOrWhiteSpace(unitName) || p.UNITID > 0)
            {
                p.UNITDIMENSION = new UNITDIMENSION
                {
                    UNITID = p.UNITID,
                    NAME = unitName ?? ""
                };
            }
            return p;
        }

        internal static int ToInt(JToken t)
        {
            if (t == null || t.Type == JTokenType.Null) return 0;
            int v;
            // NumberStyles.Any with invariant culture reads "1,234" as 1234; "12.0" parses to 12,
            // but "12.5" fails and gives 0.
            return int.TryParse(t.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out v) ? v : 0;
        }

        internal static double ToDouble(JToken t)
        {
            if (t == null || t.Type == JTokenType.Null) return 0;
            double v;
            // Invariant culture treats a comma as a thousands separator, so "1,5" becomes 15
            // rather than 1.5; unparseable text gives 0.
            return double.TryParse(t.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out v) ? v : 0;
        }

        private static double? ToNullableDouble(JToken t)
        {
            if (t == null || t.Type == JTokenType.Null) return null;
            double v;
            return double.TryParse(t.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out v) ? v : (double?)null;
        }
    }
}
