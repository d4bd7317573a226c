using System.Runtime.Serialization;

namespace SpeechService.Common.Service.SELiveBroker
{
    /// <summary>
    /// One subscription (account): its name, the URL of its regional service and the session info
    /// that keys the encryption of its file transfers.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/SELive.SELiveBroker.Service")]
    public class SubscriptionContext
    {
        [DataMember]
        public int SubscriptionId { get; set; }
        [DataMember]
        public string SubscriptionName { get; set; }
        [DataMember]
        public string RegionalServiceBaseUrl { get; set; }
        [DataMember]
        public string SessionInfo { get; set; }
    }
}
