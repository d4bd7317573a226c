/*
 * Stores the two simple email notification flags from a PUT as settings rows and saves both with
 * one SaveChanges call.
 */
using System.Net;
using System.Net.Http;
using Zentevik.GALNENIA.SpeechExec;
using SpeechService.Common.Enums;
using SpeechService.Common.Service.DataAccess.Repositories;
using SpeechService.Common.Service.Model;
using SpeechService.Common.Settings;
using SpeechService.Impl.Startup;

namespace SpeechService.Impl.RestControllers.Settings
{
    [CheckStartup]
    public class EmailSettingsControllerImpl : ESSControllerImplBase<EmailNotificationSimpleSettings>
    {
        /// <summary>
        /// Only PUT is added to the allowed methods, and this controller is tied to the general
        /// notifications setting.
        /// </summary>
        public EmailSettingsControllerImpl() : base()
        {
            _AllowedHTTPMethods.Add(HttpMethod.Put);
            _ConfigurationSetting = ConfigurationSetting.CS_NotificationsGeneral;
        }

        protected override HttpResponseMessage AfterPut(EmailNotificationSimpleSettings settings)
        {
            Trace.LogEnter("EmailSettingsControllerImpl", "AfterPut");

            using (Common.Service.Model.Data.Entities entities = new ModelHelper().GetDBContext(DbContextCallOrigin.ExternalRestCall))
            {
                SettingRepository settingRepository = new SettingRepository(entities);

                // bool.ToString gives "True" or "False", and lowering it stores "true" or "false".
                // ConfigControllerImpl later reads these values back with bool.Parse.
                settingRepository.SetSettingValue("Emailing.IsErrorEmailNotificationsEnabled", settings.IsErrorEmailNotificationsEnabled.ToString().ToLower());
                settingRepository.SetSettingValue("Emailing.AttachReceivedButNotAttachableDocumentToEmailSentToAdmin", settings.AttachReceievedDocumentToAdminEmail.ToString().ToLower());

                settingRepository.SaveChanges();
                return CreateSuccessResponse(HttpStatusCode.OK, null);
            }
        }

    }
}
