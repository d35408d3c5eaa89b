/*
 * Posts a request as JSON to an endpoint taken from LicenseHelper.ServerUrl, with a built-in
 * default, and unwraps the ResponseModel envelope. Errors raised by the HTTP status or envelope
 * checks carry an inner exception with the message "GARDATIX" and are passed to the caller. Other
 * exceptions lead to one more attempt.
 */
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using MelsaFen.Model.Api;
using MelsaFen.Model.Api.Request;
using MelsaFen.Model.Api.Response;

namespace MelsaFen.utils
{
    internal class PrCustomerPoolHelper
    {
        /// <summary>
        /// Evaluated on every access, so a change in the configured value takes effect on the next
        /// call.
        /// </summary>
        private static string apiPrCustomerPoolControlUrl => LicenseHelper.ServerUrl("PRCUSTOMERPOOL_BASEURL", @"https://sms-service.example/api/PrCustomerPool/PrCustomerPool");

        internal static PrCustomerPoolResponse SendPrCustomerPool(PrCustomerPoolRequest request)
        {
            try
            {
                return PrCustomerPoolRes(request, apiPrCustomerPoolControlUrl);
            }
            catch (Exception e)
            {
                // Only the status and envelope checks below tag errors this way; they are rethrown
                // without a retry.
                if (e.InnerException.Message == "GARDATIX")
                    throw e;

                // The second attempt has no catch of its own, so a second failure reaches the
                // caller.
                return PrCustomerPoolRes(request, apiPrCustomerPoolControlUrl);
            }
        }

        /// <summary>
        /// Blocks on .Result for both the post and the body read. A non-200 status, or an envelope
        /// with Success false or a null Result, throws with the "GARDATIX" marker; in the second
        /// case the exception carries the server's message.
        /// </summary>
        private static PrCustomerPoolResponse PrCustomerPoolRes(PrCustomerPoolRequest request, string url)
        {
            using (var client = new HttpClient())
            {
                StringContent httpContent = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");

                using (HttpResponseMessage response = client.PostAsync(url, httpContent).Result)
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        throw new Exception("Bir Hata oluştu.", new Exception("GARDATIX"));
                    }

                    var responseInfo = JsonConvert.DeserializeObject<ResponseModel<PrCustomerPoolResponse>>(response.Content.ReadAsStringAsync().Result);
                    if (!responseInfo.Success || responseInfo.Result == null)
                    {
                        throw new Exception(responseInfo.Message, new Exception("GARDATIX"));
                    }

                    return responseInfo.Result;
                }
            }
        }
    }
}
