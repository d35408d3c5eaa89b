/*
 * Restaurant enums with explicit numeric values for order, kitchen item, printer role and
 * reservation status; kitchen items start at 0, the others at 1.
 */
using MelsaFen.utils;

namespace MelsaFen.utils.Restaurant
{   public enum RestOrderStatus      { Open = 1, Closed = 2, Cancelled = 3 }
    public enum KitchenItemStatus   { Waiting = 0, Sent = 1, Ready = 2, Served = 3 }
    public enum RestPrinterRole     { Kitchen = 1, Bar = 2, Receipt = 3, Other = 9 }
    public enum ReservationStatus
    {
        Pending   = 1,   // Beklemede
        Confirmed = 2,   // Onaylandi
        Seated    = 3,   // Masaya geldi
        NoShow    = 4,   // Gelmedi
        Cancelled = 5    // Iptal
    }
}
