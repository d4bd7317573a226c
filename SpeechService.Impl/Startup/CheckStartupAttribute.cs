/*
 * Web API action filter that stops a request before its action runs when the static startup
 * configuration check has not passed, answering with an error body and status 466.
 */
namespace SpeechService.Impl.Startup
{
    using System.Net;
    using System.Web.Http.Controllers;
    using System.Web.Http.Filters;
    using Common.Communication.Responses;
    using Common.Enums;
    using Common.Service.Startup;
    using Common.Settings.Validation;
    using Helpers;
    using Zentevik.GALNENIA.SpeechExec;

    /// <summary>
    /// Indicates whether startup data was successfully loaded or not.
    /// </summary>
    public class CheckStartupAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// Executes prior to SpeechService call.
        /// </summary>
        /// <param name="filterContext">
        /// The filter context.
        /// </param>
        public override void OnActionExecuting(HttpActionContext filterContext)
        {
            Trace.LogEnter(nameof(CheckStartupAttribute), nameof(this.OnActionExecuting));

            // The flag is read on every request rather than cached by the filter, so a change to
            // it takes effect on the next request.
            if (!StartupHandler.IsStartupConfiguraionCheckPassed)
            {
                SpeechServiceErrorResponse errorResponse = new SpeechServiceErrorResponse(Common.Enums.SpeechServiceCommonConfigurationErrorCodes.StartupConfigurationFailed, Properties.NonLocalizedResource.ErrorIncorrectServiceConfiguration);

                // Assigning Response in OnActionExecuting short-circuits the pipeline, so the
                // controller action never executes for this request.
                filterContext.Response = HttpResponseMessageCreator.CreateHttpResponseMessage(errorResponse, (HttpStatusCode)466);
            }
        }
    }
}
