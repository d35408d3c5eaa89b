/*
 * Carries the fields of SendForgotPasswordModel plus a CODE; the upper-case names serialize as
 * written.
 */
using Newtonsoft.Json;

namespace MelsaFen.Model.Api.Response
{
    public class CheckForgotPasswordModel
    {
        public string COMPANYID { get; set; }
        public string FULLNAME { get; set; }
        public string PHONE { get; set; }
        public string EMAIL { get; set; }
        public string CODE { get; set; }
        public string LANGUAGE { get; set; }
    }
}
