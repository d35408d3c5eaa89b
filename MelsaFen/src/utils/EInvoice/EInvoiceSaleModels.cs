/*
 * Plain data models for previewing an e-document or receipt: a header with company, document,
 * payment and totals fields, and a list of priced lines. Neither type computes anything from its
 * values except HasQr, so totals and line amounts are whatever the code that fills them sets.
 */
namespace MelsaFen.utils.EInvoice
{
    using System;
    using System.Collections.Generic;

    /// <summary>Satır bazlı e-belge önizleme modeli (POS / Adisyon).</summary>
    public sealed class EInvoiceReceiptLine
    {
        public string Name { get; set; }
        /// <summary>
        /// Quantity, UnitPrice, VatRate and LineTotal are stored independently, and nothing in this
        /// type checks that they agree.
        /// </summary>
        public double Quantity { get; set; }
        public string Unit { get; set; }
        public double UnitPrice { get; set; }
        public double VatRate { get; set; }
        public double LineTotal { get; set; }
    }

    /// <summary>Fatura / fiş önizleme özeti (entegratör alanları opsiyonel boş olabilir).</summary>
    public sealed class EInvoiceReceiptModel
    {
        public string CompanyName { get; set; }
        public string CompanyAddress { get; set; }
        public string CompanyTaxNo { get; set; }
        public string TaxOffice { get; set; }
        public string InvoiceNumber { get; set; }
        public string Ettn { get; set; }
        public string DocumentType { get; set; }
        public string CustomerTaxNo { get; set; }
        public DateTime? DateTime { get; set; }
        public string StatusText { get; set; }
        public string PaymentText { get; set; }
        public string Reference { get; set; }
        public string Provider { get; set; }
        /// <summary>
        /// This property has no initializer, so it is null until a caller assigns a list.
        /// </summary>
        public List<EInvoiceReceiptLine> Lines { get; set; }
        public double NetTotal { get; set; }
        public double VatTotal { get; set; }
        /// <summary>
        /// NetTotal, VatTotal and GrandTotal are plain stored values, and nothing in this type
        /// keeps them consistent with Lines.
        /// </summary>
        public double GrandTotal { get; set; }
        /// <summary>Entegratörden dönen PDF HTTP adresi (varsa).</summary>
        public string InvoicePdfUrl { get; set; }

        /// <summary>Portal ham yanıtından yakalanan BARKOD / PBARKOD alanı (portal URL değil).</summary>
        public string QrPayload { get; set; }

        /// <summary>
        /// Whitespace-only or null payloads count as having no QR.
        /// </summary>
        public bool HasQr { get { return !string.IsNullOrWhiteSpace(QrPayload); } }
    }
}
