/*
 * Parameters for a top-sales query: a company, a market count, a barcode and a district flag.
 */
using Newtonsoft.Json;

namespace MelsaFen.Model.Api.Request
{
    public class TopSalesProductsRequest
    {
        public string COMPANYID { get; set; }
        public int MARKETCOUNT { get; set; }
        public string BARCODE { get; set; }
        public bool ISDISTRICT { get; set; }
    }
}
