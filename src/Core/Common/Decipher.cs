/*
 * Encrypts and decrypts bytes and UTF-8 strings with DES in CBC mode under a fixed key and IV, so
 * data written on one run reads back on any other.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Core.Common
{
    /// <summary>
    /// The program's encryption of its caches and statistics: DES (CBC, PKCS7 padding) under this
    /// program's own key and IV. Text is UTF-8.
    /// </summary>
    public static class Decipher
    {
        private const string Key = "c0r3-k3y";
        private const string IV = "c0r3-1v8";

        /// <summary>
        /// Only the key is set here; the IV is passed to each EncryptCbc and DecryptCbc call, and
        /// both calls apply PKCS7 padding by default.
        /// </summary>
        private static DES Create()
        {
            var des = DES.Create();
            des.Key = Encoding.ASCII.GetBytes(Key);
            return des;
        }

        public static byte[] EncryptBytes(byte[] plain)
        {
            using var des = Create();
            return des.EncryptCbc(plain, Encoding.ASCII.GetBytes(IV));
        }

        public static byte[] DecryptBytes(byte[] encrypted)
        {
            using var des = Create();
            return des.DecryptCbc(encrypted, Encoding.ASCII.GetBytes(IV));
        }

        public static byte[] EncryptStringToBytes_Des(this string plainText) =>
            EncryptBytes(Encoding.UTF8.GetBytes(plainText));

        /// <summary>
        /// A wrong key, truncated data or bad padding makes DecryptCbc throw; the exception is
        /// returned as an error result.
        /// </summary>
        public static Res<string> DecryptStringFromBytes_Des(this byte[] cipherBytes)
        {
            try
            {
                return Res<string>.Ok(Encoding.UTF8.GetString(DecryptBytes(cipherBytes)));
            }
            catch (Exception e)
            {
                return Res<string>.Err(e);
            }
        }
    }
}
