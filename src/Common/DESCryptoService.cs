using System;
using System.Security.Cryptography;
using System.Text;

namespace Fenriro.Infrastructure.Common.Encryption
{
    public static class DESCryptoService
    {
        private static readonly byte[] Key = Encoding.ASCII.GetBytes("Fenriro!");
        private static readonly byte[] IV = Encoding.ASCII.GetBytes("MSOffice");

        /// <summary>
        /// DES over the UTF-8 text with the fixed key and IV, returned as Base64.
        /// </summary>
        public static string Encrypt(string text)
        {
            using (var des = new DESCryptoServiceProvider())
            using (var encryptor = des.CreateEncryptor(Key, IV))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }
    }
}
