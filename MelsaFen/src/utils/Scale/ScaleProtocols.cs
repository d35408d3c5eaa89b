/*
 * Holds the per-model serial protocol rules for weighing scales: which read strategy to use, the
 * read timeout, the pause between reads, and how to turn a raw frame into grams. GetReadStrategy
 * and the two timing methods map a ScaleModel to fixed values, and GetLoopDelayMs derives its
 * value from the strategy. TryParseGrams strips each model's markers and units from the frame,
 * parses the remaining kilogram number with To2Decimal and multiplies it by 1000. For four models
 * it first rounds to three kilogram decimals. A false result means the frame was rejected, while
 * true with 0 grams can also mean the number did not parse.
 */
namespace MelsaFen.utils.Scale
{
    using System;

    public static class ScaleProtocols
    {
        /// <summary>
        /// Only five models get a specific strategy, and every other model, including
        /// Standart_Fenrira, falls to ReadLine.
        /// </summary>
        public static ScaleReadStrategy GetReadStrategy(ScaleModel model)
        {
            switch (model)
            {
                case ScaleModel.Aclassts6x:
                    return ScaleReadStrategy.ReadToK;
                case ScaleModel.Cas_ER_JR:
                case ScaleModel.Seles_WTP:
                    return ScaleReadStrategy.PollDollar;
                case ScaleModel.Digi_DS781:
                    return ScaleReadStrategy.ReadToU;
                default:
                    return ScaleReadStrategy.ReadLine;
            }
        }

        public static int GetReadTimeoutMs(ScaleModel model)
        {
            // Aclassts6x gets a 150 ms read timeout, and every other model waits 2000 ms.
            if (model == ScaleModel.Aclassts6x)
                return 150;
            return 2000;
        }

        public static int GetLoopDelayMs(ScaleModel model)
        {
            var st = GetReadStrategy(model);
            // Because GetReadStrategy returns only four strategies, a 0 ms delay applies exactly
            // to ReadToK and ReadToU, that is Aclassts6x and Digi_DS781. All other models pause
            // 250 ms.
            if (st == ScaleReadStrategy.PollDollar || st == ScaleReadStrategy.ReadLine)
                return 250;
            return 0;
        }

