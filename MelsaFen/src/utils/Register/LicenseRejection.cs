/*
 * Recognises a license refusal in a NewLicenseResponse by its Revoked code. It turns the refusal
 * into a RejectionInfo holding the reason and the codes of the fields to correct. SavePending,
 * LoadPending and ClearPending write, read and blank the same JSON setting, so a pending
 * correction outlives the response until something clears it. Marks and the label lookup compare
 * field codes case-insensitively after trimming. Storage errors are logged and swallowed, so none
 * of the persistence methods throws.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MelsaFen.utils;

namespace MelsaFen.utils.Register
{
    /// <summary>
    /// Lisans reddi ("220"): panel reason + invalidFields döndürür.
    /// Reason + invalidFields bekleyen bir düzeltme olarak kalıcı ayara yazılır.
    ///
    /// Bilinen alan kodları: COMPANYNAME, ADDRESS, PROVINCE, DISTRICT,
    /// NEIGHBOURHOOD, STREET, DOORNO, CONTACTNAME, PHONE, INSTALLERPHONE,
    /// INSTALLER, EMAIL, TAXNO, TAPDK_CIGARETTE, TAPDK_ALCOHOL, COMPANYTYPE.
    /// </summary>
    public static class LicenseRejection
    {
        /// <summary>
        /// Revoked is trimmed and then compared ordinally, so " 220 " counts as a rejection but any
        /// other value does not.
        /// </summary>
        public const string RejectedCode = "220";

        /// <summary>
        /// Bekleyen düzeltme ayarlarda saklanır.
        /// </summary>
        public const string PendingSettingKey = "LICENSE_REJECT_PENDING";

        public static bool IsRejection(Model.Api.Response.NewLicenseResponse response)
        {
            if (response == null) return false;
            // A null Revoked is treated as an empty string and so is never a rejection.
            return string.Equals((response.Revoked ?? "").Trim(), RejectedCode,
                                 StringComparison.Ordinal);
        }

        /// <summary>
        /// Returns null for a null response or any non-rejection. A null reason or field list
        /// becomes "" or an empty array, so later code can read both without null checks.
        /// </summary>
        public static RejectionInfo Parse(Model.Api.Response.NewLicenseResponse response)
        {
            if (!IsRejection(response)) return null;
            return new RejectionInfo
            {
                Reason = response.RejectReason ?? "",
                Fields = response.InvalidFields ?? new string[0]
            };
        }

        /// <summary>
        /// A null info stores an empty string, which LoadPending reads back as null; this has the
        /// same effect as ClearPending.
        /// </summary>
        public static void SavePending(RejectionInfo info)
        {
            try
            {
                string json = info == null ? "" : JsonConvert.SerializeObject(info);
                new DBOperations().UpdateSetting(PendingSettingKey, json);
                // Only the number of fields is logged, not the reason text.
                Business.Logger.Info("LicenseRejection",
                    "Bekleyen düzeltme kaydedildi. Alan sayısı=" +
                    (info != null && info.Fields != null ? info.Fields.Length : 0));
            }
            catch (Exception ex) { Business.Logger.Error("LicenseRejection:SavePending", ex.Message); }
        }

        public static RejectionInfo LoadPending()
        {
            try
            {
                string json = new DBOperations().GetSetting(PendingSettingKey);
                // An empty or whitespace setting means nothing is pending; this is also the state
                // ClearPending leaves behind.
                if (string.IsNullOrWhiteSpace(json)) return null;
                // Malformed JSON throws here and is caught below, so a corrupt setting looks the
                // same as no pending correction.
                return JsonConvert.DeserializeObject<RejectionInfo>(json);
            }
            catch (Exception ex)
            {
                Business.Logger.Error("LicenseRejection:LoadPending", ex.Message);
                return null;
            }
        }

        public static void ClearPending()
        {
            // The key is blanked rather than removed; LoadPending treats the blank value as no
            // correction.
            try { new DBOperations().UpdateSetting(PendingSettingKey, ""); }
            catch (Exception ex) { Business.Logger.Error("LicenseRejection:ClearPending", ex.Message); }
        }

        public static bool Marks(RejectionInfo info, string fieldKey)
        {
            // Returns false for a null info, a null field list or an empty key, so null entries in
            // Fields can never match.
            if (info == null || info.Fields == null || string.IsNullOrEmpty(fieldKey)) return false;
            // Each stored code is trimmed and compared ignoring case, so " phone " is marked by
            // FieldKeys.Phone.
            for (int i = 0; i < info.Fields.Length; i++)
                if (string.Equals((info.Fields[i] ?? "").Trim(), fieldKey, StringComparison.OrdinalIgnoreCase))
                    return true;
            return false;
        }

        /// <summary>
        /// The shape that is saved to and read from the pending setting as JSON.
        /// </summary>
        public sealed class RejectionInfo
        {
            public string Reason { get; set; }
            public string[] Fields { get; set; }

            /// <summary>Alan kodlarından Türkçe etiketler.</summary>
            public IList<string> FieldLabelsForDisplay()
            {
                var labels = new List<string>();
                // Builds one label per non-blank code, in the original order. For example,
                // ["PHONE", "FOO", " "] gives ["İşletme Sahibi Telefon", "FOO"]: the unknown code
                // is shown as it is and the blank one is dropped.
                if (Fields == null) return labels;
                for (int i = 0; i < Fields.Length; i++)
                {
                    string k = (Fields[i] ?? "").Trim();
                    if (k.Length == 0) continue;
                    string label;
                    labels.Add(FieldLabels.TryGetValue(k, out label) ? label : k);
                }
                return labels;
            }

            /// <summary>
            /// Builds a fixed opening sentence, then the reason if it isn't blank, then a bullet
            /// list if any labels remain, then a closing yes/no question. Each section is separated
            /// by a blank line using "\n\n".
            /// </summary>
            public string BuildMessage()
            {
                var sb = new StringBuilder();
                sb.Append("Lisansınız, verdiğiniz bilgilerin hatalı olması sebebiyle onaylanmadı.");
                if (!string.IsNullOrWhiteSpace(Reason))
                    sb.Append("\n\nGerekçe: ").Append(Reason.Trim());
                var labels = FieldLabelsForDisplay();
                if (labels.Count > 0)
                {
                    sb.Append("\n\nKontrol edilmesi gereken alanlar:");
                    for (int i = 0; i < labels.Count; i++)
                        sb.Append("\n  • ").Append(labels[i]);
                }
                sb.Append("\n\nBilgileri tekrar kontrol edip düzeltmek ister misiniz?");
                return sb.ToString();
            }
        }

        /// <summary>
        /// Keys are matched ignoring case. INSTALLER and INSTALLERPHONE are separate whole-key
        /// entries, so one never matches the other.
        /// </summary>
        private static readonly Dictionary<string, string> FieldLabels =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "COMPANYNAME", "İşletme Adı" },
                { "ADDRESS", "Adres" },
                { "PROVINCE", "İl" },
                { "DISTRICT", "İlçe" },
                { "NEIGHBOURHOOD", "Mahalle" },
                { "STREET", "Sokak / Cadde" },
                { "DOORNO", "Kapı No" },
                { "CONTACTNAME", "Ad / Soyad" },
                { "PHONE", "İşletme Sahibi Telefon" },
                { "INSTALLERPHONE", "Kurulumcu Telefon" },
                { "INSTALLER", "Kurulumcu Adı" },
                { "EMAIL", "E-posta" },
                { "TAXNO", "Vergi No / T.C. Kimlik No" },
                { "TAPDK_CIGARETTE", "Sigara TAPDK" },
                { "TAPDK_ALCOHOL", "Alkol TAPDK" },
                { "COMPANYTYPE", "İşletme Tipi" },
            };

        /// <summary>
        /// Carries the same codes as the label dictionary's keys, for use with Marks.
        /// </summary>
        public static class FieldKeys
        {
            public const string CompanyName = "COMPANYNAME";
            public const string Address = "ADDRESS";
            public const string Province = "PROVINCE";
            public const string District = "DISTRICT";
            public const string Neighbourhood = "NEIGHBOURHOOD";
            public const string Street = "STREET";
            public const string DoorNo = "DOORNO";
            public const string ContactName = "CONTACTNAME";
            public const string Phone = "PHONE";
            public const string InstallerPhone = "INSTALLERPHONE";
            public const string Installer = "INSTALLER";
            public const string Email = "EMAIL";
            public const string TaxNo = "TAXNO";
            public const string TapdkCigarette = "TAPDK_CIGARETTE";
            public const string TapdkAlcohol = "TAPDK_ALCOHOL";
            public const string CompanyType = "COMPANYTYPE";
        }
    }
}
