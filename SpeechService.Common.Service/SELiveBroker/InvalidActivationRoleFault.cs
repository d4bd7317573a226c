using System.Runtime.Serialization;

namespace SpeechService.Common.Service.SELiveBroker
{
    /// <summary>
    /// Fault detail: the activation record is for another role.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/SELive.SELiveBroker.Service.Faults")]
    public class InvalidActivationRoleFault
    {
    }
}
