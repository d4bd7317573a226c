/*
 * A WCF client for ISELiveService in which every method passes its arguments unchanged to the
 * channel that ClientBase builds from the given binding and address, and returns that channel's
 * result. Service faults and communication errors therefore reach the caller as exceptions, with
 * no handling here. UploadDictation, GetChangesForDictation and DeleteDictation all take the same
 * trio of folder id, dictation file info and other file infos.
 */
using SpeechService.Common.Service.Controllers;
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace SpeechService.Common.Service.WebDriveServer
{
    /// <summary>
    /// WCF client of the regional SpeechLive service.
    /// </summary>
    public class SELiveServiceClient : ClientBase<ISELiveService>, ISELiveService
    {
        /// <summary>
        /// Binding and address go straight to ClientBase, and nothing in this constructor calls the
        /// service.
        /// </summary>
        public SELiveServiceClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public UserSettingsContext GetUserSettings(string email, UserRole role) => Channel.GetUserSettings(email, role);

        public TranscriptionServiceAccountSettingsContext GetTranscriptionServiceAccountSettings() => Channel.GetTranscriptionServiceAccountSettings();

        public NdevSrSettingsContext GetNdevSrSettings() => Channel.GetNdevSrSettings();

        public FileTransferToken GetBlobReferenceForUpload(Guid folderId, string transferId) => Channel.GetBlobReferenceForUpload(folderId, transferId);

        public void UploadDictation(Guid folderId, WebDriveFileInfoWithDictationId dictationFileInfo, WebDriveFileInfoWithHash[] otherFileInfos) => Channel.UploadDictation(folderId, dictationFileInfo, otherFileInfos);

        public DictationsInfoContext GetDictationsInfo(Guid[] dictationIds) => Channel.GetDictationsInfo(dictationIds);

        public AttachmentInfoContext GetAttachmentInfo(Guid dictationId) => Channel.GetAttachmentInfo(dictationId);

        public DictationChangesContext GetChangesForDictation(Guid folderId, WebDriveFileInfoWithDictationId dictationFileInfo, WebDriveFileInfoWithHash[] otherFileInfos) => Channel.GetChangesForDictation(folderId, dictationFileInfo, otherFileInfos);

        public void DeleteDictation(Guid folderId, WebDriveFileInfoWithDictationId dictationFileInfo, WebDriveFileInfoWithHash[] otherFileInfos) => Channel.DeleteDictation(folderId, dictationFileInfo, otherFileInfos);
    }
}
