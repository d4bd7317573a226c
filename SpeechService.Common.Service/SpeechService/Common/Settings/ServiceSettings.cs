/*
 * Holds the service-wide flags, the root path and the recall grace period;
 * ConfigurationSettingValidator rejects a negative grace period.
 */
using System.Collections.Generic;

namespace SpeechService.Common.Settings
{
    /// <summary>
    /// The service wide settings (the "Service.*" settings).
    /// </summary>
    public class ServiceSettings
    {
        public string SEERootPath { get; set; }
        public bool IsTranscriptionServiceEnabled { get; set; }
        public bool IsTranscriptionServiceMultiSpeakerEnabled { get; set; }
        public bool IsSpeechRecognitionServiceEnabled { get; set; }
        /// <summary>
        /// Starts as an empty list rather than null.
        /// </summary>
        public List<NdevLanguage> NdevAllowedLanguages { get; set; } = new List<NdevLanguage>();
        public int DictationRecallGracePeriodMinutes { get; set; }
    }
}
