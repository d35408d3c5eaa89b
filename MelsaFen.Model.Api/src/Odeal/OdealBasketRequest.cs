/*
 * Describes the JSON body of an Odeal basket request, serialized with Newtonsoft.Json.
 * OdealBasketRequest is the root and holds the receipt info, the customer, the total price, the
 * item lines and the payment options. Each item nests an OdealProduct with its own
 * OdealProductPrice. Properties marked NullValueHandling.Ignore are left out of the JSON when
 * null, while unmarked reference properties are written as explicit nulls. Decimal and int fields
 * are always written, so an unset price goes out as 0. Nothing here computes or checks totals, so
 * the caller fills GrossPrice, the item prices and the payment amounts.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace MelsaFen.Model.Api.Odeal
{
    public class OdealBasketRequest
    {
        [JsonProperty("referenceCode")]
        public string ReferenceCode { get; set; }
        [JsonProperty("externalDeviceKey")]
        public string ExternalDeviceKey { get; set; }
        /// <summary>
        /// BasketType, ReceiptInfo, Customer and Items drop out of the output when null.
        /// ReferenceCode, ExternalDeviceKey, Price and PaymentOptions are always emitted, as null
        /// if unset.
        /// </summary>
        [JsonProperty("basketType", NullValueHandling = NullValueHandling.Ignore)]
        public string BasketType { get; set; }
        [JsonProperty("receiptInfo", NullValueHandling = NullValueHandling.Ignore)]
        public OdealReceiptInfo ReceiptInfo { get; set; }
        [JsonProperty("customer", NullValueHandling = NullValueHandling.Ignore)]
        public OdealCustomer Customer { get; set; }
        [JsonProperty("price")]
        public OdealPrice Price { get; set; }
        [JsonProperty("items", NullValueHandling = NullValueHandling.Ignore)]
        public List<OdealItem> Items { get; set; }
        [JsonProperty("paymentOptions")]
        public List<OdealPaymentOption> PaymentOptions { get; set; }
    }

    public class OdealReceiptInfo
    {
        /// <summary>
        /// SiparisNo and Garson keep capitalised JSON keys, unlike the camelCase keys of the other
        /// receipt fields, so their casing must stay exactly as written.
        /// </summary>
        [JsonProperty("SiparisNo", NullValueHandling = NullValueHandling.Ignore)]
        public string SiparisNo { get; set; }
        [JsonProperty("Garson", NullValueHandling = NullValueHandling.Ignore)]
        public string Garson { get; set; }
        [JsonProperty("receiptNumber", NullValueHandling = NullValueHandling.Ignore)]
        public string ReceiptNumber { get; set; }
        [JsonProperty("receiptDate", NullValueHandling = NullValueHandling.Ignore)]
        public string ReceiptDate { get; set; }
        /// <summary>
        /// This is nullable so the key can be dropped entirely; a plain int would always be
        /// serialized and would send 0 when no value is set.
        /// </summary>
        [JsonProperty("foodCardBrand", NullValueHandling = NullValueHandling.Ignore)]
        public int? FoodCardBrand { get; set; }
    }

    public class OdealCustomer
    {
        [JsonProperty("title", NullValueHandling = NullValueHandling.Ignore)]
        public string Title { get; set; }
        [JsonProperty("referenceCode")]
        public string ReferenceCode { get; set; }
        [JsonProperty("type")]
        public string Type { get; set; }
        [JsonProperty("identityNumber", NullValueHandling = NullValueHandling.Ignore)]
        public string IdentityNumber { get; set; }
        [JsonProperty("taxNumber", NullValueHandling = NullValueHandling.Ignore)]
        public string TaxNumber { get; set; }
        [JsonProperty("taxOffice", NullValueHandling = NullValueHandling.Ignore)]
        public string TaxOffice { get; set; }
        [JsonProperty("name", NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }
        [JsonProperty("surname", NullValueHandling = NullValueHandling.Ignore)]
        public string Surname { get; set; }
        [JsonProperty("gsmNumber", NullValueHandling = NullValueHandling.Ignore)]
        public string GsmNumber { get; set; }
        [JsonProperty("email", NullValueHandling = NullValueHandling.Ignore)]
        public string Email { get; set; }
        /// <summary>
        /// City and Town lack NullValueHandling.Ignore, so they appear as null when unset, while
        /// the other optional customer fields are omitted.
        /// </summary>
        [JsonProperty("city")]
        public string City { get; set; }
        [JsonProperty("town")]
        public string Town { get; set; }
        [JsonProperty("address", NullValueHandling = NullValueHandling.Ignore)]
        public string Address { get; set; }

    }

    public class OdealPrice
    {
        [JsonProperty("grossPrice")]
        public decimal GrossPrice { get; set; }
    }

    public class OdealItem
    {
        [JsonProperty("quantity")]
        public decimal Quantity { get; set; }
        [JsonProperty("product")]
        public OdealProduct Product { get; set; }
    }

    public class OdealProduct
    {
        [JsonProperty("unitCode")]
        public string UnitCode { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("referenceCode")]
        public string ReferenceCode { get; set; }
        [JsonProperty("price")]
        public OdealProductPrice Price { get; set; }
    }

    public class OdealProductPrice
    {
        [JsonProperty("grossPrice")]
        public decimal GrossPrice { get; set; }
        /// <summary>
        /// VatRatio and SctRatio are ints, so a fractional rate cannot be represented.
        /// </summary>
        [JsonProperty("vatRatio")]
        public int VatRatio { get; set; }
        [JsonProperty("sctRatio")]
        public int SctRatio { get; set; }
    }

    public class OdealPaymentOption
    {
        /// <summary>
        /// Amount is a decimal like the prices, which keeps currency values exact instead of using
        /// binary floating point.
        /// </summary>
        [JsonProperty("amount")]
        public decimal Amount { get; set; }
        [JsonProperty("type")]
        public string Type { get; set; } 
    }
}
