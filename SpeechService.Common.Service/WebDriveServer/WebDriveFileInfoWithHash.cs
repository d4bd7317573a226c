using System;
using System.Runtime.Serialization;

namespace SpeechService.Common.Service.WebDriveServer
{
    /// <summary>
    /// A file of a dictation by name, hierarchy and hash; TransferId names its uploaded blob when it is uploaded.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/SELive.Service.Web.Common.Types")]
    public class WebDriveFileInfoWithHash
    {
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Hierarchy { get; set; }
        [DataMember]
        public byte[] Hash { get; set; }
        [DataMember]
        public string TransferId { get; set; }
    }
}
