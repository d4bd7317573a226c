using SpeechService.Common.Communication.Requests;

namespace SpeechService.Common.Communication.Responses
{
    /// <summary>
    /// A success answer; the returned object is serialized into JsonPayload.
    /// </summary>
    public class SpeechServiceResponse : SpeechServiceTransferObjectBase
    {
        public string JsonPayload { get; set; }
    }
}
