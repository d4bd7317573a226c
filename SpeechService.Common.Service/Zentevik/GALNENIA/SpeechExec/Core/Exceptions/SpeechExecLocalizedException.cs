using System;

namespace Zentevik.GALNENIA.SpeechExec.Core.Exceptions
{
    /// <summary>
    /// An exception carrying, beside its technical message, a message meant for the user.
    /// </summary>
    public class SpeechExecLocalizedException : Exception
    {
        public string LocalizedMessage { get; private set; }

        public SpeechExecLocalizedException(string message, string localizedMessage)
            : base(message)
        {
            LocalizedMessage = localizedMessage;
        }
    }
}
