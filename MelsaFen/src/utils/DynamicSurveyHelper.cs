/*
 * Fetches the active surveys for a company from a remote HTTP API and posts survey answers back,
 * both as JSON over one shared static HttpClient. The public-facing Helper methods call the
 * private request methods and repeat a failed call once. A non-OK HTTP status is instead raised
 * with the "GARDATIX" inner exception and passed straight to the caller. Both requests block on
 * .Result.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using static MelsaFen.Model.Api.Response.DynamicSurveyResponse;

namespace MelsaFen.utils
{
    class DynamicSurveyHelper
    {
        /// <summary>
        /// One static client is reused by every request in this class.
        /// </summary>
        static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// These URLs are expression-bodied, so LicenseHelper.ServerUrl is called again on every
        /// access. The second argument is the address passed along with the "SURVEY_BASEURL" key.
        /// </summary>
        static string apiGetActiveSurveysForLocationUrl => LicenseHelper.ServerUrl("SURVEY_BASEURL", "https://survey-api.example/api/DynamicSurvey/GetActiveSurveysForLocation");
        static string apiSaveAnswersForSurveyUrl => LicenseHelper.ServerUrl("SURVEY_BASEURL", "https://survey-api.example/api/DynamicSurvey/SaveAnswersForSurvey");


        /// <summary>
        /// Retries GetSurveys once on any failure except a non-OK status, which is marked by an
        /// inner exception with message "GARDATIX" and is rethrown. A failure in the retry propagates.
        /// </summary>
        internal static List<Survey> GetSurveysHelper(string companyId)
        {
            try
            {
                return GetSurveys(companyId, apiGetActiveSurveysForLocationUrl);
            }
            catch (Exception ex)
            {
                if (ex.InnerException?.Message == "GARDATIX")
                {
                    throw ex;
                }
                return GetSurveys(companyId, apiGetActiveSurveysForLocationUrl);
            }

        }
        /// <summary>
        /// Uses the same retry rule as GetSurveysHelper. A transport failure on the first attempt
        /// causes the answers to be posted a second time.
        /// </summary>
        internal static byte SendAnswerForSurveyHelper(string companyId, List<MelsaFen.Model.Api.Response.DynamicSurveyResponse.SurveyResult> results)
        {
            try
            {
                return SendAnswerForSurvey(companyId, results, apiSaveAnswersForSurveyUrl);
            }
            catch (Exception ex)
            {
                if (ex.InnerException?.Message == "GARDATIX")
                {
                    throw ex;
                }
                return SendAnswerForSurvey(companyId, results, apiSaveAnswersForSurveyUrl);
            }
        }


        static List<Survey> GetSurveys(string companyId, string url)
        {
            // GetSurveys posts an empty JSON body. The company id travels only in the query
            // string, inserted without URL encoding.
            StringContent content = new StringContent("", Encoding.UTF8, "application/json");
            try
            {
                // Blocks on .Result. Failures therefore reach the caller wrapped in an
                // AggregateException, whose inner message is not "GARDATIX", so they are retried.
                using (var response = client.PostAsync($"{url}?company_id={companyId}", content).Result)
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        throw new Exception("Bir Hata oluştu.", new Exception("GARDATIX"));
                    }
                    var responseData = JsonConvert.DeserializeObject<List<Survey>>(response.Content.ReadAsStringAsync().Result);
                    // If any returned survey has Success false, the whole result becomes null
                    // rather than the successful subset. An empty array is returned as an empty
                    // list.
                    if (responseData.Any(x => !x.Success))
                    {
                        return null;
                    }
                    return responseData;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        static byte SendAnswerForSurvey(string companyId, List<MelsaFen.Model.Api.Response.DynamicSurveyResponse.SurveyResult> results, string url)
        {
            StringContent content = new StringContent(JsonConvert.SerializeObject(results), Encoding.UTF8, "application/json");
            try
            {
                using (var response = client.PostAsync($"{url}?company_id={companyId}", content).Result)
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        throw new Exception("Bir Hata oluştu.", new Exception("GARDATIX"));
                    }
                    // The response body is expected to be a single JSON number that fits in a
                    // byte.
                    return JsonConvert.DeserializeObject<byte>(response.Content.ReadAsStringAsync().Result);
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

    }
}
