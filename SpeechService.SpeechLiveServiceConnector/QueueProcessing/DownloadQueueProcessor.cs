/*
 * Processes download jobs: for each queued dictation it fetches the attached document from the
 * SpeechLive service, records it in the dictation's local information file, and then removes the
 * dictation from the service. PerformAction wraps ProcessJob in an unstarted task that owns the
 * database context and disposes it when the job ends. ProcessJob works in a per-dictation working
 * folder. It copies the local dictation in, downloads the attachment there, updates the result and
 * copies it back, deletes the database row, and finally asks the service to delete its copy. Most
 * failures before the row is removed raise the dictation's receive-attempt counter, and the third
 * such failure triggers an admin email.
 */
using Zentevik.GALNENIA.SpeechExec;
using Zentevik.GALNENIA.SpeechExec.Common.Constants;
using Zentevik.GALNENIA.SpeechExec.Common.Enums;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;
using Zentevik.GALNENIA.SpeechExec.Core;
using Zentevik.GALNENIA.SpeechExec.DictController;
using SpeechService.Common.Service.Controllers;
using SpeechService.Common.Service.DataAccess;
using SpeechService.Common.Service.DataAccess.Repositories;
using SpeechService.Common.Service.Emailing;
using SpeechService.Common.Service.Exceptions.DictationExceptions;
using SpeechService.Common.Service.Helpers;
using SpeechService.Common.Service.Model;
using SpeechService.Common.Service.Model.Data;
using SpeechService.Common.Service.WebDriveServer;
using SpeechService.SpeechLiveServiceConnector.Controllers;
using SpeechService.SpeechLiveServiceConnector.Helpers;
using SpeechService.SpeechLiveServiceConnector.LiveAccountManagement;
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using Resources = SpeechService.Common.Service.Resources;

namespace SpeechService.SpeechLiveServiceConnector.QueueProcessing
{
    public class DownloadQueueProcessor : WorkerProcessor
    {
        /// <summary>
        /// Email goes out only when the counter equals this value exactly, so attempts 1, 2 and 4
        /// onwards send none.
        /// </summary>
        private const int NumberOfReceiveAttemptsToSendEmail = 3;

        protected override IWorkerObject GetFirstNotYetStartedOrTimedOutJob(Entities context)
        {
            // With the default of 5 minutes, a call at 12:00 UTC passes a cutoff of 11:55 UTC.
            int lastUpdateTimeoutMinutes = ConfigurationHelper.GetSettingIntValue("DownloadQueueProcessor.LastUpdateTimeoutMinutes", 5);
            // SingleOrDefault returns null when the query yields nothing and throws if it yields
            // more than one job.
            return context.GetFirstNotYetStartedOrTimedOutDownloadJob(DateTime.UtcNow.AddMinutes(-lastUpdateTimeoutMinutes)).SingleOrDefault();
        }

        protected override Task PerformAction(Entities context, IWorkerObject workerObject)
        {
            Trace.LogEnter(nameof(DownloadQueueProcessor), "PerformAction");

            DICTATION job = (DICTATION)workerObject;

            // The task is returned unstarted; the caller attaches its continuation and starts it.
            return new Task(() =>
            {
                try
                {
                    ProcessJob(context, job);
                }
                finally
                {
                    // The context came from the caller's loop and is disposed here whether
                    // ProcessJob returns or throws.
                    context.Dispose();
                }
            });
        }

