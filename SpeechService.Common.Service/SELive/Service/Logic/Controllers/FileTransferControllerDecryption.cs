/*
 * Streams AES decryption of a blob that may arrive in chunks of any size. DoEncryptDecryptChunk
 * first fills the IV, then keeps the undecrypted tail in _pending between calls. Finish must
 * follow the last chunk.
 */
using System;
using System.Security.Cryptography;

namespace SELive.Service.Logic.Controllers
{
    /// <summary>
    /// Decrypts a downloaded blob: takes the IV from its first 16 bytes, then writes the plain text of
    /// the chunks passed in. The last block is held back until the end, where the padding is removed.
    /// </summary>
    public class FileTransferControllerDecryption : FileTransferControllerEncryptDecryptBase
    {
        private const int BlockSize = 16;

        private readonly byte[] _iv = new byte[IVSize];
        private int _ivLength;
        private ICryptoTransform _decryptor;
        private byte[] _pending = new byte[0];

        public FileTransferControllerDecryption(string sessionInfo)
            : base(sessionInfo)
        {
            // With cipher padding off, TransformFinalBlock returns the raw last block, so Finish
            // checks and strips the padding itself.
            Aes.Padding = PaddingMode.None;
        }

        public override void DoEncryptDecryptChunk(byte[] chunk)
        {
            int offset = 0;
            if (_decryptor == null)
            {
                // The IV may span chunks. For example, a 10-byte first chunk fills 10 IV bytes and
                // returns; a 30-byte second chunk supplies the other 6, leaving offset 6 and 24
                // cipher bytes.
                offset = Math.Min(IVSize - _ivLength, chunk.Length);
                Buffer.BlockCopy(chunk, 0, _iv, _ivLength, offset);
                _ivLength += offset;
                if (_ivLength < IVSize)
                {
                    return;
                }
                Aes.IV = _iv;
                _decryptor = Aes.CreateDecryptor();
            }

            byte[] data = new byte[_pending.Length + chunk.Length - offset];
            Buffer.BlockCopy(_pending, 0, data, 0, _pending.Length);
            Buffer.BlockCopy(chunk, offset, data, _pending.Length, chunk.Length - offset);

            // Whole blocks are decrypted, except the last one, which may carry the padding.
            int ready = data.Length <= BlockSize ? 0 : ((data.Length - 1) / BlockSize) * BlockSize;
            // With 40 bytes at hand, ready is (39 / 16) * 16 = 32 and 8 bytes stay pending. With
            // exactly 32 bytes, ready is 16 and 16 stay pending. So whenever data is not empty,
            // some bytes are kept back.
            if (ready > 0)
            {
                byte[] plain = new byte[ready];
                int written = _decryptor.TransformBlock(data, 0, ready, plain, 0);
                Output.Write(plain, 0, written);
            }
            _pending = new byte[data.Length - ready];
            Buffer.BlockCopy(data, ready, _pending, 0, _pending.Length);
        }

        protected override void Finish()
        {
            // A complete file leaves exactly one 16-byte block pending. Anything else, including
            // an unfinished IV, means the download was cut short.
            if (_decryptor == null || _pending.Length != BlockSize)
            {
                throw new CryptographicException("The transferred file is incomplete.");
            }
            byte[] last = _decryptor.TransformFinalBlock(_pending, 0, BlockSize);
            // The last plain byte gives the pad length: 4 means 4 bytes are dropped and 12
            // written. A value of 0 or above 16 rejects the file.
            int padding = last.Length == BlockSize ? last[BlockSize - 1] : 0;
            if (padding < 1 || padding > BlockSize)
            {
                throw new CryptographicException("The transferred file has an invalid padding.");
            }
            Output.Write(last, 0, BlockSize - padding);
            _pending = new byte[0];
            _decryptor = null;
        }
    }
}
