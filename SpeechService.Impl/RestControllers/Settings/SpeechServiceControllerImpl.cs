/*
 * Saves the service-wide settings sent by a PUT request into the settings store. Only PUT is
 * allowed here, so any other verb gets 405. The base class first turns the payload into
 * ServiceSettings and checks it against the SpeechServiceSettings designator, so AfterPut only
 * ever sees data that passed validation.
 */
using System.Net;
using System.Net.Http;
using SpeechService.Common;
using SpeechService.Common.Enums;
using SpeechService.Common.Settings;
using SpeechService.Impl.Startup;
using SpeechService.Common.Service;
using SpeechService.Common.Service.DataAccess.Repositories;
using SpeechService.Common.Service.Model;
using SpeechService.Common.Service.Model.Data;
using Newtonsoft.Json;

namespace SpeechService.Impl.RestControllers.Settings
{
    /// <summary>
    /// A class which implements the Business code behind the service settings configuration REST controler
    /// </summary>
    [CheckStartup]
    public class SpeechServiceControllerImpl : ESSControllerImplBase<ServiceSettings>
    {
        public SpeechServiceControllerImpl()
            : base()
        {
            // Setup the allowed HTTP methods:
            _AllowedHTTPMethods.Add(HttpMethod.Put);
            // Setup the configuration setting designator:
            _ConfigurationSetting = ConfigurationSetting.SpeechServiceSettings;
        }

        /// <summary>
        /// Writes five keys through one repository and commits them with a single SaveChanges. An
        /// exception before that commit goes up to the base class, which logs it and returns the
        /// unexpected-error response.
        /// </summary>
        protected override HttpResponseMessage AfterPut(ServiceSettings newServiceSettings)
        {
            using (Entities dbContext = new ModelHelper().GetDBContext(DbContextCallOrigin.Service))
            {
                SettingRepository repo = new SettingRepository(dbContext);

                // Booleans are stored as lowercase text, so true is saved as "true" rather than
                // "True".
                repo.SetSettingValue("Service.AllowTranscriptionService", newServiceSettings.IsTranscriptionServiceEnabled.ToString().ToLower());
                repo.SetSettingValue("Service.AllowTranscriptionServiceMultiSpeaker", newServiceSettings.IsTranscriptionServiceMultiSpeakerEnabled.ToString().ToLower());
                repo.SetSettingValue("Service.AllowNDEVSr", newServiceSettings.IsSpeechRecognitionServiceEnabled.ToString().ToLower());
                // The language allowances are stored as one JSON string; the grace period is
                // stored as its ToString text.
                repo.SetSettingValue("Service.NDEVSrLanguageAllowances", JsonConvert.SerializeObject(newServiceSettings.NdevAllowedLanguages));
                repo.SetSettingValue("Service.DictationRecallGracePeriodMinutes", newServiceSettings.DictationRecallGracePeriodMinutes.ToString());

                repo.SaveChanges();
            }

            // A null payload leaves JsonPayload unset, so the client gets 200 with an empty
            // success envelope.
            return CreateSuccessResponse(HttpStatusCode.OK, null);
        }
    }
}
