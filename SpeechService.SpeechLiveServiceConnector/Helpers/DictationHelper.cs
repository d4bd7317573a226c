/*
 * Moves dictation files between local disk and blob storage in encrypted chunks. Upload opens the
 * local file, gets a blob reference from the service client and feeds fixed-size chunks through an
 * encrypter bound to the blob's write stream, retrying each chunk, then rehashes the local file
 * against the expected hash. Download feeds blob chunks through a decrypter into a .tmp file,
 * resuming at the same offset when a shared access signature expires, and moves the temp file into
 * place only after the whole blob is read. DequeueDictation records an error state in the
 * dictation's metadata, then deletes its database row.
 */
using SpeechService.Common.Service.Controllers;
using SpeechService.Common.Service.Model;
using SpeechService.Common.Service.Model.Data;
using SpeechService.Common.Service.WebDriveServer;
using SpeechService.Common.Service.DataAccess;
using SpeechService.Common.Service.DataAccess.Repositories;
using SELive.Service.Logic.Controllers;
using Zentevik.GALNENIA.SpeechExec.Common;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;
using Zentevik.GALNENIA.SpeechExec.DictController;
using Zentevik.GALNENIA.SpeechExec.DictController.DictationControlInterface;
using SpeechService.Common.Service.Exceptions.FileExceptions;
using SpeechService.Common.Service.Helpers;
using SpeechService.Common.Service.Exceptions.AccountExceptions;
using SpeechService.Common.Service.Common;
using SpeechService.Common.Service.Resources;
using Zentevik.GALNENIA.SpeechExec.Common.Enums;
using Enterprise.ServiceCommon.Helper;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;


namespace SpeechService.SpeechLiveServiceConnector.Helpers
{
    public class DictationHelper
    {
        /// <summary>
        /// Counts attempts, not extra retries: with 5, a chunk is tried at most five times, with a
        /// 500 ms pause after each of the first four failures, and the fifth failure is rethrown to
        /// the caller.
        /// </summary>
        const int MaxUploadChunkRetryCount = 5;

        #region Upload

