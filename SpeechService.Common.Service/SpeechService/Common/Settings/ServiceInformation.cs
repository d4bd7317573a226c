namespace SpeechService.Common.Settings
{
    /// <summary>
    /// Facts about the running service reported with the configuration.
    /// </summary>
    public class ServiceInformation
    {
        public string AppPoolIdentityAccount { get; set; }
        public bool IsDatabaseConfigured { get; set; }
        public bool CanConnectToDatabase { get; set; }
        public string LastConnectedBackgroundServiceAccount { get; set; }
    }
}
