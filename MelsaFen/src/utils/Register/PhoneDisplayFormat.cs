using System;
using System.Text;

namespace MelsaFen.utils.Register
{
    /// <summary>
    /// Türk cep telefonunu kullanıcıya gösterilecek biçime getiren SAF yardımcı — ekrandan
    /// bağımsız (mesaj kutusu, log) kullanılabilir.
    ///
    /// <b>BİÇİM</b>: "(5xx) xxx xx xx" — yaygın Türkçe gösterim.
    ///
    /// <b>DOĞRULAMA KURALI</b>: <see cref="IsValidMobile"/> kasıtlı olarak kaba tutuluyor:
    /// 10 hane + 5 ile başlamak (Türk cep numarası ön eki) — operatör ön eki listesi
    /// dayatılmıyor.
    /// </summary>
    public static class PhoneDisplayFormat
    {
        /// <summary>"5301234567" → "(530) 123 45 67". Rakamlar eksikse mevcut olanlar
        /// alanlarına parça parça yerleştirilir.</summary>
        public static string Format(string value)
        {
            string d = TurkishGsmInput.NormalizeTo10Digits(value);
            if (d.Length == 0) return "";
            var sb = new StringBuilder(16);
            // Partial input is formatted as far as it goes; "53" gives "(53" with no closing
            // parenthesis until three digits exist.
            sb.Append('(').Append(d.Substring(0, Math.Min(3, d.Length)));
            if (d.Length < 3) return sb.ToString();
            sb.Append(')');
            if (d.Length > 3) sb.Append(' ').Append(d.Substring(3, Math.Min(3, d.Length - 3)));
            if (d.Length > 6) sb.Append(' ').Append(d.Substring(6, Math.Min(2, d.Length - 6)));
            if (d.Length > 8) sb.Append(' ').Append(d.Substring(8, Math.Min(2, d.Length - 8)));
            return sb.ToString();
        }

        /// <summary>"(530) 123 45 67" → "5301234567".</summary>
        public static string ToRaw(string displayText)
        {
            return TurkishGsmInput.NormalizeTo10Digits(displayText);
        }

        /// <summary>Canlı-düzenleme yardımcısı: metni yeniden biçimlendirir ve imleci korur.
        /// <paramref name="caretIndex"/>'e kadarki rakam sayısı, yeni biçimlenmiş metinde aynı
        /// rakam sayısına denk gelen konuma taşınır (imleç rakamlardan birinin arkasında durur);
        /// hiç rakam yoksa imleç başa döner.</summary>
        public static void Reformat(string currentText, int caretIndex, out string newText, out int newCaretIndex)
        {
            currentText = currentText ?? "";
            if (caretIndex < 0) caretIndex = 0;
            if (caretIndex > currentText.Length) caretIndex = currentText.Length;
            int rawBeforeCaret = 0;
            for (int i = 0; i < caretIndex; i++)
                if (currentText[i] >= '0' && currentText[i] <= '9') rawBeforeCaret++;

            newText = Format(currentText);
            // With no digits before the caret the caret goes to position 0.
            if (rawBeforeCaret <= 0) { newCaretIndex = 0; return; }

            int count = 0, pos = newText.Length;
            for (int i = 0; i < newText.Length; i++)
            {
                if (newText[i] >= '0' && newText[i] <= '9')
                {
                    count++;
                    // Caret lands just after the digit with the same ordinal as before; if the
                    // text now has fewer digits, it goes to the end.
                    if (count == rawBeforeCaret) { pos = i + 1; break; }
                }
            }
            newCaretIndex = Math.Min(pos, newText.Length);
        }

        /// <summary>10 hane VE 5 ile başlıyor olmalı — başka bir kural dayatılmıyor.</summary>
        public static bool IsValidMobile(string value)
        {
            string d = TurkishGsmInput.NormalizeTo10Digits(value);
            return d.Length == 10 && d[0] == '5';
        }

        /// <summary>Kullanıcıya gösterilecek kısa açıklama — sorun yoksa "".</summary>
        public static string DescribeProblem(string value)
        {
            string d = TurkishGsmInput.NormalizeTo10Digits(value);
            if (d.Length == 0) return "Telefon numarası gerekli.";
            // The leading-5 check comes before the length check, so a short number starting with
            // another digit reports the prefix problem.
            if (d[0] != '5') return "Cep telefonu 5 ile başlamalı — SMS doğrulaması bu numaraya gidecek.";
            if (d.Length < 10) return "Numara eksik: " + d.Length + "/10 hane.";
            return "";
        }

        /// <summary>SMS gönderiminde kullanılacak uluslararası biçim (+905xxxxxxxxx);
        /// numara 10 hane değilse "".</summary>
        public static string ToInternational(string value)
        {
            string d = TurkishGsmInput.NormalizeTo10Digits(value);
            // Shorter or otherwise normalized-invalid input yields "" rather than a partial
            // number.
            if (d.Length != 10) return "";
            return "+90" + d;
        }
    }
}
