using System;
using System.Runtime.Serialization;

namespace SpeechService.Common.Service.WebDriveServer
{
    /// <summary>
    /// The states of the dictations asked for; unknown ones are left out.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/SELive.Service.Web.Common.Types")]
    public class DictationsInfoContext
    {
        [DataMember]
        public DictationInfo[] DictationInfos { get; set; }
    }
}
