namespace SpeechService.Common.Service.Exceptions.DictationExceptions
{
    using System;


    /// <summary>
    /// Defines expections for indicating if a dictation has not queued.
    /// </summary>
    public class DictationNotQueuedException : ApplicationException
    {
    }
}
