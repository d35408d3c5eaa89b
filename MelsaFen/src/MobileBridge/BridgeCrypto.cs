/*
 * Produces the shared secrets and HMAC-SHA256 signatures a mobile bridge uses to register a
 * machine with a store, plus helpers for diagnosing secret mismatches. Every entry point first
 * passes the secret through NormalizeSecret, so whitespace or a byte-order mark in configuration
 * yields the same key. HmacSha256Hex turns a secret and payload into lowercase hex for all the
 * signing and derivation methods. SecretFingerprint and GoldenVectorDiagnostic let two sides
 * compare secrets without printing them, and LooksLikeSignatureMismatch classifies error text so
 * the caller can show SignatureMismatchUserMessage.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace MelsaFen.MobileBridge
{
    internal static class BridgeCrypto
    {
        public const string DefaultRegisterSecret = "dev-bridge-secret-change-me";

        public const string SignatureMismatchUserMessage =
            "Register secret uyuşmuyor. Kurulum config (MobileBridgeRegisterSecret) sunucu TRENDPOS_BRIDGE_SECRET ile aynı olmalı. " +
            "Ayarlar → Mobil Erişim ekranındaki parmak izi ile gateway logundaki gateway_sir_parmak_izi karşılaştırın.";

        public static bool IsKnownInsecureDefaultSecret(string secret)
        {
            // The comparison is ordinal but runs after normalizing, so the default value padded
            // with spaces or a byte-order mark still counts as the default.
            return string.Equals(NormalizeSecret(secret), DefaultRegisterSecret, StringComparison.Ordinal);
        }

        public static bool IsMissingOrInsecureSecret(string secret)
        {
            secret = NormalizeSecret(secret);
            // Null, empty and whitespace-only secrets all normalize to length 0, so they count as
            // missing.
            return secret.Length == 0 || IsKnownInsecureDefaultSecret(secret);
        }

        /// <summary>v6 / v9 register HMAC (geriye uyum).</summary>
        public static string ComputeRegisterSignature(string secret, string storeId, string timestampIso, string machineId)
        {
            secret = NormalizeSecret(secret);
            // Fields are joined in the order storeId, timestamp, machineId with no separator, so
            // ("AB", t, "C") and ("A", t, "BC") give the same payload and signature.
            string payload = storeId + timestampIso + machineId;
            return HmacSha256Hex(secret, payload);
        }

        /// <summary>te-v10: payload storeId|machineId|timestampIso</summary>
        public static string ComputeRegisterSignatureV10(string secret, string storeId, string machineId, string timestampIso)
        {
            secret = NormalizeSecret(secret);
            // The verifying side must use the same pipe separators and the order storeId,
            // machineId, timestamp. The parameter order here differs from
            // ComputeRegisterSignature.
            string payload = storeId + "|" + machineId + "|" + timestampIso;
            return HmacSha256Hex(secret, payload);
        }

        /// <summary>te-v8: mağaza secret = HMAC(shared, "trendpos-store-v1|"+storeId)</summary>
        public static string DeriveStoreSecret(string sharedSecret, string storeId)
        {
            sharedSecret = NormalizeSecret(sharedSecret);
            string sid = (storeId ?? "").Trim();
            // When either input is empty, the normalized shared secret is returned unchanged, and
            // it may be "". The caller then signs with the shared key itself.
            if (string.IsNullOrEmpty(sharedSecret) || string.IsNullOrEmpty(sid))
                return sharedSecret;
            // The per-store key is the 64-character lowercase hex text of the HMAC. That text, not
            // the raw bytes, becomes the UTF-8 key in later HmacSha256Hex calls.
            return HmacSha256Hex(sharedSecret, "trendpos-store-v1|" + sid);
        }

        public static string NormalizeSecret(string secret)
        {
            // The plain Trim removes ordinary whitespace, and the second Trim then strips
            // byte-order marks left at either end.
            if (string.IsNullOrEmpty(secret)) return "";
            // Config.ReadKey BOM temizler; invisible trim için ek normalize
            return secret.Trim().Trim('\uFEFF');
        }

        /// <summary>Gizli değeri logsuz karşılaştırmak için uzunluk + SHA256 ön ek (secret kendisi loglanmaz).</summary>
        public static string SecretFingerprint(string secret)
        {
            secret = NormalizeSecret(secret);
            // A 5-character secret yields "5:" followed by the 8 hex digits from
            // FingerprintPrefix8.
            if (secret.Length == 0) return "0:empty";
            return secret.Length + ":" + FingerprintPrefix8(secret);
        }

        /// <summary>SHA256(UTF-8)[0:4] — node trendpos_gateway.js secretFingerprint ile uyumlu.</summary>
        public static string FingerprintPrefix8(string secret)
        {
            secret = NormalizeSecret(secret);
            if (secret.Length == 0) return "empty";
            using (SHA256 sha = SHA256.Create())
            {
                byte[] bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(secret));
                StringBuilder sb = new StringBuilder(8);
                // Only the first 4 bytes of the SHA-256 digest are used. "x2" writes each byte as
                // two lowercase digits, so 0x0A becomes "0a", giving 8 characters.
                for (int i = 0; i < 4; i++)
                    sb.Append(bytes[i].ToString("x2"));
                return sb.ToString();
            }
        }

        /// <summary>Test-2011: bilinen varsayılan secret ile payload imza çıktısı (server bridgeTeV10SignatureSelfTestLines ile aynı payload/mac düzeni).</summary>
        public static string GoldenVectorDiagnostic()
        {
            // Signs fixed store, timestamp and machine values with the default secret, so the
            // output can be compared with the same computation elsewhere. The '+' signs in the
            // returned text are only for reading, because the signed payload has no separators.
            string mac = ComputeRegisterSignature(DefaultRegisterSecret, "STORE", "2026-07-21T12:00:00Z", "MACHINE");
            return "payload=STORE+2026-07-21T12:00:00Z+MACHINE secretFp=" + SecretFingerprint(DefaultRegisterSecret) + " sig=" + mac;
        }

        public static string HmacSha256Hex(string secret, string payload)
        {
            // An empty key returns "" instead of throwing, so a missing secret yields an empty
            // signature.
            if (string.IsNullOrEmpty(secret)) return "";
            byte[] keyBytes = Encoding.UTF8.GetBytes(secret);
            // A null payload is hashed as the empty string.
            byte[] data = Encoding.UTF8.GetBytes(payload ?? "");
            using (HMACSHA256 h = new HMACSHA256(keyBytes))
            {
                byte[] hash = h.ComputeHash(data);
                StringBuilder sb = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        public static string CreateRandomToken(int byteLength = 32)
        {
            byte[] bytes = new byte[byteLength];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                rng.GetBytes(bytes);
            // Converts the result to base64url: '=' padding is dropped, '+' becomes '-' and '/'
            // becomes '_'. With the default 32 bytes, the 44-character Base64 text loses one '='
            // and becomes 43 characters.
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        public static bool LooksLikeSignatureMismatch(string errorText)
        {
            if (string.IsNullOrWhiteSpace(errorText)) return false;
            // The text is lowercased once, so every substring test below is case-insensitive.
            string t = errorText.ToLowerInvariant();
            return t.IndexOf("imza", StringComparison.Ordinal) >= 0
                || t.IndexOf("signature", StringComparison.Ordinal) >= 0
                || t.IndexOf("hmac", StringComparison.Ordinal) >= 0
                || t.IndexOf("secret uyuşmuyor", StringComparison.Ordinal) >= 0
                || t.IndexOf("register secret", StringComparison.Ordinal) >= 0
                || (t.IndexOf("secret", StringComparison.Ordinal) >= 0 && t.IndexOf("uyuş", StringComparison.Ordinal) >= 0);
        }
    }
}
