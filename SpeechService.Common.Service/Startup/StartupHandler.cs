using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using SpeechService.Common.Service.DataAccess;
using SpeechService.Common.Service.DataAccess.Repositories;
using SpeechService.Common.Service.Model;
using Zentevik.GALNENIA.SpeechExec;

namespace SpeechService.Common.Service.Startup
{
    /// <summary>
    /// Checks in the background, until it passes, that the database is configured and answers, then
    /// runs the startup callback once.
    /// </summary>
    public static class StartupHandler
    {
        private const int CheckIntervalSeconds = 5;

        private static volatile bool _isStartupConfigurationCheckPassed;

        /// <summary>
        /// True once the database configuration check has passed.
        /// </summary>
        public static bool IsStartupConfiguraionCheckPassed => _isStartupConfigurationCheckPassed;

        /// <summary>
        /// Starts the checker; onCheckPassed runs on the checker's thread once the check passes.
        /// </summary>
        public static void StartConfigurationChecker(Action onCheckPassed)
        {
            StartConfigurationChecker(onCheckPassed, CancellationToken.None);
        }

        /// <summary>
        /// Starts the checker, which gives up when the token is cancelled.
        /// </summary>
        public static void StartConfigurationChecker(Action onCheckPassed, CancellationToken cancellationToken)
        {
            Trace.LogEnter(nameof(StartupHandler), nameof(StartConfigurationChecker));

            Task.Factory.StartNew(() =>
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    if (IsDatabaseConfigurationValid())
                    {
                        _isStartupConfigurationCheckPassed = true;
                        Trace.Log("Startup configuration check passed.");
                        try
                        {
                            onCheckPassed?.Invoke();
                        }
                        catch (Exception ex)
                        {
                            Trace.LogError(ex);
                        }

                        return;
                    }

                    cancellationToken.WaitHandle.WaitOne(TimeSpan.FromSeconds(CheckIntervalSeconds));
                }
            }, cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        /// <summary>
        /// True when the database config file exists and the database answers with its version.
        /// </summary>
        private static bool IsDatabaseConfigurationValid()
        {
            Trace.LogEnter(nameof(StartupHandler), nameof(IsDatabaseConfigurationValid));

            if (!File.Exists(DbConfigFileManager.I.DbConfigFilePath))
            {
                Trace.LogDebug("Startup configuration check: no database config file at {0}", DbConfigFileManager.I.DbConfigFilePath);
                return false;
            }

            try
            {
                using (var dbContext = new ModelHelper().GetDBContext(DbContextCallOrigin.Service))
                {
                    return new VersionRepository(dbContext).GetDbVersion() != null;
                }
            }
            catch (Exception ex)
            {
                Trace.LogDebug("Startup configuration check: database not usable: {0}", ex.Message);
                return false;
            }
        }
    }
}
