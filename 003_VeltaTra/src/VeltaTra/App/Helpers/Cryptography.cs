/*
 * Encrypts strings with AES and returns Base64 text as the ciphertext. Decrypt reverses Encrypt
 * only when it is given the same password and iv strings.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace VeltaTra.App.Helpers
{
    public static class Cryptography
    {
        public static string Encrypt(string value, string password, string iv)
        {
            byte[] result;
            using (Aes aes = Aes.Create())
            {
                byte[] data = Encoding.UTF8.GetBytes(value);
                // Key and IV are the raw UTF-8 bytes of the strings, so their byte lengths must
                // suit AES: 16, 24 or 32 key bytes and 16 IV bytes. For example, a 16-character
                // ASCII password gives AES-128. Other lengths make the setter throw.
                aes.Key = Encoding.UTF8.GetBytes(password);
                aes.IV = Encoding.UTF8.GetBytes(iv);

                using (ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV))
                using (MemoryStream memoryStream = new MemoryStream())
                using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                {
                    cryptoStream.Write(data, 0, data.Length);
                    // FlushFinalBlock writes the padded last block before the buffer is copied;
                    // reading memoryStream earlier would miss that block.
                    cryptoStream.FlushFinalBlock();
                    result = memoryStream.ToArray();
                }

                aes.Clear();
            }

            return Convert.ToBase64String(result);
        }

        public static string Decrypt(string encrypted, string password, string iv)
        {
            string result;

            byte[] data = Convert.FromBase64String(encrypted);

            using (Aes aes = Aes.Create())
            {
                aes.Key = Encoding.UTF8.GetBytes(password);
                aes.IV = Encoding.UTF8.GetBytes(iv);

                using (ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV))
                using (MemoryStream memoryStream = new MemoryStream(data))
                using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                using (StreamReader streamReader = new StreamReader(cryptoStream))
                {
                    // StreamReader decodes the plaintext as UTF-8 by default, which matches the
                    // encoding Encrypt used.
                    result = streamReader.ReadToEnd();
                }

                aes.Clear();
            }

            return result;
        }
    }
}
