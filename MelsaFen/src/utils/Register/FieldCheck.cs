/*
 * Holds the live result of checking one input field: a severity, a user-facing message and the
 * normalized value. Instances come from the three internal factories, so the severity always
 * matches the one the factory names; Ok sets Message to "" rather than null.
 */
namespace MelsaFen.utils.Register
{
    /// <summary>Tek bir denetim alanının canlı sonucu.</summary>
    public sealed class FieldCheck
    {
        public FieldSeverity Severity { get; internal set; }

        /// <summary>Hata/uyarı yoksa <see cref="string.Empty"/>.</summary>
        public string Message { get; internal set; }

        /// <summary>Normalizasyon çıktısı.</summary>
        public string Normalized { get; internal set; }

        /// <summary>
        /// IsError and IsWarning only compare Severity, so a result with FieldSeverity.Ok is
        /// neither.
        /// </summary>
        public bool IsError { get { return Severity == FieldSeverity.Error; } }
        public bool IsWarning { get { return Severity == FieldSeverity.Warning; } }

        internal static FieldCheck Ok(string normalized)
        {
            return new FieldCheck { Severity = FieldSeverity.Ok, Message = "", Normalized = normalized };
        }
        internal static FieldCheck Warn(string normalized, string message)
        {
            return new FieldCheck { Severity = FieldSeverity.Warning, Message = message, Normalized = normalized };
        }
        internal static FieldCheck Error(string normalized, string message)
        {
            return new FieldCheck { Severity = FieldSeverity.Error, Message = message, Normalized = normalized };
        }
    }
}
