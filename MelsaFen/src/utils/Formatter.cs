/*
 * Turns cash amounts typed on a keyboard into doubles. TryParseCashInput rejects incomplete input,
 * such as a lone or trailing separator, then calls formatCurrency, which maps a dot or comma to
 * the current culture's decimal separator before Double.Parse, and parse failures become false
 * rather than exceptions.
 */
using System;
using System.Globalization;
using System.Linq;

namespace MelsaFen.utils
{
    class Formatter
    {
        /// <summary>
        /// Conversão local (vírgula/ponto); validação explícita para não lançar em strings incompletas do teclado.
        /// </summary>
        public static bool TryParseCashInput(string text, out double value)
        {
            // Blank or whitespace input succeeds with value 0.
            value = 0;
            if (string.IsNullOrWhiteSpace(text))
                return true;

            text = text.Trim();
            if (text == "." || text == ",")
                return false;

            // Rejects half-typed text such as "12." before it reaches parsing.
            char last = text[text.Length - 1];
            if (last == '.' || last == ',')
                return false;

            try
            {
                var formatter = new Formatter();
                value = formatter.formatCurrency(text);
                // Double.Parse may accept the culture's NaN or infinity symbols, so those are
                // rejected here.
                return !double.IsNaN(value) && !double.IsInfinity(value);
            }
            catch (FormatException)
            {
                return false;
            }
            catch (OverflowException)
            {
                return false;
            }
        }

        public Double formatCurrency(string text)
        {
            string separatorSubstituted = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

            // Text holding the U+007F character yields 0 without parsing.
            if (!text.Contains("\u007F"))
            {
                // With a "," culture separator, "12.5" becomes "12,5" and parses to 12.5.
                if (text.Contains('.'))
                {
                    return Double.Parse(text.Replace(".", separatorSubstituted));
                }
                else if (text.Contains(','))
                {
                    return Double.Parse(text.Replace(",", separatorSubstituted));
                }
                else if (text == "")
                {
                    return Double.Parse("0");
                }
                else
                {
                    return Double.Parse(text);
                }
            }
            else
            {
                return Double.Parse("0");
            }
        }
    }
}
