/*
 * Checks mail settings and the service's notification mails by sending them to local SMTP
 * listeners. A netDumbster SimpleSmtpServer on SinkPort is started for each test instance and
 * disposed after it, so every test begins with an empty sink. An SmtpSink on another port captures
 * raw messages so headers and attachments can be read. SinkPort + 1 has no listener and stands in
 * as a server that cannot be reached. The tests belong to the ConfiguredStack collection and share
 * the configured service and its settings store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using netDumbster.smtp;
using Newtonsoft.Json;
using SpeechService.Common.Service.Helpers;
using SpeechService.Common.Settings;
using Xunit;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;
using Zentevik.GALNENIA.SpeechExec.Core;

namespace SpeechService.Tests.Configuration
{
    /// <summary>
    /// POST /config/tests/emailtests, PUT /config/smtpservers and the service's notification mails, against
    /// an SMTP sink on a port of these tests.
    /// </summary>
    [Collection(ConfiguredStackCollection.Name)]
    public class MailTests : IDisposable
    {
        const int SinkPort = 25871;
        /// <summary>
        /// Started in a field initializer, so xunit's new instance per test gets a fresh sink.
        /// Dispose frees the port for the next test's sink.
        /// </summary>
        readonly SimpleSmtpServer sink = SimpleSmtpServer.Start(SinkPort);

        public MailTests(ConfiguredStack stack)
        {
        }

        public void Dispose()
        {
            sink.Dispose();
        }

        /// <summary>
        /// A server without authentication on the loopback address. The sender address is also
        /// where the test mail goes, as the first test checks.
        /// </summary>
        static SMTPServerSettings Server(int port = SinkPort)
        {
            return new SMTPServerSettings { ServerAddress = "127.0.0.1", PortNumber = port, SenderAddress = "service@example.test" };
        }

        [Fact]
        public void EmailTestsSendsATestMailOnlyForValidSettings()
        {
            // Valid settings pass the check, and exactly one mail reaches the sink, addressed to
            // the sender address.
            HttpResponseMessage sent = Stack.Send(HttpMethod.Post, "config/tests/emailtests", Server(), testOnly: true);
            Assert.Equal(HttpStatusCode.OK, sent.StatusCode);
            Assert.Equal(new[] { "SMTPCheck:success" }, ConfigSupport.Steps(sent));
            Assert.Equal("service@example.test", sink.ReceivedEmail.Single().ToAddresses.Single().Address);

            // Port 0 fails the range check, so the SMTP step is skipped. Nothing listens on
            // SinkPort + 1, so SMTPCheck fails. The final count of 1 shows that neither attempt
            // delivered a mail.
            HttpResponseMessage badPort = Stack.Send(HttpMethod.Post, "config/tests/emailtests", Server(0), testOnly: true);
            Assert.Equal(new[] { "ValueRangeCheck:fail", "SMTPCheck:skipped" }, ConfigSupport.Steps(badPort));
            HttpResponseMessage noServer = Stack.Send(HttpMethod.Post, "config/tests/emailtests", Server(SinkPort + 1), testOnly: true);
            Assert.Equal(new[] { "SMTPCheck:fail" }, ConfigSupport.Steps(noServer));
            Assert.Equal(1, sink.ReceivedEmailCount);
        }

        [Fact]
        public void PutSmtpServersTestsTheServerAndStoresThePasswordEncrypted()
        {
            SMTPServerSettings settings = Server();
            settings.UseSMTPAuthentication = true;
            settings.AuthenticationUsername = "mailer";
            settings.AuthenticationPassword = Encryption.I.EncryptString("smtp-pw");

            // The PUT runs the SMTP test before storing, so the sink receives one mail.
            HttpResponseMessage stored = Stack.Send(HttpMethod.Put, "config/smtpservers", settings);
            Assert.Equal(HttpStatusCode.OK, stored.StatusCode);
            Assert.Equal(1, sink.ReceivedEmailCount);
            // The stored setting holds the password encrypted, and GET config shows only the
            // placeholder.
            SMTPServerSettings inDb = JsonConvert.DeserializeObject<SMTPServerSettings>(ConfigSupport.Setting("Emailing.SMTPServerSettings"));
            Assert.Equal("smtp-pw", Encryption.I.DecryptString(inDb.AuthenticationPassword));
            Assert.Equal(ConfigSupport.Placeholder, ConfigSupport.GetConfig().EmailNotificationSettings.SMTPServerSettings.AuthenticationPassword);

            // Sending the placeholder must keep the stored password rather than replace it.
            settings.AuthenticationPassword = ConfigSupport.Placeholder;
            Assert.Equal(HttpStatusCode.OK, Stack.Send(HttpMethod.Put, "config/smtpservers", settings).StatusCode);
            inDb = JsonConvert.DeserializeObject<SMTPServerSettings>(ConfigSupport.Setting("Emailing.SMTPServerSettings"));
            Assert.Equal("smtp-pw", Encryption.I.DecryptString(inDb.AuthenticationPassword));

            // An unreachable server gives 466, and the stored setting keeps its old port.
            settings.PortNumber = SinkPort + 1;
            Assert.Equal((HttpStatusCode)466, Stack.Send(HttpMethod.Put, "config/smtpservers", settings).StatusCode);
            Assert.Equal(SinkPort, JsonConvert.DeserializeObject<SMTPServerSettings>(ConfigSupport.Setting("Emailing.SMTPServerSettings")).PortNumber);
        }

        [Fact]
        public void NotificationMailsGoToEachRecipientInItsLanguageWithPlaceholdersFilled()
        {
            // The settings are written straight into the store rather than through PUT, which
            // would run an SMTP test while nothing listens yet on SinkPort + 2.
            ConfigSupport.SetSetting("Emailing.SMTPServerSettings", JsonConvert.SerializeObject(Server(SinkPort + 2)));
            ConfigSupport.SetSetting("Emailing.AdminEmailList", JsonConvert.SerializeObject(new[]
            {
                new AdminEmailRecipient { Address = "de@example.test", PreferredEmailCommunicationLanguage = "de" },
                new AdminEmailRecipient { Address = "en@example.test", PreferredEmailCommunicationLanguage = "en" }
            }));
            string[] mails;
            // ErrorReason is passed as a text key flagged true, and the bodies below contain that
            // key's text in each recipient's language. The other three values are flagged false
            // and appear as given.
            var placeholders = new Dictionary<string, EmailPlaceholderItem>
            {
                ["DictationAudioFileName"] = new EmailPlaceholderItem("letter.wav", false),
                ["LiveAccountName"] = new EmailPlaceholderItem("Practice", false),
                ["LiveAccountID"] = new EmailPlaceholderItem("4711", false),
                ["ErrorReason"] = new EmailPlaceholderItem("AttachFailedReasonLocalDictationDoesNotExist", true)
            };

            // The messages are read before the sink is disposed, while it still holds them.
            using (var rawSink = new SmtpSink(SinkPort + 2))
            {
                new MailHelper().SendNotificationEmailToRecipients("AttachFailedEmailSubject", "AttachFailedEmailBody", placeholders, true, "letter.docx", new byte[] { 1, 2, 3 });
                mails = rawSink.Messages.ToArray();
            }

            // Each recipient gets a mail of its own, found by its To header line.
            string german = mails.Single(m => m.Contains("\r\nTo: de@example.test\r\n"));
            string english = mails.Single(m => m.Contains("\r\nTo: en@example.test\r\n"));
            Assert.Equal("SpeechLive-Dienst: Das Dokument zu letter.wav konnte nicht angehängt werden", ConfigSupport.Subject(german));
            Assert.Contains("SpeechLive-Konto Practice (ID 4711)", ConfigSupport.Body(german));
            Assert.Contains("Das Diktat ist in seinem lokalen Ordner nicht mehr vorhanden.", ConfigSupport.Body(german));
            Assert.Equal("SpeechLive service: the document for letter.wav could not be attached", ConfigSupport.Subject(english));
            Assert.Contains("The dictation no longer exists in its local folder.", ConfigSupport.Body(english));
            // The attachment bytes 1, 2, 3 are base64 "AQID", after the header line that carries
            // the file name.
            Assert.All(new[] { german, english }, m => Assert.Contains("filename=letter.docx\r\n\r\nAQID\r\n", m));
        }
    }
}
