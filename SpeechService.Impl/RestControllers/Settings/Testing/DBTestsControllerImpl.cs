/*
 * Checks posted database connection settings by validating them and then trying to connect, and
 * returns the result of every step to the client. Only POST is allowed, and only requests marked
 * TestOnly reach AfterPost(SpeechServiceConfigurationRequest). A POST without TestOnly goes to the
 * base's typed AfterPost, which this class does not override, so it gets 405. The base's test path
 * has no exception handler, so this override catches and logs its own errors.
 */
using System;
using System.Net.Http;
using Zentevik.GALNENIA.SpeechExec;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;
using SpeechService.Common;
using SpeechService.Common.Communication.Requests;
using SpeechService.Common.Enums;
using SpeechService.Common.Service.DataAccess;
using SpeechService.Common.Settings;
using SpeechService.Common.Settings.Validation;
using SpeechService.Impl.Helpers;
using SpeechService.Impl.RestControllers.Testing;
using SpeechService.Impl.Startup;
using Trace = Zentevik.GALNENIA.SpeechExec.Trace;

namespace SpeechService.Impl.RestControllers.Settings.Testing
{
    /// <summary>
    /// Implementation for testing settings for database connections
    /// </summary>
    public class DBTestsControllerImpl : ESSControllerImplBase<DatabaseConnectionSettings>
    {
        /// <summary>
        /// The default constructor
        /// </summary>
        public DBTestsControllerImpl() : base()
        {
            // Setup the allowed HTTP methods:
            _AllowedHTTPMethods.Add(HttpMethod.Post);
            // Setup the configuration setting designator:
            _ConfigurationSetting = ConfigurationSetting.DatabaseConnections;
        }

        /// <summary>
        /// Tests the posted database connection settings
        /// </summary>
        /// <param name="testRequest"></param>
        /// <returns></returns>
        protected override HttpResponseMessage AfterPost(SpeechServiceConfigurationRequest testRequest)
        {
            Trace.LogEnter("DBTestsControllerImpl", "AfterPost");
            try
            {
                SpeechServiceJsonPayloadDeserializeResult<DatabaseConnectionSettings> deserializeResult = testRequest.GetDeserializedPayload<DatabaseConnectionSettings>();
                // This empty result is replaced by the validator's result when deserialization
                // succeeds; the failure branch returns before it is ever used.
                ValidationResult valRes = new ValidationResult();

                if (deserializeResult.DeserializationSuccessful)
                {
                    // Validation needed
                    valRes = ConfigurationSettingValidator.I.Validate(_ConfigurationSetting, deserializeResult.DeserializedJsonPayload);
                }
                else
                {
                    return CreateCustomErrorHttpResponse(deserializeResult.ErrorResponse);
                }

                // Decrypt the password if needed:
                DatabaseConnectionSettings receivedStettings = deserializeResult.DeserializedJsonPayload;
                // The placeholder means the client did not resend the password, so the stored one
                // is used. The encrypted connection string is read from the config file, decrypted
                // and parsed back into settings, and only its password is taken. Any other value
                // is taken to be encrypted by the client and is decrypted.
                if (receivedStettings.Password == AccountSettings.PasswordPlaceholder)
                {
                    receivedStettings.Password = DatabaseConnectionSettings.CreateFromConnectionString(Encryption.I.DecryptString(DbConfigFileManager.I.ReadEncryptedConnectionString()), ConnectionStringPasswordType.CleartextAndDevText).Password;
                }
                else
                {
                    // We need clear text - SQL connection attemt will fail otherwise
                    receivedStettings.Password = Encryption.I.DecryptString(receivedStettings.Password);
                }
                // A failed validation does not stop the connection attempt. Its step results are
                // added to the same ValidationResult, and everything is returned with 200.
                valRes.ValidationStepResults.AddRange(DbConnectionTester.TestConnection(receivedStettings.ToConnectionString()));

                return CreateValidationSuccessResponse(valRes);
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);
                return CreateUnexpectedErrorResponse(ex);
            }
        }
    }
}