        /// <summary>
        /// The empty SEE root check returns before any lookup and counts no attempt. A failure to
        /// create the working folder is rethrown without counting one either.
        /// </summary>
        private void ProcessJob(Entities context, DICTATION job)
        {
            Trace.LogEnter(nameof(DownloadQueueProcessor), "ProcessJob");

            string workingDictFilePath = null;
            string attachmentFilePath = "";

            var dictRepository                  = new DictationRepository(context);
            var settingRepository               = new SettingRepository(context);
            string seeRootPath                  = settingRepository.GetSettingValue("Service.SEERootFullFolderSpec");

            if (string.IsNullOrEmpty(seeRootPath))
            {
                Trace.LogError("!!! SEERoot path is empty or non existent in SQL database when processing dictation " + job?.LocalFullFileSpec + ". Download queue processing is terminated.");
                return;
            }

            // A null result throws DictationNotQueuedException, which faults the task; the worker
            // loop's continuation then logs it.
            var dictation = dictRepository.GetAndLockDictation(job.LiveDictationID);

            if (dictation == null) 
                throw new DictationNotQueuedException();

            var speechLiveSettings              = settingRepository.GetSpeechLiveSettings();
            var accountCacheItem                = AccountManager.I.GetAccount(dictation.LiveAccountID.Value);

            // A missing local dictation counts as a failed attempt rather than an exception, so
            // the job ends quietly with the attempt recorded.
            if (!DirectoryHelper.CommonFastFileExists(dictation.LocalFullFileSpec))
            {
                RaiseReceiveAttemptsAndSendEmailToAdminIfNeeded(dictRepository, dictation, accountCacheItem, "AttachFailedReasonLocalDictationDoesNotExist");
                return;
            }

            // The folder is named after the LiveDictationID below the service temp root, so each
            // dictation gets its own folder.
            string dictWorkingDir               = Path.Combine(new DictationFileNameHelper().GetSpeechServiceTempRootPath(), dictation.LiveDictationID.ToString());
            DictationController dictationController;

            try
            {
                if (!DirectoryHelper.directoryExists(dictWorkingDir))
                {
                    //create working dictation directory
                    DirectoryHelper.createDirectory(dictWorkingDir);
                }
            }
            catch (Exception exception)
            {
                Trace.LogError("An error occured when creating the working directory " + dictWorkingDir + " for dictation " + job?.LocalFullFileSpec + " in DownloadQueueProcessor.");
                throw exception;
            }

            // A new controller is built for each job, reloading the dictation property
            // configuration from the SEE root.
            dictationController = new DictationController(seeRootPath);

            try
            {
                //copy dic and xml from the last place it was saved to the directory
                dictationController.Copy(dictation.LocalFullFileSpec, dictWorkingDir);
            }
            catch (Exception exception)
            {
                Trace.LogError("An error occured when copying the dictation " + job?.LocalFullFileSpec + " to the working directory " + dictWorkingDir + " in DownloadQueueProcessor.");
                Trace.LogError(exception);
                // This return comes before the try/finally below, so a working folder whose copy
                // failed is not queued for purge.
                RaiseReceiveAttemptsAndSendEmailToAdminIfNeeded(dictRepository, dictation, accountCacheItem, "AttachFailedReasonCannotCopyDictation");
                return;
            }

            // Everything from here is covered by the finally, which hands the working folder to
            // the background purge whether the job succeeds, returns early or throws.
            try
            {
                //get attachment from SpeechExecLive
                string attachmentFileName = "";
                try
                {
                    attachmentFileName          = DownloadAttachment(dictation, accountCacheItem, dictWorkingDir, speechLiveSettings);
                }
                catch (Exception exception)
                {
                    Trace.LogError("An error occured in DownloadAttachment for dictation " + job?.LocalFullFileSpec + " in DownloadQueueProcessor.");
                    Trace.LogError(exception);
                    // No reason resource ID is passed; supplying the exception switches the admin
                    // email to the download-failed texts with its error code.
                    RaiseReceiveAttemptsAndSendEmailToAdminIfNeeded(dictRepository, dictation, accountCacheItem, speechLiveEx: exception);
                    return;                    
                }
                string dictFilePath             = Path.Combine(dictWorkingDir, Path.GetFileName(dictation.LocalFullFileSpec));
                // The information file sits beside the audio with .xml appended, so note.wav gives
                // note.wav.xml.
                workingDictFilePath             = dictFilePath + ".xml";
                attachmentFilePath              = Path.Combine(dictWorkingDir, attachmentFileName);

                try
                {
                    // Records the downloaded document's name and the Received state in the working
                    // copy's information file. The working dictation is then copied back. The
                    // local original was found at the start, so the copy back normally takes
                    // DictationController.Copy's move-aside branch.
                    var dictation_info              = new DictationInformation(workingDictFilePath);
                    dictation_info.MainDocumentFileName = attachmentFileName;
                    dictation_info.State            = enDictationState.enDS_Received;
                    dictation_info.Save();

                    //save xml locally
                    dictationController.Copy(dictFilePath, Path.GetDirectoryName(dictation.LocalFullFileSpec));
                }
                catch (Exception exception)
                {
                    Trace.LogError("An error occured when saving changes for dictation " + job?.LocalFullFileSpec + " in DownloadQueueProcessor.");
                    Trace.LogError(exception);
                    // The attachment path is passed so the admin email can carry the downloaded
                    // document.
                    RaiseReceiveAttemptsAndSendEmailToAdminIfNeeded(dictRepository, dictation, accountCacheItem, "AttachFailedReasonCannotCopyDictation", null, attachmentFilePath);
                    return;
                }

                //do not remove this line
                DictationDBHelper.RemoveDictationFromDB(dictRepository, dictation);


                try
                {
                    // The local row is already removed by now, so a failure here is only logged
                    // and ProcessJob finishes normally.
                    DeleteDictationFromSELive(dictation, accountCacheItem, workingDictFilePath, attachmentFilePath, speechLiveSettings);
                }
                catch (Exception exception)
                {
                    Trace.LogError("An error occured in DeleteDictationFromSELive for dictation " + job?.LocalFullFileSpec + " in DownloadQueueProcessor.");
                    Trace.LogError(exception);
                }
            }
            finally
            {
                BackgroundPurgeHelper.AddToQueue(dictWorkingDir);
            }

        }

