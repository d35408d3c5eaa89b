using System;
using System.Collections.Generic;
using System.Linq;
using MelsaFen.Business;

namespace MelsaFen.utils.Restaurant
{
    // İptal kapısı: ayrı REST_CANCEL_PASSWORD ayarı yazılmışsa yalnızca o geçerlidir (hash karşılaştırması).
    // Ayar yoksa DBOperations.GetAllUsers içindeki STATUS == "Admin" kullanıcılarının şifresi kabul edilir:
    //   PASSWORD == düz VEYA == HashHelper.passToHash(düz.Trim()).
    public static class RestCancelPassword
    {
        /// <summary>
        /// Settings key under which the separate cancel password is stored, as a hash produced by
        /// Set.
        /// </summary>
        public const string SettingKey = "REST_CANCEL_PASSWORD";

        /// <summary>
        /// Returns true only when the setting holds non-whitespace text. Any database error is
        /// treated as "not configured", so MatchesCancelGate then falls back to the Admin users.
        /// </summary>
        public static bool IsConfigured()
        {
            try
            {
                DBOperations conn = new DBOperations();
                string stored = conn.GetSetting(SettingKey);
                return !string.IsNullOrWhiteSpace(stored);
            }
            catch { return false; }
        }

        /// <summary>
        /// Girilen düz metni, kayıtlı REST_CANCEL_PASSWORD hash'iyle karşılaştırır.
        /// </summary>
        public static bool Matches(string plain)
        {
            // Null or empty input never matches, even if a hash of an empty string were stored.
            if (string.IsNullOrEmpty(plain)) return false;
            try
            {
                DBOperations conn = new DBOperations();
                string stored = conn.GetSetting(SettingKey);
                if (string.IsNullOrWhiteSpace(stored)) return false;
                // Input is trimmed before hashing, the same way Set hashes it, so surrounding
                // spaces typed at entry do not change the result.
                string computed = HashHelper.passToHash(plain.Trim());
                // The stored value is trimmed but compared case-sensitively, so a hash written
                // with a different letter case does not match.
                return string.Equals(stored.Trim(), computed, StringComparison.Ordinal);
            }
            catch (Exception ex)
            {
                Logger.Error("RestCancelPassword.Matches", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Ayrı REST_CANCEL_PASSWORD ayarlıysa yalnızca onu kontrol eder. Değilse GetAllUsers içindeki
        /// STATUS==Admin satırlarının PASSWORD'ü girilen düz metin veya passToHash(Trim) ile eşleşirse geçer.
        /// </summary>
        public static bool MatchesCancelGate(string plain)
        {
            // Whitespace-only input is rejected here, before either path runs.
            if (string.IsNullOrWhiteSpace(plain)) return false;
            // Ayrı ayar yazıldıysa yalnızca o geçerli.
            if (IsConfigured()) return Matches(plain);
            try
            {
                DBOperations conn = new DBOperations();
                List<MelsaFen.Data.utils.USER> users = conn.GetAllUsers();
                // A null user list is treated as empty, so the gate returns false rather than
                // throwing.
                if (users == null) users = new List<MelsaFen.Data.utils.USER>();
                string hash = HashHelper.passToHash(plain.Trim());
                // A user passes only if STATUS is "Admin" in any letter case, the PASSWORD is
                // non-empty, and it equals either the trimmed input or its hash.
                return users.Any(u => u != null &&
                    string.Equals(u.STATUS, "Admin", StringComparison.OrdinalIgnoreCase) &&
                    !string.IsNullOrEmpty(u.PASSWORD) &&
                    (string.Equals(u.PASSWORD, plain.Trim(), StringComparison.Ordinal) ||
                     string.Equals(u.PASSWORD, hash, StringComparison.Ordinal)));
            }
            catch (Exception ex)
            {
                Logger.Error("RestCancelPassword.MatchesCancelGate", ex.Message);
                return false;
            }
        }

        /// <summary>Plaintext'i hash'leyip kaydeder. Boş girilirse exception.</summary>
        public static void Set(string plain)
        {
            // Whitespace-only input is rejected because IsConfigured treats a blank value as "not
            // set", so it could never be checked.
            if (string.IsNullOrWhiteSpace(plain))
                throw new ArgumentException("İptal şifresi boş olamaz.");
            string hashed = HashHelper.passToHash(plain.Trim());
            DBOperations conn = new DBOperations();
            conn.UpdateSetting(SettingKey, hashed);
        }

        /// <summary>Ayrı iptal şifresini kaldırır.</summary>
        public static void Clear()
        {
            try
            {
                DBOperations conn = new DBOperations();
                // Writing an empty string makes IsConfigured false, which sends MatchesCancelGate
                // back to the Admin-user check.
                conn.UpdateSetting(SettingKey, "");
            }
            catch (Exception ex)
            {
                Logger.Error("RestCancelPassword.Clear", ex.Message);
            }
        }
    }
}
