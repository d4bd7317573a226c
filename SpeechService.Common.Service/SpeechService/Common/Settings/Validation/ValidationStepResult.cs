/*
 * Outcome of one validation step: passed, failed or not run.
 */
namespace SpeechService.Common.Settings.Validation
{
    public enum ValidationStepResult
    {
        success,
        fail,
        skipped
    }
}
