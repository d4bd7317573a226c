using System;
using Zentevik.GALNENIA.SpeechExec.Internal.Logging;

namespace Zentevik.GALNENIA.SpeechExec.Internal.ExceptionManagement
{
    /// <summary>
    /// Formats exceptions for the log and publishes them to it.
    /// </summary>
    public static class ExceptionManager
    {
        /// <summary>
        /// Type, message and stack trace of the exception and all its inner exceptions.
        /// </summary>
        public static string ExceptionString(Exception exception)
        {
            return exception == null ? "<no exception>" : exception.ToString();
        }

        public static void Publish(Exception exception)
        {
            Logger.LogError(exception);
        }
    }
}
