/*
 * Loads a hub assembly from a folder beside the executable, uses reflection to call it by method
 * name, and drives a cash register over a USB cable through it, with every hub call going through
 * one lock. TryEnsureHubReady connects once per company name, refreshes device info and starts a
 * background thread that polls the hub's event queue every 300 ms. SendBasket and the refund path
 * run TryEnsureHubReady first. Polled events become per-basket sale results, a last receipt
 * number, a sales-screen-closed flag and device connection changes, which callers read through the
 * Try, Take and Peek methods; the Take and TryConsume methods clear what they return. Fiscal info
 * is fetched on demand and cached for the receipt-limit helpers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MelsaFen.Data.utils;

namespace MelsaFen.utils
{
    /// <summary>
    /// Token/Beko ÖKC'ye USB kablo ile bağlanan Integration Hub sarmalayıcısı. Exe yanındaki
    /// TokenHub\IntegrationHub.dll çalışma anında yüklenir ve adıyla çağrılır:
    /// Connect(firma) → 1, SendBasket(json) → 1, GetLastError(), GetFiscalInfo() → JSON,
    /// GetDeviceInfo() → JSON {connected, terminalId, fiscalId, usbPort, deviceName},
    /// ReadEvent() → sıradaki olay JSON'u {event: SALE_COMPLETED | SALE_CANCELLED | SALES_SCREEN_CLOSED |
    /// DEVICE_CONNECTED | DEVICE_DISCONNECTED, basketID, receiptNo} ya da null.
    /// </summary>
    public static class TokenWiredHubHelper
    {
        /// <summary>
        /// One lock shared by every hub call in Call and by the listener start-up, so the assembly
        /// is loaded once and hub methods never run concurrently from this class.
        /// </summary>
        private static readonly object Gate = new object();
        /// <summary>
        /// Sale results ("COMPLETED" or "CANCELLED") keyed by basket id, written by PumpEvents and
        /// removed by SendBasket and TryConsumeWireSaleSignal; keys compare case-insensitively.
        /// </summary>
        private static readonly ConcurrentDictionary<string, string> _saleSignals =
            new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Found on the first Call; PumpEvents reads null here as "hub not loaded yet" and skips
        /// polling.
        /// </summary>
        private static Type _hubType;
        /// <summary>
        /// Company name of the last successful Connect; it stays unchanged after a failed Connect,
        /// so the next call retries.
        /// </summary>
        private static string _readyCompany;
        /// <summary>
        /// Used to post connection-change events; while null, handlers run on the thread that
        /// raises them.
        /// </summary>
        private static SynchronizationContext _uiSync;
        private static Thread _eventThread;
        /// <summary>
        /// Receipt number of the latest completed sale, 0 when none is waiting; touched only
        /// through Interlocked, so the listener thread and callers do not race.
        /// </summary>
        private static long _lastCompletedReceiptNo;
        private static string _lastSuccessfulWireBasketJson;
        private static string _lastFiscalJson;
        private static string _deviceLabel;
        /// <summary>
        /// Set by a SALES_SCREEN_CLOSED event on the listener thread and cleared by each SendBasket
        /// or by TakeSalesScreenClosedHint; volatile so other threads see the change.
        /// </summary>
        private static volatile bool _salesScreenClosedHint;

        public static event EventHandler<TokenDeviceConnectionEventArgs> DeviceConnectionChanged;

        public static string LastError { get; private set; }
        public static bool IsDeviceConnectedFlag { get; private set; }
        public static string LastConnectedTerminalId { get; private set; }
        public static string LastUsbPortInfo { get; private set; }
        public static string LastFiscalId { get; private set; }

        public static string GetTokenHubDirectory()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TokenHub");
        }

        private static string DllPath => Path.Combine(GetTokenHubDirectory(), "IntegrationHub.dll");

        public static bool IsDllPresent()
        {
            // Any exception from the file check counts as the file being absent.
            try { return File.Exists(DllPath); }
            catch { return false; }
        }

        public static string GetIntegrationHubFileVersion()
        {
            // "(yok)" when the file is missing and "?" when the version resource is absent or
            // unreadable.
            if (!IsDllPresent()) return "(yok)";
            try { return FileVersionInfo.GetVersionInfo(DllPath).FileVersion ?? "?"; }
            catch { return "?"; }
        }

        /// <summary>DLL'deki adı verilen public static metodu çağırır (DLL ilk çağrıda yüklenir).</summary>
        private static object Call(string method, params object[] args)
        {
            // The lock covers loading, lookup and the invocation itself, so a slow hub call holds
            // up every other hub call, event polling included.
            lock (Gate)
            {
                if (_hubType == null)
                {
                    // If this load throws, _hubType stays null and the next call tries the load
                    // again.
                    var asm = Assembly.LoadFrom(DllPath);
                    // The hub class is taken to be the first exported type with a public static
                    // SendBasket, and all later method names are resolved on that type.
                    _hubType = asm.GetExportedTypes().FirstOrDefault(t => t.GetMethod("SendBasket", BindingFlags.Public | BindingFlags.Static) != null)
                               ?? throw new InvalidOperationException("IntegrationHub.dll içinde SendBasket bulunamadı.");
                }
                var mi = _hubType.GetMethod(method, BindingFlags.Public | BindingFlags.Static)
                         ?? throw new MissingMethodException(_hubType.FullName, method);
                // Unwraps reflection's wrapper so callers catch the hub's own exception and its
                // message lands in LastError.
                try { return mi.Invoke(null, args); }
                catch (TargetInvocationException tie) when (tie.InnerException != null) { throw tie.InnerException; }
            }
        }

        private static string HubLastError()
        {
            // Serves only to fill LastError, so a failed lookup yields null and callers fall back
            // to their own text.
            try { return Call("GetLastError") as string; }
            catch { return null; }
        }

        /// <summary>Hub'ı bu firma adıyla bir kez bağlar; olay dinleyicisini de başlatır.</summary>
        public static bool TryEnsureHubReady(string company)
        {
            // Reset on every call: after true it is null, and after false it holds the latest
            // reason.
            LastError = null;
            if (!IsDllPresent())
            {
                LastError = "TokenHub\\IntegrationHub.dll bulunamadı.";
                return false;
            }
            // A blank name becomes a fixed default, so repeated blank calls count as the same
            // company and do not reconnect.
            if (string.IsNullOrWhiteSpace(company)) company = "TrendPOS";
            try
            {
                if (_readyCompany != company)
                {
                    // The hub signals success with 1. A non-numeric reply throws in Convert and is
                    // caught below; in both failure cases _readyCompany is left unchanged.
                    if (Convert.ToInt32(Call("Connect", company), CultureInfo.InvariantCulture) != 1)
                    {
                        LastError = HubLastError() ?? "USB Integration Hub başlatılamadı.";
                        return false;
                    }
                    _readyCompany = company;
                }
                // Runs on every successful call, so the connection flags are current before a
                // basket is sent.
                RefreshDeviceInfo();
                EnsureCallbacks();
                return true;
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                return false;
            }
        }

        /// <summary>Sepeti kabloyla ÖKC'ye gönderir; 1 = kabul edildi.</summary>
        public static int SendBasket(string company, string basketJson, string basketId)
        {
            // Returns 0 without calling the hub when the assembly is missing or Connect fails,
            // with LastError set. Exceptions from the SendBasket call itself propagate to the
            // caller.
            if (!TryEnsureHubReady(company)) return 0;
            _salesScreenClosedHint = false;
            string _;
            // Drops any earlier result stored for this basket id, so a leftover COMPLETED or
            // CANCELLED is not read as the outcome of this send.
            _saleSignals.TryRemove(StripHub(basketId), out _);
            int r = Convert.ToInt32(Call("SendBasket", basketJson), CultureInfo.InvariantCulture);
            if (r == 1)
            {
                // Only accepted baskets are kept; a later full-receipt refund can rebuild its
                // basket from this text.
                _lastSuccessfulWireBasketJson = basketJson;
                return 1;
            }
            LastError = HubLastError() ?? "Sepet cihaza gönderilemedi.";
            // Drains queued events right after a rejection, so sale or device events the hub
            // raised are applied before the caller reacts.
            PumpEvents();
            return r;
        }

        /// <summary>
        /// İade sepeti: tam iptalde satışın kayıtlı kablolu sepeti yeniden kurulur, kısmi iadede iade
        /// kalemlerinden yeni sepet oluşur. Dönüş: gönderildiyse true ve "HUB-…" iade sepet no.
        /// </summary>
        public static bool TrySendRefundBasket(string originalBasketId, string wireBasketJson, List<BARCODEDIMENSION> returnItems,
            List<PAYMENTHISTORY> phl, double refundAmount, bool isFullReceiptVoid, out string refundBasketId)
        {
            refundBasketId = null;
            JObject body = null;
            // A full void reuses the sale's stored wire basket; blank or unparsable text falls
            // back to a basket built from the return items.
            if (isFullReceiptVoid && !string.IsNullOrWhiteSpace(wireBasketJson))
            {
                try { body = JObject.Parse(wireBasketJson); } catch { body = null; }
            }
            if (body == null)
                body = TokenIntegrationHelper.BuildBasketPayload(returnItems, phl, refundAmount, isReturn: true);
            // The refund always gets a fresh id, which overwrites any basketID copied from the
            // original basket.
            string id = Guid.NewGuid().ToString();
            body["basketID"] = id;
            body["isRefund"] = true;
            body["relatedBasketID"] = StripHub(originalBasketId);
            try
            {
                // Passing _readyCompany avoids a reconnect; if no Connect has succeeded yet, the
                // null name becomes the default in TryEnsureHubReady.
                if (SendBasket(_readyCompany, body.ToString(Formatting.None), id) != 1)
                    return false;
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                return false;
            }
            // The prefix matches what StripHub removes, so this id can be handed back to the
            // signal methods.
            refundBasketId = "HUB-" + id;
            return true;
        }

        /// <summary>Cari tahsilat (9002) kablolu sepet gövdesi; tutarlar kuruş.</summary>
        public static JObject BuildWireCariCollectionJson(string customerName, string taxId, double amount, bool isCreditCard,
            string documentDate, string documentNo)
        {
            // Rounds instead of truncating: 19.99 × 100 is slightly below 1999 as a double,
            // Math.Round gives 1999 where a cast would give 1998.
            long kurus = (long)Math.Round(amount * 100);
            return new JObject
            {
                ["basketID"] = Guid.NewGuid().ToString(),
                ["documentType"] = 9002,
                ["customerName"] = customerName ?? "",
                ["customerTaxId"] = taxId ?? "",
                ["documentDate"] = documentDate ?? "",
                ["documentNo"] = documentNo ?? "",
                ["items"] = new JArray(),
                ["paymentItems"] = new JArray(new JObject
                {
                    ["type"] = isCreditCard ? PaymentTypeCodes.TokenPayCreditCard : PaymentTypeCodes.TokenPayCash,
                    ["amount"] = kurus
                }),
                ["grossTotal"] = kurus
            };
        }

        private static string StripHub(string id)
        {
            if (string.IsNullOrEmpty(id)) return "";
            // Drops the first four characters when TokenIntegrationHelper recognises a hub id,
            // matching the "HUB-" prefix added above; other ids pass through unchanged.
            return TokenIntegrationHelper.IsHubWireBasketId(id) ? id.Substring(4) : id;
        }

        // --- Olaylar ---

        public static void CaptureUiSynchronizationContext()
        {
            // Keeps the earlier context when the calling thread has none, so one call from the UI
            // thread is enough.
            _uiSync = SynchronizationContext.Current ?? _uiSync;
        }

        /// <summary>Hub olaylarını (satış sonucu, bağlantı) arka planda okuyan dinleyiciyi başlatır.</summary>
        public static void EnsureCallbacks()
        {
            lock (Gate)
            {
                // Starts the listener at most once per process; the loop never ends, and as a
                // background thread it does not keep the process alive.
                if (_eventThread != null) return;
                _eventThread = new Thread(() =>
                {
                    while (true)
                    {
                        // Callers also pump directly (SendBasket, TryConsumeWireSaleSignal,
                        // WaitUntilDeviceConnected); Call's lock keeps their hub reads from
                        // overlapping.
                        PumpEvents();
                        Thread.Sleep(300);
                    }
                }) { IsBackground = true, Name = "TokenHubEvents" };
                _eventThread.Start();
            }
        }

        private static void PumpEvents()
        {
            // Reads at most 50 events per pump so each call returns even while the hub keeps
            // producing events; the rest wait for the next pump.
            for (int i = 0; i < 50; i++)
            {
                string json;
                // Does not poll before the assembly is loaded; a throwing ReadEvent ends this pump
                // silently.
                try { json = _hubType == null ? null : Call("ReadEvent") as string; }
                catch { return; }
                // A null or blank reply means the hub's queue is empty.
                if (string.IsNullOrWhiteSpace(json)) return;
                JObject ev;
                // A malformed event is skipped and reading goes on with the next one.
                try { ev = JObject.Parse(json); } catch { continue; }
                string kind = ((string)ev["event"] ?? "").ToUpperInvariant();
                // Accepts either key spelling; an event with no id is stored under "".
                string basketId = (string)ev["basketID"] ?? (string)ev["basketId"] ?? "";
                if (kind == "SALE_COMPLETED")
                {
                    // A missing or zero receipt number leaves the stored number intact, so an
                    // unread earlier number is not lost.
                    long rn = (long?)ev["receiptNo"] ?? 0;
                    if (rn > 0) Interlocked.Exchange(ref _lastCompletedReceiptNo, rn);
                    // A later event for the same basket overwrites the earlier result; it stays
                    // until consumed or until that basket is sent again.
                    _saleSignals[basketId] = "COMPLETED";
                }
                else if (kind == "SALE_CANCELLED")
                    _saleSignals[basketId] = "CANCELLED";
                else if (kind == "SALES_SCREEN_CLOSED")
                    _salesScreenClosedHint = true;
                else if (kind == "DEVICE_CONNECTED" || kind == "DEVICE_DISCONNECTED")
                    RefreshDeviceInfo();
            }
        }

        /// <summary>GetDeviceInfo'yu okuyup bağlantı değiştiyse <see cref="DeviceConnectionChanged"/> yayınlar.</summary>
        private static void RefreshDeviceInfo()
        {
            JObject d;
            // A failed or unparsable reply leaves all flags untouched; a null reply is read as
            // "{}", which counts as disconnected.
            try { d = JObject.Parse(Call("GetDeviceInfo") as string ?? "{}"); }
            catch { return; }
            bool was = IsDeviceConnectedFlag;
            // A missing "connected" means false, while absent text fields keep their old values,
            // so the last terminal and port survive a disconnect.
            IsDeviceConnectedFlag = (bool?)d["connected"] ?? false;
            LastConnectedTerminalId = (string)d["terminalId"] ?? LastConnectedTerminalId;
            LastFiscalId = (string)d["fiscalId"] ?? LastFiscalId;
            LastUsbPortInfo = (string)d["usbPort"] ?? LastUsbPortInfo;
            _deviceLabel = (string)d["deviceName"] ?? _deviceLabel;
            // Publishes only when the flag actually changes, so repeated refreshes do not repeat
            // the event.
            if (was != IsDeviceConnectedFlag)
                PublishCurrentDeviceConnectionState();
        }

        public static void PublishCurrentDeviceConnectionState()
        {
            var handler = DeviceConnectionChanged;
            if (handler == null) return;
            var args = new TokenDeviceConnectionEventArgs(IsDeviceConnectedFlag, LastConnectedTerminalId, LastUsbPortInfo, _deviceLabel)
            {
                FiscalId = LastFiscalId
            };
            var sync = _uiSync;
            // With a captured context the handler runs later on that thread; otherwise it runs
            // synchronously on the caller, possibly the listener thread. The sender is always
            // null.
            if (sync != null) sync.Post(_ => handler(null, args), null);
            else handler(null, args);
        }

        public static string TryGetActiveDeviceLabel() { return _deviceLabel ?? ""; }

        public static bool WaitUntilDeviceConnected(int timeoutMs)
        {
            // Checks at least once even with a zero timeout, and sleeps 250 ms between checks, so
            // success can be seen up to that long after the device connects.
            var sw = Stopwatch.StartNew();
            while (true)
            {
                PumpEvents();
                // Reads device info directly as well, so a connection is noticed even when no
                // DEVICE_CONNECTED event is queued.
                RefreshDeviceInfo();
                if (IsDeviceConnectedFlag) return true;
                if (sw.ElapsedMilliseconds >= timeoutMs) return false;
                Thread.Sleep(250);
            }
        }

        /// <summary>Satış sonucu: "COMPLETED", "CANCELLED" ya da henüz sinyal yoksa null (okununca silinir).</summary>
        public static string TryConsumeWireSaleSignal(string basketId)
        {
            PumpEvents();
            string sig;
            // TryRemove makes each result readable once; a second call for the same basket returns
            // null.
            return _saleSignals.TryRemove(StripHub(basketId), out sig) ? sig : null;
        }

        /// <summary>
        /// Swaps in 0 so each receipt number is handed out once; 0 means no completed sale since
        /// the last take.
        /// </summary>
        public static long TakeLastCompletedReceiptNo() { return Interlocked.Exchange(ref _lastCompletedReceiptNo, 0L); }

        public static string PeekLastSuccessfulWireBasketJson() { return _lastSuccessfulWireBasketJson ?? ""; }

        public static bool PeekSalesScreenClosedHint() { return _salesScreenClosedHint; }

        public static bool TakeSalesScreenClosedHint()
        {
            // Returns the flag and clears it; PeekSalesScreenClosedHint leaves it set.
            bool v = _salesScreenClosedHint;
            _salesScreenClosedHint = false;
            return v;
        }

        // --- Mali bilgi ---

        public static string GetFiscalInfoJson()
        {
            try
            {
                // The reply is cached even when it is null, replacing the previous one.
                _lastFiscalJson = Call("GetFiscalInfo") as string;
                return _lastFiscalJson;
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                return null;
            }
        }

        public static string DescribeReceiptLimitInLastFiscalJson()
        {
            // Returns a readable line in every case instead of throwing; a JSON null limit is
            // shown as the word null.
            if (string.IsNullOrWhiteSpace(_lastFiscalJson)) return "Son getFiscalInfo yanıtı yok.";
            try
            {
                var tok = JObject.Parse(_lastFiscalJson)["receiptLimit"];
                if (tok == null) return "getFiscalInfo yanıtında receiptLimit alanı yok.";
                return "getFiscalInfo receiptLimit = " + (tok.Type == JTokenType.Null ? "null" : tok.ToString(Formatting.None));
            }
            catch { return "getFiscalInfo yanıtı okunamadı."; }
        }

        /// <summary>Fiş limitini cihazdan okuyup kaydeder (kısımlarla birlikte); en fazla tries deneme.</summary>
        public static bool TryEnsureReceiptLimitFromDevice(int tries, int delayMs)
        {
            // Makes at least one attempt even when tries is 0 or negative.
            for (int i = 0; i < Math.Max(1, tries); i++)
            {
                string json = GetFiscalInfoJson();
                if (!string.IsNullOrWhiteSpace(json))
                {
                    // Each reply is applied to TokenIntegrationHelper's cache with the current
                    // terminal id and a "usb" tag; success means that cache now holds a limit.
                    TokenIntegrationHelper.ApplyFiscalJson(json, LastConnectedTerminalId, "usb");
                    if (TokenIntegrationHelper.GetCachedReceiptLimitTl().HasValue) return true;
                }
                // Also sleeps after the last failed attempt: tries 3 with delayMs 500 means up to
                // three fetches and 1500 ms of sleep before returning false.
                Thread.Sleep(delayMs);
            }
            return false;
        }
    }
}
