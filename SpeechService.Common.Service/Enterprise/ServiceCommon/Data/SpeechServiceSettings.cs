using System.Collections.Generic;

namespace Enterprise.ServiceCommon.Data
{
    /// <summary>
    /// Speech service switches and allowed SR languages, of an enterprise group or of the whole service.
    /// </summary>
    public class SpeechServiceSettings
    {
        public bool IsSpeechServiceEnabled { get; set; }
        public bool IsTSEnabled { get; set; }
        public bool IsMultiSpeakerTSEnabled { get; set; }
        public bool IsSREnabled { get; set; }
        public List<string> AllowedSRLanguageCodes { get; set; } = new List<string>();
    }
}
