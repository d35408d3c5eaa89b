/*
 * Filters e-documents by direction: both, incoming or outgoing.
 */
namespace MelsaFen.utils.EInvoice
{
    public enum EBelgeDirection
    {
        Both,
        Incoming,
        Outgoing,
    }
}
