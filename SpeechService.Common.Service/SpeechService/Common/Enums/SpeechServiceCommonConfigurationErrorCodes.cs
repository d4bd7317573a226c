namespace SpeechService.Common.Enums
{
    /// <summary>
    /// Error codes sent in SpeechServiceErrorResponse; 101 and the 20xx SpeechLive codes are the
    /// ones QueryAccountInformationException carries.
    /// </summary>
    public enum SpeechServiceCommonConfigurationErrorCodes
    {
        GenericSpeechServiceCommonError = 101,
        EssExecuteTask = 102,
        RequestNotImplemented = 103,
        JsonPayloadDeserializationFailed = 104,
        ValidationFailed = 105,
        StartupConfigurationFailed = 106,
        LiveAccountDoesNotExist = 107,
        ErrorSEERootValidationFailed = 108,
        ErrorSpeechLiveFailedToConnect = 2000,
        ErrorSpeechLiveNoAccountReturned = 2010,
        ErrorSpeechLiveMultipleAccountsReturned = 2020,
        ErrorSpeechLiveNonEnterpriseAccountReturned = 2030
    }
}
