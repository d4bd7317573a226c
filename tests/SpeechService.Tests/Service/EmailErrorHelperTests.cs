/*
 * Checks how EmailErrorHelper.GetUploadDownloadErrorItem sorts exceptions into EmailErrorCode
 * categories for the admin mail. Typed fault exceptions from the broker map to account or other
 * errors depending on their fault type, local exceptions such as a missing file or a missing cache
 * item map to a process error, and a plain FaultException falls into the service's other category.
 */
using System;
using System.IO;
using System.ServiceModel;
using SpeechService.Common.Service.Common;
using SpeechService.Common.Service.Emailing;
using SpeechService.Common.Service.Exceptions.AccountExceptions;
using SpeechService.Common.Service.WebDriveServer;
using Xunit;

namespace SpeechService.Tests.Service
{
    public class EmailErrorHelperTests
    {
        [Fact]
        public void FailuresAreSortedIntoAccountPlatformProcessAndOtherErrorsForTheAdminMail()
        {
            Assert.Equal(EmailErrorCode.SpeechLive_Account, EmailErrorHelper.GetUploadDownloadErrorItem(new FaultException<FolderNotFoundFault>(new FolderNotFoundFault())).ErrorCode);
            Assert.Equal(EmailErrorCode.SpeechLive_Other, EmailErrorHelper.GetUploadDownloadErrorItem(new FaultException<UnexpectedFault>(new UnexpectedFault())).ErrorCode);
            Assert.Equal(EmailErrorCode.SpeechLiveService_Process, EmailErrorHelper.GetUploadDownloadErrorItem(new FileNotFoundException()).ErrorCode);
            Assert.Equal(EmailErrorCode.SpeechLiveService_Process, EmailErrorHelper.GetUploadDownloadErrorItem(new AccountCacheItemNotFoundException()).ErrorCode);
            // A FaultException with no typed detail lands in the last category, and its
            // ErrorMessage is the fixed string checked below, not the exception's own message.
            EmailErrorItem other = EmailErrorHelper.GetUploadDownloadErrorItem(new FaultException("plain"));
            Assert.Equal(EmailErrorCode.SpeechLiveService_Other, other.ErrorCode);
            Assert.Equal("EmailError_SpeechLiveService_Other", other.ErrorMessage);
        }
    }
}
