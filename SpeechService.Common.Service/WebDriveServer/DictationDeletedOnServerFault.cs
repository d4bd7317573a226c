using System.Runtime.Serialization;

namespace SpeechService.Common.Service.WebDriveServer
{
    /// <summary>
    /// Fault detail: the dictation is no longer on the server.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/SpExec.WebDrive.WebRole.Service.Faults")]
    public class DictationDeletedOnServerFault
    {
    }
}
