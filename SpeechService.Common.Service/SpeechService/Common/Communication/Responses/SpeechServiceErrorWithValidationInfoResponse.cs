/*
 * An error reply whose code is always ValidationFailed and which carries the ValidationResult, so
 * the client can see which fields failed.
 */
using SpeechService.Common.Enums;
using SpeechService.Common.Settings.Validation;

namespace SpeechService.Common.Communication.Responses
{
    /// <summary>
    /// A failed validation: the error plus every step result.
    /// </summary>
    public class SpeechServiceErrorWithValidationInfoResponse : SpeechServiceErrorResponse
    {
        public ValidationResult ValidationResult { get; set; }

        public SpeechServiceErrorWithValidationInfoResponse(ValidationResult validationResult, string errorMessage)
            : base(SpeechServiceCommonConfigurationErrorCodes.ValidationFailed, errorMessage)
        {
            ValidationResult = validationResult;
        }
    }
}
