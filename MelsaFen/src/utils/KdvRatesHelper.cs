/*
 * Stores the allowed VAT rates in one settings entry as a semicolon-separated string, reads them
 * back as an ascending list of numbers, and holds a flag saying whether the current session may
 * edit that list. GetRates first writes the default rates when the entry is blank, then parses it.
 * SaveRates filters and normalizes rates before writing. NearestAllowed snaps any rate onto the
 * allowed list, and KdvRatesAccess is set at login and reset by Clear.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MelsaFen.utils
{
    /// <summary>
    /// Ayarlar &gt; KDV Yönetimi ile kaydedilen izinli KDV oranlarını yükler ve doğrular.
    /// </summary>
    public static class KdvRatesHelper
    {
        public const string SettingKey = "KDV_RATES";

        /// <summary>Ayar boşsa kullanılan varsayılan oranlar.</summary>
        public static readonly double[] DefaultRates = new double[] { 0, 1, 10, 20 };

        public static List<double> GetRates(DBOperations dbo)
        {
            EnsureDefault(dbo);
            return ParseList(dbo.GetSetting(SettingKey));
        }

        public static void EnsureDefault(DBOperations dbo)
        {
            if (dbo == null) return;
            var raw = dbo.GetSetting(SettingKey);
            if (string.IsNullOrWhiteSpace(raw))
                SaveRates(dbo, DefaultRates.ToList());
        }

        public static void SaveRates(DBOperations dbo, IList<double> rates)
        {
            if (dbo == null) return;
            // Keeps only finite rates within 0..100, drops duplicates, sorts ascending and keeps
            // the 32 smallest, so {20, 10, 10, 150, -1} is stored as "10;20"; if nothing survives,
            // the defaults are written instead.
            var normalized = rates
                .Where(r => !double.IsNaN(r) && !double.IsInfinity(r) && r >= 0 && r <= 100)
                .Distinct()
                .OrderBy(r => r)
                .Take(32)
                .ToList();
            if (normalized.Count == 0)
                normalized = DefaultRates.ToList();

            var s = string.Join(";", normalized.Select(r => r.ToString(CultureInfo.InvariantCulture)));
            dbo.UpdateSetting(SettingKey, s);
        }

        public static List<double> ParseList(string raw)
        {
            if (string.IsNullOrWhiteSpace(raw)) return DefaultRates.ToList();
            var list = new List<double>();
            // Both ';' and ',' separate entries, and parsing is invariant, so a stored "1,5" reads
            // as the two rates 1 and 5, not 1.5.
            foreach (var part in raw.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                double d;
                if (double.TryParse(part.Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out d) && d >= 0 && d <= 100)
                    list.Add(d);
            }
            if (list.Count == 0) return DefaultRates.ToList();
            return list.OrderBy(x => x).ToList();
        }

        /// <summary>Ödeme/tablo arayüzleri: izinli listedeki en yakın oran (liste boşsa değer aynen döner).</summary>
        public static double NearestAllowed(double value, DBOperations dbo)
        {
            var list = GetRates(dbo);
            if (list.Count == 0) return value;
            // OrderBy is stable and the list is ascending, so on a tie the lower rate wins: 15
            // against the defaults gives distances 15, 14, 5, 5 and returns 10.
            return list.OrderBy(r => Math.Abs(r - value)).First();
        }
    }

    /// <summary>Ayarlar &gt; KDV Yönetimi: yalnızca dahili süper kullanıcı ile açılan oturumda düzenlenebilir.</summary>
    public static class KdvRatesAccess
    {
        /// <summary>
        /// Starts false and changes only through SetFromLogin, which needs both the internal super
        /// username and its password hash, or through Clear.
        /// </summary>
        public static bool CanManage { get; private set; }

        public static void Clear()
        {
            CanManage = false;
        }

        /// <summary>Kullanıcı adı ve şifre özeti dahili süper kullanıcıya aitse yetki verilir.</summary>
        public static void SetFromLogin(string username, string passwordHashUsedForDbLogin)
        {
            CanManage = SecurityCredentials.IsInternalSuperUsername(username)
                        && SecurityCredentials.IsInternalSuperPasswordHash(passwordHashUsedForDbLogin);
        }
    }
}
