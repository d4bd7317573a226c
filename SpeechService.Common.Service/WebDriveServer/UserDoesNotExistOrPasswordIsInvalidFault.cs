using System.Runtime.Serialization;

namespace SpeechService.Common.Service.WebDriveServer
{
    /// <summary>
    /// Fault detail: the account header names no user or a wrong password.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/SpExec.WebDrive.WebRole.Service.Faults.Authentication")]
    public class UserDoesNotExistOrPasswordIsInvalidFault
    {
    }
}
