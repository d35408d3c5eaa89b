/*
 * Holds one line of a restaurant order and derives from its quantity, price and status fields the
 * line total, the quantity still to send to the kitchen, Turkish-formatted display text, and the
 * strikethrough and opacity used to show it in a WPF view.
 */
using System;
using System.Globalization;
using System.Windows;

namespace MelsaFen.utils.Restaurant
{
    public class RestOrderItem
    {
        public string Id { get; set; }
        public string OrderId { get; set; }
        public string Barcode { get; set; }
        public string Name { get; set; }
        public double Quantity { get; set; } = 1;
        public double SentQuantity { get; set; }
        public double UnitPrice { get; set; }
        public double Kdv { get; set; }
        public string Note { get; set; }
        public string ModifierJson { get; set; }
        public bool SentToKitchen { get; set; }
        public KitchenItemStatus KitchenStatus { get; set; }
        public bool Cancelled { get; set; }
        public bool IsGratis { get; set; }
        public DateTime AddedAt { get; set; }
        public int AddedByUserId { get; set; }
        public string CampaignName { get; set; }

        /// <summary>
        /// Rounded to two decimals; cancelled and complimentary lines keep their full total here,
        /// and only the display text replaces it.
        /// </summary>
        public double LineTotal => Math.Round(Quantity * UnitPrice, 2, MidpointRounding.AwayFromZero);
        public double PendingKitchenQty
        {
            get
            {
                // This is the quantity not yet sent to the kitchen, so 3 ordered with 2 sent gives
                // 1; differences within 0.0001 count as zero to absorb floating error, and a
                // quantity reduced below what was sent gives 0 rather than a negative value.
                double pending = Quantity - SentQuantity;
                return pending > 0.0001 ? pending : 0;
            }
        }
        public bool HasPendingKitchen => !Cancelled && PendingKitchenQty > 0.0001;

        /// <summary>
        /// Whole amounts show without decimals, so 2.0 shows as 2, while 1.5 shows as 1,5 with the
        /// Turkish decimal comma and up to three places.
        /// </summary>
        public string QuantityDisplay => Math.Abs(Quantity - Math.Round(Quantity)) < 0.001 ? ((int)Math.Round(Quantity)).ToString() : Quantity.ToString("0.###", CultureInfo.GetCultureInfo("tr-TR"));
        public string UnitPriceDisplay => string.Format(CultureInfo.GetCultureInfo("tr-TR"), "× ₺{0:N2}", UnitPrice);
        public string LineTotalDisplay => Cancelled ? "İPTAL" : IsGratis ? "İKRAM" : string.Format(CultureInfo.GetCultureInfo("tr-TR"), "₺ {0:N2}", LineTotal);
        public string StatusBadge
        {
            get
            {
                // The order of checks decides the badge: cancelled and complimentary win over
                // kitchen state, then a partly sent line with more added (2 sent of 3 shows ek
                // +1), then an unsent line, then the stored KitchenStatus, whose default case
                // falls back on SentToKitchen.
                if (Cancelled) return "❌ İPTAL";
                if (IsGratis) return "🎁 İKRAM";
                if (HasPendingKitchen && SentQuantity > 0.0001)
                {
                    string pending = Math.Abs(PendingKitchenQty - Math.Round(PendingKitchenQty)) < 0.001 ? ((int)Math.Round(PendingKitchenQty)).ToString() : PendingKitchenQty.ToString("0.###", CultureInfo.GetCultureInfo("tr-TR"));
                    return "🍳+🆕 ek +" + pending;
                }
                if (HasPendingKitchen) return "🆕 yeni";
                switch (KitchenStatus)
                {
                    case KitchenItemStatus.Served: return "✅ servis";
                    case KitchenItemStatus.Ready:  return "🔔 hazır";
                    case KitchenItemStatus.Sent:   return "🍳 mutfakta";
                    default:                       return SentToKitchen ? "🍳 mutfakta" : "🆕 yeni";
                }
            }
        }
        public TextDecorationCollection NameDecoration => Cancelled ? System.Windows.TextDecorations.Strikethrough : null;
        /// <summary>
        /// Cancelled and complimentary rows are dimmed to 55 percent.
        /// </summary>
        public double RowOpacity => (Cancelled || IsGratis) ? 0.55 : 1.0;
    }
}
