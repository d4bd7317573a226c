namespace SpeechService.Common.Data
{
    /// <summary>
    /// How DictationUri names the dictation; only a file path (UNC) is known.
    /// </summary>
    public enum SpeechServiceDictationReferenceType
    {
        FilePath
    }
}
