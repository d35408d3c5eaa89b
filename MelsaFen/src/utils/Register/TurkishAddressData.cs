/*
 * Loads Turkey's province → district → neighbourhood tree from a GZip-compressed, tab-separated
 * text stored as an embedded resource, doing so once, under a lock, on first use. A single index
 * pass builds the Province and District objects, only counts neighbourhood lines, and records the
 * slice of the decoded text that belongs to each district. The whole decoded text stays in memory,
 * so NeighbourhoodsOf can parse just that slice on demand. Name lookups compare values through
 * NormalizeKey, and nearest-place lookups use haversine distances with a cutoff. A failed load
 * does not throw to callers: it leaves an empty province list and a LoadError message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;

namespace MelsaFen.utils.Register
{
    /// <summary>
    /// Türkiye'nin il → ilçe → mahalle ağacı.
    ///
    /// Veri kurulum paketine gömülü, GZip ile sıkıştırılmış, TAB-satırlı tek
    /// metin dosyasında yaşar ve İLK KULLANILDIĞINDA çalışma anında çözülür.
    ///
    /// Dosyanın *indeksi* (il/ilçe adları + koordinat + her ilçe bloğunun
    /// konumu) ilk erişimde kurulur. Bir ilçenin mahalleleri istendiğinde
    /// yalnız o ilçenin metin bloğu ayrıştırılır.
    /// </summary>
    public static class TurkishAddressData
    {
        /// <summary>
        /// The resource must live in this assembly under exactly this manifest name; otherwise
        /// ReadEmbeddedPayload throws FileNotFoundException, which ends up in LoadError.
        /// </summary>
        private const string ResourceName = "MelsaFen.utils.Register.TurkiyeAdres.dat";
        /// <summary>
        /// The decoded text must start with this marker. ParseIndex then skips the marker line
        /// because its second character is not a TAB.
        /// </summary>
        private const string ExpectedHeader = "TRADR1";
        /// <summary>
        /// Serializes the one-time load in EnsureLoaded, so concurrent first callers do not decode
        /// the resource twice.
        /// </summary>
        private static readonly object Gate = new object();

        /// <summary>
        /// Set in a finally block, so a failed load also counts as done and is never retried in
        /// this process.
        /// </summary>
        private static bool _loaded;
        /// <summary>
        /// Kept after indexing because each District stores character offsets into this string. If
        /// it is null after a failure, NeighbourhoodsOf returns an empty list.
        /// </summary>
        private static string _payload;                       // tüm TAB-satırlı metin (sıkıştırmadan sonra)
        private static List<Province> _provinces;

        // ──────────────────────────────────────────────────────────────
        //  Halka açık yüzey
        // ──────────────────────────────────────────────────────────────

        public sealed class Province
        {
            public string Name { get; internal set; }
            public int PlateNo { get; internal set; }
            public double Latitude { get; internal set; }
            public double Longitude { get; internal set; }
            /// <summary>
            /// Hands out the same internal list that FindDistrict and FindNearestDistrict scan, so
            /// any change a caller makes also changes those lookups.
            /// </summary>
            public IList<District> Districts { get { return DistrictList; } }
            public override string ToString() { return Name; }

            internal readonly List<District> DistrictList = new List<District>();
        }

        public sealed class District
        {
            public string Name { get; internal set; }
            public double Latitude { get; internal set; }
            public double Longitude { get; internal set; }
            /// <summary>
            /// Back-reference set by ParseIndex when the district is attached to its province.
            /// </summary>
            public Province Province { get; internal set; }
            /// <summary>
            /// Number of M lines counted under this district during the index pass, available
            /// without parsing the block; NeighbourhoodsOf uses it as the initial list capacity.
            /// </summary>
            public int Count { get { return NeighbourhoodCount; } }
            public override string ToString() { return Name; }

            // Mahalle metnin kendi içindedir; yalnız bu ilçenin metin dilimi.
            internal int BlockStart;
            /// <summary>
            /// BlockStart is the first character after the district's D line. BlockEnd is the
            /// offset where the next P or D line begins, or the text length for the last district.
            /// </summary>
            internal int BlockEnd;
            internal int NeighbourhoodCount;
        }

        public sealed class Neighbourhood
        {
            public string Name { get; internal set; }
            public string PostalCode { get; internal set; }
            public string TownName { get; internal set; }
            public District District { get; internal set; }
            public override string ToString() { return Name; }
        }

        /// <summary>Veri yüklendi ve en az bir il var mı?</summary>
        public static bool IsAvailable
        {
            get
            {
                EnsureLoaded();
                // False both after a load failure (empty list) and when the data parsed to zero
                // provinces.
                return _provinces != null && _provinces.Count > 0;
            }
        }

        /// <summary>Veri olduğu gibi verilir; değiştirilmemelidir.</summary>
        public static IList<Province> Provinces
        {
            get
            {
                EnsureLoaded();
                // The fallback is a fresh empty list, so callers can iterate without a null check.
                return _provinces ?? new List<Province>();
            }
        }

        /// <summary>Veri yükleme/ayrıştırma başarısız olduysa nedeni (arayüz bunu gösterip mahalle akışını bloklayabilir).</summary>
        public static string LoadError { get; private set; }

        // ──────────────────────────────────────────────────────────────
        //  Yükleme — tembel, tek seferlik
        // ──────────────────────────────────────────────────────────────

        private static void EnsureLoaded()
        {
            // Fast path without the lock. The second check inside the lock stops a thread that
            // waited from loading again.
            if (_loaded) return;
            lock (Gate)
            {
                if (_loaded) return;
                try
                {
                    _payload = ReadEmbeddedPayload();
                    _provinces = ParseIndex(_payload);
                    // An empty parse keeps _payload but reports the problem through LoadError.
                    if (_provinces.Count == 0) LoadError = "Adres verisi boş.";
                }
                catch (Exception ex)
                {
                    // Any read, decompress or parse exception is turned into LoadError plus empty
                    // data, so public members keep working and return nothing.
                    LoadError = ex.Message;
                    _payload = null;
                    _provinces = new List<Province>();
                }
                finally
                {
                    _loaded = true;
                }
            }
        }

        private static string ReadEmbeddedPayload()
        {
            using (var raw = Assembly.GetExecutingAssembly().GetManifestResourceStream(ResourceName))
            {
                if (raw == null) throw new FileNotFoundException("Gömülü kaynak bulunamadı: " + ResourceName);
                using (var gz = new GZipStream(raw, CompressionMode.Decompress))
                using (var sr = new StreamReader(gz, new UTF8Encoding(false)))
                {
                    string text = sr.ReadToEnd();
                    // The check is ordinal, so the marker must match byte for byte at the very
                    // start of the decoded text.
                    if (!text.StartsWith(ExpectedHeader, StringComparison.Ordinal))
                        throw new InvalidDataException("Adres verisi sürüm başlığı beklenenden farklı.");
                    return text;
                }
            }
        }

        /// <summary>
        /// İndeks geçişi: il/ilçe adları + koordinat ALINIR, mahalleler
        /// parçalanmadan yalnız sayılır ve ilçe bloğunun konumu kaydedilir.
        /// </summary>
        private static List<Province> ParseIndex(string text)
        {
            // 81 is only an initial capacity; the list grows with however many valid P lines there
            // are.
            var result = new List<Province>(81);
            Province currentProvince = null;
            District currentDistrict = null;
            int offset = 0;
            int len = text.Length;
            while (offset < len)
            {
                // The last line may lack '\n'; treating the text end as its newline lets it be
                // parsed, and lineBreakStart then becomes len + 1, which ends the loop.
                int newline = text.IndexOf('\n', offset);
                if (newline < 0) newline = len;

                // Çizgi sonundaki \r, sonuncu alanın değerinin parçası olmasın.
                int lineEnd = newline > offset && text[newline - 1] == '\r' ? newline - 1 : newline;
                int lineBreakStart = newline + 1;

                // A record line needs a type letter, a TAB and at least one more character (for
                // example "M\tX"). Shorter lines, the header and blank lines are skipped.
                if (lineEnd - offset > 2 && text[offset + 1] == '\t')
                {
                    char type = text[offset];
                    if (type == 'P')
                    {
                        // A P line closes the previous district's block at the P line's start and
                        // clears currentDistrict, so M lines before the new province's first D are
                        // not counted anywhere.
                        if (currentDistrict != null) currentDistrict.BlockEnd = offset;
                        currentDistrict = null;
                        // If the P line does not have exactly 4 fields, currentProvince becomes
                        // null. The D lines that follow are then ignored until the next valid P.
                        currentProvince = ParseProvince(text, offset + 2, lineEnd);
                        if (currentProvince != null) result.Add(currentProvince);
                    }
                    else if (type == 'D' && currentProvince != null)
                    {
                        // A new D line ends the previous district's block at this line's offset,
                        // which keeps the blocks non-overlapping.
                        if (currentDistrict != null) currentDistrict.BlockEnd = offset;
                        currentDistrict = ParseDistrict(text, offset + 2, lineEnd);
                        if (currentDistrict != null)
                        {
                            currentDistrict.Province = currentProvince;
                            // The block starts after this line's line break, so the D line itself
                            // is never inside its own block.
                            currentDistrict.BlockStart = lineBreakStart;
                            // Provisional end, replaced when a later P or D line closes the block.
                            currentDistrict.BlockEnd = len;        // son ilçeninki sona kadar
                            currentProvince.DistrictList.Add(currentDistrict);
                        }
                    }
                    else if (type == 'M' && currentDistrict != null)
                    {
                        // Neighbourhoods are only counted here; their names are parsed later from
                        // the block.
                        currentDistrict.NeighbourhoodCount++;
                    }
                }
                offset = lineBreakStart;
            }

            // Son ilçenin bloğu, dosya gerçekten dururken bitirilir.
            if (currentDistrict != null && currentDistrict.BlockEnd > len)
                currentDistrict.BlockEnd = len;
            return result;
        }

        private static Province ParseProvince(string text, int start, int end)
        {
            string[] f = SplitFields(text, start, end, 4);
            if (f == null) return null;
            int plate;
            // A plate number that cannot be parsed leaves PlateNo at 0 instead of rejecting the
            // province.
            int.TryParse(f[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out plate);
            return new Province { Name = f[0], PlateNo = plate, Latitude = ParseCoord(f[2]), Longitude = ParseCoord(f[3]) };
        }

        private static District ParseDistrict(string text, int start, int end)
        {
            string[] f = SplitFields(text, start, end, 3);
            if (f == null) return null;
            // -1 marks a block that is not set yet. ParseIndex overwrites it, and NeighbourhoodsOf
            // treats a negative BlockStart as having no neighbourhoods.
            return new District { Name = f[0], Latitude = ParseCoord(f[1]), Longitude = ParseCoord(f[2]), BlockStart = -1, BlockEnd = -1 };
        }

        /// <summary>Koordinatı InvariantCulture ile çevirir; çevrilemezse 0.</summary>
        private static double ParseCoord(string s)
        {
            double d;
            // A value that cannot be parsed becomes 0. The nearest-place searches treat a (0, 0)
            // pair as "no coordinate" and skip it.
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0;
        }

        /// <summary>
        /// TAB ile alanlara böler; alan sayısı <paramref name="expected"/> değilse
        /// null döner ve çağıran satırı atlar.
        /// </summary>
        private static string[] SplitFields(string text, int start, int end, int expected)
        {
            var parts = new string[expected];
            int count = 0;
            int last = start;
            // Position end counts as a final separator, so "Ankara\t6\t39.9\t32.8" yields 4
            // fields. Empty fields are kept, for example "a\t\tb" gives 3 fields.
            for (int i = start; i <= end; i++)
                if (i == end || text[i] == '\t')
                {
                    // One field too many returns null at once, so lines with extra TABs are
                    // dropped rather than cut short.
                    if (count >= expected) return null;
                    parts[count++] = text.Substring(last, i - last);
                    last = i + 1;
                }
            return count == expected ? parts : null;
        }

        /// <summary>İlk TAB'dan ikiye böler (Mahalle satırındaki "Köy\tPostaKodu").</summary>
        private static void SplitTwo(string text, int start, int end, out string first, out string second)
        {
            // Math.Max keeps the search count from going negative. With no TAB, the whole span
            // becomes the first part and the second part is "".
            int tab = text.IndexOf('\t', start, Math.Max(0, end - start));
            if (tab < 0) { first = text.Substring(start, end - start); second = ""; return; }
            first = text.Substring(start, tab - start);
            second = text.Substring(tab + 1, end - tab - 1);
        }

        // ──────────────────────────────────────────────────────────────
        //  Arama (tümü normalize, tam eşitlik — substring değil)
        // ──────────────────────────────────────────────────────────────

        public static Province FindProvince(string name)
        {
            EnsureLoaded();
            // Null or blank names return null without a scan. Each call normalizes every province
            // name again, a linear pass over the list.
            if (_provinces == null || string.IsNullOrWhiteSpace(name)) return null;
            string key = NormalizeKey(name);
            for (int i = 0; i < _provinces.Count; i++)
                if (NormalizeKey(_provinces[i].Name) == key) return _provinces[i];
            return null;
        }

        public static District FindDistrict(Province province, string name)
        {
            if (province == null || string.IsNullOrWhiteSpace(name)) return null;
            string key = NormalizeKey(name);
            List<District> districts = province.DistrictList;
            for (int i = 0; i < districts.Count; i++)
                if (NormalizeKey(districts[i].Name) == key) return districts[i];
            return null;
        }

        public static District FindDistrict(string provinceName, string districtName)
        {
            // If the province is not found, FindDistrict receives null and returns null.
            return FindDistrict(FindProvince(provinceName), districtName);
        }

        /// <summary>
        /// Koordinata en yakın ili bulur (bkz. <see cref="DistanceKm"/>).
        /// En yakın il <paramref name="maxKm"/> üstündeyse null döner:
        /// yanlış eşleştirmek, eşleştirmemekten daha kötüdür.
        /// </summary>
        public static Province FindNearestProvince(double latitude, double longitude, double maxKm = 400)
        {
            EnsureLoaded();
            // Exact (0, 0) input is treated as "no location" and returns null instead of matching
            // whichever province is nearest to that point.
            if (_provinces == null || (latitude == 0 && longitude == 0)) return null;
            Province best = null;
            double bestKm = double.MaxValue;
            for (int i = 0; i < _provinces.Count; i++)
            {
                Province p = _provinces[i];
                if (p.Latitude == 0 && p.Longitude == 0) continue;
                double km = DistanceKm(latitude, longitude, p.Latitude, p.Longitude);
                if (km < bestKm) { bestKm = km; best = p; }
            }
            // The cutoff is applied after the scan: even the closest province is rejected if it is
            // more than maxKm away (400 km by default).
            return best != null && bestKm <= maxKm ? best : null;
        }

        /// <summary>
        /// İlin ilçeleri arasında koordinata en yakın olanı bulur; en yakın ilçe
        /// <paramref name="maxKm"/> üstündeyse null döner.
        /// </summary>
        public static District FindNearestDistrict(Province province, double latitude, double longitude, double maxKm = 80)
        {
            // Does not call EnsureLoaded itself; it relies on a Province already obtained from the
            // loaded data.
            if (province == null || (latitude == 0 && longitude == 0)) return null;
            District best = null;
            double bestKm = double.MaxValue;
            List<District> districts = province.DistrictList;
            for (int i = 0; i < districts.Count; i++)
            {
                District d = districts[i];
                if (d.Latitude == 0 && d.Longitude == 0) continue;
                double km = DistanceKm(latitude, longitude, d.Latitude, d.Longitude);
                if (km < bestKm) { bestKm = km; best = d; }
            }
            return best != null && bestKm <= maxKm ? best : null;
        }

        /// <summary>
        /// Bir ilçenin mahallelerini (isim + posta kodu + köy/belde adı) ilçenin
        /// metin bloğundan ayrıştırarak verir.
        /// </summary>
        public static IList<Neighbourhood> NeighbourhoodsOf(District district)
        {
            EnsureLoaded();
            var result = new List<Neighbourhood>(district != null ? district.NeighbourhoodCount : 0);
            // Nothing is parsed for a null district, after a failed load, or for a district whose
            // block was never set.
            if (district == null || _payload == null || district.BlockStart < 0) return result;

            string text = _payload;
            int p = district.BlockStart;
            // Math.Min keeps the scan inside the payload even if BlockEnd were larger than it.
            int end = Math.Min(district.BlockEnd, text.Length);
            // A T line sets the town name and postal code for every M line after it until the next
            // T line. M lines before any T line get "".
            string currentSubText = "";
            string currentPostalCode = "";

            while (p < end)
            {
                int newline = text.IndexOf('\n', p);
                // Clamping to end keeps the scan inside this district's block, even when the next
                // '\n' lies in another block.
                if (newline < 0 || newline > end) newline = end;
                int lineEnd = newline > p && text[newline - 1] == '\r' ? newline - 1 : newline;

                if (lineEnd - p > 2 && text[p + 1] == '\t')
                {
                    char type = text[p];
                    // The T line is split at its first TAB into town name and postal code. With no
                    // TAB, the postal code becomes "".
                    if (type == 'T') SplitTwo(text, p + 2, lineEnd, out currentSubText, out currentPostalCode);
                    else if (type == 'M')
                        result.Add(new Neighbourhood
                        {
                            Name = text.Substring(p + 2, lineEnd - p - 2),
                            PostalCode = currentPostalCode ?? "",
                            TownName = currentSubText ?? "",
                            District = district
                        });
                }
                p = newline + 1;
            }
            return result;
        }

        public static Neighbourhood FindNeighbourhood(District district, string name)
        {
            if (district == null || string.IsNullOrWhiteSpace(name)) return null;
            // Both sides are compared without their suffix, so "Topukçu Mah." matches a stored
            // "Topukçu Mahallesi", since both reduce to "topukcu".
            string raw = StripNeighbourhoodSuffix(name);
            string key = NormalizeKey(raw);
            // This re-parses the district block on every call; nothing is cached.
            IList<Neighbourhood> list = NeighbourhoodsOf(district);
            for (int i = 0; i < list.Count; i++)
                if (NormalizeKey(StripNeighbourhoodSuffix(list[i].Name)) == key) return list[i];

            // Son çare: eksiz tam eşitlik.
            key = NormalizeKey(name);
            for (int i = 0; i < list.Count; i++)
                if (NormalizeKey(list[i].Name) == key) return list[i];
            return null;
        }

        // ──────────────────────────────────────────────────────────────
        //  Normalizasyon
        // ──────────────────────────────────────────────────────────────

        /// <summary>
        /// Türkçe karakterleri sadeleştirir, noktalama ve boşlukları tek boşluğa indirger.
        /// "Karaağaç " ve "KARAAĞAÇ" aynı: "karaagac".
        /// </summary>
        public static string NormalizeKey(string value)
        {
            if (string.IsNullOrEmpty(value)) return "";
            var sb = new StringBuilder(value.Length);
            for (int i = 0; i < value.Length; i++)
            {
                char ch = value[i];
                // Dropping the combining dot lets a decomposed "i" plus dot compare equal to a
                // plain "i".
                if (ch == '\u0307') continue; // birleşik nokta (combining dot)
                switch (ch)
                {
                    case 'I': case 'İ': case 'ı': sb.Append('i'); continue;
                    case 'Ğ': case 'ğ': sb.Append('g'); continue;
                    case 'Ü': case 'ü': sb.Append('u'); continue;
                    case 'Ş': case 'ş': sb.Append('s'); continue;
                    case 'Ö': case 'ö': sb.Append('o'); continue;
                    case 'Ç': case 'ç': sb.Append('c'); continue;
                    case 'Â': case 'â': sb.Append('a'); continue;
                    case 'Î': case 'î': sb.Append('i'); continue;
                    case 'Û': case 'û': sb.Append('u'); continue;
                }
                // Other letters and digits are lowercased invariantly. Space, '-', '/' and '.'
                // become a space, and any other character (apostrophe, comma) is dropped.
                if (char.IsLetterOrDigit(ch)) sb.Append(char.ToLowerInvariant(ch));
                else if (ch == ' ' || ch == '-' || ch == '/' || ch == '.') sb.Append(' ');
            }
            var collapsed = new StringBuilder(sb.Length);
            // Starting as true drops leading spaces. After that, only the first space of each run
            // is kept, so " Ak--Su" becomes "ak su".
            bool lastSpace = true;
            for (int i = 0; i < sb.Length; i++)
            {
                char ch = sb[i];
                if (ch == ' ')
                {
                    if (lastSpace) continue;
                    lastSpace = true;
                }
                else lastSpace = false;
                collapsed.Append(ch);
            }
            // Trim removes the single trailing space a final separator can leave, so "Karaağaç "
            // gives "karaagac".
            return collapsed.ToString().Trim();
        }

        /// <summary>
        /// Dots are removed when the suffixes are used, so " mah." and " mah" both test as "mah"
        /// (and likewise " mh." and " mh"). "koyu" and "koy" match the normalized forms of "köyü"
        /// and "köy".
        /// </summary>
        private static readonly string[] NeighbourhoodSuffixes = new[] { " mahallesi", " mah.", " mah", " koyu", " koy", " mh.", " mh" };

        /// <summary>"Topukçu Mahallesi", "Topukçu Mah.", "TOPUKÇU MAHALLESİ" hepsi "topukcu".</summary>
        public static string StripNeighbourhoodSuffix(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return "";
            string norm = NormalizeKey(name);
            for (int i = 0; i < NeighbourhoodSuffixes.Length; i++)
            {
                string suffix = NeighbourhoodSuffixes[i].Replace(".", "").Trim(); // normalize edilmiş hâlde nokta yok
                // A space is required before the suffix, so a name consisting only of "Mahallesi"
                // is left as is. "TOPUKÇU MAHALLESİ" normalizes to "topukcu mahallesi" and then
                // becomes "topukcu".
                if (norm.EndsWith(" " + suffix, StringComparison.Ordinal))
                    return norm.Substring(0, norm.Length - suffix.Length - 1).Trim();
            }
            // With no known suffix, the normalized name is returned unchanged.
            return norm;
        }

        /// <summary>
        /// İki koordinat arası büyük daire mesafesi (km, haversine formülü,
        /// Dünya yarıçapı 6371 km).
        /// </summary>
        public static double DistanceKm(double lat1, double lon1, double lat2, double lon2)
        {
            // Degrees are converted to radians. For example, one degree of latitude difference at
            // the same longitude gives 6371·π/180 ≈ 111.2 km.
            double dLat = (lat2 - lat1) * Math.PI / 180;
            double dLon = (lon2 - lon1) * Math.PI / 180;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                     + Math.Cos(lat1 * Math.PI / 180) * Math.Cos(lat2 * Math.PI / 180)
                     * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            // Atan2 of √a and √(1−a) gives the central angle. Multiplying by the radius of 6371 km
            // turns that angle into a distance.
            return 6371 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }
    }
}
