namespace MelsaFen.utils.Register
{
    /// <summary>
    /// Vergi Kimlik No / T.C. Kimlik No doğrulayıcısı.
    ///
    /// VKN: standart 10 haneli algoritma.
    ///
    /// T.C. Kimlik No: standart 11 haneli algoritma (ilk hane 0 olamaz).
    ///
    /// Bu sınıf ad/unvan DOĞRULAMAZ; yalnızca hanesel doğruluğu kontrol eder.
    /// </summary>
    public static class TurkishIdentityValidator
    {
        public enum IdentityKind
        {
            Empty,
            Vkn,
            Tckn,
            InvalidLength,   // ne 10 ne de 11
            InvalidChecksum  // uzunluk doğru, hanesi tutmuyor
        }

        public static IdentityKind Classify(string value)
        {
            // Non-digits are dropped first, so "123 456 7890" is classified as 10 digits.
            string digits = OnlyDigits(value);
            if (digits.Length == 0) return IdentityKind.Empty;
            // Length decides the kind: 10 digits are checked only as a VKN and 11 only as a TCKN.
            if (digits.Length == 10) return IsValidVkn(digits) ? IdentityKind.Vkn : IdentityKind.InvalidChecksum;
            if (digits.Length == 11) return IsValidTckn(digits) ? IdentityKind.Tckn : IdentityKind.InvalidChecksum;
            return IdentityKind.InvalidLength;
        }

        /// <summary>Hiçbir zorunluluk dayatmaz — yalnızca YANLIŞLIĞI yakalar.</summary>
        public static bool IsEmptyOrValid(string value)
        {
            var kind = Classify(value);
            return kind == IdentityKind.Empty || kind == IdentityKind.Vkn || kind == IdentityKind.Tckn;
        }

        /// <summary>
        /// Kullanıcıya gösterilecek kısa Türkçe açıklama, sorun yoksa "".
        /// </summary>
        public static string DescribeProblem(string value)
        {
            var kind = Classify(value);
            switch (kind)
            {
                case IdentityKind.InvalidLength: return "Vergi No 10, T.C. Kimlik No 11 haneli olmalıdır.";
                case IdentityKind.InvalidChecksum:
                    // Only InvalidChecksum reaches here, so the length is 10 or 11.
                    return OnlyDigits(value).Length == 10
                        ? "Vergi Kimlik No doğrulaması tutmadı — rakamları kontrol edin."
                        : "T.C. Kimlik No doğrulaması tutmadı — rakamları kontrol edin.";
                default: return "";
            }
        }

        // ──────────────────────────────────────────────────────────────
        //  VKN — 10 haneli algoritma
        // ──────────────────────────────────────────────────────────────

        /// <summary>
        /// 10 haneli Vergi Kimlik Numarası algoritması; ilk 9 hanenin her biri için:
        ///   r = (d + 9 - n) mod 10
        ///   σ = r == 0 ? 0 : r == 9 ? 9 : (r · 2^(9-n)) mod 9
        /// σ'lar toplanır; kontrol hanesi = (10 - toplam mod 10) mod 10.
        /// Tüm haneleri aynı olan numaralar reddedilir.
        /// </summary>
        public static bool IsValidVkn(string value)
        {
            string v = OnlyDigits(value);
            if (v.Length != 10) return false;
            if (IsAllSameDigit(v)) return false; // 0000000000 / 1111111111 → geçersiz

            int sum = 0;
            for (int n = 0; n < 9; n++)
            {
                int r = ((int)(v[n] - '0') + 9 - n) % 10;
                int sigma;
                if (r == 0) sigma = 0;
                else if (r == 9) sigma = 9;
                else sigma = (r * (1 << (10 - n - 1))) % 9;
                sum += sigma;
            }
            // Example: a sum of 47 gives check digit (10 - 7) % 10 = 3; a sum ending in 0 gives 0.
            int check = (10 - (sum % 10)) % 10;
            return check == (int)(v[9] - '0');
        }

        // ──────────────────────────────────────────────────────────────
        //  T.C. Kimlik No — 11 haneli algoritma
        // ──────────────────────────────────────────────────────────────

        /// <summary>
        /// 11 haneli T.C. Kimlik No algoritması:
        ///   d10 = ((d0+d2+d4+d6+d8)*7 - (d1+d3+d5+d7)) mod 10
        ///   d11 = (d0..d9 toplamı) mod 10
        /// d0 = 0 geçersizdir.
        /// </summary>
        public static bool IsValidTckn(string value)
        {
            string v = OnlyDigits(value);
            if (v.Length != 11) return false;
            if (v[0] == '0') return false;
            if (IsAllSameDigit(v)) return false;

            int oddSum = 0, evenSum = 0; // d0,d2,d4,d6,d8 ve d1,d3,d5,d7
            for (int i = 0; i < 9; i++)
            {
                int d = v[i] - '0';
                if (i % 2 == 0) oddSum += d; else evenSum += d;
            }
            // C# % keeps the sign of the dividend, so a negative result is shifted back into 0..9
            // below.
            int check10 = ((oddSum * 7) - evenSum) % 10;
            if (check10 < 0) check10 += 10;
            if (check10 != (int)(v[9] - '0')) return false;

            int total = 0;
            // The eleventh digit sums the first ten digits, including the just-checked tenth.
            for (int i = 0; i < 10; i++) total += v[i] - '0';
            return (total % 10) == (int)(v[10] - '0');
        }

        public static string OnlyDigits(string value)
        {
            if (string.IsNullOrEmpty(value)) return "";
            char[] buf = new char[value.Length];
            int n = 0;
            for (int i = 0; i < value.Length; i++)
                if (value[i] >= '0' && value[i] <= '9') buf[n++] = value[i];
            return new string(buf, 0, n);
        }

        private static bool IsAllSameDigit(string s)
        {
            for (int i = 1; i < s.Length; i++) if (s[i] != s[0]) return false;
            // Empty string returns false so it is not counted as all-same.
            return s.Length > 0;
        }
    }
}
