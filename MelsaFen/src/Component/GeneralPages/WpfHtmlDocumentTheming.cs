using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using MelsaFen.utils;

namespace MelsaFen.Component.GeneralPages
{
    /// <summary>Kayıtlı WPF temasına göre HTML belgesi (Versiyon notu / hakkımızda sözleşmesi).</summary>
    public static class WpfHtmlDocumentTheming
    {
        /// <summary>Word kaynaklı inline renk/arka plan override eder; belge arka planı şeffaf kalır.</summary>
        public static string PrepareThemedHtml(string raw)
        {
            // Empty or whitespace input is swapped for a minimal skeleton, so the head-insertion
            // logic below always finds a </head>.
            if (string.IsNullOrWhiteSpace(raw))
                raw = "<html><head></head><body></body></html>";

            // Colours come from the saved preset and the current dark flag, so the same input
            // gives different HTML after a theme change.
            var p = WpfThemePreset.GetUiScheme(WpfThemePreset.GetSavedPresetIdOrDefault(), ThemeHelper.IsDark);
            // WindowBg: açık/koyu temayla uyumlu düz yüzey, yazı tersine çevrilmez
            var bg = p.ModWindowBg;
            var text = p.ModTextPrimary;
            // Gün ışığı: koyu kutu + beyaz yazı (ok/U kromin görünmesi) yerine tam beyaz kutu + koyu yazı
            if (ThemeHelper.IsDark)
            {
                // In dark mode the theme colours are replaced on purpose by a white page with dark
                // text, the inverse of the app theme.
                bg = "#FFFFFF";
                text = "#1C1917";
            }

            // Doubled braces are literal CSS braces in string.Format. Slot {0} is the page
            // background, {1} the text colour and {2} the link colour. The InvariantCulture
            // argument keeps the formatting independent of the machine locale.
            var cssOverride = string.Format(
                CultureInfo.InvariantCulture,
                "<style type=\"text/css\">" +
                "html,body{{background-color:{0}!important;color:{1}!important;}}" +
                "p,span,div,li,td,th,font,b,strong,i,em,.MsoNormal,.MsoHyperlink,.WordSection1{{color:{1}!important;background-color:transparent!important;}}" +
                "a,a:link,a:visited,a:hover{{color:{2}!important;background-color:transparent!important;}}" +
                "</style>",
                bg,
                text,
                p.AccentBlue);

            var meta = "<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\"/>";
            // The order of preference is: before </head>, then right after <head>, then wrap the
            // whole input. Only the first occurrence is used. An "<head " tag with attributes is
            // not matched by the second check and falls through to wrapping.
            var headClose = raw.IndexOf("</head>", StringComparison.OrdinalIgnoreCase);
            if (headClose >= 0)
                raw = raw.Insert(headClose, meta + cssOverride);
            else
            {
                var openHead = raw.IndexOf("<head>", StringComparison.OrdinalIgnoreCase);
                if (openHead >= 0)
                {
                    var insertAt = openHead + "<head>".Length;
                    raw = raw.Insert(insertAt, meta + cssOverride);
                }
                else
                    raw = "<html><head>" + meta + cssOverride + "</head><body>" + raw + "</body></html>";
            }

            // WebBrowser, <body link="#0000FF"> gibi öznitelikleri CSS !important'tan yüksek önce uygular; kaldır
            raw = Regex.Replace(raw, @"\slink\s*=\s*[^>\s]+", "", RegexOptions.IgnoreCase);
            // These patterns remove any whitespace-led link= or vlink= anywhere in the document,
            // including in text or on other tags, not only on body. The value is taken up to the
            // next space or '>'.
            raw = Regex.Replace(raw, @"\svlink\s*=\s*[^>\s]+", "", RegexOptions.IgnoreCase);

            return raw;
        }

        /// <summary>
        /// <see cref="WebBrowser.NavigateToString"/> çok büyük HTML (ör. fatura önizleme base64 görseli) için MSHTML'de hata verip beyaz sayfa üretebiliyor.
        /// Bellekte uzun string atamak yerine UTF-8 BOM'lu geçici dosya + <see cref="WebBrowser.Navigate(Uri)"/> kullanılır.
        /// Geçici dosyayı include ettiğiniz pencerenin Closed (ör. OnBrowserClosed) adımında silin.
        /// </summary>
        /// <returns>Kaydedilen dosya yolu; dosya yazılamazsa null (yine NavigateToString denenir).</returns>
        public static string NavigateBrowserToPreparedHtml(WebBrowser browser, string preparedHtml, string previousTempPath = null)
        {
            // The previous temp file is deleted first, even when browser is null, so callers can
            // pass the last path on every navigation without leaking files.
            DeleteTempHtmlFile(previousTempPath);
            if (browser == null)
                return null;

            preparedHtml = preparedHtml ?? "";

            try
            {
                // A GUID name avoids collisions between windows and calls. The .html extension
                // makes the browser treat the file as HTML.
                var filePath = Path.Combine(Path.GetTempPath(), "gardatix_wb_" + Guid.NewGuid().ToString("N") + ".html");
                // The UTF-8 BOM lets the browser detect the encoding from the file itself,
                // alongside the injected meta charset.
                var bom = new UTF8Encoding(true);
                File.WriteAllText(filePath, preparedHtml, bom);
                browser.Navigate(new Uri(filePath));
                return filePath;
            }
            catch
            {
                // Fallback path: the file write or Navigate failed, so the in-memory route is
                // tried and any error from it is swallowed. A null return then means there is no
                // temp file to delete.
                try
                {
                    browser.NavigateToString(preparedHtml);
                }
                catch
                {
                }

                return null;
            }
        }

        /// <summary>Pencere kapanırken <see cref="NavigateBrowserToPreparedHtml"/> ile üretilen geçici html'i siler.</summary>
        public static void DeleteTempHtmlFile(string tempPath)
        {
            if (string.IsNullOrEmpty(tempPath))
                return;
            try
            {
                // Errors are ignored because the file may still be locked by the browser or
                // already gone; a leftover file stays in the temp folder.
                File.Delete(tempPath);
            }
            catch
            {
            }
        }
    }
}
