/*
 * Runs the polling loop shared by queue processors. On each pass, when the account cache is
 * available, it opens a database context and asks the subclass for the next job; if there is one,
 * it starts the subclass's task for it. Running tasks are counted in _actNumberOfThread: the count
 * is raised before start and lowered by a continuation, and the loop stops once it reaches the
 * subclass's limit. Ownership of the context passes to the job task, and the loop disposes it only
 * when no task is started. SendNotificationEmailSafe lets subclasses email administrators,
 * optionally with an attached file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Zentevik.GALNENIA.SpeechExec;
using Zentevik.GALNENIA.SpeechExec.Core;
using SpeechService.Common.Service.Helpers;
using SpeechService.Common.Service.Model;
using SpeechService.Common.Service.Model.Data;
using SpeechService.SpeechLiveServiceConnector.LiveAccountManagement;

namespace SpeechService.SpeechLiveServiceConnector.QueueProcessing
{
    public abstract class WorkerProcessor
    {
        /// <summary>
        /// 5 MB is 5,242,880 bytes; a file of that size or larger is left off the email.
        /// </summary>
        private const int MaxEmailAttachmentSizeInMegaBytes = 5;
        /// <summary>
        /// Number of job tasks started and not yet finished; changed only through Interlocked.
        /// </summary>
        private int _actNumberOfThread;
        private ulong _processCounter;

        public WorkerProcessor()
        {
            Trace.LogEnter(nameof(WorkerProcessor), nameof(WorkerProcessor));
            _actNumberOfThread = 0;
        }

        public void MainWorkerLoop()
        {
            Trace.LogEnter(nameof(WorkerProcessor), nameof(MainWorkerLoop));

            // Both values are read once per call, so a configuration change takes effect on the
            // next call.
            var maxNumberOfThreads = MaxNumberOfThreads;
            var sleepInterval = SleepInterval;
            // QueueProcessingEnabled is always true, so the method returns only once the
            // running-job count reaches the limit. With a limit of 2, it exits as soon as two jobs
            // are running.
            while (QueueProcessingEnabled && _actNumberOfThread < maxNumberOfThreads)
            {
                _processCounter++;
                // Wraps to 1 rather than 0 when the counter reaches ulong.MaxValue.
                if (_processCounter == ulong.MaxValue)
                    _processCounter = 1;

                // Without the account cache no job is fetched, but the loop still sleeps and tries
                // again.
                if (AccountManager.I.IsCacheAvailable)
                {
                    // The context is handed to the job task, which disposes it; it is disposed
                    // here when no job was found or no job task runs.
                    Entities context = new ModelHelper().GetDBContext();
                    IWorkerObject workerObject;
                    try
                    {
                        workerObject = GetFirstNotYetStartedOrTimedOutJob(context);
                    }
                    catch
                    {
                        context.Dispose();
                        throw;
                    }
                    if (workerObject != null)
                    {
                        Trace.LogDebug("ProcessableJob found");

                        var task = PerformAction(context, workerObject);
                        // Counted before Start, so a task that finishes quickly cannot decrement
                        // first.
                        Interlocked.Increment(ref _actNumberOfThread);

                        try
                        {
                            // The continuation is attached before Start, so it runs for every
                            // started task. It lowers the count, logs each inner exception and
                            // marks all of them handled.
                            task.ContinueWith((continuedTask) =>
                            {
                                Interlocked.Decrement(ref _actNumberOfThread);
                                AggregateException aggregateException = continuedTask.Exception;
                                aggregateException?.Handle((ex) =>			//handle unhandled exceptions from DictationExceptions
                                {
                                    Trace.LogError(ex);
                                    return true;
                                });
                            });
                            task.Start();
                        }
                        catch (Exception exception)
                        {
                            Trace.LogError(exception);
                            // If attaching or starting fails, the count and the context are
                            // released here, since no task will do it.
                            Interlocked.Decrement(ref _actNumberOfThread);
                            context.Dispose();
                        }
                    }
                    else
                    {
                        context.Dispose();
                    }
                }
                // Sleeps one second after every pass, including passes that started a job.
                Thread.Sleep(sleepInterval);
            }
        }

        /// <summary>
        /// Sends to the configured recipients. Any error after the enabled check is logged rather
        /// than thrown.
        /// </summary>
        protected void SendNotificationEmailSafe(string subjectID, string bodyID,
            Dictionary<string, EmailPlaceholderItem> placeholdersList = null,
            bool sendAttachment = false, string attachmentFilePath = "")
        {

            Trace.LogEnter(nameof(WorkerProcessor), nameof(SendNotificationEmailSafe));

            SpeechService.Common.Service.Helpers.MailHelper mailHelper = new MailHelper();

            if (!mailHelper.IsEmailNotificationsEnabled())
                return;

            try
            {
                if (sendAttachment)
                {
                    if (mailHelper.IsAttachReceivedDocumentToAdminEmailEnabled())
                    {
                        // A failure opening the file is caught below, so no email at all is sent
                        // in that case.
                        using (FileStream fileStream = new FileStream(attachmentFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            // A file under the limit is read whole and sent with its name.
                            // Otherwise, or when attaching is disabled, control falls through to a
                            // send without attachment.
                            if (fileStream.Length < MaxEmailAttachmentSizeInMegaBytes * 1024 * 1024)
                            {
                                byte[] attachmentContent = new byte[fileStream.Length];
                                fileStream.Read(attachmentContent, 0, attachmentContent.Length);

                                mailHelper.SendNotificationEmailToRecipients(subjectID, bodyID, placeholdersList, sendAttachment,
                                    Path.GetFileName(attachmentFilePath), attachmentContent);

                                return;
                            }
                        }
                    }
                    mailHelper.SendNotificationEmailToRecipients(subjectID, bodyID, placeholdersList, false, "", null);
                }
                else
                {
                    mailHelper.SendNotificationEmailToRecipients(subjectID, bodyID, placeholdersList, false, "", null);
                }

            }
            catch (Exception emailException)
            {
                Trace.LogError(emailException);
            }
        }

        protected abstract IWorkerObject GetFirstNotYetStartedOrTimedOutJob(Entities context);
        protected abstract Task PerformAction(Entities context, IWorkerObject workerObject);
        private int SleepInterval => 1000;
        private bool QueueProcessingEnabled => true;
        protected abstract int MaxNumberOfThreads { get; }
    }
}
