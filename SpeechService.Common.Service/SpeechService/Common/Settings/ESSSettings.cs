/*
 * Groups all setting sections in one object. Every section starts as an empty instance except
 * DatabaseConnectionSettings, which stays null until set.
 */
namespace SpeechService.Common.Settings
{
    /// <summary>
    /// The whole configuration as GET /config returns it.
    /// </summary>
    public class ESSSettings
    {
        public ServiceInformation ServiceInformation { get; set; } = new ServiceInformation();
        public DatabaseConnectionSettings DatabaseConnectionSettings { get; set; }
        public ServiceSettings ServiceSettings { get; set; } = new ServiceSettings();
        public EmailNotificationSettings EmailNotificationSettings { get; set; } = new EmailNotificationSettings();
        public AccountSettings AccountSettings { get; set; } = new AccountSettings();
    }
}
