/*
 * Drives POST /dictations and DELETE /dictations/{id} through the running app. It checks both the
 * dictation XML on disk and the DICTATION rows in a per-test database. The constructor builds a
 * fresh SEE root with one group file and writes the global settings into an OwnDatabase, so every
 * test starts from the same configuration. Make creates an audio file and its XML, and Post sends
 * it with a hash of that XML. Row and Result read back what the service stored or answered, and
 * Dispose releases the database.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using Newtonsoft.Json;
using SpeechService.Common.Data;
using SpeechService.Common.Service.Common;
using SpeechService.Common.Service.DataAccess;
using SpeechService.Common.Service.Model.Data;
using SpeechService.Tests.LiveAccounts;
using Xunit;

namespace SpeechService.Tests.Dictations
{
    /// <summary>
    /// POST /dictations and DELETE /dictations/{id} as EXAMPLE\bob (group "Authors" of a SEE root made
    /// here) with dictations made here; the global settings allow SR in eng-USA and fra-FRA, the
    /// group in eng-USA and deu-DEU.
    /// </summary>
    [Collection(ConfiguredStackCollection.Name)]
    public class DictationsTests : IDisposable
    {
        /// <summary>
        /// Requested states sent with each dictation. After a successful post, the XML status reads
        /// back as the same number.
        /// </summary>
        const int SR = 8, TS = 7;
        readonly OwnDatabase db;
        /// <summary>
        /// xUnit creates a new instance for every test, so each test gets its own folder, root and
        /// database.
        /// </summary>
        readonly string folder = Path.Combine(Stack.Work, "dictations-" + Guid.NewGuid().ToString("N"));

        public DictationsTests(ConfiguredStack stack)
        {
            db = new OwnDatabase(stack);
            string root = Path.Combine(folder, "seeroot");
            Directory.CreateDirectory(Path.Combine(root, "DictationProperties"));
            Directory.CreateDirectory(Path.Combine(root, "Groups"));
            File.WriteAllText(Path.Combine(root, "SEERoot.id"), "");
            File.WriteAllText(Path.Combine(root, "DictationProperties", "GALNENIA.SpeechExec.DictationPropConfiguration.xml"), "<DictationPropConfiguration/>");
            // The only group lists the author as a member and enables single-speaker
            // transcription. It allows SR in eng-USA and deu-DEU and names Transcription as its
            // workflow subfolder.
            File.WriteAllText(Path.Combine(root, "Groups", "Authors.xml"), @"<EnterpriseGroup><Members><Member>EXAMPLE\bob</Member></Members>
<SpeechService Enabled=""true"" TranscriptionService=""true"" MultiSpeakerTranscriptionService=""false"" SpeechRecognition=""true""><SRLanguage>eng-USA</SRLanguage><SRLanguage>deu-DEU</SRLanguage><WorkflowSubFolder>Transcription</WorkflowSubFolder></SpeechService></EnterpriseGroup>");
            db.Set("Service.SEERootFullFolderSpec", root);
            db.Set("Service.AllowTranscriptionService", "true");
            db.Set("Service.AllowNDEVSr", "true");
            // Globally, deu-DEU is listed but not allowed, and fra-FRA is allowed but missing from
            // the group. The refusal test relies on both of these mismatches.
            db.Set("Service.NDEVSrLanguageAllowances", @"[{""LanguageCode"":""eng-USA"",""IsAllowed"":true},{""LanguageCode"":""deu-DEU"",""IsAllowed"":false},{""LanguageCode"":""fra-FRA"",""IsAllowed"":true}]");
        }

        public void Dispose()
        {
            db.Dispose();
        }

        string Make(string name, bool encrypted = false)
        {
            string audio = Path.Combine(folder, name + ".dss");
            File.WriteAllText(audio, "audio");
            // The XML sits next to the audio with a .xml suffix added and starts with status 0,
            // type 0, the author and the encryption flag. Hash and DictationInformation find it by
            // that suffix.
            File.WriteAllText(audio + ".xml", "<?xml version=\"1.0\" standalone=\"yes\"?><NewDataSet>" + Property("Status", "0") + Property("DictationType", "0")
                + Property("Author", "BOB") + Property("Encrypted", encrypted ? "true" : "false") + "</NewDataSet>");
            return audio;
        }

        static string Property(string name, string value)
        {
            return $"<DictationProperties><PropertyIdentifier>{name}</PropertyIdentifier><PropertyValue>{value}</PropertyValue></DictationProperties>";
        }

        static string Hash(string audio)
        {
            using (SHA256 sha = SHA256.Create())
            {
                // Only the XML is hashed, not the audio, so any rewrite of the XML by the service
                // changes the value.
                return Convert.ToBase64String(sha.ComputeHash(File.ReadAllBytes(audio + ".xml")));
            }
        }

        /// <summary>
        /// When hash is null, the hash is taken from the XML as it is at send time. A null user
        /// sends the request without a user.
        /// </summary>
        static HttpResponseMessage Post(Guid id, string audio, int state, string language = "", int speakers = 1, string hash = null, string user = Stack.Author, SpeechServiceClientType client = SpeechServiceClientType.SpeechClient)
        {
            var dictation = new NewSpeechServiceDictation
            {
                DictationID = id, DictationUri = audio, ClientType = client, RequestedState = state,
                LanguageCode6Char = language, NumberOfSpeakers = speakers, LocalHashInBase64 = hash ?? Hash(audio)
            };
            return Stack.Send(HttpMethod.Post, "dictations", JsonConvert.SerializeObject(dictation), user: user, password: Stack.AuthorPassword);
        }

        static HttpResponseMessage Delete(Guid id)
        {
            return Stack.Send(HttpMethod.Delete, "dictations/" + id, user: Stack.Author, password: Stack.AuthorPassword);
        }

        /// <summary>
        /// A fresh context on each call gives the latest committed row rather than a cached entity.
        /// It returns null once the dictation has been dequeued.
        /// </summary>
        DICTATION Row(Guid id)
        {
            using (Entities context = db.Open())
            {
                return context.DICTATIONs.SingleOrDefault(d => d.LiveDictationID == id);
            }
        }

        /// <summary>
        /// Checks the HTTP status, then that the body carries the expected sub code and an incident
        /// number. It returns the parsed result for further checks.
        /// </summary>
        static SpeechServiceDictationResult Result(HttpResponseMessage response, HttpStatusCode status, SpeechServiceDictationErrorCode subCode)
        {
            Assert.Equal(status, response.StatusCode);
            var result = JsonConvert.DeserializeObject<SpeechServiceDictationResult>(response.Body());
            Assert.Equal((int)subCode, result.ResultSubCode);
            Assert.False(string.IsNullOrEmpty(result.IncidentNumber));
            return result;
        }

        [Fact]
        public void TwoDictationsAreQueuedAndOneDequeued()
        {
            Guid first = Guid.NewGuid(), second = Guid.NewGuid();
            string sr = Make("sr"), ts = Make("ts");

            // The SR request names a language, while the TS request leaves it empty.
            Assert.Equal(HttpStatusCode.OK, Post(first, sr, SR, "eng-USA").StatusCode);
            Assert.Equal(HttpStatusCode.OK, Post(second, ts, TS, speakers: 1).StatusCode);

            var xml = new DictationInformation(sr + ".xml");
            // Queuing rewrites the XML: the state becomes the requested one, the type becomes
            // semi-blocking asynchronous, and the language, speakers, group and queuing user are
            // filled in.
            Assert.Equal(SR, (int)xml.State);
            Assert.Equal(Zentevik.GALNENIA.SpeechExec.DictController.DictationType.AsynchronousSemiBlocking, xml.DictationType);
            Assert.Equal("eng-USA", xml.SELiveLanguageCode6Char);
            Assert.Equal(1, xml.NumberOfSpeakers);
            Assert.Equal("Authors", xml.GetStringPropertyValue("EnterpriseGroupName"));
            Assert.Equal(Stack.Author, xml.GetStringPropertyValue("EnterpriseQueuedByUserLogin"));
            Assert.Equal("Bob Author", xml.GetStringPropertyValue("EnterpriseQueuedByUserFriendlyName"));
            // A transcription request gets the plain asynchronous type instead.
            Assert.Equal(Zentevik.GALNENIA.SpeechExec.DictController.DictationType.Asynchronous, new DictationInformation(ts + ".xml").DictationType);
            DICTATION row = Row(first);
            Assert.Equal((int)SpeechServiceQueueState.Queued, row.LocalQueueState);
            Assert.Equal(sr, row.LocalFullFileSpec);
            Assert.Equal(Stack.Author, row.LocalQueuedByUserName);
            Assert.Equal(Hash(sr), row.LocalXmlFileHashInBase64);

            // Dequeuing deletes the row and resets the XML to awaiting delete and real-time. It
            // records the last user and clears the language and group, and the other dictation
            // keeps its row.
            Assert.Equal(HttpStatusCode.OK, Delete(first).StatusCode);
            Assert.Null(Row(first));
            xml = new DictationInformation(sr + ".xml");
            Assert.Equal(Zentevik.GALNENIA.SpeechExec.DictController.enDictationState.AwaitingForDelete, xml.State);
            Assert.Equal(Zentevik.GALNENIA.SpeechExec.DictController.DictationType.RealTime, xml.DictationType);
            Assert.Equal(Stack.Author, xml.LastUserName);
            Assert.Equal("", xml.SELiveLanguageCode6Char);
            Assert.Equal("", xml.GetStringPropertyValue("EnterpriseGroupName"));
            Assert.NotNull(Row(second));

            // queued again as the README's request sends it, with no language
            Assert.Equal(HttpStatusCode.OK, Delete(second).StatusCode);
            // A null language is accepted in the same way as an empty one.
            Assert.Equal(HttpStatusCode.OK, Post(second, ts, TS, language: null).StatusCode);
            Assert.Equal(TS, (int)new DictationInformation(ts + ".xml").State);
        }

        [Fact]
        public void AResendOfTheSameXmlKeepsItsPlace()
        {
            Guid id = Guid.NewGuid();
            string sr = Make("resend");
            Assert.Equal(HttpStatusCode.OK, Post(id, sr, SR, "eng-USA").StatusCode);
            DateTime queuedAt = Row(id).QueuedAtUtc;

            // The same id, XML and state answer Created and keep the original queue time.
            Assert.Equal(HttpStatusCode.Created, Post(id, sr, SR, "eng-USA").StatusCode);
            Assert.Equal(queuedAt, Row(id).QueuedAtUtc);

            // asking for the other state queues it anew
            Assert.Equal(HttpStatusCode.OK, Post(id, sr, TS).StatusCode);
            // A different requested state queues the dictation again with a new time.
            Assert.NotEqual(queuedAt, Row(id).QueuedAtUtc);
        }

        [Fact]
        public void RefusedDictationsAreNeitherQueuedNorChangedExceptForTheRejectReason()
        {
            string audio = Make("refused");
            // Kept so the test can show that the first refusals leave the XML untouched.
            string original = File.ReadAllText(audio + ".xml");
            Guid id = Guid.NewGuid();

            Result(Post(id, audio, SR, "eng-USA", user: null), HttpStatusCode.Unauthorized, SpeechServiceDictationErrorCode.UserUnauthorized);
            Result(Post(id, audio, SR, "english"), HttpStatusCode.BadRequest, SpeechServiceDictationErrorCode.InvalidNewDictation);
            // The mobile client's hash is checked against the file, and a prefixed hash no longer
            // matches.
            Result(Post(id, audio, SR, "eng-USA", hash: "AAAA" + Hash(audio), client: SpeechServiceClientType.SpeechMobileApp), HttpStatusCode.BadRequest, SpeechServiceDictationErrorCode.DictationXmlHashMismatch);
            // None of the refusals so far created the group's workflow folder.
            Assert.False(Directory.Exists(Path.Combine(folder, "seeroot", "Transcription")));
            Result(Post(id, Make("encrypted", true), SR, "eng-USA"), HttpStatusCode.BadRequest, SpeechServiceDictationErrorCode.DictationIsEncrypted);
            // The encrypted refusal comes after the point where that folder is created.
            Assert.True(Directory.Exists(Path.Combine(folder, "seeroot", "Transcription")));
            Assert.Equal(original, File.ReadAllText(audio + ".xml"));

            // the group's settings are asked first, then the global ones
            Result(Post(id, audio, SR, "fra-FRA"), HttpStatusCode.BadRequest, SpeechServiceDictationErrorCode.DictationSELiveSettingError);
            Assert.Equal(1004, new DictationInformation(audio + ".xml").SELiveLastDictationErrorCode);
            // deu-DEU is allowed by the group but refused globally. The XML records error code
            // 1007 with the same text as the response, and the state stays 0.
            SpeechServiceDictationResult result = Result(Post(id, audio, SR, "deu-DEU"), HttpStatusCode.BadRequest, SpeechServiceDictationErrorCode.DictationSELiveSettingError);
            var xml = new DictationInformation(audio + ".xml");
            Assert.Equal(1007, xml.SELiveLastDictationErrorCode);
            Assert.Equal(result.ResultText, xml.SELiveLastDictationErrorText);
            Assert.Equal(0, (int)xml.State);
            // Two speakers are refused because the group has multi-speaker transcription off.
            Result(Post(id, audio, TS, speakers: 2), HttpStatusCode.BadRequest, SpeechServiceDictationErrorCode.DictationSELiveSettingError);
            Assert.Equal(1003, new DictationInformation(audio + ".xml").SELiveLastDictationErrorCode);
            // No refusal left a row behind.
            Assert.Null(Row(id));
        }

        [Fact]
        public void OnlyAKnownDictationStillInTheQueueIsDequeued()
        {
            // An unknown id answers 404, while an id that is not a GUID answers 400 with its own
            // sub code.
            Assert.Equal(HttpStatusCode.NotFound, Delete(Guid.NewGuid()).StatusCode);
            Result(Stack.Send(HttpMethod.Delete, "dictations/not-a-guid", user: Stack.Author, password: Stack.AuthorPassword), HttpStatusCode.BadRequest, SpeechServiceDictationErrorCode.InvalidDictationID);

            Guid id = Guid.NewGuid();
            string audio = Make("uploaded");
            Assert.Equal(HttpStatusCode.OK, Post(id, audio, SR, "eng-USA").StatusCode);
            using (Entities context = db.Open())
            {
                // Marks the row as uploaded directly in the database, which the delete must then
                // refuse.
                context.DICTATIONs.Single(d => d.LiveDictationID == id).LocalQueueState = (int)SpeechServiceQueueState.Uploaded;
                context.SaveChanges();
            }
            Result(Delete(id), HttpStatusCode.BadRequest, SpeechServiceDictationErrorCode.DictationAlreadyProcessed);
            Assert.NotNull(Row(id));
            // The refused delete left both the row and the XML state in place.
            Assert.Equal(SR, (int)new DictationInformation(audio + ".xml").State);
        }
    }
}
