/*
 * Carries a configuration change as JSON text and turns it into a typed object. Failure is
 * reported through SpeechServiceJsonPayloadDeserializeResult rather than by throwing.
 */
using System;
using Newtonsoft.Json;
using SpeechService.Common.Communication.Responses;
using SpeechService.Common.Enums;

namespace SpeechService.Common.Communication.Requests
{
    /// <summary>
    /// A configuration request: the setting object as a JSON string, and whether it is only to be
    /// tested.
    /// </summary>
    public class SpeechServiceConfigurationRequest : SpeechServiceTransferObjectBase
    {
        public bool TestOnly { get; set; }
        public string JsonPayload { get; set; }

        public SpeechServiceJsonPayloadDeserializeResult<T> GetDeserializedPayload<T>()
        {
            SpeechServiceJsonPayloadDeserializeResult<T> result = new SpeechServiceJsonPayloadDeserializeResult<T>();
            try
            {
                // A null payload becomes an empty string, which Json.NET reads as null for a
                // reference type, as it does the literal null. Both give DeserializationSuccessful
                // false without an exception.
                result.DeserializedJsonPayload = JsonConvert.DeserializeObject<T>(JsonPayload ?? string.Empty);
                result.DeserializationSuccessful = result.DeserializedJsonPayload != null;
            }
            catch (Exception ex)
            {
                // A parse error keeps the exception message as the error text.
                result.ErrorResponse = new SpeechServiceErrorResponse(SpeechServiceCommonConfigurationErrorCodes.JsonPayloadDeserializationFailed, ex.Message);
            }

            // Only a null result without a caught exception gets the missing-payload message, so
            // the parser's own message is never overwritten.
            if (!result.DeserializationSuccessful && result.ErrorResponse == null)
            {
                result.ErrorResponse = new SpeechServiceErrorResponse(SpeechServiceCommonConfigurationErrorCodes.JsonPayloadDeserializationFailed, "Service: JSON payload is missing!");
            }

            return result;
        }
    }
}
