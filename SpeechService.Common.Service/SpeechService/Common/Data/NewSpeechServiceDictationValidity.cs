namespace SpeechService.Common.Data
{
    /// <summary>
    /// The first fault found in a NewSpeechServiceDictation, or Ok.
    /// </summary>
    public enum NewSpeechServiceDictationValidity
    {
        Ok,
        InvalidDictationType,
        InvalidReferenceType,
        InvalidDictationUri,
        InvalidDictationID,
        InvalidRequestedState,
        InvalidLanguageCode6Char,
        InvalidNumberOfSpeakers,
        InvalidHash
    }
}
