using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using Enterprise.ServiceCommon.Authentication;
using Newtonsoft.Json;
using Zentevik.GALNENIA.SpeechExec;
using Zentevik.GALNENIA.SpeechExec.Common;
using SpeechService.Common;
using SpeechService.Common.Communication.Requests;
using SpeechService.Common.Communication.Responses;
using SpeechService.Common.Enums;
using SpeechService.Common.Service;
using SpeechService.Common.Service.DataAccess.Repositories;
using SpeechService.Common.Service.Model;
using SpeechService.Common.Settings;
using SpeechService.Common.Settings.Validation;
using SpeechService.Impl.Helpers;
using SpeechService.Impl.Properties;
using SpeechService.Impl.RestControllers.Testing;
using SpeechService.Impl.Startup;
using System.Data.SqlClient;
using Trace = Zentevik.GALNENIA.SpeechExec.Trace;

namespace SpeechService.Impl.RestControllers.Settings
{
    /// <summary>
    /// Base class for the ESS settings controller implementations
    /// </summary>
    [AuthorizeWithGroupNames("ConfigRoutes.AuthorizedADGroups")]

    public abstract class ESSControllerImplBase<TForDeserialize> : ApiController
    {
        /// <summary>
        /// Holds the HTTP end point which is complementarily implemented by this controller class
        /// </summary>
        protected List<HttpMethod> _AllowedHTTPMethods = new List<HttpMethod>();

        /// <summary>
        /// Keeps the Configuration Setting designator for the derived setting class, which is mandatory in the Request object JSON payload
        /// </summary>
        protected ConfigurationSetting _ConfigurationSetting = ConfigurationSetting.__ALL__;

        /// <summary>
        /// Not assigned anywhere in this class; derived controllers must set it themselves before
        /// reading it.
        /// </summary>
        protected SpeechServiceConfigurationRequest _TransferJSON;

        /// <summary>
        /// Set only after a successful deserialize-and-validate pass, so it stays null for test
        /// POSTs and for rejected requests.
        /// </summary>
        internal ValidationResult ValidationResultsAfterDeserialize = null;

        #region Handling HTTP requests (POST, GET, PUT, ...)
        /// <summary>
        /// Call back used via route from client to POST new setting object to the Service
        /// </summary>
        /// <param name="transferJson"></param>
        /// <returns></returns>
        [HttpPost]
        public HttpResponseMessage BasePost([FromBody] SpeechServiceConfigurationRequest transferJson)
        {
            // TestOnly requests skip the shared deserialize-and-validate step; the test handler
            // must deserialize the payload itself.
            Trace.LogEnter("ESSControllerImplBase", "BasePost");

            // Test request? (9023532) A request without a body is none; the usual path answers it.
            if (transferJson != null && transferJson.TestOnly)
            {
                // Yes - handle immediately
                return DoAction(HttpMethod.Post, delegate (SpeechServiceConfigurationRequest request)
                {
                    // Goes to the AfterPost overload that takes the raw request, not the typed
                    // one.
                    return AfterPost(request);
                }, transferJson);
            }
            else
            {
                // No - handle as usual
                return DoActionAfterDeserializeAndValidation(HttpMethod.Post, delegate (TForDeserialize settObj)
                {
                    // Reached only when the payload deserialized and passed validation for
                    // _ConfigurationSetting.
                    return AfterPost(settObj);
                }, transferJson);
            }
        }

        /// <summary>
        /// Call back used via URL GET
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public HttpResponseMessage BaseGet()
        {
            Trace.LogEnter("ESSControllerImplBase", "BaseGet");

            // AfterGet runs inside this try, so an exception from a derived GET becomes the 466
            // error response instead of escaping.
            try
            {
                // GET has no body to check, so the only gate is the per-controller allowed-method
                // list.
                if (!IsRequestAllowed(HttpMethod.Get))
                {
                    return CreateMethodNotAllowedResponse();
                }

                return AfterGet();
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);
                return CreateUnexpectedErrorResponse(ex);
            }
        }

        /// <summary>
        /// Call back used via URL PUT
        /// </summary>
        /// <returns></returns>
        [HttpPut]
        public HttpResponseMessage BasePut([FromBody] SpeechServiceConfigurationRequest transferJson)
        {
            Trace.LogEnter("ESSControllerImplBase", "BasePut");

            // PUT and DELETE have no test-only branch and always go through deserialization and
            // validation.
            return DoActionAfterDeserializeAndValidation(HttpMethod.Put, delegate (TForDeserialize settObj)
            {
                return AfterPut(settObj);
            }, transferJson);
        }

