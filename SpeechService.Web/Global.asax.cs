using Zentevik.GALNENIA.SpeechExec.Common.Utility;
using Zentevik.GALNENIA.SpeechExec;
using System;
using System.Web.Http;
using SpeechService.Common.Service.Startup;
using SpeechService.Impl;

namespace SpeechService.Web
{
    /// <summary>
    /// Web service application entry.
    /// </summary>
    public class WebApiApplication : System.Web.HttpApplication
    {
        /// <summary>
        /// Passed as a callback to the configuration checker, so the pinger starts only when that
        /// checker calls it, not directly from Application_Start.
        /// </summary>
        private void ServiceStartup()
        {
            Trace.LogEnter(nameof(WebApiApplication), nameof(ServiceStartup));

            // Start idle-connection-pinger
            TaskHelper.StartPinger();
        }

        /// <summary>
        /// Eventhandler of application start
        /// </summary>
        protected void Application_Start()
        {
            Trace.LogEnter(nameof(WebApiApplication), nameof(Application_Start));

            // Routes must be registered before the purger and configuration checker start, so that
            // no request arrives while the route table is empty.
            GlobalConfiguration.Configure(WebApiConfig.Register);

            // Start background purger
            BackgroundPurgeHelper.Initialize();

            // Check SE web.config you must re-cycle the web app pool to reload all slots each time
            StartupHandler.StartConfigurationChecker(ServiceStartup);
        }

        /// <summary>
        /// Eventhandler of application end
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Application_End(object sender, EventArgs e)
        {
            // Only the purger is stopped here; nothing shown stops the pinger or the configuration
            // checker.
            Trace.LogEnter(nameof(WebApiApplication), nameof(Application_End));

            // Stop background purger
            BackgroundPurgeHelper.Deinitialize();
        }
    }
}
