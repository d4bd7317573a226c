namespace SpeechService.Impl.RestControllers.Testing
{
    using System;
    using Common.Enums;
    using Common.Service.Helpers;
    using Common.Settings;
    using Common.Settings.Validation;

    /// <summary>
    /// Tests SMTP Server connection and authentication.
    /// </summary>
    public class SMTPServerTester
    {
        /// <summary>
        /// Validates and tests SMTP Server connection with authentication.
        /// </summary>
        /// <param name="settings">SMTP Server settings</param>
        /// <param name="doBaseValidation">if true uses base of SMTPConfigurationSettingValidator for basic configuration validation</param>
        /// <returns>SMTP server validation result.</returns>
        public ValidationResult TestSMTPServer(SMTPServerSettings settings, bool doBaseValidation = false)
        {
            // validate
            ValidationResult validationResult = new ValidationResult();

            // Without base validation the result starts empty, which is assumed to count as
            // successful so the server test still runs.
            if (doBaseValidation)
            {
                validationResult = Common.Settings.Validation.ConfigurationSettingValidator.I.Validate<SMTPServerSettings>(ConfigurationSetting.SMTPServer, settings);
            }
            
            // do tests
            if (validationResult.IsSuccesful)
            {
                try
                {
                    // Any failure in the connection or login test becomes a failed SMTP step
                    // carrying the message instead of an exception.
                    new MailHelper().TestSMTPServerConnectionAndAuthentication(settings);
                    validationResult.ValidationStepResults.Add(new ValidationStepResultInfo(ValidationStep.SMTPCheck, ValidationStepResult.success, string.Empty));
                }
                catch (Exception ex)
                {
                    validationResult.ValidationStepResults.Add(new ValidationStepResultInfo(ValidationStep.SMTPCheck, ValidationStepResult.fail, ex.Message));
                }

                return validationResult;
            }

            // When base validation fails, the server is never contacted and the SMTP step is
            // reported as skipped next to the validation errors.
            validationResult.ValidationStepResults.Add(new ValidationStepResultInfo(ValidationStep.SMTPCheck, ValidationStepResult.skipped, string.Empty));
            return validationResult;
        }
    }
}
