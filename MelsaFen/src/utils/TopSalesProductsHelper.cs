/*
 * Posts a regional report request as JSON to a configured URL and returns the parsed report,
 * retrying transient failures. SendTopSalesProducts calls TopSalesProductsResponse up to five
 * times with growing pauses. Each failure is unwrapped from AggregateException and passed to
 * ShouldRetryTopSalesFailure, which classifies the text of the whole inner-exception chain. Every
 * exception TopSalesProductsResponse creates itself carries an inner exception whose message is
 * "GARDATIX". That marker makes it retryable when no earlier pattern decides. The static
 * lastReportDate keeps the server date of the last successful report.
 */
using MelsaFen.Business;
using MelsaFen.Model.Api.Request;
using MelsaFen.Model.Api.Response;
using MelsaFen.Model.Api;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Linq;

namespace MelsaFen.utils
{
    class TopSalesProductsHelper
    {
        /// <summary>
        /// Expression-bodied, so LicenseHelper.ServerUrl is called with the key and the default URL
        /// on every access, once per attempt.
        /// </summary>
        static string apiTSPControlUrl => LicenseHelper.ServerUrl("REGIONAL_REPORT_BASEURL", "https://reports.example/api/TopSalesProductsList/TopSalesProducts");

        /// <summary>
        /// Written only after a successful parse, from the DATE the server sent, just before that
        /// field is overwritten with local time.
        /// </summary>
        public static DateTime lastReportDate;

        internal static TopSalesProductsJsonResponse SendTopSalesProducts(TopSalesProductsRequest request)
        {
            Exception lastEx = null;
            // These are the pauses before each attempt: the first goes at once, the others wait
            // 0.6, 1.8, 4 and 7.5 s. That adds at most 13.9 s of sleep on top of a client timeout
            // of up to 180 s per attempt.
            int[] waitMs = new int[] { 0, 600, 1800, 4000, 7500 };

            for (int attempt = 0; attempt < waitMs.Length; attempt++)
            {
                try
                {
                    if (waitMs[attempt] > 0)
                        System.Threading.Thread.Sleep(waitMs[attempt]);

                    return TopSalesProductsResponse(request, apiTSPControlUrl);
                }
                catch (Exception ex)
                {
                    // A non-retryable error is rethrown at once. A retryable one is logged as
                    // "attempt/5" and the loop continues.
                    lastEx = Unwrap(ex);
                    if (!ShouldRetryTopSalesFailure(lastEx))
                        throw lastEx;

                    Logger.Error("TopSalesProducts https " + (attempt + 1) + "/" + waitMs.Length, lastEx.Message);
                }
            }

            if (lastEx != null)
                throw lastEx;

            throw new Exception("Bölgesel rapor isteği yanıt vermedi.");
        }

        private static Exception Unwrap(Exception ex)
        {
            // An AggregateException with exactly one inner exception is replaced by it,
            // recursively. With several, the first InnerException is followed instead. Any other
            // exception is returned unchanged.
            AggregateException ae = ex as AggregateException;
            if (ae != null)
            {
                if (ae.InnerExceptions != null && ae.InnerExceptions.Count == 1)
                    return Unwrap(ae.InnerExceptions[0]);
                if (ae.InnerException != null)
                    return Unwrap(ae.InnerException);
            }
            return ex;
        }

