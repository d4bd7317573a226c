namespace Zentevik.GALNENIA.SpeechExec.DictController
{
    /// <summary>
    /// Speakers in a dictation sent for transcription; more than Unknown_One needs multi-speaker transcription.
    /// </summary>
    public enum NumberOfSpeakers
    {
        Unknown_One = 1,
        Two = 2,
        Three = 3,
        FourOrMore = 4
    }
}
