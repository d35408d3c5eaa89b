using System;
using System.Text.RegularExpressions;

namespace MelsaFen.utils
{
    /// <summary>
    /// Kullanıcıya gösterilen mesaj ve başlıkları temizler: teknik istisna önekleri ve yığın izleri
    /// atılır, boş başlık simgeye göre Türkçe başlık alır.
    /// </summary>
    public static class UserFacingAlert
    {
        /// <summary>Null'ı boş metne çevirir, "   at ..." yığın satırlarını ve "System.XxxException:" öneklerini atar.</summary>
        public static string SanitizeMessage(string message)
        {
            if (string.IsNullOrEmpty(message))
                return "";
            string text = message.Replace("\r\n", "\n");
            int stack = text.IndexOf("\n   at ", StringComparison.Ordinal);
            if (stack >= 0)
                text = text.Substring(0, stack);
            text = Regex.Replace(text, @"(?m)^\s*(System\.)?([A-Za-z]+\.)*[A-Za-z]*Exception:\s*", "");
            return text.TrimEnd();
        }

        /// <summary>WinForms simgesi için: başlık boşsa simgeye uygun başlık.</summary>
        public static string NormalizeCaption(string caption, System.Windows.Forms.MessageBoxIcon icon)
        {
            if (!string.IsNullOrWhiteSpace(caption))
                return caption.Trim();
            switch (icon)
            {
                case System.Windows.Forms.MessageBoxIcon.Error: return "Hata";
                case System.Windows.Forms.MessageBoxIcon.Warning: return "Uyarı";
                case System.Windows.Forms.MessageBoxIcon.Question: return "Onay";
                case System.Windows.Forms.MessageBoxIcon.Information: return "Bilgi";
                default: return "TrendPOS";
            }
        }

        /// <summary>WPF simgesi için: başlık boşsa simgeye uygun başlık.</summary>
        public static string NormalizeCaptionWpf(string caption, System.Windows.MessageBoxImage icon)
        {
            if (!string.IsNullOrWhiteSpace(caption))
                return caption.Trim();
            switch (icon)
            {
                case System.Windows.MessageBoxImage.Error: return "Hata";
                case System.Windows.MessageBoxImage.Warning: return "Uyarı";
                case System.Windows.MessageBoxImage.Question: return "Onay";
                case System.Windows.MessageBoxImage.Information: return "Bilgi";
                default: return "TrendPOS";
            }
        }

        /// <summary>Yazarkasa/ödeme cihazı hatasını cihaz hatası olarak çerçeveler.</summary>
        public static string FormatTokenDeviceError(string rawError)
        {
            string detail = SanitizeMessage(rawError);
            if (detail.Length == 0)
                return "Ödeme cihazından yanıt alınamadı.";
            return "Ödeme cihazı işlemi tamamlayamadı:\n\n" + detail;
        }
    }
}
