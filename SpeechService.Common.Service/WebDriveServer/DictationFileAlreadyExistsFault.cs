using System.Runtime.Serialization;

namespace SpeechService.Common.Service.WebDriveServer
{
    /// <summary>
    /// Fault detail: a dictation with that ID or file name is already in the folder.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/SpExec.WebDrive.WebRole.Service.Faults")]
    public class DictationFileAlreadyExistsFault
    {
    }
}
