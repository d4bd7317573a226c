using System.IO;
using System.Security.Cryptography;

namespace SELive.Service.Logic.Controllers
{
    /// <summary>
    /// Encrypts a file for upload: writes a random IV, then the cipher text of each chunk passed in.
    /// </summary>
    public class FileTransferControllerEncryption : FileTransferControllerEncryptDecryptBase
    {
        private CryptoStream _cryptoStream;

        public FileTransferControllerEncryption(string sessionInfo)
            : base(sessionInfo)
        {
        }

        public override void Init(Stream output)
        {
            base.Init(output);
            Aes.GenerateIV();
            output.Write(Aes.IV, 0, IVSize);
            _cryptoStream = new CryptoStream(output, Aes.CreateEncryptor(), CryptoStreamMode.Write);
        }

        public override void DoEncryptDecryptChunk(byte[] chunk)
        {
            _cryptoStream.Write(chunk, 0, chunk.Length);
        }

        /// <summary>
        /// Writes the padded last block; the output stream stays open.
        /// </summary>
        protected override void Finish()
        {
            _cryptoStream?.FlushFinalBlock();
        }
    }
}
