/*
 * Data contract carrying a user's folders as an array of WebDriveFolder, serialized under the
 * SELive common types namespace.
 */
using System;
using System.Runtime.Serialization;

namespace SpeechService.Common.Service.WebDriveServer
{
    /// <summary>
    /// The folders of a user.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/SELive.Service.Web.Common.Types")]
    public class FolderConfigurationContext
    {
        [DataMember]
        public WebDriveFolder[] Folders { get; set; }
    }
}
