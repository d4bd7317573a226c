/*
 * Plain data holder for one account's cached values, a session string and a cache state. Every
 * member is an unchecked auto-property. Until assigned, numbers are 0, flags are false, references
 * are null and FinishedFolderID is Guid.Empty.
 */
namespace SpeechService.Common.Service.DataAccess
{
    using System;
    using Common;

    public class LiveAccountCacheItem
    {
        // Account properties
        public int AccountID { get; set; }
        public string AccountName { get; set; }
        public string RegionalServiceUrl { get; set; }
        public bool TSEnabled { get; set; }
        public bool TSMultiSpeakerEnabled { get; set; }
        public string TSLanguage { get; set; }
        public bool NDEVEnabled { get; set; }
        public string[] SupportedNDEVLanguages { get; set; }
        public string[] PreferredNDEVLanguages { get; set; }
        public Guid FinishedFolderID { get; set; }

        // Session stuff
        public string SessionInfo { get; set; }

        // Enterprise stuff - state
        public LiveAccountCacheItemState State { get; set; }
    }
}
