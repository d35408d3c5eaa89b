namespace MelsaFen.DesktopClient
{
    /// <summary>Şube seçici satırı: Id null ise "Genel" (tüm şubeler) görünümü.</summary>
    public sealed class HqBranchPickItem
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public HqBranchEntry Branch { get; set; }
    }
}
