using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace MelsaFen.DesktopClient
{
    /// <summary>
    /// Ek kasa eşleştirme ayarı: ana kasanın API adresi, mağaza ve cihaz kimliği, cihaz anahtarı.
    /// %LocalAppData%\TrendPOS\desktop-client.json dosyasında saklanır.
    /// </summary>
    public sealed class DesktopClientConfig
    {
        public bool Enabled { get; set; }
        public string ApiBaseUrl { get; set; }
        public string StoreId { get; set; }
        public string DeviceId { get; set; }
        public string DeviceToken { get; set; }
        public string CompanyName { get; set; }
        public string LocalHealthUrl { get; set; }
        public string AppMode { get; set; }
        public string RemoteSdfUncPath { get; set; }
        public string UserBearerToken { get; set; }
        public string UserId { get; set; }
        public string LastUsername { get; set; }
        public bool IsHqMode { get; set; }
        public List<HqBranchEntry> Branches { get; set; }

        /// <summary>Eşleşmiş sayılır: etkin ve API adresi, mağaza, cihaz anahtarı dolu.</summary>
        [JsonIgnore]
        public bool IsPaired => Enabled
                                && !string.IsNullOrWhiteSpace(ApiBaseUrl)
                                && !string.IsNullOrWhiteSpace(StoreId)
                                && !string.IsNullOrWhiteSpace(DeviceToken);

        [JsonIgnore]
        public bool IsHqWithBranches => IsHqMode && GetBranches().Count > 0;

        public List<HqBranchEntry> GetBranches()
        {
            return Branches ?? (Branches = new List<HqBranchEntry>());
        }

        /// <summary>Aynı şube (BranchId) yeniden bağlanırsa kaydı yenilenir, yoksa eklenir.</summary>
        public void UpsertBranch(HqBranchEntry branch)
        {
            var list = GetBranches();
            int i = list.FindIndex(b => string.Equals(b.BranchId, branch.BranchId, StringComparison.OrdinalIgnoreCase));
            if (i >= 0) list[i] = branch;
            else list.Add(branch);
        }

        /// <summary>Kasanın uzak çağrıları bu şubeye gider (eşleşme bilgisi şubeninki olur).</summary>
        public void ApplyBranchAsActive(HqBranchEntry branch)
        {
            ApiBaseUrl = branch.ApiBaseUrl;
            StoreId = branch.BranchId;
            DeviceId = branch.DeviceId;
            DeviceToken = branch.DeviceToken;
            CompanyName = branch.DisplayName;
            LocalHealthUrl = branch.LocalHealthUrl;
        }

        public static string FilePath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "TrendPOS", "desktop-client.json");

        /// <summary>Dosya yoksa veya okunamazsa boş (eşleşmemiş) ayar döner; asla null değil.</summary>
        public static DesktopClientConfig Load()
        {
            try
            {
                if (File.Exists(FilePath))
                    return JsonConvert.DeserializeObject<DesktopClientConfig>(File.ReadAllText(FilePath))
                           ?? new DesktopClientConfig();
            }
            catch
            {
            }

            return new DesktopClientConfig();
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(this, Formatting.Indented));
        }

        /// <summary>Eşleşmeyi siler; bir sonraki açılışta kasa yeniden ana kasa gibi çalışır.</summary>
        public static void Clear()
        {
            if (File.Exists(FilePath))
                File.Delete(FilePath);
            DesktopClientRuntime.Clear();
        }
    }
}
