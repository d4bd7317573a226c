/*
 * Extension method that returns the Base64 text of a byte array; a null array makes Convert throw.
 */
using System;

namespace Zentevik.GALNENIA.SpeechExec.Shared
{
    /// <summary>
    /// Byte array conversions.
    /// </summary>
    public static class ByteArrayExtensions
    {
        public static string ToBase64(this byte[] data)
        {
            return Convert.ToBase64String(data);
        }
    }
}
