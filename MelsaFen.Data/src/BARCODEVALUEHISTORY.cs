/*
 * Entity recording a numeric change on a barcode, with nullable old and new values, a short type
 * code, the date and the user.
 */
namespace MelsaFen.Data.utils
{
    using System;
    
    public partial class BARCODEVALUEHISTORY
    {
        public string BARCODE { get; set; }
        public System.DateTime DATE { get; set; }
        public short TYPE { get; set; }
        public Nullable<double> OLDVALUE { get; set; }
        public Nullable<double> NEWVALUE { get; set; }
        public int USERID { get; set; }
    
        public virtual USER USER { get; set; }
    }
}
