// A stand-in for the SpeechLive cloud: hosts the broker and the regional service on 127.0.0.1.
using SpeechService.Common.Service.SELiveBroker;
using SpeechService.Common.Service.WebDriveServer;
using System;
using System.IO;
using System.ServiceModel;
using System.Threading;

namespace SpeechLive.StandIn
{
    /// <summary>
    /// Usage: SpeechLive.exe [data file (default speechlive.json beside the program)].
    /// Runs until it is killed.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Builds the store, opens the broker and regional hosts on the data file's ports with one
        /// shared binding, then runs PickUpResults every two seconds while blocking forever.
        /// </summary>
        public static void Main(string[] args)
        {
            string dataFile = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "speechlive.json"));
            var store = new DictationStore(dataFile);
            string brokerUrl = $"http://127.0.0.1:{store.Data.BrokerPort}/broker";
            string regionalUrl = $"http://127.0.0.1:{store.Data.RegionalPort}/regional";
            var binding = new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue, HostNameComparisonMode = HostNameComparisonMode.Exact };

            var brokerHost = new ServiceHost(new BrokerService(store, regionalUrl));
            brokerHost.AddServiceEndpoint(typeof(ISELiveBroker), binding, brokerUrl);
            brokerHost.Open();
            var regionalHost = new ServiceHost(new RegionalService(store));
            regionalHost.AddServiceEndpoint(typeof(ISELiveService), binding, regionalUrl);
            regionalHost.Open();

            using (new Timer(_ => store.PickUpResults(), null, 0, 2000))
            {
                Console.WriteLine($"SpeechLive stand-in: broker {brokerUrl}, regional service {regionalUrl}, results folder {store.ResultsFolder}, blobs {store.Container.Uri}");
                new ManualResetEvent(false).WaitOne();
            }
        }
    }
}
