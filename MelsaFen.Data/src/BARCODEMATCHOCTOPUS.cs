/*
 * Entity pairing a barcode and name with a suggested barcode and suggested name.
 */
namespace MelsaFen.Data.utils
{
    public partial class BARCODEMATCHOCTOPUS
    {
        public string BARCODE { get; set; }
        public string SUGGESTEDBARCODE { get; set; }
        public string NAME { get; set; }
        public string SUGGESTEDNAME { get; set; }
    }
}
