/*
 * Answers a POST with a fixed liveness reply: status 200, a Server header built from the
 * identifier and version constants, and a plain-text body. Any exception while building it is
 * logged and returned as a 500.
 */
namespace SpeechService.Impl.RestControllers.Health
{
    using System;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Web.Http;
    using Zentevik.GALNENIA.SpeechExec;

    /// <summary>
    /// The health controller implementation.
    /// </summary>
    public class HealthControllerImpl : ApiController
    {
        private const string SERVICE_IDENTIFIER = "TORDALOR-Enterprise-SpeechLive-Service";
        private const string SERVICE_VERSION = "6.0";
        private const string SERVICE_ALIVE_CONTENT_RESPONSE = "SpeechLive service alive";

        /// <summary>
        /// The post.
        /// </summary>
        /// <returns>
        /// The <see cref="HttpResponseMessage"/>.
        /// </returns>
        public HttpResponseMessage Post()
        {
            Trace.LogEnter(nameof(HealthControllerImpl), nameof(this.Post));

            try
            {
                // Product tokens accept only token characters, so an identifier or version edited
                // to contain a space or slash would throw here and turn each call into a 500.
                return new HttpResponseMessage
                {
                    StatusCode = HttpStatusCode.OK,
                    Headers =
                    {
                        Server = { new ProductInfoHeaderValue(SERVICE_IDENTIFIER, SERVICE_VERSION) }
                    },
                    Content = new StringContent(SERVICE_ALIVE_CONTENT_RESPONSE)
                };
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);
                throw new HttpResponseException(HttpStatusCode.InternalServerError);
            }
        }
    }
}
