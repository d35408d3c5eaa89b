/*
 * Sends the program's license, password-reset and phone-verification requests to a license server
 * over HTTP and turns failures into Turkish messages for screens. Every request method builds its
 * own HttpClient or HttpWebRequest, blocks on the call (RunSync or .Result), and maps the status
 * code and JSON body to a model, null or an exception. Endpoint addresses come from the Api Urls
 * properties, which read a base-URL setting through ServerUrl on each access. License refresh
 * alone retries transient failures, logs each exchange to a temp file, and accepts a uuid even
 * from an error body. FormatUserError and FormatLoginError walk exception chains to build the
 * texts callers show.
 */
using Microsoft.Win32.TaskScheduler;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Windows.Forms;
using MelsaFen.Business.Models;
using MelsaFen.Data.utils;
using MelsaFen.Model;
using MelsaFen.Model.Api;
using MelsaFen.Model.Api.Request;
using MelsaFen.Model.Api.Response;

namespace MelsaFen.utils
{
    public class LicenseHelper
    {
      
        /// <summary>
        /// Blocks until the task finishes. GetAwaiter().GetResult() rethrows the task's own
        /// exception as is, not wrapped the way .Result wraps it. The catch only deals with a
        /// thrown AggregateException: it rethrows the single inner exception, or for several it
        /// throws one Exception whose message joins theirs with "; ", e.g. "A; B".
        /// </summary>
        private static void RunSync(System.Threading.Tasks.Task task)
        {
            try
            {
                task.ConfigureAwait(false).GetAwaiter().GetResult();
            }
            catch (AggregateException ae)
            {
                var inner = ae.Flatten().InnerExceptions;
                if (inner.Count == 1)
                    throw inner[0];
                throw new Exception(string.Join("; ", inner.Select(e => e.Message)));
            }
        }
        /// <summary>
        /// Same unwrapping as the void overload, but returns the task's result. The HttpClient
        /// paths that use it (Garnerix, verify, license control) therefore see HttpRequestException
        /// or TaskCanceledException directly instead of an AggregateException.
        /// </summary>
        private static T RunSync<T>(System.Threading.Tasks.Task<T> task)
        {
            try
            {
                return task.ConfigureAwait(false).GetAwaiter().GetResult();
            }
            catch (AggregateException ae)
            {
                var inner = ae.Flatten().InnerExceptions;
                if (inner.Count == 1)
                    throw inner[0];
                throw new Exception(string.Join("; ", inner.Select(e => e.Message)));
            }
        }

        /// <summary>InnerException zincirindeki mesajları birleştirir.</summary>
        internal static string FormatUserError(Exception ex)
        {
            // Builds one user-facing line from an exception chain, checked in this order. Network
            // send failures get a fixed Turkish text. An AggregateException is split and each part
            // is formatted recursively. HTTP and web exceptions get their message plus the direct
            // inner one. Any other specific message is used as is, and only the generic "One or
            // more errors occurred" text is replaced by the inner exception's formatting. Null
            // gives "".
            if (ex == null)
                return "";

            // The check runs on all messages of the chain joined by " | ". A wrapper that hides a
            // send failure in its inner exception therefore still lands here, e.g. "An error
            // occurred while sending the request. | Unable to connect to the remote server | ...".
            var chain = CollectExceptionMessages(ex);
            if (IsGenericHttpSendFailure(chain))
            {
                // Access-denied socket errors (Winsock 10013) get their own advice first, before
                // the generic text about internet and firewall.
                if (IsWindowsSocketAccessError(ex))
                    return "Windows ağ yuvası (port) erişim hatası. Bilgisayarı yeniden başlatın. " +
                           "Hyper-V / Docker / VPN kullanıyorsanız geçici port çakışması olabilir; yönetici CMD: net stop winnat && net start winnat";

                var generic = "Sunucuya bağlanılamadı (sms.license-host.example). İnternet bağlantınızı ve güvenlik duvarını kontrol edin.";
                // The innermost message holds the most concrete cause. Example: the chain "An
                // error occurred while sending the request. | Unable to connect to the remote
                // server | No connection could be made..." gives the generic text plus " Ayrıntı:
                // No connection could be made...".
                var inner = GetInnermostMessage(ex);
                if (!string.IsNullOrEmpty(inner) && chain.IndexOf(inner, StringComparison.OrdinalIgnoreCase) < 0)
                    return generic + " Ayrıntı: " + inner;
                // The detail is left off when the innermost text is itself a generic send-failure
                // phrase, or when it equals the whole chain, i.e. the chain has only that one
                // message.
                if (!string.IsNullOrEmpty(inner) && !IsGenericHttpSendFailure(inner) && inner != chain)
                    return generic + " Ayrıntı: " + inner;
                return generic;
            }

            // Reached only when the joined chain is not a send failure. Each flattened inner
            // exception is formatted on its own, blank and duplicate texts are dropped, and the
            // rest are joined with " — ". If nothing remains, the aggregate's own message is used.
            if (ex is AggregateException ae)
            {
                var parts = ae.Flatten().InnerExceptions
                    .Select(FormatUserError)
                    .Where(s => !string.IsNullOrWhiteSpace(s))
                    .Distinct()
                    .ToArray();
                return parts.Length > 0 ? string.Join(" — ", parts) : ex.Message;
            }

            // For HttpRequestException and WebException, the direct inner message is appended in
            // parentheses only when the outer message does not already contain it
            // (case-insensitive), giving "Outer (Inner)".
            if (ex is System.Net.Http.HttpRequestException || ex is System.Net.WebException)
            {
                var innerMsg = ex.InnerException != null ? (ex.InnerException.Message ?? "").Trim() : "";
                var mainMsg = (ex.Message ?? "").Trim();
                if (!string.IsNullOrEmpty(innerMsg) && mainMsg.IndexOf(innerMsg, StringComparison.OrdinalIgnoreCase) < 0)
                    return mainMsg + " (" + innerMsg + ")";
                return mainMsg;
            }

            // "One or more errors occurred" is the framework's generic wrapper text. A message
            // containing it is skipped so that the inner exception is formatted instead.
            if (!string.IsNullOrWhiteSpace(ex.Message) &&
                ex.Message.IndexOf("One or more errors occurred", StringComparison.OrdinalIgnoreCase) < 0)
            {
                return ex.Message;
            }

            if (ex.InnerException != null)
                return FormatUserError(ex.InnerException);

            return ex.Message;
        }

