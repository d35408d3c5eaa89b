/*
 * Severity levels for a field: ok, warning or error.
 */
using Newtonsoft.Json;
using MelsaFen.Data.utils;
using MelsaFen.utils.EInvoice;

namespace MelsaFen.utils.Register
{
    public enum FieldSeverity
    {
        Ok,
        Warning,
        Error
    }
}
