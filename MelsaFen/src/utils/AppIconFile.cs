/*
 * Finds the window icon by trying a fixed list of icon file names under the application base
 * directory. For each name it checks the images subfolder before the base folder itself. GetPath
 * falls back to FileName under images even when that file does not exist, so callers must check
 * that the file exists before loading it.
 */
using System;
using System.IO;

namespace MelsaFen.utils
{
    /// <summary>Uygulama pencere / görev kutusu ikonu — <see cref="AppIconFile.FileName"/> · images/ tercih.</summary>
    public static class AppIconFile
    {
        public const string FileName = "icon.ico";

        public static string GetPath()
        {
            string found = TryFindIconFile();
            if (found != null)
                return found;
            string root = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return Path.Combine(root, "images", FileName);
        }

        /// <summary>TrendPOS.ico · images/ altında → ardından aynı isimli düz dosya.</summary>
        public static string TryFindIconFile()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // Candidate order sets the priority. The first name found in either location wins, so
            // an earlier name sitting directly in the base folder beats a later name under images.
            foreach (string name in IconCandidates)
            {
                string fromImages = Path.Combine(root, "images", name);
                if (File.Exists(fromImages))
                    return fromImages;
                string direct = Path.Combine(root, name);
                if (File.Exists(direct))
                    return direct;
            }
            return null;
        }

        private static readonly string[] IconCandidates =
        {
            "TrendPOS.ico", "trendpos.ico", "icon.ico", "trendpos_app.ico",
            "fenrira_logo-15 (1).ico", "fenrira_logo-15.ico", "fenrira_app.ico", "MelsaFen.ico"
        };
    }
}
