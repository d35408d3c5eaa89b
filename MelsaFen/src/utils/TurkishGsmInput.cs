using System.Text;

namespace MelsaFen.utils
{
    /// <summary>Türk cep telefonu girişini başında 0 / +90 olmadan en fazla 10 rakama indirger.</summary>
    public static class TurkishGsmInput
    {
        /// <summary>
        /// "+90 (530) 123 45 67", "0530 123 45 67", "905301234567" → "5301234567". Eksik girişte
        /// mevcut rakamlar döner ("053" → "53"); 10 rakamdan fazlası atılır.
        /// </summary>
        public static string NormalizeTo10Digits(string value)
        {
            if (string.IsNullOrEmpty(value))
                return "";
            var sb = new StringBuilder(value.Length);
            foreach (char ch in value)
                if (ch >= '0' && ch <= '9')
                    sb.Append(ch);
            string d = sb.ToString();

            // Ülke kodu: "+90" ile yazılmışsa ya da 10 haneden uzun numara 90 ile başlıyorsa.
            if (d.StartsWith("90") && (value.TrimStart().StartsWith("+") || d.Length > 10))
                d = d.Substring(2);
            d = d.TrimStart('0');
            return d.Length > 10 ? d.Substring(0, 10) : d;
        }
    }
}
