using System.Runtime.Serialization;

namespace SpeechService.Common.Service.WebDriveServer
{
    /// <summary>
    /// Fault detail: a file of the dictation or its upload is missing.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/SpExec.WebDrive.WebRole.Service.Faults")]
    public class DictationFileNotFoundFault
    {
    }
}
