using System.Runtime.Serialization;

namespace SpeechService.Common.Service.SELiveBroker
{
    /// <summary>
    /// Fault detail: more than one activation record matches.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/SELive.SELiveBroker.Service.Faults")]
    public class MultipleActivationRecordFault
    {
    }
}
