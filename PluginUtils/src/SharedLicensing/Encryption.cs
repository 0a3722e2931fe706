using PluginUtils;
using System;
using System.Security.Cryptography;
using System.Text;

namespace SharedLicensing
{
    /// <summary>
    /// The licence file's encoding. Its key derives from this machine's fingerprint, so a licence file
    /// reads only on the machine that wrote it.
    /// </summary>
    public static class Encryption
    {
        private const int ivLength = 16;

        public static string Encrypt(string text)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = Key();
                aes.GenerateIV();

                var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV);

                var data = new byte[ivLength + cipher.Length];
                aes.IV.CopyTo(data, 0);
                cipher.CopyTo(data, ivLength);

                return Convert.ToBase64String(data);
            }
        }

        /// <summary>
        /// Gives the empty text for text that does not decrypt with this machine's key.
        /// </summary>
        public static string Decrypt(string text)
        {
            try
            {
                var data = Convert.FromBase64String(text);

                using (var aes = Aes.Create())
                {
                    aes.Key = Key();

                    var plain = aes.DecryptCbc(data.AsSpan(ivLength), data.AsSpan(0, ivLength));

                    return Encoding.UTF8.GetString(plain);
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        private static byte[] Key()
        {
            return SHA256.HashData(Encoding.UTF8.GetBytes(FingerPrint.Value()));
        }
    }
}
