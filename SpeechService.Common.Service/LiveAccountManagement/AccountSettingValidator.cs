/*
 * Checks a group or service speech-service configuration against a dictation waiting in a queue,
 * and returns the first setting that blocks it or Valid. The service-wide switch is tested first.
 * After that, the dictation state selects either the transcription checks or the
 * speech-recognition checks.
 */
using Zentevik.GALNENIA.SpeechExec;
using Zentevik.GALNENIA.SpeechExec.DictController;
using SpeechService.Common.Service.Common;
using System.Linq;

namespace SpeechService.Common.Service.LiveAccountManagement
{
    public class AccountSettingValidator
    {
        public AccountSettingValidator()
        {
            Trace.LogEnter($"{nameof(AccountSettingValidator)}", $"{nameof(AccountSettingValidator)}");
        }

        /// <summary>
        /// Returns the first reason the settings forbid processing a dictation in the given state.
        /// isGroupSetting only picks between the group and service variants of each
        /// result.
        /// </summary>
        public AccountSettingValidity IsValid(Enterprise.ServiceCommon.Data.SpeechServiceSettings speechServiceSettings, bool isGroupSetting, enDictationState state, NumberOfSpeakers numberOfSpeakers, string seLiveLanguageCode6Char)
        {
            Trace.LogEnter($"{nameof(AccountSettingValidator)}", $"{nameof(IsValid)}");

            AccountSettingValidity validity = AccountSettingValidity.Valid;

            if (!speechServiceSettings.IsSpeechServiceEnabled)
            {
                // A disabled service reports ServiceNotEnabledForGroup whatever the value of
                // isGroupSetting.
                validity = AccountSettingValidity.ServiceNotEnabledForGroup;
            }
            else
            {
                switch (state)
                {
                    case enDictationState.QUEUED_FOR_TRANSCRIPTION:
                        if (!speechServiceSettings.IsTSEnabled)
                        {
                            validity = isGroupSetting ? AccountSettingValidity.TSNotEnabledForGroup : AccountSettingValidity.TSNotEnabledForService;
                        }
                        else
                        {
                            // Any speaker count ordered above Unknown_One needs multi-speaker
                            // transcription enabled. Otherwise the result is the multi-speaker
                            // rejection.
                            if (numberOfSpeakers > NumberOfSpeakers.Unknown_One && !speechServiceSettings.IsMultiSpeakerTSEnabled)
                            {
                                validity = isGroupSetting ? AccountSettingValidity.TSMultiSpeakerNotEnabledForGroup : AccountSettingValidity.TSMultiSpeakerNotEnabledForService;
                            }
                        }
                        break;
                    case enDictationState.QUEUED_FOR_SR:
                        if (!speechServiceSettings.IsSREnabled)
                        {
                            validity = isGroupSetting ? AccountSettingValidity.SRNotEnabledForGroup : AccountSettingValidity.SRNotEnabledForService;
                        }
                        else
                        {
                            // The language must equal one of the allowed codes exactly. A language
                            // that is not allowed yields the same SR-not-enabled value as SR being
                            // switched off, so the two cases share one result.
                            if (!speechServiceSettings.AllowedSRLanguageCodes.Any(lang => lang == seLiveLanguageCode6Char))
                            {
                                validity = isGroupSetting ? AccountSettingValidity.SRNotEnabledForGroup : AccountSettingValidity.SRNotEnabledForService;
                            }
                        }
                        break;
                    default:
                        // Any state other than the two queued states throws here, but only when
                        // the service is enabled. With the service off, the state is never
                        // examined.
                        throw new System.Exception("The dictation is not in queued state.");
                }
            }

            return validity;
        }
    }
}
