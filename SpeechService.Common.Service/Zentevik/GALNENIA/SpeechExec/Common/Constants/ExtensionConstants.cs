/*
 * Tells whether a file name ends in one of a fixed list of media extensions, compared
 * case-insensitively.
 */
using System;
using System.IO;
using System.Linq;

namespace Zentevik.GALNENIA.SpeechExec.Common.Constants
{
    /// <summary>
    /// File extensions of dictation media.
    /// </summary>
    public static class ExtensionConstants
    {
        private static readonly string[] MediaExtensions = { ".dss", ".ds2", ".wav", ".mp3", ".m4a", ".wma", ".ogg", ".aac", ".amr", ".mp4" };

        public static bool fileHasMediaExtension(string fileName)
        {
            // A null name becomes empty, which gives an empty extension that matches nothing, so
            // null returns false.
            string extension = Path.GetExtension(fileName ?? "");
            return MediaExtensions.Any(e => string.Equals(e, extension, StringComparison.OrdinalIgnoreCase));
        }
    }
}
