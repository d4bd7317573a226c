/*
 * An error reply holding a SpeechServiceCommonConfigurationErrorCodes value and a text. It is
 * built for payload failures and extended with validation details.
 */
using SpeechService.Common.Communication.Requests;
using SpeechService.Common.Enums;

namespace SpeechService.Common.Communication.Responses
{
    /// <summary>
    /// An error answer with its code and text.
    /// </summary>
    public class SpeechServiceErrorResponse : SpeechServiceTransferObjectBase
    {
        /// <summary>
        /// Both values are set by the constructor and can be changed afterwards.
        /// </summary>
        public SpeechServiceCommonConfigurationErrorCodes ErrorCode { get; set; }
        public string ErrorMessage { get; set; }

        public SpeechServiceErrorResponse(SpeechServiceCommonConfigurationErrorCodes errorCode, string errorMessage)
        {
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
        }
    }
}
