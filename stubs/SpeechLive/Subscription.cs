// A stand-in for the SpeechLive cloud: one subscription (account) of the data file.
using System.Collections.Generic;

namespace SpeechLive.StandIn
{
    /// <summary>
    /// An account with its users and its transcription (TS) and speech recognition (SR) settings;
    /// an enterprise account's name ends in ".e".
    /// </summary>
    public class Subscription
    {
        public int SubscriptionId { get; set; }
        public string SubscriptionName { get; set; }
        public string SessionInfo { get; set; }
        public bool TSEnabled { get; set; }
        public bool TSMultiSpeakerEnabled { get; set; }
        public string TSLanguage { get; set; } = "";
        public bool SREnabled { get; set; }
        public string SRSupportedLanguages { get; set; } = "";
        public string SRPreferredLanguages { get; set; } = "";
        public List<User> Users { get; set; } = new List<User>();
    }
}
