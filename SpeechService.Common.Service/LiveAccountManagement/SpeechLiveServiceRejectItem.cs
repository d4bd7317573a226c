/*
 * Pairs a rejection reason code with its text. Both are set only in the constructor and have
 * private setters.
 */
using Zentevik.GALNENIA.SpeechExec.Common.Enums;

namespace SpeechService.Common.Service.LiveAccountManagement
{
    public class SpeechLiveServiceRejectItem
    {
        public SpeechLiveServiceRejectItem(SpeechLiveServiceRejectReasonCode errorCode, string errorText)
        {
            ErrorCode = errorCode;
            ErrorText = errorText;
        }

        public SpeechLiveServiceRejectReasonCode ErrorCode { get; private set; }
        public string ErrorText { get; private set; }
    }
}
