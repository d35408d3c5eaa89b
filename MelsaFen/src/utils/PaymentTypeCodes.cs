using System;
using System.Collections.Generic;
using System.Linq;
using MelsaFen.Data.utils;

namespace MelsaFen.utils
{
    /// <summary>
    /// PAYMENTHISTORY.TYPE tek sayısal standart.
    /// Odeal / Token / Hugin sadece bu kodlardan eşlenir; entegrasyon string'leri typed kodlara çevrilmez.
    /// </summary>
    public static class PaymentTypeCodes
    {
        /// <summary>Nakit</summary>
        public const byte Cash = 0;

        /// <summary>Kredi kartı (banka / EFT-POS)</summary>
        public const byte CreditCard = 1;

        /// <summary>Satır iadesi (özet ödeme satırı değil)</summary>
        public const byte Refund = 2;

        /// <summary>Cari hesaba (açık hesap)</summary>
        public const byte OnCredit = 3;

        /// <summary>Yemek kartı — kart terminali (harici SV-02T vb.)</summary>
        public const byte FoodCard = 4;

        /// <summary>Paket servis — nakit</summary>
        public const byte PackageCash = 5;

        /// <summary>Paket servis — kart</summary>
        public const byte PackageCard = 6;

        // ───────── Entegrasyon sabitleri (standart kodlar; string değer TYPE'a yazılmaz) ─────────

        // Odeal (cloud): PaymentType string alanı
        public const string OdealCash = "CASH";
        /// <summary>
        /// Odeal and Token spell credit card the same but food card differently ("FOOD_CARD" and
        /// "FOODCARD"), so the constants cannot be shared.
        /// </summary>
        public const string OdealCreditCard = "CREDITCARD";
        public const string OdealFoodCard = "FOOD_CARD";

        // Token (ingenico): Message PaymentInfo.paymentType
        public const string TokenCash = "CASH";
        public const string TokenCreditCard = "CREDITCARD";
        public const string TokenFoodCard = "FOODCARD";

        // Hugin (FiscalHuginLocal): payMethod / payment Method
        public const string HuginCash = "CASH";
        /// <summary>
        /// Hugin names card payment "EFT_POS", not "CREDITCARD".
        /// </summary>
        public const string HuginCreditCard = "EFT_POS";
        public const string HuginFoodCardPos = "VOUCHER_POS";
        public const string HuginFoodCardExternal = "VOUCHER";
        public const string HuginOpenAccount = "OPEN_ACCOUNT";
        public const string SettingHuginFoodType = "HUGIN_FOOD_TYPE";
        public const string SettingHuginDeptMap = "HUGIN_DEPT_MAP";

        public const string SettingIngenicoDeptMap = "INGENICO_DEPT_MAP";

        // Token Message.Operation.paymentType (ingenico-cloud-library API; fatura ID DEĞİL)
        public const int TokenPayCash = 1;
        public const int TokenPayCreditCard = 3;
        public const int TokenPayFoodCard = 7;
        public const int TokenPayOpenAccount = 17; // OpenAccount

        public const string SettingOdealFoodBrand = "ODEAL_FOOD_CARD_BRAND";
        public const string SettingTokenFoodOperator = "TOKEN_FOOD_OPERATOR_ID";

        public static string Label(byte type)
        {
            switch (type)
            {
                case Cash: return "Nakit";
                case CreditCard: return "Kredi Kartı";
                case Refund: return "İade";
                case OnCredit: return "Cari";
                case FoodCard: return "Yemek Kartı";
                case PackageCash: return "Paket Servis";
                case PackageCard: return "Paket Servis (Kart)";
                default: return "Bilinmiyor";
            }
        }

        /// <summary>Entegrasyon isteği gönderilen ödeme tipleri (BO cache, tablet, POS).</summary>
        public static bool IsDevicePayment(byte type)
        {
            switch (type)
            {
                case CreditCard:
                case FoodCard:
                // TokenPayFoodCard is 7, so a stored TYPE of 7 also counts as a device payment
                // even though no byte code above uses 7.
                case TokenPayFoodCard:
                    return true;
                default:
                    return false;
            }
        }

        public static bool HasDevicePayment(IEnumerable<PAYMENTHISTORY> payments)
        {
            if (payments == null)
                return false;
            // The 0.0001 threshold ignores zero and rounding-noise amounts, so a zero card line
            // does not trigger a device request.
            return payments.Any(p => p != null && IsDevicePayment(p.TYPE) && p.VALUE > 0.0001);
        }

        public static bool HasFoodCardPayment(IEnumerable<PAYMENTHISTORY> payments)
        {
            if (payments == null)
                return false;
            return payments.Any(p => p != null && p.TYPE == FoodCard && p.VALUE > 0.0001);
        }

        /// <summary>Odeal (Dealer) panel API: yemek kartı marka ID; ayar yoksa 100001.</summary>
        public static int GetOdealFoodCardBrand()
        {
            try
            {
                int id;
                string raw = (new DBOperations().GetSetting(SettingOdealFoodBrand) ?? "").Trim();
                if (int.TryParse(raw, out id) && id > 0)
                    return id;
            }
            catch {}
            // Used when the setting is missing, not a positive integer, or the read throws.
            return 100001;
        }

        /// <summary>Token Message.Commission.operatorId; ayar yoksa 0.</summary>
        public static int GetTokenFoodOperatorId()
        {
            try
            {
                int id;
                string raw = (new DBOperations().GetSetting(SettingTokenFoodOperator) ?? "").Trim();
                if (int.TryParse(raw, out id) && id > 0)
                    return id;
            }
            catch {}
            // Zero means no operator id, and it is returned in every failure case.
            return 0;
        }

        /// <summary>Odeal request PaymentType string (Food.pos / ödeme tipi sekmesi).</summary>
        public static string ToOdealPaymentType(byte type)
        {
            if (type == CreditCard)
                return OdealCreditCard;
            if (type == FoodCard)
                return OdealFoodCard;
            // Any code other than card or food card, including OnCredit and package codes, goes to
            // Odeal as cash.
            return OdealCash;
        }

        /// <summary>Hugin bas{Cash|Card|Necessity} payment[].Method.</summary>
        public static string ToHuginPaymentType(byte type)
        {
            if (type == CreditCard)
                return HuginCreditCard;
            if (type == FoodCard)
                return GetHuginFoodType();
            if (type == OnCredit)
                return HuginOpenAccount;
            // Refund, package and unknown codes fall through to cash.
            return HuginCash;
        }

        /// <summary>Hugin yemek kartı metodu: ayarlardan HUGIN_FOOD_TYPE (VOUCHER_POS veya VOUCHER).</summary>
        public static string GetHuginFoodType()
        {
            try
            {
                string raw = (new DBOperations().GetSetting(SettingHuginFoodType) ?? "").Trim().ToUpperInvariant();
                // Only the exact "VOUCHER" setting (case-insensitive after upper-casing) selects
                // the external method; anything else selects the POS voucher.
                if (raw == HuginFoodCardExternal || raw == HuginFoodCardExternal)
                    return HuginFoodCardExternal;
            }
            catch {}
            return HuginFoodCardPos;
        }
    }
}
