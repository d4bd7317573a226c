/*
 * Carries transcription service account values. The two Is... flags are int rather than bool, the
 * credits are decimal, and nothing checks any of them.
 */
namespace SpeechService.Common.Service.DataAccess
{
    public class TranscriptionServiceAccountInfo
    {
        public int IsTranscriptionServiceEnabled { get; set; }
        public string DefaultTranscriptionServiceLanguageCode { get; set; }
        public decimal CurrentTranscriptionServiceCredit { get; set; }
        public decimal MaxTranscriptionServiceCredit { get; set; }
        public string DefaultTranscriptionServiceVocabulary { get; set; }
        public short MinutesNeeded { get; set; }
        public int IsMultiSpeakerTranscriptionEnabled { get; set; }
    }
}
