namespace SpeechService.Common.Settings
{
    /// <summary>
    /// An administrator who gets the notification mails, in his preferred language (e.g. "en").
    /// </summary>
    public class AdminEmailRecipient
    {
        public string Address { get; set; }
        public string PreferredEmailCommunicationLanguage { get; set; }
    }
}
