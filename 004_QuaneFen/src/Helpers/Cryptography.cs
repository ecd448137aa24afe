/*
 * Encrypts and decrypts UTF-8 text with AES, using the platform defaults of CBC mode and PKCS7
 * padding, and passes the ciphertext around as Base64. The key and IV are the raw UTF-8 bytes of
 * the given strings. The key must therefore come to 16, 24 or 32 bytes and the IV to 16 bytes, or
 * setting them throws CryptographicException. Decrypt undoes Encrypt only when it gets the same
 * two strings.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace QuaneFen.Helpers
{
    public static class Cryptography
    {
        public static string Encrypt(string value, string password, string iv)
        {
            byte[] encrypted;

            using (var aesAlg = Aes.Create())
            {
                var aesSrc = Encoding.UTF8.GetBytes(value);
                aesAlg.Key = Encoding.UTF8.GetBytes(password);
                aesAlg.IV = Encoding.UTF8.GetBytes(iv);

                using (var encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV))
                {
                    using (var msEncrypt = new MemoryStream())
                    {
                        using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                        {
                            csEncrypt.Write(aesSrc, 0, aesSrc.Length);
                            // FlushFinalBlock writes the padded last block before the buffer is
                            // copied. With padding, a 5-byte input gives 16 bytes of ciphertext
                            // and a 16-byte input gives 32.
                            csEncrypt.FlushFinalBlock();
                            encrypted = msEncrypt.ToArray();
                        }
                    }
                }

                // Clear disposes the algorithm object, which releases its key and IV.
                aesAlg.Clear();
            }

            return System.Convert.ToBase64String(encrypted);
        }

        public static string Decrypt(string encrypted, string password, string iv)
        {
            string plaintext;
            // Invalid Base64 throws FormatException here, before any AES work starts.
            var msg = System.Convert.FromBase64String(encrypted);

            using (var aesAlg = Aes.Create())
            {
                aesAlg.Key = Encoding.UTF8.GetBytes(password);
                aesAlg.IV = Encoding.UTF8.GetBytes(iv);

                using (var decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV))
                {
                    using (var msDecrypt = new MemoryStream(msg))
                    {
                        using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                        {
                            using (var srDecrypt = new StreamReader(csDecrypt))
                            {
                                // A wrong key or IV typically shows up as a padding
                                // CryptographicException while the stream is read.
                                plaintext = srDecrypt.ReadToEnd();
                            }
                        }
                    }
                }

                aesAlg.Clear();
            }

            return plaintext;
        }
    }
}
