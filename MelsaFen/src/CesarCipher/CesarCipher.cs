using System.Collections.Generic;

namespace MelsaFen.CesarCipher
{
    public static class CesarCipher
    {
        /// <summary>
        /// Shifts only letters within their own case. For example, 'z' with key 3 gives
        /// (122+3-97)%26 = 2, which is 'c'. Non-letters and the listed Turkish letters are returned
        /// unchanged.
        /// </summary>
        public static char cipher(char ch, int key)
        {
            if (!char.IsLetter(ch) || IsTurkishChar(ch))
            {
                return ch;
            }

            char d = char.IsUpper(ch) ? 'A' : 'a';
            return (char)((((ch + key) - d) % 26) + d);
        }


        public static string Encryptor(string input, int key)
        {
            string output = string.Empty;

            foreach (char ch in input)
                output += cipher(ch, key);

            return output;
        }


        public static string Decryptor(string input, int key)
        {
            // Undoing a shift of key means shifting by 26 - key, so key 3 is decrypted with 23.
            return Encryptor(input, 26 - key);
        }


        public static bool IsTurkishChar(char letter)
        {
            List<char> turkishchars = new List<char>() { 'ı', 'ğ', 'İ', 'Ğ', 'ç', 'Ç', 'ş', 'Ş', 'ö', 'Ö', 'ü', 'Ü' };

            if (turkishchars.Contains(letter))
            {
                return true;
            }
            return false;

        }
    }
}