        /// <summary>
        /// Call back used via URL DELETE
        /// </summary>
        /// <returns></returns>
        [HttpDelete]
        public HttpResponseMessage BaseDelete([FromBody] SpeechServiceConfigurationRequest transferJson)
        {
            Trace.LogEnter("ESSControllerImplBase", "BaseDelete");
            return DoActionAfterDeserializeAndValidation(HttpMethod.Delete, delegate (TForDeserialize settObj)
            {
                return AfterDelete(settObj);
            }, transferJson);
        }
        #endregion

        #region post/get/put/delete extension methods for HTTP end point implementations
        /// <summary>
        /// This method holds your code which implements POST for the derived specified setting class
        /// </summary>
        /// <param name="deserializedJsonContent">Deserialized JSON payload</param>
        /// <returns></returns>
        protected virtual HttpResponseMessage AfterPost(TForDeserialize deserializedJsonContent)
        {
            // Default for every hook: a derived controller that does not override it answers 405,
            // even when the method is in its allowed list.
            return CreateMethodNotAllowedResponse();
        }

        /// <summary>
        /// This method holds your code which implements test POST
        /// </summary>
        /// <param name="testRequest">deserialized payload</param>
        /// <returns></returns>
        protected virtual HttpResponseMessage AfterPost(SpeechServiceConfigurationRequest testRequest)
        {
            return CreateMethodNotAllowedResponse();
        }

        /// <summary>
        /// This method holds your code which implements GET for the derived specified setting class
        /// </summary>
        /// <returns></returns>
        protected virtual HttpResponseMessage AfterGet()
        {
            return CreateMethodNotAllowedResponse();
        }

        /// <summary>
        /// This method holds your code which implements PUT for the derived specified setting class
        /// </summary>
        /// <param name="deserializedJsonContent">Deserialized JSON payload</param>
        /// <returns></returns>
        protected virtual HttpResponseMessage AfterPut(TForDeserialize deserializedJsonContent)
        {
            return CreateMethodNotAllowedResponse();
        }

        /// <summary>
        /// This method holds your code which implements DELETE for the derived specified setting class
        /// </summary>
        /// <param name="deserializedJsonContent">Deserialized JSON payload</param>
        /// <returns></returns>
        protected virtual HttpResponseMessage AfterDelete(TForDeserialize deserializedJsonContent)
        {
            return CreateMethodNotAllowedResponse();
        }
        #endregion

        #region internal methods to create Service Communication Object based Success or Error responses
        /// <summary>
        /// The object is serialized to a JSON string inside JsonPayload, so clients parse it twice.
        /// A null object leaves the payload unset.
        /// </summary>
        internal HttpResponseMessage CreateSuccessResponse(HttpStatusCode statusCode, object responseMessageObject)
        {
            Trace.LogEnter("ESSControllerImplBase", "CreateSuccessResponse");

            SpeechServiceResponse returnObj = new SpeechServiceResponse();

            // add JSON content:
            if (responseMessageObject != null)
            {
                returnObj.JsonPayload = JsonConvert.SerializeObject(responseMessageObject);
            }

            return HttpResponseMessageCreator.CreateHttpResponseMessage(returnObj, statusCode);
        }

        internal HttpResponseMessage CreateCustomErrorHttpResponse(SpeechServiceErrorResponse customErrorResponse)
        {
            Trace.LogEnter("ESSControllerImplBase", "CreateCustomErrorHttpResponse");

            // 466 is not a standard HTTP status; clients tell structured service errors apart by
            // this code.
            return HttpResponseMessageCreator.CreateHttpResponseMessage(customErrorResponse, (HttpStatusCode)466);
        }

        /// <summary>
        /// Create success return for validation
        /// </summary>
        /// <param name="validationResult"></param>
        /// <returns></returns>
        internal HttpResponseMessage CreateValidationSuccessResponse(ValidationResult validationResult)
        {
            Trace.LogEnter("ESSControllerImplBase", "CreateValidationSuccessResponse");

            SpeechServiceValidationSuccessResponse valResponse = new SpeechServiceValidationSuccessResponse(validationResult);

            return HttpResponseMessageCreator.CreateHttpResponseMessage(valResponse, HttpStatusCode.OK);
        }

        internal HttpResponseMessage CreateValidationErrorResponse(ValidationResult validationResult)
        {
            Trace.LogEnter("ESSControllerImplBase", "CreateValidationErrorResponse");

            SpeechServiceErrorWithValidationInfoResponse customErrorResponse = new SpeechServiceErrorWithValidationInfoResponse(validationResult, "Service: validation failed!");

            return CreateCustomErrorHttpResponse(customErrorResponse);
        }

