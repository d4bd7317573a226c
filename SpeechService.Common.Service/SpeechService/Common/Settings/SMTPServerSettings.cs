using SpExec.Core.Email.Profiles;

namespace SpeechService.Common.Settings
{
    /// <summary>
    /// The SMTP server the admin notifications are sent through; stored as JSON in the setting
    /// "Emailing.SMTPServerSettings" with the password encrypted.
    /// </summary>
    public class SMTPServerSettings
    {
        public string ServerAddress { get; set; }
        public int PortNumber { get; set; } = 25;
        public string SenderAddress { get; set; }
        public bool UseSMTPAuthentication { get; set; }
        public string AuthenticationUsername { get; set; }
        public string AuthenticationPassword { get; set; }
        public SmtpSecureAuthenticationType AuthenticationSecureConnectionType { get; set; }
    }
}
