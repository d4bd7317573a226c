// A stand-in for the SpeechLive regional service (ISELiveService), answering from the data file and the DictationStore.
using Microsoft.WindowsAzure.Storage.Blob;
using SpeechService.Common.Service.Controllers;
using SpeechService.Common.Service.DataAccess;
using SpeechService.Common.Service.WebDriveServer;
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace SpeechLive.StandIn
{
    /// <summary>
    /// Every call is made as the user of the account header (ClientMessageInspector); files move
    /// through blobs of the store's container under shared access signatures.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class RegionalService : ISELiveService
    {
        /// <summary>
        /// Every operation runs through Call, which holds the store's Lock. Call finds the
        /// subscription by the account header and the user by e-mail ignoring case and by exact
        /// password, and it turns any exception that is not a fault into UnexpectedFault. Uploads
        /// first land under SubscriptionId/uploads/transferId. UploadDictation rewrites each file's
        /// TransferId to that blob name, decrypts every blob into the uploads folder and records
        /// the dictation with a state read from the dictation file. Files match only by equal name
        /// and equal non-null hash. GetChangesForDictation lists the server files the client lacks,
        /// and DeleteDictation faults if any given file is unmatched, else deletes the dictation's
        /// blobs and record.
        /// </summary>
        private readonly DictationStore _store;

        public RegionalService(DictationStore store)
        {
            _store = store;
        }

        public UserSettingsContext GetUserSettings(string email, UserRole role) => Call((subscription, user) =>
        {
            if (!string.Equals(email, user.Email, StringComparison.OrdinalIgnoreCase))
            {
                throw new FaultException<UserDoesNotExistOrPasswordIsInvalidFault>(new UserDoesNotExistOrPasswordIsInvalidFault(), $"{email} is not the calling user");
            }
            return new UserSettingsContext { FolderConfiguration = new FolderConfigurationContext { Folders = user.Folders.ToArray() } };
        });

        public TranscriptionServiceAccountSettingsContext GetTranscriptionServiceAccountSettings() => Call((subscription, user) => new TranscriptionServiceAccountSettingsContext
        {
            IsTranscriptionServiceEnabled = subscription.TSEnabled,
            IsMultiSpeakerTranscriptionEnabled = subscription.TSMultiSpeakerEnabled,
            DefaultTranscriptionServiceLanguageCode = subscription.TSLanguage
        });

        public NdevSrSettingsContext GetNdevSrSettings() => Call((subscription, user) => new NdevSrSettingsContext
        {
            IsNdevSrEnabled = subscription.SREnabled,
            SupportedNdevLanguageCodes = subscription.SRSupportedLanguages,
            PreferredNdevLanguageCodes = subscription.SRPreferredLanguages
        });

        public FileTransferToken GetBlobReferenceForUpload(Guid folderId, string transferId) => Call((subscription, user) =>
        {
            CheckFolder(user, folderId);
            return _store.CreateToken(UploadBlobName(subscription, transferId), SharedAccessBlobPermissions.Create | SharedAccessBlobPermissions.Write);
        });

        public void UploadDictation(Guid folderId, WebDriveFileInfoWithDictationId dictationFileInfo, WebDriveFileInfoWithHash[] otherFileInfos) => Call<object>((subscription, user) =>
        {
            CheckFolder(user, folderId);
            if (Find(subscription, dictationFileInfo.DictationId) != null)
            {
                throw new FaultException<DictationFileAlreadyExistsFault>(new DictationFileAlreadyExistsFault(), $"Dictation {dictationFileInfo.DictationId} is already there");
            }
            string uploadFolder = Path.Combine(_store.UploadsFolder, dictationFileInfo.DictationId.ToString());
            foreach (WebDriveFileInfoWithHash file in new[] { dictationFileInfo }.Concat(otherFileInfos))
            {
                file.TransferId = UploadBlobName(subscription, file.TransferId);
                if (!_store.Container.GetBlockBlobReference(file.TransferId).Exists())
                {
                    throw new FaultException<DictationFileNotFoundFault>(new DictationFileNotFoundFault(), $"{file.Name} was not uploaded");
                }
                _store.DecryptBlobToFile(file.TransferId, subscription.SessionInfo, Path.Combine(uploadFolder, file.Name));
            }
            _store.Dictations.Add(new StoredDictation
            {
                ID = dictationFileInfo.DictationId,
                SubscriptionId = subscription.SubscriptionId,
                FolderId = folderId,
                State = (int)new DictationInformation(Path.Combine(uploadFolder, dictationFileInfo.Name)).State,
                TransJobID = Guid.NewGuid().ToString(),
                DictationFile = dictationFileInfo,
                OtherFiles = otherFileInfos.ToList()
            });
            _store.Save();
            Console.WriteLine($"Dictation {dictationFileInfo.DictationId} uploaded to {uploadFolder}");
            return null;
        });

        public DictationsInfoContext GetDictationsInfo(Guid[] dictationIds) => Call((subscription, user) => new DictationsInfoContext
        {
            DictationInfos = _store.Dictations.Where(d => d.SubscriptionId == subscription.SubscriptionId && dictationIds.Contains(d.ID))
                .Select(d => new DictationInfo { ID = d.ID, State = d.State, HasAttachment = d.Attachment != null, TransJobID = d.TransJobID }).ToArray()
        });

        public AttachmentInfoContext GetAttachmentInfo(Guid dictationId) => Call((subscription, user) =>
        {
            StoredDictation dictation = FindOrFault(subscription, dictationId);
            if (dictation.Attachment == null)
            {
                throw new FaultException<DictationFileNotFoundFault>(new DictationFileNotFoundFault(), $"Dictation {dictationId} has no attachment");
            }
            return new AttachmentInfoContext { FileName = dictation.Attachment.Name, FileTransferToken = _store.CreateToken(dictation.Attachment.TransferId, SharedAccessBlobPermissions.Read) };
        });

        public DictationChangesContext GetChangesForDictation(Guid folderId, WebDriveFileInfoWithDictationId dictationFileInfo, WebDriveFileInfoWithHash[] otherFileInfos) => Call((subscription, user) =>
        {
            CheckFolder(user, folderId);
            StoredDictation dictation = FindOrFault(subscription, dictationFileInfo.DictationId);
            var given = new[] { dictationFileInfo }.Concat(otherFileInfos ?? new WebDriveFileInfoWithHash[0]).ToArray();
            return new DictationChangesContext
            {
                FilesToDownload = ServerFiles(dictation).Where(s => !given.Any(g => IsSameFile(g, s)))
                    .Select(s => new WebDriveFileInfoWithDictationId { DictationId = dictation.ID, Name = s.Name, Hierarchy = s.Hierarchy, Hash = s.Hash }).ToArray()
            };
        });

        public void DeleteDictation(Guid folderId, WebDriveFileInfoWithDictationId dictationFileInfo, WebDriveFileInfoWithHash[] otherFileInfos) => Call<object>((subscription, user) =>
        {
            CheckFolder(user, folderId);
            StoredDictation dictation = FindOrFault(subscription, dictationFileInfo.DictationId);
            if (new[] { dictationFileInfo }.Concat(otherFileInfos ?? new WebDriveFileInfoWithHash[0]).Any(g => !ServerFiles(dictation).Any(s => IsSameFile(g, s))))
            {
                throw new FaultException<DictationChangedOnServerFault>(new DictationChangedOnServerFault(), $"Dictation {dictation.ID} differs on the server");
            }
            foreach (WebDriveFileInfoWithHash file in ServerFiles(dictation))
            {
                _store.Container.GetBlockBlobReference(file.TransferId).DeleteIfExists();
            }
            _store.Dictations.Remove(dictation);
            _store.Save();
            Console.WriteLine($"Dictation {dictation.ID} deleted");
            return null;
        });

        /// <summary>
        /// Runs a call for the header's user under the store's lock; an error that is no fault
        /// becomes UnexpectedFault.
        /// </summary>
        private T Call<T>(Func<Subscription, User, T> action)
        {
            lock (_store.Lock)
            {
                Subscription subscription = null;
                User user = null;
                try
                {
                    MessageHeaders headers = OperationContext.Current.IncomingMessageHeaders;
                    int accountID = headers.GetHeader<int>(ClientMessageInspector.AccountIDHeader, ClientMessageInspector.HeaderNamespace);
                    string email = headers.GetHeader<string>(ClientMessageInspector.EmailHeader, ClientMessageInspector.HeaderNamespace);
                    string password = headers.GetHeader<string>(ClientMessageInspector.PasswordHeader, ClientMessageInspector.HeaderNamespace);
                    subscription = _store.Data.Subscriptions.FirstOrDefault(s => s.SubscriptionId == accountID);
                    user = subscription?.Users.FirstOrDefault(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase) && u.Password == password);
                }
                catch (MessageHeaderException)
                {
                }
                if (user == null)
                {
                    throw new FaultException<UserDoesNotExistOrPasswordIsInvalidFault>(new UserDoesNotExistOrPasswordIsInvalidFault(), "The user does not exist or the password is invalid");
                }
                try
                {
                    return action(subscription, user);
                }
                catch (Exception ex) when (!(ex is FaultException))
                {
                    Console.WriteLine(ex);
                    throw new FaultException<UnexpectedFault>(new UnexpectedFault(), ex.Message);
                }
            }
        }

        private static void CheckFolder(User user, Guid folderId)
        {
            if (!user.Folders.Any(f => f.FolderId == folderId))
            {
                throw new FaultException<FolderNotFoundFault>(new FolderNotFoundFault(), $"Folder {folderId} not found");
            }
        }

        private static string UploadBlobName(Subscription subscription, string transferId) => $"{subscription.SubscriptionId}/uploads/{transferId}";

        private StoredDictation Find(Subscription subscription, Guid dictationId) => _store.Dictations.FirstOrDefault(d => d.SubscriptionId == subscription.SubscriptionId && d.ID == dictationId);

        private StoredDictation FindOrFault(Subscription subscription, Guid dictationId)
        {
            return Find(subscription, dictationId) ?? throw new FaultException<DictationDeletedOnServerFault>(new DictationDeletedOnServerFault(), $"Dictation {dictationId} is not on the server");
        }

        private static WebDriveFileInfoWithHash[] ServerFiles(StoredDictation dictation)
        {
            return new[] { dictation.DictationFile }.Concat(dictation.OtherFiles).Concat(dictation.Attachment == null ? new WebDriveFileInfoWithHash[0] : new[] { dictation.Attachment }).ToArray();
        }

        private static bool IsSameFile(WebDriveFileInfoWithHash given, WebDriveFileInfoWithHash server)
        {
            return given.Name == server.Name && given.Hash != null && server.Hash != null && given.Hash.SequenceEqual(server.Hash);
        }
    }
}
