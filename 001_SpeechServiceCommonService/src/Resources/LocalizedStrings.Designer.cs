namespace SpeechService.Common.Service.Resources
{
    /// <summary>
    /// E-mail texts and error reasons, in English and German; placeholders are written {Name} and filled by StringFormatHelper.
    /// </summary>
    public class LocalizedStrings
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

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
                    resourceMan = new global::System.Resources.ResourceManager("SpeechService.Common.Service.src.Resources.LocalizedStrings", typeof(LocalizedStrings).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Overrides the current thread's CurrentUICulture for lookups through this class.
        /// </summary>
        public static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        /// <summary>
        /// Looks up a localized string similar to SpeechLive service: the document for {DictationAudioFileName} could not be attached.
        /// </summary>
        public static string AttachFailedEmailSubject
        {
            get
            {
                return ResourceManager.GetString("AttachFailedEmailSubject", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to The transcription result of the dictation {DictationAudioFileName} was received from the SpeechLive account {LiveAccountName} (ID {LiveAccountID}), but it could not be attached to the dictation in three attempts.  Reason: {ErrorReason}  If the received document is attached to this e-mail, please attach it to the dictation by hand..
        /// </summary>
        public static string AttachFailedEmailBody
        {
            get
            {
                return ResourceManager.GetString("AttachFailedEmailBody", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to The dictation no longer exists in its local folder..
        /// </summary>
        public static string AttachFailedReasonLocalDictationDoesNotExist
        {
            get
            {
                return ResourceManager.GetString("AttachFailedReasonLocalDictationDoesNotExist", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to The dictation could not be copied..
        /// </summary>
        public static string AttachFailedReasonCannotCopyDictation
        {
            get
            {
                return ResourceManager.GetString("AttachFailedReasonCannotCopyDictation", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to SpeechLive service: the document for {DictationAudioFileName} could not be downloaded.
        /// </summary>
        public static string DownloadFailedEmailSubject
        {
            get
            {
                return ResourceManager.GetString("DownloadFailedEmailSubject", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to The transcription result of the dictation {DictationAudioFileName} could not be downloaded from the SpeechLive account {LiveAccountName} (ID {LiveAccountID}) in three attempts.  Error code: {DownloadErrorCode} Error: {DownloadErrorText}.
        /// </summary>
        public static string DownloadFailedEmailBody
        {
            get
            {
                return ResourceManager.GetString("DownloadFailedEmailBody", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to SpeechLive service: the dictation {DictationAudioFileName} could not be uploaded.
        /// </summary>
        public static string UploadFailedEmailSubject
        {
            get
            {
                return ResourceManager.GetString("UploadFailedEmailSubject", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to The dictation {DictationAudioFileName} could not be uploaded to SpeechLive in three attempts.  Error code: {UploadErrorCode} Error: {UploadErrorText}.
        /// </summary>
        public static string UploadFailedEmailBody
        {
            get
            {
                return ResourceManager.GetString("UploadFailedEmailBody", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to The SpeechLive account refused the request (wrong credentials, missing folder, suspended or cancelled subscription, or the dictation was changed or deleted on the server)..
        /// </summary>
        public static string EmailError_SpeechLive_Account
        {
            get
            {
                return ResourceManager.GetString("EmailError_SpeechLive_Account", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to SpeechLive reported an unexpected error..
        /// </summary>
        public static string EmailError_SpeechLive_Other
        {
            get
            {
                return ResourceManager.GetString("EmailError_SpeechLive_Other", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to The speech service could not process the dictation locally (a file or the account information is missing)..
        /// </summary>
        public static string EmailError_SpeechLiveService_Process
        {
            get
            {
                return ResourceManager.GetString("EmailError_SpeechLiveService_Process", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to An unexpected error occurred in the speech service..
        /// </summary>
        public static string EmailError_SpeechLiveService_Other
        {
            get
            {
                return ResourceManager.GetString("EmailError_SpeechLiveService_Other", resourceCulture);
            }
        }
    }
}
