using System;
using System.Net;

namespace Zentevik.GALNENIA.SpeechExec.Common.Utility
{
    /// <summary>
    /// Small HTTP client calls to Web API end points.
    /// </summary>
    public static class WebApiHelper
    {
        /// <summary>
        /// POSTs to the url; writeRequestBody writes the body. Failures are logged and thrown on.
        /// With acceptAnyCertificate the server certificate is not checked (for calls to localhost,
        /// which the certificate does not name).
        /// </summary>
        public static HttpStatusCode Post(string url, int timeoutSeconds, bool acceptAnyCertificate, Action<HttpWebRequest> writeRequestBody)
        {
            Trace.LogEnter(nameof(WebApiHelper), nameof(Post), "{0}", url);

            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.Timeout = timeoutSeconds * 1000;
                if (acceptAnyCertificate)
                {
                    request.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
                }

                writeRequestBody?.Invoke(request);

                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    return response.StatusCode;
                }
            }
            catch (Exception ex)
            {
                Trace.LogError($"POST {url} failed.", ex);
                throw;
            }
        }
    }
}
