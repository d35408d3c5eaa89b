/*
 * Holds one line of an invoice report: invoice header values together with the product, quantity,
 * price and totals of a single item, each stored in a private field behind a get/set property with
 * no logic.
 */
using System;

namespace MelsaFen.utils
{
    /// <summary>
    /// Unset members keep their defaults: 0 for numbers, null for strings and DateTime.MinValue for
    /// the three dates.
    /// </summary>
    public class ReportInvoices
    {
        private int id;
        private int invoicetype;
        private string invoiceno;
        private string serialno;
        private string waybillno;
        private string ettn;
        private string tapdk;
        private int accountid;
        private DateTime createddate;
        private DateTime timestamp;
        private DateTime waybilldate;
        private string barcode;
        private string ownername;
        private string productname;
        private string unitname;
        private double quantity;
        private double price;
        private double totalkdv;
        private double totaldiscount;

        /// <summary>
        /// Per-line values, kept separate from TOTALKDV and TOTALDISCOUNT; nothing here derives one
        /// from the other, so the code that fills the object sets each of them.
        /// </summary>
        private double kdv;
        private double discount;

        public int ID
        {
            get { return id; }
            set { id = value; }
        }

        public int INVOICETYPE
        {
            get { return invoicetype; }
            set { invoicetype = value; }
        }

        public string INVOICENO
        {
            get { return invoiceno; }
            set { invoiceno = value; }
        }

        public string SERIALNO
        {
            get { return serialno; }
            set { serialno = value; }
        }

        public string WAYBILLNO
        {
            get { return waybillno; }
            set { waybillno = value; }
        }

        public string OWNERNAME
        {
            get { return ownername; }
            set { ownername = value; }
        }

        public string PRODUCTNAME
        {
            get { return productname; }
            set { productname = value; }
        }

        public string UNITNAME
        {
            get { return unitname; }
            set { unitname = value; }
        }

        public int ACCOUNTID
        {
            get { return accountid; }
            set { accountid = value; }
        }

        public DateTime CREATEDDATE
        {
            get { return createddate; }
            set { createddate = value; }
        }

        public DateTime TIMESTAMP
        {
            get { return timestamp; }
            set { timestamp = value; }
        }

        public DateTime WAYBILLDATE
        {
            get { return waybilldate; }
            set { waybilldate = value; }
        }

        public string BARCODE
        {
            get { return barcode; }
            set { barcode = value; }
        }

        public double QUANTITY
        {
            get { return quantity; }
            set { quantity = value; }
        }

        public double PRICE
        {
            get { return price; }
            set { price = value; }
        }

        public double KDV
        {
            get { return kdv; }
            set { kdv = value; }
        }

        public double DISCOUNT
        {
            get { return discount; }
            set { discount = value; }
        }

        public double TOTALKDV
        {
            get { return totalkdv; }
            set { totalkdv = value; }
        }

        public double TOTALDISCOUNT
        {
            get { return totaldiscount; }
            set { totaldiscount = value; }
        }

        /// <summary>
        /// Written with expression bodies, but they behave like the other properties.
        /// </summary>
        public string ETTN { get => ettn; set => ettn = value; }
        public string TAPDK { get => tapdk; set => tapdk = value; }
        /// <summary>
        /// An auto-property with no explicit backing field.
        /// </summary>
        public string BranchName { get; set; }
    }
}
