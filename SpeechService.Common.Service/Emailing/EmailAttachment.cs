/*
 * Pairs an attachment file name with its raw bytes; the constructor stores both without checks.
 */
namespace SpeechService.Common.Service.Emailing
{
    public class EmailAttachment
    {
        public string Name { get; set; }
        public byte[] Content { get; set; }

        public EmailAttachment(string name, byte[] content)
        {
            Name = name;
            Content = content;
        }
    }
}
