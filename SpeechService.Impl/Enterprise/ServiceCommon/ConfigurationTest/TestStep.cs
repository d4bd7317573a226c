using System;

namespace Enterprise.ServiceCommon.ConfigurationTest
{
    /// <summary>
    /// One named step of a configuration test.
    /// </summary>
    public class TestStep
    {
        public TestStep(string stepID, Func<TestStepResult> execute, bool skipFollowingStepsOnFailure)
        {
            StepID = stepID;
            Execute = execute;
            SkipFollowingStepsOnFailure = skipFollowingStepsOnFailure;
        }

        public string StepID { get; private set; }
        public Func<TestStepResult> Execute { get; private set; }

        /// <summary>
        /// When set, a failure of this step leaves the following steps not run ("SKIPPED").
        /// </summary>
        public bool SkipFollowingStepsOnFailure { get; private set; }
    }
}
