using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;

namespace Zentevik.GALNENIA.SpeechExec.Common.Utility
{
    /// <summary>
    /// File reads and writes that wait out short sharing conflicts, and file hashes (SHA-256).
    /// </summary>
    public static class FileHelper
    {
        private const int RetryCount = 5;
        private const int RetryDelayMilliseconds = 200;

        public static byte[] ReadAllBytesWithRetry(string path)
        {
            return WithRetry(() => File.ReadAllBytes(path));
        }

        public static void WriteAllBytesWithRetry(string path, byte[] data)
        {
            WithRetry(() => { File.WriteAllBytes(path, data); return true; });
        }

        /// <summary>
        /// SHA-256 of the whole stream; a seekable stream is read from its start.
        /// </summary>
        public static byte[] ComputeHash(Stream stream)
        {
            if (stream.CanSeek)
            {
                stream.Position = 0;
            }
            using (SHA256 sha = SHA256.Create())
            {
                return sha.ComputeHash(stream);
            }
        }

        public static byte[] ComputeHash(string path)
        {
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return ComputeHash(stream);
            }
        }

        private static T WithRetry<T>(Func<T> action)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    return action();
                }
                catch (IOException e) when (attempt < RetryCount && !(e is FileNotFoundException) && !(e is DirectoryNotFoundException))
                {
                    // Only sharing conflicts are worth waiting for.
                    Thread.Sleep(RetryDelayMilliseconds);
                }
            }
        }
    }
}
