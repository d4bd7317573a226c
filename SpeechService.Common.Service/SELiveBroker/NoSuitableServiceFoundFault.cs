using System.Runtime.Serialization;

namespace SpeechService.Common.Service.SELiveBroker
{
    /// <summary>
    /// Fault detail: no regional service serves the subscription.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/SELive.SELiveBroker.Service.Faults")]
    public class NoSuitableServiceFoundFault
    {
    }
}
