/*
 * Hosts a ServiceRunner as a Windows service. OnStart creates and starts a new runner, OnStop and
 * OnShutdown stop it, and each of these logs its entry through the SpeechExec trace. A failed
 * start is logged, and the service then stops itself rather than stay running without a working
 * runner.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.ServiceProcess;
using Zentevik.GALNENIA.SpeechExec;

namespace SpeechService.SpeechLiveServiceConnector
{
    public class SpeechLiveService : ServiceBase
    {
        /// <summary>
        /// Stays null until OnStart runs, which is why OnStop checks it before use.
        /// </summary>
        private ServiceRunner _serviceRunner;

        private IContainer components;

        public SpeechLiveService()
        {
			Zentevik.GALNENIA.SpeechExec.Trace.LogEnter("SpeechLiveService", "SpeechLiveService");
			InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            Zentevik.GALNENIA.SpeechExec.Trace.LogEnter(GetType().Name, MethodBase.GetCurrentMethod().Name);
			
            _serviceRunner = new ServiceRunner();
            try
            {
                _serviceRunner.Start();
            }
            catch (Exception ex)
            {
                Zentevik.GALNENIA.SpeechExec.Trace.LogError(ex);
                // Stop leads to OnStop, which calls Stop on the runner whose start just failed;
                // any exception from that call is caught and logged there.
                Stop();
            }
        }

        protected override void OnStop()
        {
			Zentevik.GALNENIA.SpeechExec.Trace.LogEnter(GetType().Name, MethodBase.GetCurrentMethod().Name);

            if (_serviceRunner != null)
            {
                try
                {
                    _serviceRunner.Stop();
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and swallowed so that stopping or shutdown still
                    // completes.
                    Zentevik.GALNENIA.SpeechExec.Trace.LogError(ex);
                }
            }
        }

        protected override void OnShutdown()
        {
			Zentevik.GALNENIA.SpeechExec.Trace.LogEnter(GetType().Name, MethodBase.GetCurrentMethod().Name);
			// Shutdown reuses the stop path, so the runner is also stopped when the machine shuts
			// down.
			OnStop();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// This is designer generated code
        /// </summary>
        private void InitializeComponent()
        {
            this.ServiceName = "SpeechLiveService";
        }
    }
}
