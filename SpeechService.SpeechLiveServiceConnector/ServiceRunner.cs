/*
 * Runs the connector's background work. Start initializes background purging and passes
 * ServiceStartup and the stop token to StartupHandler.StartConfigurationChecker. ServiceStartup
 * records the service account name, then starts one task that refreshes the account cache and
 * three tasks for the upload queue, download queue and dictation state refresh. Each task loops
 * without end: read its delay setting, run one pass, log any exception, then sleep for that delay.
 * Stop deinitializes background purging and cancels the shared token source.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SpeechService.Common.Service;
using SpeechService.Common.Service.Startup;
using SpeechService.SpeechLiveServiceConnector.QueueProcessing;

using SpeechService.SpeechLiveServiceConnector.Helpers;
using SpeechService.SpeechLiveServiceConnector.LiveAccountManagement;
using SpeechService.Common.Service.Model;
using Enterprise.ServiceCommon.Helper;
using SpeechService.Common.Service.Model.Data;
using System.Diagnostics;
using System.Security.Principal;
using SpeechService.Common.Service.DataAccess.Repositories;

namespace SpeechService.SpeechLiveServiceConnector
{
    public class ServiceRunner
    {
        /// <summary>
        /// One token source is shared by the configuration checker and every worker task created
        /// here; Stop cancels it.
        /// </summary>
        private CancellationTokenSource _serviceStopTokenSource;

        public ServiceRunner()
        {
            Zentevik.GALNENIA.SpeechExec.Trace.LogEnter(nameof(ServiceRunner), nameof(ServiceRunner));
            _serviceStopTokenSource = new CancellationTokenSource();
        }

        private void ServiceStartup()
        {
            Zentevik.GALNENIA.SpeechExec.Trace.LogEnter(nameof(ServiceRunner), nameof(ServiceStartup));

            // Stores the account the service runs as; a failure is logged and startup continues.
            UpdateServiceUserName();

            // The cache updater starts before the queue workers, but its first pass runs on its
            // own task, so AccountManager.IsCacheAvailable may still be false when they begin.
            StartLiveAccountCacheUpdater();

            //start threaded queue processors
            StartQueueProcessors();
        }

        private void UpdateServiceUserName()
        {
            Zentevik.GALNENIA.SpeechExec.Trace.LogEnter(nameof(ServiceRunner), nameof(UpdateServiceUserName));
            try
            {
                using (Entities context = new ModelHelper().GetDBContext(DbContextCallOrigin.Service))
                {
                    SettingRepository settingRepository = new SettingRepository(context);
                    settingRepository.SetSettingValue("SpeechLiveServiceConnector.UserName", WindowsIdentity.GetCurrent().Name);
                    settingRepository.SaveChanges();
                }
            }
            catch
            {
                Zentevik.GALNENIA.SpeechExec.Trace.LogError("ServiceStartup.UpdateServiceUserName resulted an error. Possible reasons: DB connection not specified or DB is not accessible.");
            }
        }

        /// <summary>
        /// Start doesn't start the workers itself; they start when the configuration checker
        /// invokes ServiceStartup.
        /// </summary>
        public void Start()
        {
            Zentevik.GALNENIA.SpeechExec.Trace.LogEnter(nameof(ServiceRunner), nameof(Start));

            //initialize background purge mechanism
            Zentevik.GALNENIA.SpeechExec.Common.Utility.BackgroundPurgeHelper.Initialize();           

            // start check of Database configuration and custom configuration ("fire and forget" task)
            StartupHandler.StartConfigurationChecker(ServiceStartup, _serviceStopTokenSource.Token);
        }

        public void Stop()
        {
            Zentevik.GALNENIA.SpeechExec.Trace.LogEnter(nameof(ServiceRunner), nameof(Stop));

            Zentevik.GALNENIA.SpeechExec.Common.Utility.BackgroundPurgeHelper.Deinitialize();

            _serviceStopTokenSource.Cancel();
        }

        #region QueueProcessing

        private void StartLiveAccountCacheUpdater()
        {
            Zentevik.GALNENIA.SpeechExec.Trace.LogEnter(nameof(ServiceRunner), nameof(StartLiveAccountCacheUpdater));
            // Created unstarted with the stop token and LongRunning, which hints the scheduler to
            // give this blocking loop its own thread; Start is called explicitly below.
            Task accountCacheWorkerTask = new Task(() =>
            {
                while (true)
                {
                    // The delay is re-read each pass, so a changed setting applies from the next
                    // sleep; a read that throws yields 30. E.g. a setting of 120 sleeps 120,000
                    // ms.
                    int delaySeconds = ConfigurationHelper.GetSettingIntValue("LiveAccountCacheUpdater.ProcessDelaySeconds",30);

                    // Exceptions are logged so one failed pass doesn't end the loop; the sleep
                    // still follows.
                    try
                    {
                        AccountManager.I.UpdateAllAccounts();
                    }
                    catch(Exception ex)
                    {
                        Zentevik.GALNENIA.SpeechExec.Trace.LogError(ex);
                    }

                    Thread.Sleep(delaySeconds * 1000); // wait at the end, because only active accounts are held in cache and this is only at start-up time... 
                }
            }, _serviceStopTokenSource.Token, TaskCreationOptions.LongRunning);

            accountCacheWorkerTask.Start();
        }

        private void StartQueueProcessors()
        {
            Zentevik.GALNENIA.SpeechExec.Trace.LogEnter(nameof(ServiceRunner), nameof(StartQueueProcessors));

            // USP queue worker
            Task uploadQueueWorkerTask = new Task(() =>
            {
                // The processor is created once per worker and reused by every pass, so any state
                // it holds carries over between passes.
                UploadQueueProcessor uploadQueueProcessor = new UploadQueueProcessor();
                while (true)
                {
                    // Defaults to 30 seconds when the read throws; the state refresh worker below
                    // defaults to 10.
                    int processDelaySeconds = ConfigurationHelper.GetSettingIntValue("UploadQueueProcessor.ProcessDelaySeconds", 30);

                    try
                    {
                        uploadQueueProcessor.MainWorkerLoop();
                    }
                    catch (Exception e)
                    {
                        Zentevik.GALNENIA.SpeechExec.Trace.LogError(e);
                    }

                    Thread.Sleep(processDelaySeconds * 1000);
                }
            }, _serviceStopTokenSource.Token, TaskCreationOptions.LongRunning);
            uploadQueueWorkerTask.Start();

            // DSP queue worker
            Task downloadQueueWorkerTask = new Task(() =>
            {
                DownloadQueueProcessor downloadQueueProcessor = new DownloadQueueProcessor();
                while (true)
                {
                    int processDelaySeconds = ConfigurationHelper.GetSettingIntValue("DownloadQueueProcessor.ProcessDelaySeconds", 30);

                    try
                    {
                        downloadQueueProcessor.MainWorkerLoop();
                    }
                    catch (Exception e)
                    {
                        Zentevik.GALNENIA.SpeechExec.Trace.LogError(e);
                    }

                    Thread.Sleep(processDelaySeconds * 1000);
                }
            }, _serviceStopTokenSource.Token, TaskCreationOptions.LongRunning);
            downloadQueueWorkerTask.Start();

            // Dictation state refresh worker
            Task dictationStateRefreshWorkerTask = new Task(() =>
            {
                // Same loop shape as the queue workers, but calling PerformAction once per pass.
                LiveDictationStateRefreshProcessor liveDictationProcessor = new LiveDictationStateRefreshProcessor();
                while (true)
                {
                    int processDelaySeconds = ConfigurationHelper.GetSettingIntValue("StateRefreshProcessor.ProcessDelaySeconds", 10);
                    try
                    {
                        liveDictationProcessor.PerformAction();
                    }
                    catch (Exception e)
                    {
                        Zentevik.GALNENIA.SpeechExec.Trace.LogError(e);
                    }
                    Thread.Sleep(processDelaySeconds * 1000);
                }
            }, _serviceStopTokenSource.Token, TaskCreationOptions.LongRunning);
            dictationStateRefreshWorkerTask.Start();
        }

        #endregion
    }

}
