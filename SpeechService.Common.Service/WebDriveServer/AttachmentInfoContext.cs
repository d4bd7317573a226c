using System;
using System.Runtime.Serialization;

namespace SpeechService.Common.Service.WebDriveServer
{
    /// <summary>
    /// The attachment (transcribed document) of a dictation and the token to download it.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/SELive.Service.Web.Common.Types")]
    public class AttachmentInfoContext
    {
        [DataMember]
        public string FileName { get; set; }
        [DataMember]
        public FileTransferToken FileTransferToken { get; set; }
    }
}
