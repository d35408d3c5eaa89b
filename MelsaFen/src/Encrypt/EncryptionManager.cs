using System;

namespace MelsaFen.Encrypt
{
    public static class EncryptionManager
    {
        //Test Method
        public static void ExecuteTest()
        {
            var companyId = "COMPANY_ID_PLACEHOLDER";
            var plainText = "mnfinğçytpü!!";

            var cipherText = EncryptText(plainText, companyId);
            var decryptedText = DecryptText(cipherText, companyId);

            Console.WriteLine("PlainText : " + plainText);
            Console.WriteLine("\n");
            Console.WriteLine("Cipher Text : " + cipherText);
            Console.WriteLine("\n");
            Console.WriteLine("Decrypted Text : " + decryptedText);
            Console.WriteLine("\n");
            if (plainText.Equals(decryptedText))
            {
                Console.Write("Cipher Text and Decrypted text Are Same !!");
            }
            Console.WriteLine("\n");
            Console.WriteLine("\n");
        }


        /// <summary>
        /// The Caesar shift is the first digit plus the last digit of companyId, from 0 to 18. For
        /// example, "AB12C7" gives 1+7 = 8. The shifted companyId becomes the AES password, so
        /// decryption needs the exact same companyId.
        /// </summary>
        public static string EncryptText(string plainText, string companyId)
        {
            var firstnum = getFirstNum(companyId);
            var lastnum = getLastNum(companyId);

            var hashedcompanyId = MelsaFen.CesarCipher.CesarCipher.Encryptor(companyId, firstnum + lastnum);
            var cifredtext = MelsaFen.CesarCipher.CesarCipher.Encryptor(plainText, firstnum + lastnum);

            var cipherText = AesOperation.EncryptString(hashedcompanyId, cifredtext);
            return cipherText;
        }


        /// <summary>
        /// Any failure, such as bad Base64, a wrong companyId or a null argument, returns null
        /// instead of throwing.
        /// </summary>
        public static string DecryptText(string cipherText, string companyId)
        {
            try
            {
                var firstnum = getFirstNum(companyId);
                var lastnum = getLastNum(companyId);

                var hashedcompanyId = MelsaFen.CesarCipher.CesarCipher.Encryptor(companyId, firstnum + lastnum);
                var cifredtext = AesOperation.DecryptString(hashedcompanyId, cipherText);

                // A shift of 0 becomes 26 here, which leaves every letter unchanged.
                var clearText = MelsaFen.CesarCipher.CesarCipher.Decryptor(cifredtext, firstnum + lastnum);
                return clearText;
            }
            catch (Exception)
            {

                return null;
            }
        }



        /// <summary>
        /// Only ASCII '0'-'9' count, and the result is 0 when there are none. A single digit is
        /// both first and last, so "X5" gives a shift of 10.
        /// </summary>
        public static int getFirstNum(string plainText)
        {
            foreach (var c in plainText)
            {
                if (c <= '9' && c >= '0')
                {
                    return Int32.Parse(c.ToString());
                }
            }
            return 0;
        }

        public static int getLastNum(string plainText)
        {
            for (int i = plainText.Length - 1; i >= 0; i--)
            {
                if (plainText[i] >= '0' && plainText[i] <= '9')
                {
                    return Int32.Parse(plainText[i].ToString());
                }
            }
            return 0;
        }
    }


}
