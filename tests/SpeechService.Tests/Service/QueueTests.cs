/*
 * Runs the built service exe against a database configured through the web app and checks its
 * queue processing end to end. RunningService, one xUnit class fixture shared by every QueueTests
 * fact, creates the database, the SEE root folder, account 1001, an SMTP sink and two admins, then
 * starts ServiceProcess; its Dispose stops the exe, the sink, and restores the saved config file.
 * Each test writes a dictation with ServiceProcess.WriteDictation and either queues it through
 * POST /dictations or inserts rows directly, then polls with Stack.WaitUntil until the database
 * row, the broker's files under Stack.Work and the dictation XML reach the expected state. Admin
 * mails are read from the netDumbster sink and compared with localized resource strings in each
 * admin's language.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using netDumbster.smtp;
using SpeechService.Common.Service.Common;
using SpeechService.Common.Service.DataAccess;
using SpeechService.Common.Service.DataAccess.Repositories;
using SpeechService.Common.Service.Model.Data;
using SpeechService.Common.Service.Resources;
using SpeechService.Common.Settings;
using SpeechService.SpeechLiveServiceConnector.Helpers;
using Xunit;
using Zentevik.GALNENIA.SpeechExec.Common.Enums;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;
using Zentevik.GALNENIA.SpeechExec.DictController;

namespace SpeechService.Tests.Service
{
    /// <summary>
    /// A database of its own, configured through the web app as an administrator does (SEE root, service
    /// settings, the stand-in's account 1001, SMTP sink, a German and an English admin), and the service
    /// exe running on it with short delays and one job at a time.
    /// </summary>
    public sealed class RunningService : IDisposable
    {
        /// <summary>
        /// Fixed port; the SMTP settings posted in Configure point the service at this sink.
        /// </summary>
        public const int SmtpPort = 2625;
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the config file
        /// before Configure switches the database, and Dispose can restore it exactly.
        /// </summary>
        readonly string savedConfig = DbConfigFileManager.I.ReadEncryptedConnectionString();
        public readonly SimpleSmtpServer Smtp = SimpleSmtpServer.Start(SmtpPort);
        /// <summary>
        /// A unique folder per fixture keeps dictations and root files from earlier runs apart.
        /// </summary>
        public readonly string Folder = Path.Combine(Stack.Work, "service-" + Guid.NewGuid().ToString("N"));
        public readonly ServiceProcess Service;

        public RunningService()
        {
            // If Configure or the exe start throws, xUnit never gets a fixture to dispose, so
            // Dispose is called here to stop the sink and restore the config file before
            // rethrowing.
            try
            {
                Configure();
                Service = new ServiceProcess();
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        void Configure()
        {
            // The exe finds its database through the config file, so the new database has to be in
            // place before it starts; ServiceProcess.Db opens that same configured database.
            Stack.UseNewDatabase();
            using (Entities context = ServiceProcess.Db())
            {
                // Short delays and one thread per queue keep the tests quick and let each one
                // follow a single dictation through the queues.
                ServiceProcess.SetSettings(context, "SpeechLive.BrokerUrl", Stack.BrokerUrl, "LiveAccountCacheUpdater.ProcessDelaySeconds", "2",
                    "UploadQueueProcessor.ProcessDelaySeconds", "1", "DownloadQueueProcessor.ProcessDelaySeconds", "1", "StateRefreshProcessor.ProcessDelaySeconds", "1",
                    "UploadQueueProcessor.MaxNumberOfThreads", "1", "DownloadQueueProcessor.MaxNumberOfThreads", "1",
                    "UploadQueueProcessor.LastUpdateTimeoutMinutes", "0", "DownloadQueueProcessor.LastUpdateTimeoutMinutes", "0");
            }
            // Builds the folder layout the SEE root settings point at: both .id files, an empty
            // dictation property configuration, and an Authors group with Stack.Author as its only
            // member and speech service, both transcription kinds and eng-USA recognition enabled.
            string root = Path.Combine(Folder, "root");
            Directory.CreateDirectory(Path.Combine(root, "DictationProperties"));
            Directory.CreateDirectory(Path.Combine(root, "Groups"));
            File.WriteAllText(Path.Combine(root, "SEERoot.id"), "");
            File.WriteAllText(Path.Combine(root, "probe.id"), "");
            File.WriteAllText(Path.Combine(root, "DictationProperties", "GALNENIA.SpeechExec.DictationPropConfiguration.xml"), "<?xml version=\"1.0\" standalone=\"yes\"?><DictationPropConfiguration />");
            File.WriteAllText(Path.Combine(root, "Groups", "Authors.xml"), "<EnterpriseGroup><Members><Member>" + Stack.Author + "</Member></Members>" +
                "<SpeechService Enabled=\"true\" TranscriptionService=\"true\" MultiSpeakerTranscriptionService=\"true\" SpeechRecognition=\"true\"><SRLanguage>eng-USA</SRLanguage></SpeechService></EnterpriseGroup>");
            // Each Configure call asserts success, so a refused step fails the fixture with its
            // status and response body.
            Configure(HttpMethod.Put, "config/seeroot", new SEERootSettings { SEERootPath = root, IdentificationFileName = "probe.id" });
            Configure(HttpMethod.Put, "config/speechservice", new ServiceSettings { IsTranscriptionServiceEnabled = true, IsTranscriptionServiceMultiSpeakerEnabled = true });
            Configure(HttpMethod.Post, "config/liveaccounts", new SpeechLiveAccount { ID = "1001", Login = "author@acme.example", Password = Encryption.I.EncryptString("Secret1!") });
            Configure(HttpMethod.Put, "config/smtpservers", new SMTPServerSettings { ServerAddress = "127.0.0.1", PortNumber = SmtpPort, SenderAddress = "speech@example.test" });
            Configure(HttpMethod.Post, "config/administratoremails", new AdminEmailRecipient { Address = "admin.de@example.test", PreferredEmailCommunicationLanguage = "de-DE" });
            Configure(HttpMethod.Post, "config/administratoremails", new AdminEmailRecipient { Address = "admin.en@example.test", PreferredEmailCommunicationLanguage = "en-US" });
            Configure(HttpMethod.Put, "config/emailsettings", new EmailNotificationSimpleSettings { IsErrorEmailNotificationsEnabled = true, AttachReceievedDocumentToAdminEmail = true });
            // Clears any mail sent during configuration so the tests count only mail sent while
            // processing queues.
            Smtp.ClearReceivedEmail();
        }

        static void Configure(HttpMethod method, string path, object payload)
        {
            HttpResponseMessage response = Stack.Send(method, path, payload);
            Assert.True(response.IsSuccessStatusCode, method + " " + path + ": " + response.StatusCode + " " + response.Body());
        }

        public void Dispose()
        {
            // Stop asserts that the exe ended; the finally block still kills and disposes it,
            // stops the sink and restores the config file when that fails, and the null checks
            // cover a constructor that failed before Service was assigned.
            try
            {
                Service?.Stop();
            }
            finally
            {
                Service?.Dispose();
                Smtp.Stop();
                DbConfigFileManager.I.WriteEncryptedConnectionString(savedConfig);
            }
        }
    }

    /// <summary>
    /// IClassFixture gives every fact here the same RunningService, so they share one running exe
    /// and one mail sink; the mail checks therefore filter by dictation file name.
    /// </summary>
    [Collection(ConfiguredStackCollection.Name)]
    public class QueueTests : IClassFixture<RunningService>
    {
        readonly RunningService service;

        public QueueTests(ConfiguredStack stack, RunningService service)
        {
            this.service = service;
        }

        /// <summary>
        /// Dictations go into a subfolder of the fixture's folder, which the service reaches by
        /// their full path.
        /// </summary>
        string NewDictation(string name, bool withAudio = true) => ServiceProcess.WriteDictation(Path.Combine(service.Folder, "dictations"), name, withAudio);

        /// <summary>
        /// Upload, state refresh and download for one dictation queued through POST /dictations.
        /// </summary>
        [Fact]
        public void QueuedDictationIsUploadedFinishedRefreshedDownloadedAndPutBackBesideIt()
        {
            string audio = NewDictation("walk");
            Guid id = ServiceProcess.Queue(audio);

            // Uploaded (encrypted, decrypted again by the stand-in) to the account's finished folder.
            Stack.WaitUntil(() => ServiceProcess.Row(id)?.LocalQueueState == (int)SpeechServiceQueueState.Uploaded, 30, "the upload");
            DICTATION row = ServiceProcess.Row(id);
            Assert.Equal(1001, row.LiveAccountID);
            // A zero attempt counter means the first upload try succeeded.
            Assert.Equal(0, row.UploadAttemptCounter);
            // The broker keeps each upload in a folder named after the dictation ID under
            // Stack.Work/uploads.
            string uploaded = Path.Combine(Stack.Work, "uploads", id.ToString());
            Assert.Equal(File.ReadAllBytes(audio), File.ReadAllBytes(Path.Combine(uploaded, "walk.dss")));
            Assert.Equal(enDictationState.QUEUED_FOR_TRANSCRIPTION, new DictationInformation(Path.Combine(uploaded, "walk.dss.xml")).State);

            // Finished at the stand-in by a dropped document; the state refresh sees it, the download takes it, over the
            // download file an interrupted run left behind.
            string working = Path.Combine(new DictationFileNameHelper().GetSpeechServiceTempRootPath(), id.ToString());
            Directory.CreateDirectory(working);
            File.WriteAllText(Path.Combine(working, id + ".txt.tmp"), "stale bytes ");
            File.WriteAllText(Path.Combine(Stack.Work, "results", id + ".txt"), "transcript of walk");
            // The row is removed once the document has been received, which ends the wait.
            Stack.WaitUntil(() => ServiceProcess.Row(id) == null, 40, "the refresh and download");

            var info = new DictationInformation(audio + ".xml");
            Assert.Equal(enDictationState.enDS_Received, info.State);
            // The main document is named after the dictation ID and placed beside the audio file.
            Assert.Equal(id + ".txt", info.MainDocumentFileName);
            Assert.False(string.IsNullOrEmpty(info.TranscriptionJobId));
            // The file holds only the broker's text, so the stale partial download left in the
            // temp folder was not continued.
            Assert.Equal("transcript of walk", File.ReadAllText(Path.Combine(Path.GetDirectoryName(audio), id + ".txt")));
            // The broker's dictations.json drops the ID once the service has deleted the dictation
            // there.
            Stack.WaitUntil(() => !File.ReadAllText(Path.Combine(Stack.Work, "dictations.json")).Contains(id.ToString()), 10, "the delete at SpeechLive");
        }

        /// <summary>
        /// A dictation the account cannot take (3 speakers, the account has no multi-speaker
        /// transcription) goes back to its owner with the reject reason.
        /// </summary>
        [Fact]
        public void DictationTheAccountCannotTakeIsDequeuedWithItsRejectReason()
        {
            string audio = NewDictation("three-speakers");
            // The author's group and the service settings allow multi-speaker transcription, but
            // the account reports it off, as LiveAccountsTests shows, so this dictation is
            // rejected.
            Guid id = ServiceProcess.Queue(audio, numberOfSpeakers: 3);

            Stack.WaitUntil(() => ServiceProcess.Row(id) == null, 30, "the dequeue");
            var info = new DictationInformation(audio + ".xml");
            Assert.Equal(enDictationState.DictationRejected, info.State);
            Assert.Equal((int)SpeechLiveServiceRejectReasonCode.SESrvErrorTSMultiSpeakerNotEnabledForService, info.SELiveLastDictationErrorCode);
            Assert.False(string.IsNullOrEmpty(info.SELiveLastDictationErrorText));
            // No upload folder exists, so nothing reached the broker.
            Assert.False(Directory.Exists(Path.Combine(Stack.Work, "uploads", id.ToString())));
        }

        /// <summary>
        /// Every failed upload counts; the third one mails each admin in the admin's language.
        /// </summary>
        [Fact]
        public void ThirdFailedUploadMailsTheAdminsInTheirLanguages()
        {
            // No audio file is written, so every upload try fails and the row stays Queued.
            string audio = NewDictation("no-audio", withAudio: false);
            Guid id = ServiceProcess.Queue(audio);
            try
            {
                // Waiting for four failed tries means the third has passed and one more try has
                // followed; AssertAdminsMailed then fails if that fourth try sent a second mail.
                Stack.WaitUntil(() => ServiceProcess.Row(id).UploadAttemptCounter >= 4, 40, "four failed uploads");
                AssertAdminsMailed("UploadFailedEmailSubject", "UploadFailedEmailBody", "no-audio.dss");
                Assert.Equal((int)SpeechServiceQueueState.Queued, ServiceProcess.Row(id).LocalQueueState);
            }
            finally
            {
                // Deleting through the API as the author removes the dictation even when an
                // assertion failed, so the shared exe stops retrying it in later tests.
                Stack.Send(HttpMethod.Delete, "dictations/" + id, user: Stack.Author, password: Stack.AuthorPassword);
            }
        }

        /// <summary>
        /// An uploaded dictation whose local file is gone cannot take its document; every try
        /// counts and the third mails each admin, with the reason, in the admin's language.
        /// </summary>
        [Fact]
        public void ThirdFailedReceiveMailsTheAdminsInTheirLanguages()
        {
            string audio = NewDictation("moved-away");
            Guid id = ServiceProcess.Queue(audio);
            try
            {
                Stack.WaitUntil(() => ServiceProcess.Row(id)?.LocalQueueState == (int)SpeechServiceQueueState.Uploaded, 30, "the upload");
                // Removing the audio after the upload makes every receive fail with the
                // missing-local-dictation reason once the result file appears.
                File.Delete(audio);
                File.WriteAllText(Path.Combine(Stack.Work, "results", id + ".txt"), "transcript");
                Stack.WaitUntil(() => ServiceProcess.Row(id).ReceiveAttemptCounter >= 4, 40, "four failed receives");
                AssertAdminsMailed("AttachFailedEmailSubject", "AttachFailedEmailBody", "moved-away.dss", "AttachFailedReasonLocalDictationDoesNotExist");
                Assert.Equal((int)SpeechServiceQueueState.ReadyForReceiving, ServiceProcess.Row(id).LocalQueueState);
            }
            finally
            {
                // Cleanup removes the row directly through the repository; the null check covers a
                // row that is already gone.
                using (Entities context = ServiceProcess.Db())
                {
                    var dictations = new DictationRepository(context);
                    DICTATION row = dictations.GetDictation(id);
                    if (row != null)
                    {
                        dictations.DeleteDictation(row);
                        dictations.SaveChanges();
                    }
                }
            }
        }

        /// <summary>
        /// Uploaded dictations SpeechLive no longer knows, or queued too long, are dequeued as errors,
        /// though one before them has lost its local dictation.
        /// </summary>
        [Fact]
        public void StateRefreshDequeuesDictationsDeletedAtSpeechLiveOrQueuedTooLong()
        {
            string deletedAudio = NewDictation("deleted"), oldAudio = NewDictation("too-long");
            Guid deleted = Guid.NewGuid(), old = Guid.NewGuid(), lost = new Guid("00000000" + Guid.NewGuid().ToString("N").Substring(8));
            using (Entities context = ServiceProcess.Db())
            {
                // This row is saved on its own before the other two, so it is stored first; its
                // file lost.dss is never written.
                context.DICTATIONs.Add(Uploaded(lost, Path.Combine(service.Folder, "lost.dss"), DateTime.UtcNow, null));
                context.SaveChanges();
                context.DICTATIONs.Add(Uploaded(deleted, deletedAudio, DateTime.UtcNow, null));
                // The deleted row was never sent to the broker, so the broker does not know it;
                // the old row was uploaded 31 days ago and last tried six minutes ago.
                context.DICTATIONs.Add(Uploaded(old, oldAudio, DateTime.UtcNow.AddDays(-31), DateTime.UtcNow.AddMinutes(-6)));
                context.SaveChanges();
            }

            Stack.WaitUntil(() => ServiceProcess.Row(deleted) == null && ServiceProcess.Row(old) == null, 30, "the dequeues");
            var deletedInfo = new DictationInformation(deletedAudio + ".xml");
            Assert.Equal(enDictationState.Error, deletedInfo.State);
            Assert.Equal((int)SpeechLiveServiceRejectReasonCode.SESrvErrorAutoDequeueDictationWasDeletedFromSpeechLive, deletedInfo.SELiveLastDictationErrorCode);
            var oldInfo = new DictationInformation(oldAudio + ".xml");
            Assert.Equal(enDictationState.Error, oldInfo.State);
            Assert.Equal((int)SpeechLiveServiceRejectReasonCode.SESrvErrorAutoDequeueTooLongInDownloadQueue, oldInfo.SELiveLastDictationErrorCode);
            // The lost dictation stays Uploaded while the two stored after it are still dequeued,
            // so one failing row does not stop the refresh.
            Assert.Equal((int)SpeechServiceQueueState.Uploaded, ServiceProcess.Row(lost).LocalQueueState);
        }

        /// <summary>
        /// Builds a row in the Uploaded state for account 1001 with fresh broker IDs, as if an
        /// upload had succeeded.
        /// </summary>
        static DICTATION Uploaded(Guid id, string audio, DateTime uploadedUtc, DateTime? lastReceiveUtc)
        {
            return new DICTATION { LiveDictationID = id, LivePseudoHierarchy = Guid.NewGuid(), LocalFullFileSpec = audio, LocalQueueState = (int)SpeechServiceQueueState.Uploaded,
                LiveAccountID = 1001, QueuedAtLocalTime = DateTime.Now, QueuedAtUtc = DateTime.UtcNow, UploadLastAttemptUtc = uploadedUtc, ReceiveLastAttemptUtc = lastReceiveUtc };
        }

        /// <summary>
        /// Exactly one mail per admin about the file (sent on the third try only), subject and body in the
        /// admin's language, with the reason resource in it when given.
        /// </summary>
        void AssertAdminsMailed(string subjectId, string bodyId, string fileName, string reasonId = null)
        {
            // There are two admins, so the wait lasts until at least two mails mention the file.
            Stack.WaitUntil(() => service.Smtp.ReceivedEmail.Count(m => m.Subject.Contains(fileName)) >= 2, 20, "the admin mails");
            foreach (var (address, language) in new[] { ("admin.de@example.test", "de-DE"), ("admin.en@example.test", "en-US") })
            {
                var culture = new CultureInfo(language);
                // Single fails when an admin received no mail about the file or more than one.
                SmtpMessage mail = service.Smtp.ReceivedEmail.Single(m => m.Subject.Contains(fileName) && m.ToAddresses.Any(a => a.Address == address));
                // The subject must equal the resource exactly once the file name is filled in.
                Assert.Equal(LocalizedStrings.ResourceManager.GetString(subjectId, culture).Replace("{DictationAudioFileName}", fileName), mail.Subject);
                string body = Body(mail).Replace("\r", "");
                // Carriage returns are removed, and the body is matched only up to the first
                // remaining brace, since the placeholders after it hold values the test does not
                // know; for a resource "A {DictationAudioFileName} b {X}" the checked text is "A
                // no-audio.dss b ".
                Assert.Contains(LocalizedStrings.ResourceManager.GetString(bodyId, culture).Replace("{DictationAudioFileName}", fileName).Split('{')[0], body);
                if (reasonId != null)
                {
                    Assert.Contains(LocalizedStrings.ResourceManager.GetString(reasonId, culture), body);
                }
            }
        }

        static string Body(SmtpMessage mail)
        {
            // MimeKit parses the raw message so that encoded parts come back as plain text; the
            // HTML body is used when there is no text part.
            var message = MimeKit.MimeMessage.Load(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(mail.Data)));
            return message.TextBody ?? message.HtmlBody;
        }
    }
}
