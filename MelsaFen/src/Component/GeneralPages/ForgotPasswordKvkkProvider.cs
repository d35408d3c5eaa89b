/*
 * Loads the ForgotPasswordKvkk.html page embedded in the assembly and passes it through the shared
 * HTML theming before it is shown.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace MelsaFen.Component.GeneralPages
{
    internal static class ForgotPasswordKvkkProvider
    {
        public static string LoadThemedDocument()
        {
            // Re-use the project's theming helper
            return WpfHtmlDocumentTheming.PrepareThemedHtml(LoadRawTemplate());
        }

        private static string LoadRawTemplate()
        {
            Assembly assembly = typeof(ForgotPasswordKvkkProvider).Assembly;
            // Find the resource name (robust way for embedded resources)
            string resourceName = assembly.GetManifestResourceNames()
                .FirstOrDefault(n => n.EndsWith("ForgotPasswordKvkk.html", StringComparison.OrdinalIgnoreCase));

            // Resources are matched by name suffix, so the first one whose name ends in
            // ForgotPasswordKvkk.html is used. If none matches, a small placeholder page is
            // returned instead of throwing.
            if (string.IsNullOrEmpty(resourceName))
            {
                return "<html><head></head><body><p>ForgotPasswordKvkk.html bulunamadı.</p></body></html>";
            }

            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
