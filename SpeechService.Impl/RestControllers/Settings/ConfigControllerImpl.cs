/*
 * Answers GET with a snapshot of the service configuration, assembled from the encrypted database
 * config file and the settings table. AfterGet first starts a background broker call, then fills a
 * new ESSSettings. Without a config file it returns only the app pool identity. Otherwise it reads
 * the connection settings and each stored setting through SetSettingFromDb, replacing passwords
 * from the connection string, SMTP settings and accounts with the placeholder. Any failure while
 * reading is logged and reported as CanConnectToDatabase false, still with 200 OK.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Principal;
using Zentevik.GALNENIA.SpeechExec;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;
using Zentevik.GALNENIA.SpeechExec.Core.Threading;
using SpeechService.Common.Service.DataAccess;
using SpeechService.Common.Service.DataAccess.Repositories;
using SpeechService.Common.Service.Model;
using Newtonsoft.Json;
using SpeechService.Common.Settings;
using SpeechService.Common.Service.Controllers;

namespace SpeechService.Impl.RestControllers.Settings
{
    public class ConfigControllerImpl : ESSControllerImplBase<ESSSettings>
    {
        public ConfigControllerImpl() : base()
        {
            _AllowedHTTPMethods.Add(HttpMethod.Get);
        }

        /// <summary>
        /// Applies a stored value only when it is present and non-empty, so a missing setting
        /// leaves the ESSSettings default in place. The setter does any parsing, so a malformed
        /// value throws from here into AfterGet's catch.
        /// </summary>
        private void SetSettingFromDb(SettingRepository settingRepository, string settingId, Action<string> setter)
        {
            string settingValue = settingRepository.GetSettingValue(settingId);
            if (!string.IsNullOrEmpty(settingValue))
            {
                setter(settingValue);
            }
        }

        /// <summary>
        /// Starts a task that asks a broker client for a subscription list with empty arguments and
        /// a one-second connection timeout. Nothing waits for the task and its result is discarded;
        /// IgnoreExceptions is applied to it before it starts.
        /// </summary>
        private void PreConnectToBroker() {
            var brokerController = new AzureBrokerController(new SpeechLiveDBSettings() { BrokerUrl = "https://relay.example", ConnectionTimeoutSeconds = 1 });
            var task = new System.Threading.Tasks.Task<Common.Service.SELiveBroker.SubscriptionListContext>(() => brokerController.SELiveBrokerClient.GetAssociatedSubscriptionList("","",0,"1.880.0.0"));
            task.IgnoreExceptions();
            task.Start();
        }

        protected override HttpResponseMessage AfterGet()
        {
            Trace.LogEnter("ConfigControllerImpl", "AfterGet");

            // Problems creating or starting the broker task are swallowed so they never change the
            // settings response.
            try
            {
                PreConnectToBroker();
            }
            catch{}

            ESSSettings essSettings = new ESSSettings();
            essSettings.ServiceInformation.AppPoolIdentityAccount = WindowsIdentity.GetCurrent().Name;

            // Without the config file, IsDatabaseConfigured keeps its default and no database
            // access is attempted.
            if (!IsDBConfigFileExists())
            {
                return CreateSuccessResponse(HttpStatusCode.OK, essSettings);
            }

            essSettings.ServiceInformation.IsDatabaseConfigured = true;

            try
            {
                Trace.Log("Getting ESSSettings from Database...");

                // The connection string is decrypted from the config file; a stored password is
                // sent only as the fixed placeholder, and an empty password stays empty.
                essSettings.DatabaseConnectionSettings = DatabaseConnectionSettings.CreateFromConnectionString(
                                    Encryption.I.DecryptString(DbConfigFileManager.I.ReadEncryptedConnectionString()),
                                    ConnectionStringPasswordType.NotEncrypted);
                if (!string.IsNullOrEmpty(essSettings.DatabaseConnectionSettings.Password))
                {
                    essSettings.DatabaseConnectionSettings.Password = AccountSettings.PasswordPlaceholder;
                }

                using (Common.Service.Model.Data.Entities entities = new ModelHelper().GetDBContext(DbContextCallOrigin.ExternalRestCall))
                {
                    SettingRepository settingRepository = new SettingRepository(entities);

                    Trace.Log("Reading Service settings...");
                    SetSettingFromDb(settingRepository, "Service.SEERootFullFolderSpec", s => essSettings.ServiceSettings.SEERootPath = s);
                    // bool.Parse accepts only "true" or "false", ignoring case, and int.Parse
                    // accepts only a plain integer. Other text throws and ends the read in the
                    // catch below, giving CanConnectToDatabase false even though the connection
                    // itself worked.
                    SetSettingFromDb(settingRepository, "Service.AllowTranscriptionService", s => essSettings.ServiceSettings.IsTranscriptionServiceEnabled = bool.Parse(s));
                    SetSettingFromDb(settingRepository, "Service.AllowTranscriptionServiceMultiSpeaker", s => essSettings.ServiceSettings.IsTranscriptionServiceMultiSpeakerEnabled = bool.Parse(s));
                    SetSettingFromDb(settingRepository, "Service.AllowNDEVSr", s => essSettings.ServiceSettings.IsSpeechRecognitionServiceEnabled = bool.Parse(s));
                    SetSettingFromDb(settingRepository, "Service.NDEVSrLanguageAllowances", s => essSettings.ServiceSettings.NdevAllowedLanguages = JsonConvert.DeserializeObject<List<NdevLanguage>>(s));
                    SetSettingFromDb(settingRepository, "Service.DictationRecallGracePeriodMinutes", s => essSettings.ServiceSettings.DictationRecallGracePeriodMinutes = int.Parse(s));
                    Trace.Log("Done.");

                    Trace.Log("Reading Notification settings...");
                    // These two flags are read back from the lowercase "true"/"false" form that
                    // EmailSettingsControllerImpl stores.
                    SetSettingFromDb(settingRepository, "Emailing.IsErrorEmailNotificationsEnabled", s => essSettings.EmailNotificationSettings.SimpleSettings.IsErrorEmailNotificationsEnabled = bool.Parse(s));
                    SetSettingFromDb(settingRepository, "Emailing.AttachReceivedButNotAttachableDocumentToEmailSentToAdmin", s => essSettings.EmailNotificationSettings.SimpleSettings.AttachReceievedDocumentToAdminEmail = bool.Parse(s));
                    SetSettingFromDb(settingRepository, "Emailing.AdminEmailList", s => essSettings.EmailNotificationSettings.AdminEmailRecipients = JsonConvert.DeserializeObject<List<AdminEmailRecipient>>(s));
                    SetSettingFromDb(settingRepository, "Emailing.SMTPServerSettings", s => essSettings.EmailNotificationSettings.SMTPServerSettings = JsonConvert.DeserializeObject<SMTPServerSettings>(s));

                    // Masked after deserializing so the real SMTP password is never put into the
                    // response; an empty one stays empty.
                    if (!string.IsNullOrEmpty(essSettings.EmailNotificationSettings.SMTPServerSettings.AuthenticationPassword))
                    {
                        essSettings.EmailNotificationSettings.SMTPServerSettings.AuthenticationPassword = AccountSettings.PasswordPlaceholder;
                    }
                    Trace.Log("Done.");

                    Trace.Log("Reading Account settings...");
                    SetSettingFromDb(settingRepository, "Accounts.SpeechLiveAccounts", s => essSettings.AccountSettings = JsonConvert.DeserializeObject<AccountSettings>(s));
                    // Runs even when the accounts setting was absent, acting on whatever
                    // AccountSettings the new ESSSettings already holds.
                    essSettings.AccountSettings.ReplacePasswordsWithPlaceholder();
                    Trace.Log("Done.");

                    SetSettingFromDb(settingRepository, "SpeechLiveServiceConnector.UserName", s => essSettings.ServiceInformation.LastConnectedBackgroundServiceAccount = s);
                    // Set only after every read above has succeeded, so true means the whole
                    // snapshot was loaded.
                    essSettings.ServiceInformation.CanConnectToDatabase = true;
                    return CreateSuccessResponse(HttpStatusCode.OK, essSettings);
                }
            }
            catch (Exception ex)
            {
                // Errors are still answered with 200 OK, so callers must check
                // CanConnectToDatabase rather than the status code.
                Trace.LogError(ex);
                essSettings.ServiceInformation.CanConnectToDatabase = false;
                return CreateSuccessResponse(HttpStatusCode.OK, essSettings);
            }
        }

        /// <summary>
        /// Checks only that a file exists at the configured path, not that it can be read or
        /// decrypted; a bad file surfaces later in AfterGet's catch.
        /// </summary>
        private static bool IsDBConfigFileExists()
        {
            Trace.LogEnter("ConfigControllerImpl", "IsDBConfigFileExists");

            return File.Exists(DbConfigFileManager.I.DbConfigFilePath);
        }
    }
}
