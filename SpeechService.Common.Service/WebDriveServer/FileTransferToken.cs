using System;
using System.Runtime.Serialization;

namespace SpeechService.Common.Service.WebDriveServer
{
    /// <summary>
    /// Names one blob and grants access to it: the blob's container URL and a shared access signature for it.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/SELive.Service.Web.Common.Types")]
    public class FileTransferToken
    {
        [DataMember]
        public string BlobReference { get; set; }
        [DataMember]
        public string ContainerUrl { get; set; }
        [DataMember]
        public string SharedAccessSignature { get; set; }
    }
}
