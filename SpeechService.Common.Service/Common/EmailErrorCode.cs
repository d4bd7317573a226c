/*
 * Error codes split between SpeechLive and SpeechLiveService, each with an Other catch-all.
 */
namespace SpeechService.Common.Service.Common
{
    public enum EmailErrorCode { SpeechLive_Account, SpeechLive_Other, SpeechLiveService_Process, SpeechLiveService_Other };
}