        internal HttpResponseMessage CreateUnexpectedErrorResponse(Exception ex)
        {
            Trace.LogEnter("ESSControllerImplBase", "CreateUnexpectedErrorResponse");

            // The exception is only logged by callers; no detail from it reaches the client.
            SpeechServiceErrorResponse soerResp = new SpeechServiceErrorResponse(SpeechServiceCommonConfigurationErrorCodes.EssExecuteTask, "Service: Unexpected error!");

            return CreateCustomErrorHttpResponse(soerResp);
        }

        internal HttpResponseMessage CreateMethodNotAllowedResponse()
        {
            Trace.LogEnter("ESSControllerImplBase", "CreateMethodNotAllowedResponse");

            return HttpResponseMessageCreator.CreateHttpResponseMessage(
                new SpeechServiceErrorResponse(SpeechServiceCommonConfigurationErrorCodes.RequestNotImplemented, "Service: HTTP Method not allowed!"),
                HttpStatusCode.MethodNotAllowed);
        }

        /// <summary>
        /// Answers 410 for a missing live account.
        /// </summary>
        internal HttpResponseMessage CreateGoneResponse()
        {
            Trace.LogEnter("ESSControllerImplBase", "CreateGoneResponse");

            return HttpResponseMessageCreator.CreateHttpResponseMessage(
                new SpeechServiceErrorResponse(SpeechServiceCommonConfigurationErrorCodes.LiveAccountDoesNotExist, NonLocalizedResource.ErrorSpeechLiveAccountNotExistsInDB)
                , HttpStatusCode.Gone);
        }
        #endregion

        #region private methods
        private HttpResponseMessage DoActionAfterDeserializeAndValidation(HttpMethod method, Func<TForDeserialize, HttpResponseMessage> funcToExecute, SpeechServiceConfigurationRequest request)
        {
            Trace.LogEnter("ESSControllerImplBase", "DoActionAfterDeserializeAndValidation");

            try
            {
                if (!IsRequestAllowed(method))
                {
                    return CreateMethodNotAllowedResponse();
                }

                // A failed deserialization does not throw; it returns an ErrorResponse that is
                // sent back with status 466.
                SpeechServiceJsonPayloadDeserializeResult<TForDeserialize> deserializeResult = request.GetDeserializedPayload<TForDeserialize>();

                if (deserializeResult.DeserializationSuccessful)
                {
                    // Validation needed?
                    ValidationResult validationResult = ConfigurationSettingValidator.I.Validate(_ConfigurationSetting, deserializeResult.DeserializedJsonPayload);
                    // Validation failure stops the request before any worker code runs and answers
                    // 466 with the step results.
                    if (!validationResult.IsSuccesful)
                    {
                        return CreateValidationErrorResponse(validationResult);
                    }
                    ValidationResultsAfterDeserialize = validationResult;

                    // Deserializing and validation went ok - call worker code
                    return funcToExecute(deserializeResult.DeserializedJsonPayload);
                }
                else
                {
                    return CreateCustomErrorHttpResponse(deserializeResult.ErrorResponse);
                }
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);
                // Any exception from validation or from the worker delegate ends here, so derived
                // hooks need no catch of their own for unexpected errors.
                return CreateUnexpectedErrorResponse(ex);
            }
        }

        /// <summary>
        /// Unlike the validating path, this has no try/catch, so the test handler must catch its
        /// own exceptions.
        /// </summary>
        private HttpResponseMessage DoAction(HttpMethod method, Func<SpeechServiceConfigurationRequest, HttpResponseMessage> funcToExecute, SpeechServiceConfigurationRequest request)
        {
            Trace.LogEnter("ESSControllerImplBase", "DoAction");

            if (!IsRequestAllowed(method))
            {
                return CreateMethodNotAllowedResponse();
            }

            return funcToExecute(request);
        }

        private Boolean IsRequestAllowed(HttpMethod requestType)
        {
            Trace.LogEnter("ESSControllerImplBase", "IsRequestAllowed", "Type: {0})", new Object[] { requestType.ToString() });

            // A controller that registers no methods rejects every request with 405.
            if (_AllowedHTTPMethods == null || _AllowedHTTPMethods.Count == 0)
            {
                return false;
            }

            return _AllowedHTTPMethods.Contains(requestType);
        }
        #endregion
    }
}
