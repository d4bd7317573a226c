using System.Runtime.Serialization;

namespace SpeechService.Common.Service.WebDriveServer
{
    /// <summary>
    /// Account data kept by the account management service.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/SELive.Service.Web.Common.Types")]
    public class AccountInfo
    {
    }
}
