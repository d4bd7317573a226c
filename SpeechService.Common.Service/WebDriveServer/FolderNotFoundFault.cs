using System.Runtime.Serialization;

namespace SpeechService.Common.Service.WebDriveServer
{
    /// <summary>
    /// Fault detail: the folder is not one of the user's folders.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/SpExec.WebDrive.WebRole.Service.Faults")]
    public class FolderNotFoundFault
    {
    }
}
