using System;
using System.Runtime.Serialization;

namespace SpeechService.Common.Service.WebDriveServer
{
    /// <summary>
    /// The dictation's property (.xml) file, with the ID of the dictation.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/SELive.Service.Web.Common.Types")]
    public class WebDriveFileInfoWithDictationId : WebDriveFileInfoWithHash
    {
        [DataMember]
        public Guid DictationId { get; set; }
    }
}
