using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using MelsaFen.Business;

namespace MelsaFen.utils.Restaurant
{
    /// <summary>
    /// Tam boyut kaynak görselden küçük bir JPEG miniatür üretir.
    ///
    /// Miniatür boyutu: uzun kenar MaxEdgePx olacak şekilde ölçeklenir; diğer kenar aynı en-boy oranıyla
    /// orantılı hesaplanır. HighQuality bicubic + PixelOffset HighQuality + SmoothingMode HighQuality.
    ///
    /// Miniatür önbellek:
    ///   &lt;ImageRoot&gt;\thumbs\&lt;barkod&gt;.jpg  — kaynak görselden daha yeniyse önbellek kullanılır.
    ///   Web tarafına data: URL + base64 olarak verilir (GetJpegDataUri).
    /// </summary>
    public static class ProductImageThumbHelper
    {
        /// <summary>Miniatürün uzun kenarı (piksel).</summary>
        public const int MaxEdgePx = 100;

        /// <summary>
        /// Hedef dosya boyutu üst limiti (byte). Bu sınıra inene kadar JPEG kalitesi kademeli olarak düşürülür.
        /// </summary>
        public const long TargetMaxBytes = 14000L;

        private static readonly object Lock = new object();

        private static string ThumbRoot
        {
            get
            {
                // Thumbnails live under ImageRoot, so they follow the same AppData or
                // application-folder fallback as the source images.
                string dir = System.IO.Path.Combine(ProductImageStore.ImageRoot, "thumbs");
                try { Directory.CreateDirectory(dir); } catch { /* ignore */ }
                return dir;
            }
        }

        private static string ThumbPath(string barcode)
        {
            return System.IO.Path.Combine(ThumbRoot, Sanitize(barcode) + ".jpg");
        }

