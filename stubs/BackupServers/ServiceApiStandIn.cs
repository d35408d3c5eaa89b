// Stand-in for the small outside services the program calls over HTTP (one loopback peer, three APIs):
//   surveys (SURVEY_BASEURL)          POST /api/DynamicSurvey/GetActiveSurveysForLocation?company_id=
//                                     POST /api/DynamicSurvey/SaveAnswersForSurvey?company_id=   body: [SurveyResult]
//   Ödeal lead form (ODEAL_LEAD_BASEURL) POST .../Submit {firstName,mobile,...} -> refCode; POST .../Create {refCode,mobile}
//   PR customer pool (PRCUSTOMERPOOL_BASEURL) POST /api/PrCustomerPool/PrCustomerPool {CUSTOMERCODE}
// Answers are computed from what is sent and what the peer holds (registered markets, surveys, answers, leads, pool).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using PaymentTerminals.StandIns;

namespace BackupServers.StandIns
{
    public sealed class ServiceApiStandIn : LoopbackHttpPeer
    {
        public sealed class Question { public int Number, Type; public string Text, PossibleAnswers; }
        public sealed class SurveyAnswer { public string CompanyId, Text; public int SurveyId, QuestionNumber, QuestionType; }
        public sealed class Lead { public string RefCode, FirstName, LastName, Mobile, TcNumber, TaxNumber, CompanyTitle, LocationId; public bool SmsCreated; }

        /// <summary>Company ids of the registered markets (others get no surveys and status 1 on answers).</summary>
        public readonly HashSet<string> Markets = new HashSet<string>();
        public readonly Dictionary<int, List<Question>> Surveys = new Dictionary<int, List<Question>>();
        public readonly List<SurveyAnswer> Answers = new List<SurveyAnswer>();
        public readonly List<Lead> Leads = new List<Lead>();
        /// <summary>PR customer code -> (NAME, PRINSTALLER, ALCOHOLTAPDK, CIGARETTETAPDK) rows.</summary>
        public readonly Dictionary<string, List<string[]>> CustomerPool = new Dictionary<string, List<string[]>>();

        protected override Tuple<int, JToken> Answer(PeerRequest r)
        {
            if (r.Method != "POST")
                return Reply(405, new JObject { ["message"] = "POST only" });
            string company = r.Query["company_id"] ?? "";
            if (r.Path.EndsWith("/api/DynamicSurvey/GetActiveSurveysForLocation", StringComparison.OrdinalIgnoreCase))
                return Reply(200, new JArray(Surveys.Where(s => Markets.Contains(company) && !Answers.Any(a => a.CompanyId == company && a.SurveyId == s.Key))
                    .Select(s => new JObject
                    {
                        ["SurveyId"] = s.Key,
                        ["Success"] = true,
                        ["Questions"] = new JArray(s.Value.Select(q => new JObject
                        {
                            ["LangId"] = "TR", ["QuestionNumber"] = q.Number, ["QuestionType"] = q.Type, ["QuestionText"] = q.Text, ["PossibleAnswers"] = q.PossibleAnswers
                        }))
                    })));
            if (r.Path.EndsWith("/api/DynamicSurvey/SaveAnswersForSurvey", StringComparison.OrdinalIgnoreCase))
                return Reply(200, SaveAnswers(company, JArray.Parse(r.Body)));
            if (r.Path.EndsWith("/Submit", StringComparison.OrdinalIgnoreCase))
                return Reply(200, Submit(r.Json ?? new JObject()));
            if (r.Path.EndsWith("/Create", StringComparison.OrdinalIgnoreCase))
            {
                var lead = Leads.FirstOrDefault(l => l.RefCode == (string)r.Json?["refCode"] && l.Mobile == (string)r.Json?["mobile"]);
                if (lead != null) lead.SmsCreated = true;
                return Reply(lead == null ? 404 : 200, new JObject { ["success"] = lead != null });
            }
            if (r.Path.EndsWith("/api/PrCustomerPool/PrCustomerPool", StringComparison.OrdinalIgnoreCase))
            {
                string code = (string)r.Json?["CUSTOMERCODE"] ?? "";
                if (!CustomerPool.TryGetValue(code, out var rows))
                    return Reply(200, new JObject { ["success"] = false, ["message"] = "Müşteri kodu bulunamadı.", ["result"] = null });
                return Reply(200, new JObject
                {
                    ["success"] = true, ["message"] = "",
                    ["result"] = new JObject { ["RESULT"] = new JArray(rows.Select(x => new JObject { ["NAME"] = x[0], ["PRINSTALLER"] = x[1], ["ALCOHOLTAPDK"] = x[2], ["CIGARETTETAPDK"] = x[3] })) }
                });
            }
            return Reply(404, new JObject { ["message"] = "no route " + r.Path });
        }

        /// <summary>Status the program reads: 3 saved, 0 not saved (empty or unknown question), 1 market not registered, 2 already answered.</summary>
        private int SaveAnswers(string company, JArray results)
        {
            if (!Markets.Contains(company)) return 1;
            var given = results.Select(t => new SurveyAnswer
            {
                CompanyId = company, SurveyId = (int)t["SurveyId"], QuestionNumber = (int)t["QuestionNumber"], QuestionType = (int)t["QuestionType"], Text = (string)t["Answer"]
            }).ToList();
            if (given.Count == 0 || given.Any(a => !Surveys.TryGetValue(a.SurveyId, out var qs) || !qs.Any(q => q.Number == a.QuestionNumber && q.Type == a.QuestionType)))
                return 0;
            if (Answers.Any(a => a.CompanyId == company && given.Any(g => g.SurveyId == a.SurveyId)))
                return 2;
            Answers.AddRange(given);
            return 3;
        }

        private JObject Submit(JObject body)
        {
            string mobile = (string)body["mobile"] ?? "";
            if (string.IsNullOrWhiteSpace((string)body["firstName"]) || mobile.Length != 10 || !mobile.All(char.IsDigit))
                return new JObject { ["success"] = false, ["error"] = "Ad ve 10 haneli cep telefonu zorunludur." };
            var lead = new Lead
            {
                RefCode = "ODL-" + (Leads.Count + 1).ToString("D5"), FirstName = (string)body["firstName"], LastName = (string)body["lastName"], Mobile = mobile,
                TcNumber = (string)body["tcNumber"], TaxNumber = (string)body["taxNumber"], CompanyTitle = (string)body["companyTitle"], LocationId = (string)body["locationId"]
            };
            Leads.Add(lead);
            return new JObject { ["success"] = true, ["refCode"] = lead.RefCode, ["message"] = "Başvuru alındı." };
        }
    }
}
