/*
 * Results of checking account settings: a feature not enabled for the group or for the service, or
 * Valid.
 */
namespace SpeechService.Common.Service.Common
{
    public enum AccountSettingValidity
    {
        ServiceNotEnabledForGroup, TSNotEnabledForGroup, TSMultiSpeakerNotEnabledForGroup,
        SRNotEnabledForGroup, TSNotEnabledForService, TSMultiSpeakerNotEnabledForService,
        SRNotEnabledForService, Valid,
    };
}
