/*
 * Encrypt and Decrypt form a pair around one Base64 layout: a random salt, then an AES IV, then
 * CBC ciphertext. Both derive the AES key from the pass phrase wrapped as "K"+passPhrase+"e", so a
 * string decrypts only with the same pass phrase.
 */
using System.Security.Cryptography;
using System.Text;

namespace Common
{
    public static class Encrypter
    {
        /// <summary>
        /// Size in bits: 256 / 8 gives the 32-byte key, and also the 32-byte salt length Decrypt
        /// expects.
        /// </summary>
        private const int Keysize = 256;
        private const int DerivationIterations = 1000;

        public static string Encrypt(string plainText, string passPhrase)
        {
            byte[] salt = RandomNumberGenerator.GetBytes(32);

            byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);

            using Rfc2898DeriveBytes key = new("K" + passPhrase + "e", salt, DerivationIterations);
            using Aes aes = Aes.Create();
            aes.Key = key.GetBytes(Keysize / 8);
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.GenerateIV();

            byte[] encryptedBytes = aes.EncryptCbc(plainTextBytes, aes.IV, PaddingMode.PKCS7);

            // The output is 32 salt bytes, then the 16-byte IV, then the ciphertext. Decrypt
            // depends on this exact order.
            return Convert.ToBase64String(salt.Concat(aes.IV).Concat(encryptedBytes).ToArray());
        }

        public static string Decrypt(string cipherText, string passPhrase)
        {
            byte[] cipherBytes = Convert.FromBase64String(cipherText);

            // The offsets come from Keysize: bytes 0–31 are salt, 32–47 are IV (256/8/2 = 16), and
            // 48 onward is ciphertext.
            byte[] salt = [.. cipherBytes.Take(Keysize / 8)];
            byte[] iv = [.. cipherBytes.Skip(Keysize / 8).Take(Keysize / 8 / 2)];
            byte[] encryptedBytes = [.. cipherBytes.Skip(Keysize / 8 + Keysize / 8 / 2)];

            using Rfc2898DeriveBytes key = new("K" + passPhrase + "e", salt, DerivationIterations);
            using Aes aes = Aes.Create();
            aes.Key = key.GetBytes(Keysize / 8);
            // Padding and IV must match Encrypt, or DecryptCbc throws.
            byte[] plainText = aes.DecryptCbc(encryptedBytes, iv, PaddingMode.PKCS7);

            return Encoding.UTF8.GetString(plainText);
        }
    }
}
