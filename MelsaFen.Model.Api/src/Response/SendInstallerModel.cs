/*
 * Carries a company id, phone and language; CheckInstallerControlModel repeats these with a CODE.
 */
using Newtonsoft.Json;

namespace MelsaFen.Model.Api.Response
{
    public class SendInstallerModel
    {
        public string COMPANYID { get; set; }
        public string PHONE { get; set; }
        public string LANGUAGE { get; set; }
    }
}
