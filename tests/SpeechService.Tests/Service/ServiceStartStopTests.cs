/*
 * Starts the console service while its configured database file does not exist yet and checks that
 * it stays up. It then builds a complete database under another name and renames it to the
 * configured one. Next it waits until the upload, download and state refresh workers have each
 * acted on their own row, and checks the account name the service recorded. It then stops the
 * service and expects a clean exit. The saved connection string is always written back afterwards.
 */
using System;
using System.IO;
using System.Security.Principal;
using System.Threading;
using SpeechService.Common.Service.Common;
using SpeechService.Common.Service.DataAccess;
using SpeechService.Common.Service.Model;
using SpeechService.Common.Service.Model.Data;
using SpeechService.Common.Settings;
using SpeechService.Tests.Configuration;
using Xunit;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;

namespace SpeechService.Tests.Service
{
    /// <summary>
    /// Tests in one xUnit collection share the ConfiguredStack fixture and never run in parallel
    /// with each other, which matters because this test rewrites the shared connection string.
    /// </summary>
    [Collection(ConfiguredStackCollection.Name)]
    public class ServiceStartStopTests
    {
        public ServiceStartStopTests(ConfiguredStack stack)
        {
        }

        /// <summary>
        /// The configuration checker waits for the database; once it answers, the account cache
        /// updater and the upload, download and state refresh workers run; ENTER stops the exe.
        /// </summary>
        [Fact]
        public void ConsoleServiceWaitsForTheDatabaseThenRunsItsWorkersAndStopsOnEnter()
        {
            // The current encrypted connection string is kept so that the finally block can put it
            // back for the other tests in the collection.
            string saved = DbConfigFileManager.I.ReadEncryptedConnectionString();
            // A new GUID in the file name means no database exists at this path when the service
            // starts.
            string name = "svc-" + Guid.NewGuid().ToString("N") + ".db";
            var settings = new DatabaseConnectionSettings { ServerName = Stack.Work, DatabaseName = name };
            DbConfigFileManager.I.WriteEncryptedConnectionString(Encryption.I.EncryptString(settings.ToConnectionString()));
            Guid queued = Guid.NewGuid(), ready = Guid.NewGuid(), goneAtSpeechLive = Guid.NewGuid();
            try
            {
                using (var service = new ServiceProcess())
                {
                    // The service has had six seconds with no database, and it must still be
                    // running rather than have given up.
                    Thread.Sleep(6000);
                    Assert.False(service.HasExited);

                    // The database appears, complete, only now.
                    DatabaseConnectionSettings draft = Stack.NewDatabase();
                    // The rows are written into the draft database, which the service is not
                    // configured to use.
                    using (Entities context = new ModelHelper().GetDBContext(draft.ToConnectionString()))
                    {
                        ServiceProcess.SetSettings(context, "SpeechLive.BrokerUrl", Stack.BrokerUrl);
                        // Account 1001 is the one that the ready and uploaded rows reference, and
                        // the state refresh looks it up.
                        context.LIVEACCOUNTs.Add(new LIVEACCOUNT { LiveAccountID = 1001, CreatedOnDateTimeUtc = DateTime.UtcNow,
                            LiveAccountUserEmailEnc = Encryption.I.EncryptString("author@acme.example"), LiveAccountUserPwdEnc = Encryption.I.EncryptString("Secret1!") });
                        string audio = ServiceProcess.WriteDictation(Path.Combine(Stack.Work, "s1"), goneAtSpeechLive.ToString());
                        context.DICTATIONs.Add(NewRow(queued, SpeechServiceQueueState.Queued, audio, null));
                        context.DICTATIONs.Add(NewRow(ready, SpeechServiceQueueState.ReadyForReceiving, audio, 1001));
                        context.DICTATIONs.Add(NewRow(goneAtSpeechLive, SpeechServiceQueueState.Uploaded, audio, 1001));
                        context.SaveChanges();
                    }
                    // The context is disposed by now, and the rename is what makes the complete
                    // database appear at the configured path.
                    File.Move(Path.Combine(Stack.Work, draft.DatabaseName), Path.Combine(Stack.Work, name));

                    // Upload and download workers take their jobs (no SEE root is set, so they go no further);
                    // the state refresh finds the account in the cache and dequeues the one SpeechLive does not know.
                    Stack.WaitUntil(() => ServiceProcess.Row(queued).UploadLastAttemptUtc != null, 30, "the upload worker to take its job");
                    Stack.WaitUntil(() => ServiceProcess.Row(ready).ReceiveLastAttemptUtc != null, 30, "the download worker to take its job");
                    // Row returns null once the dictation has been deleted from the queue.
                    Stack.WaitUntil(() => ServiceProcess.Row(goneAtSpeechLive) == null, 30, "the state refresh to dequeue the dictation");
                    // The test launched the service itself, so the account the service records is
                    // the identity of the test runner.
                    Assert.Equal(WindowsIdentity.GetCurrent().Name, ConfigSupport.GetConfig().ServiceInformation.LastConnectedBackgroundServiceAccount);

                    // Stop is expected to return 0, and the output must show that the service
                    // reported stopping.
                    Assert.Equal(0, service.Stop());
                    Assert.Contains(" stopped", service.Output);
                }
            }
            finally
            {
                // This runs even when an assertion fails, so a failed run does not leave the
                // service configuration pointing at the temporary file.
                DbConfigFileManager.I.WriteEncryptedConnectionString(saved);
            }
        }

        /// <summary>
        /// Builds a queue row with its own LivePseudoHierarchy and the queue time in both local
        /// time and UTC. The account is null for a row that only waits for upload.
        /// </summary>
        static DICTATION NewRow(Guid id, SpeechServiceQueueState state, string audio, int? account)
        {
            return new DICTATION { LiveDictationID = id, LivePseudoHierarchy = Guid.NewGuid(), LocalFullFileSpec = audio, LocalQueueState = (int)state,
                LiveAccountID = account, QueuedAtLocalTime = DateTime.Now, QueuedAtUtc = DateTime.UtcNow };
        }
    }
}
