/*
 * A payment part with a type code and an amount; Label shows 1 as card, 4 as meal card, other
 * codes as cash.
 */
namespace MelsaFen.Component.RestaurantPages
{
    public class PaymentEntry
    {
        /// <summary>0=Nakit, 1=Kart, 4=Yemek kartı</summary>
        public int Type { get; set; }
        public double Amount { get; set; }
        public string Label => Type == 1 ? "💳 Kart" : (Type == 4 ? "🍽 Yemek" : "💵 Nakit");
    }
}
