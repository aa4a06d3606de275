/*
 * Encrypts and decrypts text with AES, building both the key and the IV from the password and salt
 * via Rfc2898DeriveBytes with 1000 iterations, so a given password and salt always yield the same
 * key and IV. Any failure, including null or non-Base64 input, is caught and returned as null.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace AbCommons.Encryption
{
    /// <summary>
    /// AES encryption of short texts with a key derived from a password and a salt. The result is
    /// Base64 text; both methods return null when they fail (a wrong password among them).
    /// </summary>
    public static class SimpleCrypter
    {
        public static string EncryptIt(string text, string password, string salt)
        {
            try
            {
                using (var aes = CreateAes(password, salt))
                using (var encryptor = aes.CreateEncryptor())
                {
                    var plain = Encoding.UTF8.GetBytes(text);
                    var cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    return Convert.ToBase64String(cipher);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static string DecryptIt(string text, string password, string salt)
        {
            try
            {
                using (var aes = CreateAes(password, salt))
                using (var decryptor = aes.CreateDecryptor())
                {
                    var cipher = Convert.FromBase64String(text);
                    // A wrong password usually fails the padding check here, and the catch turns
                    // that into null.
                    var plain = decryptor.TransformFinalBlock(cipher, 0, cipher.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static Aes CreateAes(string password, string salt)
        {
            var derive = new Rfc2898DeriveBytes(password, Encoding.UTF8.GetBytes(salt), 1000);
            var aes = Aes.Create();
            // The key is the first 32 bytes of the derived stream (AES-256), and the IV is the
            // next 16. Swapping these two calls changes both values, so text encrypted before
            // could no longer be decrypted.
            aes.Key = derive.GetBytes(32);
            aes.IV = derive.GetBytes(16);
            return aes;
        }
    }
}
