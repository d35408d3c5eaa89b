/*
 * Supplies the application's bitmaps as static properties; each property calls Blank with a fixed
 * size, so every read builds and returns a new Bitmap rather than a cached one.
 */
namespace MelsaFen.Properties
{
    /// <summary>
    /// Uygulama görsel kaynakları. Özgün görseller projeyle gelmediğinden her biri boş
    /// (saydam) bir yer tutucudur; üretilmiş kaynak sınıfı gibi her erişimde yeni bir Bitmap döner.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Creates an empty bitmap of the given size; GDI+ rejects a zero or negative width or
        /// height with an ArgumentException, so every size passed below must stay positive.
        /// </summary>
        private static System.Drawing.Bitmap Blank(int width, int height)
        {
            return new System.Drawing.Bitmap(width, height);
        }

        /// <summary>
        /// These properties have no backing field, so two reads of the same name give two distinct
        /// Bitmap objects; the caller owns each one and can dispose it without affecting later
        /// reads.
        /// </summary>
        internal static System.Drawing.Bitmap alarmnotification => Blank(32, 32);
        internal static System.Drawing.Bitmap banknote_5 => Blank(32, 32);
        internal static System.Drawing.Bitmap close => Blank(32, 32);
        internal static System.Drawing.Bitmap discount11 => Blank(32, 32);
        internal static System.Drawing.Bitmap done => Blank(32, 32);
        internal static System.Drawing.Bitmap euro => Blank(32, 32);
        internal static System.Drawing.Bitmap invoice => Blank(32, 32);
        internal static System.Drawing.Bitmap keyboard => Blank(32, 32);
        internal static System.Drawing.Bitmap moneycash => Blank(32, 32);
        internal static System.Drawing.Bitmap plus => Blank(32, 32);
        internal static System.Drawing.Bitmap plus2 => Blank(32, 32);
        internal static System.Drawing.Bitmap printer => Blank(32, 32);
        internal static System.Drawing.Bitmap ProductDelete => Blank(32, 32);
        internal static System.Drawing.Bitmap ProductDelete2 => Blank(32, 32);
        internal static System.Drawing.Bitmap ProductDelete21 => Blank(32, 32);
        internal static System.Drawing.Bitmap productEdit => Blank(32, 32);
        internal static System.Drawing.Bitmap productFilter => Blank(32, 32);
        internal static System.Drawing.Bitmap produstReturn => Blank(32, 32);
        internal static System.Drawing.Bitmap question => Blank(32, 32);
        /// <summary>
        /// One of the two 64 by 64 images; most of the icons in this list are 32 by 32.
        /// </summary>
        internal static System.Drawing.Bitmap real_timex64 => Blank(64, 64);
        internal static System.Drawing.Bitmap repairing => Blank(32, 32);
        internal static System.Drawing.Bitmap right_arrow => Blank(32, 32);
        internal static System.Drawing.Bitmap submitbutton => Blank(32, 32);
        internal static System.Drawing.Bitmap tick => Blank(32, 32);
        internal static System.Drawing.Bitmap turkishlira => Blank(32, 32);
        internal static System.Drawing.Bitmap turkishlira32 => Blank(32, 32);
        internal static System.Drawing.Bitmap undo => Blank(32, 32);
        /// <summary>
        /// The two wide images share a 160 by 48 size, a banner shape rather than the square icon
        /// sizes.
        /// </summary>
        internal static System.Drawing.Bitmap welsavia_logo => Blank(160, 48);
        internal static System.Drawing.Bitmap welsaviaOctopus => Blank(160, 48);
        internal static System.Drawing.Bitmap yerliuretim => Blank(64, 64);
    }
}
