/*
 * Checks contact details typed in the forgot-password flow. An email must parse as a bare address.
 * A phone number, once non-digits are dropped, must reduce to ten digits starting with 5.
 */
using System;
using System.Text;

namespace MelsaFen.Component.GeneralPages
{
    internal static class ForgotPasswordFlowHelper
    {
        public static bool EmailLooksValid(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                return false;
            }

            try
            {
                System.Net.Mail.MailAddress addr = new System.Net.Mail.MailAddress(email.Trim());
                return string.Equals(addr.Address, email.Trim(), StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        public static bool PhoneLooksValid(string phone)
        {
            if (string.IsNullOrWhiteSpace(phone))
            {
                return false;
            }

            StringBuilder sb = new StringBuilder();
            foreach (char ch in phone)
            {
                if (char.IsDigit(ch))
                {
                    sb.Append(ch);
                }
            }

            string digits = sb.ToString();
            if (digits.Length == 0)
            {
                return false;
            }

            // Example: "+90 532 123 45 67" gives 905321234567, which is twelve digits starting
            // with 90, so 5321234567 remains. A leading 0 is stripped first.
            if (digits.Length == 11 && digits.StartsWith("0", StringComparison.Ordinal))
            {
                digits = digits.Substring(1);
            }

            if (digits.Length == 12 && digits.StartsWith("90", StringComparison.Ordinal))
            {
                digits = digits.Substring(2);
            }

            return digits.Length == 10 && digits[0] == '5';
        }
    }
}
