using System;
using System.Runtime.Serialization;

namespace SpeechService.Common.Service.WebDriveServer
{
    /// <summary>
    /// The files of a dictation that differ on the server from the ones named.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/SELive.Service.Web.Common.Types")]
    public class DictationChangesContext
    {
        [DataMember]
        public WebDriveFileInfoWithDictationId[] FilesToDownload { get; set; }
    }
}
