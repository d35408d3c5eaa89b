namespace MelsaFen.DesktopClient
{
    /// <summary>
    /// HQ şube kataloğu: uzak çağrıların gideceği eşleşme ayarını verir.
    /// </summary>
    public static class HqBranchCatalog
    {
        /// <summary>Çalışan eşleşme (DesktopClientRuntime), yoksa kayıtlı ayar.</summary>
        public static DesktopClientConfig EffectiveClientConfig()
        {
            return DesktopClientRuntime.Config ?? DesktopClientConfig.Load();
        }
    }
}
