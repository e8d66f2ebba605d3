using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace TordaZo
{
    /// <summary>
    /// AES for the password kept in remember.osl. The key is derived from the shared secret; a random
    /// IV goes in front of the cipher text, and both are kept as Base64.
    /// </summary>
    class Crypto
    {
        private static byte[] salt = Encoding.ASCII.GetBytes("TordaZo.Remember");

        public static String EncryptStringAES(String plainText, String sharedSecret)
        {
            if (String.IsNullOrEmpty(plainText))
            {
                return plainText;
            }
            using (Aes aes = createAes(sharedSecret))
            {
                byte[] plain = Encoding.UTF8.GetBytes(plainText);
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
            }
        }

        /// <summary>
        /// Throws when the text is damaged or was made with another secret.
        /// </summary>
        public static String DecryptStringAES(String cipherText, String sharedSecret)
        {
            if (String.IsNullOrEmpty(cipherText))
            {
                return cipherText;
            }
            byte[] stored = Convert.FromBase64String(cipherText);
            using (Aes aes = createAes(sharedSecret))
            {
                aes.IV = stored.Take(16).ToArray();
                byte[] plain = aes.CreateDecryptor().TransformFinalBlock(stored, 16, stored.Length - 16);
                return Encoding.UTF8.GetString(plain);
            }
        }

        private static Aes createAes(String sharedSecret)
        {
            Aes aes = Aes.Create();
            using (Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(sharedSecret, salt))
            {
                aes.Key = key.GetBytes(32);
            }
            return aes;
        }
    }
}