        private static string CollectExceptionText(Exception ex)
        {
            if (ex == null)
                return "";

            // Joins the outer message and every inner message, each followed by a space, so the
            // checks see text from the whole chain. An empty result means no message anywhere.
            StringBuilder sb = new StringBuilder();
            Exception cur = ex;
            while (cur != null)
            {
                if (!string.IsNullOrWhiteSpace(cur.Message))
                    sb.Append(cur.Message).Append(' ');
                cur = cur.InnerException;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Ağ/HANA geçici hataları tekrar denenir; kalıcı iş hataları (geçersiz sayı, yetersiz veri) anında kesilir.
        /// </summary>
        private static bool ShouldRetryTopSalesFailure(Exception ex)
        {
            // Cancellation, which HttpClient raises when its timeout expires, is always retried.
            if (ex is OperationCanceledException)
                return true;

            string msg = CollectExceptionText(ex);
            if (string.IsNullOrWhiteSpace(msg))
                return true;

            string upper = msg.ToUpperInvariant();

            // Checks run in order and the first decisive one wins. Cancellation wording is
            // therefore retried even when the text also holds "401" or "bulunamad".
            if (msg.IndexOf("görev", StringComparison.OrdinalIgnoreCase) >= 0 &&
                msg.IndexOf("iptal", StringComparison.OrdinalIgnoreCase) >= 0)
                return true;

            if (msg.IndexOf("task", StringComparison.OrdinalIgnoreCase) >= 0 &&
                msg.IndexOf("cancel", StringComparison.OrdinalIgnoreCase) >= 0)
                return true;

            // Sunucu kesin olarak: bu bölgede rapor yok / veri yetersiz → bekleme (600/1800/4000/7500 ms) anlamsız
            if (upper.Contains("YETERLI") && upper.Contains("VERI"))
                return false;

            if (upper.Contains("BULUNAMAD") || upper.Contains("BULUNAMADI"))
                return false;

            // Example: "Bir Hata oluştu: Unauthorized | Detay: …" stops here, even though its
            // inner message is "GARDATIX".
            if (upper.Contains("UNAUTHORIZED") || upper.Contains("401"))
                return false;

            if (upper.Contains("FORBIDDEN") || upper.Contains("403"))
                return false;

            if (upper.Contains("INVALID NUMBER") ||
                upper.Contains("ATTRIBUTE VALUE IS NOT A NUMBER") ||
                upper.Contains("EXCEPTION 7000693") ||
                upper.Contains("[6930]"))
                return false;

            // Codes are matched as substrings of the whole text. For example, "Bir Hata oluştu:
            // InternalServerError | Detay: …" is retried.
            if (upper.Contains("10061") ||
                upper.Contains("10060") ||
                upper.Contains("ACTIVELY REFUSED") ||
                upper.Contains("89006") ||
                upper.Contains("CONNECTION FAILED") ||
                upper.Contains("COULD NOT CONNECT") ||
                upper.Contains("WSAECONNREFUSED") ||
                upper.Contains("RTE:[") ||
                upper.Contains("NO CONNECTION COULD BE MADE") ||
                upper.Contains("TIMEOUT") ||
                upper.Contains("TIMED OUT") ||
                upper.Contains("TBOXPROD") ||
                upper.Contains(":30015") ||
                upper.Contains("500") ||
                upper.Contains("502") ||
                upper.Contains("503") ||
                upper.Contains("504") ||
                upper.Contains("408") ||
                upper.Contains("INTERNALSERVERERROR") ||
                upper.Contains("UNABLE TO CONNECT"))
                return true;

            // İstemcinin kendi ürettiği hatalarda inner.Message == "GARDATIX"
            return ex.InnerException != null && ex.InnerException.Message == "GARDATIX";
        }

        private static TopSalesProductsJsonResponse TopSalesProductsResponse(TopSalesProductsRequest request, string url)
        {
            // Sets the process-wide protocol setting on every attempt, enabling TLS 1.0, 1.1 and
            // 1.2.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            // A new client is created for each attempt and disposed at its end. The 180 s Timeout
            // bounds one attempt, not the whole retry loop.
            using (HttpClient client = new HttpClient())
            {
                client.Timeout = TimeSpan.FromSeconds(180);
                try
                {
                    client.DefaultRequestHeaders.UserAgent.ParseAdd("MelsaFen/BolgeselRapor");
                }
                catch { /* user-agent ekleme opsiyonel */ }

                string json = JsonConvert.SerializeObject(request);
                Logger.Info("TopSalesProducts request", "URL=" + url + " | Body=" + json);
                StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

                HttpResponseMessage response;
                try
                {
                    // Blocks on the async call. .Result wraps failures in AggregateException,
                    // which Unwrap removes so the retry check sees the underlying exception.
                    response = client.PostAsync(url, content).Result;
                }
                catch (Exception ex)
                {
                    throw Unwrap(ex);
                }

                using (response)
                {
                    string result = response.Content.ReadAsStringAsync().Result;
                    // At most the first 500 characters of the body are logged.
                    Logger.Info("TopSalesProducts response", "Status=" + ((int)response.StatusCode).ToString() + " " + response.StatusCode.ToString() + " | Body=" + (result.Length > 500 ? result.Substring(0, 500) : result));

                    // Checked before the status code, so a non-null text from
                    // FriendlyHtmlBodyMessage becomes the error message whatever the status was.
                    string friendly = ApiResponseParseHelper.FriendlyHtmlBodyMessage(result, "Bölgesel rapor");
                    if (friendly != null)
                        throw new Exception(friendly, new Exception("GARDATIX"));

                    // Only 200 OK is accepted. Any other status, other 2xx codes included, throws
                    // with the status name and up to 200 characters of the body.
                    if (response.StatusCode != HttpStatusCode.OK)
                        throw new Exception("Bir Hata oluştu: " + response.StatusCode.ToString() + " | Detay: " + (result.Length > 200 ? result.Substring(0, 200) : result), new Exception("GARDATIX"));

                    ResponseModel<TopSalesProductsJsonResponse> resultObj;
                    try
                    {
                        resultObj = JsonConvert.DeserializeObject<ResponseModel<TopSalesProductsJsonResponse>>(result);
                    }
                    catch (JsonException)
                    {
                        // A body that is not valid JSON gets the friendly text or a generic
                        // message. The "GARDATIX" inner keeps it eligible for retry.
                        throw new Exception(ApiResponseParseHelper.FriendlyHtmlBodyMessage(result, "Bölgesel rapor") ?? "Bölgesel rapor yanıtı okunamadı.", new Exception("GARDATIX"));
                    }

                    // The server's Message becomes the exception text, which
                    // ShouldRetryTopSalesFailure and Fetch then search for insufficient-data
                    // wording.
                    if (!resultObj.Success || resultObj.Result == null)
                        throw new Exception(resultObj.Message ?? "Rapor alınamadı.", new Exception("GARDATIX"));

                    // The returned object's DATE is replaced with the local time of receipt; the
                    // server value survives only in lastReportDate.
                    lastReportDate = resultObj.Result.DATE;
                    resultObj.Result.DATE = DateTime.Now;

                    return resultObj.Result;
                }
            }
        }
    }
}
