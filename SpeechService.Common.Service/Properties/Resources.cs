using System.Resources;

namespace SpeechService.Common.Service.Properties
{
    /// <summary>
    /// The resources of Resources.resx: SpeechService_initial is
    /// the text of SpeechService_initial.sql.
    /// </summary>
    public static class Resources
    {
        private static ResourceManager _resourceManager;

        public static ResourceManager ResourceManager => _resourceManager ?? (_resourceManager = new ResourceManager("SpeechService.Common.Service.Properties.Resources", typeof(Resources).Assembly));

        /// <summary>
        /// The script that creates the initial database schema.
        /// </summary>
        public static string SpeechService_initial => ResourceManager.GetString("SpeechService_initial");
    }
}
