/*
 * Stores restaurant modifier groups, their options and the barcode-to-group assignments as two
 * JSON strings in RestaurantSettingsStore, one under each key constant. Each editing method runs
 * the same cycle: load and deserialize the whole list or map, change it in memory, then serialize
 * and save all of it back, so nothing is held between calls. Options live inside their group's
 * Options list, so option edits rewrite the groups string. DeleteGroup also strips the group's id
 * from the product map, and GetGroupsForProduct joins the map with the group list to return one
 * barcode's active groups in SortOrder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using MelsaFen.Business;

namespace MelsaFen.utils.Restaurant
{
    /// <summary>
    /// Bir modifier grubu. Örn: "Et Derecesi".
    /// MinSelect = 0 ise opsiyonel, MinSelect >= 1 ise zorunlu.
    /// MaxSelect = 1 ise radio (tek seçim), >1 ise checkbox (çok seçim).
    /// </summary>
    public class RestModifierGroup
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int MinSelect { get; set; }
        /// <summary>
        /// The default of 1 also applies when a stored group has no MaxSelect field, so such a
        /// group loads as single-choice.
        /// </summary>
        public int MaxSelect { get; set; } = 1;
        public bool Active { get; set; } = true;
        public int SortOrder { get; set; }
        /// <summary>
        /// A stored explicit null replaces this empty list on load, which is why AddOption,
        /// UpdateOption and DeleteOption check Options for null.
        /// </summary>
        public List<RestModifierOption> Options { get; set; } = new List<RestModifierOption>();

        public bool IsRequired => MinSelect > 0;
    }

    public static class RestaurantModifierHelper
    {
        private const string KeyGroups    = "REST_MODGROUPS";
        /// <summary>
        /// Stored as a JSON object whose keys are barcodes and whose values are group id arrays.
        /// </summary>
        private const string KeyProdMap   = "REST_PRODMOD";   // barcode -> List<groupId>

        // ─────────────────────────────────────────────
        // GRUP İŞLEMLERİ
        // ─────────────────────────────────────────────

        public static List<RestModifierGroup> GetGroups()
        {
            string json = RestaurantSettingsStore.Load(KeyGroups);
            // An empty or whitespace stored value yields a fresh empty list, so callers can add to
            // the result without a null check.
            if (string.IsNullOrWhiteSpace(json)) return new List<RestModifierGroup>();
            try
            {
                // The stored text "null" deserializes to null and becomes an empty list here.
                return JsonConvert.DeserializeObject<List<RestModifierGroup>>(json)
                       ?? new List<RestModifierGroup>();
            }
            catch (Exception ex)
            {
                Logger.Error("RestaurantModifierHelper.GetGroups", ex.Message);
                return new List<RestModifierGroup>();
            }
        }

        public static void SaveGroups(List<RestModifierGroup> groups)
        {
            // Passing null saves an empty list and so clears every stored group.
            if (groups == null) groups = new List<RestModifierGroup>();
            string json = JsonConvert.SerializeObject(groups, Formatting.None);
            RestaurantSettingsStore.Save(KeyGroups, json);
        }

        public static RestModifierGroup AddGroup(string name, int min, int max)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentException("Grup adı boş olamaz.");

            var groups = GetGroups();
            // Ids are the current maximum plus one, e.g. existing ids 1, 2, 5 give 6; if the
            // highest group is deleted, its id is handed out again.
            int newId = groups.Count == 0 ? 1 : groups.Max(x => x.Id) + 1;
            int order = groups.Count == 0 ? 1 : groups.Max(x => x.SortOrder) + 1;

            // MinSelect is clamped at 0, and MaxSelect takes the larger of that value and max
            // clamped at 1, so MaxSelect is never below MinSelect or 1: min 3, max 2 gives 3..3;
            // min -1, max 0 gives 0..1.
            var g = new RestModifierGroup
            {
                Id        = newId,
                Name      = name.Trim(),
                MinSelect = Math.Max(0, min),
                MaxSelect = Math.Max(Math.Max(0, min), Math.Max(1, max)),
                SortOrder = order,
                Active    = true,
                Options   = new List<RestModifierOption>()
            };

            groups.Add(g);
            SaveGroups(groups);
            return g;
        }

        public static void UpdateGroup(int groupId, string newName, int min, int max)
        {
            var groups = GetGroups();
            var g = groups.FirstOrDefault(x => x.Id == groupId);
            // An unknown id returns without saving anything.
            if (g == null) return;

            // A blank name keeps the old name, while the limits are still replaced.
            if (!string.IsNullOrWhiteSpace(newName))
                g.Name = newName.Trim();
            g.MinSelect = Math.Max(0, min);
            // Same clamp as AddGroup, based on the MinSelect value just clamped.
            g.MaxSelect = Math.Max(g.MinSelect, Math.Max(1, max));
            SaveGroups(groups);
        }

        public static void DeleteGroup(int groupId)
        {
            // Grubu sil
            var groups = GetGroups();
            groups.RemoveAll(x => x.Id == groupId);
            SaveGroups(groups);

            // Ürün eşleme tablosundan da temizle
            var map = GetProductMap();
            // Keys are copied first because map.Remove inside the loop would otherwise break
            // enumeration of the live key collection.
            foreach (string key in map.Keys.ToList())
            {
                map[key].RemoveAll(id => id == groupId);
                // Barcodes left with no groups are dropped, so the map keeps no empty lists.
                if (map[key].Count == 0)
                    map.Remove(key);
            }
            // The groups are saved before the map is cleaned, as two separate writes.
            SaveProductMap(map);
        }

        // ─────────────────────────────────────────────
        // SEÇENEK İŞLEMLERİ
        // ─────────────────────────────────────────────

        public static RestModifierOption AddOption(int groupId, string name, double extraPrice)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentException("Seçenek adı boş olamaz.");

            var groups = GetGroups();
            var g = groups.FirstOrDefault(x => x.Id == groupId);
            // Unlike UpdateGroup, a missing group throws here instead of returning quietly.
            if (g == null) throw new ArgumentException("Grup bulunamadı.");

            if (g.Options == null) g.Options = new List<RestModifierOption>();

            // Option ids are numbered per group starting at 1, so the same id appears in different
            // groups and an option is found by the group id and option id pair.
            int newId   = g.Options.Count == 0 ? 1 : g.Options.Max(o => o.Id) + 1;
            int nextOrd = g.Options.Count == 0 ? 1 : g.Options.Max(o => o.SortOrder) + 1;

            var opt = new RestModifierOption
            {
                Id         = newId,
                GroupId    = groupId,
                Name       = name.Trim(),
                ExtraPrice = extraPrice,
                SortOrder  = nextOrd,
                Active     = true
            };
            g.Options.Add(opt);
            SaveGroups(groups);
            return opt;
        }

        public static void UpdateOption(int groupId, int optionId, string newName, double newPrice)
        {
            var groups = GetGroups();
            var g = groups.FirstOrDefault(x => x.Id == groupId);
            if (g == null || g.Options == null) return;
            var o = g.Options.FirstOrDefault(x => x.Id == optionId);
            if (o == null) return;

            if (!string.IsNullOrWhiteSpace(newName)) o.Name = newName.Trim();
            // The price is always overwritten, even when a blank name leaves the name unchanged.
            o.ExtraPrice = newPrice;
            SaveGroups(groups);
        }

        public static void DeleteOption(int groupId, int optionId)
        {
            var groups = GetGroups();
            var g = groups.FirstOrDefault(x => x.Id == groupId);
            if (g == null || g.Options == null) return;
            g.Options.RemoveAll(x => x.Id == optionId);
            SaveGroups(groups);
        }

        // ─────────────────────────────────────────────
        // ÜRÜN <-> GRUP EŞLEMESİ
        // ─────────────────────────────────────────────

        public static Dictionary<string, List<int>> GetProductMap()
        {
            string json = RestaurantSettingsStore.Load(KeyProdMap);
            // Same empty-value, null and parse-failure handling as GetGroups.
            if (string.IsNullOrWhiteSpace(json)) return new Dictionary<string, List<int>>();
            try
            {
                return JsonConvert.DeserializeObject<Dictionary<string, List<int>>>(json)
                       ?? new Dictionary<string, List<int>>();
            }
            catch (Exception ex)
            {
                Logger.Error("RestaurantModifierHelper.GetProductMap", ex.Message);
                return new Dictionary<string, List<int>>();
            }
        }

        public static void SaveProductMap(Dictionary<string, List<int>> map)
        {
            if (map == null) map = new Dictionary<string, List<int>>();
            string json = JsonConvert.SerializeObject(map, Formatting.None);
            RestaurantSettingsStore.Save(KeyProdMap, json);
        }

        public static List<int> GetGroupIdsForProduct(string barcode)
        {
            if (string.IsNullOrWhiteSpace(barcode)) return new List<int>();
            var map = GetProductMap();
            // The barcode is used as given, neither trimmed nor case-folded, so it must match the
            // stored key exactly.
            if (!map.TryGetValue(barcode, out var list)) return new List<int>();
            // The caller gets its own copy of the id list.
            return new List<int>(list);
        }

        public static void SetGroupsForProduct(string barcode, List<int> groupIds)
        {
            if (string.IsNullOrWhiteSpace(barcode)) return;
            var map = GetProductMap();
            // A null or empty list removes the barcode's entry instead of storing an empty list.
            if (groupIds == null || groupIds.Count == 0)
                map.Remove(barcode);
            else
                map[barcode] = groupIds.Distinct().ToList();
            SaveProductMap(map);
        }

        /// <summary>Verilen barkoda atanmış, aktif modifier gruplarını sıralı döndürür.</summary>
        public static List<RestModifierGroup> GetGroupsForProduct(string barcode)
        {
            // Ids in the map that no longer match a group simply find nothing in the join below.
            var ids = GetGroupIdsForProduct(barcode);
            if (ids.Count == 0) return new List<RestModifierGroup>();

            var groups = GetGroups();
            // Inactive groups are left out, and order comes from SortOrder, not from the map's id
            // order; OrderBy is stable, so equal SortOrder values keep stored list order.
            return groups
                .Where(g => ids.Contains(g.Id) && g.Active)
                .OrderBy(g => g.SortOrder)
                .ToList();
        }
    }
}
