using System;

namespace Zentevik.GALNENIA.SpeechExec.Common.Utility
{
    /// <summary>
    /// String comparison helpers.
    /// </summary>
    public static class StringHelper
    {
        /// <summary>
        /// True when both strings are equal (both null counts as equal), ordinal, optionally ignoring case.
        /// </summary>
        public static bool compare(string first, string second, bool ignoreCase)
        {
            return string.Equals(first, second, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
        }
    }
}
