using System.Runtime.Serialization;

namespace SpeechService.Common.Service.SELiveBroker
{
    /// <summary>
    /// The subscription found for an activation record.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/SELive.SELiveBroker.Service")]
    public class PreActivationDetailsContext
    {
    }
}
