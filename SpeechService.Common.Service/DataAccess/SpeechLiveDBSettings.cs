/*
 * Holds a broker URL and a connection timeout in seconds.
 */
namespace SpeechService.Common.Service.DataAccess
{
    public class SpeechLiveDBSettings
    {
        public string BrokerUrl { get; set; }
        public int ConnectionTimeoutSeconds { get; set; }
    }
}
