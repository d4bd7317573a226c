/*
 * Validate picks a fixed set of checks by the runtime type of the setting object and collects
 * every failure into one ValidationResult instead of stopping at the first. Only failures are
 * added: passing checks leave no entry, and a type with no case gives an empty result. Each helper
 * adds at most one failed step for one field, named with nameof so the client sees the property
 * name.
 */
using System;
using System.Net.Mail;
using SpeechService.Common.Enums;

namespace SpeechService.Common.Settings.Validation
{
    /// <summary>
    /// Checks a received setting object against the rules of its ConfigurationSetting.
    /// </summary>
    public class ConfigurationSettingValidator
    {
        /// <summary>
        /// The validator keeps no state between calls, so one shared instance serves all callers.
        /// </summary>
        public static ConfigurationSettingValidator I { get; } = new ConfigurationSettingValidator();

        public ValidationResult Validate<T>(ConfigurationSetting setting, T settingObject)
        {
            ValidationResult result = new ValidationResult();
            // A null object gets only the SettingPresentCheck failure, named after the
            // ConfigurationSetting, and no field checks run.
            if (settingObject == null)
            {
                result.ValidationStepResults.Add(Fail(ValidationStep.SettingPresentCheck, setting.ToString()));
                return result;
            }

            switch (settingObject)
            {
                case DatabaseConnectionSettings db:
                    Required(result, nameof(db.DatabaseName), db.DatabaseName);
                    // Enum.IsDefined catches numbers outside the enum, such as 99 sent in the
                    // JSON; after that, only ActiveDirectoryPassword needs a user name.
                    if (!Enum.IsDefined(typeof(DatabaseAuthenticationType), db.AuthenticationType))
                    {
                        result.ValidationStepResults.Add(Fail(ValidationStep.ValueRangeCheck, nameof(db.AuthenticationType)));
                    }
                    else if (db.AuthenticationType == DatabaseAuthenticationType.ActiveDirectoryPassword)
                    {
                        Required(result, nameof(db.UserName), db.UserName);
                    }
                    break;
                case AdminEmailRecipient recipient:
                    EmailAddress(result, nameof(recipient.Address), recipient.Address);
                    break;
                case SMTPServerSettings smtp:
                    Required(result, nameof(smtp.ServerAddress), smtp.ServerAddress);
                    // Ports 1 to 65535 pass; 0 or 70000 fails the range check.
                    if (smtp.PortNumber < 1 || smtp.PortNumber > 65535)
                    {
                        result.ValidationStepResults.Add(Fail(ValidationStep.ValueRangeCheck, nameof(smtp.PortNumber)));
                    }
                    EmailAddress(result, nameof(smtp.SenderAddress), smtp.SenderAddress);
                    if (smtp.UseSMTPAuthentication)
                    {
                        Required(result, nameof(smtp.AuthenticationUsername), smtp.AuthenticationUsername);
                    }
                    break;
                case SEERootSettings seeRoot:
                    Required(result, nameof(seeRoot.SEERootPath), seeRoot.SEERootPath);
                    Required(result, nameof(seeRoot.IdentificationFileName), seeRoot.IdentificationFileName);
                    break;
                case SpeechLiveAccount account:
                    // The account ID arrives as a string and must parse as an int: "42" passes,
                    // while "" or "4a" fails.
                    if (!int.TryParse(account.ID, out _))
                    {
                        result.ValidationStepResults.Add(Fail(ValidationStep.ValueRangeCheck, nameof(account.ID)));
                    }
                    Required(result, nameof(account.Login), account.Login);
                    Required(result, nameof(account.Password), account.Password);
                    break;
                case ServiceSettings service:
                    // Zero is allowed; only negative minutes fail.
                    if (service.DictationRecallGracePeriodMinutes < 0)
                    {
                        result.ValidationStepResults.Add(Fail(ValidationStep.ValueRangeCheck, nameof(service.DictationRecallGracePeriodMinutes)));
                    }
                    break;
            }

            return result;
        }

        private static ValidationStepResultInfo Fail(ValidationStep step, string field)
        {
            return new ValidationStepResultInfo(step, ValidationStepResult.fail, field);
        }

        private static void Required(ValidationResult result, string field, string value)
        {
            // Null and empty both fail, but a value made only of spaces passes.
            if (string.IsNullOrEmpty(value))
            {
                result.ValidationStepResults.Add(Fail(ValidationStep.RequiredValueCheck, field));
            }
        }

        private static void EmailAddress(ValidationResult result, string field, string value)
        {
            try
            {
                // MailAddress also accepts "Name <a@b>"; only a bare address counts.
                if (new MailAddress(value).Address == value.Trim())
                {
                    return;
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException)
            {
            }

            result.ValidationStepResults.Add(Fail(ValidationStep.EmailAddressCheck, field));
        }
    }
}
