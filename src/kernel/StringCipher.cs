/*
 * Text is encrypted and decrypted with AES in CBC mode and PKCS7 padding under a key derived from
 * a pass phrase. Encrypt draws a random salt and IV, derives the key from the pass phrase and
 * salt, and returns Base64 of salt, then IV, then cipher text. Decrypt splits the same layout back
 * apart and must receive the pass phrase used to encrypt.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace kernel
{
    /// <summary>
    /// AES-256 (CBC, PKCS7) encryption of text with a key derived from a pass phrase by PBKDF2;
    /// the random salt and IV are stored in front of the cipher text, all in Base64.
    /// </summary>
    public static class StringCipher
    {
        /// <summary>
        /// The layout is 32 bytes of salt, then 16 bytes of IV (one AES block), then the cipher
        /// text.
        /// </summary>
        const int SaltSize = 32;
        const int IvSize = 16;
        const int Iterations = 10000;

        public static string Encrypt(string plainText, string passPhrase)
        {
            // A fresh salt and IV on each call make encrypting the same text twice give different
            // output.
            var salt = RandomBytes(SaltSize);
            var iv = RandomBytes(IvSize);
            using (var aes = CreateAes(passPhrase, salt, iv))
            using (var output = new MemoryStream())
            {
                output.Write(salt, 0, salt.Length);
                output.Write(iv, 0, iv.Length);
                using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    // Null text is treated as empty. Empty text still yields one padded block: 32
                    // + 16 + 16 = 64 bytes, which is 88 Base64 characters.
                    var bytes = Encoding.UTF8.GetBytes(plainText ?? string.Empty);
                    crypto.Write(bytes, 0, bytes.Length);
                    // The final padded block must be flushed before the buffer is read. Otherwise
                    // the output would lack its last block.
                    crypto.FlushFinalBlock();
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }

        public static string Decrypt(string cipherText, string passPhrase)
        {
            var all = Convert.FromBase64String(cipherText);
            // Anything shorter than salt plus IV (48 bytes) cannot hold a message and is rejected.
            if (all.Length < SaltSize + IvSize)
                throw new CryptographicException("Cipher text too short.");

            var salt = new byte[SaltSize];
            var iv = new byte[IvSize];
            Buffer.BlockCopy(all, 0, salt, 0, SaltSize);
            Buffer.BlockCopy(all, SaltSize, iv, 0, IvSize);
            using (var aes = CreateAes(passPhrase, salt, iv))
            using (var input = new MemoryStream(all, SaltSize + IvSize, all.Length - SaltSize - IvSize))
            using (var crypto = new CryptoStream(input, aes.CreateDecryptor(), CryptoStreamMode.Read))
            using (var reader = new StreamReader(crypto, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        static Aes CreateAes(string passPhrase, byte[] salt, byte[] iv)
        {
            // The key depends on the salt, which is why Decrypt reads the salt out of the message
            // before deriving the key. A null pass phrase is treated as empty.
            using (var derive = new Rfc2898DeriveBytes(passPhrase ?? string.Empty, salt, Iterations))
            {
                var aes = Aes.Create();
                aes.KeySize = 256;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                // 32 derived bytes give the 256-bit key that KeySize asks for.
                aes.Key = derive.GetBytes(32);
                aes.IV = iv;
                return aes;
            }
        }

        static byte[] RandomBytes(int size)
        {
            var bytes = new byte[size];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            return bytes;
        }
    }
}
