using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Core.Common
{
    /// <summary>
    /// The program's encrypted file format for its caches and statistics: AES-256-CBC with a
    /// random IV written before the cipher text, under a key derived from this program's own
    /// constant. Text is UTF-8.
    /// </summary>
    public static class Decipher
    {
        private const string KeySeed = "core-common/local-cache-format/v1";
        private const int IvSize = 16;
        private static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes(KeySeed));

        public static byte[] EncryptBytes(byte[] plain)
        {
            if (plain == null) throw new ArgumentNullException(nameof(plain));
            using var aes = Aes.Create();
            aes.Key = Key;
            aes.GenerateIV();
            var cipher = aes.EncryptCbc(plain, aes.IV, PaddingMode.PKCS7);
            var result = new byte[IvSize + cipher.Length];
            Buffer.BlockCopy(aes.IV, 0, result, 0, IvSize);
            Buffer.BlockCopy(cipher, 0, result, IvSize, cipher.Length);
            return result;
        }

        /// <summary>
        /// Throws a CryptographicException when the bytes are not in this format.
        /// </summary>
        public static byte[] DecryptBytes(byte[] encrypted)
        {
            if (encrypted == null) throw new ArgumentNullException(nameof(encrypted));
            if (encrypted.Length < IvSize * 2 || (encrypted.Length - IvSize) % IvSize != 0)
                throw new CryptographicException("The data is not in the encrypted format");
            using var aes = Aes.Create();
            aes.Key = Key;
            var iv = encrypted.AsSpan(0, IvSize);
            return aes.DecryptCbc(encrypted.AsSpan(IvSize), iv, PaddingMode.PKCS7);
        }

        public static byte[] EncryptStringToBytes_Des(this string plainText) =>
            EncryptBytes(Encoding.UTF8.GetBytes(plainText ?? string.Empty));

        public static Res<string> DecryptStringFromBytes_Des(this byte[] cipherBytes)
        {
            try
            {
                if (cipherBytes == null || cipherBytes.Length == 0)
                    return Res<string>.Err(new InvalidDataException("Nothing to decrypt"));
                return Res<string>.Ok(Encoding.UTF8.GetString(DecryptBytes(cipherBytes)));
            }
            catch (Exception e)
            {
                return Res<string>.Err(e);
            }
        }
    }
}
