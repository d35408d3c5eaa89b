/*
 * Manages printer definitions and category-to-printer assignments, both saved as JSON strings in
 * RestaurantSettingsStore, and checks printer endpoints against the queues System.Drawing.Printing
 * lists as installed. AddPrinter and UpdatePrinter first resolve the typed endpoint to an
 * installed queue name through ResolveWindowsPrinterName, then call EnsureWindowsPrinterReady,
 * which throws InvalidOperationException before anything is saved if the endpoint is blank, the
 * connection type isn't WindowsPrinter, or no queue matches. Editing methods load the whole list
 * or map, change it and save it back. The category map is stored with string keys and turned into
 * int keys on load; DeletePrinter removes the printer's id from it too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing.Printing;
using Newtonsoft.Json;
using MelsaFen.Business;

namespace MelsaFen.utils.Restaurant
{
    /// <summary>
    /// Sistemde kayıtlı bir fiziksel / ağ yazıcısı.
    /// ConnectionType = "Windows" ise Endpoint, Windows'ta görünen yazıcı adı olmalı.
    /// </summary>
    public class RestPrinter
    {
        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// "Windows" and "Windows Printer" in any case are normalized to this value on add and
        /// update, and only this value passes EnsureWindowsPrinterReady.
        /// </summary>
        public string ConnectionType { get; set; } = "WindowsPrinter";  // şu an yalnız Windows
        /// <summary>
        /// When the typed name resolves, the installed queue's exact spelling is what gets stored
        /// here.
        /// </summary>
        public string Endpoint { get; set; }    // Windows'ta yüklü yazıcı adı (PrinterSettings.PrinterName ile aynı)
        public RestPrinterRole Role { get; set; } = RestPrinterRole.Kitchen;
        /// <summary>80 = standart fiş kâğıdı, 58 = dar YP-58 serisi.</summary>
        public int PaperWidthMm { get; set; } = 80;
        public bool Active { get; set; } = true;
        public int SortOrder { get; set; }
    }

    /// <summary>
    /// Hangi kategorinin hangi yazıcıya gideceği. Bir kategoriye birden fazla yazıcı atanabilir.
    /// </summary>
    public class RestCategoryPrinterMap
    {
        public int CategoryId { get; set; }
        public List<int> PrinterIds { get; set; } = new List<int>();
    }

    public static class RestaurantPrinterHelper
    {
        private const string KeyPrinters = "REST_PRINTERS";
        /// <summary>
        /// Stored as a JSON object whose keys are category ids written as invariant-culture digit
        /// strings.
        /// </summary>
        private const string KeyCatMap   = "REST_CAT_PRINTERS";  // categoryId -> List<printerId>

        // ─────────────────────────────────────────────
        // YAZICI İŞLEMLERİ
        // ─────────────────────────────────────────────

        public static List<RestPrinter> GetPrinters()
        {
            string json = RestaurantSettingsStore.Load(KeyPrinters);
            // Same empty-value, null and parse-failure handling as the other settings loaders:
            // each case yields an empty list.
            if (string.IsNullOrWhiteSpace(json)) return new List<RestPrinter>();
            try
            {
                return JsonConvert.DeserializeObject<List<RestPrinter>>(json)
                       ?? new List<RestPrinter>();
            }
            catch (Exception ex)
            {
                Logger.Error("RestaurantPrinterHelper.GetPrinters", ex.Message);
                return new List<RestPrinter>();
            }
        }

        public static void SavePrinters(List<RestPrinter> printers)
        {
            // Passing null saves an empty list and so clears every printer.
            if (printers == null) printers = new List<RestPrinter>();
            string json = JsonConvert.SerializeObject(printers, Formatting.None);
            RestaurantSettingsStore.Save(KeyPrinters, json);
        }

        public static RestPrinter AddPrinter(string name, string connectionType, string endpoint, RestPrinterRole role, int paperWidthMm = 80)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentException("Yazıcı adı boş olamaz.");

            connectionType = NormalizeConnectionType(connectionType);
            // A null endpoint becomes an empty string, which EnsureWindowsPrinterReady rejects.
            endpoint = (endpoint ?? "").Trim();

            // Windows'ta gerçek kuyruk adı (büyük/küçük harf, (Kopya 1) vb.) ile eşleştir
            string resolved = ResolveWindowsPrinterName(endpoint);
            // On a match, the installed spelling replaces the typed text, e.g. "kitchen" becomes
            // the queue's exact name; otherwise the typed text is kept and the check below
            // resolves it again, finds nothing and throws.
            if (!string.IsNullOrWhiteSpace(resolved))
                endpoint = resolved;

            // Validation runs before ids are computed or anything is added, so a rejected printer
            // leaves the stored list untouched.
            EnsureWindowsPrinterReady(connectionType, endpoint);

            var list = GetPrinters();
            // Ids are the current maximum plus one, e.g. existing ids 1, 4 give 5.
            int newId = list.Count == 0 ? 1 : list.Max(x => x.Id) + 1;
            int order = list.Count == 0 ? 1 : list.Max(x => x.SortOrder) + 1;

            // NormalizeMm turns every width other than 58 into 80.
            var p = new RestPrinter
            {
                Id             = newId,
                Name           = name.Trim(),
                ConnectionType = connectionType,
                Endpoint       = endpoint,
                Role           = role,
                PaperWidthMm   = RestTicketLayout.NormalizeMm(paperWidthMm),
                Active         = true,
                SortOrder      = order
            };
            list.Add(p);
            SavePrinters(list);
            return p;
        }

        public static void UpdatePrinter(int id, string newName, string newConnectionType,
                                         string newEndpoint, RestPrinterRole newRole, int paperWidthMm = 80)
        {
            var list = GetPrinters();
            var p = list.FirstOrDefault(x => x.Id == id);
            if (p == null) return;

            if (!string.IsNullOrWhiteSpace(newName)) p.Name = newName.Trim();

            // A blank new connection type keeps the stored type, which is still normalized.
            string conn = NormalizeConnectionType(string.IsNullOrWhiteSpace(newConnectionType)
                ? p.ConnectionType : newConnectionType);

            // Unlike the name and type, a blank endpoint is not replaced by the stored one, so it
            // makes the check below throw; callers must always pass the endpoint.
            string endpoint = (newEndpoint ?? "").Trim();
            string resolved = ResolveWindowsPrinterName(endpoint);
            if (!string.IsNullOrWhiteSpace(resolved))
                endpoint = resolved;

            // This runs before any field but the name is changed in memory, and a throw skips the
            // save, so nothing is stored.
            EnsureWindowsPrinterReady(conn, endpoint);

            p.ConnectionType = conn;
            p.Endpoint = endpoint;
            // Active and SortOrder are left as they are.
            p.Role = newRole;
            p.PaperWidthMm = RestTicketLayout.NormalizeMm(paperWidthMm);
            SavePrinters(list);
        }

        // ─────────────────────────────────────────────
        // WINDOWS YAZICI DOĞRULAMA
        // ─────────────────────────────────────────────

        public static void EnsureWindowsPrinterReady(RestPrinter printer)
        {
            if (printer == null)
                throw new InvalidOperationException("Yazıcı tanımı bulunamadı.");
            EnsureWindowsPrinterReady(printer.ConnectionType, printer.Endpoint);
        }

        public static void EnsureWindowsPrinterReady(string connectionType, string endpoint)
        {
            // Inputs are normalized again here, so raw user values can be passed straight in.
            string ct = NormalizeConnectionType(connectionType);
            string ep = (endpoint ?? "").Trim();

            if (string.IsNullOrWhiteSpace(ep))
                throw new InvalidOperationException(
                    "Yazıcı adı (endpoint) boş. Windows'taki yazıcı adını tam olarak girin.");

            // The blank endpoint check comes first; after it, any type other than WindowsPrinter
            // (ignoring case) fails even when the name would resolve.
            if (!string.Equals(ct, "WindowsPrinter", StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException(
                    "Şu an yalnız Windows yazıcı destekleniyor.\n" +
                    "Bağlantı türünü «WindowsPrinter» yapın.\n" +
                    "(NetworkRaw / Serial henüz desteklenmiyor.)");

            // The first catch passes the not-found InvalidOperationException through unchanged, so
            // only other exceptions get wrapped with the endpoint in the message.
            try
            {
                string resolved = ResolveWindowsPrinterName(ep);
                if (string.IsNullOrWhiteSpace(resolved))
                    throw new InvalidOperationException(
                        "Windows'ta bu yazıcı bulunamadı:\n«" + ep + "»\n\n" +
                        "Yüklü yazıcılar:\n" + FormatInstalledPrintersHint());
            }
            catch (InvalidOperationException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(
                    "Yazıcı doğrulanamadı («" + ep + "»):\n" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Windows'ta kurulu tüm yazıcıların tam adları (PrinterSettings.InstalledPrinters).
        /// </summary>
        public static List<string> GetInstalledPrinterNames()
        {
            var list = new List<string>();
            try
            {
                // Names are trimmed and blanks skipped; if enumeration throws, whatever was
                // gathered so far, possibly nothing, is returned.
                foreach (string p in PrinterSettings.InstalledPrinters)
                {
                    if (!string.IsNullOrWhiteSpace(p))
                        list.Add(p.Trim());
                }
            }
            catch
            {
                // yoksay — boş liste
            }
            return list;
        }

        /// <summary>
        /// Kullanıcının yazdığı adı Windows'taki gerçek kuyruk adına eşleştirir.
        /// Tam eşleşme → büyük/küçük harf duyarsız → içeren/ters içeren.
        /// Bulunamazsa null döner.
        /// </summary>
        public static string ResolveWindowsPrinterName(string requested)
        {
            // Null means no match; it is returned for blank input and when no installed printers
            // are listed.
            if (string.IsNullOrWhiteSpace(requested)) return null;
            requested = requested.Trim();

            var installed = GetInstalledPrinterNames();
            if (installed.Count == 0) return null;

            // 1) Tam (case-sensitive)
            string exact = installed.FirstOrDefault(p => p == requested);
            // A case-sensitive exact match wins before any looser rule is tried.
            if (!String.IsNullOrEmpty(exact)) return exact;

            // 2) Case-insensitive
            exact = installed.FirstOrDefault(p =>
                string.Equals(p, requested, StringComparison.OrdinalIgnoreCase));
            if (!String.IsNullOrEmpty(exact)) return exact;

            // 3) İçeren / ters içeren; "(copy" içeren kuyruklar sona alınır
            var candidates = installed.Where(p =>
                p.StartsWith(requested, StringComparison.OrdinalIgnoreCase) ||
                requested.StartsWith(p, StringComparison.OrdinalIgnoreCase) ||
                p.IndexOf(requested, StringComparison.OrdinalIgnoreCase) >= 0)
                .OrderBy(p => p.IndexOf("(copy", StringComparison.OrdinalIgnoreCase) >= 0 ? 1 : 0)
                .ThenBy(p => Math.Abs(p.Length - requested.Length))
                .ThenBy(p => p, StringComparer.OrdinalIgnoreCase)
                .ToList();

            // Candidates are installed names that start with the request, that the request starts
            // with, or that contain it; names without "(copy" sort first, then by smallest length
            // difference, then alphabetically ignoring case. With request "Kitchen", "Kitchen
            // Printer" beats "Kitchen (Copy 1)"; with request "Bar", "Bar 2" (difference 2) beats
            // "Bar Printer" (difference 8).
            if (candidates.Count > 0) return candidates[0];

            return null;
        }

        /// <summary>
        /// Yazdırmada kullanılacak tam yazıcı adı — endpoint'i Windows'taki gerçek kuyruk adına çözer.
        /// Bulunamazsa orijinal endpoint döner.
        /// </summary>
        public static string GetPrintQueueName(string endpoint)
        {
            string req = (endpoint ?? "").Trim();
            // A blank endpoint comes back as the trimmed empty string, with no lookup.
            if (string.IsNullOrWhiteSpace(req)) return req;
            // An unresolved endpoint is returned trimmed, so printing still targets the stored
            // name.
            return ResolveWindowsPrinterName(req) ?? req;
        }

        public static string NormalizeConnectionType(string connectionType)
        {
            string ct = (connectionType ?? "").Trim();
            // A null or blank type defaults to WindowsPrinter.
            if (string.IsNullOrEmpty(ct)) return "WindowsPrinter";
            if (ct.Equals("Windows", StringComparison.OrdinalIgnoreCase) ||
                ct.Equals("Windows Printer", StringComparison.OrdinalIgnoreCase))
                return "WindowsPrinter";
            // Other values come back trimmed but otherwise unchanged, e.g. "NetworkRaw", which
            // EnsureWindowsPrinterReady then rejects.
            return ct;
        }

        public static string FormatInstalledPrintersHint()
        {
            try
            {
                var names = new List<string>();
                foreach (string p in PrinterSettings.InstalledPrinters)
                {
                    if (!string.IsNullOrWhiteSpace(p)) names.Add(p.Trim());
                }
                if (names.Count == 0)
                    return "(Windows'ta yüklü yazıcı yok)";
                // The list is capped at 12 names: with 15 installed, the first 12 are shown, then
                // "… (+3 daha)".
                if (names.Count > 12)
                    return string.Join("\n", names.Take(12)) + "\n… (+" + (names.Count - 12) + " daha)";
                return string.Join("\n", names);
            }
            catch
            {
                // A failed enumeration yields placeholder text instead of an exception, since the
                // result is placed inside another error message.
                return "(yazıcı listesi okunamadı)";
            }
        }

        public static string SuggestDefaultWindowsPrinter()
        {
            try
            {
                // A new PrinterSettings starts out with the system default printer, so its name is
                // the first choice.
                string def = new PrinterSettings().PrinterName;
                if (!string.IsNullOrWhiteSpace(def))
                    return def.Trim();
            }
            catch { }
            // Falls back to the first non-blank installed name; an empty string means neither
            // source gave a name, and failures in either step are swallowed.
            try
            {
                foreach (string p in PrinterSettings.InstalledPrinters)
                {
                    if (!string.IsNullOrWhiteSpace(p))
                        return p.Trim();
                }
            }
            catch { }
            return "";
        }

        public static void DeletePrinter(int id)
        {
            var list = GetPrinters();
            list.RemoveAll(x => x.Id == id);
            SavePrinters(list);

            // Eşlemelerden de düş
            var map = GetCategoryMap();
            // Keys are copied first because entries are removed while looping; categories left
            // with no printers are dropped.
            foreach (int key in map.Keys.ToList())
            {
                map[key].RemoveAll(pid => pid == id);
                if (map[key].Count == 0)
                    map.Remove(key);
            }
            // The printer list is saved before the map is cleaned, as two separate writes.
            SaveCategoryMap(map);
        }

        // ─────────────────────────────────────────────
        // KATEGORİ <-> YAZICI EŞLEMESİ
        // ─────────────────────────────────────────────

        public static Dictionary<int, List<int>> GetCategoryMap()
        {
            string json = RestaurantSettingsStore.Load(KeyCatMap);
            if (string.IsNullOrWhiteSpace(json)) return new Dictionary<int, List<int>>();
            try
            {
                // int anahtarlı dictionary JSON'da key string olur, tersine çevirmek için
                // önce string key'li deserialize edip sonra parse ediyoruz.
                var temp = JsonConvert.DeserializeObject<Dictionary<string, List<int>>>(json);
                if (temp == null) return new Dictionary<int, List<int>>();

                var result = new Dictionary<int, List<int>>();
                foreach (var kv in temp)
                {
                    // Keys that don't parse as an int are dropped, and a null printer list becomes
                    // an empty one.
                    if (int.TryParse(kv.Key, out int catId))
                        result[catId] = kv.Value ?? new List<int>();
                }
                return result;
            }
            catch (Exception ex)
            {
                Logger.Error("RestaurantPrinterHelper.GetCategoryMap", ex.Message);
                return new Dictionary<int, List<int>>();
            }
        }

        public static void SaveCategoryMap(Dictionary<int, List<int>> map)
        {
            if (map == null) map = new Dictionary<int, List<int>>();
            // Keys are written with InvariantCulture so they are plain digit strings such as "12"
            // that int.TryParse reads back on load; null lists are saved as empty arrays.
            var stringKeyed = map.ToDictionary(k => k.Key.ToString(System.Globalization.CultureInfo.InvariantCulture),
                                               v => v.Value ?? new List<int>());
            string json = JsonConvert.SerializeObject(stringKeyed, Formatting.None);
            RestaurantSettingsStore.Save(KeyCatMap, json);
        }

        public static List<int> GetPrintersForCategory(int categoryId)
        {
            var map = GetCategoryMap();
            if (!map.TryGetValue(categoryId, out var list)) return new List<int>();
            // The caller gets its own copy of the id list.
            return new List<int>(list);
        }

        public static void SetPrintersForCategory(int categoryId, List<int> printerIds)
        {
            var map = GetCategoryMap();
            // A null or empty list removes the category's entry; otherwise duplicates are dropped
            // in first-seen order, without checking that the printers exist.
            if (printerIds == null || printerIds.Count == 0)
                map.Remove(categoryId);
            else
                map[categoryId] = printerIds.Distinct().ToList();
            SaveCategoryMap(map);
        }

        /// <summary>
        /// Verilen kategori için yazıcı nesnelerini döner. Aktif olanlar.
        /// </summary>
        public static List<RestPrinter> GetPrinterObjectsForCategory(int categoryId)
        {
            var ids = GetPrintersForCategory(categoryId);
            if (ids.Count == 0) return new List<RestPrinter>();
            var all = GetPrinters();
            // Inactive printers and ids with no matching printer are left out; order follows the
            // stored printer list, not the map.
            return all.Where(p => ids.Contains(p.Id) && p.Active).ToList();
        }

        public static List<RestPrinter> GetPrintersByRole(RestPrinterRole role)
        {
            var all = GetPrinters();
            // Null entries in the stored list are skipped as well as inactive printers.
            return all.Where(p => p != null && p.Active && p.Role == role).ToList();
        }
    }
}
