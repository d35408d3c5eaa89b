// Stand-in for the licence host (LICENSE_SERVER_BASEURL; also OTP_SERVICE_BASEURL): every licence call
// (newLicense, refreshLicense, checkVerify, LicenseControl, Garnerix) is refused; the phone codes
// (ClientPhoneControl / InstallerPhoneControl + Check) and forgot-password codes are sent to an inbox
// here and checked against what was sent.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using PaymentTerminals.StandIns;

namespace RegistrationServers.StandIns
{
    public sealed class LicenseHostStandIn : LoopbackHttpPeer
    {
        private readonly Random _rnd = new Random();

        /// <summary>Last code sent, by phone (SMS) or e-mail (forgot password).</summary>
        public readonly Dictionary<string, string> Inbox = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        protected override Tuple<int, JToken> Answer(PeerRequest r)
        {
            string path = r.Path.TrimEnd('/');
            if (path.IndexOf("/api/license/", StringComparison.OrdinalIgnoreCase) >= 0
                || path.IndexOf("/api/Garnerix/", StringComparison.OrdinalIgnoreCase) >= 0)
                return Refuse(r);

            string action = path.Substring(path.LastIndexOf('/') + 1);
            string phone = (string)r.Json?["PHONE"] ?? "";
            string email = (string)r.Json?["EMAIL"] ?? "";
            string identity = email.Length > 0 ? email : phone;
            string code = (string)r.Json?["CODE"] ?? "";
            switch (action)
            {
                case "ClientPhoneControl":
                case "InstallerPhoneControl":
                    if (phone.Length == 0)
                        return Reply(400, new JObject { ["message"] = "Telefon numarası gerekli.", ["is_success"] = false });
                    Inbox[phone] = _rnd.Next(100000, 999999).ToString();
                    return Reply(200, new JObject { ["message"] = "Kod gönderildi.", ["is_success"] = true });
                case "ClientPhoneControlCheck":
                case "InstallerPhoneControlCheck":
                    return Inbox.TryGetValue(phone, out var sms) && sms == code
                        ? Reply(200, new JObject { ["message"] = "Numara doğrulandı.", ["is_success"] = true })
                        : Reply(400, new JObject { ["message"] = "Kod hatalı.", ["is_success"] = false });
                case "forgotpassword":
                    if (identity.Length == 0)
                        return Reply(400, new JObject { ["Error"] = "E-posta gerekli.", ["Success"] = false });
                    Inbox[identity] = _rnd.Next(100000, 999999).ToString();
                    return Reply(200, new JObject { ["username"] = (string)r.Json?["FULLNAME"], ["Message"] = "Kod e-postanıza gönderildi.", ["Success"] = true });
                case "forgotpasswordcheck":
                    return Inbox.TryGetValue(identity, out var mail) && mail == code
                        ? Reply(200, new JObject { ["username"] = (string)r.Json?["FULLNAME"], ["Message"] = "Kod doğrulandı.", ["Success"] = true })
                        : Reply(400, new JObject { ["Error"] = "Kod hatalı.", ["Success"] = false });
            }
            return Reply(404, new JObject { ["message"] = "no route " + r.Path });
        }

        /// <summary>Licence calls: refused, a new-licence request as rejection 220 naming the empty fields it was sent.</summary>
        private static Tuple<int, JToken> Refuse(PeerRequest r)
        {
            var empty = new JArray();
            foreach (var f in new[] { "COMPANYNAME", "CONTACTNAME", "CONTACTMOBILE", "CONTACTEMAIL", "COMPANYADRESS", "COMPANYTAXNO" })
                if (r.Json != null && string.IsNullOrWhiteSpace((string)r.Json[f]))
                    empty.Add(f == "CONTACTMOBILE" ? "PHONE" : f == "CONTACTEMAIL" ? "EMAIL" : f == "COMPANYADRESS" ? "ADDRESS" : f == "COMPANYTAXNO" ? "TAXNO" : f);
            var result = new JObject { ["CompanyId"] = (string)r.Json?["ID"], ["Revoked"] = "220",
                ["RejectReason"] = "Lisans bu sunucudan verilmez.", ["InvalidFields"] = empty };
            return Reply(403, new JObject { ["success"] = false, ["message"] = "Lisans talebi reddedildi.", ["result"] = result });
        }
    }
}
