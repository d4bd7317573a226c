/*
 * Maps an exception from an upload or download to an email error code together with the resource
 * key of its localized message. The checks run in a fixed order. Account, subscription, folder and
 * dictation faults come first, then the unexpected-fault type, then a missing local file or cache
 * item. Any other exception falls to the catch-all code. The message is the resource key name
 * produced by nameof, not translated text, so it still has to be looked up in a language.
 */
using System;
using System.Reflection;

using Zentevik.GALNENIA.SpeechExec;
using Zentevik.GALNENIA.SpeechExec.Core;
using SpeechService.Common.Service.Common;
using SpeechService.Common.Service.Exceptions.AccountExceptions;
using SpeechService.Common.Service.Resources;
using SpeechService.Common.Service.WebDriveServer;
using System.ServiceModel;
using System.IO;

namespace SpeechService.Common.Service.Emailing
{
    public class EmailErrorHelper
    {
        public static EmailErrorItem GetUploadDownloadErrorItem(Exception ex)
        {
            Trace.LogEnter(nameof(EmailErrorHelper), MethodBase.GetCurrentMethod().Name);
            if (IsSpeechLiveAccountError(ex))
            {
                // nameof yields the key string EmailError_SpeechLive_Account, not the localized
                // text.
                return new EmailErrorItem(EmailErrorCode.SpeechLive_Account, nameof(LocalizedStrings.EmailError_SpeechLive_Account));
            }
            else if(IsSpeechLiveUnknownError(ex))
            {
                return new EmailErrorItem(EmailErrorCode.SpeechLive_Other, nameof(LocalizedStrings.EmailError_SpeechLive_Other));
            }
            else if(IsSpeechLiveServiceProcessError(ex))
            {
                return new EmailErrorItem(EmailErrorCode.SpeechLiveService_Process, nameof(LocalizedStrings.EmailError_SpeechLiveService_Process));
            }
            else
            {
                // Also reached when ex is null, because each is test returns false on null.
                return new EmailErrorItem(EmailErrorCode.SpeechLiveService_Other, nameof(LocalizedStrings.EmailError_SpeechLiveService_Other));
            }
        }

        private static bool IsSpeechLiveAccountError(Exception ex)
        {
            Trace.LogEnter(nameof(EmailErrorHelper), MethodBase.GetCurrentMethod().Name);
            // A FaultException<T> test matches only faults whose detail type is one of these. A
            // plain FaultException or one with another detail type falls through to the later
            // checks.
            return ex is FaultException<UserDoesNotExistOrPasswordIsInvalidFault> ||
                   ex is FaultException<FolderNotFoundFault> ||
                   ex is FaultException<SubscriptionSuspendedFault> ||
                   ex is FaultException<SubscriptionCanceledFault> ||
                   ex is FaultException<DictationChangedOnServerFault> ||
                   ex is FaultException<DictationDeletedOnServerFault> ||
                   ex is FaultException<DictationFileAlreadyExistsFault> ||
                   ex is FaultException<DictationFileNotFoundFault>;
        }

        private static bool IsSpeechLiveUnknownError(Exception ex)
        {
            Trace.LogEnter(nameof(EmailErrorHelper), MethodBase.GetCurrentMethod().Name);
            return ex is FaultException<UnexpectedFault>;
        }

        private static bool IsSpeechLiveServiceProcessError(Exception ex)
        {
            Trace.LogEnter(nameof(EmailErrorHelper), MethodBase.GetCurrentMethod().Name);
            // Subclasses of FileNotFoundException match here as well.
            return ex is FileNotFoundException ||
                   ex is AccountCacheItemNotFoundException;
        }
    }

    /// <summary>
    /// Private setters make the pair fixed once constructed.
    /// </summary>
    public class EmailErrorItem
    {
        public EmailErrorCode ErrorCode { get; private set; }
        public string ErrorMessage { get; private set; }

        public EmailErrorItem(EmailErrorCode errorCode, string errorMessage)
        {
            Trace.LogEnter(nameof(EmailErrorItem), nameof(EmailErrorItem));
            this.ErrorCode = errorCode;
            this.ErrorMessage = errorMessage;
        }
    }
}
