/*
 * Fetches the regional top-selling-products report and turns the outcome into a result that holds
 * data, an information note or an error text. Fetch sends the request through
 * TopSalesProductsHelper.SendTopSalesProducts, which does its own retries. An empty reply, an
 * insufficient-data error or an InternalServerError on a district-level request makes
 * TryFallbackProvinceRequest send it once more with ISDISTRICT set to false. Exception text is
 * classified by substring checks, and the Looks* predicates pick the user message. Failures carry
 * an empty DATA list built for that call, so the returned Response is not null.
 */
using MelsaFen.Business;
using MelsaFen.Model.Api.Request;
using MelsaFen.Model.Api.Response;
using Newtonsoft.Json;
using System;

namespace MelsaFen.utils
{
    /// <summary>
    /// Carries one fetch outcome. MessageKind None with a null UserMessage means Response holds at
    /// least one row. Information and Error come with a Turkish text ready to show.
    /// </summary>
    public sealed class RegionalReportFetchResult
    {
        /// <summary>
        /// Set by RegionalReportFetcher on every path. On failure it is the per-call empty
        /// response, or the province reply when that came back empty.
        /// </summary>
        public TopSalesProductsJsonResponse Response { get; set; }
        public string UserMessage { get; set; }
        public RegionalReportUserMessageKind MessageKind { get; set; }
    }

    /// <summary>
    /// Bölgesel ürün satışı raporu: veri yoksa ilçe→il fallback ve istemci mesajlarının tek kaynağı.
    /// </summary>
    public static class RegionalReportFetcher
    {
        /// <summary>
        /// request must not be null, because it is read both for logging and inside the catch
        /// block. When the fallback runs it sets request.ISDISTRICT to false on the caller's
        /// object, so afterwards that object shows the level last queried.
        /// </summary>
        public static RegionalReportFetchResult Fetch(TopSalesProductsRequest request)
        {
            // One empty response is shared by all failure paths of this call, so every result has
            // a DATA list that can be enumerated.
            var empty = new TopSalesProductsJsonResponse { DATA = new System.Collections.Generic.List<TopSalesProductsResponse>() };

            try
            {
                Logger.Info("TopSalesProducts Sending", "COMPANYID=" + request.COMPANYID + ", ISDISTRICT=" + request.ISDISTRICT + ", MARKETCOUNT=" + request.MARKETCOUNT + ", BARCODE=" + request.BARCODE);
                // Transient failures are retried inside SendTopSalesProducts. An exception
                // arriving here is either non-retryable or the last of its attempts.
                var resp = TopSalesProductsHelper.SendTopSalesProducts(request);

                if (resp != null && resp.DATA != null && resp.DATA.Count > 0)
                    return new RegionalReportFetchResult { Response = resp, MessageKind = RegionalReportUserMessageKind.None };

                Logger.Info("TopSalesProducts Empty Response", "ISDISTRICT=" + request.ISDISTRICT + " returned empty data, trying fallback");
                // A null response, null DATA and zero rows all count as no data. For a
                // province-level request the fallback answers with an Information message without
                // a second call.
                return TryFallbackProvinceRequest(request, empty);
            }
            catch (Exception ex)
            {
                // detail joins the outer message with the first inner message and drives the later
                // checks. insufficientData below looks only at the outer message, and it is
                // case-sensitive.
                var detail = ex.Message;
                if (ex.InnerException != null)
                    detail = detail + " | Inner: " + ex.InnerException.Message;
                Logger.Error("TopSalesProducts Report Error (ISDISTRICT=" + request.ISDISTRICT + ")", detail);
                // The Turkish fragments are matched case-sensitively against the outer message
                // only.
                bool insufficientData = ex.Message.Contains("oluşturulamadı") ||
                                        ex.Message.Contains("Oluşturmak") ||
                                        ex.Message.Contains("yeterli") ||
                                        ex.Message.Contains("bulunamad");

                // A district-level shortage gets one more request at province level before the
                // user is told.
                if (insufficientData && request.ISDISTRICT)
                    return TryFallbackProvinceRequest(request, empty);

                if (insufficientData)
                    return new RegionalReportFetchResult
                    {
                        Response = empty,
                        MessageKind = RegionalReportUserMessageKind.Information,
                        UserMessage =
                            "Rapor oluşturulamadı.\nBölgenizde (il/ilçe) henüz yeterli satış verisi veya pazar payı bulunmamaktadır.\n\nDetay: " + ex.Message
                    };

                // Data-quality errors are tested before the InternalServerError fallback, so they
                // are never retried at province level.
                if (LooksLikeHanaDataQualityError(detail))
                    return new RegionalReportFetchResult
                    {
                        Response = empty,
                        MessageKind = RegionalReportUserMessageKind.Error,
                        UserMessage =
                            "Bölgesel rapor şu an oluşturulamıyor.\nVeri kaynağında geçersiz bir kayıt nedeniyle özet hesaplanamıyor.\nSorun TrendPOS destek ekibine iletildi; çözüldükten sonra [F1] ile tekrar deneyebilirsiniz."
                    };

                // Example: a district request failing with "InternalServerError" and no earlier
                // match is retried at province level. A province request with the same text falls
                // through to the message chain below.
                if (request.ISDISTRICT && detail.Contains("InternalServerError"))
                {
                    Logger.Info("TopSalesProducts", "InternalServerError on ISDISTRICT=true, trying fallback");
                    return TryFallbackProvinceRequest(request, empty);
                }

                // Both conditions must hold: a parser complaint about an unexpected character, and
                // a '<' somewhere in the text.
                bool userLikelyGotHtmlInsteadOfJson =
                    detail.IndexOf("Unexpected character", StringComparison.OrdinalIgnoreCase) >= 0 &&
                    detail.IndexOf('<') >= 0;

                // The first matching test wins, in this order: data quality, HTML body,
                // InternalServerError, timeout or cancellation, transport failure, then a generic
                // text. Example: "The operation has timed out." fails the first three tests, hits
                // "TIMED OUT", and gets the timeout message with the detail appended.
                string userMsg =
                    LooksLikeHanaDataQualityError(detail)
                        ? "Bölgesel rapor şu an oluşturulamıyor.\nVeri kaynağında geçersiz bir kayıt nedeniyle özet hesaplanamıyor.\nSorun TrendPOS destek ekibine iletildi; çözüldükten sonra [F1] ile tekrar deneyebilirsiniz."
                        : userLikelyGotHtmlInsteadOfJson
                            ? "Bölgesel rapor sunucusu beklenen veri yerine bir hata sayfası döndürdü.\nBu genellikle geçicidir; birkaç dakika sonra [F1] ile tekrar deneyin."
                            : detail.Contains("InternalServerError")
                                ? "Bölgesel rapor sunucusu geçici olarak yanıt vermiyor.\nLütfen birkaç dakika sonra tekrar deneyin."
                                : LooksLikeTimeoutOrCanceled(detail)
                                    ? "Rapor isteği zaman aşımına uğradı veya iptal edildi.\nSunucu yanıtı geciktiğinde olur; [F1] ile bir süre sonra tekrar deneyin.\n\nTeknik detay:\n" + detail
                                    : LooksLikeBackendTransportFailure(detail)
                                        ? "Bölgesel rapor şu an oluşturulamıyor: sunucu tarafındaki veri kaynağına bağlantı kurulamadı.\nBu genellikle geçicidir; birkaç dakika sonra [F1] ile tekrar deneyin.\n\nTeknik detay:\n" + detail
                                        : "Rapor oluşturulurken hata:\n" + detail;

                return new RegionalReportFetchResult
                {
                    Response = empty,
                    MessageKind = RegionalReportUserMessageKind.Error,
                    UserMessage = userMsg
                };
            }
        }

