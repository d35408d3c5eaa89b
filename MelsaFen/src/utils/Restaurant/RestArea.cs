namespace MelsaFen.utils.Restaurant
{
    /// <summary>Masa alanı (salon, bahçe…); REST_AREAS ayarında JSON olarak tutulur.</summary>
    public class RestArea
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int SortOrder { get; set; }
        public bool Active { get; set; } = true;
    }
}
