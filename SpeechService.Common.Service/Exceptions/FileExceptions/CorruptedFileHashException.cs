/*
 * Declares an exception type that takes a message and a localized message and passes both
 * unchanged to its base constructor.
 */
namespace SpeechService.Common.Service.Exceptions.FileExceptions
{
    public class CorruptedFileHashException : Zentevik.GALNENIA.SpeechExec.Core.Exceptions.SpeechExecLocalizedException
    {
        public CorruptedFileHashException(string message, string localizedMessage)
            : base(message, localizedMessage)
        {
        }
    }
}
