/*
 * Carries a company id, full name, phone, e-mail and language; CheckForgotPasswordModel adds a
 * CODE to these.
 */
using Newtonsoft.Json;

namespace MelsaFen.Model.Api.Response
{
    public class SendForgotPasswordModel
    {
        public string COMPANYID { get; set; }
        public string FULLNAME { get; set; }
        public string PHONE { get; set; }
        public string EMAIL { get; set; }
        public string LANGUAGE { get; set; }
    }
}
