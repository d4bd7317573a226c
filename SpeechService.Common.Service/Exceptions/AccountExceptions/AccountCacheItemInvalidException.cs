namespace SpeechService.Common.Service.Exceptions.AccountExceptions
{
    using System;


    /// <summary>
    /// Defines exceptions for invalid cache item.
    /// </summary>
    public class AccountCacheItemInvalidException : ApplicationException
    {
    }
}
