/*
 * Encrypts and decrypts strings with AES in CBC mode under a key that each call recomputes from
 * the RSA key held in LicenseKeys.Alt. Encrypt puts a fresh random IV in front of the ciphertext
 * and Base64-encodes both. Decrypt splits that layout apart again, so it expects exactly what
 * Encrypt produces under the same RSA key.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using MFiles.VAF.AppTasks;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.ConfigurationMapper.Attributes;

namespace Fenleno.ExtensionKit.Common
{
    public static class FoundryLimitEncryption
    {
        public static string Encrypt(string plaintext)
        {
            byte[] key = DeriveKey();

            using (var aes = Aes.Create())
            {
                aes.Key = key;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                // A new random IV per call makes the same plaintext encrypt to different outputs,
                // and the IV has to be stored with the ciphertext because Decrypt needs it.
                aes.GenerateIV();

                using (var encryptor = aes.CreateEncryptor())
                {
                    byte[] plainBytes = Encoding.UTF8.GetBytes(plaintext);
                    byte[] encryptedBytes = encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length);

                    // The layout is the IV followed by the ciphertext. For example, a 5-byte
                    // plaintext pads to one 16-byte block, which with the 16-byte IV gives 32
                    // bytes and a 44-character Base64 string.
                    byte[] result = new byte[aes.IV.Length + encryptedBytes.Length];
                    Buffer.BlockCopy(aes.IV, 0, result, 0, aes.IV.Length);
                    Buffer.BlockCopy(encryptedBytes, 0, result, aes.IV.Length, encryptedBytes.Length);

                    return Convert.ToBase64String(result);
                }
            }
        }

        public static string Decrypt(string encryptedBase64)
        {
            // Input that is not Base64 throws FormatException here.
            byte[] fullCipher = Convert.FromBase64String(encryptedBase64);
            byte[] key = DeriveKey();

            using (var aes = Aes.Create())
            {
                aes.Key = key;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;

                // BlockSize is 128 bits, so the first 16 bytes are read as the IV, and input
                // shorter than that makes the copy throw.
                int ivLength = aes.BlockSize / 8;
                byte[] iv = new byte[ivLength];
                Buffer.BlockCopy(fullCipher, 0, iv, 0, ivLength);
                aes.IV = iv;

                using (var decryptor = aes.CreateDecryptor())
                {
                    byte[] cipherBytes = new byte[fullCipher.Length - ivLength];
                    Buffer.BlockCopy(fullCipher, ivLength, cipherBytes, 0, cipherBytes.Length);

                    // A wrong key or altered data usually fails the PKCS7 padding check with a
                    // CryptographicException.
                    byte[] decryptedBytes = decryptor.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
                    return Encoding.UTF8.GetString(decryptedBytes);
                }
            }
        }

        /// <summary>
        /// Builds a 32-byte AES-256 key by SHA-256 hashing the RSA modulus followed by the private
        /// exponent D, so the same RSA key always yields the same AES key.
        /// </summary>
        private static byte[] DeriveKey()
        {
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(LicenseKeys.Alt);
                // Exporting the private parameters throws if the loaded key has no private part.
                RSAParameters rsaPrivate = rsa.ExportParameters(true);

                byte[] material = new byte[rsaPrivate.Modulus.Length + rsaPrivate.D.Length];
                Buffer.BlockCopy(rsaPrivate.Modulus, 0, material, 0, rsaPrivate.Modulus.Length);
                Buffer.BlockCopy(rsaPrivate.D, 0, material, rsaPrivate.Modulus.Length, rsaPrivate.D.Length);

                using (var sha = SHA256.Create())
                {
                    return sha.ComputeHash(material);
                }
            }
        }
    }
}
