/*
 * Accepts PUT of new database connection settings, tests them, and only on a successful test
 * stores the resulting connection string encrypted in the config file. For Active Directory
 * password authentication the password is resolved first. The placeholder that
 * ConfigControllerImpl sends in place of a real password means keeping the password already in the
 * config file; any other value is treated as encrypted and decrypted. A failed test returns a
 * validation error listing the deserialization steps ahead of the connection test steps.
 */
using System.Net;
using System.Net.Http;
using Zentevik.GALNENIA.SpeechExec;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;
using SpeechService.Common.Enums;
using SpeechService.Common.Service.DataAccess;
using SpeechService.Common.Service.DataAccess.Repositories;
using SpeechService.Common.Service.Model;
using SpeechService.Common.Settings;
using SpeechService.Common.Settings.Validation;
using SpeechService.Impl.RestControllers.Testing;
using SpeechService.Common.Service.Exceptions;

namespace SpeechService.Impl.RestControllers.Settings
{
    public class DBControllerImpl : ESSControllerImplBase<DatabaseConnectionSettings>
    {

        public DBControllerImpl() : base()
        {
            _AllowedHTTPMethods.Add(HttpMethod.Put);
            _ConfigurationSetting = ConfigurationSetting.CS_Database;
        }

        protected override HttpResponseMessage AfterPut(DatabaseConnectionSettings databaseConnectionSettings)
        {
            Trace.LogEnter("DBControllerImpl", "AfterPut");

            // Other authentication types use the Password exactly as sent, with no placeholder or
            // decryption handling.
            if (databaseConnectionSettings.AuthenticationType == DatabaseAuthenticationType.ActiveDirectoryPassword)
            {
                if (databaseConnectionSettings.Password == AccountSettings.PasswordPlaceholder)
                {
                    databaseConnectionSettings.Password = DatabaseConnectionSettings.CreateFromConnectionString(
                            Encryption.I.DecryptString(DbConfigFileManager.I.ReadEncryptedConnectionString()), ConnectionStringPasswordType.CleartextAndDevText)
                        .Password;
                }
                else
                {
                    databaseConnectionSettings.Password = Encryption.I.DecryptString(databaseConnectionSettings.Password);
                }
            }

            ValidationResult validationResult = new ValidationResult()
            {
                ValidationStepResults = DbConnectionTester.TestConnection(databaseConnectionSettings.ToConnectionString())
            };

            // Nothing is written unless the validation result reports success, so a failing
            // request leaves the current config file unchanged.
            if (validationResult.IsSuccesful)
            {
                // write the connection string to file
                DbConfigFileManager.I.WriteEncryptedConnectionString(Encryption.I.EncryptString(databaseConnectionSettings.ToConnectionString()));
                return CreateSuccessResponse(HttpStatusCode.OK, null);
            }

            // Inserting at index 0 puts the base class's deserialization results before the
            // connection test results.
            validationResult.ValidationStepResults.InsertRange(0, ValidationResultsAfterDeserialize.ValidationStepResults);
            return CreateValidationErrorResponse(validationResult);
        }

    }
}
