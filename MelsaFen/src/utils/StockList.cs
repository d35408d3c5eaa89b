/*
 * A mutable row of stock data with text, price, quantity, tax and category-name fields, none of
 * them validated.
 */
namespace MelsaFen.utils
{
    public class StockList
    {
        public string BARCODE { get; set; }
        public string NAME { get; set; }
        public double SALESPRICE { get; set; }
        public double BUYINGPRICE { get; set; }
        public double QUANTITY { get; set; }
        public double KDV { get; set; }
        public string UNITNAME { get; set; }
        public string CATNAME { get; set; }
        public string SUBCATNAME { get; set; }
        public string BRANDNAME { get; set; }
    }
}