        /// <summary>Giriş ekranı: senaryoya göre Türkçe açıklama.</summary>
        public static string FormatLoginScenarioMessage(string rawMessage, bool isEkKasaTerminal)
        {
            // Maps a raw error text to a login-screen message. Blank input gives a fixed retry
            // text. WMI failures are tested before not-found, so they win when both match. Text
            // matching neither is returned trimmed and otherwise unchanged.
            var msg = (rawMessage ?? "").Trim();
            if (string.IsNullOrEmpty(msg))
                return "Beklenmeyen bir hata oluştu. Lütfen tekrar deneyin.";

            // "bulunamad" is the common stem of the Turkish not-found forms. "404" is matched
            // anywhere, so any text containing those digits counts, not only a status code.
            bool notFound = msg.IndexOf("not found", StringComparison.OrdinalIgnoreCase) >= 0
                         || msg.IndexOf("404", StringComparison.Ordinal) >= 0
                         || msg.IndexOf("bulunamad", StringComparison.OrdinalIgnoreCase) >= 0;

            // Korumalı / bozuk WMI — uygulama bug'ı DEĞİL, Windows tarafı
            bool wmiBroken = msg.IndexOf("Invalid class", StringComparison.OrdinalIgnoreCase) >= 0
                          || msg.IndexOf("Invalid namespace", StringComparison.OrdinalIgnoreCase) >= 0
                          || msg.IndexOf("Invalid query", StringComparison.OrdinalIgnoreCase) >= 0
                          || (msg.IndexOf("ManagementException", StringComparison.OrdinalIgnoreCase) >= 0
                              && msg.IndexOf("WMI", StringComparison.OrdinalIgnoreCase) >= 0);
            // The advice ends with the raw message after "Teknik:", so the original error stays
            // visible.
            if (wmiBroken)
            {
                return "Windows donanım bilgisi (WMI) okunamıyor (Invalid class).\n\n" +
                    "Bu uygulama hatası değil; bilgisayardaki WMI deposu bozulmuş olabilir.\n\n" +
                    "Yönetici CMD:\n  winmgmt /verifyrepository\n  winmgmt /salvagerepository\n" +
                    "Gerekirse bilgisayarı yeniden başlatıp TrendPOS’u tekrar açın.\n\n" +
                    "Destek: 0000 000 00 00\n\nTeknik: " + msg;
            }

            if (!notFound)
                return msg;

            // When isEkKasaTerminal is true, not-found text gets the advice listed in this
            // message: main PC running, remote access setting enabled, reachability on port 8443
            // and the pairing of this PC.
            if (isEkKasaTerminal)
            {
                return "Ana kasa sunucusunda oturum açılamadı (Not found).\n\n" +
                    "• Ana PC açık ve TrendPOS çalışıyor olmalı\n" +
                    "• Ayarlar → Uzaktan Erişim etkin olmalı\n" +
                    "• Aynı ağ / IP:8443 erişilebilir olmalı\n" +
                    "• Bu PC yanlışlıkla ek kasa olarak eşleştirilmiş olabilir\n\n" +
                    "Teknik: " + msg;
            }

            // Otherwise the not-found advice lists a missing firm record on the license server,
            // internet or DNS trouble, and a stale pairing in desktop-client.json, again with the
            // raw text appended.
            return "Sunucuda kayıt bulunamadı (Not found).\n\n" +
                "Olası nedenler:\n" +
                "• Lisans sunucusunda firma kaydı eksik (donanım/değişim sonrası)\n" +
                "• Geçici internet veya DNS sorunu\n" +
                "• AppData altında eski «ek kasa» eşleşmesi (desktop-client.json)\n\n" +
                "Destek: 0000 000 00 00\n\n" +
                "Teknik: " + msg;
        }

        /// <summary>InnerException zincirini senaryoya çevirir (giriş ekranı).</summary>
        public static string FormatLoginError(Exception ex, bool isEkKasaTerminal)
        {
            // Null gives "". FormatUserError may replace the chain's text, e.g. with the generic
            // send-failure line, so the direct inner message is added back after " | " when
            // missing. This lets the not-found and WMI checks downstream still see it. Example:
            // outer "Login failed" with inner "Not found" gives raw "Login failed | Not found",
            // which yields the not-found advice.
            if (ex == null)
                return "";

            var raw = FormatUserError(ex);
            if (ex.InnerException != null && !string.IsNullOrWhiteSpace(ex.InnerException.Message))
            {
                var inner = ex.InnerException.Message.Trim();
                if (raw.IndexOf(inner, StringComparison.OrdinalIgnoreCase) < 0)
                    raw = raw + " | " + inner;
            }

            return FormatLoginScenarioMessage(raw, isEkKasaTerminal);
        }

        /// <summary>
        /// Walks ex and every InnerException and keeps the trimmed non-blank messages. Exact
        /// duplicates are removed before joining with " | ". Null gives "".
        /// </summary>
        private static string CollectExceptionMessages(Exception ex)
        {
            if (ex == null)
                return "";
            var parts = new List<string>();
            for (var e = ex; e != null; e = e.InnerException)
            {
                if (!string.IsNullOrWhiteSpace(e.Message))
                    parts.Add(e.Message.Trim());
            }

            return string.Join(" | ", parts.Distinct());
        }

        /// <summary>
        /// Follows InnerException to the end and returns that exception's trimmed message, or ""
        /// for a null exception or null message.
        /// </summary>
        private static string GetInnermostMessage(Exception ex)
        {
            if (ex == null)
                return "";
            while (ex.InnerException != null)
                ex = ex.InnerException;
            return (ex.Message ?? "").Trim();
        }

        /// <summary>
        /// Matches the framework's English and Turkish send-failure texts by substring,
        /// case-insensitively, plus socket access-denied text. Blank input is never a match.
        /// </summary>
        private static bool IsGenericHttpSendFailure(string msg)
        {
            if (string.IsNullOrWhiteSpace(msg))
                return false;
            return msg.IndexOf("İstek gönderilirken", StringComparison.OrdinalIgnoreCase) >= 0
                || msg.IndexOf("An error occurred while sending the request", StringComparison.OrdinalIgnoreCase) >= 0
                || msg.IndexOf("Unable to connect to the remote server", StringComparison.OrdinalIgnoreCase) >= 0
                || msg.IndexOf("Uzak sunucuya bağlanılamıyor", StringComparison.OrdinalIgnoreCase) >= 0
                || msg.IndexOf("The request was aborted", StringComparison.OrdinalIgnoreCase) >= 0
                || msg.IndexOf("İstek iptal edildi", StringComparison.OrdinalIgnoreCase) >= 0
                || IsWindowsSocketAccessErrorText(msg);
        }

