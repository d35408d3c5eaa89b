using System;

namespace MelsaFen.utils.Register
{
    /// <summary>
    /// TAPDK belge numarası format denetimi. Üç ayrı numara türü var ve
    /// birbirine karıştırılmamalı:
    ///
    ///   Sigara (PT)               →  8 rakam + "PT"   ör: 12345678PT
    ///   Alkol — pazar             →  8 rakam + "PI"   ör: 12345678PI
    ///   Alkol — restoran          → 10 rakam + "AI"   ör: 0101014253AI
    ///
    /// Boş değer hata sayılmaz. Yalnızca formatın YANLIŞLIĞI yakalanır.
    /// </summary>
    public static class TapdkValidator
    {
        public enum TapdkKind
        {
            Cigarette,
            AlcoholRetail,
            AlcoholRestaurant
        }

        public sealed class Result
        {
            public bool IsEmpty { get; internal set; }
            public bool IsAcceptable { get; internal set; } // sonek ve rakamlar doğru; hane sayısı farklı olabilir
            public bool IsExactMatch { get; internal set; } // sonek ve hane sayısı türe birebir uyuyor
            public string Message { get; internal set; }
        }

        /// <summary>Girilen değerin türe uygun bir örneği (bilgilendirme için).</summary>
        public static string ExampleFor(TapdkKind kind)
        {
            switch (kind)
            {
                case TapdkKind.Cigarette: return "12345678PT";
                case TapdkKind.AlcoholRetail: return "12345678PI";
                case TapdkKind.AlcoholRestaurant: return "0101014253AI";
                default: return "";
            }
        }

        /// <summary>Boşluk/tire/nokta gibi ayırıcıları atar ve harfleri büyütür; canlı kontrol ve eşleme için.</summary>
        public static string Normalize(string value)
        {
            if (string.IsNullOrEmpty(value)) return "";
            char[] buf = new char[value.Length];
            int n = 0;
            for (int i = 0; i < value.Length; i++)
            {
                char ch = value[i];
                // Dotless and dotted i variants all become "I", so "pi" and "Pİ" normalize to
                // "PI".
                if (ch == 'ı' || ch == 'i' || ch == 'İ') ch = 'I';
                else if (char.IsLetter(ch)) ch = char.ToUpperInvariant(ch);
                // Anything not a letter or digit is dropped, so "1234-5678 pt" becomes
                // "12345678PT".
                if (char.IsLetterOrDigit(ch)) buf[n++] = ch;
            }
            return new string(buf, 0, n);
        }

        /// <summary>
        /// Değerin türüne uygun soneki, rakam kısmı ve hane sayısını denetler.
        /// Sonek yoksa, rakam kısmı boşsa ya da rakam olmayan karakter varsa kabul edilmez;
        /// yalnız hane sayısı farklıysa kabul edilir ama tam eşleşme sayılmaz ve uyarı döner.
        /// </summary>
        public static Result Validate(string value, TapdkKind kind)
        {
            string v = Normalize(value);
            if (v.Length == 0)
                return new Result { IsEmpty = true, IsAcceptable = false, IsExactMatch = false, Message = "" };

            int expectedDigits = ExpectedDigitsFor(kind);
            string[] suffixes = SuffixesFor(kind);
            string matchedSuffix = null;
            for (int s = 0; s < suffixes.Length; s++)
                if (v.EndsWith(suffixes[s], StringComparison.Ordinal)) { matchedSuffix = suffixes[s]; break; }

            if (matchedSuffix == null)
                return new Result { IsEmpty = false, IsAcceptable = false, IsExactMatch = false,
                    Message = "Numara \"" + suffixes[0] + "\" ile bitmeli. Örnek: " + ExampleFor(kind) };

            // Suffix is removed before the digit checks, so only what precedes it must be digits.
            string digits = v.Substring(0, v.Length - matchedSuffix.Length);
            if (digits.Length == 0)
                return new Result { IsEmpty = false, IsAcceptable = false, IsExactMatch = false,
                    Message = "Belge numarasının rakam kısmı eksik. Örnek: " + ExampleFor(kind) };

            for (int i = 0; i < digits.Length; i++)
                if (digits[i] < '0' || digits[i] > '9')
                    return new Result { IsEmpty = false, IsAcceptable = false, IsExactMatch = false,
                        Message = "Son iki harf dışındaki karakterler rakam olmalı. Örnek: " + ExampleFor(kind) };

            // Wrong digit count is still acceptable but not exact; callers may show Message as a
            // warning.
            if (digits.Length != expectedDigits)
                return new Result { IsEmpty = false, IsAcceptable = true, IsExactMatch = false,
                    Message = "Beklenen " + expectedDigits + " rakam, siz " + digits.Length + " rakam girdiniz. Örnek: " + ExampleFor(kind) };

            return new Result { IsEmpty = false, IsAcceptable = true, IsExactMatch = true, Message = "" };
        }

        public static string[] SuffixesFor(TapdkKind kind)
        {
            switch (kind)
            {
                case TapdkKind.Cigarette: return new[] { "PT" };
                // The "İ" variants cannot survive Normalize, which maps "İ" to "I"; they matter
                // only if SuffixesFor is used on raw text.
                case TapdkKind.AlcoholRetail: return new[] { "PI", "Pİ" };
                case TapdkKind.AlcoholRestaurant: return new[] { "AI", "Aİ" };
                default: return new string[0];
            }
        }

        private static int ExpectedDigitsFor(TapdkKind kind)
        {
            // Every kind except restaurant alcohol expects 8 digits.
            return kind == TapdkKind.AlcoholRestaurant ? 10 : 8;
        }
    }
}
