using SpeechService.Common.Settings.Validation;

namespace SpeechService.Common.Communication.Responses
{
    /// <summary>
    /// The answer to a test request: the step results, whatever they are.
    /// </summary>
    public class SpeechServiceValidationSuccessResponse : SpeechServiceResponse
    {
        public ValidationResult ValidationResult { get; set; }

        public SpeechServiceValidationSuccessResponse(ValidationResult validationResult)
        {
            ValidationResult = validationResult;
        }
    }
}
