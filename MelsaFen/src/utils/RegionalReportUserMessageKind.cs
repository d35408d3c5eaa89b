namespace MelsaFen.utils
{
    /// <summary>
    /// Regional/fiscal soft-guard mesajinin hangi tonda gosterilecegini belirler.
    /// </summary>
    public enum RegionalReportUserMessageKind
    {
        /// <summary>
        /// None means no message is shown.
        /// </summary>
        None,
        /// <summary>Hafif bilgilendirme.</summary>
        Information,
        /// <summary>Basarisizlik bekleniyorsa.</summary>
        Error
    }
}
