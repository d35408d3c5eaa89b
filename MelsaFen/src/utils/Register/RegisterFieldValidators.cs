using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace MelsaFen.utils.Register
{
    /// <summary>
    /// Registration wizard input validation.
    /// <para>
    /// The address is captured in structured fields and normalized rather than
    /// checked against strict rules:
    /// <list type="bullet">
    /// <item><description>
    ///   Sokak / Cadde is free text, but we NORMALIZE it so the packed
    ///   address reads correctly
    ///   (“ataturk cad” → “Atatürk Cadde”).
    /// </description></item>
    /// <item><description>
    ///   Kapı numarası is required and kept apart from apartment/flat.
    /// </description></item>
    /// </list>
    /// Errors block the field; warnings only inform the operator.
    /// </para>
    /// </summary>
    public static class RegisterFieldValidators
    {
        // ----------------------------------------------------------
        //  STREET
        // ----------------------------------------------------------
        /// <summary>
        /// The only abbreviations we expand. NEVER invent a road name the
        /// operator did not type — just fix the widely used short forms so the
        /// packed address is readable.
        /// </summary>
        private static readonly Dictionary<string, string> StreetAbbreviations =
            new Dictionary<string, string>(System.StringComparer.Ordinal)
        {
            {"sk", "Sokak"},
            {"sok", "Sokak"},
            {"soka", "Sokak"},
            {"skk", "Sokak"},
            {"cd", "Cadde"},
            {"cad", "Cadde"},
            {"cadd", "Cadde"},
            {"blv", "Bulvar"},
            {"bul", "Bulvar"},
            {"bulv", "Bulvar"},
            {"mah", "Mahalle"},
            {"mh", "Mahalle"},
            {"mvk", "Mevkii"},
            {"mev", "Mevkii"},
            {"apt", "Apartman"},
            {"no", "No"},
        };

        /// <summary>
        /// Markers that mean the operator already typed a road type, so they
        /// must NOT be warned about (matched on the value folded by
        /// <see cref="TurkishAddressData"/>, so "Cadde" matches "cadde" and
        /// "ÇADDE" alike).
        /// </summary>
        private static readonly string[] RecognizedStreetTypes =
        {
            "sokak", "cadde", "bulvar", "mevkii", "meydan", "yolu", "yol",
            "kume evleri", "kume evler", "sanayi", "osb", "organize",
            "carsi", "sitesi", "site", "plaza", "is merkezi",
            "bulvari", "caddesi", "sokagi",
        };

        /// <summary>
        /// Normalizes the free-text street name: collapses blanks, expands
        /// abbreviations ("ataturk cad" → "Atatürk Cadde") and title-cases the
        /// other words.
        /// </summary>
        public static string NormalizeStreet(string value)
        {
            // CollapseSpaces maps null to "", so a null street ends up as the empty result below.
            string trimmed = CollapseSpaces(value);
            if (trimmed.Length == 0)
            {
                return "";
            }

            string[] words = trimmed.Split(' ');
            // The extra 8 characters of capacity leave room for abbreviations that grow when
            // expanded, such as "cd" becoming "Cadde".
            StringBuilder sb = new StringBuilder(trimmed.Length + 8);
            for (int i = 0; i < words.Length; i++)
            {
                string word = words[i];
                if (word.Length == 0)
                {
                    continue;
                }

                // Fold the word (without any trailing full stop) so "Sk." and
                // "SK" both hit the abbreviation table.
                string core = TurkishAddressData.NormalizeKey(word.TrimEnd('.', ','));
                string expanded;
                // The table lookup replaces the whole word, so a trailing dot or comma is lost
                // only on expanded words: "sk." becomes "Sokak", while "Atatürk," keeps its comma
                // and is title-cased.
                if (StreetAbbreviations.TryGetValue(core, out expanded))
                {
                    word = expanded;
                }
                else
                {
                    // TitleCase lowers the rest of the word, so "İSTİKLAL" becomes "İstiklal".
                    word = TitleCase(word);
                }

                // A space goes in only between words, so the result never starts with a space.
                if (sb.Length > 0)
                {
                    sb.Append(' ');
                }
                sb.Append(word);
            }

            return sb.ToString();
        }

        /// <summary>Validates a street value. An empty value is an ERROR.</summary>
        public static FieldCheck CheckStreet(string value)
        {
            // Normalization runs before every check, so even an Error result carries the cleaned
            // value.
            string normalized = NormalizeStreet(value);
            if (normalized.Length == 0)
            {
                return FieldCheck.Error(normalized, "Sokak / Cadde alanı boş bırakılamaz.");
            }

            // Mutlak tabanlar: çok kısa ya da harf içermeyen bir "sokak"
            // değeri fiilen boş demektir; bunları KAYDETME.
            if (normalized.Length < 3)
            {
                // Length is measured after expansion, so a bare "sk" has already become "Sokak"
                // and passes this check, while "A" fails it.
                return FieldCheck.Error(normalized, "Sokak / Cadde adı çok kısa.");
            }
            if (!HasLetter(normalized))
            {
                // "1234" is rejected here, but "1234 Sokak" passes because it contains letters.
                return FieldCheck.Error(normalized, "Sokak / Cadde adı yalnızca rakamdan oluşamaz.");
            }

            string key = TurkishAddressData.NormalizeKey(normalized);
            for (int i = 0; i < RecognizedStreetTypes.Length; i++)
            {
                // This is an ordinal substring match, so a marker found anywhere in the key
                // counts; for example "yol" also matches inside "yolu", and any single hit returns
                // Ok.
                if (key.IndexOf(RecognizedStreetTypes[i], System.StringComparison.Ordinal) >= 0)
                {
                    return FieldCheck.Ok(normalized);
                }
            }

            // A missing road type only gives a warning, so the normalized value is still accepted.
            return FieldCheck.Warn(normalized,
                "Yol tipi yazılmamış. Doğru yazım: " +
                "\"Atatürk Caddesi\", \"1234 Sokak\", \"Fatih Bulvarı\" gibi " +
                "sonuna Sokak / Cadde / Bulvar ekleyin.");
        }

        // ----------------------------------------------------------
        //  DOOR NUMBER
        // ----------------------------------------------------------
        private static readonly Regex DoorNumberRe =
            new Regex(@"^\s*(\d{1,5})\s*[/\-]?\s*([A-Za-zÇĞİÖŞÜçğıöşü]?)\s*$",
                      RegexOptions.Compiled);

        /// <summary>
        /// Validates the door number. The door number must be present and
        /// numeric, optionally followed by a single letter suffix.
        /// </summary>
        public static FieldCheck CheckDoorNumber(string value, out string number, out string suffix)
        {
            // Both out values are set to "" first, so every early return leaves them defined.
            number = "";
            suffix = "";
            string trimmed = CollapseSpaces(value);
            if (trimmed.Length == 0)
            {
                return FieldCheck.Error("", "Kapı numarası boş bırakılamaz.");
            }

            // The pattern takes 1 to 5 digits, an optional "/" or "-", and at most one ASCII or
            // Turkish letter, so "12/A", "12-a", "12a" and "12 A" all match, while "12 Kat 3" does
            // not.
            Match m = DoorNumberRe.Match(trimmed);
            if (!m.Success)
            {
                return FieldCheck.Error(trimmed,
                    "Kapı No yalnızca rakam olmalı. Ek varsa \"12/A\" biçiminde " +
                    "yazın (daire, kat gibi bilgileri Kapı/Daire alanına yazın).");
            }

            // Leading zeros are stripped: "007" gives "7", and "000" strips to "" and is reset to
            // "0" just below.
            number = m.Groups[1].Value.TrimStart('0');
            if (number.Length == 0)
            {
                number = "0";
            }
            // This uses invariant casing, not ToUpperTr, so a suffix "i" becomes "I" rather than
            // "İ".
            suffix = m.Groups[2].Value.ToUpperInvariant();

            // The stored form always uses "/", whatever separator was typed: "12-a" becomes
            // "12/A".
            string normalized = suffix.Length > 0 ? number + "/" + suffix : number;
            if (number == "0")
            {
                return FieldCheck.Warn(normalized,
                    "Kapı numarası 0 girildi — doğru olduğundan emin misiniz?");
            }
            return FieldCheck.Ok(normalized);
        }

        // ----------------------------------------------------------
        //  COMPANY NAME
        // ----------------------------------------------------------
        private static readonly string[] JunkCompanyNames =
        {
            "test", "deneme", "asd", "asdf", "qwe", "qwerty", "aaa", "xxx",
            "abc", "isim", "adi", "market", "isletme", "firma", "sirket", "yok", "bos",
        };

        /// <summary>Validates the establishment name.</summary>
        public static FieldCheck CheckCompanyName(string value)
        {
            string trimmed = CollapseSpaces(value);
            if (trimmed.Length == 0)
            {
                return FieldCheck.Error(trimmed, "İşletme adı boş bırakılamaz.");
            }
            // The 5-character minimum counts the spaces left after collapsing, so "A B C" passes
            // this check.
            if (trimmed.Length < 5)
            {
                return FieldCheck.Error(trimmed, "İşletme adı en az 5 karakter olmalı.");
            }
            if (!HasLetter(trimmed))
            {
                return FieldCheck.Error(trimmed, "İşletme adı yalnızca rakamdan oluşamaz.");
            }

            string key = TurkishAddressData.NormalizeKey(trimmed);
            // Spaces are removed so that spaced-out junk such as "a s d f" still compares equal to
            // "asdf".
            string compact = key.Replace(" ", "");

            // A name made of one repeated character, such as "aaaaa", is rejected.
            if (IsSingleRepeatedChar(compact))
            {
                return FieldCheck.Error(trimmed, "İşletme adı geçerli görünmüyor — lütfen tabeladaki adı yazın.");
            }
            for (int i = 0; i < JunkCompanyNames.Length; i++)
            {
                // Only exact equality counts here, so "Test Market" (compact "testmarket") gets
                // through to the prefix check below.
                if (compact == JunkCompanyNames[i])
                {
                    return FieldCheck.Error(trimmed, "İşletme adı geçerli görünmüyor — lütfen tabeladaki adı yazın.");
                }
            }
            // The trailing space means only a separate first word "test" or "deneme" is flagged,
            // so a key beginning "testere" does not match; this is a warning, not an error.
            if (key.StartsWith("test ", System.StringComparison.Ordinal) ||
                key.StartsWith("deneme ", System.StringComparison.Ordinal))
            {
                return FieldCheck.Warn(trimmed,
                    "İşletme adı deneme kaydı gibi görünüyor — lisans onayında reddedilebilir.");
            }
            // Fewer than 3 distinct letters is an error, e.g. "ababab" has only a and b. This runs
            // after the test-prefix warning, so a name caught by that warning returns early and
            // never reaches this check.
            if (CountDistinctLetters(compact) < 3)
            {
                return FieldCheck.Error(trimmed,
                    "İşletme adı geçerli görünmüyor — lütfen tabeladaki adı yazın.");
            }

            // The establishment name is returned as typed (whitespace collapsed), with no case
            // change, unlike person names.
            return FieldCheck.Ok(trimmed);
        }

        /// <summary>Validates a person name (owner / installer).</summary>
        public static FieldCheck CheckPersonName(string value, string label)
        {
            string trimmed = CollapseSpaces(value);
            if (trimmed.Length == 0)
            {
                return FieldCheck.Error(trimmed, label + " boş bırakılamaz.");
            }
            // label is put in front of every message, so one method serves both owner and
            // installer.
            if (trimmed.Length < 2)
            {
                return FieldCheck.Error(trimmed, label + " en az 2 harf olmalı.");
            }
            for (int i = 0; i < trimmed.Length; i++)
            {
                // Any digit anywhere rejects the name.
                if (char.IsDigit(trimmed[i]))
                {
                    return FieldCheck.Error(trimmed, label + " rakam içeremez.");
                }
            }

            string c = TurkishAddressData.NormalizeKey(trimmed).Replace(" ", "");
            // The key has no spaces, so "A A" fails as a single repeated character, while "Ab"
            // passes with 2 distinct letters.
            if (IsSingleRepeatedChar(c) || CountDistinctLetters(c) < 2)
            {
                return FieldCheck.Error(trimmed, label + " geçerli görünmüyor.");
            }
            return FieldCheck.Ok(TitleCaseAll(trimmed));
        }

        /// <summary>
        /// The local part is dot-separated runs of allowed ASCII characters, so it cannot start or
        /// end with a dot or contain two dots in a row. This is followed by one "@", domain labels
        /// that begin and end with a letter or digit, and a final label of 2 or more letters.
        /// Non-ASCII letters do not match.
        /// </summary>
        private static readonly Regex EmailRe =
            new Regex(@"^[A-Za-z0-9!#$%&'*+/=?^_`{|}~\-]+(?:\.[A-Za-z0-9!#$%&'*+/=?^_`{|}~\-]+)*" +
                      @"@(?:[A-Za-z0-9](?:[A-Za-z0-9\-]*[A-Za-z0-9])?\.)+[A-Za-z]{2,}$",
                      RegexOptions.Compiled);

        /// <summary>
        /// Keys are whole lowercase domains and must match exactly, so a subdomain in front of a
        /// listed typo does not hit an entry.
        /// </summary>
        private static readonly Dictionary<string, string> CommonDomainTypos =
            new Dictionary<string, string>(System.StringComparer.Ordinal)
        {
            {"gmail.co", "gmail.com"}, {"gmial.com", "gmail.com"},
            {"gmai.com", "gmail.com"}, {"gmail.cm", "gmail.com"},
            {"gmail.con", "gmail.com"}, {"gmaill.com", "gmail.com"},
            {"hotmail.co", "hotmail.com"}, {"hotmial.com", "hotmail.com"},
            {"hotmai.com", "hotmail.com"},
            {"yahoo.co", "yahoo.com"}, {"yahho.com", "yahoo.com"},
            {"windowslive.com", "outlook.com"}, {"outlok.com", "outlook.com"},
        };

        /// <summary>
        /// Checks the optional e-mail. Empty is OK. Bad FORMAT or excessive
        /// length is an ERROR. A domain that looks like a common typo is a
        /// WARNING with a suggestion.
        /// </summary>
        public static FieldCheck CheckEmail(string value)
        {
            // The e-mail is optional, so null or blank input is Ok with an empty value.
            string t = (value ?? "").Trim();
            if (t.Length == 0)
            {
                return FieldCheck.Ok("");
            }
            // Spaces get their own message here, ahead of the general format error.
            if (t.IndexOf(' ') >= 0)
            {
                return FieldCheck.Error(t, "E-posta adresi boşluk içeremez.");
            }
            if (!EmailRe.IsMatch(t))
            {
                return FieldCheck.Error(t, "E-posta adresi geçerli görünmüyor (örn: ad@ornek.com).");
            }
            // Length is checked after format, so an address that is both malformed and too long
            // reports the format error.
            if (t.Length > 120)
            {
                return FieldCheck.Error(t, "E-posta adresi çok uzun.");
            }

            string lower = t.ToLowerInvariant();
            // The pattern allows exactly one "@", so the last one is the only one and the domain
            // is everything after it.
            int at = lower.LastIndexOf('@');
            string domain = at >= 0 ? lower.Substring(at + 1) : "";
            string suggestion = SuggestDomainFix(domain);
            if (suggestion != null)
            {
                // The warning keeps the address as typed; the suggested fix appears only in the
                // message.
                return FieldCheck.Warn(t, "Alan adı hatalı olabilir — \"" + suggestion + "\" mi demek istediniz?");
            }
            return FieldCheck.Ok(t);
        }

        /// <summary>
        /// Returns the corrected domain, or null when the domain is not in the typo table.
        /// </summary>
        private static string SuggestDomainFix(string domain)
        {
            string fix;
            if (CommonDomainTypos.TryGetValue(domain, out fix))
            {
                return fix;
            }
            return null;
        }

        // ----------------------------------------------------------
        //  HELPERS
        // ----------------------------------------------------------
        public static string CollapseSpaces(string value)
        {
            // Null or empty input gives "", so callers can rely on a non-null result.
            if (string.IsNullOrEmpty(value))
            {
                return "";
            }
            StringBuilder sb = new StringBuilder(value.Length);
            // Starting with pendingSpace set drops leading whitespace, and each later run of
            // whitespace adds a single space.
            bool pendingSpace = true;
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                // Any char.IsWhiteSpace counts, so tabs and newlines become spaces: "  a \t\n b "
                // becomes "a b".
                if (char.IsWhiteSpace(c))
                {
                    if (!pendingSpace)
                    {
                        pendingSpace = true;
                        sb.Append(' ');
                    }
                }
                else
                {
                    pendingSpace = false;
                    sb.Append(c);
                }
            }
            // Trim removes the one trailing space left when the input ends in whitespace.
            return sb.ToString().Trim();
        }

        /// <summary>Title-cases a single word with Turkish casing rules.</summary>
        public static string TitleCase(string word)
        {
            if (string.IsNullOrEmpty(word))
            {
                // Both null and "" give "".
                return word ?? "";
            }
            string lower = ToLowerTr(word);
            for (int i = 0; i < lower.Length; i++)
            {
                if (char.IsLetter(lower[i]))
                {
                    return lower.Substring(0, i) + ToUpperTr(lower[i].ToString()) + lower.Substring(i + 1);
                }
            }
            // A word with no letters, such as "12", is returned lowercased and otherwise
            // unchanged.
            return lower;
        }

        public static string TitleCaseAll(string value)
        {
            // Collapsing first guarantees single-space separators, so Split yields no empty parts.
            string collapsed = CollapseSpaces(value);
            if (collapsed.Length == 0)
            {
                return "";
            }
            string[] parts = collapsed.Split(' ');
            for (int i = 0; i < parts.Length; i++)
            {
                parts[i] = TitleCase(parts[i]);
            }
            return string.Join(" ", parts);
        }

        public static string ToLowerTr(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return "";
            }
            StringBuilder sb = new StringBuilder(value.Length);
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                if (c == 'I')
                {
                    sb.Append('ı');
                }
                else if (c == '\u0130')
                {
                    sb.Append('i');
                }
                else
                {
                    sb.Append(char.ToLowerInvariant(c));
                }
            }
            return sb.ToString();
        }

        public static string ToUpperTr(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return "";
            }
            StringBuilder sb = new StringBuilder(value.Length);
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                // This mirrors ToLowerTr: i becomes İ and ı becomes I, and everything else uses
                // invariant upper-casing.
                if (c == 'i')
                {
                    sb.Append('\u0130');
                }
                else if (c == '\u0131')
                {
                    sb.Append('I');
                }
                else
                {
                    sb.Append(char.ToUpperInvariant(c));
                }
            }
            return sb.ToString();
        }

        private static bool HasLetter(string s)
        {
            for (int i = 0; i < s.Length; i++)
            {
                // char.IsLetter accepts Turkish and other Unicode letters as well as ASCII.
                if (char.IsLetter(s[i]))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool IsSingleRepeatedChar(string s)
        {
            if (s.Length == 0)
            {
                // An empty string does not count as repeated, while a single character does.
                return false;
            }
            for (int i = 1; i < s.Length; i++)
            {
                if (s[i] != s[0])
                {
                    return false;
                }
            }
            return true;
        }

        private static int CountDistinctLetters(string s)
        {
            // Only letters are counted and digits are ignored. The comparison is case-sensitive,
            // so callers pass folded keys: "abcabc" gives 3.
            HashSet<char> set = new HashSet<char>();
            for (int i = 0; i < s.Length; i++)
            {
                if (char.IsLetter(s[i]))
                {
                    set.Add(s[i]);
                }
            }
            return set.Count;
        }

    }
}
