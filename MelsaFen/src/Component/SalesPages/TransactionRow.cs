/*
 * Plain data row holding a long TID and three string fields, Saat, Tutar and Urun, with no logic
 * or validation.
 */
using System.Windows.Forms;
using MelsaFen.Data.utils;
using MelsaFen.Model;
using MelsaFen.utils;

namespace MelsaFen.Component.SalesPages
{
    public class TransactionRow
    {
        public long TID { get; set; }
        public string Saat { get; set; }
        public string Tutar { get; set; }
        public string Urun { get; set; }
    }
}
