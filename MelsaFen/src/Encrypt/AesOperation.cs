using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace MelsaFen.Encrypt
{
    public class AesOperation
    {
        /// <summary>
        /// Returns the Base64 of the AES encryption of clearText's UTF-16 bytes. The key string is
        /// both password and salt, so the same key always yields the same AES key and IV.
        /// </summary>
        public static string EncryptString(string key, string clearText)
        {


            var encryptKey = key;
            var clearBytes = Encoding.Unicode.GetBytes(clearText);
            using (Aes encryptor = Aes.Create())
            {
                // Rfc2898DeriveBytes rejects salts shorter than 8 bytes, so key needs at least 4
                // characters in UTF-16.
                Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(encryptKey,
                    Encoding.Unicode.GetBytes(key));
                encryptor.Key = pdb.GetBytes(32);
                // The IV is drawn after the 32 key bytes. DecryptString must draw them in the same
                // order to get the same values.
                encryptor.IV = pdb.GetBytes(16);
                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(clearBytes, 0, clearBytes.Length);
                        // Closing flushes the final padded block before ms.ToArray reads the
                        // buffer.
                        cs.Close();
                    }
                    clearText = Convert.ToBase64String(ms.ToArray());
                }
            }
            return clearText;
        }

        public static string DecryptString(string key, string cipherText)
        {

            var encryptKey = key;
            var cipherBytes = Convert.FromBase64String(cipherText);
            using (Aes encryptor = Aes.Create())
            {
                Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(encryptKey,
                    Encoding.Unicode.GetBytes(key));
                encryptor.Key = pdb.GetBytes(32);
                encryptor.IV = pdb.GetBytes(16);
                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(cipherBytes, 0, cipherBytes.Length);
                        cs.Close();
                    }
                    // The decrypted bytes are read back as UTF-16, matching EncryptString.
                    cipherText = Encoding.Unicode.GetString(ms.ToArray());
                }
            }
            return cipherText;
        }
    }
}
