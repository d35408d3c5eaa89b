/*
 * Stores one product image per barcode as a file named after the barcode in a single image folder.
 * Callers can look an image up, replace it, delete it, or list which barcodes have one. Every path
 * combines ImageRoot, which is resolved once and then reused, with the barcode passed through
 * Sanitize and one of the allowed extensions. Set calls Remove before copying, so each barcode
 * keeps only one extension, and both methods clear the cached thumbnail for that barcode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MelsaFen.Business;

namespace MelsaFen.utils.Restaurant
{
    /// <summary>
    /// Ürün görsellerini yereldeki dosya sisteminde barkod adıyla tutar.
    ///
    /// Klasör:
    ///   %AppData%\MelsaFen\product_images\
    ///   (oluşturulamazsa uygulama klasöründeki product_images\ kullanılır)
    ///
    ///   Dosya formatı &lt;barkod&gt;.&lt;ext&gt; (png, jpg, jpeg, webp, gif, bmp).
    ///   Görsel değiştiğinde veya silindiğinde miniatür önbelleği (ProductImageThumbHelper) geçersiz kılınır.
    /// </summary>
    public static class ProductImageStore
    {
        /// <summary>
        /// Order matters because Get returns the first file that exists in this order, so if both
        /// 123.png and 123.jpg exist, 123.png wins.
        /// </summary>
        private static readonly string[] AllowedExtensions = { ".png", ".jpg", ".jpeg", ".webp", ".gif", ".bmp" };
        private static readonly object _lock = new object();
        /// <summary>
        /// This is null until ImageRoot is first read and is only assigned inside the lock.
        /// </summary>
        private static string _imageRoot;

        public static string ImageRoot
        {
            get
            {
                // This is the fast path without locking. The second check inside the lock stops
                // two first-time callers from both resolving and creating the folder.
                if (_imageRoot != null) return _imageRoot;
                lock (_lock)
                {
                    if (_imageRoot != null) return _imageRoot;
                    try
                    {
                        _imageRoot = System.IO.Path.Combine(
                            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                            "MelsaFen",
                            "product_images");
                        // A failure here, like a failure while building the path, sends control to
                        // the fallback below.
                        Directory.CreateDirectory(_imageRoot);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("ProductImageStore.ImageRoot", ex.Message);
                        // The fallback path is stored even if creating the folder fails, so later
                        // reads return it without retrying.
                        _imageRoot = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "product_images");
                        try { Directory.CreateDirectory(_imageRoot); } catch { }
                    }
                    return _imageRoot;
                }
            }
        }

        /// <summary>Barkod için kayıtlı görsel var mı — tam yolu döner veya null.</summary>
        public static string Get(string barcode)
        {
            if (string.IsNullOrWhiteSpace(barcode)) return null;
            string safe = Sanitize(barcode);
            foreach (var ext in AllowedExtensions)
            {
                string p = System.IO.Path.Combine(ImageRoot, safe + ext);
                if (File.Exists(p)) return p;
            }
            return null;
        }

        /// <summary>Sourcepath'teki görseli barkod adıyla ImageRoot'a kopyalar (eskiyi siler).</summary>
        public static bool Set(string barcode, string sourcePath, out string savedPath)
        {
            savedPath = null;
            if (string.IsNullOrWhiteSpace(barcode)) return false;
            if (string.IsNullOrEmpty(sourcePath) || !File.Exists(sourcePath)) return false;
            string ext = (System.IO.Path.GetExtension(sourcePath) ?? "").ToLowerInvariant();
            // The lowercased extension must be an allowed one: 'photo.JPG' becomes '.jpg' and
            // passes, while '.tiff' is logged and rejected.
            if (Array.IndexOf(AllowedExtensions, ext) < 0)
            {
                Logger.Error("ProductImageStore.Set", "Desteklenmeyen format: " + ext);
                return false;
            }
            try
            {
                // Files under every extension are deleted first, so saving 123.jpg over an
                // existing 123.png leaves only the new file for Get to find.
                Remove(barcode);
                string dest = System.IO.Path.Combine(ImageRoot, Sanitize(barcode) + ext);
                File.Copy(sourcePath, dest, true);
                savedPath = dest;
                // Thumbnail invalidation is best effort, and its failure does not turn a completed
                // copy into a false result.
                try { ProductImageThumbHelper.Invalidate(barcode); } catch { }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("ProductImageStore.Set", ex.Message);
                return false;
            }
        }

        /// <summary>Barkodla eşleşen tüm uzantıları siler. Silinen dosya sayısını döner.</summary>
        public static int Remove(string barcode)
        {
            if (string.IsNullOrWhiteSpace(barcode)) return 0;
            int deleted = 0;
            string safe = Sanitize(barcode);
            foreach (var ext in AllowedExtensions)
            {
                string p = System.IO.Path.Combine(ImageRoot, safe + ext);
                // Each extension is tried on its own, so a file that cannot be deleted is logged
                // while the others are still deleted and counted.
                try { if (File.Exists(p)) { File.Delete(p); deleted++; } }
                catch (Exception ex) { Logger.Error("ProductImageStore.Remove", ex.Message); }
            }
            // This runs even when nothing was deleted, so a leftover thumbnail for a barcode with
            // no source image is dropped too.
            try { ProductImageThumbHelper.Invalidate(barcode); } catch { }
            return deleted;
        }

        /// <summary>Dizindeki kabul edilmiş görsellerin barkod listesi.</summary>
        public static HashSet<string> ListBarcodesWithImages()
        {
            var set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                if (!Directory.Exists(ImageRoot)) return set;
                // Only the top-level folder is listed, so files in the thumbs subfolder are not
                // counted.
                foreach (var f in Directory.GetFiles(ImageRoot))
                {
                    string ext = (System.IO.Path.GetExtension(f) ?? "").ToLowerInvariant();
                    if (Array.IndexOf(AllowedExtensions, ext) < 0) continue;
                    string name = System.IO.Path.GetFileNameWithoutExtension(f);
                    // Names come back as stored, so a barcode whose characters were replaced by
                    // '_' appears in its replaced form.
                    set.Add(Unsanitize(name));
                }
            }
            catch (Exception ex)
            {
                Logger.Error("ProductImageStore.List", ex.Message);
            }
            return set;
        }

        private static string Sanitize(string s)
        {
            if (string.IsNullOrEmpty(s)) return "_";
            var invalid = System.IO.Path.GetInvalidFileNameChars();
            var sb = new System.Text.StringBuilder(s.Length);
            // Each character that is invalid in a file name becomes '_', so 'A/B' becomes 'A_B'.
            // Two barcodes that differ only in such characters map to the same file.
            foreach (var c in s) sb.Append(Array.IndexOf(invalid, c) >= 0 ? '_' : c);
            return sb.ToString();
        }
        private static string Unsanitize(string s) { return s; }
    }
}
