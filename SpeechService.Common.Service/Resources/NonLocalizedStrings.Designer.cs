namespace SpeechService.Common.Service.Resources
{
    /// <summary>
    /// Error texts written into dictations and logs, English only; {0} is filled by string.Format.
    /// </summary>
    public class NonLocalizedStrings
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal NonLocalizedStrings()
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
                    resourceMan = new global::System.Resources.ResourceManager("SpeechService.Common.Service.Resources.NonLocalizedStrings", typeof(NonLocalizedStrings).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Looks up a localized string similar to The dictation was deleted from SpeechLive, so it was taken out of the queue..
        /// </summary>
        public static string ErrorAutoDequeueDictationWasDeletedFromSpeechLive
        {
            get
            {
                return ResourceManager.GetString("ErrorAutoDequeueDictationWasDeletedFromSpeechLive");
            }
        }

        /// <summary>
        /// Looks up a localized string similar to The dictation waited more than {0} days for its result, so it was taken out of the queue..
        /// </summary>
        public static string ErrorAutoDequeueTooLongInDownloadQueue
        {
            get
            {
                return ResourceManager.GetString("ErrorAutoDequeueTooLongInDownloadQueue");
            }
        }

        /// <summary>
        /// Looks up a localized string similar to The content of {0} was corrupted during the upload. Please send the dictation again..
        /// </summary>
        public static string ErrorCorruptedHashMessage
        {
            get
            {
                return ResourceManager.GetString("ErrorCorruptedHashMessage");
            }
        }

        /// <summary>
        /// Looks up a localized string similar to The dictation is encrypted and cannot be sent to the speech service..
        /// </summary>
        public static string ErrorQueueProcessingDictationIsEncrypted
        {
            get
            {
                return ResourceManager.GetString("ErrorQueueProcessingDictationIsEncrypted");
            }
        }
    }
}
