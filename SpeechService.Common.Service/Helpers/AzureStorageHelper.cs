/*
 * Classifies an exception as a storage authentication failure. It returns true only for a
 * StorageException whose extended error information carries the error code "AuthenticationFailed",
 * and false for every other exception.
 */
using Microsoft.WindowsAzure.Storage;
using Zentevik.GALNENIA.SpeechExec;
using System;

namespace SpeechService.Common.Service.Helpers
{
    public class AzureStorageHelper
    {
        public static bool IsSharedAccessSignatureExpiredException(Exception ex)
        {
            Trace.LogEnter($"{nameof(AzureStorageHelper)}", $"{nameof(IsSharedAccessSignatureExpiredException)}");

            if (ex is StorageException)
            {
                var sex = (StorageException)ex;
                // Either level of error detail may be missing, so both are checked before the code
                // is read. A null exception fails the type test and returns false.
                if (sex.RequestInformation != null && sex.RequestInformation.ExtendedErrorInformation != null)
                {
                    if (sex.RequestInformation.ExtendedErrorInformation.ErrorCode == "AuthenticationFailed")
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
