/*
 * TopSalesProductsJsonResponse stamps a list of TopSalesProductsResponse rows with one DATE. Each
 * row pairs a general figure with its MY-prefixed counterpart for the weekly, monthly and
 * sales-price averages.
 */
using System;
using System.Collections.Generic;

namespace MelsaFen.Model.Api.Response
{
    public class TopSalesProductsJsonResponse
    {
        public DateTime DATE { get; set; }
        public List<TopSalesProductsResponse> DATA { get; set; }
    }
    public class TopSalesProductsResponse
    {
        public string BARCODE { get; set; }
        public string NAME { get; set; }
        /// <summary>
        /// The averages are doubles, so they can carry binary rounding error when compared or
        /// summed.
        /// </summary>
        public double WEEKLYAVG { get; set; }
        public double MYWEEKLYAVG { get; set; }
        public double MONTHLYAVG { get; set; }
        public double MYMONTHLYAVG { get; set; }
        public double SALESPRICEAVG { get; set; }
        public double MYSALESPRICEAVG { get; set; }
    }
}
