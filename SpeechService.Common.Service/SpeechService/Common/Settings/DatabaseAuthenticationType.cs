namespace SpeechService.Common.Settings
{
    /// <summary>
    /// How the service signs in to the database: as its own account or with user name and password.
    /// </summary>
    public enum DatabaseAuthenticationType
    {
        WindowsAuthentication,
        ActiveDirectoryPassword
    }
}
