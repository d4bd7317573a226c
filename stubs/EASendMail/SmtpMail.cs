// A stand-in for EASendMail's SmtpMail (the commercial library is not served): a plain holder of
// one message's data, written from the project's callers. Sending is done by SpExec.Core.Email.
using System.Collections.Generic;

namespace EASendMail
{
    /// <summary>
    /// One e-mail message: sender, recipient, subject, plain text body and attachments.
    /// </summary>
    public class SmtpMail
    {
        public string From { get; set; }
        public string FromName { get; set; }
        public string To { get; set; }
        public string Subject { get; set; }
        public string TextBody { get; set; }
        public List<Attachment> Attachments { get; } = new List<Attachment>();
    }
}
