/*
 * Loads the embedded about-us agreement HTML, puts the HTML-encoded phone text into its __PHONE__
 * placeholder, and passes the result to WpfHtmlDocumentTheming.PrepareThemedHtml for theme
 * colours. If the resource is absent, a small fallback page comes back instead of an exception.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace MelsaFen.Component.GeneralPages
{
    /// <summary>
    /// Hakkımızda sözleşmesi; gömülü AboutUsAgreement.html kaynağından okunur.
    /// Pencere teması: GeneralPages.WpfHtmlDocumentTheming.PrepareThemedHtml.
    /// </summary>
    internal static class AboutUsAgreementProvider
    {
        public static string LoadThemedDocument(string supportPhoneDisplay)
        {
            var raw = LoadRawTemplate();
            // A null phone becomes an empty string, and encoding stops characters such as < or &
            // from being read as markup.
            var safePhone = WebUtility.HtmlEncode(supportPhoneDisplay ?? "");
            raw = raw.Replace("__PHONE__", safePhone);
            return WpfHtmlDocumentTheming.PrepareThemedHtml(raw);
        }

        private static string LoadRawTemplate()
        {
            var asm = typeof(AboutUsAgreementProvider).Assembly;
            // Matches the resource name by suffix, ignoring case, so its namespace prefix need not
            // be known. The first match wins.
            var resourceName = asm.GetManifestResourceNames()
                .FirstOrDefault(n => n.EndsWith("AboutUsAgreement.html", StringComparison.OrdinalIgnoreCase));
            if (string.IsNullOrEmpty(resourceName))
                return "<html><head></head><body><p>AboutUsAgreement.html bulunamadı.</p></body></html>";

            using (var stream = asm.GetManifestResourceStream(resourceName))
            using (var reader = new StreamReader(stream, Encoding.UTF8))
                return reader.ReadToEnd();
        }
    }
}