        /// <summary>
        /// base64 miniatür (JPEG) string olarak veri URI'si döndürür:
        /// "data:image/jpeg;base64,XXXX". Web doğrudan bunu src= olarak kullanabilir.
        /// barkod için kayıtlı görsel yoksa ya da üretim sırasında hata olursa null.
        /// </summary>
        public static string GetJpegDataUri(string barcode)
        {
            byte[] bytes = GetJpegBytes(barcode);
            if (bytes == null || bytes.Length == 0) return null;
            return "data:image/jpeg;base64," + Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// Barkodun miniatür JPEG byte'larını döndürür:
        ///   1) önbellekte var ve kaynaktan daha yeni ise diskten okunmuş halini döner,
        ///   2) aksi halde kaynaktan yeniden küçültür, önbelleğe yazar ve byte dizisini döner.
        /// </summary>
        public static byte[] GetJpegBytes(string barcode)
        {
            if (string.IsNullOrWhiteSpace(barcode)) return null;

            string src = null;
            try { src = ProductImageStore.Get(barcode); } catch { }
            // If no source image exists, any leftover thumbnail is removed so that it cannot be
            // served later.
            if (string.IsNullOrEmpty(src) || !File.Exists(src))
            {
                Invalidate(barcode);
                return null;
            }

            // Önbellek var ve daha yeni mi?
            string thumbPath = ThumbPath(barcode);
            try
            {
                if (File.Exists(thumbPath))
                {
                    var si = new FileInfo(src);
                    var ti = new FileInfo(thumbPath);
                    // The cache is reused only when it is non-empty and not older than the source.
                    // Replacing the source with a newer file forces a rebuild.
                    if (ti.Length > 0 && ti.LastWriteTimeUtc >= si.LastWriteTimeUtc)
                        return File.ReadAllBytes(thumbPath);
                }
            }
            catch { }

            // Eş zamanlı üretimi kilit ile sınırla.
            lock (Lock)
            {
                try
                {
                    // Kilit alındıktan sonra bir daha dene. (Başka bir çağıran zaten üretmiş
                    // olabilir.)
                    if (File.Exists(thumbPath))
                    {
                        var si = new FileInfo(src);
                        var ti = new FileInfo(thumbPath);
                        if (ti.Length > 0 && ti.LastWriteTimeUtc >= si.LastWriteTimeUtc)
                            return File.ReadAllBytes(thumbPath);
                    }

                    // The thumbnail is regenerated while the lock is held, so only one thread
                    // encodes at a time. A failed cache write still returns the fresh bytes.
                    var bytes = CreateThumbJpeg(src);
                    if (bytes == null || bytes.Length == 0) return null;
                    try { File.WriteAllBytes(thumbPath, bytes); } catch { /* cache yazılamadı: tek tur için sorun değil */ }
                    return bytes;
                }
                catch (Exception ex)
                {
                    Logger.Error("ProductImageThumbHelper.GetJpegBytes", barcode + ": " + ex.Message);
                    return null;
                }
            }
        }

        /// <summary>Belirtilen barkod için miniatür önbellekini siler (kaynak değiştiğinde / ürün silindiğinde).</summary>
        public static void Invalidate(string barcode)
        {
            if (string.IsNullOrWhiteSpace(barcode)) return;
            try
            {
                string p = ThumbPath(barcode);
                if (File.Exists(p)) File.Delete(p);
            }
            catch { /* sessizce */ }
        }

        private static byte[] CreateThumbJpeg(string sourcePath)
        {
            using (var src = Image.FromFile(sourcePath))
            {
                int srcW = src.Width;
                int srcH = src.Height;
                if (srcW < 1 || srcH < 1) return null;

                // Uzun kenar MaxEdgePx, kısa kenar en-boy oranına göre.
                int iDen = MaxEdgePx;
                int iW, iH;
                if (srcW >= srcH)
                {
                    iW = iDen;
                    // The long edge is scaled to 100 and the short edge proportionally, never
                    // below 1. For example, an 800x600 source gives 100x75.
                    iH = Math.Max(1, (int)Math.Round((double)srcH * (double)iDen / srcW));
                }
                else
                {
                    iH = iDen;
                    iW = Math.Max(1, (int)Math.Round((double)srcW * (double)iDen / srcH));
                }

                using (var dst = new Bitmap(iW, iH, PixelFormat.Format24bppRgb))
                {
                    dst.SetResolution(72f, 72f);
                    byte[] best = null;
                    using (var g = Graphics.FromImage(dst))
                    {
                        // Clearing to white before drawing gives transparent sources, such as PNG
                        // or GIF, a white background in the 24-bit JPEG.
                        g.Clear(Color.White);
                        g.CompositingMode = CompositingMode.SourceOver;
                        g.CompositingQuality = CompositingQuality.HighQuality;
                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        g.SmoothingMode = SmoothingMode.HighQuality;
                        g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                        g.DrawImage(src, new Rectangle(0, 0, iW, iH));
                    }

                    // Kalite düşürülür — dosya hedefe yaklaşır.
                    long[] qualities = { 70L, 60L, 50L, 40L, 32L };
                    // Quality steps down until the encoding is at most 14000 bytes. If even
                    // quality 32 is larger, that last encoding is returned anyway.
                    foreach (long q in qualities)
                    {
                        var data = EncodeJpeg(dst, q);
                        if (data == null) continue;
                        best = data;
                        if (data.Length <= TargetMaxBytes) break;
                    }
                    return best;
                }
            }
        }

        private static byte[] EncodeJpeg(Bitmap bmp, long quality)
        {
            ImageCodecInfo jpg = null;
            foreach (var c in ImageCodecInfo.GetImageEncoders())
                if (c != null && string.Equals(c.MimeType, "image/jpeg", StringComparison.OrdinalIgnoreCase)) { jpg = c; break; }
            if (jpg == null) return null;
            using (var ms = new MemoryStream())
            {
                using (var ep = new EncoderParameters(1))
                {
                    ep.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                    bmp.Save(ms, jpg, ep);
                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// This must produce the same names as ProductImageStore.Sanitize, or invalidation would
        /// miss the thumbnail written for a barcode.
        /// </summary>
        private static string Sanitize(string s)
        {
            if (string.IsNullOrEmpty(s)) return "_";
            var invalid = System.IO.Path.GetInvalidFileNameChars();
            var sb = new StringBuilder(s.Length);
            foreach (char c in s) sb.Append(Array.IndexOf(invalid, c) >= 0 ? '_' : c);
            return sb.ToString();
        }
    }
}
