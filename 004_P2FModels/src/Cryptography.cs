/*
 * Turns a string into Base64 text laid out as 16 salt bytes, then the IV, then the cipher text,
 * and reverses that. Each call draws a fresh salt and derives the key from the phrase and salt
 * with Rfc2898DeriveBytes at 10000 iterations. The IV length comes from the algorithm's block
 * size, so both directions must get the same algorithm from Utils.GetSymetricAlgorithm.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace P2FModels
{
    /// <summary>
    /// Encrypts saved credentials with a key phrase, on the algorithm Utils.GetSymetricAlgorithm
    /// chooses. The random salt and IV travel in front of the cipher text.
    /// </summary>
    public static class Cryptography
    {
        private const int SaltSize = 16;

        public static string Encrypt(string value, string key)
        {
            // Null and empty values pass through unchanged in both directions.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            byte[] salt = new byte[SaltSize];
            using (var random = new RNGCryptoServiceProvider())
            {
                random.GetBytes(salt);
            }
            using (SymmetricAlgorithm algorithm = CreateAlgorithm(key, salt))
            {
                // A new IV on every call, so encrypting the same value twice gives different text.
                algorithm.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(value);
                using (var output = new MemoryStream())
                {
                    output.Write(salt, 0, salt.Length);
                    output.Write(algorithm.IV, 0, algorithm.IV.Length);
                    // Disposing the CryptoStream writes the final padded block, so ToArray comes
                    // after it; MemoryStream.ToArray still works once the stream is closed.
                    using (var crypto = new CryptoStream(output, algorithm.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        crypto.Write(plain, 0, plain.Length);
                    }
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }

        public static string Decrypt(string value, string key)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            byte[] data = Convert.FromBase64String(value);
            byte[] salt = new byte[SaltSize];
            Array.Copy(data, salt, SaltSize);
            using (SymmetricAlgorithm algorithm = CreateAlgorithm(key, salt))
            {
                // For a 128-bit block the IV is 16 bytes, so the cipher text starts at byte 32.
                // Input shorter than the header makes Array.Copy throw.
                byte[] iv = new byte[algorithm.BlockSize / 8];
                Array.Copy(data, SaltSize, iv, 0, iv.Length);
                algorithm.IV = iv;
                int offset = SaltSize + iv.Length;
                using (var output = new MemoryStream())
                {
                    using (var crypto = new CryptoStream(output, algorithm.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        crypto.Write(data, offset, data.Length - offset);
                    }
                    return Encoding.UTF8.GetString(output.ToArray());
                }
            }
        }

        private static SymmetricAlgorithm CreateAlgorithm(string key, byte[] salt)
        {
            SymmetricAlgorithm algorithm = Utils.GetSymetricAlgorithm();
            using (var derived = new Rfc2898DeriveBytes(key, salt, 10000))
            {
                // KeySize/8 gives the byte count, e.g. 32 bytes for a 256-bit key.
                algorithm.Key = derived.GetBytes(algorithm.KeySize / 8);
            }
            return algorithm;
        }
    }
}
