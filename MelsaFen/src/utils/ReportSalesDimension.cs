/*
 * A mutable row for sales reports that holds one sold item's transaction id, barcode, name, time,
 * quantity, sale and buying prices, four payment amounts and a branch name. Each property simply
 * reads or writes its backing field, with no validation or computed values.
 */
using System;
using MelsaFen.Data.utils;

namespace MelsaFen.utils
{
    public class ReportSalesDimension
    {
        /// <summary>
        /// Fields start at their defaults: 0 for numbers, null for strings and DateTime.MinValue
        /// for the timestamp, until a caller sets them.
        /// </summary>
        private long transactionId;
        private string barcode;
        private string name;
        private DateTime timeStamp;
        private double quantity;
        private double salesPrice;
        private double buyingPrice;
        private double cashValue;
        private double creditValue;
        private double onSalesValue;
        private double foodValue;

        private string branchName;

        public long TRANSACTIONID { get => transactionId; set => transactionId = value; }
        public string BARCODE { get => barcode; set => barcode = value; }
        public string NAME { get => name; set => name = value; }
        public DateTime TIMESTAMP { get => timeStamp; set => timeStamp = value; }
        public double QUANTITY { get => quantity; set => quantity = value; }
        public double SALESPRICE { get => salesPrice; set => salesPrice = value; }
        public double BUYINGPRICE { get => buyingPrice; set => buyingPrice = value; }
        public double CASHVALUE { get => cashValue; set => cashValue = value; }
        public double CREDITVALUE { get => creditValue; set => creditValue = value; }
        public double ONSALESVALUE { get => onSalesValue; set => onSalesValue = value; }
        public double FOODVALUE { get => foodValue; set => foodValue = value; }

        /// <summary>
        /// Unlike the other properties, this one is in Pascal case, so binding or mapping by name
        /// has to use that exact spelling.
        /// </summary>
        public string BranchName { get => branchName; set => branchName = value; }
    }
}