        /// <summary>
        /// Sends the province-level request at most once. It never calls back into Fetch, so the
        /// fallback cannot loop.
        /// </summary>
        private static RegionalReportFetchResult TryFallbackProvinceRequest(TopSalesProductsRequest request, TopSalesProductsJsonResponse empty)
        {
            // A request already at province level has nowhere to fall back to, so the shortage is
            // reported as Information.
            if (!request.ISDISTRICT)
                return new RegionalReportFetchResult
                {
                    Response = empty,
                    MessageKind = RegionalReportUserMessageKind.Information,
                    UserMessage = "Henüz yeterli bölgesel satış verisi bulunmamaktadır."
                };

            // Changing the flag on the caller's request object makes the body serialized by the
            // helper ask for province-wide data.
            request.ISDISTRICT = false;
            Logger.Info("TopSalesProducts Fallback", "Retrying with ISDISTRICT=false, COMPANYID=" + request.COMPANYID + ", MARKETCOUNT=" + request.MARKETCOUNT);
            try
            {
                var fallbackResp = TopSalesProductsHelper.SendTopSalesProducts(request);
                if (fallbackResp != null && fallbackResp.DATA != null && fallbackResp.DATA.Count > 0)
                {
                    Logger.Info("TopSalesProducts Fallback Success", "Got " + fallbackResp.DATA.Count + " items with ISDISTRICT=false");
                    return new RegionalReportFetchResult { Response = fallbackResp, MessageKind = RegionalReportUserMessageKind.None };
                }

                Logger.Info("TopSalesProducts Fallback Empty", "Il geneli sorgusu da boş döndü");
                // An empty province reply is still Information, not Error. The reply itself is
                // returned when non-null, otherwise the shared empty response.
                return new RegionalReportFetchResult
                {
                    Response = fallbackResp ?? empty,
                    MessageKind = RegionalReportUserMessageKind.Information,
                    UserMessage = "Henüz yeterli bölgesel (ilçe veya il genelinde) satış verisi bulunmamaktadır."
                };
            }
            catch (Exception fbEx)
            {
                var fbDetail = fbEx.Message;
                if (fbEx.InnerException != null)
                    fbDetail = fbDetail + " | Inner: " + fbEx.InnerException.Message;
                Logger.Error("TopSalesProducts Fallback Error", fbDetail);

                bool insufficient =
                    fbEx.Message.Contains("oluşturulamadı") ||
                    fbEx.Message.Contains("Oluşturmak") ||
                    fbEx.Message.Contains("yeterli") ||
                    fbEx.Message.Contains("bulunamad");

                if (insufficient)
                    return new RegionalReportFetchResult
                    {
                        Response = empty,
                        MessageKind = RegionalReportUserMessageKind.Information,
                        UserMessage =
                            "Rapor oluşturulamadı.\nBölgenizde (il/ilçe) henüz yeterli satış verisi bulunmamaktadır.\n\nDetay: " + fbEx.Message
                    };

                // This chain is shorter than the one in Fetch: only data quality and transport
                // failure are recognised. HTML bodies, InternalServerError and timeouts fall to
                // the generic province-level text with the detail, unless they also match a
                // transport pattern.
                string fbUser =
                    LooksLikeHanaDataQualityError(fbDetail)
                        ? "Bölgesel rapor şu an oluşturulamıyor.\nVeri kaynağında geçersiz bir kayıt nedeniyle özet hesaplanamıyor.\nSorun TrendPOS destek ekibine iletildi; çözüldükten sonra tekrar deneyebilirsiniz."
                        : LooksLikeBackendTransportFailure(fbDetail)
                            ? "İl geneli rapor şu an oluşturulamıyor: veri kaynağına bağlantı kurulamadı.\nLütfen birkaç dakika sonra tekrar deneyin.\n\nTeknik detay:\n" + fbDetail
                            : "İl geneli rapor oluşturulurken hata:\n" + fbDetail;

                return new RegionalReportFetchResult
                {
                    Response = empty,
                    MessageKind = RegionalReportUserMessageKind.Error,
                    UserMessage = fbUser
                };
            }
        }

