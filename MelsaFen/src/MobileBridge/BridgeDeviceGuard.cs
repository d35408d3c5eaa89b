/*
 * Keeps a local list of cut-off device IDs in one comma-separated setting and records pairing
 * decisions in an audit trail. MarkRevoked, ClearRevoked and IsRevoked each read the whole list
 * through ReadRevoked, and the first two write the whole list back. Enrich uses IsRevoked to label
 * device rows. BridgeAuditLog sends each pairing line to the application log and appends it to a
 * per-user log file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using MelsaFen.Business;

namespace MelsaFen.MobileBridge
{
    /// <summary>
    /// Bu bilgisayarda koparılan cihazlar: gateway iptali yazamasa bile cihaz burada kesik kalır
    /// (SETTINGS MOBILE_BRIDGE_REVOKED_DEVICES, virgülle ayrılmış cihaz kimlikleri).
    /// </summary>
    internal static class BridgeDeviceGuard
    {
        public const string RevokedKey = "MOBILE_BRIDGE_REVOKED_DEVICES";

        public static void MarkRevoked(string deviceId)
        {
            // IDs are trimmed and compared without case, so " ab " and "AB" count as the same
            // device and no duplicate is written.
            deviceId = (deviceId ?? "").Trim();
            if (deviceId.Length == 0) return;
            var ids = ReadRevoked();
            if (ids.Contains(deviceId, StringComparer.OrdinalIgnoreCase)) return;
            ids.Add(deviceId);
            new DBOperations().UpdateSetting(RevokedKey, string.Join(",", ids));
        }

        public static bool IsRevoked(string deviceId)
        {
            deviceId = (deviceId ?? "").Trim();
            return deviceId.Length > 0 && ReadRevoked().Contains(deviceId, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>Yeniden eşleşen cihaz listeden çıkarılır (yeni onay verildi).</summary>
        public static void ClearRevoked(string deviceId)
        {
            var ids = ReadRevoked();
            // The setting is rewritten only when at least one entry matched; a null or blank id
            // matches nothing, because stored entries are never empty.
            if (ids.RemoveAll(x => string.Equals(x, (deviceId ?? "").Trim(), StringComparison.OrdinalIgnoreCase)) > 0)
                new DBOperations().UpdateSetting(RevokedKey, string.Join(",", ids));
        }

        /// <summary>Liste satırının görünen alanlarını doldurur: tür, yerel saatler ve yerel kesinti durumu.</summary>
        public static void Enrich(PairedDeviceInfo d)
        {
            if (d == null) return;
            if (string.IsNullOrWhiteSpace(d.DeviceModel)) d.DeviceModel = d.DeviceId;
            d.TypeLabel = string.Equals(d.ClientType, "desktop", StringComparison.OrdinalIgnoreCase) ? "Ek PC" : "Mobil";
            d.PairedAtText = FormatLocal(d.PairedAtUtc);
            d.LastSeenText = FormatLocal(d.LastSeenUtc);
            // Reads the revoked setting from the database once for every row that is enriched.
            d.Status = IsRevoked(d.DeviceId) ? "Kesildi (bu PC)" : "Bağlı";
        }

        private static string FormatLocal(string isoUtc)
        {
            DateTime t;
            // The text is taken as UTC, converted to this PC's local time and shown as the current
            // culture's short date and time; missing or unparseable text gives an empty string.
            return DateTime.TryParse(isoUtc, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out t)
                ? t.ToLocalTime().ToString("g") : "";
        }

        private static List<string> ReadRevoked()
        {
            string raw = "";
            // A failed read is treated as an empty list, so IsRevoked then reports false.
            try { raw = new DBOperations().GetSetting(RevokedKey) ?? ""; } catch { }
            // Example: ",a, b,," becomes ["a","b"].
            return raw.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).Where(x => x.Length > 0).ToList();
        }
    }

    /// <summary>Eşleştirme / koparma denetim kaydı: %LocalAppData%\TrendPOS\Logs\bridge-audit.log + uygulama logu.</summary>
    internal static class BridgeAuditLog
    {
        public static void WritePairing(string storeId, string deviceModel, bool approved, string reason)
        {
            // Tab-separated line in local time holding the timestamp, ONAY or RED/KOPAR, the store
            // id, the device model and the reason; null fields become empty.
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + (approved ? "ONAY" : "RED/KOPAR") + "\t" +
                          (storeId ?? "") + "\t" + (deviceModel ?? "") + "\t" + (reason ?? "");
            // Written to the application log first, so the entry survives even when the file write
            // below fails.
            Logger.Info("BridgeAuditLog", line);
            try
            {
                string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TrendPOS", "Logs");
                Directory.CreateDirectory(dir);
                File.AppendAllText(Path.Combine(dir, "bridge-audit.log"), line + Environment.NewLine);
            }
            catch { /* denetim dosyası yazılamazsa uygulama logu yeter */ }
        }
    }
}