        /// <summary>
        /// Asks the service for the attachment's metadata by LiveDictationID and downloads the file
        /// in chunks with its transfer token into the working folder. It returns the bare file
        /// name, which the caller joins with that folder.
        /// </summary>
        private string DownloadAttachment(DICTATION job, LiveAccountCacheItem accountCacheItem, string workingDictDir, SpeechLiveDBSettings speechLiveSettings)
        {
            Trace.LogEnter(nameof(DownloadQueueProcessor), "DownloadAttachment");

            AzureRegionalServiceController azureRegionalServiceController =
				AzureRegionalServiceController.CreateInstance(accountCacheItem, speechLiveSettings);

            var fileMetadata = azureRegionalServiceController.SELiveServiceClient.GetAttachmentInfo(job.LiveDictationID);

            DictationHelper.DownloadFileChunks(azureRegionalServiceController, fileMetadata.FileName, fileMetadata.FileTransferToken, workingDictDir, accountCacheItem.SessionInfo);

            return fileMetadata.FileName;
        }

        /// <summary>
        /// Sends the service the local name, hierarchy and hash of the information file, audio file
        /// and attachment. For each file the service lists under FilesToDownload, the service's
        /// details replace the local ones. The delete is then requested with the merged set.
        /// </summary>
        private void DeleteDictationFromSELive(DICTATION job, LiveAccountCacheItem accountCacheItem, 
            string dictXmlFilePath,
            string attachmentFilePath, SpeechLiveDBSettings speechLiveSettings)
        {
            Trace.LogEnter(nameof(DownloadQueueProcessor), "DeleteDictationFromSELive");

            AzureRegionalServiceController azureRegionalServiceController =
				AzureRegionalServiceController.CreateInstance(accountCacheItem, speechLiveSettings);

            var xmlFileInfo = new WebDriveFileInfoWithDictationId
            {
                DictationId = job.LiveDictationID,
                Name = Path.GetFileName(dictXmlFilePath),
                Hierarchy = job.LivePseudoHierarchy.ToString(),
                Hash = FileHelper.ComputeHash(dictXmlFilePath)
            };

            // Dropping the extension of the information file gives back the audio path built in
            // ProcessJob, e.g. note.wav.xml to note.wav.
            string dictFilePath = DirectoryHelper.getFullFileNameWithoutExtension(dictXmlFilePath);
            // Slot 0 holds the audio file and slot 1 the attachment; the loop below relies on this
            // order.
            WebDriveFileInfoWithHash[] other =
            {
                new WebDriveFileInfoWithHash
                {
                    Name = Path.GetFileName(dictFilePath),
                    Hierarchy = job.LivePseudoHierarchy.ToString(),
                    Hash = FileHelper.ComputeHash(dictFilePath)
                },
                new WebDriveFileInfoWithHash
                {
                    Name = Path.GetFileName(attachmentFilePath),
                    Hierarchy = job.LivePseudoHierarchy.ToString(),
                    Hash = FileHelper.ComputeHash(attachmentFilePath)
                }

            };

            var dictationChanges = azureRegionalServiceController.SELiveServiceClient.GetChangesForDictation(accountCacheItem.FinishedFolderID, xmlFileInfo, other);

            // An .xml name replaces the information entry, a media extension fills slot 0, and any
            // other name fills slot 1. For example, a listed report.docx overwrites the attachment
            // entry with the service's name, hierarchy and hash.
            foreach (WebDriveFileInfoWithDictationId fileToDownload in dictationChanges.FilesToDownload)
            {
                if (fileToDownload.Name.EndsWith(".xml"))
                {
                    xmlFileInfo = fileToDownload;
                }
                else if (ExtensionConstants.fileHasMediaExtension(fileToDownload.Name))
                {
                    other[0].Name = fileToDownload.Name;
                    other[0].Hierarchy = fileToDownload.Hierarchy;
                    other[0].Hash = fileToDownload.Hash;
                }
                else
                {
                    other[1].Name = fileToDownload.Name;
                    other[1].Hierarchy = fileToDownload.Hierarchy;
                    other[1].Hash = fileToDownload.Hash;
                }
            }

            azureRegionalServiceController.SELiveServiceClient.DeleteDictation(accountCacheItem.FinishedFolderID, xmlFileInfo, other);
        }

