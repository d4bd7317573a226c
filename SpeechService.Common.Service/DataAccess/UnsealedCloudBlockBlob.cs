/*
 * Wraps an Azure storage block blob behind virtual methods, so a subclass can override them. Write
 * and read stream requests are passed straight to the wrapped blob. Two of the methods also set a
 * buffer size on the blob first.
 */
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using System.IO;

namespace SpeechService.Common.Service.DataAccess
{
    public class UnsealedCloudBlockBlob
    {
        CloudBlockBlob _blob;

        const int DefaultStreamMinimumReadSizeInBytes = 1024 * 1024; // 1MB

        public UnsealedCloudBlockBlob(CloudBlockBlob blob)
        {
            _blob = blob;
        }

        public virtual Stream OpenWrite(AccessCondition accessCondition = null, BlobRequestOptions options = null, OperationContext operationContext = null)
        {
            return _blob.OpenWrite(accessCondition, options, operationContext);
        }

        public virtual Stream OpenWrite(int streamWriteSizeInBytes, AccessCondition accessCondition = null, BlobRequestOptions options = null, OperationContext operationContext = null)
        {
            // The size is set on the wrapped blob itself, so it stays in effect for later calls to
            // the other OpenWrite overload too.
            _blob.StreamWriteSizeInBytes = streamWriteSizeInBytes;
            return _blob.OpenWrite(accessCondition, options, operationContext);
        }

        public virtual Stream OpenRead(AccessCondition accessCondition = null, BlobRequestOptions options = null, OperationContext operationContext = null)
        {
            // Each read stream then fetches at least 1 MB per request. This replaces any value set
            // on the blob earlier.
            _blob.StreamMinimumReadSizeInBytes = DefaultStreamMinimumReadSizeInBytes;
            return _blob.OpenRead(accessCondition, options, operationContext);
        }
    }
}
