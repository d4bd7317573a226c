// A stand-in for EASendMail's attachment data (the commercial library is not served).
namespace EASendMail
{
    /// <summary>
    /// A file attached to an SmtpMail: its name and content.
    /// </summary>
    public class Attachment
    {
        public string Name { get; set; }
        public byte[] Content { get; set; }
    }
}
