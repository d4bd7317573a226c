// A stand-in for the SpeechLive cloud: the data file it is started with.
using System.Collections.Generic;

namespace SpeechLive.StandIn
{
    /// <summary>
    /// Ports, blob storage, results folder (relative to the data file) and the subscriptions.
    /// </summary>
    public class StandInData
    {
        public int BrokerPort { get; set; } = 8731;
        public int RegionalPort { get; set; } = 8732;
        public string StorageConnectionString { get; set; } = "UseDevelopmentStorage=true";
        public string Container { get; set; } = "speechlive";
        public string ResultsFolder { get; set; } = "results";
        public List<Subscription> Subscriptions { get; set; } = new List<Subscription>();
    }
}
