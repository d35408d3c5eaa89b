/*
 * Defines product update shapes. GetUpdateProductListResponse is a flat product record with
 * category, brand, prices, KDV and update time. OnlineMarketProductUpdateResponse holds a current
 * price and a new value with a minimum price and a rate. DateAndUpdateProductsResponse stamps a
 * list of OnlineMarketProductUpdateResponse rows with one DATE.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace MelsaFen.Model.Api.Response
{
    public class GetUpdateProductListResponse
    {
        /// <summary>
        /// Ids are strings here, while the prices and KDV are doubles rather than decimals.
        /// </summary>
        public string BARCODE { get; set; }
        public string PRODUCTCODE { get; set; }
        public string NAME { get; set; }
        public string CATID { get; set; }
        public string SUBCATID { get; set; }
        public string BRANDID { get; set; }
        public double SALESPRICE { get; set; }
        public double CURRENTSALESPRICE { get; set; }
        public double BUYINGPRICE { get; set; }
        public double KDV { get; set; }
        public DateTime UPDATEDDATE { get; set; }
    }

    public class OnlineMarketProductUpdateResponse
    {
        public string BARCODE { get; set; }
        public string NAME { get; set; }
        public double CURRENTSALESPRICE { get; set; }
        public double NEWVALUE { get; set; }
        public DateTime UPDATEDDATE { get; set; }
        public double MINSALESPRICE { get; set; }
        public double BARCODERATE { get; set; }
    }

    /// <summary>
    /// Only OnlineMarketProductUpdateResponse rows go in this wrapper; GetUpdateProductListResponse
    /// has no wrapper of its own.
    /// </summary>
    public class DateAndUpdateProductsResponse
    {
        public DateTime DATE { get; set; }
        public List<OnlineMarketProductUpdateResponse> PRODUCTLIST { get; set; }
    }
}
