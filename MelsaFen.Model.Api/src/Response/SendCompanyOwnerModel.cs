/*
 * Carries a company id, full name, phone and language, with no JSON renaming.
 */
using Newtonsoft.Json;

namespace MelsaFen.Model.Api.Response
{
    public class SendCompanyOwnerModel
    {
        public string COMPANYID { get; set; }
        public string FULLNAME { get; set; }
        public string PHONE { get; set; }
        public string LANGUAGE { get; set; }
    }
}