        /// <summary>
        /// expectedFileHash must be the FileHelper.ComputeHash result for this same file, as the
        /// final check compares byte sequences exactly; FileShare.Read blocks writers for the whole
        /// upload and hash check.
        /// </summary>
        public static void UploadFileChunks(
            AzureRegionalServiceController azureController,
            Guid folderId,
            string transferId,
            string dictationFilePath,
            byte[] expectedFileHash,
            string sessionInfo)
        {
            Zentevik.GALNENIA.SpeechExec.Trace.LogEnter(nameof(DictationHelper), nameof(UploadFileChunks), "dictationFilePath: {0}", dictationFilePath);

            string fileName = Path.GetFileName(dictationFilePath); // to get fileName, it should NOT have a backslash            

            var ioOperation = new IOOperation();

            using (var fileStream = ioOperation.OpenFile(dictationFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // The token for this folder and transfer ID is turned into a shared access
                // signature blob, whose write stream receives the encrypted data.
                FileTransferToken token = azureController.SELiveServiceClient.GetBlobReferenceForUpload(folderId, transferId);

                var sasBlob = azureController.CreateSharedAccessSignatureBlob(token);

                byte[] fileChunkBuffer = new byte[FileTransferControllerEncryptDecryptBase.ChunkSize];
                // The encrypter is built from the session info and must be bound to the blob
                // stream by Init before the first chunk; the finally block ends and deinitializes
                // it.
                var encrypter = new FileTransferControllerEncryption(sessionInfo);

                using (var blobStream = azureController.OpenBlobStreamForWrite(sasBlob))
                {
                    try
                    {
                        encrypter.Init(blobStream);

                        int currentChunkId = 0;
                        while (true)
                        {
                            // Read may return fewer than ChunkSize bytes; only a zero return ends
                            // the loop, so an empty file uploads no chunks but still runs the
                            // finally block and the hash check.
                            int currentChunkSize = fileStream.Read(fileChunkBuffer, 0, FileTransferControllerEncryptDecryptBase.ChunkSize);
                            if (currentChunkSize == 0)
                            {
                                break;
                            }
                            byte[] currentChunkBuffer;
                            // A short read, e.g. 1,000 bytes left at end of file, is copied into
                            // an exact-length array so bytes left over from the previous chunk
                            // aren't encrypted with it.
                            if (currentChunkSize == FileTransferControllerEncryptDecryptBase.ChunkSize)
                            {
                                currentChunkBuffer = fileChunkBuffer;
                            }
                            else
                            {
                                currentChunkBuffer = fileChunkBuffer.Take(currentChunkSize).ToArray();
                            }

                            int currentUploadRetry = 0;
                            while (currentUploadRetry < MaxUploadChunkRetryCount)
                            {
                                var totalTiming = System.Diagnostics.Stopwatch.StartNew();
                                try
                                {
                                    encrypter.DoEncryptDecryptChunk(currentChunkBuffer);

                                    totalTiming.Stop();

                                    break; // if we don't have any exception here we leave the retry loop
                                }
                                catch
                                {
                                    totalTiming.Stop();
                                    Zentevik.GALNENIA.SpeechExec.Trace.Log($"UploadFileChunks attempt #{currentUploadRetry} took {totalTiming.ElapsedMilliseconds} millisecs");

                                    if (currentUploadRetry == MaxUploadChunkRetryCount - 1)
                                    {
                                        // if this is the last iteration then throw the exception, because we can't retry anymore.
                                        throw;
                                    }

                                    // because we had an error here we should wait a bit.
                                    Thread.Sleep(500);
                                }

                                ++currentUploadRetry;
                            }

                            ++currentChunkId;
                        }
                    }
                    finally
                    {
                        // This order holds on success and on a final chunk failure alike: the
                        // encrypter is ended while the blob stream is still open, the stream is
                        // closed, and only then is the encrypter deinitialized.
                        encrypter.EndEncryptDecryptChunk();
                        blobStream.Close();
                        encrypter.DeInit();
                    }
                }

                // after uploading chunks check the integrity of the file
                fileStream.Seek(0, SeekOrigin.Begin);
                // The local file is rehashed from its first byte after the blob is closed; a
                // mismatch throws CorruptedFileHashException even though the blob has already been
                // written.
                if (!FileHelper.ComputeHash(fileStream).SequenceEqual(expectedFileHash))
                {
                    throw new CorruptedFileHashException($"The content of {fileName} has been corrupted during the upload process. Please upload the dictation again.", string.Format(NonLocalizedStrings.ErrorCorruptedHashMessage, fileName));
                }
            }
        }

        #endregion

        #region Download

        /// <summary>
        /// The token is read again on each attempt, and its BlobReference decides whether the
        /// offset restarts; the final file is only replaced once the download completes.
        /// </summary>
        public static void DownloadFileChunks(AzureRegionalServiceController azureController, string fileName, FileTransferToken fileTransferToken, string localFolderPath, string sessionInfo)
        {
            Zentevik.GALNENIA.SpeechExec.Trace.LogEnter(nameof(DictationHelper), nameof(DownloadFileChunks), "{0}", fileName);

            string localFilePath = Path.Combine(localFolderPath, fileName);
            // Writing to a sibling temp path, e.g. a.wav becomes a.wav.tmp, keeps a half-written
            // download from ever taking the final name.
            string tempLocalFilePath = localFilePath + ".tmp";

            IOOperation ioOperation = new IOOperation();

            try
            {
                if (!ioOperation.DirectoryExists(localFolderPath))
                {
                    ioOperation.CreateDirectory(localFolderPath);
                }

                // Offset in the blob of bytes already given to the decrypter; it survives a
                // signature-expiry retry, so decryption continues where the failed stream stopped
                // instead of feeding the same bytes twice.
                long start = 0;
                string transferTokenName = string.Empty;

                // Create mode truncates a .tmp file left over from an interrupted run, as the
                // download starts again at offset zero.
                using (var fileStream = ioOperation.OpenFile(tempLocalFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    var decrypter = new FileTransferControllerDecryption(sessionInfo);

                    decrypter.Init(fileStream);
                    try
                    {
                        // loop until no exception has been raised; retry when the shared access signature has expired
                        while (true)
                        {
                            try
                            {
                                // reset download content start point
                                if (fileTransferToken.BlobReference != transferTokenName)
                                {
                                    // A different blob reference means the bytes counted so far
                                    // came from another blob, so reading restarts at offset zero;
                                    // the same reference keeps the offset.
                                    start = 0;
                                }
                                transferTokenName = fileTransferToken.BlobReference;

                                // A fresh shared access signature blob is built on every attempt,
                                // which is what lets the loop continue after an expiry.
                                var sasBlob = azureController.CreateSharedAccessSignatureBlob(fileTransferToken);

                                using (var dictationStream = azureController.OpenBlobStreamForRead(sasBlob))
                                {
                                    long blobSize = dictationStream.Length;
                                    while (true)
                                    {
                                        byte[] chunkBuffer = new byte[FileTransferControllerEncryptDecryptBase.ChunkSize];

                                        dictationStream.Seek(start, SeekOrigin.Begin);
                                        int fileChunkSize = dictationStream.Read(chunkBuffer, 0, FileTransferControllerEncryptDecryptBase.ChunkSize);
                                        if (fileChunkSize == 0)
                                        {
                                            break;
                                        }
                                        if (fileChunkSize < FileTransferControllerEncryptDecryptBase.ChunkSize)
                                        {
                                            chunkBuffer = chunkBuffer.Take(fileChunkSize).ToArray();
                                        }

                                        decrypter.DoEncryptDecryptChunk(chunkBuffer);
                                        // start advances by the bytes actually read: two full
                                        // chunks then 300 bytes leave start at 2 × ChunkSize +
                                        // 300.
                                        start += fileChunkSize;
                                    }
                                }


                                break;
                            }
                            catch (Exception ex)
                            {
                                if (!AzureStorageHelper.IsSharedAccessSignatureExpiredException(ex))
                                {
                                    // regardless of the cause: any download error is able to cause downloading stop. In this way we are sure that we shall not have an incomplete dictation file.
                                    throw; // throw regardless of exception type
                                }

                                // Only an expired signature reaches this point; after logging, the
                                // outer loop tries again with the same token and the current start
                                // offset.
                                Zentevik.GALNENIA.SpeechExec.Trace.Log("SharedAccessSignature expired. Blob reference: " + transferTokenName + ", local file name: " + localFilePath);
                                Zentevik.GALNENIA.SpeechExec.Trace.LogError(ex);
                            }
                        }
                    }
                    finally
                    {
                        // Runs whether the loop finished or threw: the decrypter is ended and
                        // deinitialized before the temp file stream is closed.
                        decrypter.EndEncryptDecryptChunk();
                        decrypter.DeInit();
                        fileStream.Close();
                    }
                }

                // An existing file at the final path is deleted first and the temp file then takes
                // its name; an exception in either step leaves the temp file for the outer finally
                // to delete.
                ioOperation.DeleteFile(localFilePath);
                ioOperation.MoveFile(tempLocalFilePath, localFilePath);
            }
            finally
            {
                // Delete temporary file in case of exception occured
                if (ioOperation.FileExists(tempLocalFilePath))
                {
                    ioOperation.DeleteFile(tempLocalFilePath);
                }
            }
        }

        #endregion
        
        #region Dictation

        /// <summary>
        /// A failure while clearing the enterprise properties is logged and the later steps still
        /// run; any other failure is logged with the dictation's file path and rethrown.
        /// </summary>
        public static void DequeueDictation(DictationInformation dictInfo, DictationRepository dictationRepository, DICTATION dictation,
            SpeechLiveServiceRejectReasonCode errorCode, string errorText, enDictationState state = enDictationState.DictationRejected)
        {
            Zentevik.GALNENIA.SpeechExec.Trace.LogEnter(nameof(DictationHelper), nameof(DequeueDictation));

            try
            {
                dictInfo.State = state;

                dictInfo.SELiveLastDictationErrorCode = (int)errorCode; 
                dictInfo.SELiveLastDictationErrorText = errorText;

                try
                {
                    // remove the association with the DB entry so it can be purged later
                    dictInfo.SetPropertyValue(EnterpriseSpecificXMLPropertyNameConstants.EnterpriseGroupName, "");
                    dictInfo.SetPropertyValue(EnterpriseSpecificXMLPropertyNameConstants.EnterpriseQueuedByUserLogin, "");
                    dictInfo.SetPropertyValue(EnterpriseSpecificXMLPropertyNameConstants.EnterpriseQueuedByUserFriendlyName, "");
                }
                catch (Exception e)
                {
                    Zentevik.GALNENIA.SpeechExec.Trace.LogError("Failed to add Enterprise only dictation properties!,", e);
                }

                // Saving before the database removal means a failed Save leaves the row in place.
                dictInfo.Save();

                DictationDBHelper.RemoveDictationFromDB(dictationRepository, dictation);
            }
            catch (Exception exc)
            {
                // dictation may be null; the null-conditional keeps this message from throwing a
                // second exception.
                Zentevik.GALNENIA.SpeechExec.Trace.LogError("An error occured when dequeuing the dictation " + dictation?.LocalFullFileSpec + ".", null);
                throw (exc);
            }

        }

        #endregion 
    }
}
