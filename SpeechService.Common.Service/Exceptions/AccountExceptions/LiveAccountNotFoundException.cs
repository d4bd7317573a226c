namespace SpeechService.Common.Service.Exceptions.AccountExceptions
{
    using System;


    /// <summary>
    /// Defines exceptions if live account not found.
    /// </summary>
    public class LiveAccountNotFoundException : ApplicationException
    {
    }
}
