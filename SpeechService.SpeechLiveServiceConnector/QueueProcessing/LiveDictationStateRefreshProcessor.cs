using Zentevik.GALNENIA.SpeechExec;
using Zentevik.GALNENIA.SpeechExec.Common.Enums;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;
using Zentevik.GALNENIA.SpeechExec.DictController;
using SpeechService.Common.Service.Common;
using SpeechService.Common.Service.Controllers;
using SpeechService.Common.Service.DataAccess;
using SpeechService.Common.Service.DataAccess.Repositories;
using SpeechService.Common.Service.Helpers;
using SpeechService.Common.Service.Model;
using SpeechService.Common.Service.Model.Data;
using SpeechService.Common.Service.Resources;
using SpeechService.Common.Service.WebDriveServer;
using SpeechService.SpeechLiveServiceConnector.Helpers;
using SpeechService.SpeechLiveServiceConnector.LiveAccountManagement;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace SpeechService.SpeechLiveServiceConnector.QueueProcessing
{
    /// <summary>
    /// This class represents the StateRefresh(Pull from SpeechLive) processor:
    /// The pull service pulls the dictation state from SpeechLive for ones get stuck in "Download Queue"
    /// for more than 5 minutes.
    /// If the dictation is finished in SpeechLive and does not have a transcription file(failed), pull service will
    /// move it to Error Queue.
    /// </summary>
    public class LiveDictationStateRefreshProcessor
    {
        public int MaxBatchSizeOfJobs
        {
            get
            {
                // The configured value is clamped to the range 10..50. A missing setting falls
                // back to 10, and a value such as 200 becomes 50.
                return Math.Min(Math.Max(10,
                        ConfigurationHelper.GetSettingIntValue(
                            "StateRefreshProcessor.MaxBatchSize", 10, null)),
                    50);
            }
        }

        private const int NumberOfQueueRetentionDays = 30;

        public void PerformAction()
        {
            Trace.LogEnter(GetType().Name, nameof(PerformAction));

            // One time initialization (should stay here so that we do not have to rely on the sequence of the service startup )
            if (!AccountManager.I.IsCacheAvailable)
            {
                return;
            }

            using (Entities dbContext = new ModelHelper().GetDBContext(DbContextCallOrigin.FetchTranscriptionResultService))
            {
                // Rows attempted in the last 5 minutes are left out, which spaces out repeated
                // status requests for the same dictation.
                DateTime dtUtcNow5MinutesBefore = DateTime.UtcNow.AddMinutes(-5);

                // Get all jobs in which its corresponding dictation on the SpeechLive service was not refreshed for more than 5 minutes.
                // Also make sure the dictation has a valid (and known) SpeechLive account id associated with it.
                var jobsGroupByLiveAccountId =
                    dbContext.DICTATIONs.Where(dict =>
                            dict.LocalQueueState == (int)SpeechServiceQueueState.Uploaded &&
                            dict.LiveAccountID != null &&
                            (dict.ReceiveLastAttemptUtc == null || dict.ReceiveLastAttemptUtc < dtUtcNow5MinutesBefore))
                        .GroupBy(d => d.LiveAccountID);

                foreach (var jobsGroup in jobsGroupByLiveAccountId)
                {
                    // Grouping is by LiveAccountID, and the query filters out nulls, so every job
                    // in the group shares this non-null value.
                    int accountID = jobsGroup.First().LiveAccountID.Value;
                    ProcessJobsForLiveAccount(accountID, jobsGroup, new SettingRepository(dbContext));
                }
            }
        }

        private void ProcessJobsForLiveAccount(int accountID, IEnumerable<DICTATION> jobs,
            SettingRepository settingRepository)
        {
            Trace.LogEnter(GetType().Name, nameof(ProcessJobsForLiveAccount));

            var speechLiveSettings = settingRepository.GetSpeechLiveSettings();

            // Get the metadata del all dictations in one batch request
            var dictMetadatas = GetDictationsInfo(accountID, jobs.Select(j => j.LiveDictationID).ToArray(),
                speechLiveSettings);

            // calculate the optimal number of parallel threads, but within constrains and not exceeding available number of threads
            int maxAdjustedParallelThreads = (int)Math.Ceiling(jobs.Count() / (double)MaxBatchSizeOfJobs);

            // Parallelism is one thread per MaxBatchSizeOfJobs jobs, rounded up. For example, 25
            // jobs with a batch size of 10 gives Ceiling(2.5) = 3 threads, and 5 jobs gives 1.
            Parallel.ForEach(jobs, new ParallelOptions { MaxDegreeOfParallelism = maxAdjustedParallelThreads }, job =>
            {
                using (Entities dbContext = new ModelHelper().GetDBContext(DbContextCallOrigin.FetchTranscriptionResultService))
                {
                    var dictationRepository = new DictationRepository(dbContext);

                    // Need to fetch again from DB and lock record for update
                    DICTATION dictation = dictationRepository.GetAndLockDictation(job.LiveDictationID);
                    if (dictation == null)
                    {
                        return;
                    }

                    string metadataFileSpec = dictation.LocalFullFileSpec + ".xml";
                    DictationInformation dictMetadataFileParser = null;

                    try
                    {
                        // The dictation's metadata file is expected at LocalFullFileSpec plus
                        // ".xml". Any failure here is logged and the job is left for a later run,
                        // so the other jobs still go on.
                        dictMetadataFileParser = new DictationInformation(metadataFileSpec);
                    }
                    catch (Exception e)
                    {
                        Trace.LogError(
                            string.Format("Couldn't create DictationInformation object for dictation {0} in LiveDictationStateRefreshProcessor.",
                                job?.LocalFullFileSpec), e);
                        return;
                    }

                    // autodequeue exceptional cases
                    if ((dictation.ReceiveLastAttemptUtc - dictation.UploadLastAttemptUtc) >=
                        TimeSpan.FromDays(NumberOfQueueRetentionDays))
                    {
                        // The dequeue only applies while the dictation is still in one of the
                        // pull-download states. Otherwise processing falls through to the remote
                        // state checks.
                        if (dictation.LocalQueueState == (int)SpeechServiceQueueState.ReadyForReceiving ||
                            dictation.LocalQueueState == (int)SpeechServiceQueueState.Uploaded)
                        {
                            // auto dequeue the dictation
                            DictationHelper.DequeueDictation(dictMetadataFileParser, dictationRepository,
                                dictation, SpeechLiveServiceRejectReasonCode.SESrvErrorAutoDequeueTooLongInDownloadQueue, 
                                string.Format(NonLocalizedStrings.ErrorAutoDequeueTooLongInDownloadQueue, 
                                NumberOfQueueRetentionDays), enDictationState.Error);

                            return; 
                        }
                    }

                    // SingleOrDefault throws if the service returns the same ID twice. A missing
                    // entry means the dictation is no longer known to SpeechLive, so it is
                    // dequeued as deleted.
                    var dictMetadata = dictMetadatas.SingleOrDefault(di => di.ID == dictation.LiveDictationID);
                    if (dictMetadata == null)
                    {
                        // auto dequeue the dictation
                        DictationHelper.DequeueDictation(dictMetadataFileParser, dictationRepository,
                            dictation, SpeechLiveServiceRejectReasonCode.SESrvErrorAutoDequeueDictationWasDeletedFromSpeechLive,
                            NonLocalizedStrings.ErrorAutoDequeueDictationWasDeletedFromSpeechLive, 
                            enDictationState.Error);

                        return;
                    }

                    // update the transcription job id
                    if (!StringHelper.compare(dictMetadata.TransJobID, job.LiveTSJobID, true))
                    {
                        // some accounts may not be synched yet when LiveTSJobID is null, so make sure local metadata file is updated;
                        // a file that cannot be saved (read-only, say) leaves the job for a later run, so the other jobs still go on
                        try
                        {
                            dictMetadataFileParser.TranscriptionJobId = dictMetadata.TransJobID;
                            dictMetadataFileParser.Save();
                        }
                        catch (Exception e)
                        {
                            Trace.LogError(
                                string.Format("An error occured when setting TranscriptionJobId for dictation {0} in LiveDictationStateRefreshProcessor.",
                                    job?.LocalFullFileSpec), e);
                            return;
                        }

                        DictationDBHelper.UpdateDictationInDB(dictation, dict => dict.LiveTSJobID = dictMetadata.TransJobID);
                    }

                    // According to SpeechLive ICD, dictation is in finished status if state is DictationFinished(5) or Error(2)
                    if ((enDictationState)dictMetadata.State == enDictationState.Error || 
                        ((enDictationState)dictMetadata.State == enDictationState.DictationFinished && !dictMetadata.HasAttachment))
                    {
                        // auto dequeue the dictation
                        var err = (SpeechLiveServiceRejectReasonCode)dictMetadata.LastErrorCode;
                        string errText = dictMetadata.LastErrorText;
                        DictationHelper.DequeueDictation(dictMetadataFileParser, dictationRepository, dictation, err, errText, (enDictationState)dictMetadata.State);

                        return;
                    }
                    
                    // This is the only path that moves the dictation on to ReadyForReceiving
                    // for download. Any other remote state leaves the row in Uploaded, to
                    // be checked again on a later run.
                    if ((enDictationState)dictMetadata.State == enDictationState.DictationFinished && dictMetadata.HasAttachment)
                    {
                        DictationDBHelper.UpdateDictationInDB(dictation, dict => dict.LocalQueueState = (int)SpeechServiceQueueState.ReadyForReceiving);
                        // The state change is persisted here, whereas the transcription job ID
                        // update above has no SaveChanges call of its own in this method.
                        dictationRepository.SaveChanges();
                    }
                } 
            });
        }

        private DictationInfo[] GetDictationsInfo(int accountID, Guid[] dictationIDs,
            SpeechLiveDBSettings speechLiveSettings)
        {
            Trace.LogEnter(GetType().Name, nameof(GetDictationsInfo));

            // The account is read from the cache that PerformAction requires to be available.
            var liveAccount = AccountManager.I.GetAccount(accountID);
            var helper = AzureRegionalServiceController.CreateInstance(liveAccount, speechLiveSettings);
            var refreshResult = helper.SELiveServiceClient.GetDictationsInfo(dictationIDs);
            return refreshResult.DictationInfos;
        }
    }
}
