// Stand-in for the registration panel (REGISTRATION_PANEL_BASEURL, .../api/InventoryRegistration/):
// CheckExistingRegistration looks the phone / tax number up in the panel's Registrations, InstallTelemetry
// is recorded, ResolveInstallCode answers codes registered in Codes, UploadDocument keeps the document.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using PaymentTerminals.StandIns;

namespace RegistrationServers.StandIns
{
    public sealed class RegistrationPanelStandIn : LoopbackHttpPeer
    {
        public sealed class Registration { public string Phone, TaxNo, CompanyName, CompanyId; }

        public readonly List<Registration> Registrations = new List<Registration>();
        public readonly List<JObject> Installs = new List<JObject>();
        public readonly Dictionary<string, JObject> Codes = new Dictionary<string, JObject>();
        public readonly List<JObject> Documents = new List<JObject>();

        protected override Tuple<int, JToken> Answer(PeerRequest r)
        {
            var j = r.Json ?? new JObject();
            switch (r.Path.TrimEnd('/').Substring(r.Path.TrimEnd('/').LastIndexOf('/') + 1))
            {
                case "CheckExistingRegistration":
                    string phone = (string)j["phone"] ?? "", tax = (string)j["taxNo"] ?? "";
                    var hit = Registrations.FirstOrDefault(g => (phone.Length > 0 && g.Phone == phone) || (tax.Length > 0 && g.TaxNo == tax));
                    return Reply(200, new JObject { ["found"] = hit != null, ["companyName"] = hit?.CompanyName,
                        ["companyId"] = hit?.CompanyId, ["isActive"] = hit != null });
                case "InstallTelemetry":
                    Installs.Add(j);
                    return Reply(200, new JObject { ["success"] = true });
                case "ResolveInstallCode":
                    string code = (string)j["installCode"] ?? "";
                    return Codes.TryGetValue(code, out var pre)
                        ? Reply(200, new JObject(pre) { ["valid"] = true })
                        : Reply(200, new JObject { ["valid"] = false, ["message"] = "Kurulum kodu bulunamadı." });
                case "UploadDocument":
                    Documents.Add(j);
                    return Reply(200, new JObject { ["success"] = !string.IsNullOrEmpty((string)j["dosyaIcerik"]) });
            }
            return Reply(404, new JObject { ["message"] = "no route " + r.Path });
        }
    }
}
