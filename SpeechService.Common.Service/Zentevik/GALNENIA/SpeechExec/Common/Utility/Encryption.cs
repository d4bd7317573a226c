using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Zentevik.GALNENIA.SpeechExec.Common.Utility
{
    /// <summary>
    /// Encrypts stored secrets with AES-256 (CBC, PKCS7). The key is SHA-256 of a fixed text and the
    /// machine name, so the web application and the service on one machine share it. The result is
    /// Base64 of a random 16-byte IV followed by the cipher text.
    /// </summary>
    public class Encryption
    {
        public static Encryption I { get; } = new Encryption();

        private readonly byte[] _key;

        private Encryption()
        {
            using (SHA256 sha = SHA256.Create())
            {
                _key = sha.ComputeHash(Encoding.UTF8.GetBytes("SpeechService.Encryption|" + Environment.MachineName.ToUpperInvariant()));
            }
        }

        /// <summary>
        /// A null or empty text is returned unchanged.
        /// </summary>
        public string EncryptString(string plainText)
        {
            if (string.IsNullOrEmpty(plainText))
            {
                return plainText;
            }
            using (Aes aes = Aes.Create())
            {
                aes.Key = _key;
                aes.GenerateIV();
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] data = Encoding.UTF8.GetBytes(plainText);
                    byte[] cipher = encryptor.TransformFinalBlock(data, 0, data.Length);
                    byte[] result = new byte[aes.IV.Length + cipher.Length];
                    Buffer.BlockCopy(aes.IV, 0, result, 0, aes.IV.Length);
                    Buffer.BlockCopy(cipher, 0, result, aes.IV.Length, cipher.Length);
                    return Convert.ToBase64String(result);
                }
            }
        }

        /// <summary>
        /// A null or empty text is returned unchanged; text not made by EncryptString on this machine throws.
        /// </summary>
        public string DecryptString(string encryptedText)
        {
            if (string.IsNullOrEmpty(encryptedText))
            {
                return encryptedText;
            }
            byte[] data = Convert.FromBase64String(encryptedText);
            using (Aes aes = Aes.Create())
            {
                aes.Key = _key;
                byte[] iv = new byte[16];
                if (data.Length < iv.Length)
                {
                    throw new CryptographicException("The encrypted text is too short.");
                }
                Buffer.BlockCopy(data, 0, iv, 0, iv.Length);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length));
                }
            }
        }
    }
}
