namespace SpeechService.Common.Service.Resources
{
    /// <summary>
    /// E-mail texts and error reasons, in English and German; placeholders are written {Name} and filled by StringFormatHelper.
    /// </summary>
    public class LocalizedStrings
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal LocalizedStrings()
        {
        }

        /// <summary>
        /// The cached ResourceManager of this resource.
        /// </summary>
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("SpeechService.Common.Service.Resources.LocalizedStrings", typeof(LocalizedStrings).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Looks up a localized string similar to The SpeechLive account refused the request (wrong credentials, missing folder, suspended or cancelled subscription, or the dictation was changed or deleted on the server)..
        /// </summary>
        public static string EmailError_SpeechLive_Account
        {
            get
            {
                return ResourceManager.GetString("EmailError_SpeechLive_Account");
            }
        }

        /// <summary>
        /// Looks up a localized string similar to SpeechLive reported an unexpected error..
        /// </summary>
        public static string EmailError_SpeechLive_Other
        {
            get
            {
                return ResourceManager.GetString("EmailError_SpeechLive_Other");
            }
        }

        /// <summary>
        /// Looks up a localized string similar to The speech service could not process the dictation locally (a file or the account information is missing)..
        /// </summary>
        public static string EmailError_SpeechLiveService_Process
        {
            get
            {
                return ResourceManager.GetString("EmailError_SpeechLiveService_Process");
            }
        }

        /// <summary>
        /// Looks up a localized string similar to An unexpected error occurred in the speech service..
        /// </summary>
        public static string EmailError_SpeechLiveService_Other
        {
            get
            {
                return ResourceManager.GetString("EmailError_SpeechLiveService_Other");
            }
        }
    }
}
