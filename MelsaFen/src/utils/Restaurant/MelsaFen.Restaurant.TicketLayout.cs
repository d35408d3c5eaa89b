/*
 * Maps a paper width in millimetres to ticket layout values: page width in hundredths of an inch,
 * separator length in characters and font sizes in points. Every method normalizes the width
 * first, so only two layouts exist, 58 mm and 80 mm.
 */
namespace MelsaFen.utils.Restaurant
{
    /// <summary>Yazıcı kâğıt genişliğine göre fiş satır uzunluğu ve harf boyutları.</summary>
    public static class RestTicketLayout
    {
        public static int NormalizeMm(int mm)
        {
            // Any value other than exactly 58, such as 57 or 0, becomes 80.
            return mm == 58 ? 58 : 80;
        }

        public static int FromPrinter(RestPrinter printer)
        {
            // A null printer gets the 80 mm layout.
            return NormalizeMm(printer != null ? printer.PaperWidthMm : 80);
        }

        /// <summary>Sayfa genişliği (1/100 inç)</summary>
        public static int PaperWidthHundredths(int mm)
        {
            return NormalizeMm(mm) == 58 ? 220 : 280;
        }

        public static int SepChars(int mm)
        {
            return NormalizeMm(mm) == 58 ? 24 : 36;
        }

        public static float TitlePt(int mm)
        {
            return NormalizeMm(mm) == 58 ? 11f : 14f;
        }

        public static float BoldPt(int mm)
        {
            return NormalizeMm(mm) == 58 ? 9f : 11f;
        }

        public static float RegPt(int mm)
        {
            return NormalizeMm(mm) == 58 ? 8f : 10f;
        }

        public static float SmallPt(int mm)
        {
            return NormalizeMm(mm) == 58 ? 7.5f : 9f;
        }

        public static float TotalPt(int mm)
        {
            return NormalizeMm(mm) == 58 ? 11f : 13f;
        }

        public static string Sep(int mm, char c = '-')
        {
            // Gives 24 copies of the character at 58 mm and 36 at 80 mm.
            return new string(c, SepChars(mm));
        }
    }
}
