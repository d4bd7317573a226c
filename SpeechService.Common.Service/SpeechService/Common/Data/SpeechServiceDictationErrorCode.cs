namespace SpeechService.Common.Data
{
    /// <summary>
    /// The sub code of a failed dictation request.
    /// </summary>
    public enum SpeechServiceDictationErrorCode
    {
        None,
        InvalidNewDictation,
        InvalidDictationID,
        UserUnauthorized,
        DictationFileNotAccessible,
        DictationXmlHashMismatch,
        DictationIsEncrypted,
        DictationSELiveSettingError,
        DictationAlreadyProcessed
    }
}
