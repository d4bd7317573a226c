/*
 * Queue states numbered from 1, so the default value 0 matches no member.
 */
namespace SpeechService.Common.Service.Common
{
    public enum SpeechServiceQueueState { Queued = 1, Uploaded, ReadyForReceiving };
}
