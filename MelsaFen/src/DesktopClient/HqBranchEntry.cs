namespace MelsaFen.DesktopClient
{
    /// <summary>
    /// HQ ana kasaya bağlanmış bir şube: o şubenin köprü API'sine eşleşme bilgisi (mağaza = şube kimliği).
    /// </summary>
    public sealed class HqBranchEntry
    {
        public string BranchId { get; set; }
        public string DisplayName { get; set; }
        public string ApiBaseUrl { get; set; }
        public string DeviceId { get; set; }
        public string DeviceToken { get; set; }
        public string LocalHealthUrl { get; set; }

        /// <summary>Eşleştirme penceresinin sonucundan şube kaydı; adı yoksa mağaza kimliği görünür.</summary>
        public static HqBranchEntry FromClientConfig(DesktopClientConfig cfg)
        {
            return new HqBranchEntry
            {
                BranchId = cfg.StoreId,
                DisplayName = string.IsNullOrWhiteSpace(cfg.CompanyName) ? cfg.StoreId : cfg.CompanyName,
                ApiBaseUrl = cfg.ApiBaseUrl,
                DeviceId = cfg.DeviceId,
                DeviceToken = cfg.DeviceToken,
                LocalHealthUrl = cfg.LocalHealthUrl
            };
        }

        /// <summary>Bu şubeye giden uzak çağrılar için eşleşme ayarı (cihaz anahtarıyla).</summary>
        public DesktopClientConfig ToClientConfig()
        {
            return new DesktopClientConfig
            {
                Enabled = true,
                ApiBaseUrl = ApiBaseUrl,
                StoreId = BranchId,
                DeviceId = DeviceId,
                DeviceToken = DeviceToken,
                CompanyName = DisplayName,
                LocalHealthUrl = LocalHealthUrl,
                RemoteSdfUncPath = "remote-api"
            };
        }
    }
}
