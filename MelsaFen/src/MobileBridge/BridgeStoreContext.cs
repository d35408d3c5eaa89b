using System;
using System.Linq;
using MelsaFen.Data.utils;

namespace MelsaFen.MobileBridge
{
    /// <summary>
    /// Köprünün mağaza kimliği: SDF'deki ilk firma kaydından (COMPANY) türetilir. StoreId = firma ID'si,
    /// LicenseId = lisans kimliği; kurulumdaki yer tutucu firma (FENRIRA) geçerli mağaza sayılmaz.
    /// </summary>
    internal sealed class BridgeStoreContext
    {
        /// <summary>Kurulum şablonunun ve veritabanı sıfırlamanın yazdığı yer tutucu firma kimliği (DBOperations.QuickSalesAndSettings.cs).</summary>
        private const string PlaceholderCompanyId = "020FFA977FCCA728198668AC8CBC0FB124732BE34BD8FEAB91F64D681BB53D27";

        public string StoreId { get; private set; }
        public string LicenseId { get; private set; }
        public string CompanyName { get; private set; }
        public string RegisterSecret { get; private set; }
        public bool HasRealLicense { get; private set; }

        public bool IsValid
        {
            get { return !string.IsNullOrWhiteSpace(StoreId); }
        }

        public static BridgeStoreContext Load(string registerSecret, bool logResult)
        {
            var ctx = new BridgeStoreContext { RegisterSecret = BridgeCrypto.NormalizeSecret(registerSecret) };
            try
            {
                COMPANY c = new DBOperations().GetAllCompany().FirstOrDefault();
                if (c != null && !IsPlaceholderCompanyRow(c))
                {
                    ctx.StoreId = (c.ID ?? "").Trim();
                    ctx.LicenseId = (c.LICENSEID ?? "").Trim();
                    ctx.CompanyName = (c.COMPANYNAME ?? "").Trim();
                    string key = (c.LICENSEKEY ?? "").Trim();
                    ctx.HasRealLicense = key.Length > 0 && !string.Equals(key, "REVOKED", StringComparison.OrdinalIgnoreCase);
                }
            }
            catch (Exception ex)
            {
                MobileBridgeTraceLog.Error("store", "Firma kaydı okunamadı: " + ex.Message);
            }
            if (logResult)
                MobileBridgeTraceLog.Info("store", "storeId=" + (ctx.StoreId ?? "-") + " licenseId=" + (ctx.LicenseId ?? "-") +
                    " realLicense=" + ctx.HasRealLicense);
            return ctx;
        }

        /// <summary>Yer tutucu satır: bilinen yer tutucu ID veya kurulumun FENRIRA işaretli adres/yetkili alanları.</summary>
        public static bool IsPlaceholderCompanyRow(COMPANY c)
        {
            if (c == null) return true;
            if (string.Equals((c.ID ?? "").Trim(), PlaceholderCompanyId, StringComparison.OrdinalIgnoreCase)) return true;
            return c.CONTACTNAME == "FENRIRA" && c.COMPANYADRESS == "FENRIRA";
        }

        /// <summary>Lisans yenilendiğinde köprüyü yeni mağaza kimliğiyle yeniden bağlar.</summary>
        public static void OnRealLicenseAvailable(string reason)
        {
            MobileBridgeTraceLog.Info("store", "Gerçek lisans kullanılabilir (" + reason + ") — köprü yeniden başlatılıyor");
            CloudBridgeService.Instance.Restart();
        }
    }
}
