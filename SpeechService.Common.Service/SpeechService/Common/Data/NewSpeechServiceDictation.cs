using System;

namespace SpeechService.Common.Data
{
    /// <summary>
    /// A dictation a client queues: where it lies, the hash of its XML, the state it asks for and
    /// its speech settings.
    /// </summary>
    public class NewSpeechServiceDictation
    {
        public Guid DictationID { get; set; }
        public string DictationUri { get; set; }
        public SpeechServiceDictationType DictationType { get; set; }
        public SpeechServiceDictationReferenceType DictationReferenceType { get; set; }
        public SpeechServiceClientType ClientType { get; set; }
        public int RequestedState { get; set; }
        public string LanguageCode6Char { get; set; }
        public int NumberOfSpeakers { get; set; }
        public string LocalHashInBase64 { get; set; }
    }
}
