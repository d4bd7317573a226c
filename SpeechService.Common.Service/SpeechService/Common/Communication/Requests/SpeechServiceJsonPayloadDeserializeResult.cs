using SpeechService.Common.Communication.Responses;

namespace SpeechService.Common.Communication.Requests
{
    /// <summary>
    /// The payload read from a request, or the error response telling why it could not be read.
    /// </summary>
    public class SpeechServiceJsonPayloadDeserializeResult<T>
    {
        public bool DeserializationSuccessful { get; set; }
        public T DeserializedJsonPayload { get; set; }
        public SpeechServiceErrorResponse ErrorResponse { get; set; }
    }
}
