namespace SpeechService.Common.Settings.Validation
{
    /// <summary>
    /// The checks a validation or a connection test reports a result for.
    /// </summary>
    public enum ValidationStep
    {
        SettingPresentCheck,
        RequiredValueCheck,
        ValueRangeCheck,
        EmailAddressCheck,
        DBConnectionCheck,
        DBContextCreation,
        DBVersionCheck,
        IncompatibleDBVersion,
        DBDictationTableReadCheck,
        DBSettingTableInsertUpdateCheck,
        SMTPCheck
    }
}
