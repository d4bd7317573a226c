/*
 * Installs a Windows service: installation tools find this class through RunInstaller, and its
 * constructor registers a process installer and a service installer for them to run.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace SpeechService.SpeechLiveServiceConnector
{
	[RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private IContainer components;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            // The container is released only on explicit disposal, and only when one exists.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Account stays at its default, so null credentials make installation prompt for a user;
        /// the service starts automatically, delayed until after boot.
        /// </summary>
        private void InitializeComponent()
        {
            ServiceProcessInstaller serviceProcessInstaller = new ServiceProcessInstaller();
            ServiceInstaller serviceInstaller = new ServiceInstaller();
            // serviceProcessInstaller
            serviceProcessInstaller.Password = null;
            serviceProcessInstaller.Username = null;
            // serviceInstaller
            serviceInstaller.StartType = ServiceStartMode.Automatic;
            serviceInstaller.DelayedAutoStart = true;
            serviceInstaller.Description = "SpeechExec Enterprise SpeechLive Service";
            serviceInstaller.DisplayName = "SpeechExec Enterprise SpeechLive Service";
            serviceInstaller.ServiceName = "SpeechLiveService";
            // ProjectInstaller
            this.Installers.AddRange(new Installer[] {
            serviceProcessInstaller,
            serviceInstaller});
        }
    }
}
