using System.Runtime.Serialization;

namespace SpeechService.Common.Service.SELiveBroker
{
    /// <summary>
    /// Fault detail: the e-mail and password do not match a user.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/SELive.SELiveBroker.Service.Faults")]
    public class AuthenticationFault
    {
    }
}
