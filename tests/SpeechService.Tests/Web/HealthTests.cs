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
            var response = WebHost.Send(HttpMethod.Post, "health", "");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("SpeechLive service alive", response.Content.ReadAsStringAsync().Result);
            var server = response.Headers.Server.Single().Product;
            Assert.Equal("TORDALOR-Enterprise-SpeechLive-Service", server.Name);
            Assert.Equal("6.0", server.Version);
        }
    }
}
