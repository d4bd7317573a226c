/*
 * The data contract for a dictation's server-side state as the regional service returns it over
 * WCF.
 */
using System;
using System.Runtime.Serialization;

namespace SpeechService.Common.Service.WebDriveServer
{
    /// <summary>
    /// The server's state of a dictation; State is an enDictationState value.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/SELive.Service.Web.Common.Types")]
    public class DictationInfo
    {
        /// <summary>
        /// The contract namespace above must match the server's, or the serializer will not map the
        /// reply onto this type.
        /// </summary>
        [DataMember]
        public Guid ID { get; set; }
        [DataMember]
        public int State { get; set; }
        [DataMember]
        public bool HasAttachment { get; set; }
        [DataMember]
        public string TransJobID { get; set; }
        [DataMember]
        public int LastErrorCode { get; set; }
        [DataMember]
        public string LastErrorText { get; set; }
    }
}
