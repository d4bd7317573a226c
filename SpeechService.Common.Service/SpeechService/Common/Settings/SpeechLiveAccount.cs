namespace SpeechService.Common.Settings
{
    /// <summary>
    /// A connected SpeechLive account: the login the client sends (password encrypted) and what
    /// SpeechLive reports about it.
    /// </summary>
    public class SpeechLiveAccount
    {
        public string ID { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public string Name { get; set; }
        public bool IsTranscriptionServiceEnabled { get; set; }
        public bool IsTranscriptionServiceMultiSpeakerEnabled { get; set; }
        public bool IsSpeechRecognitionEnabled { get; set; }
        public string TranscriptionServiceLanguageCode { get; set; }
    }
}
