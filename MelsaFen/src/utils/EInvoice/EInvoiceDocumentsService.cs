/*
 * Builds one common list of sale and e-document rows for three POS providers, and reports whether
 * each provider is ready to use. LoadAsync picks a loader by provider. For Ödeal it queries the
 * e-Belge portal when credentials exist and otherwise maps the Ödeal transaction report; for Token
 * and Hugin it reads locally stored sale references for the date range. Each loader in this class
 * maps its source records into EInvoiceDocumentRow, filling display strings next to the numeric
 * Amount and SortDate, and returns the rows newest first. DescribeProviderReady builds its status
 * line from the same credential and configuration checks.
 */
namespace MelsaFen.utils.EInvoice
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;
    using MelsaFen.Business;

    /// <summary>
    /// Ödeal / Token / Hugin POS için e-belge / satış kayıt listesi.
    /// </summary>
    public sealed class EInvoiceDocumentRow
    {
        public string Provider { get; set; }
        public string Reference { get; set; }
        /// <summary>
        /// Formatted as dd.MM.yyyy HH:mm. It is empty for Ödeal report items without a timestamp,
        /// so ordering uses SortDate rather than this text.
        /// </summary>
        public string DateText { get; set; }
        /// <summary>
        /// Formatted with tr-TR N2, so 1234.5 becomes "1.234,50". The Ödeal report path appends "
        /// ₺" and the Token and Hugin paths do not.
        /// </summary>
        public string AmountText { get; set; }
        public string Status { get; set; }
        public string DocumentStatus { get; set; }
        public string PaymentStatus { get; set; }
        public string InvoiceNumber { get; set; }
        public string InvoicePdfUrl { get; set; }

        /// <summary>
        /// Among the loaders here, only the Ödeal report path sets this field and InvoiceQrUrl.
        /// Token and Hugin rows leave both null.
        /// </summary>
        public string InvoiceEttn { get; set; }

        public string InvoiceQrUrl { get; set; }

        public string Detail { get; set; }
        /// <summary>
        /// Holds either indented JSON of the whole stored entry (Token, Hugin) or the report's raw
        /// JSON, falling back to its summary (Ödeal).
        /// </summary>
        public string FullJson { get; set; }
        /// <summary>
        /// This is the key all three loaders sort by, descending. When a source has no usable time,
        /// it takes the requested begin date.
        /// </summary>
        public DateTime SortDate { get; set; }
        public double Amount { get; set; }
    }

    public static class EInvoiceDocumentsService
    {
        /// <summary>
        /// Dispatches on provider and returns a fresh list. An unrecognised provider yields an
        /// empty list rather than an exception. Only the Ödeal path performs real asynchronous
        /// work.
        /// </summary>
        public static async Task<System.Collections.Generic.List<EInvoiceDocumentRow>> LoadAsync(
            PosProviderKind provider,
            DateTime begin,
            DateTime end,
            EBelgeDirection direction = EBelgeDirection.Both)
        {
            if (provider == PosProviderKind.Odeal)
                return await LoadOdealAsync(begin, end, direction).ConfigureAwait(false);
            if (provider == PosProviderKind.Token)
                return await Task.FromResult(LoadTokenLocal(begin, end)).ConfigureAwait(false);
            if (provider == PosProviderKind.Hugin)
                return await Task.FromResult(LoadHuginLocal(begin, end)).ConfigureAwait(false);

            return new System.Collections.Generic.List<EInvoiceDocumentRow>();
        }

        private static async Task<System.Collections.Generic.List<EInvoiceDocumentRow>> LoadOdealAsync(
            DateTime begin,
            DateTime end,
            EBelgeDirection direction)
        {
            // When portal credentials exist, the portal is the only source. A portal failure does
            // not fall back to the transaction report below.
            if (OdealEBelgeApiClient.HasCredentials())
            {
                try
                {
                    // The portal client's list is returned as it is, without the newest-first
                    // sorting applied on the other paths.
                    return await OdealEBelgeApiClient.QueryInvoicesAsync(begin, end, direction).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // Any exception from the logger is swallowed, so the original failure is still
                    // the one wrapped and rethrown below.
                    try { Logger.Error("EInvoice.OdealEBelge", ex.ToString()); } catch { }
                    // Callers get an InvalidOperationException whose message adds the inner
                    // message to a fixed text, with the original exception kept as InnerException.
                    throw new InvalidOperationException(
                        "Ödeal e-Belge portalından faturalar alınamadı.\n\n" + ex.Message,
                        ex);
                }
            }

            var items = await OdealIntegrationHelper.FetchTransactionReportAsync(begin, end).ConfigureAwait(false);
            var rows = new System.Collections.Generic.List<EInvoiceDocumentRow>();
            // A null report produces an empty list instead of a NullReferenceException.
            foreach (var it in items ?? Enumerable.Empty<OdealIntegrationHelper.OdealTxnReportItem>())
            {
                // Items without a timestamp sort as if made at the range start and show an empty
                // DateText.
                var sort = it.Timestamp ?? begin;
                // Blank status fields show "-". Missing invoice fields become empty strings, and
                // FullJson prefers the raw JSON, then the summary, then "".
                rows.Add(new EInvoiceDocumentRow
                {
                    Provider = "Ödeal POS",
                    Reference = it.BasketReferenceCode ?? "",
                    DateText = it.Timestamp.HasValue ? it.Timestamp.Value.ToString("dd.MM.yyyy HH:mm") : "",
                    Amount = it.Amount,
                    AmountText = it.Amount.ToString("N2", CultureInfo.GetCultureInfo("tr-TR")) + " ₺",
                    Status = string.IsNullOrWhiteSpace(it.Status) ? "-" : it.Status,
                    PaymentStatus = string.IsNullOrWhiteSpace(it.PaymentStatus) ? "-" : it.PaymentStatus,
                    DocumentStatus = string.IsNullOrWhiteSpace(it.DocumentStatus) ? "-" : it.DocumentStatus,
                    InvoiceNumber = it.InvoiceNumber ?? "",
                    InvoicePdfUrl = it.InvoicePdfUrl ?? "",
                    InvoiceEttn = it.InvoiceEttn ?? "",
                    InvoiceQrUrl = it.InvoiceQrUrl ?? "",
                    Detail = it.Summary ?? "",
                    FullJson = it.FullJson ?? it.Summary ?? "",
                    SortDate = sort
                });
            }

            // OrderByDescending is a stable sort, so rows with the same SortDate keep the report's
            // order.
            return rows.OrderByDescending(r => r.SortDate).ToList();
        }

        /// <summary>
        /// Turns each stored Token sale reference in the range into a row. Status is always the
        /// same fixed text, and PaymentStatus only tells card from non-card.
        /// </summary>
        private static System.Collections.Generic.List<EInvoiceDocumentRow> LoadTokenLocal(DateTime begin, DateTime end)
        {
            var rows = new System.Collections.Generic.List<EInvoiceDocumentRow>();
            foreach (var kv in TokenSaleRefStore.ListInDateRange(begin, end))
            {
                var e = kv.Value;
                // Null entries are skipped, so the row count can be lower than the number of
                // stored keys.
                if (e == null)
                    continue;
                // A default SavedUtc falls back to begin. A value whose Kind is not Utc is used as
                // stored, and a Utc value is converted to local time, so 10:00 UTC on a UTC+3
                // machine shows and sorts as 13:00.
                var saved = e.SavedUtc == default(DateTime)
                    ? begin
                    : e.SavedUtc.Kind != DateTimeKind.Utc
                        ? e.SavedUtc
                        : e.SavedUtc.ToLocalTime();
                // Without a BasketId, the reference becomes "TID " plus the store key. Detail
                // always starts with "Txn=" and the key, then adds Scope and "Order=" only when
                // they are non-blank.
                rows.Add(new EInvoiceDocumentRow
                {
                    Provider = "Token / Beko",
                    Reference = string.IsNullOrWhiteSpace(e.BasketId) ? "TID " + kv.Key : e.BasketId,
                    DateText = saved.ToString("dd.MM.yyyy HH:mm"),
                    Amount = e.TotalAmount,
                    AmountText = e.TotalAmount.ToString("N2", CultureInfo.GetCultureInfo("tr-TR")),
                    Status = "Kayıtlı",
                    PaymentStatus = e.IsCard ? "Kart" : "Nakit/Diğer",
                    DocumentStatus = string.IsNullOrWhiteSpace(e.ReceiptNo) ? "Belge yok" : e.ReceiptNo,
                    InvoiceNumber = e.ReceiptNo ?? "",
                    InvoicePdfUrl = "",
                    Detail = "Txn=" + kv.Key + (string.IsNullOrWhiteSpace(e.Scope) ? "" : " · " + e.Scope)
                             + (string.IsNullOrWhiteSpace(e.RestOrderId) ? "" : " · Order=" + e.RestOrderId),
                    FullJson = Newtonsoft.Json.JsonConvert.SerializeObject(e, Newtonsoft.Json.Formatting.Indented),
                    SortDate = saved
                });
            }

            return rows.OrderByDescending(r => r.SortDate).ToList();
        }

        /// <summary>
        /// Mirrors LoadTokenLocal over HuginSaleRefStore. The only difference is that the reference
        /// comes from DocumentId instead of BasketId.
        /// </summary>
        private static System.Collections.Generic.List<EInvoiceDocumentRow> LoadHuginLocal(DateTime begin, DateTime end)
        {
            var rows = new System.Collections.Generic.List<EInvoiceDocumentRow>();
            foreach (var kv in HuginSaleRefStore.ListInDateRange(begin, end))
            {
                var e = kv.Value;
                if (e == null)
                    continue;
                // Same time rule as the Token path: a default value falls back to begin, a non-UTC
                // Kind is kept, and UTC is converted to local time.
                var saved = e.SavedUtc == default(DateTime)
                    ? begin
                    : e.SavedUtc.Kind != DateTimeKind.Utc
                        ? e.SavedUtc
                        : e.SavedUtc.ToLocalTime();
                rows.Add(new EInvoiceDocumentRow
                {
                    Provider = "Hugin S1",
                    Reference = string.IsNullOrWhiteSpace(e.DocumentId) ? "TID " + kv.Key : e.DocumentId,
                    DateText = saved.ToString("dd.MM.yyyy HH:mm"),
                    Amount = e.TotalAmount,
                    AmountText = e.TotalAmount.ToString("N2", CultureInfo.GetCultureInfo("tr-TR")),
                    Status = "Kayıtlı",
                    PaymentStatus = e.IsCard ? "Kart" : "Nakit/Diğer",
                    DocumentStatus = string.IsNullOrWhiteSpace(e.ReceiptNo) ? "Belge yok" : e.ReceiptNo,
                    InvoiceNumber = e.ReceiptNo ?? "",
                    InvoicePdfUrl = "",
                    Detail = "Txn=" + kv.Key + (string.IsNullOrWhiteSpace(e.Scope) ? "" : " · " + e.Scope)
                             + (string.IsNullOrWhiteSpace(e.RestOrderId) ? "" : " · Order=" + e.RestOrderId),
                    FullJson = Newtonsoft.Json.JsonConvert.SerializeObject(e, Newtonsoft.Json.Formatting.Indented),
                    SortDate = saved
                });
            }

            return rows.OrderByDescending(r => r.SortDate).ToList();
        }

        /// <summary>
        /// Returns a human-readable readiness line. It never throws for an unknown provider; it
        /// returns a prompt to choose one.
        /// </summary>
        public static string DescribeProviderReady(PosProviderKind provider)
        {
            if (provider == PosProviderKind.Odeal)
            {
                // Credentials are checked before the enabled flag, so an Ödeal setup that is
                // switched off still reports the portal as ready when credentials exist.
                if (OdealEBelgeApiClient.HasCredentials())
                    return OdealEBelgeApiClient.DescribeReady();
                if (!PosIntegrationConfig.IsOdealEnabled())
                    return "Ödeal bu PC’de kapalı. Ayarlar → POS’tan açın — veya e-Belge kullanıcı/şifre girin.";
                var odealBase = OdealIntegrationHelper.ActiveBaseUrl ?? "";
                if (string.IsNullOrWhiteSpace(odealBase))
                    return "Ödeal Base URL tanımlı değil.";
                return "Ödeal POS hazır (e-Belge portal creds yok) · " + odealBase.TrimEnd('/');
            }

            if (provider == PosProviderKind.Token)
            {
                if (!PosIntegrationConfig.IsTokenEnabled())
                    return "Token/Beko bu PC’de kapalı. Ayarlar → POS’tan açın.";
                return "Token: yerel satış kayıtları (cihaz API’sinde gelen fatura listesi yok).";
            }

            if (provider == PosProviderKind.Hugin)
            {
                if (!PosIntegrationConfig.IsHuginEnabled())
                    return "Hugin S1 bu PC’de kapalı. Ayarlar → POS’tan açın.";
                var hb = HuginIntegrationHelper.BaseUrl ?? "";
                // The Hugin line always includes the base URL, possibly empty, followed by either
                // the serial number or a fixed marker when SerialNo is blank.
                return "Hugin S1 PC Link: yerel satış kayıtları · " + hb + (string.IsNullOrWhiteSpace(HuginIntegrationHelper.SerialNo) ? " · eşleşme yok" : " · " + HuginIntegrationHelper.SerialNo);
            }

            return "Entegratör seçin.";
        }
    }
}
