/*
 * Fills SmtpMail objects with sender, one recipient, subject and text body; SmtpProfile's send
 * methods take these objects.
 */
using EASendMail;

namespace SpExec.Core.Email.Emailing
{
    /// <summary>
    /// Builds plain text mails.
    /// </summary>
    public class EmailSender
    {
        public SmtpMail ConstructMail(string senderName, string senderAddress, string recipientAddress, string subject, string body)
        {
            SmtpMail mail = new SmtpMail();
            mail.FromName = senderName;
            mail.From = senderAddress;
            // The recipient string is taken as given; nothing is checked here, so a bad address
            // fails only when the mail is converted or sent.
            mail.To = recipientAddress;
            mail.Subject = subject;
            mail.TextBody = body;
            return mail;
        }

        public SmtpMail ConstructMailWithAttachment(string senderName, string senderAddress, string recipientAddress, string subject, string body,
                                                    string attachmentName, byte[] attachmentContent)
        {
            SmtpMail mail = ConstructMail(senderName, senderAddress, recipientAddress, subject, body);
            // The attachment content is the given byte array, held in memory.
            mail.Attachments.Add(new Attachment { Name = attachmentName, Content = attachmentContent });
            return mail;
        }
    }
}
