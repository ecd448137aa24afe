/*
 * Encrypts and decrypts strings with AES, taking the key and IV as strings whose UTF-8 bytes are
 * used directly. Encrypt returns the ciphertext as Base64, and Decrypt turns that Base64 back into
 * the original text. Both calls must therefore use the same password and IV.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Awesome.Iiko.EvbeNor.Helpers
{
    public static class Cryptography
    {
        public static string Encrypt(string value, string password, string iv)
        {
            using var symmetricAlgorithm = Aes.Create();
            var toEncryptedArray = Encoding.UTF8.GetBytes(value);
            // AES accepts only 16, 24 or 32 key bytes and a 16-byte IV. A 16-character ASCII
            // password gives AES-128, and other lengths throw.
            symmetricAlgorithm.Key = Encoding.UTF8.GetBytes(password);
            symmetricAlgorithm.IV = Encoding.UTF8.GetBytes(iv);
            using var cryptoTransform = symmetricAlgorithm.CreateEncryptor(symmetricAlgorithm.Key,
                symmetricAlgorithm.IV);
            using var memoryStream = new MemoryStream();
            using var cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Write);
            cryptoStream.Write(toEncryptedArray, 0, toEncryptedArray.Length);
            // Flushing writes the final padded block; without it, the last block would be missing
            // from the output.
            cryptoStream.FlushFinalBlock();
            var result = memoryStream.ToArray();
            symmetricAlgorithm.Clear();
            return System.Convert.ToBase64String(result);
        }

        public static string Decrypt(string encrypted, string password, string iv)
        {
            string result;
            var toEncryptArray = System.Convert.FromBase64String(encrypted);
            using var symmetricAlgorithm = Aes.Create();
            symmetricAlgorithm.Key = Encoding.UTF8.GetBytes(password);
            symmetricAlgorithm.IV = Encoding.UTF8.GetBytes(iv);
            using var cryptoTransform =
                symmetricAlgorithm.CreateDecryptor(symmetricAlgorithm.Key, symmetricAlgorithm.IV);
            using var memoryStream = new MemoryStream(toEncryptArray);
            using var cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Read);
            using var streamReader = new StreamReader(cryptoStream);
            result = streamReader.ReadToEnd();
            symmetricAlgorithm.Clear();
            return result;
        }
    }
}
