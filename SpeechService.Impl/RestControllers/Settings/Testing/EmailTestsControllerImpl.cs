/*
 * Checks posted SMTP server settings by running an SMTP server test with them and returning its
 * result. Only POST with TestOnly set reaches this code; other POSTs get 405 from the base. Before
 * the test, an authentication password is turned into clear text: a placeholder is resolved from
 * the settings stored in the database, and any other value is decrypted. No
 * ConfigurationSettingValidator call is made here, so the returned result comes from the tester
 * alone.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json;
using Zentevik.GALNENIA.SpeechExec;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;
using SpeechService.Common;
using SpeechService.Common.Communication.Requests;
using SpeechService.Common.Enums;
using SpeechService.Common.Service;
using SpeechService.Common.Service.DataAccess.Repositories;
using SpeechService.Common.Service.Model;
using SpeechService.Common.Service.Model.Data;
using SpeechService.Common.Settings;
using SpeechService.Common.Settings.Validation;
using SpeechService.Impl.Helpers;
using SpeechService.Impl.RestControllers.Testing;
using SpeechService.Impl.Startup;
using Trace = Zentevik.GALNENIA.SpeechExec.Trace;

namespace SpeechService.Impl.RestControllers.Settings.Testing
{
    /// <summary>
    /// Implementation for testing settings for the SMTP server
    /// </summary>
    public class EmailTestsControllerImpl : ESSControllerImplBase<SMTPServerSettings>
    {
        /// <summary>
        /// The default constructor
        /// </summary>
        public EmailTestsControllerImpl() : base()
        {
            // Setup the allowed HTTP methods:
            _AllowedHTTPMethods.Add(HttpMethod.Post);
            // Setup the configuration setting designator:
            _ConfigurationSetting = ConfigurationSetting.EmailConfiguration;
        }

        /// <summary>
        /// Tests the posted SMTP server settings
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        protected override HttpResponseMessage AfterPost(SpeechServiceConfigurationRequest request)
        {
            Trace.LogEnter("EmailTestsControllerImpl", "AfterPost");
            try
            {
                SpeechServiceJsonPayloadDeserializeResult<SMTPServerSettings> deserializeResult = request.GetDeserializedPayload<SMTPServerSettings>();
                SMTPServerSettings settings = null;
                
                if (deserializeResult.DeserializationSuccessful)
                {
                    settings = deserializeResult.DeserializedJsonPayload;
                }
                else
                {
                    return CreateCustomErrorHttpResponse(deserializeResult.ErrorResponse);
                }
                // When authentication is off or the password is empty, the password is left alone
                // and the settings go to the tester unchanged.
                if (settings.UseSMTPAuthentication && !String.IsNullOrEmpty(settings.AuthenticationPassword))
                {
                    // Need to decrypt the password? (9023497)

                    // Is the password placeholder character present?
                    if (settings.AuthenticationPassword == AccountSettings.PasswordPlaceholder)
                    {
                        // Yes - then need to reuse old setting from DB, if present
                        String value = null;
                        // The context is disposed as soon as the raw stored value has been read;
                        // parsing that value happens after the context is gone.
                        using (Entities dbContext = new ModelHelper().GetDBContext(DbContextCallOrigin.Service))
                        {
                            SettingRepository repo = new SettingRepository(dbContext);
                            // The stored value is the whole SMTP settings object as JSON, and the
                            // password inside it is kept encrypted.
                            value = repo.GetSettingValue("Emailing.SMTPServerSettings");
                        }
                        if (value != null)
                        {
                            SMTPServerSettings oldSettings = null;
                            try
                            {
                                // Stored JSON that cannot be read is logged and treated like a
                                // missing entry, which leaves oldSettings null.
                                oldSettings = JsonConvert.DeserializeObject<SMTPServerSettings>(value);
                            }
                            catch (Exception ex)
                            {
                                Trace.LogError(ex);
                            }
                            if (oldSettings != null && !String.IsNullOrEmpty(oldSettings.AuthenticationPassword))
                            {
                                settings.AuthenticationPassword = Encryption.I.DecryptString(oldSettings.AuthenticationPassword);
                            }
                            else
                            {
                                // With no stored password, the test runs with an empty password
                                // rather than the placeholder text.
                                settings.AuthenticationPassword = "";
                            }
                        }
                        else
                        {
                            // When there are no stored settings at all, the result is the same: an
                            // empty password.
                            settings.AuthenticationPassword = "";
                        }
                    }
                    else
                    {
                        // We need clear text - SMTP tests will fail otherwise
                        settings.AuthenticationPassword = Encryption.I.DecryptString(settings.AuthenticationPassword);
                    }
                }

                // SMTP settings valid, test connection:
                ValidationResult valRes = new SMTPServerTester().TestSMTPServer(settings, true);

                // The result is returned with 200 whether or not the SMTP test passed; the outcome
                // is carried in the validation result.
                return CreateValidationSuccessResponse(valRes);
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);
                // Errors such as a failed database read or decryption end here with the
                // unexpected-error response instead of a validation result.
                return CreateUnexpectedErrorResponse(ex);
            }
        }
    }
}