        /// <summary>HTTP 500 gövdesinde .NET connection error 10061 / SAP-HANA bağlantı satırları.</summary>
        private static bool LooksLikeBackendTransportFailure(string text)
        {
            if (string.IsNullOrEmpty(text))
                return false;

            // Upper-casing invariantly lets the fixed upper-case patterns match any casing. A
            // single hit is enough.
            string upper = text.ToUpperInvariant();
            return upper.Contains("10061") ||
                   upper.Contains("10060") ||
                   upper.Contains("89006") ||
                   upper.Contains("ACTIVELY REFUSED") ||
                   upper.Contains("CONNECTION FAILED") ||
                   upper.Contains("RTE:[") ||
                   upper.Contains("TBOXPROD") ||
                   upper.Contains(":30015") ||
                   upper.Contains("NO CONNECTION COULD BE MADE") ||
                   upper.Contains("WSAECONNREFUSED");
        }

        /// <summary>
        /// Veri kaynağında geçersiz NUMBER değeri ("Invalid number") — geçici bağlantı hatası değil.
        /// </summary>
        private static bool LooksLikeHanaDataQualityError(string text)
        {
            if (string.IsNullOrEmpty(text))
                return false;

            string upper = text.ToUpperInvariant();
            // The same four patterns stop retries in ShouldRetryTopSalesFailure. Here they select
            // the data-quality message.
            return upper.Contains("INVALID NUMBER") ||
                   upper.Contains("ATTRIBUTE VALUE IS NOT A NUMBER") ||
                   upper.Contains("EXCEPTION 7000693") ||
                   upper.Contains("[6930]");
        }

        /// <summary>
        /// HttpClient.Timeout veya CancellationToken tarafından iptal edildiğinde üretilen hatalar.
        /// Sunucu sorgusu uzun sürerse istemci tarafı bu hatayla düşer.
        /// </summary>
        private static bool LooksLikeTimeoutOrCanceled(string text)
        {
            if (string.IsNullOrEmpty(text))
                return false;

            // The Turkish wording needs both words and is matched ignoring case. The English
            // wording is matched on the upper-cased copy, where "TIMEOUT" catches any message
            // containing that word.
            if (text.IndexOf("iptal", StringComparison.OrdinalIgnoreCase) >= 0 &&
                text.IndexOf("görev", StringComparison.OrdinalIgnoreCase) >= 0)
                return true;

            string upper = text.ToUpperInvariant();
            return upper.Contains("TASK CANCELED") ||
                   upper.Contains("TASKCANCELED") ||
                   upper.Contains("OPERATIONCANCELED") ||
                   upper.Contains("TIMED OUT") ||
                   upper.Contains("TIMEOUT");
        }
    }
}
