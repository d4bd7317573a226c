using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json;
using Zentevik.GALNENIA.SpeechExec;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;
using SpeechService.Common.Enums;
using SpeechService.Common.Service.DataAccess.Repositories;
using SpeechService.Common.Service.Model;
using SpeechService.Common.Settings;
using SpeechService.Common.Settings.Validation;
using SpeechService.Impl.RestControllers.Testing;
using SpeechService.Impl.Startup;

namespace SpeechService.Impl.RestControllers.Settings
{
    [CheckStartup]
    public class SMTPServersControllerImpl : ESSControllerImplBase<SMTPServerSettings>
    {
        public SMTPServersControllerImpl()
        {
            _AllowedHTTPMethods.Add(HttpMethod.Put);
            _ConfigurationSetting = ConfigurationSetting.SMTPServersSetting;
        }

        protected override HttpResponseMessage AfterPut(SMTPServerSettings newSMTPServerSettings)
        {
            //if not using SMTP authentication, some values will never be provided, to remember and return to user, so set everything's empty, it is not used in lower layers...
            if (!newSMTPServerSettings.UseSMTPAuthentication)
            {
                newSMTPServerSettings.AuthenticationUsername = string.Empty;
                newSMTPServerSettings.AuthenticationPassword = string.Empty;
                newSMTPServerSettings.AuthenticationSecureConnectionType = SpExec.Core.Email.Profiles.SmtpSecureAuthenticationType.None;
            }

            //if using authentication and we receive the sentinel password, the admin hasn't changed the password, so we have to retrieve it from the db
            if (newSMTPServerSettings.UseSMTPAuthentication && !string.IsNullOrEmpty(newSMTPServerSettings.AuthenticationPassword))
            {
                // The sentinel means the password is unchanged. The stored encrypted password is
                // decrypted so the server test can use it.
                if (newSMTPServerSettings.AuthenticationPassword == AccountSettings.PasswordPlaceholder)
                {
                    SMTPServerSettings currentSMTPServerSettings = null;
                    using (var ctx = new ModelHelper().GetDBContext(DbContextCallOrigin.SE_WSI))
                    {
                        var settingRepository = new SettingRepository(ctx);

                        var currentSMTPServerSettingsFromRepository = settingRepository.GetSettingValue("Emailing.SMTPServerSettings");

                        if (currentSMTPServerSettingsFromRepository != null)
                        {
                            try
                            {
                                currentSMTPServerSettings = JsonConvert.DeserializeObject<SMTPServerSettings>(currentSMTPServerSettingsFromRepository);
                            }
                            catch (System.Exception e)
                            {
                                // it's never the case that the settings aren't valid, since we validate them when we have first stored them
                                // therefore only log exception
                                Trace.LogError(e);
                            }

                            if (currentSMTPServerSettings != null)
                            {
                                newSMTPServerSettings.AuthenticationPassword =
                                    Encryption.I.DecryptString(currentSMTPServerSettings.AuthenticationPassword);
                            }
                            else
                            {
                                // If the stored settings cannot be read, the password becomes
                                // empty and the test below runs without it.
                                newSMTPServerSettings.AuthenticationPassword = string.Empty;
                            }
                        }
                        else
                        {
                            newSMTPServerSettings.AuthenticationPassword = string.Empty;
                        }
                    }
                }
                else
                {
                    // A new password arrives encrypted from the client and is decrypted for the
                    // server test.
                    newSMTPServerSettings.AuthenticationPassword = Encryption.I.DecryptString(newSMTPServerSettings.AuthenticationPassword);
                }
            }

            // The settings are saved only if this test against the live server succeeds.
            ValidationResult validationResult = new SMTPServerTester().TestSMTPServer(newSMTPServerSettings, false);

            if (!validationResult.IsSuccesful)
            {
                foreach (ValidationStepResultInfo validationStepResult in validationResult.ValidationStepResults)
                {
                    ValidationResultsAfterDeserialize.ValidationStepResults.Add(validationStepResult);
                }
                return CreateValidationErrorResponse(ValidationResultsAfterDeserialize);
            }

            // Verification successful! Save the settings in the repository and exit
            using (var ctx = new ModelHelper().GetDBContext(DbContextCallOrigin.SE_WSI))
            {
                var settingRepository = new SettingRepository(ctx);

                // An empty password is stored as it is, without encryption.
                if (!string.IsNullOrEmpty(newSMTPServerSettings.AuthenticationPassword))
                {
                    // Encrypt password (if any) before saving settings
                    newSMTPServerSettings.AuthenticationPassword =
                        Encryption.I.EncryptString(newSMTPServerSettings.AuthenticationPassword);
                }

                // Serialize server settings object and save it
                var updatedSMTPServerSettingsString = JsonConvert.SerializeObject(newSMTPServerSettings);

                settingRepository.SetSettingValue("Emailing.SMTPServerSettings", updatedSMTPServerSettingsString);

                //persist to BD, even if the setting above was an existing setting not a new setting and hence save was not done in DB for that setting
                settingRepository.SaveChanges();

            }

            //don't provide cleartext authentication password, if not not empty
            if (!string.IsNullOrWhiteSpace(newSMTPServerSettings.AuthenticationPassword))
            {
                newSMTPServerSettings.AuthenticationPassword = AccountSettings.PasswordPlaceholder;
            }

            return CreateSuccessResponse(HttpStatusCode.OK, newSMTPServerSettings);
        }
    }
}
