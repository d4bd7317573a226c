/*
 * Exercises the configuration endpoints of the running web app from end to end. Each test sends
 * requests through Stack.Send and then reads the stored configuration back with
 * ConfigSupport.GetConfig to see what was persisted. All tests share one ConfiguredStack through
 * the xUnit collection, so settings written by one test stay visible to the others. Tests that
 * disturb shared state, such as the database config file or a root's Groups folder, restore it
 * before they return. Scratch SEE roots get random names under Stack.Work so repeated runs never
 * reuse a folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json;
using SpeechService.Common.Service.DataAccess;
using SpeechService.Common.Settings;
using Xunit;

namespace SpeechService.Tests.Configuration
{
    /// <summary>
    /// GET /config, PUT /config/emailsettings, /config/administratoremails, PUT /config/seeroot,
    /// PUT /config/speechservice, GET /test and the sign-in, through the started web app.
    /// </summary>
    [Collection(ConfiguredStackCollection.Name)]
    public class SettingsJobsTests
    {
        /// <summary>
        /// The shared fixture; its Database is the store that GetConfig is expected to report as
        /// configured.
        /// </summary>
        readonly ConfiguredStack stack;

        public SettingsJobsTests(ConfiguredStack stack)
        {
            this.stack = stack;
        }

        /// <summary>
        /// Builds a folder with the layout the service checks for in a SEE root:
        /// DictationProperties and Groups subfolders, the SEERoot.id marker and a properties
        /// configuration file. It also adds an empty file named by probe, so a PUT can name that
        /// file as the identification file. The folder is never removed afterwards.
        /// </summary>
        static string MakeSeeRoot(string probe)
        {
            string root = Path.Combine(Stack.Work, "seeroot-" + Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(root, "DictationProperties"));
            Directory.CreateDirectory(Path.Combine(root, "Groups"));
            File.WriteAllText(Path.Combine(root, "SEERoot.id"), "");
            File.WriteAllText(Path.Combine(root, "DictationProperties", "GALNENIA.SpeechExec.DictationPropConfiguration.xml"), "<DictationProperties />");
            File.WriteAllText(Path.Combine(root, probe), "");
            return root;
        }

        [Fact]
        public void GetConfigReportsTheStoredDatabaseOrOnlyTheIdentityWithoutOne()
        {
            // With the database config file in place, both flags must be true and the reported
            // name must be the fixture's database.
            ESSSettings configured = ConfigSupport.GetConfig();
            Assert.True(configured.ServiceInformation.IsDatabaseConfigured && configured.ServiceInformation.CanConnectToDatabase);
            Assert.Equal(stack.Database.DatabaseName, configured.DatabaseConnectionSettings.DatabaseName);
            Assert.False(string.IsNullOrEmpty(configured.ServiceInformation.AppPoolIdentityAccount));

            // Moving the file aside makes the service see no database. The finally block moves it
            // back even if an assert fails, because every other test in the collection depends on
            // it.
            string file = DbConfigFileManager.I.DbConfigFilePath;
            File.Move(file, file + ".aside");
            try
            {
                ESSSettings unconfigured = ConfigSupport.GetConfig();
                Assert.False(unconfigured.ServiceInformation.IsDatabaseConfigured);
                // Without a database, only the identity account is reported and the connection
                // settings come back null.
                Assert.Null(unconfigured.DatabaseConnectionSettings);
                Assert.False(string.IsNullOrEmpty(unconfigured.ServiceInformation.AppPoolIdentityAccount));
            }
            finally
            {
                File.Move(file + ".aside", file);
            }
        }

        [Fact]
        public void PutEmailSettingsStoresBothSwitches()
        {
            // The two switches get opposite values, so a swapped or ignored field would fail one
            // of the checks below.
            var settings = new EmailNotificationSimpleSettings { IsErrorEmailNotificationsEnabled = true, AttachReceievedDocumentToAdminEmail = false };

            Assert.Equal(HttpStatusCode.OK, Stack.Send(HttpMethod.Put, "config/emailsettings", settings).StatusCode);

            EmailNotificationSimpleSettings stored = ConfigSupport.GetConfig().EmailNotificationSettings.SimpleSettings;
            Assert.True(stored.IsErrorEmailNotificationsEnabled);
            Assert.False(stored.AttachReceievedDocumentToAdminEmail);
        }

        [Fact]
        public void AdministratorEmailsAddUpdateAndRemoveRecipients()
        {
            // Re-reads the whole configuration on every call, so each lookup shows what the
            // service stored. SingleOrDefault also fails the test if an address was stored twice.
            AdminEmailRecipient Stored(string address) => ConfigSupport.GetConfig().EmailNotificationSettings.AdminEmailRecipients.SingleOrDefault(r => r.Address == address);
            var first = new AdminEmailRecipient { Address = "first@example.test", PreferredEmailCommunicationLanguage = "de" };
            var second = new AdminEmailRecipient { Address = "second@example.test", PreferredEmailCommunicationLanguage = "no-such-language" };

            Assert.Equal(HttpStatusCode.Created, Stack.Send(HttpMethod.Post, "config/administratoremails", first).StatusCode);
            Assert.Equal(HttpStatusCode.Created, Stack.Send(HttpMethod.Post, "config/administratoremails", second).StatusCode);
            // An unknown language code is stored as "en" rather than being refused.
            Assert.Equal("en", Stored(second.Address).PreferredEmailCommunicationLanguage);
            first.PreferredEmailCommunicationLanguage = "fr";
            // Posting an address that is already stored answers OK instead of Created and updates
            // its language in place.
            Assert.Equal(HttpStatusCode.OK, Stack.Send(HttpMethod.Post, "config/administratoremails", first).StatusCode);
            Assert.Equal("fr", Stored(first.Address).PreferredEmailCommunicationLanguage);

            // The delete matches by address and removes only that recipient.
            Assert.Equal(HttpStatusCode.OK, Stack.Send(HttpMethod.Delete, "config/administratoremails", first).StatusCode);
            Assert.Null(Stored(first.Address));
            Assert.NotNull(Stored(second.Address));
            // A value that is not an email address is refused with status 466.
            Assert.Equal((HttpStatusCode)466, Stack.Send(HttpMethod.Post, "config/administratoremails", new AdminEmailRecipient { Address = "no address" }).StatusCode);
        }

        [Fact]
        public void PutSeeRootStoresAFolderWhoseIdentificationFileIsSeen()
        {
            string root = MakeSeeRoot("probe.id");

            // A successful PUT deletes the identification file it was told to look for. The probe
            // file being gone therefore shows the service really found it in that folder.
            Assert.Equal(HttpStatusCode.OK, Stack.Send(HttpMethod.Put, "config/seeroot", new SEERootSettings { SEERootPath = root, IdentificationFileName = "probe.id" }).StatusCode);
            Assert.False(File.Exists(Path.Combine(root, "probe.id")));
            Assert.Equal(root, ConfigSupport.GetConfig().ServiceSettings.SEERootPath);

            // This folder holds the probe file but none of the root layout, so the PUT must refuse
            // it.
            string notARoot = Path.Combine(Stack.Work, "not-a-root-" + Path.GetRandomFileName());
            Directory.CreateDirectory(notARoot);
            File.WriteAllText(Path.Combine(notARoot, "probe.id"), "");
            Assert.Equal((HttpStatusCode)466, Stack.Send(HttpMethod.Put, "config/seeroot", new SEERootSettings { SEERootPath = notARoot, IdentificationFileName = "probe.id" }).StatusCode);
            // An identification name that climbs out of the root is refused as well, even though
            // the root itself is whole.
            Assert.Equal((HttpStatusCode)466, Stack.Send(HttpMethod.Put, "config/seeroot", new SEERootSettings { SEERootPath = root, IdentificationFileName = "../probe.id" }).StatusCode);
            // Neither refused PUT replaced the path stored by the successful one.
            Assert.Equal(root, ConfigSupport.GetConfig().ServiceSettings.SEERootPath);
        }

        [Fact]
        public void PutSpeechServiceStoresTheServiceSettings()
        {
            // The request carries no SEERootPath.
            var settings = new ServiceSettings
            {
                IsTranscriptionServiceEnabled = true, IsTranscriptionServiceMultiSpeakerEnabled = false, IsSpeechRecognitionServiceEnabled = true,
                NdevAllowedLanguages = new List<NdevLanguage> { new NdevLanguage { LanguageCode = "de-DE", IsAllowed = true } }, DictationRecallGracePeriodMinutes = 45
            };

            Assert.Equal(HttpStatusCode.OK, Stack.Send(HttpMethod.Put, "config/speechservice", settings).StatusCode);

            ServiceSettings stored = ConfigSupport.GetConfig().ServiceSettings;
            // Clearing SEERootPath, which other tests may have set, lets the JSON comparison check
            // that every remaining field matches the request exactly.
            stored.SEERootPath = null;
            Assert.Equal(JsonConvert.SerializeObject(settings), JsonConvert.SerializeObject(stored));
        }

        [Fact]
        public void GetTestPassesOnlyWithTheDatabaseAndAWholeSeeRoot()
        {
            string root = MakeSeeRoot("unused.id");
            // Writes the root straight into storage instead of going through PUT config/seeroot,
            // so no identification file is involved.
            ConfigSupport.SetSetting("Service.SEERootFullFolderSpec", root);

            HttpResponseMessage passed = Stack.Send(HttpMethod.Get, "test");
            Assert.Equal(HttpStatusCode.OK, passed.StatusCode);
            Assert.Contains("\"Result\":\"PASS\"", passed.Body());

            // Removing Groups breaks only the root-structure step. The response becomes 500 and
            // still lists each step, so the SQL step reads PASS.
            Directory.Delete(Path.Combine(root, "Groups"));
            HttpResponseMessage failed = Stack.Send(HttpMethod.Get, "test");
            Assert.Equal(HttpStatusCode.InternalServerError, failed.StatusCode);
            Assert.Contains("{\"StepID\":\"015_SEERootStructureCorrect\",\"StepResult\":\"FAIL\"", failed.Body());
            Assert.Contains("{\"StepID\":\"005_SQLConnectionEstablished\",\"StepResult\":\"PASS\"", failed.Body());
            // Groups is recreated so the root is whole again for anything that reads it later.
            Directory.CreateDirectory(Path.Combine(root, "Groups"));
        }

        [Fact]
        public void OnlyMembersOfTheConfiguredGroupGetIn()
        {
            // Stack.Send's default credentials belong to a member of the configured group.
            Assert.Equal(HttpStatusCode.OK, Stack.Send(HttpMethod.Get, "config").StatusCode);
            foreach (string path in new[] { "config", "test" })
            {
                // The author signs in correctly but is not in the group, so either refusal code is
                // accepted.
                Assert.Contains(Stack.Send(HttpMethod.Get, path, user: Stack.Author, password: Stack.AuthorPassword).StatusCode, new[] { HttpStatusCode.Unauthorized, HttpStatusCode.Forbidden });
                Assert.Equal(HttpStatusCode.Unauthorized, Stack.Send(HttpMethod.Get, path, user: null).StatusCode);
                Assert.Equal(HttpStatusCode.Unauthorized, Stack.Send(HttpMethod.Get, path, password: "wrong").StatusCode);
            }
        }
    }
}
