/*
 * Entity recording a change of barcode or name as old and new values, with the date, a short type
 * code and the user who made it.
 */
namespace MelsaFen.Data.utils
{
    using System;
    
    public partial class BARCODETEXTHISTORY
    {
        public string OLDBARCODE { get; set; }
        public string NEWBARCODE { get; set; }
        public System.DateTime DATE { get; set; }
        public short TYPE { get; set; }
        public string OLDNAME { get; set; }
        public string NEWNAME { get; set; }
        public int USERID { get; set; }
    
        public virtual USER USER { get; set; }
    }
}
