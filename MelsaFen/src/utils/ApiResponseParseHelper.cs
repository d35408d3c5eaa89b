using System;
using System.Text.RegularExpressions;

namespace MelsaFen.utils
{
    /// <summary>Sunucu JSON yerine HTML hata sayfası döndürdüğünde kullanıcıya okunur mesaj üretir.</summary>
    public static class ApiResponseParseHelper
    {
        /// <summary>
        /// Gövde HTML ise (Cloudflare/Nginx hata sayfası) "&lt;işlem&gt; sunucusu şu anda yanıt veremiyor"
        /// mesajını, sayfa başlığı varsa onunla birlikte döner; HTML değilse null.
        /// </summary>
        public static string FriendlyHtmlBodyMessage(string body, string operationName)
        {
            if (string.IsNullOrWhiteSpace(body))
                return null;
            string trimmed = body.TrimStart();
            bool html = trimmed.StartsWith("<!", StringComparison.OrdinalIgnoreCase)
                || trimmed.StartsWith("<html", StringComparison.OrdinalIgnoreCase)
                || (trimmed[0] == '<' && trimmed.IndexOf("<head", StringComparison.OrdinalIgnoreCase) >= 0);
            if (!html)
                return null;

            var title = Regex.Match(body, @"<title[^>]*>\s*(.*?)\s*</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            string detail = title.Success && title.Groups[1].Value.Length > 0 ? " (" + title.Groups[1].Value + ")" : "";
            return operationName + " sunucusu şu anda yanıt veremiyor" + detail + ". Lütfen daha sonra tekrar deneyiniz.";
        }
    }
}
