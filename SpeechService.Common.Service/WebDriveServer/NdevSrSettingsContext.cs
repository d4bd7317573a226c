using System;
using System.Runtime.Serialization;

namespace SpeechService.Common.Service.WebDriveServer
{
    /// <summary>
    /// The speech recognition settings of the account; the language lists are separated by semicolons.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/SELive.Service.Web.Common.Types")]
    public class NdevSrSettingsContext
    {
        [DataMember]
        public bool IsNdevSrEnabled { get; set; }
        [DataMember]
        public string SupportedNdevLanguageCodes { get; set; }
        [DataMember]
        public string PreferredNdevLanguageCodes { get; set; }
    }
}
