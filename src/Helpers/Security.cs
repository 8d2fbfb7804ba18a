using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace KneeboardBuilder.Helpers
{
    /// <summary>
    /// AES encryption of the update locations the program stores.
    /// </summary>
    public static class Security
    {
        /// <summary>
        /// Base64 of the AES-encrypted text; the key is derived from passwordHash and saltKey, the
        /// IV is the first 16 bytes of viKey.
        /// </summary>
        public static string Encrypt(string plainText, string passwordHash, string saltKey, string viKey)
        {
            byte[] iv = Encoding.ASCII.GetBytes(viKey);
            Array.Resize(ref iv, 16);
            using (var keyBytes = new Rfc2898DeriveBytes(passwordHash, Encoding.ASCII.GetBytes(saltKey)))
            using (Aes aes = Aes.Create())
            using (var memoryStream = new MemoryStream())
            {
                aes.Key = keyBytes.GetBytes(32);
                aes.IV = iv;
                using (var cryptoStream = new CryptoStream(memoryStream, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
                    cryptoStream.Write(plainBytes, 0, plainBytes.Length);
                }
                return Convert.ToBase64String(memoryStream.ToArray());
            }
        }
    }
}
