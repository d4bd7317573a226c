namespace SpeechService.Common.Settings.Validation
{
    /// <summary>
    /// One step's result; Message names the checked field or carries the error text.
    /// </summary>
    public class ValidationStepResultInfo
    {
        public ValidationStep ValidationStep { get; set; }
        public ValidationStepResult ValidationStepResult { get; set; }
        public string Message { get; set; }

        public ValidationStepResultInfo(ValidationStep validationStep, ValidationStepResult validationStepResult, string message)
        {
            ValidationStep = validationStep;
            ValidationStepResult = validationStepResult;
            Message = message;
        }
    }
}
