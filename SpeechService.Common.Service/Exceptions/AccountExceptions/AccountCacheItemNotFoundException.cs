namespace SpeechService.Common.Service.Exceptions.AccountExceptions
{
    using System;


    /// <summary>
    /// Defines exceptions for cache item not found.
    /// </summary>
    public class AccountCacheItemNotFoundException : ApplicationException
    {
    }
}
