/*
 * Wraps a WCF client for an account's regional SpeechLive service and opens blob streams through
 * the shared access signatures carried in FileTransferTokens. CreateInstance builds it from a
 * LiveAccountCacheItem, so every call on SELiveServiceClient carries that account's user headers.
 * CreateSharedAccessSignatureBlob turns a token into a blob, which the two Open methods then read
 * or write.
 */
using Microsoft.WindowsAzure.Storage.Auth;
using Microsoft.WindowsAzure.Storage.Blob;
using SpeechService.Common.Service.DataAccess;
using SpeechService.Common.Service.LiveAccountManagement;
using SpeechService.Common.Service.WebDriveServer;
using System;
using System.IO;
using System.ServiceModel;
using Zentevik.GALNENIA.SpeechExec;

namespace SpeechService.Common.Service.Controllers
{
    /// <summary>
    /// Client of an account's regional SpeechLive service and of the blobs its tokens grant.
    /// </summary>
    public class AzureRegionalServiceController
    {
        public AzureRegionalServiceController(string regionalServiceUrl, ClientEndpointBehavior endpointBehavior, SpeechLiveDBSettings speechLiveSettings)
        {
            Trace.LogEnter(nameof(AzureRegionalServiceController), nameof(AzureRegionalServiceController), "regionalServiceUrl: {0}", regionalServiceUrl);

            // The binding comes from AzureBrokerController.CreateBinding with the configured
            // ConnectionTimeoutSeconds, so regional calls are built by the same method as broker
            // calls.
            SELiveServiceClient = new SELiveServiceClient(AzureBrokerController.CreateBinding(regionalServiceUrl, speechLiveSettings.ConnectionTimeoutSeconds), new EndpointAddress(regionalServiceUrl));
            // WCF applies endpoint behaviors only when the client opens its channel, so the
            // behavior is attached here, before any call can be made.
            SELiveServiceClient.Endpoint.Behaviors.Add(endpointBehavior);
        }

        public SELiveServiceClient SELiveServiceClient { get; private set; }

        /// <summary>
        /// A controller for the cached account, calling as its stored user.
        /// </summary>
        public static AzureRegionalServiceController CreateInstance(LiveAccountCacheItem accountCacheItem, SpeechLiveDBSettings speechLiveSettings)
        {
            Trace.LogEnter(nameof(AzureRegionalServiceController), nameof(CreateInstance));

            // The credentials read from the cache item go into the message inspector, so each
            // request this controller sends gets the account header.
            var endpointBehavior = new ClientEndpointBehavior(new ClientMessageInspector(AccountInformationCollector.GetUserCredentialsFromLiveAccount(accountCacheItem)));
            return new AzureRegionalServiceController(accountCacheItem.RegionalServiceUrl, endpointBehavior, speechLiveSettings);
        }

        /// <summary>
        /// The blob the token names, reached with the token's shared access signature.
        /// </summary>
        public UnsealedCloudBlockBlob CreateSharedAccessSignatureBlob(FileTransferToken token)
        {
            Trace.LogEnter(nameof(AzureRegionalServiceController), nameof(CreateSharedAccessSignatureBlob), "BlobReference: {0}", token.BlobReference);

            // The container is addressed by the token's URL and authorized only by its signature,
            // so access is limited to what that signature grants.
            var container = new CloudBlobContainer(new Uri(token.ContainerUrl), new StorageCredentials(token.SharedAccessSignature));
            return new UnsealedCloudBlockBlob(container.GetBlockBlobReference(token.BlobReference));
        }

        public Stream OpenBlobStreamForWrite(UnsealedCloudBlockBlob blob)
        {
            Trace.LogEnter(nameof(AzureRegionalServiceController), nameof(OpenBlobStreamForWrite));
            // The caller owns the returned stream and must dispose it.
            return blob.OpenWrite();
        }

        public Stream OpenBlobStreamForRead(UnsealedCloudBlockBlob blob)
        {
            Trace.LogEnter(nameof(AzureRegionalServiceController), nameof(OpenBlobStreamForRead));
            return blob.OpenRead();
        }
    }
}
