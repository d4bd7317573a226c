/*
 * Takes the oldest queued dictation whose upload has not started or has timed out, stamps its
 * attempt time and hands it to a worker task that owns and finally disposes the context. The task
 * reads the SEE root setting, loads the dictation and its xml information, picks a SpeechLive
 * account and lets the account's settings reject the dictation. Otherwise the dictation and its
 * xml are copied to a per-dictation working folder, uploaded in chunks from there and marked
 * Uploaded. A failure counts one attempt and leaves the dictation Queued, so it is taken again
 * once the timeout passes, and the third failure mails the admins.
 */
using Enterprise.ServiceCommon.Data;
using Zentevik.GALNENIA.SpeechExec;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;
using Zentevik.GALNENIA.SpeechExec.Core;
using Zentevik.GALNENIA.SpeechExec.DictController;
using SpeechService.Common.Service.Common;
using SpeechService.Common.Service.Controllers;
using SpeechService.Common.Service.DataAccess;
using SpeechService.Common.Service.DataAccess.Repositories;
using SpeechService.Common.Service.Emailing;
using SpeechService.Common.Service.Exceptions.DictationExceptions;
using SpeechService.Common.Service.Helpers;
using SpeechService.Common.Service.LiveAccountManagement;
using SpeechService.Common.Service.Model;
using SpeechService.Common.Service.Model.Data;
using SpeechService.Common.Service.WebDriveServer;
using SpeechService.SpeechLiveServiceConnector.Controllers;
using SpeechService.SpeechLiveServiceConnector.Helpers;
using SpeechService.SpeechLiveServiceConnector.LiveAccountManagement;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace SpeechService.SpeechLiveServiceConnector.QueueProcessing
{
    /// <summary>
    /// Uploads queued dictations, each with its xml, to the finished folder of a suitable SpeechLive
    /// account and marks them Uploaded.
    /// </summary>
    public class UploadQueueProcessor : WorkerProcessor
    {
        /// <summary>
        /// The admin email is sent once, on the third failed try.
        /// </summary>
        private const int NumberOfUploadAttemptsToSendEmail = 3;

        /// <summary>
        /// The queued dictation queued first whose upload was not yet started or last started before
        /// the timeout; its attempt time is saved at once, so the next call does not take it again.
        /// </summary>
        protected override IWorkerObject GetFirstNotYetStartedOrTimedOutJob(Entities context)
        {
            int lastUpdateTimeoutMinutes = ConfigurationHelper.GetSettingIntValue("UploadQueueProcessor.LastUpdateTimeoutMinutes", 5);
            // With the default of 5 minutes and a current time of 12:00 UTC, only jobs never
            // attempted or last attempted before 11:55 qualify.
            DateTime timedOutBeforeUtc = DateTime.UtcNow.AddMinutes(-lastUpdateTimeoutMinutes);
            // Cast to int once outside the query, because the column stores the state as a number.
            int queued = (int)SpeechServiceQueueState.Queued;

            var job = context.DICTATIONs
                .Where(d => d.LocalQueueState == queued && (d.UploadLastAttemptUtc == null || d.UploadLastAttemptUtc < timedOutBeforeUtc))
                .OrderBy(d => d.QueuedAtUtc)
                .FirstOrDefault();
            if (job != null)
            {
                // Stamping and saving before returning is what keeps a parallel call from picking
                // the same job while this one runs.
                job.UploadLastAttemptLocalTime = DateTime.Now;
                job.UploadLastAttemptUtc = DateTime.UtcNow;
                context.SaveChanges();
            }
            return job;
        }

        protected override Task PerformAction(Entities context, IWorkerObject workerObject)
        {
            Trace.LogEnter(nameof(UploadQueueProcessor), "PerformAction");

            DICTATION job = (DICTATION)workerObject;

            // Returned unstarted; the caller attaches its continuation before starting it.
            return new Task(() =>
            {
                try
                {
                    ProcessJob(context, job);
                }
                finally
                {
                    // The context passed in is owned by this task from here on; the caller must
                    // not use it after starting the task.
                    context.Dispose();
                }
            });
        }

        private void ProcessJob(Entities context, DICTATION job)
        {
            Trace.LogEnter(nameof(UploadQueueProcessor), "ProcessJob");

            var dictRepository      = new DictationRepository(context);
            var settingRepository   = new SettingRepository(context);
            string seeRootPath      = settingRepository.GetSettingValue("Service.SEERootFullFolderSpec");

            if (string.IsNullOrEmpty(seeRootPath))
            {
                // Returns without counting an attempt and without changing the state, so the
                // dictation stays Queued and is picked again after the timeout.
                Trace.LogError("!!! SEERoot path is empty or non existent in SQL database when processing dictation " + job?.LocalFullFileSpec + ". Upload queue processing is terminated.");
                return;
            }

            var dictation = dictRepository.GetAndLockDictation(job.LiveDictationID);

            // A dictation that no longer exists in the database ends the job with a
            // DictationNotQueuedException.
            if (dictation == null)
                throw new DictationNotQueuedException();

            var speechLiveSettings = settingRepository.GetSpeechLiveSettings();
            DictationInformation dictInfo;
            LiveAccountCacheItem accountCacheItem;

            try
            {
                // The property file sits next to the audio file under the same name with ".xml"
                // appended, for example "a.dss" and "a.dss.xml".
                dictInfo = new DictationInformation(dictation.LocalFullFileSpec + ".xml");
                accountCacheItem = AccountManager.I.FindSuitableAccountForDictation(dictInfo);
            }
            catch (Exception exception)
            {
                Trace.LogError("No dictation information or no suitable account for dictation " + job?.LocalFullFileSpec + " in UploadQueueProcessor.");
                Trace.LogError(exception);
                // The dictation stays Queued with a fresh attempt time, so it is retried after the
                // timeout.
                RaiseUploadAttemptsAndSendEmailToAdminIfNeeded(dictRepository, dictation, exception);
                return;
            }

            // A dictation the account cannot take goes back to its owner with the reason.
            SpeechLiveServiceRejectItem rejectItem = GetAccountRejectItem(accountCacheItem, dictInfo);
            if (rejectItem != null)
            {
                // The reject's error code and text are passed on with the dequeued dictation, and
                // no upload attempt is counted.
                DictationHelper.DequeueDictation(dictInfo, dictRepository, dictation, rejectItem.ErrorCode, rejectItem.ErrorText);
                return;
            }

            // A folder of its own, so the purge of this folder cannot hit a later download's one.
            string dictWorkingDir = Path.Combine(new DictationFileNameHelper().GetSpeechServiceTempRootPath(), "Upload", dictation.LiveDictationID.ToString());

            try
            {
                // A folder left from an earlier attempt on the same LiveDictationID is reused
                // rather than recreated.
                if (!DirectoryHelper.directoryExists(dictWorkingDir))
                {
                    DirectoryHelper.createDirectory(dictWorkingDir);
                }

                // The dictation and its xml are uploaded from a copy, so their owners are not locked out meanwhile.
                new DictationController(seeRootPath).Copy(dictation.LocalFullFileSpec, dictWorkingDir);

                // Uploads from the working copy just made, not from the file in the SEE root.
                UploadDictation(dictation, accountCacheItem, dictWorkingDir, speechLiveSettings);
            }
            catch (Exception exception)
            {
                Trace.LogError("An error occured when uploading the dictation " + job?.LocalFullFileSpec + " in UploadQueueProcessor.");
                Trace.LogError(exception);
                RaiseUploadAttemptsAndSendEmailToAdminIfNeeded(dictRepository, dictation, exception);
                return;
            }
            finally
            {
                // Runs on success, after a failure and after the return in the catch, so every
                // working folder is queued for purging.
                BackgroundPurgeHelper.AddToQueue(dictWorkingDir);
            }

            // Runs only after both files and the dictation call have succeeded; any exception
            // above returns before this point.
            DictationDBHelper.UpdateDictationInDB(dictation, (dict) =>
            {
                dict.LiveAccountID = accountCacheItem.AccountID;
                dict.UploadLastAttemptLocalTime = DateTime.Now;
                dict.UploadLastAttemptUtc = DateTime.UtcNow;
                // Moving to Uploaded takes the dictation out of the query that picks queued jobs.
                dict.LocalQueueState = (int)SpeechServiceQueueState.Uploaded;
            });
            dictRepository.SaveChanges();
        }

        /// <summary>
        /// The account's transcription and speech recognition settings checked as the service settings
        /// are; null when the account can take the dictation.
        /// </summary>
        private SpeechLiveServiceRejectItem GetAccountRejectItem(LiveAccountCacheItem accountCacheItem, DictationInformation dictInfo)
        {
            // Speech service is forced on, so only the transcription and recognition parts of the
            // check can reject; an account with no language list gets an empty list instead of
            // null.
            var accountSettings = new SpeechServiceSettings
            {
                IsSpeechServiceEnabled = true,
                IsTSEnabled = accountCacheItem.TSEnabled,
                IsMultiSpeakerTSEnabled = accountCacheItem.TSMultiSpeakerEnabled,
                IsSREnabled = accountCacheItem.NDEVEnabled,
                AllowedSRLanguageCodes = (accountCacheItem.SupportedNDEVLanguages ?? new string[0]).ToList()
            };

            // A dictation whose xml gives no number of speakers is checked as Unknown_One (1), so
            // it does not need multi-speaker transcription.
            return new AccountSettingValidator().IsValid(accountSettings, false, dictInfo.State,
                (NumberOfSpeakers)dictInfo.NumberOfSpeakers.GetValueOrDefault((int)NumberOfSpeakers.Unknown_One),
                dictInfo.SELiveLanguageCode6Char).ToSpeechLiveServiceRejectItem();
        }

        /// <summary>
        /// Uploads the dictation and its xml in encrypted chunks, then adds them as one dictation to the
        /// account's finished folder.
        /// </summary>
        private void UploadDictation(DICTATION dictation, LiveAccountCacheItem accountCacheItem, string workingDictDir, SpeechLiveDBSettings speechLiveSettings)
        {
            Trace.LogEnter(nameof(UploadQueueProcessor), "UploadDictation");

            // One controller serves both file uploads and the final dictation call, all against
            // the account's regional service.
            AzureRegionalServiceController azureRegionalServiceController =
                AzureRegionalServiceController.CreateInstance(accountCacheItem, speechLiveSettings);

            // The local path of the copied audio file in the working folder, for example
            // "C:\x\a.dss" becomes "<working folder>\a.dss".
            string dictFilePath = Path.Combine(workingDictDir, Path.GetFileName(dictation.LocalFullFileSpec));

            var dictFileInfo = new WebDriveFileInfoWithHash
            {
                Name = Path.GetFileName(dictFilePath),
                Hierarchy = dictation.LivePseudoHierarchy.ToString()
            };
            // The xml's info carries the dictation ID, while the audio file's info goes only in
            // the list of files passed with it.
            var xmlFileInfo = new WebDriveFileInfoWithDictationId
            {
                DictationId = dictation.LiveDictationID,
                Name = dictFileInfo.Name + ".xml",
                Hierarchy = dictation.LivePseudoHierarchy.ToString()
            };

            UploadFile(azureRegionalServiceController, accountCacheItem, dictFilePath, dictFileInfo);
            // The audio file is sent before its xml; each call gets its own hash and transfer ID.
            UploadFile(azureRegionalServiceController, accountCacheItem, dictFilePath + ".xml", xmlFileInfo);

            // Both files were uploaded to the finished folder and are now joined into one
            // dictation there.
            azureRegionalServiceController.SELiveServiceClient.UploadDictation(accountCacheItem.FinishedFolderID, xmlFileInfo, new[] { dictFileInfo });
        }

        private void UploadFile(AzureRegionalServiceController azureRegionalServiceController, LiveAccountCacheItem accountCacheItem,
            string filePath, WebDriveFileInfoWithHash fileInfo)
        {
            // The SHA-256 of the whole file is computed before its chunks are sent and passed
            // along with them.
            fileInfo.Hash = FileHelper.ComputeHash(filePath);
            // A new GUID for each file keeps the chunks of the audio file and of its xml in
            // separate transfers.
            fileInfo.TransferId = Guid.NewGuid().ToString();

            DictationHelper.UploadFileChunks(azureRegionalServiceController, accountCacheItem.FinishedFolderID, fileInfo.TransferId,
                filePath, fileInfo.Hash, accountCacheItem.SessionInfo);
        }

        /// <summary>
        /// Counts one failed upload attempt and notifies admins when the count hits the threshold.
        /// </summary>
        private void RaiseUploadAttemptsAndSendEmailToAdminIfNeeded(DictationRepository dictationRepository, DICTATION dictation, Exception uploadEx)
        {
            DictationDBHelper.UpdateDictationInDB(dictation, (dict) =>
            {
                // The attempt time is saved again with the counter, so the dictation waits a full
                // timeout before its next try.
                dict.UploadAttemptCounter++;
                dict.UploadLastAttemptLocalTime = DateTime.Now;
                dict.UploadLastAttemptUtc = DateTime.UtcNow;
            });
            dictationRepository.SaveChanges();

            if (dictation.UploadAttemptCounter == NumberOfUploadAttemptsToSendEmail)
            {
                EmailErrorItem errorItem = EmailErrorHelper.GetUploadDownloadErrorItem(uploadEx);
                // The file name and error code are inserted as they are, while the error text is a
                // resource name looked up in the recipient's language.
                var placeHolders = new Dictionary<string, EmailPlaceholderItem>
                {
                    {"DictationAudioFileName", new EmailPlaceholderItem(Path.GetFileName(dictation.LocalFullFileSpec), false)},
                    {"UploadErrorCode", new EmailPlaceholderItem(errorItem.ErrorCode.ToString(), false)},
                    {"UploadErrorText", new EmailPlaceholderItem(errorItem.ErrorMessage, true)}
                };

                // Sent on a separate task so a slow mail server does not hold up the job.
                Task.Factory.StartNew(() => SendNotificationEmailSafe("UploadFailedEmailSubject", "UploadFailedEmailBody", placeHolders));
            }
        }

        /// <summary>
        /// Read from configuration each time it is used; two threads when the setting is missing.
        /// </summary>
        protected override int MaxNumberOfThreads => ConfigurationHelper.GetSettingIntValue("UploadQueueProcessor.MaxNumberOfThreads", 2);
    }
}
