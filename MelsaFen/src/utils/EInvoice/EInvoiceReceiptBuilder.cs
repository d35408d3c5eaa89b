/*
 * Builds a receipt preview model from one document-list row and the company record. Header fields
 * come straight from the row and the company. When the row's stored JSON parses to an object, it
 * also supplies the document type, customer tax number, tax office, line items, QR payload and
 * totals, all read through the client's Str and Num helpers. Line arrays and QR text are searched
 * recursively to a bounded depth. Totals missing from the JSON are derived from the lines, or else
 * from the row amount, and finally rounded to two decimals.
 */
namespace MelsaFen.utils.EInvoice
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using MelsaFen.Data.utils;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Belge listesindeki bir satırı fiş önizleme modeline çevirir: başlık firmadan, satırlar ve
    /// toplamlar satırın ham JSON'undan (Ödeal sepeti "items[].product.price", portal "lines[]"),
    /// PDF adresi ve QR (BARKOD / PBARKOD) alanları.
    /// </summary>
    public static class EInvoiceReceiptBuilder
    {
        /// <summary>
        /// Candidate names for the line array, tried in this order at every level FindLines visits;
        /// the first one holding a non-empty array wins.
        /// </summary>
        private static readonly string[] LineArrayNames = { "lines", "items", "invoiceLines", "basketItems", "products" };

        public static EInvoiceReceiptModel FromDocumentRow(EInvoiceDocumentRow row, COMPANY company)
        {
            // A null row becomes an empty one so the reads below need no null checks; a null
            // company just leaves the three header fields null.
            row = row ?? new EInvoiceDocumentRow();
            // A SortDate left at its default value means the list had no date, so the model
            // carries null instead of a year-one timestamp.
            var m = new EInvoiceReceiptModel
            {
                CompanyName = company?.COMPANYNAME,
                CompanyAddress = company?.COMPANYADRESS,
                CompanyTaxNo = company?.COMPANYTAXNO,
                InvoiceNumber = row.InvoiceNumber,
                Ettn = row.InvoiceEttn,
                DateTime = row.SortDate == default(DateTime) ? (DateTime?)null : row.SortDate,
                StatusText = row.Status,
                PaymentText = row.PaymentStatus,
                Reference = row.Reference,
                Provider = row.Provider,
                InvoicePdfUrl = row.InvoicePdfUrl,
                Lines = new List<EInvoiceReceiptLine>()
            };

            JObject root = null;
            // A null, blank or invalid FullJson, or one whose root is an array, leaves root null;
            // the parse error is swallowed so the preview still shows header fields and the row
            // amount.
            try { root = JToken.Parse(row.FullJson ?? "") as JObject; } catch { }
            if (root != null)
            {
                m.DocumentType = OdealEBelgeApiClient.Str(root, "documentType", "profile", "invoiceType");
                // When no customer-like object exists, customer is null and Str returns null for
                // it, so the root-level tax number names are tried instead.
                JObject customer = FindObject(root, "customer", "receiver", "buyer");
                m.CustomerTaxNo = OdealEBelgeApiClient.Str(customer, "taxNumber", "identityNumber", "vkn", "tckn")
                                  ?? OdealEBelgeApiClient.Str(root, "customerTaxNo", "receiverTaxNo");
                m.TaxOffice = OdealEBelgeApiClient.Str(root, "taxOffice", "senderTaxOffice");
                // Only JObject entries of the array become lines; other token kinds in it are
                // skipped.
                JArray lines = FindLines(root, 0);
                if (lines != null)
                    foreach (JObject l in lines.OfType<JObject>())
                        m.Lines.Add(ToLine(l));
                // JSON BARKOD/PBARKOD fields take priority; the row's QR URL is only a fallback
                // below.
                m.QrPayload = FindQr(root, 0);
                m.GrandTotal = OdealEBelgeApiClient.Num(root, "payableAmount", "grandTotal", "totalAmount");
                m.VatTotal = OdealEBelgeApiClient.Num(root, "vatTotal", "taxTotal", "totalVat");
            }
            // The QR URL is accepted only if it contains "vkntckn" (any case), so unrelated links
            // are not rendered as a QR payload.
            if (string.IsNullOrWhiteSpace(m.QrPayload) && (row.InvoiceQrUrl ?? "").IndexOf("vkntckn", StringComparison.OrdinalIgnoreCase) >= 0)
                m.QrPayload = row.InvoiceQrUrl;

            // Toplam JSON'da yoksa satırlardan, satır da yoksa listedeki tutardan; KDV satır fiyatlarına dahildir.
            double linesGross = m.Lines.Sum(l => l.LineTotal);
            // Prices are gross, so VAT is backed out of each line: a 118.00 line at 18% gives 118
            // - 118/1.18 = 18.00; lines with rate 0 add nothing.
            double linesVat = m.Lines.Sum(l => l.VatRate > 0 ? l.LineTotal - l.LineTotal / (1 + l.VatRate / 100.0) : 0);
            // Num returns 0 for a missing field, so a non-positive total means absent; with no
            // lines either, the list amount is used.
            if (m.GrandTotal <= 0)
                m.GrandTotal = m.Lines.Count > 0 ? linesGross : row.Amount;
            if (m.VatTotal <= 0 && m.Lines.Count > 0)
                m.VatTotal = linesVat;
            // Rounding happens before the net is computed, so for grand 118.00 and VAT 18.00 the
            // net is exactly 100.00.
            m.GrandTotal = Math.Round(m.GrandTotal, 2, MidpointRounding.AwayFromZero);
            m.VatTotal = Math.Round(m.VatTotal, 2, MidpointRounding.AwayFromZero);
            m.NetTotal = Math.Round(m.GrandTotal - m.VatTotal, 2, MidpointRounding.AwayFromZero);
            return m;
        }

        /// <summary>
        /// Each value is looked up first in product.price (or a price object on the line) and then
        /// on the line itself, so both the nested basket shape and flat portal lines are read.
        /// </summary>
        private static EInvoiceReceiptLine ToLine(JObject l)
        {
            JObject product = l["product"] as JObject;
            JObject price = (product?["price"] ?? l["price"]) as JObject;
            double qty = OdealEBelgeApiClient.Num(l, "quantity", "qty", "amount");
            // A missing, zero or negative quantity counts as 1, so the quantity-times-price
            // fallback below never yields zero just because quantity was absent.
            if (qty <= 0) qty = 1;
            double unitPrice = OdealEBelgeApiClient.Num(price, "grossPrice", "unitPrice");
            if (unitPrice == 0) unitPrice = OdealEBelgeApiClient.Num(l, "unitPrice", "grossPrice", "price");
            double vat = OdealEBelgeApiClient.Num(price, "vatRatio", "vatRate");
            if (vat == 0) vat = OdealEBelgeApiClient.Num(l, "vatRatio", "vatRate", "vat");
            // An explicit positive line total wins; otherwise it is quantity times unit price,
            // e.g. 2 × 12.50 = 25.00, rounded half away from zero.
            double total = OdealEBelgeApiClient.Num(l, "lineTotal", "total", "lineAmount");
            string unitCode = OdealEBelgeApiClient.Str(product, "unitCode") ?? OdealEBelgeApiClient.Str(l, "unitCode", "unit");
            return new EInvoiceReceiptLine
            {
                Name = OdealEBelgeApiClient.Str(product, "name") ?? OdealEBelgeApiClient.Str(l, "name", "productName", "description") ?? "",
                Quantity = qty,
                Unit = UnitName(unitCode),
                UnitPrice = unitPrice,
                VatRate = vat,
                LineTotal = Math.Round(total > 0 ? total : qty * unitPrice, 2, MidpointRounding.AwayFromZero)
            };
        }

        /// <summary>UN/ECE birim kodları: C62 adet, KGM kg, LTR litre; tanınmayan kod olduğu gibi.</summary>
        private static string UnitName(string code)
        {
            // Matching is on the trimmed upper-case code; null or blank becomes "" and maps to
            // ADET, so the default branch only sees a non-null code and returns it trimmed in its
            // original case.
            switch ((code ?? "").Trim().ToUpperInvariant())
            {
                case "": return "ADET";
                case "C62": case "NIU": return "ADET";
                case "KGM": return "KG";
                case "GRM": return "GR";
                case "LTR": return "LT";
                default: return code.Trim();
            }
        }

        /// <summary>
        /// Names are matched case-insensitively and tried in order; a name whose value is not an
        /// object is skipped rather than returned.
        /// </summary>
        private static JObject FindObject(JObject o, params string[] names)
        {
            foreach (string n in names)
                if (o.GetValue(n, StringComparison.OrdinalIgnoreCase) is JObject found) return found;
            return null;
        }

        /// <summary>Satır dizisi kökte, iç içe nesnelerde (en çok 3 kat) ya da JSON metni taşıyan alanlarda (Token sepeti) aranır.</summary>
        private static JArray FindLines(JObject o, int depth)
        {
            foreach (string n in LineArrayNames)
                if (o.GetValue(n, StringComparison.OrdinalIgnoreCase) is JArray a && a.Count > 0) return a;
            // The root is depth 0, so names are checked on objects down to depth 3 and recursion
            // stops there.
            if (depth >= 3) return null;
            foreach (JProperty p in o.Properties())
            {
                JObject inner = p.Value as JObject;
                // A string property whose text starts with "{" is parsed as JSON so a basket
                // stored as text is searched too; unparseable text is ignored.
                if (inner == null && p.Value.Type == JTokenType.String && p.Value.ToString().TrimStart().StartsWith("{"))
                {
                    try { inner = JToken.Parse(p.Value.ToString()) as JObject; } catch { }
                }
                JArray found = inner != null ? FindLines(inner, depth + 1) : null;
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>
        /// Depth-first in property order: BARKOD then PBARKOD are checked on each object before its
        /// nested objects; arrays and JSON-in-string fields are not searched here.
        /// </summary>
        private static string FindQr(JObject o, int depth)
        {
            string qr = OdealEBelgeApiClient.Str(o, "BARKOD", "PBARKOD");
            if (qr != null || depth >= 3) return qr;
            foreach (JObject inner in o.Properties().Select(p => p.Value).OfType<JObject>())
                if ((qr = FindQr(inner, depth + 1)) != null) return qr;
            return null;
        }
    }
}
