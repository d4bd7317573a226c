using System.Runtime.Serialization;

namespace SpeechService.Common.Service.SELiveBroker
{
    /// <summary>
    /// The subscriptions a user belongs to.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/SELive.SELiveBroker.Service")]
    public class SubscriptionListContext
    {
        [DataMember]
        public SubscriptionContext[] AssociatedSubscriptions { get; set; }
    }
}
