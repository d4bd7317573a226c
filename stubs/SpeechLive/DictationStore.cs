// A stand-in for the SpeechLive cloud: its data, the dictations uploaded to it and their blobs in Azurite.
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Newtonsoft.Json;
using SELive.Service.Logic.Controllers;
using SpeechService.Common.Service.WebDriveServer;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;
using Zentevik.GALNENIA.SpeechExec.DictController;

namespace SpeechLive.StandIn
{
    /// <summary>
    /// Holds the data file, the dictations (kept in dictations.json beside it), decrypted copies of
    /// uploaded files (uploads/ID/) and the results folder; all access goes under Lock.
    /// </summary>
    public class DictationStore
    {
        /// <summary>
        /// Reads the data file once, places the results and uploads folders beside it, restores
        /// dictations from dictations.json if that file exists, and creates the blob container;
        /// Save rewrites the whole JSON. Blobs pass through the service's chunk encryption keyed by
        /// the subscription's session info, and PassChunks copies a buffer only when a read comes
        /// back short. PickUpResults runs on a timer and works under Lock on each results file
        /// named after the ID of a dictation that has no attachment. It encrypts that file to
        /// SubscriptionId/ID/name, records it with its hash, marks the dictation finished, saves
        /// and deletes the file; a failure leaves the file for the next run.
        /// </summary>
        private readonly string _stateFile;

        public DictationStore(string dataFilePath)
        {
            string folder = Path.GetDirectoryName(dataFilePath);
            Data = JsonConvert.DeserializeObject<StandInData>(File.ReadAllText(dataFilePath));
            ResultsFolder = Path.Combine(folder, Data.ResultsFolder);
            UploadsFolder = Path.Combine(folder, "uploads");
            _stateFile = Path.Combine(folder, "dictations.json");
            Directory.CreateDirectory(ResultsFolder);
            if (File.Exists(_stateFile))
            {
                Dictations = JsonConvert.DeserializeObject<List<StoredDictation>>(File.ReadAllText(_stateFile));
            }
            Container = CloudStorageAccount.Parse(Data.StorageConnectionString).CreateCloudBlobClient().GetContainerReference(Data.Container);
            Container.CreateIfNotExists();
        }

        public StandInData Data { get; private set; }
        public string ResultsFolder { get; private set; }
        public string UploadsFolder { get; private set; }
        public CloudBlobContainer Container { get; private set; }
        public List<StoredDictation> Dictations { get; private set; } = new List<StoredDictation>();
        public object Lock { get; } = new object();

        public void Save()
        {
            File.WriteAllText(_stateFile, JsonConvert.SerializeObject(Dictations, Formatting.Indented));
        }

        /// <summary>
        /// A token for one blob with a shared access signature valid for an hour.
        /// </summary>
        public FileTransferToken CreateToken(string blobName, SharedAccessBlobPermissions permissions)
        {
            string sas = Container.GetBlockBlobReference(blobName).GetSharedAccessSignature(
                new SharedAccessBlobPolicy { Permissions = permissions, SharedAccessExpiryTime = DateTimeOffset.UtcNow.AddHours(1) });
            return new FileTransferToken { BlobReference = blobName, ContainerUrl = Container.Uri.ToString(), SharedAccessSignature = sas };
        }

        /// <summary>
        /// Decrypts a blob written as the service uploads (chunks through FileTransferControllerEncryption).
        /// </summary>
        public void DecryptBlobToFile(string blobName, string sessionInfo, string filePath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            using (var fileStream = File.Create(filePath))
            {
                var decrypter = new FileTransferControllerDecryption(sessionInfo);
                decrypter.Init(fileStream);
                try
                {
                    using (var blobStream = Container.GetBlockBlobReference(blobName).OpenRead())
                    {
                        PassChunks(blobStream, decrypter);
                    }
                }
                finally
                {
                    decrypter.EndEncryptDecryptChunk();
                    decrypter.DeInit();
                }
            }
        }

        /// <summary>
        /// Encrypts a file into a blob the way the service's download decrypts it.
        /// </summary>
        public void EncryptFileToBlob(string filePath, string sessionInfo, string blobName)
        {
            using (var fileStream = File.OpenRead(filePath))
            using (var blobStream = Container.GetBlockBlobReference(blobName).OpenWrite())
            {
                var encrypter = new FileTransferControllerEncryption(sessionInfo);
                encrypter.Init(blobStream);
                try
                {
                    PassChunks(fileStream, encrypter);
                }
                finally
                {
                    encrypter.EndEncryptDecryptChunk();
                    blobStream.Close();
                    encrypter.DeInit();
                }
            }
        }

        private static void PassChunks(Stream source, FileTransferControllerEncryptDecryptBase transfer)
        {
            byte[] buffer = new byte[FileTransferControllerEncryptDecryptBase.ChunkSize];
            int read;
            while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                transfer.DoEncryptDecryptChunk(read == buffer.Length ? buffer : buffer.Take(read).ToArray());
            }
        }

        /// <summary>
        /// A document in the results folder named after a waiting dictation's ID becomes that
        /// dictation's attachment and the dictation is finished; the document is then removed.
        /// </summary>
        public void PickUpResults()
        {
            foreach (string path in Directory.GetFiles(ResultsFolder))
            {
                try
                {
                    lock (Lock)
                    {
                        StoredDictation dictation = Guid.TryParse(Path.GetFileNameWithoutExtension(path), out Guid id)
                            ? Dictations.FirstOrDefault(d => d.ID == id && d.Attachment == null) : null;
                        if (dictation == null)
                        {
                            continue;
                        }
                        Subscription subscription = Data.Subscriptions.First(s => s.SubscriptionId == dictation.SubscriptionId);
                        string name = Path.GetFileName(path);
                        string blobName = $"{subscription.SubscriptionId}/{id}/{name}";
                        EncryptFileToBlob(path, subscription.SessionInfo, blobName);
                        dictation.Attachment = new WebDriveFileInfoWithHash { Name = name, Hierarchy = dictation.DictationFile.Hierarchy, Hash = FileHelper.ComputeHash(path), TransferId = blobName };
                        dictation.State = (int)enDictationState.DictationFinished;
                        Save();
                        File.Delete(path);
                        Console.WriteLine($"Dictation {id} finished with attachment {name}");
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Result {path} not taken yet: {ex.Message}");
                }
            }
        }
    }
}
