/*
 * Drives the service's database configuration through its HTTP endpoints, and DbConnectionTester
 * directly, against SQLite files made by the Stack helpers. All tests share one ConfiguredStack
 * through the xunit collection, so a test that changes the stored connection must put the stack's
 * own database back in a finally block. What the service really stored is read back by decrypting
 * the DbConfigFileManager file, while GetConfig shows what a client sees. Tester results are
 * compared as "Step:result" strings, in the order the tester runs its steps.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using SpeechService.Common.Service.DataAccess;
using SpeechService.Common.Settings;
using SpeechService.Impl.RestControllers.Testing;
using Xunit;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;

namespace SpeechService.Tests.Configuration
{
    /// <summary>
    /// PUT /config/db, POST /config/tests/dbtests and the rules they rest on.
    /// </summary>
    [Collection(ConfiguredStackCollection.Name)]
    public class DatabaseConfigTests
    {
        /// <summary>
        /// The six tester steps in the order they run, all passing. Tests build expected lists by
        /// taking a prefix of this array and appending fail and skipped entries, so this order must
        /// match the tester's.
        /// </summary>
        static readonly string[] AllPass =
        {
            "DBConnectionCheck:success", "DBContextCreation:success", "DBVersionCheck:success",
            "IncompatibleDBVersion:success", "DBDictationTableReadCheck:success", "DBSettingTableInsertUpdateCheck:success"
        };

        readonly ConfiguredStack stack;

        public DatabaseConfigTests(ConfiguredStack stack)
        {
            this.stack = stack;
        }

        /// <summary>
        /// Decrypts the persisted connection string with the same Encryption instance the tests use
        /// and parses it with NotEncrypted, so Password comes back as clear text and can be
        /// compared with "db-pw".
        /// </summary>
        static DatabaseConnectionSettings Stored()
        {
            return DatabaseConnectionSettings.CreateFromConnectionString(Encryption.I.DecryptString(DbConfigFileManager.I.ReadEncryptedConnectionString()), ConnectionStringPasswordType.NotEncrypted);
        }

        [Fact]
        public void PutDbStoresATestedConnectionAndReusesThePasswordForThePlaceholder()
        {
            // The password is sent encrypted, as a client sends it. After the PUT, the stored file
            // must hold it in a form that decrypts to "db-pw", and GET config must show only the
            // placeholder.
            var withPassword = new DatabaseConnectionSettings
            {
                ServerName = stack.Database.ServerName, DatabaseName = stack.Database.DatabaseName,
                AuthenticationType = DatabaseAuthenticationType.ActiveDirectoryPassword, UserName = "sa", Password = Encryption.I.EncryptString("db-pw")
            };
            try
            {
                Assert.Equal(HttpStatusCode.OK, Stack.Send(HttpMethod.Put, "config/db", withPassword).StatusCode);
                Assert.Equal("db-pw", Stored().Password);
                Assert.Equal(ConfigSupport.Placeholder, ConfigSupport.GetConfig().DatabaseConnectionSettings.Password);

                // Sending the placeholder instead of a password must keep the password already
                // stored rather than save the placeholder text.
                withPassword.Password = ConfigSupport.Placeholder;
                Assert.Equal(HttpStatusCode.OK, Stack.Send(HttpMethod.Put, "config/db", withPassword).StatusCode);
                Assert.Equal("db-pw", Stored().Password);

                // A fresh database whose DICTATION table is dropped fails the table read step, so
                // the PUT answers 466 with the step list and the stored database name stays the
                // stack's.
                DatabaseConnectionSettings noDictations = Stack.NewDatabase();
                Stack.Run("sqlite3", Path.Combine(noDictations.ServerName, noDictations.DatabaseName) + " \"DROP TABLE DICTATION\"");
                HttpResponseMessage refused = Stack.Send(HttpMethod.Put, "config/db", noDictations);
                Assert.Equal((HttpStatusCode)466, refused.StatusCode);
                Assert.Contains("DBDictationTableReadCheck:fail", ConfigSupport.Steps(refused));
                Assert.Equal(stack.Database.DatabaseName, Stored().DatabaseName);
            }
            finally
            {
                // Puts the stack's own database back for the following tests in the collection,
                // even when an assert above failed.
                Stack.Send(HttpMethod.Put, "config/db", stack.Database);
            }
        }

        [Fact]
        public void PostDbTestsAnswersValidationAndStepResultsWithoutStoring()
        {
            // A placeholder password with password authentication gives RequiredValueCheck:fail.
            // Even so, the answer is 200, all six connection steps still run and pass, and nothing
            // is stored.
            DatabaseConnectionSettings other = Stack.NewDatabase();
            other.AuthenticationType = DatabaseAuthenticationType.ActiveDirectoryPassword;
            other.Password = ConfigSupport.Placeholder;

            HttpResponseMessage response = Stack.Send(HttpMethod.Post, "config/tests/dbtests", other, testOnly: true);

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal(new[] { "RequiredValueCheck:fail" }.Concat(AllPass), ConfigSupport.Steps(response));
            Assert.Equal(stack.Database.DatabaseName, Stored().DatabaseName);
        }

        [Fact]
        public void TesterReportsTheFirstFailingStepAndSkipsTheRest()
        {
            // Makes a fresh database, changes it with one SQL statement through the sqlite3
            // command line, then runs the tester on its connection string and returns the steps as
            // "Step:result".
            string[] Test(string sql)
            {
                DatabaseConnectionSettings db = Stack.NewDatabase();
                Stack.Run("sqlite3", Path.Combine(db.ServerName, db.DatabaseName) + " \"" + sql + "\"");
                return DbConnectionTester.TestConnection(db.ToConnectionString()).Select(r => r.ValidationStep + ":" + r.ValidationStepResult).ToArray();
            }

            // Trace: with the version set to '5.0', the first three steps pass,
            // IncompatibleDBVersion fails, and every later step is reported as skipped rather than
            // run.
            Assert.Equal(AllPass.Take(3).Concat(new[] { "IncompatibleDBVersion:fail", "DBDictationTableReadCheck:skipped", "DBSettingTableInsertUpdateCheck:skipped" }),
                         Test("UPDATE VERSION SET DbVersion = '5.0'"));
            // With no version row, the third step fails, so the expected list is two passes, one
            // fail and four skipped.
            Assert.Equal(AllPass.Take(2).Concat(new[] { "DBVersionCheck:fail", "IncompatibleDBVersion:skipped", "DBDictationTableReadCheck:skipped", "DBSettingTableInsertUpdateCheck:skipped" }),
                         Test("DELETE FROM VERSION"));
            Assert.Equal(AllPass.Take(4).Concat(new[] { "DBDictationTableReadCheck:fail", "DBSettingTableInsertUpdateCheck:skipped" }),
                         Test("DROP TABLE DICTATION"));
            // Dropping SETTING fails only the last step, so the first five steps still pass.
            Assert.Equal(AllPass.Take(5).Concat(new[] { "DBSettingTableInsertUpdateCheck:fail" }), Test("DROP TABLE SETTING"));
        }

        [Fact]
        public void TesterReportsAMissingDatabaseFileAsFailedConnection()
        {
            // A file name in the work folder that does not exist.
            var missing = new DatabaseConnectionSettings { ServerName = Stack.Work, DatabaseName = "missing.db" };

            var results = DbConnectionTester.TestConnection(missing.ToConnectionString()).Select(r => r.ValidationStep + ":" + r.ValidationStepResult);

            Assert.Equal(new[] { "DBConnectionCheck:fail" }.Concat(AllPass.Skip(1).Select(s => s.Replace("success", "skipped"))), results);
            // The failed connection check must leave no file behind, so the tester must not create
            // an empty database while trying to open it.
            Assert.False(File.Exists(Path.Combine(Stack.Work, "missing.db")));
        }

        [Fact]
        public void ConnectionStringRoundTripKeepsTheFileAndGivesThePasswordInTheAskedForm()
        {
            // With no authentication type or password set, the round trip gives
            // WindowsAuthentication and a null password.
            var windows = new DatabaseConnectionSettings { ServerName = "/var/db", DatabaseName = "speech.db" };
            DatabaseConnectionSettings back = DatabaseConnectionSettings.CreateFromConnectionString(windows.ToConnectionString(), ConnectionStringPasswordType.NotEncrypted);
            Assert.Equal(new object[] { "/var/db", "speech.db", DatabaseAuthenticationType.WindowsAuthentication, null },
                         new object[] { back.ServerName, back.DatabaseName, back.AuthenticationType, back.Password });

            // The password holds ';' and '=', which separate connection string parts, so the
            // asserts below show it survives the round trip whole instead of splitting the string.
            string connectionString = new DatabaseConnectionSettings
            {
                ServerName = "/var/db", DatabaseName = "speech.db", AuthenticationType = DatabaseAuthenticationType.ActiveDirectoryPassword, UserName = "sa", Password = "p;w=d"
            }.ToConnectionString();
            Assert.Contains("System.Data.SQLite.EF6", connectionString);
            DatabaseConnectionSettings clear = DatabaseConnectionSettings.CreateFromConnectionString(connectionString, ConnectionStringPasswordType.CleartextAndDevText);
            Assert.Equal(new object[] { "speech.db", DatabaseAuthenticationType.ActiveDirectoryPassword, "sa", "p;w=d" },
                         new object[] { clear.DatabaseName, clear.AuthenticationType, clear.UserName, clear.Password });
            Assert.Equal("p;w=d", DatabaseConnectionSettings.CreateFromConnectionString(connectionString, ConnectionStringPasswordType.NotEncrypted).Password);
            // Encrypted gives the password encrypted: it differs from the clear text and decrypts
            // back to it.
            string encrypted = DatabaseConnectionSettings.CreateFromConnectionString(connectionString, ConnectionStringPasswordType.Encrypted).Password;
            Assert.NotEqual("p;w=d", encrypted);
            Assert.Equal("p;w=d", Encryption.I.DecryptString(encrypted));
        }
    }
}
