/*
 * Entity for one status report on an order: a short status code, detail text and an optional
 * report date, linked to its ORDER.
 */
namespace MelsaFen.Data.utils
{
    using System;
    
    public partial class ORDERSTATUSTRACK
    {
        public int PROVIDERID { get; set; }
        public string ORDERID { get; set; }
        public short STATUS { get; set; }
        public string DETAIL { get; set; }
        public Nullable<System.DateTime> REPORTDATE { get; set; }
    
        public virtual ORDER ORDER { get; set; }
    }
}
