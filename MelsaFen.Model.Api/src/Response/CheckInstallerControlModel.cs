/*
 * Carries the same fields as SendInstallerModel plus a CODE, with upper-case names used as
 * written.
 */
using Newtonsoft.Json;

namespace MelsaFen.Model.Api.Response
{
    public class CheckInstallerControlModel
    {
        public string COMPANYID { get; set; }
        public string PHONE { get; set; }
        public string CODE { get; set; }
        public string LANGUAGE { get; set; }
    }
}
