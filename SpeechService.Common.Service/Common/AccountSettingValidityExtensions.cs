/*
 * Maps an AccountSettingValidity that blocks a dictation to the SpeechLiveServiceRejectItem the
 * caller reports and stores. Each case gets a reject reason code of matching name and a fixed
 * English text.
 */
using SpeechService.Common.Service.LiveAccountManagement;
using Zentevik.GALNENIA.SpeechExec.Common.Enums;

namespace SpeechService.Common.Service.Common
{
    /// <summary>
    /// Turns a validity result into the reject reason reported to the client and written into the dictation.
    /// </summary>
    public static class AccountSettingValidityExtensions
    {
        /// <summary>
        /// The reject item for a blocking result; null for Valid.
        /// </summary>
        public static SpeechLiveServiceRejectItem ToSpeechLiveServiceRejectItem(this AccountSettingValidity validity)
        {
            // The ...ForGroup cases say the user's group lacks the feature, while the
            // ...ForService cases say the speech service as a whole lacks it. Each value maps to
            // exactly one reason code, so a blocking value added to the enum gives null here until
            // it gets its own case.
            switch (validity)
            {
                case AccountSettingValidity.ServiceNotEnabledForGroup:
                    return new SpeechLiveServiceRejectItem(SpeechLiveServiceRejectReasonCode.SESrvErrorServiceNotEnabledForGroup, "The speech service is not enabled for the user's group.");
                case AccountSettingValidity.TSNotEnabledForGroup:
                    return new SpeechLiveServiceRejectItem(SpeechLiveServiceRejectReasonCode.SESrvErrorTSNotEnabledForGroup, "The transcription service is not enabled for the user's group.");
                case AccountSettingValidity.TSMultiSpeakerNotEnabledForGroup:
                    return new SpeechLiveServiceRejectItem(SpeechLiveServiceRejectReasonCode.SESrvErrorTSMultiSpeakerNotEnabledForGroup, "Multi-speaker transcription is not enabled for the user's group.");
                case AccountSettingValidity.SRNotEnabledForGroup:
                    return new SpeechLiveServiceRejectItem(SpeechLiveServiceRejectReasonCode.SESrvErrorSRNotEnabledForGroup, "Speech recognition in this language is not enabled for the user's group.");
                case AccountSettingValidity.TSNotEnabledForService:
                    return new SpeechLiveServiceRejectItem(SpeechLiveServiceRejectReasonCode.SESrvErrorTSNotEnabledForService, "The transcription service is not enabled for the speech service.");
                case AccountSettingValidity.TSMultiSpeakerNotEnabledForService:
                    return new SpeechLiveServiceRejectItem(SpeechLiveServiceRejectReasonCode.SESrvErrorTSMultiSpeakerNotEnabledForService, "Multi-speaker transcription is not enabled for the speech service.");
                case AccountSettingValidity.SRNotEnabledForService:
                    return new SpeechLiveServiceRejectItem(SpeechLiveServiceRejectReasonCode.SESrvErrorSRNotEnabledForService, "Speech recognition in this language is not enabled for the speech service.");
                // Valid and every value without a case fall through to null, so the result alone
                // cannot tell an unlisted blocking value from Valid.
                default:
                    return null;
            }
        }
    }
}
