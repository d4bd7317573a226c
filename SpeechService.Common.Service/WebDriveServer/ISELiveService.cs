using SpeechService.Common.Service.Controllers;
using System;
using System.ServiceModel;

namespace SpeechService.Common.Service.WebDriveServer
{
    /// <summary>
    /// The regional SpeechLive service of an account. Every call carries the account header that
    /// ClientMessageInspector adds; a wrong user or password gives UserDoesNotExistOrPasswordIsInvalidFault.
    /// </summary>
    [ServiceContract]
    public interface ISELiveService
    {
        [OperationContract]
        [FaultContract(typeof(UnexpectedFault))]
        [FaultContract(typeof(UserDoesNotExistOrPasswordIsInvalidFault))]
        UserSettingsContext GetUserSettings(string email, UserRole role);

        [OperationContract]
        [FaultContract(typeof(UnexpectedFault))]
        [FaultContract(typeof(UserDoesNotExistOrPasswordIsInvalidFault))]
        TranscriptionServiceAccountSettingsContext GetTranscriptionServiceAccountSettings();

        [OperationContract]
        [FaultContract(typeof(UnexpectedFault))]
        [FaultContract(typeof(UserDoesNotExistOrPasswordIsInvalidFault))]
        NdevSrSettingsContext GetNdevSrSettings();

        /// <summary>
        /// A token to write the blob of one file to upload into the folder.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(UnexpectedFault))]
        [FaultContract(typeof(UserDoesNotExistOrPasswordIsInvalidFault))]
        [FaultContract(typeof(FolderNotFoundFault))]
        FileTransferToken GetBlobReferenceForUpload(Guid folderId, string transferId);

        /// <summary>
        /// Adds the dictation whose files were uploaded (each under its TransferId) to the folder.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(UnexpectedFault))]
        [FaultContract(typeof(UserDoesNotExistOrPasswordIsInvalidFault))]
        [FaultContract(typeof(FolderNotFoundFault))]
        [FaultContract(typeof(DictationFileAlreadyExistsFault))]
        [FaultContract(typeof(DictationFileNotFoundFault))]
        void UploadDictation(Guid folderId, WebDriveFileInfoWithDictationId dictationFileInfo, WebDriveFileInfoWithHash[] otherFileInfos);

        [OperationContract]
        [FaultContract(typeof(UnexpectedFault))]
        [FaultContract(typeof(UserDoesNotExistOrPasswordIsInvalidFault))]
        DictationsInfoContext GetDictationsInfo(Guid[] dictationIds);

        [OperationContract]
        [FaultContract(typeof(UnexpectedFault))]
        [FaultContract(typeof(UserDoesNotExistOrPasswordIsInvalidFault))]
        [FaultContract(typeof(DictationDeletedOnServerFault))]
        [FaultContract(typeof(DictationFileNotFoundFault))]
        AttachmentInfoContext GetAttachmentInfo(Guid dictationId);

        [OperationContract]
        [FaultContract(typeof(UnexpectedFault))]
        [FaultContract(typeof(UserDoesNotExistOrPasswordIsInvalidFault))]
        [FaultContract(typeof(FolderNotFoundFault))]
        [FaultContract(typeof(DictationDeletedOnServerFault))]
        DictationChangesContext GetChangesForDictation(Guid folderId, WebDriveFileInfoWithDictationId dictationFileInfo, WebDriveFileInfoWithHash[] otherFileInfos);

        /// <summary>
        /// Deletes the dictation; the files named must be the server's versions.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(UnexpectedFault))]
        [FaultContract(typeof(UserDoesNotExistOrPasswordIsInvalidFault))]
        [FaultContract(typeof(FolderNotFoundFault))]
        [FaultContract(typeof(DictationDeletedOnServerFault))]
        [FaultContract(typeof(DictationChangedOnServerFault))]
        void DeleteDictation(Guid folderId, WebDriveFileInfoWithDictationId dictationFileInfo, WebDriveFileInfoWithHash[] otherFileInfos);
    }
}
