namespace SpeechService.Common.Settings
{
    /// <summary>
    /// The two notification switches.
    /// </summary>
    public class EmailNotificationSimpleSettings
    {
        public bool IsErrorEmailNotificationsEnabled { get; set; }
        public bool AttachReceievedDocumentToAdminEmail { get; set; }
    }
}
