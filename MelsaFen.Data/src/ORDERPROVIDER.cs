/*
 * Entity for an order provider with an id, name, shop id and two active flags.
 */
namespace MelsaFen.Data.utils
{
    public partial class ORDERPROVIDER
    {
        public int ID { get; set; }
        public string NAME { get; set; }
        public string SHOPID { get; set; }
        public bool ISMARKETACTIVE { get; set; }
        public bool ISMARKETCOURIERACTIVE { get; set; }
    }
}
