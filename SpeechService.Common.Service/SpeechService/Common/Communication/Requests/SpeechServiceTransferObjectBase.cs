namespace SpeechService.Common.Communication.Requests
{
    /// <summary>
    /// Base of every object sent as JSON between the clients and the service.
    /// </summary>
    public abstract class SpeechServiceTransferObjectBase
    {
    }
}
