/*
 * Holds one SMTP server's settings and uses them in two ways. TestSMTPConnection without arguments
 * opens a raw TCP connection and checks the greeting. The sending path converts each SmtpMail into
 * a System.Net.Mail MailMessage and delivers it through SmtpClient. Both paths share the 30-second
 * timeout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Text;
using EASendMail;

namespace SpExec.Core.Email.Profiles
{
    /// <summary>
    /// An SMTP server with its sender address and credentials; sends mails over System.Net.Mail.
    /// </summary>
    public class SmtpProfile
    {
        private const int TimeoutMilliseconds = 30000;

        public string Server { get; set; }
        public ushort PortNumber { get; set; }
        public string SenderAddress { get; set; }
        public bool UseAuthentication { get; set; }
        public SmtpSecureAuthenticationType SecureAuthentication { get; set; }
        public string User { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// Connects to the server and expects its 220 greeting; throws when it does not answer so.
        /// </summary>
        public void TestSMTPConnection()
        {
            using (TcpClient client = new TcpClient())
            {
                // BeginConnect with a wait caps the connect time at 30 seconds, which a plain
                // Connect call would not; EndConnect then rethrows any connect error.
                IAsyncResult connecting = client.BeginConnect(Server, PortNumber, null, null);
                if (!connecting.AsyncWaitHandle.WaitOne(TimeoutMilliseconds))
                {
                    throw new TimeoutException($"The SMTP server {Server}:{PortNumber} did not answer.");
                }
                client.EndConnect(connecting);
                // ReceiveTimeout makes the greeting read fail instead of blocking when the server
                // connects but stays silent.
                client.ReceiveTimeout = TimeoutMilliseconds;
                using (NetworkStream stream = client.GetStream())
                using (StreamReader reader = new StreamReader(stream, Encoding.ASCII))
                {
                    string greeting = reader.ReadLine();
                    // A null line means the server closed before greeting. Any code other than
                    // 220, such as 554, counts as a refusal.
                    if (greeting == null || !greeting.StartsWith("220"))
                    {
                        throw new SmtpException($"The SMTP server {Server}:{PortNumber} answered: {greeting}");
                    }
                    // QUIT ends the SMTP session before the sockets are disposed; its reply is not
                    // read.
                    byte[] quit = Encoding.ASCII.GetBytes("QUIT\r\n");
                    stream.Write(quit, 0, quit.Length);
                }
            }
        }

        /// <summary>
        /// Sends the given mail, so the connection, the secure channel, the login and the sender are all tried.
        /// </summary>
        public void TestSMTPConnection(SmtpMail mail)
        {
            ConnectAndSendMultiple(new List<SmtpMail> { mail });
        }

        /// <summary>
        /// Sends all mails over one client; the first failure throws.
        /// </summary>
        public void ConnectAndSendMultiple(List<SmtpMail> mails)
        {
            using (SmtpClient client = new SmtpClient(Server, PortNumber))
            {
                client.Timeout = TimeoutMilliseconds;
                client.DeliveryMethod = SmtpDeliveryMethod.Network;
                // Every SecureAuthentication value other than None switches on EnableSsl, so the
                // kinds of secure channel are not told apart here.
                client.EnableSsl = SecureAuthentication != SmtpSecureAuthenticationType.None;
                // Setting UseDefaultCredentials to false clears SmtpClient's Credentials, so it
                // must come before the credentials below are assigned.
                client.UseDefaultCredentials = false;
                if (UseAuthentication)
                {
                    client.Credentials = new NetworkCredential(User, Password);
                }
                foreach (SmtpMail mail in mails)
                {
                    // Disposing the message also disposes its attachments and the memory streams
                    // made for them.
                    using (MailMessage message = ToMailMessage(mail))
                    {
                        // Mails sent before a failing one stay sent; the ones after it are not
                        // tried.
                        client.Send(message);
                    }
                }
            }
        }

        private static MailMessage ToMailMessage(SmtpMail mail)
        {
            MailMessage message = new MailMessage(new MailAddress(mail.From, mail.FromName), new MailAddress(mail.To));
            message.Subject = mail.Subject;
            message.Body = mail.TextBody;
            message.SubjectEncoding = Encoding.UTF8;
            // UTF8Encoding(false) writes no byte order mark into the body.
            message.BodyEncoding = new UTF8Encoding(false);
            foreach (EASendMail.Attachment attachment in mail.Attachments)
            {
                message.Attachments.Add(new System.Net.Mail.Attachment(new MemoryStream(attachment.Content), attachment.Name));
            }
            return message;
        }
    }
}
