namespace SpeechService.Common.Data
{
    /// <summary>
    /// The client program that queues a dictation.
    /// </summary>
    public enum SpeechServiceClientType
    {
        Undefined,
        SpeechClient,
        SpeechWorkflow,
        SpeechMobileApp,
        PathologyConnect
    }
}
