namespace SpeechService.Common.Service.Exceptions.DictationExceptions
{
    using System;


    /// <summary>
    /// Defines expections for indicating if a dictation already exists.
    /// </summary>
    public class DictationAlreadyExistsException : ApplicationException
    {
    }
}