        /// <summary>
        /// Counts a failed attempt and, on the third, notifies the admin. errorReasonResID names a
        /// resource for the reason text when no exception is given, and an exception switches to
        /// the download-failed texts. A non-empty attachmentFilePath asks for the document to be
        /// attached.
        /// </summary>
        private void RaiseReceiveAttemptsAndSendEmailToAdminIfNeeded(DictationRepository dictationRepository, DICTATION dictation, LiveAccountCacheItem accountCacheItem, 
            string errorReasonResID = "", Exception speechLiveEx = null, string attachmentFilePath ="")
        {
            //increase attempt
            DictationDBHelper.UpdateDictationInDB(dictation, (dict) =>
            {
                dict.ReceiveAttemptCounter++;
                dict.ReceiveLastAttemptLocalTime = DateTime.Now;
                dict.ReceiveLastAttemptUtc = DateTime.UtcNow;
            });
            // Saved before the email step, so the raised counter persists even if that step
            // throws.
            dictationRepository.SaveChanges();

            //when 3rd attempt was not successfull, send email to admin
            if (dictation.ReceiveAttemptCounter == NumberOfReceiveAttemptsToSendEmail)
            {
                try
                {
                    string emailSubjectResID = "";
                    string emailBodyResID = "";
                    var placeHolders = new System.Collections.Generic.Dictionary<string, EmailPlaceholderItem>
                    {
                        {"DictationAudioFileName", new EmailPlaceholderItem(Path.GetFileName(dictation.LocalFullFileSpec),false)},
                        {"LiveAccountName", new EmailPlaceholderItem(accountCacheItem.AccountName,false)},
                        {"LiveAccountID", new EmailPlaceholderItem(accountCacheItem.AccountID.ToString(),false)}
                    };


                    if (speechLiveEx == null)
                    {
                        emailSubjectResID = "AttachFailedEmailSubject";
                        emailBodyResID = "AttachFailedEmailBody";
                        // The reason is looked up in each recipient's language; with no reason resource ID the placeholder is empty.
                        placeHolders.Add("ErrorReason", new EmailPlaceholderItem(errorReasonResID, !string.IsNullOrEmpty(errorReasonResID)));
                    }
                    else
                    {
                        emailSubjectResID = "DownloadFailedEmailSubject";
                        emailBodyResID = "DownloadFailedEmailBody";

                        // The second argument marks the text for the same per-language lookup
                        // described for ErrorReason, while the numeric code is used as is.
                        EmailErrorItem errorItem = EmailErrorHelper.GetUploadDownloadErrorItem(speechLiveEx);
                        placeHolders.Add("DownloadErrorCode", new EmailPlaceholderItem(errorItem.ErrorCode.ToString(), false));
                        placeHolders.Add("DownloadErrorText", new EmailPlaceholderItem(errorItem.ErrorMessage, true));
                    }

                    // The email is sent on a separate task so the job does not wait for it.
                    // SendNotificationEmailSafe logs its own send failures, so the catch below
                    // only sees errors from building the placeholders or starting the task.
                    Task.Factory.StartNew(() => 
                    {
                        if(!string.IsNullOrEmpty(attachmentFilePath))
                            SendNotificationEmailSafe(emailSubjectResID, emailBodyResID, placeHolders, true, attachmentFilePath);
                        else
                            SendNotificationEmailSafe(emailSubjectResID, emailBodyResID, placeHolders, false);
                    });
                }
                catch (Exception ex)
                {
                    Trace.LogError("An error occured when sending email to admin for dictation " + dictation?.LocalFullFileSpec + " in DownloadQueueProcessor.");
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Read from configuration each time it is accessed; defaults to 2 concurrent download
        /// jobs.
        /// </summary>
        protected override int MaxNumberOfThreads => ConfigurationHelper.GetSettingIntValue("DownloadQueueProcessor.MaxNumberOfThreads", 2);
    }
}
