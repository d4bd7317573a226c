/*
 * Posts an empty body to the health endpoint with no user and checks the alive text and the
 * product name and version in the Server header.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;

namespace SpeechService.Tests.Web
{
    public class HealthTests
    {
        [Fact]
        public void PostHealthAnswersAliveWithServerIdAndVersion()
        {
            // With user set to null, no credentials are sent, so the health endpoint must answer
            // unauthenticated callers.
            var response = Stack.Send(HttpMethod.Post, "health", "", user: null);

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("SpeechLive service alive", response.Body());
            // Single throws if the Server header holds more than one product.
            var server = response.Headers.Server.Single().Product;
            Assert.Equal("TORDALOR-Enterprise-SpeechLive-Service", server.Name);
            Assert.Equal("6.0", server.Version);
        }
    }
}
