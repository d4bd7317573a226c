namespace SpeechService.Common.Service.Exceptions.AccountExceptions
{
    using System;


    /// <summary>
    /// Defines exceptions if live account already connected.
    /// </summary>
    public class LiveAccountAlreadyConnectedException : ApplicationException
    {
    }
}
