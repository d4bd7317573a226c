namespace SpeechService.Common.Service.Exceptions.AccountExceptions
{
    using System;
    using SpeechService.Common.Enums;


    /// <summary>
    /// Defines exceptions when query of account information failed.
    /// </summary>
    public class QueryAccountInformationException : ApplicationException
    {
        /// <summary>
        /// Gets the error code of account information.
        /// </summary>
        public int ErrorCode { get; private set; }

  
        /// <summary>
        /// Initializes a new instance of the <see cref="QueryAccountInformationException"/> class.
        /// </summary>
        /// <param name="message">The error message text.</param>
        /// <param name="errorCode">The error code returned from live.</param>
        public QueryAccountInformationException(string message, int errorCode = (int)SpeechServiceCommonConfigurationErrorCodes.GenericSpeechServiceCommonError) : base(message)
        {
            // The code defaults to 101 when the caller gives none, so 101 does not by itself mean
            // a specific failure.
            this.ErrorCode = errorCode;
        }
    }
}
