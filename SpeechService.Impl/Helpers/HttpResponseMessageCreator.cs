/*
 * Builds the HTTP reply for a transfer object: the object is serialized to JSON with Json.NET and
 * placed as string content on a response carrying the given status, which is OK by default.
 */
using Newtonsoft.Json;
using Zentevik.GALNENIA.SpeechExec;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;
using SpeechService.Common.Communication.Requests;
using System;
using System.Net;
using System.Net.Http;

namespace SpeechService.Impl.Helpers
{
    public static class HttpResponseMessageCreator
    {
        #region Public Methods

        public static HttpResponseMessage CreateHttpResponseMessage(SpeechServiceTransferObjectBase responseObject, HttpStatusCode httpStatusCode = HttpStatusCode.OK)
        {
            Trace.LogEnter(nameof(HttpResponseMessageCreator), nameof(CreateHttpResponseMessage));

            string responseString = string.Empty;

            // A null object or a failed serialization, which is only logged, leaves responseString
            // empty. The response then goes out with the status alone and no content at all.
            if (responseObject != null)
            {
                try
                {
                    responseString = JsonConvert.SerializeObject(responseObject);
                }
                catch(Exception exc)
                {
                    Trace.LogError(exc);
                }
            }

            HttpResponseMessage respMsg = new HttpResponseMessage(httpStatusCode);

            if (!string.IsNullOrEmpty(responseString))
            {
                respMsg.Content = new System.Net.Http.StringContent(responseString);
            }

            return respMsg;
        }

        #endregion

    }
}
