namespace SpeechService.Common.Data
{
    /// <summary>
    /// The kind of a queued dictation; only audio dictations are known.
    /// </summary>
    public enum SpeechServiceDictationType
    {
        Audio
    }
}
