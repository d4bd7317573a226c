namespace SpeechService.Common.Enums
{
    /// <summary>
    /// Names the setting a request carries, which picks the validation rules.
    /// </summary>
    public enum ConfigurationSetting
    {
        __ALL__,
        CS_Database,
        DatabaseConnections,
        CS_AdministratorEmails,
        CS_NotificationsGeneral,
        EmailConfiguration,
        Emailing_SMTPServerSettings,
        SMTPServer,
        SMTPServersSetting,
        SEERootSetting,
        SpeechLiveSetting,
        SpeechServiceSettings
    }
}
