namespace Enterprise.ServiceCommon.ConfigurationTest
{
    /// <summary>
    /// Outcome of one configuration test step: "PASS", "FAIL" or "SKIPPED", with a description.
    /// </summary>
    public class TestStepResult
    {
        public const string Pass = "PASS";
        public const string Fail = "FAIL";
        public const string Skipped = "SKIPPED";

        public TestStepResult(bool isSuccessful, string description)
        {
            StepResult = isSuccessful ? Pass : Fail;
            Description = description;
        }

        public string StepID { get; set; }
        public string StepResult { get; set; }
        public string Description { get; set; }
    }
}
