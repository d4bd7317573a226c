using System.Collections.Generic;
using System.Linq;

namespace SpeechService.Common.Settings.Validation
{
    /// <summary>
    /// The step results of a validation; it succeeds while no step failed (so an empty one does).
    /// </summary>
    public class ValidationResult
    {
        public List<ValidationStepResultInfo> ValidationStepResults { get; set; } = new List<ValidationStepResultInfo>();

        public bool IsSuccesful => !ValidationStepResults.Any(r => r.ValidationStepResult == ValidationStepResult.fail);
    }
}