        /// <summary>
        /// Dispatches on model to a per-model cleanup of raw. A false return always leaves grams at
        /// 0.
        /// </summary>
        public static bool TryParseGrams(ScaleModel model, string raw, out decimal grams)
        {
            grams = 0;
            if (raw == null)
                return false;

            // The catch below turns any exception from parsing into false. Index and Substring
            // calls on short or malformed frames rely on this.
            try
            {
                switch (model)
                {
                    case ScaleModel.Standart_Fenrira:
                        return TryParseStandardGrams(raw, out grams);

                    case ScaleModel.Aclassts6x:
                    {
                        // Both S and U are turned into the same separator, and the weight is the
                        // text between the first and second marker.
                        var raw2 = raw.Replace("S", "~").Replace("U", "~");
                        if (!raw2.Contains("~"))
                            return false;
                        var w = raw2.Split('~')[1];
                        grams = To2Decimal(w) * 1000;
                        return true;
                    }

                    // Frames must begin with "+". For "+  1.250kg", the text before "kg" becomes
                    // "1.250", which parses to 1.25 and gives 1250 grams.
                    case ScaleModel.Tem_EGE_LED_Tel_030d_b1:
                    {
                        if (!raw.StartsWith("+"))
                            return false;
                        raw = raw.Replace("kg", "|");
                        raw = raw.Split('|')[0].Replace("+", "").Trim().Replace(" ", "");
                        grams = To2Decimal(raw) * 1000;
                        return true;
                    }

                    // No frame is rejected here. After the unit, S, U and spaces are removed, an
                    // unparseable rest still returns true with 0 grams.
                    case ScaleModel.Cas_ER_JR:
                    {
                        var clean = raw.Replace("KG", "").Replace("kg", "").Replace("S", "").Replace("U", "").Replace(" ", "");
                        grams = To2Decimal(clean) * 1000;
                        return true;
                    }

                    case ScaleModel.Seles_WTP:
                    {
                        // Only the text between the first and second colon is used. A frame
                        // without a colon is rejected.
                        if (!raw.Contains(":"))
                            return false;
                        var part = raw.Split(':')[1].Replace("KG", "").Replace("kg", "").Replace("k", "").Replace("g", "")
                            .Replace("K", "").Replace("G", "").Replace("S", "").Replace("U", "").Replace(" ", "").Replace("\r", "")
                            .Replace("\n", "").Trim();
                        grams = To2Decimal(part) * 1000;
                        return true;
                    }

                    case ScaleModel.Seles_BW_M:
                    {
                        // Commas are removed entirely rather than treated as a decimal mark, so
                        // only the current culture's separators can mark the decimals.
                        var clean = raw.Replace("KG", "").Replace("kg", "").Replace("k", "").Replace("g", "").Replace("S", "")
                            .Replace("G", "").Replace("T", "").Replace(" ", "").Replace(",", "")
                            .Replace("\r", "").Replace("\n", "").Trim();
                        grams = To2Decimal(clean) * 1000;
                        return true;
                    }

                    case ScaleModel.TEM_NT:
                        // The whole trimmed frame must be the kilogram number itself.
                        grams = To2Decimal(raw.Trim()) * 1000;
                        return true;

                    case ScaleModel.Gunau_Piranha:
                    {
                        // This strips commas, unit letters, status letters and line breaks,
                        // leaving only the number.
                        var clean = raw.Replace(",", "").Replace("KG", "").Replace("kg", "").Replace("k", "").Replace("g", "")
                            .Replace("K", "").Replace("G", "").Replace("S", "").Replace("U", "").Replace("T", "").Replace(" ", "")
                            .Replace("\r", "").Replace("\n", "").Trim();
                        grams = To2Decimal(clean) * 1000;
                        return true;
                    }

                    case ScaleModel.Ohaus_Aviator_3000:
                    {
                        // Only the text before the first "kg" is parsed.
                        var raw2 = raw.Replace("kg", "~");
                        raw2 = raw2.Split('~')[0].Trim();
                        grams = To2Decimal(raw2) * 1000;
                        return true;
                    }

                    case ScaleModel.Digi_DS_700_RS:
                    {
                        // Skips a fixed four-character prefix. A frame shorter than four
                        // characters throws and returns false.
                        var clean = raw.Substring(4).Trim();
                        grams = To2Decimal(clean) * 1000;
                        return true;
                    }

                    case ScaleModel.Digi_DS_700:
                    {
                        // Skips three characters and cuts at the first "U". Without a "U", IndexOf
                        // returns -1, Substring throws, and the frame is rejected.
                        var w = raw.Substring(3).Trim();
                        w = w.Substring(0, w.IndexOf("U"));
                        grams = To2Decimal(w) * 1000;
                        return true;
                    }

                    case ScaleModel.CAS_PDI:
                    case ScaleModel.CAS_PDII:
                    {
                        // The weight is the fourth comma-separated field. Frames with fewer than
                        // four fields throw and return false.
                        var w = raw.Split(',')[3].Trim().Replace("k", "").Replace("g", "").Replace(" ", "");
                        grams = To2Decimal(w) * 1000;
                        return true;
                    }

                    case ScaleModel.AClassP1:
                    {
                        // Lowercase marker letters are removed first, so the uppercase S or U that
                        // remains can locate the status marker.
                        var wStr = raw.Replace(" ", "").Replace("u", "").Replace("w", "").Replace("v", "").Replace("p", "").Replace("s", "");
                        // For "S 1.250KG", the cut from S to KG gives "S1.250". Lowercasing and
                        // removing "s" leaves "1.250", which becomes 1.25 kg and then 1250 grams.
                        if (wStr.Contains("S"))
                        {
                            wStr = wStr.Substring(wStr.IndexOf("S"));
                            if (wStr.Contains("KG"))
                                wStr = wStr.Substring(0, wStr.IndexOf("KG")).ToLower().Replace(",", ".").Replace("k", "").Replace("g", "")
                                    .Replace("s", "").Replace("u", "").Replace(" ", "");
                        }
                        else if (wStr.Contains("U"))
                        {
                            wStr = wStr.Substring(wStr.IndexOf("U"));
                            if (wStr.Contains("KG"))
                                wStr = wStr.Substring(0, wStr.IndexOf("KG")).ToLower().Replace(",", ".").Replace("k", "").Replace("g", "")
                                    .Replace("s", "").Replace("u", "").Replace(" ", "");
                        }
                        // Without S or U, wStr is parsed as it stands. Unit letters left in it
                        // make the parse fail, and the result is 0 grams with true.
                        grams = RoundQuantity(To2Decimal(wStr)) * 1000;
                        return true;
                    }

                    case ScaleModel.Long520:
                    {
                        var clean = raw.Replace(",", "").Replace("+", "").Replace("KG", "").Replace("kg", "").Replace("k", "").Replace("g", "")
                            .Replace("K", "").Replace("G", "").Replace("S", "").Replace("U", "").Replace("T", "").Replace(" ", "")
                            .Replace("\r", "").Replace("\n", "").Trim();
                        grams = To2Decimal(clean) * 1000;
                        return true;
                    }

                    case ScaleModel.Digi_DS781:
                    {
                        // Frames must start with "@". After the letters and line breaks are
                        // removed, only the first 10 characters are parsed, and shorter remains
                        // are rejected.
                        if (!raw.StartsWith("@"))
                            return false;
                        var clean = raw.Replace("B", "").Replace("C", "").Replace("@", "").Replace("A", "")
                            .Replace("\n\r", "").Replace("\r\n", "").Replace("\n", "").Replace("\r", "").Trim();
                        if (clean.Length < 10)
                            return false;
                        clean = clean.Substring(0, 10);
                        grams = RoundQuantity(To2Decimal(clean)) * 1000;
                        return true;
                    }

                    // Identical cleanup to Cas_ER_JR, except that the value is rounded to three
                    // kilogram decimals before scaling.
                    case ScaleModel.CEOPOS_CA_P:
                    {
                        var clean = raw.Replace("KG", "").Replace("kg", "").Replace("S", "").Replace("U", "").Replace(" ", "");
                        grams = RoundQuantity(To2Decimal(clean)) * 1000;
                        return true;
                    }

                    case ScaleModel.WINTEC_ACS_S100:
                    {
                        // Only frames starting with "WGT" are read. The weight is the second
                        // space-separated token, with "P" removed and a comma turned into a point.
                        if (!raw.StartsWith("WGT"))
                            return false;
                        var parts = raw.Split(' ');
                        if (parts.Length < 2)
                            return false;
                        var w = parts[1].Replace("P", "").Replace(" ", "").Replace(",", ".");
                        grams = To2Decimal(w) * 1000;
                        return true;
                    }

                    case ScaleModel.Ceopos_Cs30HT:
                    {
                        var clean = raw.Replace("KG", "").Replace("kg", "").Replace("S", "").Replace("U", "").Replace(" ", "")
                            .Replace("\r", "").Replace("\n", "").Trim();
                        grams = RoundQuantity(To2Decimal(clean)) * 1000;
                        return true;
                    }

                    // Equals signs are removed and the first eight remaining characters are
                    // parsed. Shorter frames are rejected.
                    case ScaleModel.TTS_643:
                    {
                        var clean = raw.Replace("=", "");
                        if (clean.Length < 8)
                            return false;
                        clean = clean.Substring(0, 8);
                        grams = To2Decimal(clean) * 1000;
                        return true;
                    }

                    // This model is never parsed from a serial frame here, so it always reports no
                    // weight.
                    case ScaleModel.Bizerba_OPOS:
                        return false;

                    default:
                        return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Splits on S, space, k and g, and concatenates only the first four pieces. "S 1.250 kg"
        /// gives "", "", "1.250", "" and so "1.250", so a number beyond the fourth piece is lost.
        /// </summary>
        private static bool TryParseStandardGrams(string raw, out decimal grams)
        {
            var sp = raw.Split(new[] { 'S', ' ', 'k', 'g' });
            var w = "";
            for (var i = 0; i < 4 && i < sp.Length; i++)
                w += sp[i];
            // The parsed kilogram value is scaled to grams, as the other models do.
            // An unparseable frame still counts as a successful read with 0 grams.
            grams = To2Decimal(w) * 1000;
            return true;
        }

        /// <summary>
        /// Returns the parsed value unrounded. Null, empty or unparseable input gives 0 instead of
        /// an error.
        /// </summary>
        private static decimal To2Decimal(string s)
        {
            if (string.IsNullOrEmpty(s))
                return 0.0m;
            try
            {
                var nfi = System.Globalization.CultureInfo.CurrentCulture.NumberFormat;
                // Replacing the culture's group separator with its decimal separator lets both "."
                // and "," act as the decimal mark. In tr-TR, "1.250" becomes "1,250", which is
                // 1.25; in en-US, "1,250" becomes "1.250", which is also 1.25.
                if (decimal.TryParse(s.Replace(nfi.NumberGroupSeparator, nfi.NumberDecimalSeparator), System.Globalization.NumberStyles.Any, nfi, out var d))
                    return d;
                return 0.0m;
            }
            catch
            {
                return 0.0m;
            }
        }

        private static decimal RoundQuantity(decimal value)
        {
            // Rounds to three decimals with midpoints going away from zero, so 1.2345 kg becomes
            // 1.235 kg and then 1235 grams.
            return Math.Round(value, 3, MidpointRounding.AwayFromZero);
        }
    }
}
