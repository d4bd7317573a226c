namespace SpeechService.Common.Data
{
    /// <summary>
    /// The JSON body of a failed dictation request: HTTP status, sub code, text and incident number.
    /// </summary>
    public class SpeechServiceDictationResult
    {
        public int ResultCode { get; set; }
        public int ResultSubCode { get; set; }
        public string ResultText { get; set; }
        public string IncidentNumber { get; set; }
    }
}