        /// <summary>
        /// True if any exception in the chain is a SocketException with AccessDenied, or has a
        /// message matching the access-denied text. A socket error wrapped under HTTP or web
        /// exceptions is therefore still found.
        /// </summary>
        private static bool IsWindowsSocketAccessError(Exception ex)
        {
            for (var e = ex; e != null; e = e.InnerException)
            {
                if (e is SocketException se && se.SocketErrorCode == SocketError.AccessDenied)
                    return true;
                if (IsWindowsSocketAccessErrorText(e.Message))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Matches the English and Turkish Windows wording for socket access denied, or the code
        /// "10013" anywhere in the message (ordinal match).
        /// </summary>
        private static bool IsWindowsSocketAccessErrorText(string msg)
        {
            if (string.IsNullOrWhiteSpace(msg))
                return false;
            return msg.IndexOf("Erişim izinlerince izin verilmeyen", StringComparison.OrdinalIgnoreCase) >= 0
                || msg.IndexOf("forbidden by its access permissions", StringComparison.OrdinalIgnoreCase) >= 0
                || msg.IndexOf("10013", StringComparison.Ordinal) >= 0;
        }

        /// <summary>
        /// Changes process-wide ServicePointManager state that every later HttpWebRequest in the
        /// process uses: the allowed TLS versions, no Expect: 100-continue handshake, no Nagle
        /// delay, and up to 20 connections per endpoint. It is called before each refresh attempt.
        /// </summary>
        private static void EnsureTlsForApiCalls()
        {
            System.Net.ServicePointManager.SecurityProtocol =
                System.Net.SecurityProtocolType.Tls |
                System.Net.SecurityProtocolType.Tls11 |
                System.Net.SecurityProtocolType.Tls12;
            System.Net.ServicePointManager.Expect100Continue = false;
            System.Net.ServicePointManager.UseNagleAlgorithm = false;
            System.Net.ServicePointManager.DefaultConnectionLimit = 20;
            try
            {
                // The callback accepts a server certificate only when there are no SSL policy
                // errors, and it replaces any callback already set in the process. A failure while
                // assigning it is swallowed, so the request still proceeds.
                System.Net.ServicePointManager.ServerCertificateValidationCallback =
                    (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
            }
            catch { /* ignore */ }
        }

        /// <summary>Sunucu 500 + SMTP mail hatası dönse bile gövdeden uuid çıkarır → yenileme başarılı sayılır.</summary>
        private static ResponseModel<RefreshLicenseResponse> TryParseRefreshLicenseResponse(string responseText)
        {
            // Returns null instead of throwing for blank text, an HTML page, or JSON that does not
            // fit the model. ParseRefreshLicenseResponse can then fall back to raw uuid
            // extraction. It uses ApiJsonSettings, the same settings as the refresh request.
            if (string.IsNullOrWhiteSpace(responseText) || LooksLikeHtmlResponse(responseText))
                return null;
            try
            {
                return JsonConvert.DeserializeObject<ResponseModel<RefreshLicenseResponse>>(responseText, ApiJsonSettings);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Appends one block per exchange to %TEMP%\FenriraLogger\refresh-license.log: timestamp,
        /// HTTP code, full request JSON and the response cut to 800 characters. Any IO error is
        /// swallowed, so logging never changes the refresh outcome.
        /// </summary>
        private static void LogRefreshLicenseExchange(string jsonRequest, string responseText, System.Net.HttpStatusCode status)
        {
            try
            {
                var logDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "FenriraLogger");
                if (!System.IO.Directory.Exists(logDir))
                    System.IO.Directory.CreateDirectory(logDir);
                var logPath = System.IO.Path.Combine(logDir, "refresh-license.log");
                var block = "[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "] HTTP " + (int)status +
                            "\r\nREQ: " + jsonRequest + "\r\nRES: " + TruncateForLog(responseText ?? "", 800) + "\r\n\r\n";
                System.IO.File.AppendAllText(logPath, block, System.Text.Encoding.UTF8);
            }
            catch { /* ignore */ }
        }

        /// <summary>
        /// Null gives "", and text up to max characters is only trimmed. Longer text keeps its
        /// first max characters, trimmed, plus "...". Example: 1000 characters with max 800 yields
        /// at most 800 characters followed by "...".
        /// </summary>
        private static string TruncateForLog(string s, int max)
        {
            if (string.IsNullOrEmpty(s) || s.Length <= max)
                return (s ?? "").Trim();
            return s.Substring(0, max).Trim() + "...";
        }

        /// <summary>
        /// Sends the COMPANYModel to the Garnerix new-license endpoint and returns the Result
        /// payload; failures surface as exceptions.
        /// </summary>
        internal static NewLicenseResponse GarnerixSendNewLicense(COMPANYModel company)
        {
            return GarnerixNewLicenseResponse(company, apiGarnerixNewLicenseUrl);
        }

        /// <summary>
        /// Serializes the company with default Json.NET settings (not ApiJsonSettings), logs the
        /// full body to a temp file, posts it and blocks through RunSync. Any status other than 200
        /// throws "Sunucu yanıtı: &lt;code&gt; - &lt;body&gt;". A body whose Success is false
        /// throws its Message.
        /// </summary>
        private static NewLicenseResponse GarnerixNewLicenseResponse(COMPANYModel company, string url)
        {
            using (HttpClient client = new HttpClient())
            {
                var jsonString = JsonConvert.SerializeObject(company);

                // Tam body'i DEBUG icin dosyaya yaz
                try
                {
                    // The full request body is appended to
                    // %TEMP%\FenriraLogger\license-request-body.txt on every call; IO errors are
                    // ignored.
                    var fullLogDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "FenriraLogger");
                    if (!System.IO.Directory.Exists(fullLogDir))
                        System.IO.Directory.CreateDirectory(fullLogDir);
                    System.IO.File.AppendAllText(
                        System.IO.Path.Combine(fullLogDir, "license-request-body.txt"),
                        "[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "] " + jsonString + "\r\n\r\n");
                }
                catch { }
                // This log line records only where the body was written, not the body itself.
                MelsaFen.Business.Logger.Info("Garnerix:NewLicense:RequestBody", "Tam body %TEMP%\\FenriraLogger\\license-request-body.txt'a yazildi");

                var content = new StringContent(jsonString, System.Text.Encoding.UTF8, "application/json");

                // ServicePointManager setting — sunucu HTTPS için
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;

                client.DefaultRequestHeaders.UserAgent.ParseAdd("MelsaFen/1.0");

                using (var httpResponse = RunSync(client.PostAsync(url, content)))
                {
                    string responseText = "";
                    // A failed body read leaves responseText empty, so the status check below
                    // still runs and reports the code.
                    try { responseText = RunSync(httpResponse.Content.ReadAsStringAsync()) ?? ""; }
                    catch { }

                    if (httpResponse.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        // The body is cut to 220 characters, both for the log line and for the
                        // thrown message.
                        var shortBody = TruncateForLog(responseText, 220);
                        MelsaFen.Business.Logger.Error("Garnerix:NewLicense_DoWork:HttpError",
                            "Status=" + (int)httpResponse.StatusCode + " " + httpResponse.StatusCode + " | Url=" + url + " | Body=" + shortBody);
                        throw new Exception("Sunucu yanıtı: " + (int)httpResponse.StatusCode + " - " + shortBody);
                    }

                    // result is the ResponseModel wrapper; its Result is what the caller receives.
                    var result = JsonConvert.DeserializeObject<ResponseModel<NewLicenseResponse>>(responseText);
                    MelsaFen.Business.Logger.Info("NewLicense_DoWork", " Result: " + result.Result + " Message: " + result.Message);
                    if (!result.Success)
                        throw new Exception(result.Message);
                    return result.Result;
                }
            }
        }

        /// <summary>
        /// Serializes the request with ApiJsonSettings (camelCase names) and posts it in up to five
        /// attempts, returning the server's uuid. Only exceptions accepted by
        /// IsTransientRefreshLicenseServerFailure are retried; any other propagates at once through
        /// the exception filter.
        /// </summary>
        internal static string SendRefreshLicense(RefreshLicenseRequest requestModel)
        {
            Exception last = null;
            for (int attempt = 1; attempt <= 5; attempt++)
            {
                try
                {
                    // Applied again on each attempt, so the TLS and certificate settings are in
                    // place for every request, whatever ran before it in the process.
                    EnsureTlsForApiCalls();
                    return RefreshLicenseViaWebRequest(JsonConvert.SerializeObject(requestModel, ApiJsonSettings), apiRefreshLicenseUrl);
                }
                catch (Exception ex) when (IsTransientRefreshLicenseServerFailure(ex))
                {
                    last = ex;
                    Business.Logger.Info("LicenseHelper.SendRefreshLicense",
                        "Deneme " + attempt + "/5 geçici hata, yeniden denenecek: " + TruncateForLog(ex.Message, 220));
                    // The wait grows linearly: 2 s after attempt 1, then 4 s, 6 s, and 8 s after
                    // attempt 4, with none after attempt 5. That is at most 20 s of waiting on top
                    // of the request timeouts.
                    if (attempt < 5)
                        System.Threading.Thread.Sleep(2000 * attempt);
                }
            }
            // After five transient failures the last one is rethrown, so the caller sees the final
            // server or network error.
            if (last != null)
                throw last;
            throw new Exception("Lisans yenileme isteği tamamlanamadı.");
        }

        /// <summary>CA/Cloudflare/sunucu anlık hataları — aynı bilgisayarda tekrar denenince çalışabilir.</summary>
        private static bool IsTransientRefreshLicenseServerFailure(Exception ex)
        {
            // Cancellations (an HttpClient timeout also surfaces as TaskCanceledException),
            // HttpRequestException and WebException count as transient outright. So do socket
            // access errors anywhere in the chain.
            if (ex == null)
                return false;
            if (ex is System.Threading.Tasks.TaskCanceledException || ex is OperationCanceledException)
                return true;
            if (ex is HttpRequestException || ex is System.Net.WebException)
                return true;
            if (IsWindowsSocketAccessError(ex))
                return true;

            // Other exceptions are judged by message. RefreshLicenseViaWebRequest throws "Sunucu
            // yanıtı: <code> ...", so codes 500, 502, 503 and 504 are retried and 4xx codes are
            // not. Any message mentioning SMTP is retried too. Its socket wrapper says "(10013)",
            // which the socket check above matches, so that case is retried as well.
            var m = ex.Message ?? "";
            if (m.IndexOf("Sunucu yanıtı: 500", StringComparison.Ordinal) >= 0) return true;
            if (m.IndexOf("Sunucu yanıtı: 502", StringComparison.Ordinal) >= 0) return true;
            if (m.IndexOf("Sunucu yanıtı: 503", StringComparison.Ordinal) >= 0) return true;
            if (m.IndexOf("Sunucu yanıtı: 504", StringComparison.Ordinal) >= 0) return true;
            if (m.IndexOf("SMTP", StringComparison.OrdinalIgnoreCase) >= 0) return true;
            return false;
        }

        /// <summary>
        /// Posts the JSON with HttpWebRequest, and a successful response goes to
        /// ParseRefreshLicenseResponse. A WebException from GetResponse, which HttpWebRequest
        /// raises for error statuses, becomes the uuid if the error body carries one. Otherwise it
        /// becomes an exception whose message drives the retry decision.
        /// </summary>
        private static string RefreshLicenseViaWebRequest(string json, string url)
        {
            var request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/json; charset=utf-8";
            request.Accept = "application/json";
            // Both timeouts are 120000 ms, i.e. two minutes: one for getting the response, one for
            // reading and writing the streams.
            request.Timeout = 120000;
            request.ReadWriteTimeout = 120000;
            request.UserAgent = "MelsaFen/1.0";
            // Keep-alive is off, so each attempt opens a new connection.
            request.KeepAlive = false;
            request.AllowAutoRedirect = true;
            request.AutomaticDecompression = System.Net.DecompressionMethods.GZip | System.Net.DecompressionMethods.Deflate;
            request.ProtocolVersion = System.Net.HttpVersion.Version11;

            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(json);
            // ContentLength must be set before GetRequestStream. It is the UTF-8 byte count, which
            // exceeds json.Length when the text has non-ASCII letters such as Turkish ones.
            request.ContentLength = bytes.Length;
            // GetRequestStream sits outside the try, so a connection failure here escapes as a raw
            // WebException, which SendRefreshLicense still treats as transient.
            using (var stream = request.GetRequestStream())
                stream.Write(bytes, 0, bytes.Length);

            try
            {
                using (var response = (System.Net.HttpWebResponse)request.GetResponse())
                using (var reader = new System.IO.StreamReader(response.GetResponseStream() ?? System.IO.Stream.Null, System.Text.Encoding.UTF8))
                {
                    var text = reader.ReadToEnd();
                    return ParseRefreshLicenseResponse(json, text, response.StatusCode);
                }
            }
            catch (System.Net.WebException webEx)
            {
                string errText = "";
                // Without an HTTP response and without a socket inner exception, status stays 500
                // and errText stays empty. The message below then reads "Sunucu yanıtı: 500
                // InternalServerError." and is retried as a 5xx.
                var status = System.Net.HttpStatusCode.InternalServerError;
                if (webEx.Response is System.Net.HttpWebResponse errResp)
                {
                    status = errResp.StatusCode;
                    using (var errReader = new System.IO.StreamReader(errResp.GetResponseStream() ?? System.IO.Stream.Null, System.Text.Encoding.UTF8))
                        errText = errReader.ReadToEnd();
                }

                LogRefreshLicenseExchange(json, errText, status);

                // An error response whose JSON still carries a uuid is treated as success, as with
                // a 500 caused by a mail error.
                var uuidFromError = TryExtractRefreshUuid(errText);
                if (!string.IsNullOrEmpty(uuidFromError))
                    return uuidFromError;

                // Any SocketException as the direct inner exception gets the access-denied text
                // with "(10013)", whatever its actual socket error code.
                if (webEx.InnerException is System.Net.Sockets.SocketException || IsWindowsSocketAccessError(webEx))
                    throw new Exception("Windows ağ yuvası erişim hatası (10013). Bilgisayarı yeniden başlatmayı deneyin.", webEx);

                // The format "Sunucu yanıtı: <code> <name>. <body up to 300>" is what
                // IsTransientRefreshLicenseServerFailure matches on, so changing it changes retry
                // behavior.
                throw new Exception("Sunucu yanıtı: " + (int)status + " " + status + ". " + TruncateForLog(errText, 300), webEx);
            }
        }

        /// <summary>HTTP gövdesini parse eder; uuid varsa (500 dahil) tamamlanmış isteklik sayılır.</summary>
        private static string ParseRefreshLicenseResponse(string jsonRequest, string responseText, System.Net.HttpStatusCode status)
        {
            // Logs first, then tries these outcomes in order. A typed parse with Success and a
            // uuid returns that uuid. Otherwise raw uuid extraction ignores both Success and
            // status. After that, a status other than 200 throws with the body, unparsable JSON
            // throws, and a rejected or uuid-less result throws the server's Message or a default
            // text.
            LogRefreshLicenseExchange(jsonRequest, responseText, status);

            var result = TryParseRefreshLicenseResponse(responseText);
            if (result != null && result.Success && result.Result != null && !string.IsNullOrEmpty(result.Result.Uuid))
                return result.Result.Uuid;

            // Reached when Success is false or the typed parse failed. For example,
            // {"success":false,"result":{"uuid":"x"}} still returns "x".
            var uuidFromRaw = TryExtractRefreshUuid(responseText);
            if (!string.IsNullOrEmpty(uuidFromRaw))
                return uuidFromRaw;

            // Only HTTP 200 passes here; another success code such as 201 without a uuid is
            // reported as "Sunucu yanıtı: 201 Created.".
            if (status != System.Net.HttpStatusCode.OK)
            {
                var body = string.IsNullOrWhiteSpace(responseText)
                    ? ""
                    : " " + TruncateForLog(responseText, 300);
                throw new Exception("Sunucu yanıtı: " + (int)status + " " + status + "." + body);
            }

            if (result == null)
                throw new Exception("Sunucudan geçersiz yanıt alındı (JSON).");

            if (!result.Success || result.Result == null || string.IsNullOrEmpty(result.Result.Uuid))
                throw new Exception(string.IsNullOrEmpty(result.Message)
                    ? "Lisans yenileme reddedildi veya takip numarası (UUID) alınamadı."
                    : result.Message);

            return result.Result.Uuid;
        }

        /// <summary>
        /// Reads the uuid straight from the JSON tree, trying result.uuid, then Result.Uuid, then
        /// result.Uuid, with case-sensitive property names. Blank, HTML, malformed or non-object
        /// JSON (where the string indexer throws) all yield null, as does a blank uuid.
        /// </summary>
        private static string TryExtractRefreshUuid(string responseText)
        {
            if (string.IsNullOrWhiteSpace(responseText) || LooksLikeHtmlResponse(responseText))
                return null;
            try
            {
                var jo = Newtonsoft.Json.Linq.JToken.Parse(responseText);
                var u = jo["result"]?["uuid"]?.ToString()
                        ?? jo["Result"]?["Uuid"]?.ToString()
                        ?? jo["result"]?["Uuid"]?.ToString();
                return string.IsNullOrWhiteSpace(u) ? null : u.Trim();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Appends the uuid as a query parameter to the verify URL and returns the whole
        /// ResponseModel; failures are thrown.
        /// </summary>
        internal static ResponseModel<CheckVerifyResponse> SendVerifyLicense(string uuid)
        {
            return VerifyLicense(apiVerifyLicenseUrl + string.Format("?uuid={0}", uuid));
        }

        /// <summary>
        /// Posts with no body and a two-minute timeout, blocking through RunSync. A non-200 status
        /// throws with code, reason phrase and up to 300 body characters. Null JSON and Success
        /// false also throw, so a returned model always has Success true.
        /// </summary>
        private static ResponseModel<CheckVerifyResponse> VerifyLicense(string url)
        {
            using (HttpClient client = new HttpClient())
            {
                // Lisans sunucusu yavaş yanıt verebiliyor
                client.Timeout = TimeSpan.FromMinutes(2);
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
                client.DefaultRequestHeaders.UserAgent.ParseAdd("MelsaFen/1.0");
                var response = client.PostAsync(url, null);
                using (var httpResponse = RunSync(response))
                {
                    var responseText = RunSync(httpResponse.Content.ReadAsStringAsync());
                    if (httpResponse.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        var body = string.IsNullOrWhiteSpace(responseText)
                            ? ""
                            : " " + TruncateForLog(responseText, 300);
                        throw new Exception("Sunucu yanıtı: " + (int)httpResponse.StatusCode + " " + httpResponse.ReasonPhrase + "." + body);
                    }
                    var result = JsonConvert.DeserializeObject<ResponseModel<CheckVerifyResponse>>(responseText);
                    if (result == null)
                        throw new Exception("Sunucudan geçersiz yanıt alındı (JSON).");
                    if (!result.Success)
                        throw new Exception(string.IsNullOrEmpty(result.Message) ? "Lisans doğrulama başarısız." : result.Message);
                    return result;
                }
            }
        }

        /// <summary>
        /// Posts the COMPANY to the new-license endpoint and returns the payload from the response
        /// wrapper.
        /// </summary>
        internal static NewLicenseResponse SendNewLicense(COMPANY company)
        {
            return NewLicenseResponse(company, apiNewLicenseUrl);
        }

        /// <summary>
        /// Blocks with .Result, so transport failures arrive as AggregateException, a shape
        /// FormatUserError handles. The body is deserialized whatever the status. The status only
        /// sets the wrapper's Success, and the caller receives result.Result.
        /// </summary>
        private static NewLicenseResponse NewLicenseResponse(COMPANY company, string url)
        {
            using (HttpClient client = new HttpClient())
            {
                var content = new StringContent(JsonConvert.SerializeObject(company), System.Text.Encoding.UTF8, "application/json");
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
                client.DefaultRequestHeaders.UserAgent.ParseAdd("MelsaFen/1.0");
                var response = client.PostAsync(url, content);
                using (var httpResponse = response.Result)
                {
                    var result = JsonConvert.DeserializeObject<ResponseModel<NewLicenseResponse>>(httpResponse.Content.ReadAsStringAsync().Result);

                    if (httpResponse.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        result.Success = true;
                    }
                    else
                    {
                        result.Success = false;
                    }
                    return result.Result;
                }
            }
        }

        /// <summary>
        /// Asks the license-control endpoint about the company and returns the payload, or null.
        /// </summary>
        internal static NewLicenseResponse SendLicenseControl(COMPANY company)
        {
            return LicenseControlResponse(company, apiLicenseControlUrl);
        }

        /// <summary>
        /// Every negative outcome returns null rather than throwing: 404, "not found" anywhere in
        /// the body, any other non-200 status, null JSON, or Success false or a missing Result.
        /// Only network failures from RunSync throw. Not-found cases are logged as Info and the
        /// rest as Error.
        /// </summary>
        private static NewLicenseResponse LicenseControlResponse(COMPANY company, string url)
        {
            using (HttpClient client = new HttpClient())
            {
                var content = new StringContent(JsonConvert.SerializeObject(company), System.Text.Encoding.UTF8, "application/json");
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
                client.DefaultRequestHeaders.UserAgent.ParseAdd("MelsaFen/1.0");
                var response = client.PostAsync(url, content);
                using (var httpResponse = RunSync(response))
                {
                    string responseText = RunSync(httpResponse.Content.ReadAsStringAsync()) ?? "";

                    // The body check runs together with the status check, so even a 200 body
                    // containing "not found" anywhere gives null.
                    if (httpResponse.StatusCode == System.Net.HttpStatusCode.NotFound ||
                        responseText.IndexOf("not found", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        MelsaFen.Business.Logger.Info("LicenseHelper:LicenseControl",
                            "Kayıt bulunamadı (404) — giriş engellenmez. companyId=" + (company?.ID ?? "<null>") +
                            " | " + TruncateForLog(responseText, 180));
                        return null;
                    }

                    if (httpResponse.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        MelsaFen.Business.Logger.Error("LicenseHelper:LicenseControl",
                            "HTTP " + (int)httpResponse.StatusCode + " | " + TruncateForLog(responseText, 220));
                        return null;
                    }

                    var result = JsonConvert.DeserializeObject<ResponseModel<NewLicenseResponse>>(responseText);
                    if (result == null)
                    {
                        MelsaFen.Business.Logger.Error("LicenseHelper:LicenseControl", "Geçersiz JSON yanıtı.");
                        return null;
                    }

                    if (!result.Success || result.Result == null)
                    {
                        // A failure whose Message contains the English or Turkish not-found
                        // wording is logged as Info; any other failure is logged as Error. Both
                        // return null.
                        var msgRaw = (result.Message ?? "").Trim();
                        if (msgRaw.IndexOf("not found", StringComparison.OrdinalIgnoreCase) >= 0 ||
                            msgRaw.IndexOf("bulunamad", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            MelsaFen.Business.Logger.Info("LicenseHelper:LicenseControl",
                                "API Not found — giriş engellenmez. companyId=" + (company?.ID ?? "<null>"));
                            return null;
                        }
                        MelsaFen.Business.Logger.Error("LicenseHelper:LicenseControl", "Başarısız: " + msgRaw);
                        return null;
                    }

                    return result.Result;
                }
            }
        }

        /// <summary>
        /// Posts the reset request and always returns a ForgotPasswordModel. Problems are reported
        /// through Success and Error rather than exceptions, except transport failures from
        /// .Result, which throw as AggregateException.
        /// </summary>
        internal static ForgotPasswordModel SendForgotPassword(SendForgotPasswordModel sendForgotPasswordModel)
        {
            return ForgotPasswordControlResponse(sendForgotPasswordModel, apiFenriRaforgotpasswordUrl);
        }

        private static ForgotPasswordModel ForgotPasswordControlResponse(SendForgotPasswordModel sendForgotPasswordModel, string url)
        {
            using (HttpClient client = new HttpClient())
            {
                var content = new StringContent(JsonConvert.SerializeObject(sendForgotPasswordModel), System.Text.Encoding.UTF8, "application/json");
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
                client.DefaultRequestHeaders.UserAgent.ParseAdd("MelsaFen/1.0");
                var response = client.PostAsync(url, content);
                using (var httpResponse = response.Result)
                {
                    string responseText = "";
                    // A failed body read is swallowed and leaves "", so the status-based error
                    // text still gets built.
                    try { responseText = httpResponse.Content.ReadAsStringAsync().Result ?? ""; }
                    catch { }

                    ForgotPasswordModel result = null;
                    Exception parseEx = null;
                    // HTML bodies are detected before parsing and never handed to Json.NET.
                    bool htmlBody = LooksLikeHtmlResponse(responseText);
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(responseText) && !htmlBody)
                            result = JsonConvert.DeserializeObject<ForgotPasswordModel>(responseText);
                    }
                    catch (Exception ex) { parseEx = ex; }

                    // A null or failed parse still yields an empty model, so the caller always
                    // gets a non-null object.
                    if (result == null)
                        result = new ForgotPasswordModel();

                    // On a 200 with valid JSON the server's own Success is kept as is; otherwise
                    // Success is forced to false.
                    if (httpResponse.StatusCode != System.Net.HttpStatusCode.OK || parseEx != null || htmlBody)
                    {
                        result.Success = false;
                        // Text the server supplied in Error or Message is kept. A local text is
                        // added only when both are blank, chosen in the order HTML page, then
                        // status, then parse error. Example: a 502 HTML error page gives the
                        // "cannot respond" text ending with "(HTTP 502)".
                        if (string.IsNullOrWhiteSpace(result.Error) && string.IsNullOrWhiteSpace(result.Message))
                        {
                            if (htmlBody)
                            {
                                result.Error = "Sunucu şu anda şifre sıfırlama isteklerine yanıt veremiyor. "
                                    + "Lütfen daha sonra tekrar deneyiniz veya destek ekibiyle iletişime geçiniz. "
                                    + "(HTTP " + (int)httpResponse.StatusCode + ")";
                            }
                            else if (httpResponse.StatusCode != System.Net.HttpStatusCode.OK)
                            {
                                var body = TruncateForLog(responseText, 220);
                                result.Error = "Sunucu yanıtı: " + (int)httpResponse.StatusCode + " " + httpResponse.StatusCode
                                    + (string.IsNullOrEmpty(body) ? "" : " | " + body);
                            }
                            else
                            {
                                result.Error = "Sunucu yanıtı parse edilemedi" + (parseEx != null ? ": " + parseEx.Message : ".");
                            }
                        }
                        // Logged whenever a failure is detected, with up to 400 body characters.
                        MelsaFen.Business.Logger.Error("LicenseHelper.ForgotPassword:HttpFail",
                            "Status=" + (int)httpResponse.StatusCode + " | HtmlBody=" + htmlBody + " | Url=" + url
                            + " | Body=" + TruncateForLog(responseText, 400));
                    }
                    return result;
                }
            }
        }

        /// <summary>Sunucu JSON yerine HTML (Cloudflare/Nginx hata sayfası) döndürdüğünde JSON parse patlamasını önler.</summary>
        private static bool LooksLikeHtmlResponse(string body)
        {
            // Ignores leading whitespace. Text starting with "<!" (e.g. <!DOCTYPE), with "<html",
            // or with '<' and containing "<head" counts as HTML. JSON starting with '{' or '[' and
            // blank input return false.
            if (string.IsNullOrWhiteSpace(body)) return false;
            var trimmed = body.TrimStart();
            if (trimmed.StartsWith("<!", StringComparison.OrdinalIgnoreCase)) return true;
            if (trimmed.StartsWith("<html", StringComparison.OrdinalIgnoreCase)) return true;
            if (trimmed.Length > 0 && trimmed[0] == '<' && trimmed.IndexOf("<head", StringComparison.OrdinalIgnoreCase) >= 0)
                return true;
            return false;
        }

        internal static ForgotPasswordModel CheckForgotPasswordCode(CheckForgotPasswordModel checkForgotPasswordCode)
        {
            // Checks the reset code; the result has the same shape as SendForgotPassword's.
            return CodeForgotPasswordControlResponse(checkForgotPasswordCode, apiCheckCodeforgotpasswordUrl);
        }

        private static ForgotPasswordModel CodeForgotPasswordControlResponse(CheckForgotPasswordModel checkForgotPasswordCode, string url)
        {
            // Same flow as ForgotPasswordControlResponse: a non-null model comes back for any
            // status or body, and transport failures throw as AggregateException. Only the HTML
            // message text and the log tag differ.
            using (HttpClient client = new HttpClient())
            {
                var content = new StringContent(JsonConvert.SerializeObject(checkForgotPasswordCode), System.Text.Encoding.UTF8, "application/json");
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
                client.DefaultRequestHeaders.UserAgent.ParseAdd("MelsaFen/1.0");
                var response = client.PostAsync(url, content);
                using (var httpResponse = response.Result)
                {
                    string responseText = "";
                    try { responseText = httpResponse.Content.ReadAsStringAsync().Result ?? ""; }
                    catch { }

                    ForgotPasswordModel result = null;
                    Exception parseEx = null;
                    bool htmlBody = LooksLikeHtmlResponse(responseText);
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(responseText) && !htmlBody)
                            result = JsonConvert.DeserializeObject<ForgotPasswordModel>(responseText);
                    }
                    catch (Exception ex) { parseEx = ex; }

                    if (result == null)
                        result = new ForgotPasswordModel();

                    if (httpResponse.StatusCode != System.Net.HttpStatusCode.OK || parseEx != null || htmlBody)
                    {
                        result.Success = false;
                        if (string.IsNullOrWhiteSpace(result.Error) && string.IsNullOrWhiteSpace(result.Message))
                        {
                            if (htmlBody)
                            {
                                result.Error = "Sunucu şu anda onay kodu doğrulamasına yanıt veremiyor. "
                                    + "Lütfen daha sonra tekrar deneyiniz veya destek ekibiyle iletişime geçiniz. "
                                    + "(HTTP " + (int)httpResponse.StatusCode + ")";
                            }
                            else if (httpResponse.StatusCode != System.Net.HttpStatusCode.OK)
                            {
                                var body = TruncateForLog(responseText, 220);
                                result.Error = "Sunucu yanıtı: " + (int)httpResponse.StatusCode + " " + httpResponse.StatusCode
                                    + (string.IsNullOrEmpty(body) ? "" : " | " + body);
                            }
                            else
                            {
                                result.Error = "Sunucu yanıtı parse edilemedi" + (parseEx != null ? ": " + parseEx.Message : ".");
                            }
                        }
                        MelsaFen.Business.Logger.Error("LicenseHelper.CheckForgotPassword:HttpFail",
                            "Status=" + (int)httpResponse.StatusCode + " | HtmlBody=" + htmlBody + " | Url=" + url
                            + " | Body=" + TruncateForLog(responseText, 400));
                    }
                    return result;
                }
            }
        }

        internal static CompanyOwnerModel SendCompanyOwner(SendCompanyOwnerModel sendCompanyOwnerModel)
        {
            // Sends the owner-phone request and returns the deserialized model.
            return CompanyOwnerControlResponse(sendCompanyOwnerModel, apiSendCompanyOwnerUrl);
        }

        private static CompanyOwnerModel CompanyOwnerControlResponse(SendCompanyOwnerModel checkForgotPasswordCode, string url)
        {
            // Deserializes whatever body arrives, then sets is_success from the HTTP status alone,
            // overwriting any value from the JSON. Blocking uses .Result, so network errors
            // surface as AggregateException.
            using (HttpClient client = new HttpClient())
            {
                var content = new StringContent(JsonConvert.SerializeObject(checkForgotPasswordCode), System.Text.Encoding.UTF8, "application/json");
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
                client.DefaultRequestHeaders.UserAgent.ParseAdd("MelsaFen/1.0");
                var response = client.PostAsync(url, content);
                using (var httpResponse = response.Result)
                {
                    var result = JsonConvert.DeserializeObject<CompanyOwnerModel>(httpResponse.Content.ReadAsStringAsync().Result);

                    if (httpResponse.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        result.is_success = true;
                    }
                    else
                    {
                        result.is_success = false;
                    }
                    return result;
                }
            }
        }

        internal static CompanyOwnerModel CheckOwnerCodeControl(CheckForgotPasswordModel checkCompanyOwnerCode)
        {
            // Posts the owner verification code; the result is handled the same way as in
            // CompanyOwnerControlResponse.
            return CodeOwnerControlResponse(checkCompanyOwnerCode, apiCheckCompanyOwnerUrl);
        }

        private static CompanyOwnerModel CodeOwnerControlResponse(CheckForgotPasswordModel checkForgotPasswordCode, string url)
        {
            using (HttpClient client = new HttpClient())
            {
                var content = new StringContent(JsonConvert.SerializeObject(checkForgotPasswordCode), System.Text.Encoding.UTF8, "application/json");
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
                client.DefaultRequestHeaders.UserAgent.ParseAdd("MelsaFen/1.0");
                var response = client.PostAsync(url, content);

                using (var httpResponse = response.Result)
                {
                    var result = JsonConvert.DeserializeObject<CompanyOwnerModel>(httpResponse.Content.ReadAsStringAsync().Result);

                    // is_success reflects only whether the status was 200.
                    if (httpResponse.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        result.is_success = true;
                    }
                    else
                    {
                        result.is_success = false;
                    }
                    return result;
                }
            }
        }

        internal static CompanyOwnerModel SendInstallerPerson(SendInstallerModel sendInstallerModel)
        {
            // Sends the installer-phone request; the response maps to CompanyOwnerModel.
            return InstallerControlResponse(sendInstallerModel, apiSendInstallerUrl);
        }

        private static CompanyOwnerModel InstallerControlResponse(SendInstallerModel checkForgotPasswordCode, string url)
        {
            using (HttpClient client = new HttpClient())
            {
                var content = new StringContent(JsonConvert.SerializeObject(checkForgotPasswordCode), System.Text.Encoding.UTF8, "application/json");
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
                client.DefaultRequestHeaders.UserAgent.ParseAdd("MelsaFen/1.0");
                var response = client.PostAsync(url, content);

                using (var httpResponse = response.Result)
                {
                    var result = JsonConvert.DeserializeObject<CompanyOwnerModel>(httpResponse.Content.ReadAsStringAsync().Result);

                    // Same pattern as the owner request: the body becomes a CompanyOwnerModel and
                    // is_success follows status 200.
                    if (httpResponse.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        result.is_success = true;
                    }
                    else
                    {
                        result.is_success = false;
                    }
                    return result;
                }
            }
        }

        internal static CompanyOwnerModel CheckInstallerCodeControl(CheckInstallerControlModel checkInstallerCode)
        {
            // Posts the installer verification code; is_success again comes from the status alone.
            return CodeInstallerControlResponse(checkInstallerCode, apiCheckInstallerUrl);
        }

        private static CompanyOwnerModel CodeInstallerControlResponse(CheckInstallerControlModel checkInstallerCode, string url)
        {
            using (HttpClient client = new HttpClient())
            {
                var content = new StringContent(JsonConvert.SerializeObject(checkInstallerCode), System.Text.Encoding.UTF8, "application/json");
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
                client.DefaultRequestHeaders.UserAgent.ParseAdd("MelsaFen/1.0");
                var response = client.PostAsync(url, content);
                using (var httpResponse = response.Result)
                {
                    var result = JsonConvert.DeserializeObject<CompanyOwnerModel>(httpResponse.Content.ReadAsStringAsync().Result);

                    // Any non-200 status sets is_success to false, whatever the JSON contained.
                    if (httpResponse.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        result.is_success = true;
                    }
                    else
                    {
                        result.is_success = false;
                    }
                    return result;
                }
            }
        }

        /// <summary>
        /// Serializes property names in camelCase, e.g. Uuid becomes "uuid". Only the
        /// refresh-license request and its typed response parse use these settings.
        /// </summary>
        private static readonly JsonSerializerSettings ApiJsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
        };

        /// <summary>
        /// Sunucu adresi ayarı: SETTINGS tablosunda [key] doluysa adresin kökü (şema, sunucu, port) onunla
        /// değişir; yoksa (ya da veritabanı okunamazsa) koddaki adres.
        /// </summary>
        internal static string ServerUrl(string key, string url)
        {
            string baseUrl;
            try { baseUrl = (new DBOperations().GetSetting(key) ?? "").Trim().TrimEnd('/'); }
            catch (Exception) { baseUrl = ""; }
            return baseUrl.Length == 0 ? url : baseUrl + new Uri(url).PathAndQuery;
        }

        #region Api Urls

        /// <summary>
        /// Every URL here is an expression-bodied property, so each access calls ServerUrl and
        /// reads LICENSE_SERVER_BASEURL again. A changed setting takes effect on the next request
        /// without a restart. All endpoints share that one key.
        /// </summary>
        private static string apiRefreshLicenseUrl => ServerUrl("LICENSE_SERVER_BASEURL", "https://sms.license-host.example/api/license/refreshLicense");

        
        private static string apiVerifyLicenseUrl => ServerUrl("LICENSE_SERVER_BASEURL", "https://sms.license-host.example/api/license/checkVerify");

        
        private static string apiNewLicenseUrl => ServerUrl("LICENSE_SERVER_BASEURL", "https://sms.license-host.example/api/license/newLicense");
        
        private static string apiLicenseControlUrl => ServerUrl("LICENSE_SERVER_BASEURL", "https://sms.license-host.example/api/license/LicenseControl");

        /// <summary>
        /// The Garnerix endpoint sits under its own API path but follows the same base-URL setting.
        /// </summary>
        private static string apiGarnerixNewLicenseUrl => ServerUrl("LICENSE_SERVER_BASEURL", "https://sms.license-host.example/api/Garnerix/GarnerixNewLicence");
        
        /// <summary>
        /// The two authentication endpoints pair up: forgotpassword sends a code, and
        /// forgotpasswordcheck verifies it.
        /// </summary>
        private static string apiFenriRaforgotpasswordUrl => ServerUrl("LICENSE_SERVER_BASEURL", "https://sms.license-host.example/api/authentication/forgotpassword");
        
        private static string apiCheckCodeforgotpasswordUrl => ServerUrl("LICENSE_SERVER_BASEURL", "https://sms.license-host.example/api/authentication/forgotpasswordcheck");

        /// <summary>
        /// The four InventoryRegistration endpoints serve the owner and installer phone checks,
        /// each as a send-then-check pair.
        /// </summary>
        private static string apiSendCompanyOwnerUrl => ServerUrl("LICENSE_SERVER_BASEURL", "https://sms.license-host.example/api/InventoryRegistration/ClientPhoneControl");

        private static string apiCheckCompanyOwnerUrl => ServerUrl("LICENSE_SERVER_BASEURL", "https://sms.license-host.example/api/InventoryRegistration/ClientPhoneControlCheck");

        private static string apiSendInstallerUrl => ServerUrl("LICENSE_SERVER_BASEURL", "https://sms.license-host.example/api/InventoryRegistration/InstallerPhoneControl");

        private static string apiCheckInstallerUrl => ServerUrl("LICENSE_SERVER_BASEURL", "https://sms.license-host.example/api/InventoryRegistration/InstallerPhoneControlCheck");
        #endregion
    }
}
