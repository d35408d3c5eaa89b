/*
 * Entity for a named tab with an integer ID and a short tab index.
 */
namespace MelsaFen.Data.utils
{
    public partial class QUICKSALESTABS
    {
        public int ID { get; set; }
        public short TABINDEX { get; set; }
        public string TABNAME { get; set; }
    }
}
