/*
 * Groups the simple mail options, the admin recipient list and the SMTP server. All three start as
 * empty instances, so none is null by default.
 */
using System.Collections.Generic;

namespace SpeechService.Common.Settings
{
    /// <summary>
    /// Everything about admin notification mails.
    /// </summary>
    public class EmailNotificationSettings
    {
        public EmailNotificationSimpleSettings SimpleSettings { get; set; } = new EmailNotificationSimpleSettings();
        public List<AdminEmailRecipient> AdminEmailRecipients { get; set; } = new List<AdminEmailRecipient>();
        public SMTPServerSettings SMTPServerSettings { get; set; } = new SMTPServerSettings();
    }
}
