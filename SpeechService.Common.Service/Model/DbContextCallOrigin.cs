/*
 * Identifies which kind of caller opened a database context, from web services to applications.
 */
namespace SpeechService.Common.Service.Model
{
    public enum DbContextCallOrigin { SpeechLiveWebService, SpeechLiveServiceConnector, ExternalRestCall, Service, SE_WSI, WebApplication, FetchTranscriptionResultService };
}
