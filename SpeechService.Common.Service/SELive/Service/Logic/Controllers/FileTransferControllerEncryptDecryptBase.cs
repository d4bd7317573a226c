using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SELive.Service.Logic.Controllers
{
    /// <summary>
    /// Encrypts or decrypts a transferred file chunk by chunk into an output stream. Scheme: AES-256-CBC
    /// with PKCS7 padding over the whole file, key = SHA-256 of the UTF-8 session info; the blob is a
    /// random 16-byte IV followed by the cipher text. Chunk borders need not match on both sides.
    /// </summary>
    public abstract class FileTransferControllerEncryptDecryptBase
    {
        /// <summary>
        /// Size of the pieces the callers read and pass in (1 MB).
        /// </summary>
        public const int ChunkSize = 1024 * 1024;

        protected const int IVSize = 16;

        protected Aes Aes { get; private set; }
        protected Stream Output { get; private set; }
        private bool _ended;

        protected FileTransferControllerEncryptDecryptBase(string sessionInfo)
        {
            Aes = Aes.Create();
            Aes.Mode = CipherMode.CBC;
            Aes.Padding = PaddingMode.PKCS7;
            using (SHA256 sha = SHA256.Create())
            {
                Aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(sessionInfo ?? ""));
            }
        }

        /// <summary>
        /// Sets the stream the result is written to.
        /// </summary>
        public virtual void Init(Stream output)
        {
            Output = output;
        }

        public abstract void DoEncryptDecryptChunk(byte[] chunk);

        /// <summary>
        /// Writes the last block; the output stream stays open.
        /// </summary>
        public void EndEncryptDecryptChunk()
        {
            if (!_ended)
            {
                _ended = true;
                Finish();
            }
        }

        protected abstract void Finish();

        /// <summary>
        /// Releases the cipher; the output stream is left to the caller.
        /// </summary>
        public void DeInit()
        {
            Output = null;
            Aes.Dispose();
        }
    }
}
