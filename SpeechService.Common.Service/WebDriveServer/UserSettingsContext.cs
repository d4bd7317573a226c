using System;
using System.Runtime.Serialization;

namespace SpeechService.Common.Service.WebDriveServer
{
    /// <summary>
    /// The settings of a user in its account.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/SELive.Service.Web.Common.Types")]
    public class UserSettingsContext
    {
        [DataMember]
        public FolderConfigurationContext FolderConfiguration { get; set; }
    }
}
