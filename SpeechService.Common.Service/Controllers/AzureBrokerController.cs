using SpeechService.Common.Service.DataAccess;
using SpeechService.Common.Service.SELiveBroker;
using System;
using System.ServiceModel;
using Zentevik.GALNENIA.SpeechExec;

namespace SpeechService.Common.Service.Controllers
{
    /// <summary>
    /// Client of the SpeechLive broker at the configured broker URL.
    /// </summary>
    public class AzureBrokerController
    {
        public AzureBrokerController(SpeechLiveDBSettings speechLiveSettings)
        {
            Trace.LogEnter(nameof(AzureBrokerController), nameof(AzureBrokerController), "BrokerUrl: {0}", speechLiveSettings.BrokerUrl);

            var factory = new ChannelFactory<ISELiveBroker>(CreateBinding(speechLiveSettings.BrokerUrl, speechLiveSettings.ConnectionTimeoutSeconds), new EndpointAddress(speechLiveSettings.BrokerUrl));
            SELiveBrokerClient = factory.CreateChannel();
        }

        public ISELiveBroker SELiveBrokerClient { get; private set; }

        /// <summary>
        /// BasicHttpBinding for a SpeechLive URL: transport security for https, the connection
        /// timeout (seconds, when set) for opening and sending.
        /// </summary>
        internal static BasicHttpBinding CreateBinding(string url, int connectionTimeoutSeconds)
        {
            var binding = new BasicHttpBinding(url.StartsWith("https", StringComparison.OrdinalIgnoreCase) ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
            binding.MaxReceivedMessageSize = int.MaxValue;
            if (connectionTimeoutSeconds > 0)
            {
                binding.OpenTimeout = binding.SendTimeout = TimeSpan.FromSeconds(connectionTimeoutSeconds);
            }
            return binding;
        }
    }
}
