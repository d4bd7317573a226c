using System;
using System.Net.Http;
using System.Web.Http;
using SpeechService.Web;

namespace SpeechService.Tests.Web
{
    /// <summary>
    /// The web app's own route table in an in-memory Web API server, as Application_Start registers it.
    /// </summary>
    public static class WebHost
    {
        static readonly Lazy<HttpServer> Server = new Lazy<HttpServer>(() =>
        {
            var config = new HttpConfiguration();
            WebApiConfig.Register(config);
            config.EnsureInitialized();
            return new HttpServer(config);
        });

        public static HttpResponseMessage Send(HttpMethod method, string path, string json = null)
        {
            using (var client = new HttpClient(Server.Value, false))
            {
                var request = new HttpRequestMessage(method, "http://localhost/" + path);
                if (json != null)
                {
                    request.Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
                }
                return client.SendAsync(request).Result;
            }
        }
    }
}
