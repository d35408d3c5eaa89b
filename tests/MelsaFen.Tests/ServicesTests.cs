using System;
using System.Collections.Generic;
using System.Linq;
using BackupServers.StandIns;
using MelsaFen.Integration;
using MelsaFen.Model.Api.Request;
using MelsaFen.utils;
using Xunit;
using static MelsaFen.Model.Api.Response.DynamicSurveyResponse;

namespace MelsaFen.Tests
{
    /// <summary>Surveys, the Ödeal lead form and the PR customer pool against the service stand-in.</summary>
    [Collection("StockDatabase")]
    public class ServicesTests : IClassFixture<FreshStockDatabase>, IDisposable
    {
        private readonly ServiceApiStandIn _server = new ServiceApiStandIn();
        /// <summary>
        /// A random company id per instance keeps markets, answers and leads apart between tests.
        /// </summary>
        private readonly string _company = "M" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public ServicesTests(FreshStockDatabase fx)
        {
            var db = new DBOperations();
            db.UpdateSetting("SURVEY_BASEURL", _server.BaseUrl);
            db.UpdateSetting("PRCUSTOMERPOOL_BASEURL", _server.BaseUrl);
            PosPaymentSettings.Set("ODEAL_LEAD_BASEURL", _server.BaseUrl + "/api/OdealLead");
        }

        public void Dispose()
        {
            PosPaymentSettings.Set("ODEAL_LEAD_BASEURL", "");
            _server.Dispose();
        }

        [Fact]
        public void SurveyFetchedAndAnswerSent_SecondAnswerRefused()
        {
            _server.Markets.Add(_company);
            _server.Surveys[7] = new List<ServiceApiStandIn.Question> { new ServiceApiStandIn.Question { Number = 1, Type = 1, Text = "Memnun musunuz?", PossibleAnswers = "Evet;Hayır" } };

            var survey = DynamicSurveyHelper.GetSurveysHelper(_company).Single();
            var question = survey.Questions.Single();
            var answer = new List<SurveyResult> { new SurveyResult { SurveyId = survey.SurveyId, QuestionNumber = question.QuestionNumber, QuestionType = question.QuestionType, Answer = "Evet", Date = DateTime.Now } };

            // The first answer returns 3 and the same answer sent again returns 2; after
            // answering, the survey is no longer offered.
            Assert.Equal(3, DynamicSurveyHelper.SendAnswerForSurveyHelper(_company, answer));
            Assert.Equal("Evet", _server.Answers.Single(a => a.CompanyId == _company).Text);
            Assert.Equal(2, DynamicSurveyHelper.SendAnswerForSurveyHelper(_company, answer));
            Assert.Empty(DynamicSurveyHelper.GetSurveysHelper(_company));
        }

        [Fact]
        public void OdealLeadSentAndKeptInHistory_RefusedLeadSkipsSmsPanel()
        {
            string configHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            // The config home is redirected to a temporary folder during the test and restored in
            // finally.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "services-tests-config"));
            try
            {
                var sent = new SmsLeadRequest { FirstName = "AYŞE", LastName = "KAYA", Mobile = "5321234567", CompanyTitle = "KAYA GIDA", LocationId = _company };
                var result = new SmsLeadApi().SubmitAsync(sent).Result;

                Assert.True(result.Success && result.SmsPanelRegistered, result.StatusDetail);
                var lead = _server.Leads.Single();
                Assert.Equal(lead.RefCode, result.RefCode);
                Assert.True(lead.SmsCreated);

                // As the lead window keeps it: what was sent and the reference the service returned.
                OdealLeadHistoryStore.Append(new LeadRequest { FirstName = sent.FirstName, LastName = sent.LastName, Mobile = sent.Mobile, OptionalFields = new LeadOptionalFields { CompanyTitle = sent.CompanyTitle } },
                    new LeadResponse { Success = true, LeadId = result.RefCode }, null, _company, "Şen Market", 12, "submit+create-ok");
                string kept = OdealLeadHistoryStore.ReadAllLinesSafe().Last();
                Assert.Contains(result.RefCode, kept);
                Assert.Contains(_company, kept);

                var refused = new SmsLeadApi().SubmitAsync(new SmsLeadRequest { FirstName = "AYŞE", Mobile = "532123" }).Result;
                Assert.False(refused.Success || refused.SmsPanelRegistered);
                Assert.False(string.IsNullOrEmpty(refused.Error));
                // Only the first lead reached /Create, so the refused one did not register an SMS
                // panel.
                Assert.Single(_server.Log, l => l.EndsWith("/Create"));
            }
            finally { Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome); }
        }

        [Fact]
        public void PrCustomerPool_KnownCodeAnswered_UnknownCodeRefusedWithoutRetry()
        {
            _server.CustomerPool["PR-1"] = new List<string[]> { new[] { "Şen Market", "PR", "TAPDK-1", "TAPDK-2" } };

            Assert.Equal("TAPDK-1", PrCustomerPoolHelper.SendPrCustomerPool(new PrCustomerPoolRequest { CUSTOMERCODE = "PR-1" }).RESULT.Single().ALCOHOLTAPDK);
            var ex = Assert.ThrowsAny<Exception>(() => PrCustomerPoolHelper.SendPrCustomerPool(new PrCustomerPoolRequest { CUSTOMERCODE = "PR-9" }));
            Assert.Equal("Müşteri kodu bulunamadı.", ex.Message);
            // One request per call shows that the refused code was not retried.
            Assert.Equal(2, _server.Log.Count);
        }
    }
}
