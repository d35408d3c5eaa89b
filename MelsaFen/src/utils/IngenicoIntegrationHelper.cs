/*
 * Drives a LAN-connected fiscal register through GMPSmartDLL.dll, loaded by reflection from the
 * GMP3 folder next to the executable. The DLL's static methods return JSON strings, which Call
 * parses. The class tests the connection, reads the device's departments into a VAT-to-department
 * map kept in settings, and builds receipt JSON from cart lines and payments. The sale and
 * account-collection entry points return "SKIP", a receipt number, or null with the reason in
 * LastBasketPostError, and both run through RunWithDialog. A collection stores its document fields
 * in _pendingCollectionExtra before the dialog opens, and RunFiscalSale takes and clears them. It
 * also offers direct-cable LAN setup helpers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MelsaFen.Business;
using MelsaFen.Component.GeneralPages;
using MelsaFen.Data.utils;

namespace MelsaFen.utils
{
    /// <summary>
    /// Ingenico GMP3 ÖKC (LAN). Exe yanındaki GMP3\GMPSmartDLL.dll çalışma anında yüklenir ve adıyla
    /// çağrılır: Echo(ip, port, pair), GetDepartments(ip, port), PrintReceipt(ip, port, json); hepsi
    /// JSON döndürür ({ok, error, …}). Ayarlar: INGENICO_IP, INGENICO_PORT, INGENICO_SERIAL_NO, INGENICO_DEPT_MAP.
    /// </summary>
    public static class IngenicoIntegrationHelper
    {
        /// <summary>
        /// Outcome of one print; ZNo and FisNo are 0 and ReceiptNo is empty when the device reply
        /// lacks them.
        /// </summary>
        public sealed class SaleResult
        {
            public bool Ok;
            public string Error;
            public string ReceiptNo;
            public ushort ZNo;
            public ushort FisNo;
        }

        public sealed class ConnectResult
        {
            public bool Ok;
            public string Detail;
            public string EcrSerial;
        }

        /// <summary>
        /// Keys are VAT rates as returned by HuginIntegrationHelper.MapVatRate; values are
        /// department indices on the device. Source is "device" after FetchAndSaveDepartments.
        /// </summary>
        public sealed class DeptMapSnapshot
        {
            public Dictionary<int, int> VatToDeptIndex = new Dictionary<int, int>();
            public string Source = "";
            public string Detail = "";
        }

        public sealed class EthernetAdapterInfo
        {
            public string Name;
            public string Description;
            public string IpAddress;
            public override string ToString() { return Name + " — " + Description + (string.IsNullOrEmpty(IpAddress) ? "" : " (" + IpAddress + ")"); }
        }

        public sealed class ApplyIpResult
        {
            public bool Ok;
            public string Detail;
            public string Command;
        }

        public sealed class LanSuggestion
        {
            public string PcIp;
            public string Mask;
            public string DeviceIp;
            public int Port;
        }

        /// <summary>
        /// Guards only the lazy lookup of _gmpType; the DLL calls themselves are not serialised by
        /// it.
        /// </summary>
        private static readonly object Gate = new object();
        /// <summary>
        /// Set once and never cleared, so the assembly is loaded at most once per process.
        /// </summary>
        private static Type _gmpType;
        // Cari tahsilatı için ProcessIngenicoCariCollectionAsync'te hazırlanan belge alanları (RunFiscalSale tüketir).
        private static JObject _pendingCollectionExtra;

        /// <summary>
        /// Reset to "" by each payment entry point and set on failure; shared by all callers, so it
        /// describes the most recent call.
        /// </summary>
        public static string LastBasketPostError { get; private set; }

        /// <summary>
        /// A failed read or a blank value gives the fallback; any other value comes back trimmed.
        /// </summary>
        private static string GetDbSetting(string key, string fallback = "")
        {
            try
            {
                string v = new DBOperations().GetSetting(key);
                return string.IsNullOrWhiteSpace(v) ? fallback : v.Trim();
            }
            catch { return fallback; }
        }

        public static string GetGmp3Directory()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GMP3");
        }

        private static string DllPath => Path.Combine(GetGmp3Directory(), "GMPSmartDLL.dll");

        public static bool IsDllPresent()
        {
            try { return File.Exists(DllPath); }
            catch { return false; }
        }

        /// <summary>DLL'deki adı verilen metodu çağırıp JSON yanıtını çözer.</summary>
        private static JObject Call(string method, params object[] args)
        {
            Type t;
            // The type used is the first exported type with a public static PrintReceipt. Loading
            // under the lock keeps concurrent first calls from loading the DLL twice; a missing
            // type throws and is retried on the next call.
            lock (Gate)
            {
                if (_gmpType == null)
                    _gmpType = Assembly.LoadFrom(DllPath).GetExportedTypes()
                                   .FirstOrDefault(x => x.GetMethod("PrintReceipt", BindingFlags.Public | BindingFlags.Static) != null)
                               ?? throw new InvalidOperationException("GMPSmartDLL.dll içinde PrintReceipt bulunamadı.");
                t = _gmpType;
            }
            // The method is looked up by name on every call; an unknown name throws
            // MissingMethodException.
            var mi = t.GetMethod(method, BindingFlags.Public | BindingFlags.Static) ?? throw new MissingMethodException(t.FullName, method);
            object r;
            // The reflection wrapper is removed, so callers see the DLL's own exception message.
            try { r = mi.Invoke(null, args); }
            catch (TargetInvocationException tie) when (tie.InnerException != null) { throw tie.InnerException; }
            // A null or non-string result becomes an empty object, whose missing "ok" makes
            // callers report failure; invalid JSON throws.
            return JObject.Parse(r as string ?? "{}");
        }

        private static string ErrorOf(JObject r, string fallback)
        {
            // Uses the device's "error" text when present, otherwise the caller's fallback
            // message.
            string e = (string)r?["error"];
            return string.IsNullOrWhiteSpace(e) ? fallback : e.Trim();
        }

        // --- Bağlantı ve kısımlar ---

        public static Task<ConnectResult> TestConnectionAsync(string ip, int port, bool pair)
        {
            // Runs on the thread pool and never throws: a missing DLL, a failed echo and any
            // exception all come back as Ok=false with a detail.
            return Task.Run(() =>
            {
                if (!IsDllPresent())
                    return new ConnectResult { Ok = false, Detail = "GMPSmartDLL.dll bulunamadı: " + GetGmp3Directory() };
                try
                {
                    JObject r = Call("Echo", ip, port, pair);
                    // A missing or non-true "ok" counts as failure.
                    if ((bool?)r["ok"] != true)
                        return new ConnectResult { Ok = false, Detail = ErrorOf(r, "Cihaz echo yanıtı vermedi.") };
                    string serial = (string)r["ecrSerial"] ?? "";
                    return new ConnectResult { Ok = true, EcrSerial = serial, Detail = "Ingenico bağlı (" + ip + ":" + port + ")" + (serial.Length > 0 ? " · ÖKC seri: " + serial : "") };
                }
                catch (Exception ex)
                {
                    return new ConnectResult { Ok = false, Detail = ex.Message };
                }
            });
        }

        /// <summary>Cihazdaki kısımları okuyup KDV → kısım eşlemesini INGENICO_DEPT_MAP'e yazar.</summary>
        public static DeptMapSnapshot FetchAndSaveDepartments(string ip, int port)
        {
            JObject r;
            try { r = Call("GetDepartments", ip, port); }
            catch (Exception ex) { return new DeptMapSnapshot { Detail = "Kısımlar okunamadı: " + ex.Message }; }
            if ((bool?)r["ok"] != true)
                return new DeptMapSnapshot { Detail = "Kısımlar okunamadı: " + ErrorOf(r, "yanıt yok") };
            var map = new JObject();
            // For each VAT rate, the first department listed with a positive index wins; later
            // departments with the same mapped rate are ignored.
            foreach (var d in (r["departments"] as JArray) ?? new JArray())
            {
                int index = (int?)d["index"] ?? 0;
                int vat = HuginIntegrationHelper.MapVatRate((double?)d["vatRate"] ?? 0);
                string key = vat.ToString(CultureInfo.InvariantCulture);
                if (index > 0 && map[key] == null) map[key] = index;
            }
            // Nothing is saved when no department qualifies, so an earlier stored map stays in
            // place.
            if (map.Count == 0)
                return new DeptMapSnapshot { Detail = "Cihaz kısım listesi boş." };
            // The map is stored with its source and a round-trip UTC timestamp, then read back so
            // the returned snapshot matches exactly what was saved.
            var wrap = new JObject { ["source"] = "device", ["savedUtc"] = DateTime.UtcNow.ToString("o"), ["map"] = map };
            new DBOperations().UpdateSetting(PaymentTypeCodes.SettingIngenicoDeptMap, wrap.ToString(Formatting.None));
            return GetDeptMapSnapshot();
        }

        public static DeptMapSnapshot GetDeptMapSnapshot()
        {
            var snap = new DeptMapSnapshot();
            try
            {
                // An unreadable setting leaves the map empty; names that are not integers and
                // values that are not positive are skipped.
                JObject o = JObject.Parse(GetDbSetting(PaymentTypeCodes.SettingIngenicoDeptMap, "{}"));
                foreach (var p in (o["map"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
                    if (int.TryParse(p.Name, out int vat) && (int?)p.Value > 0) snap.VatToDeptIndex[vat] = (int)p.Value;
                snap.Source = (string)o["source"] ?? "";
            }
            catch { }
            // For example, {8→3, 18→1} reads "%8→kısım 3, %18→kısım 1", sorted by VAT rate.
            snap.Detail = snap.VatToDeptIndex.Count == 0 ? "henüz yok"
                : string.Join(", ", snap.VatToDeptIndex.OrderBy(kv => kv.Key).Select(kv => "%" + kv.Key + "→kısım " + kv.Value));
            return snap;
        }

        // --- Satış ---

        /// <summary>
        /// Mali fişi cihaza basar (iş parçacığında çalışır). Kalemler KDV'ye göre kısma eşlenir; sıfır ve
        /// indirim satırları atlanır, fark son kaleme yansıtılır. Ödemeler yoksa tutarın tamamı nakit.
        /// </summary>
        public static SaleResult RunFiscalSale(string ip, int port, List<PAYMENTHISTORY> phl, List<BARCODEDIMENSION> cart, double amount, Action<string> progress)
        {
            // Pending collection fields are taken and cleared atomically at the start of every
            // call, even if the DLL is missing, so they apply to one print only.
            var extra = System.Threading.Interlocked.Exchange(ref _pendingCollectionExtra, null);
            if (!IsDllPresent())
                return new SaleResult { Ok = false, Error = "GMPSmartDLL.dll bulunamadı: " + GetGmp3Directory() };
            var depts = GetDeptMapSnapshot().VatToDeptIndex;
            // All amounts are sent in hundredths, e.g. 12.34 → 1234, and each line is rounded
            // before being summed.
            long total = (long)Math.Round(amount * 100), sum = 0;
            var items = new JArray();
            // A collection document takes no cart lines; its items array stays empty.
            foreach (var line in extra != null ? new List<BARCODEDIMENSION>() : (cart ?? new List<BARCODEDIMENSION>()))
            {
                if (line == null || line.QUANTITY <= 0.0001 || line.SALESPRICE <= 0) continue;
                // Line amount is quantity × price in hundredths, e.g. 2 × 3.25 → 650; lines that
                // round to zero are skipped.
                long k = (long)Math.Round(line.QUANTITY * line.SALESPRICE * 100);
                if (k <= 0) continue;
                int vat = HuginIntegrationHelper.MapVatRate(line.KDV);
                string name = (line.NAME ?? line.BARCODE ?? "URUN").Trim();
                // Names are cut to 32 characters; a VAT rate missing from the map prints under
                // department 1.
                items.Add(new JObject { ["name"] = name.Length > 32 ? name.Substring(0, 32) : name, ["quantity"] = Math.Round(line.QUANTITY, 3),
                    ["amount"] = k, ["vatRate"] = vat, ["deptIndex"] = depts.TryGetValue(vat, out int di) ? di : 1 });
                sum += k;
            }
            // A sale with a positive total but no printable lines gets one "SATIS" line at VAT 0
            // for the full amount.
            if (extra == null && items.Count == 0 && total > 0)
            {
                items.Add(new JObject { ["name"] = "SATIS", ["quantity"] = 1, ["amount"] = total, ["vatRate"] = 0, ["deptIndex"] = depts.TryGetValue(0, out int d0) ? d0 : 1 });
                sum = total;
            }
            // Rounding differences go onto the last line, e.g. total 1000 and sum 998 adds 2; the
            // line never drops below 1.
            if (items.Count > 0 && sum != total)
                items.Last["amount"] = Math.Max(1, (long)items.Last["amount"] + total - sum);
            var pays = new JArray();
            foreach (var p in phl ?? new List<PAYMENTHISTORY>())
            {
                if (p == null || p.VALUE <= 0.0001) continue;
                // Only cash, card and food-card payments are sent; other payment types are
                // dropped.
                string type = p.TYPE == PaymentTypeCodes.Cash ? "CASH" : p.TYPE == PaymentTypeCodes.CreditCard ? "CARD" : p.TYPE == PaymentTypeCodes.FoodCard ? "FOOD" : null;
                if (type != null) pays.Add(new JObject { ["type"] = type, ["amount"] = (long)Math.Round(p.VALUE * 100) });
            }
            // When no payment qualifies, the whole total is sent as cash.
            if (pays.Count == 0) pays.Add(new JObject { ["type"] = "CASH", ["amount"] = total });
            // For a collection, its prepared document fields become the body; otherwise the body
            // is a plain SALE document.
            var body = extra ?? new JObject { ["documentType"] = "SALE" };
            body["items"] = items;
            body["payments"] = pays;
            body["total"] = total;
            try
            {
                progress?.Invoke("Cihaza bağlanılıyor (" + ip + ":" + port + ")…");
                // An echo runs first, so an unreachable device is reported before any print is
                // attempted.
                JObject echo = Call("Echo", ip, port, false);
                if ((bool?)echo["ok"] != true)
                    return new SaleResult { Ok = false, Error = "Cihaza ulaşılamadı: " + ErrorOf(echo, ip + ":" + port) };
                progress?.Invoke("Fiş yazdırılıyor…");
                JObject r = Call("PrintReceipt", ip, port, body.ToString(Formatting.None));
                if ((bool?)r["ok"] != true)
                    return new SaleResult { Ok = false, Error = ErrorOf(r, "Fiş tamamlanmadı.") };
                return new SaleResult { Ok = true, ReceiptNo = (string)r["receiptNo"] ?? "", ZNo = (ushort?)r["zNo"] ?? 0, FisNo = (ushort?)r["fisNo"] ?? 0 };
            }
            catch (Exception ex)
            {
                return new SaleResult { Ok = false, Error = ex.Message };
            }
        }

        /// <summary>
        /// Satışı Ingenico'da tahsil eder (bekleme penceresi fişi basar). Dönüş: fiş no, entegrasyon kapalı /
        /// tutar sıfırsa "SKIP", hatada null (neden <see cref="LastBasketPostError"/>).
        /// </summary>
        public static Task<string> ProcessIngenicoPaymentAsync(List<PAYMENTHISTORY> phl, List<BARCODEDIMENSION> cartList, double totalAmount)
        {
            LastBasketPostError = "";
            // Runs synchronously: the dialog is shown on the calling thread and the finished
            // result is wrapped in a completed task.
            if (!PosIntegrationConfig.IsIngenicoEnabled() || totalAmount <= 0.0001)
                return Task.FromResult("SKIP");
            return Task.FromResult(RunWithDialog(phl, cartList, totalAmount));
        }

        private static string RunWithDialog(List<PAYMENTHISTORY> phl, List<BARCODEDIMENSION> cartList, double amount)
        {
            string ip = GetDbSetting("INGENICO_IP");
            // A port that is missing, unparseable or not positive falls back to 7500.
            if (!int.TryParse(GetDbSetting("INGENICO_PORT"), out int port) || port <= 0) port = 7500;
            if (string.IsNullOrWhiteSpace(ip))
            {
                // Pending collection fields are dropped here so a later sale is not printed as a
                // collection.
                _pendingCollectionExtra = null;
                LastBasketPostError = "Ingenico cihaz IP’si ayarlı değil (Ayarlar → POS → Ingenico).";
                return null;
            }
            using (var dlg = new IngenicoPaymentWaitDialog(ip, port, phl, cartList, amount))
            {
                dlg.ShowDialog();
                // Only the "COMPLETED" outcome counts; without a receipt number the result is
                // built from Z and receipt numbers, e.g. Z 12, fiş 34 → "ING-12-34".
                if (dlg.PollResult == "COMPLETED")
                {
                    Logger.Info("IngenicoSale", "fiş=" + dlg.ReceiptNo + " Z=" + dlg.ZNo + " fisNo=" + dlg.FisNo + " tutar=" + amount.ToString("0.00", CultureInfo.InvariantCulture));
                    return string.IsNullOrEmpty(dlg.ReceiptNo) ? "ING-" + dlg.ZNo + "-" + dlg.FisNo : dlg.ReceiptNo;
                }
                // Any other outcome, including closing the dialog, returns null with the dialog's
                // error detail or a generic message.
                LastBasketPostError = string.IsNullOrWhiteSpace(dlg.ErrorDetail) ? "Ödeme tamamlanmadı." : dlg.ErrorDetail;
                return null;
            }
        }

        /// <summary>Cari tahsilatı cihazda tahsilat belgesi olarak basar. Dönüş: fiş no, "SKIP" veya null.</summary>
        public static Task<string> ProcessIngenicoCariCollectionAsync(string customerName, string taxId, double amount, bool isCreditCard,
            string documentDate, string documentNo)
        {
            LastBasketPostError = "";
            // On SKIP no pending fields are stored, so nothing leaks into the next sale.
            if (!PosIntegrationConfig.IsIngenicoEnabled() || amount < 0.01)
                return Task.FromResult("SKIP");
            // These fields must be stored before RunWithDialog, because RunFiscalSale picks them
            // up from this static field.
            _pendingCollectionExtra = new JObject
            {
                ["documentType"] = "COLLECTION",
                ["customerName"] = customerName ?? "",
                ["customerTaxId"] = taxId ?? "",
                ["documentDate"] = documentDate ?? "",
                ["documentNo"] = documentNo ?? ""
            };
            // The whole amount becomes a single card or cash payment.
            var phl = new List<PAYMENTHISTORY> { new PAYMENTHISTORY { TYPE = isCreditCard ? PaymentTypeCodes.CreditCard : PaymentTypeCodes.Cash, VALUE = amount } };
            return Task.FromResult(RunWithDialog(phl, null, amount));
        }

        /// <summary>Parçalı satıştaki cari tahsilatlarını tek tek tahsilat belgesi olarak basar; hatalı olan atlanır.</summary>
        public static async Task SendPendingCariCollectionsAsIngenicoReceiptsAsync(IWin32Window owner, int accountId, long saleTransactionId,
            List<Tuple<int, double, string>> pendingCollections)
        {
            if (!PosIntegrationConfig.IsIngenicoEnabled() || accountId <= 0 || pendingCollections == null || pendingCollections.Count == 0)
                return;
            string name = "", taxId = "";
            try
            {
                // A failed or empty account lookup leaves name and tax id blank; the collections
                // are still printed.
                var acc = new DBOperations().GetAccounts(accountId, null, -1, null);
                if (acc != null && acc.Count > 0) { name = (acc[0].NAME ?? "").Trim(); taxId = acc[0].VKN ?? ""; }
            }
            catch { }
            // Every collection from one sale shares the sale's transaction id (or "CARI") as
            // document number and today's date as dd-MM-yyyy.
            string docNo = saleTransactionId > 0 ? saleTransactionId.ToString(CultureInfo.InvariantCulture) : "CARI";
            string docDate = DateTime.Now.ToString("dd-MM-yyyy", CultureInfo.InvariantCulture);
            // Collections print one at a time in list order. Item1 == 1 means card and anything
            // else cash. A failure is logged and the loop moves on to the next entry.
            foreach (var p in pendingCollections)
            {
                if (p == null || p.Item2 <= 0.0001) continue;
                string r = await ProcessIngenicoCariCollectionAsync(name, taxId, p.Item2, p.Item1 == 1, docDate, docNo);
                if (string.IsNullOrEmpty(r))
                    Logger.Error("IngenicoCariPending", "tutar=" + p.Item2.ToString(CultureInfo.InvariantCulture) + " err=" + LastBasketPostError);
            }
        }

        // --- LAN kurulum sihirbazı ---

        public static List<EthernetAdapterInfo> ListEthernetAdapters()
        {
            var list = new List<EthernetAdapterInfo>();
            try
            {
                foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // Only Ethernet and Gigabit Ethernet adapters are listed, each with its first
                    // IPv4 address or an empty string; enumeration errors give an empty or partial
                    // list.
                    if (nic.NetworkInterfaceType != NetworkInterfaceType.Ethernet && nic.NetworkInterfaceType != NetworkInterfaceType.GigabitEthernet)
                        continue;
                    var ip = nic.GetIPProperties().UnicastAddresses.FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
                    list.Add(new EthernetAdapterInfo { Name = nic.Name, Description = nic.Description, IpAddress = ip?.Address.ToString() ?? "" });
                }
            }
            catch { }
            return list;
        }

        public static string BuildNetshStaticIpCommand(string nicName, string pcIp, string mask)
        {
            // The adapter name is quoted because it can contain spaces; a blank mask becomes
            // 255.255.255.0.
            return "netsh interface ipv4 set address name=\"" + nicName + "\" static " + pcIp + " " +
                   (string.IsNullOrWhiteSpace(mask) ? "255.255.255.0" : mask);
        }

        /// <summary>PC'ye statik IP verir (yönetici gerekir); başarısızsa komut elle çalıştırılmak üzere döner.</summary>
        public static ApplyIpResult ApplyStaticIp(string nicName, string pcIp, string mask)
        {
            string cmd = BuildNetshStaticIpCommand(nicName, pcIp, mask);
            try
            {
                // The arguments are the command minus its "netsh " prefix, so the command returned
                // for manual use matches what was run.
                var psi = new ProcessStartInfo("netsh", cmd.Substring("netsh ".Length))
                {
                    UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true, RedirectStandardError = true
                };
                using (var p = Process.Start(psi))
                {
                    // Output and error text are read to the end before waiting up to 15 seconds.
                    string output = (p.StandardOutput.ReadToEnd() + " " + p.StandardError.ReadToEnd()).Trim();
                    p.WaitForExit(15000);
                    // Success requires a finished process with exit code 0; otherwise the detail
                    // is netsh's output, or its exit code (-1 if still running).
                    bool ok = p.HasExited && p.ExitCode == 0;
                    return new ApplyIpResult { Ok = ok, Command = cmd, Detail = ok ? "PC IP " + pcIp + " olarak ayarlandı (" + nicName + ")." : (output.Length > 0 ? output : "netsh çıkış kodu " + (p.HasExited ? p.ExitCode : -1)) };
                }
            }
            catch (Exception ex)
            {
                return new ApplyIpResult { Ok = false, Command = cmd, Detail = ex.Message };
            }
        }

        /// <summary>Doğrudan kablo için IP önerisi: kayıtlı cihaz IP'si varsa onun alt ağı, yoksa 192.168.50.x.</summary>
        public static LanSuggestion SuggestDirectCableIps()
        {
            // These defaults apply when no valid device IP or port is saved.
            var s = new LanSuggestion { PcIp = "192.168.50.1", Mask = "255.255.255.0", DeviceIp = "192.168.50.2", Port = 7500 };
            string[] parts = GetDbSetting("INGENICO_IP").Split('.');
            // A saved IP is used only if it has four parts that each fit in a byte; the PC gets
            // the same first three parts with last part 1, or 2 when the device itself ends in 1.
            if (parts.Length == 4 && parts.All(x => byte.TryParse(x, out _)))
            {
                s.DeviceIp = string.Join(".", parts);
                s.PcIp = parts[0] + "." + parts[1] + "." + parts[2] + "." + (parts[3] == "1" ? "2" : "1");
            }
            if (int.TryParse(GetDbSetting("INGENICO_PORT"), out int port) && port > 0) s.Port = port;
            return s;
        }

        /// <summary>GMP3 klasöründeki GMP.XML'e Ethernet arabirimini (IP, port) yazar.</summary>
        public static void EnsureGmpXmlForEthernet(string ip, int port)
        {
            // The file is rewritten only when missing or different, and the IP is XML-escaped.
            string path = Path.Combine(GetGmp3Directory(), "GMP.XML");
            string xml = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<GMP>\r\n  <Interface Type=\"ETHERNET\">\r\n    <IP>" +
                         System.Security.SecurityElement.Escape(ip ?? "") + "</IP>\r\n    <Port>" + port.ToString(CultureInfo.InvariantCulture) +
                         "</Port>\r\n  </Interface>\r\n</GMP>\r\n";
            Directory.CreateDirectory(GetGmp3Directory());
            if (!File.Exists(path) || File.ReadAllText(path) != xml)
                File.WriteAllText(path, xml);
        }

        /// <summary>Açılışta DLL'i yükleyip kayıtlı cihaza sessizce echo atar (ilk satışı hızlandırır).</summary>
        public static void WarmupInBackground()
        {
            // Fire and forget: returns at once and does nothing without the DLL or a saved IP.
            // TestConnectionAsync does not throw, and a failure to log is ignored.
            Task.Run(async () =>
            {
                string ip = GetDbSetting("INGENICO_IP");
                if (!IsDllPresent() || string.IsNullOrWhiteSpace(ip)) return;
                if (!int.TryParse(GetDbSetting("INGENICO_PORT"), out int port) || port <= 0) port = 7500;
                var r = await TestConnectionAsync(ip, port, false).ConfigureAwait(false);
                try { Logger.Info("IngenicoWarmup", (r.Ok ? "OK " : "Hata ") + r.Detail); } catch { }
            });
        }
    }
}
