namespace Zentevik.GALNENIA.SpeechExec.Common.Enums
{
    /// <summary>
    /// Why a dictation was rejected or dequeued; stored by number in the dictation XML
    /// (SELiveLastDictationErrorCode). SpeechLive's own error codes are cast to it unchanged.
    /// </summary>
    public enum SpeechLiveServiceRejectReasonCode
    {
        None = 0,
        SESrvErrorServiceNotEnabledForGroup = 1001,
        SESrvErrorTSNotEnabledForGroup = 1002,
        SESrvErrorTSMultiSpeakerNotEnabledForGroup = 1003,
        SESrvErrorSRNotEnabledForGroup = 1004,
        SESrvErrorTSNotEnabledForService = 1005,
        SESrvErrorTSMultiSpeakerNotEnabledForService = 1006,
        SESrvErrorSRNotEnabledForService = 1007,
        SESrvErrorAutoDequeueTooLongInDownloadQueue = 1008,
        SESrvErrorAutoDequeueDictationWasDeletedFromSpeechLive = 1009
    }
}
