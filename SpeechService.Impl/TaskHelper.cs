namespace SpeechService.Impl
{
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Web.Hosting;
    using Microsoft.Web.Administration;
    using Zentevik.GALNENIA.SpeechExec.Common.Utility;
    
    /// <summary>
    /// Helper for starting background tasks.
    /// </summary>
    public class TaskHelper
    {
        /// <summary>
        /// Starts the pinger.
        /// </summary>
        public static void StartPinger()
        {
            Zentevik.GALNENIA.SpeechExec.Trace.LogEnter(nameof(TaskHelper), nameof(StartPinger));
            // The task never completes or observes cancellation, so each call adds another loop
            // that pings every minute until the process ends.
            var task = new Task(
                () =>
                    {
                        while (true)
                        {
                            try
                            {
                                // A fresh ServerManager each round picks up binding changes made
                                // while the service runs.
                                using (ServerManager serverManager = new ServerManager())
                                {
                                    var siteName = HostingEnvironment.ApplicationHost.GetSiteName();
                                    foreach (var binding in serverManager.Sites[siteName].Bindings.Where(b => b.Protocol == "http" || b.Protocol == "https"))
                                    {
                                        // Every HTTP and HTTPS binding is pinged on localhost with
                                        // its own protocol and port, so an HTTPS binding is checked
                                        // over HTTPS; the body is written empty.
                                        WebApiHelper.Post($"{binding.Protocol}://localhost:{binding.EndPoint.Port}{HostingEnvironment.ApplicationVirtualPath}/health", 30, true, request =>
                                            {
                                                using (var stream = request.GetRequestStream())
                                                {
                                                    stream.Write(new byte[] { }, 0, 0);
                                                }
                                            });
                                    }
                                }
                            }
                            catch
                            {
                                // Ignore exceptions since already logged in WebApiHelper
                            }

                            // The catch swallows every failure, including a missing site name, so
                            // the loop keeps going and waits a minute either way.
                            Thread.Sleep(60 * 1000);
                        }
                        
                        // ReSharper disable once FunctionNeverReturns
                    },
                TaskCreationOptions.LongRunning);
            task.Start();
        }
    }
}
