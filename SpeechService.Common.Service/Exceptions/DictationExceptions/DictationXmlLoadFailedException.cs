namespace SpeechService.Common.Service.Exceptions.DictationExceptions
{
    using System;


    /// <summary>
    /// Defines exceptions when loading xml failed.
    /// </summary>
    public class DictationXmlLoadFailedException : ApplicationException
    {
    }
}
