namespace Zentevik.GALNENIA.SpeechExec.DictController
{
    /// <summary>
    /// State of a dictation, stored by number in its XML ("Status") and reported by SpeechLive
    /// (Error = 2, DictationFinished = 5).
    /// </summary>
    public enum enDictationState
    {
        DictationUploaded = 1,
        Error = 2,
        DictationRejected = 3,
        AwaitingForDelete = 4,
        DictationFinished = 5,
        enDS_Received = 6,
        /// <summary>Queued for transcription (number of speakers checked).</summary>
        WaitingForTranscriptionExpectingAnswers = 7,
        QUEUED_FOR_TRANSCRIPTION = WaitingForTranscriptionExpectingAnswers,
        /// <summary>Queued for speech recognition (language checked).</summary>
        WaitingForTranscriptionExpectingOptionalReply = 8,
        QUEUED_FOR_SR = WaitingForTranscriptionExpectingOptionalReply
    }
}
