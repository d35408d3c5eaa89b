/*
 * Entity for an order from a provider, holding shop, supplier and confirmation ids, price totals
 * and bounds, delivery and payment data, customer contact, note, flags and dates. It collects its
 * product lines and its status reports. Most numeric and date fields are nullable, so an order can
 * be stored before those values are known.
 */
namespace MelsaFen.Data.utils
{
    using System;
    using System.Collections.Generic;
    
    public partial class ORDER
    {
        /// <summary>
        /// Starts both child collections as empty sets, so lines and status reports can be attached
        /// to a new order.
        /// </summary>
        public ORDER()
        {
            this.ORDERPRODUCT = new HashSet<ORDERPRODUCT>();
            this.ORDERSTATUSTRACK = new HashSet<ORDERSTATUSTRACK>();
        }
    
        /// <summary>
        /// PROVIDERID and ORDERID also appear on ORDERPRODUCT and ORDERSTATUSTRACK, whose rows
        /// carry the same two values as their order.
        /// </summary>
        public int PROVIDERID { get; set; }
        public string ORDERID { get; set; }
        public string SHOPID { get; set; }
        public string CONFIRMATIONID { get; set; }
        public string SUPPLIERID { get; set; }
        public Nullable<double> TOTALPRICE { get; set; }
        /// <summary>
        /// Null means no amount was given, which is not the same as zero.
        /// </summary>
        public Nullable<double> MAX_POSSIBLE_AMOUNT_MERCHANT_CAN_CHARGE { get; set; }
        public Nullable<double> MIN_POSSIBLE_AMOUNT_MERCHANT_CAN_CHARGE { get; set; }
        public Nullable<byte> DELIVERYTYPE { get; set; }
        public string PAYMENTMETHOD { get; set; }
        public Nullable<byte> PAYMENTMETHODID { get; set; }
        public string INVOICEADDRESS { get; set; }
        public Nullable<short> DELIVERYSTATUS { get; set; }
        public string CUSTOMER_NAME { get; set; }
        public string CUSTOMER_EMAIL { get; set; }
        public string CUSTOMER_PHONE { get; set; }
        public string CLIENT_NOTE { get; set; }
        public bool DO_NOT_KNOCK { get; set; }
        public bool IS_PROMO_APPLIED { get; set; }
        public Nullable<System.DateTime> CHECKOUTDATE { get; set; }
        public Nullable<System.DateTime> UPDATEDATE { get; set; }
        public Nullable<System.DateTime> CREATEDATE { get; set; }
    
        public virtual ICollection<ORDERPRODUCT> ORDERPRODUCT { get; set; }
        public virtual ICollection<ORDERSTATUSTRACK> ORDERSTATUSTRACK { get; set; }
    }
}
