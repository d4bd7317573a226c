namespace SpeechService.Common.Service.Exceptions.AccountExceptions
{
    using System;


    /// <summary>
    /// Defines exceptions for cache items that cannot be removed.
    /// </summary>
    public class AccountCacheItemCannotBeRemovedException : ApplicationException
    {
    }
}
