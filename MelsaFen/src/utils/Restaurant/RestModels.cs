/*
 * Plain data classes for restaurant tables and orders. A table records its area, seat capacity,
 * grid cell and an optional free position on the floor plan. An order keeps its own charge
 * settings and works out the amount payable from them.
 */
using System;

namespace MelsaFen.utils.Restaurant
{
    public class RestTable
    {
        public int Id { get; set; }
        public int AreaId { get; set; }
        public string Name { get; set; }
        public int Capacity { get; set; } = 4;
        public int X { get; set; }
        public int Y { get; set; }
        public bool Active { get; set; } = true;

        /// <summary>Planda serbest konum (döşeme piksel).</summary>
        public bool HasFloorPosition { get; set; }

        /// <summary>
        /// Read these only when HasFloorPosition is true. Otherwise the table is placed by its X/Y
        /// grid cell.
        /// </summary>
        public double FloorX { get; set; }
        public double FloorY { get; set; }
    }

    public class RestOrder
    {
        public string Id { get; set; }
        public int AreaId { get; set; }
        public int TableId { get; set; }
        public int GuestCount { get; set; } = 1;
        public RestOrderStatus Status { get; set; } = RestOrderStatus.Open;
        public DateTime OpenedAt { get; set; }
        public DateTime? ClosedAt { get; set; }
        public string OpenedByUser { get; set; }
        public string CustomerName { get; set; }
        public string Note { get; set; }
        public double CoverFeePerGuest { get; set; }
        public double ServicePercent { get; set; }
        public double GrossTotal { get; set; }
        public double DiscountTotal { get; set; }

        /// <summary>
        /// Adds the per-guest cover fee and a percentage service charge to the gross total, then
        /// subtracts the discount. The service charge is taken on the gross only, not on the cover
        /// fee. Example: fee 10, 3 guests, gross 200, 10%, discount 5 gives 30 + 200 + 20 - 5 =
        /// 255.
        /// </summary>
        public double ComputeNetTotal()
        {
            // At least one guest is charged, so 0 or negative guests still pay one cover.
            var coverTotal = Math.Round(CoverFeePerGuest * Math.Max(1, GuestCount), 2, MidpointRounding.AwayFromZero);
            var serviceTotal = Math.Round(GrossTotal * (ServicePercent / 100d), 2, MidpointRounding.AwayFromZero);
            var net = GrossTotal + coverTotal + serviceTotal - DiscountTotal;
            // A discount larger than the other charges gives 0, never a negative total.
            if (net < 0d) net = 0d;
            return Math.Round(net, 2, MidpointRounding.AwayFromZero);
        }
    }
}
