using System;
using System.Runtime.Serialization;

namespace SpeechService.Common.Service.WebDriveServer
{
    /// <summary>
    /// A folder of the user; FolderType is a WebDriveFolderTypes value.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/SELive.Service.Web.Common.Types")]
    public class WebDriveFolder
    {
        [DataMember]
        public Guid FolderId { get; set; }
        [DataMember]
        public int FolderType { get; set; }
    }
}
