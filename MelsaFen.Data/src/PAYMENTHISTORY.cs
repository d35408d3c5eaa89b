/*
 * Entity holding a transaction id, a byte type code and a double value.
 */
namespace MelsaFen.Data.utils
{
    public partial class PAYMENTHISTORY
    {
        public long TRANSACTIONID { get; set; }
        public byte TYPE { get; set; }
        public double VALUE { get; set; }
    }
}
