namespace Zentevik.GALNENIA.SpeechExec.DictController
{
    /// <summary>
    /// How a dictation is processed, stored by number in its XML ("DictationType").
    /// </summary>
    public enum DictationType
    {
        RealTime = 0,
        Asynchronous = 1,
        AsynchronousSemiBlocking = 2
    }
}
