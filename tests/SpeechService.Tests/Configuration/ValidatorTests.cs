/*
 * Calls ConfigurationSettingValidator.I.Validate directly, without the web app, for each kind of
 * setting object. Failures flattens a result into "Step:Field" pairs joined by commas. Each
 * assertion therefore fixes both which checks fail and the order they are reported in. An empty
 * string means the value passed.
 */
using System.Linq;
using SpeechService.Common.Enums;
using SpeechService.Common.Settings;
using SpeechService.Common.Settings.Validation;
using Xunit;

namespace SpeechService.Tests.Configuration
{
    /// <summary>
    /// The rules ConfigurationSettingValidator applies to the settings the controllers receive.
    /// </summary>
    public class ValidatorTests
    {
        /// <summary>
        /// Also asserts that IsSuccesful is true exactly when there are no step results, so every
        /// call checks that rule as well.
        /// </summary>
        static string Failures(ConfigurationSetting setting, object value)
        {
            ValidationResult result = ConfigurationSettingValidator.I.Validate(setting, value);
            // The check runs before the join, so a result that claims success while still holding
            // failures stops the test here.
            Assert.Equal(result.ValidationStepResults.Count == 0, result.IsSuccesful);
            return string.Join(",", result.ValidationStepResults.Select(r => r.ValidationStep + ":" + r.Message));
        }

        [Fact]
        public void ValidSettingsPass()
        {
            Assert.Equal("", Failures(ConfigurationSetting.CS_Database, new DatabaseConnectionSettings { DatabaseName = "a.db" }));
            // 65535 is accepted as the top port. The cases below show that 65536 and 0 both fail
            // the range check.
            Assert.Equal("", Failures(ConfigurationSetting.SMTPServersSetting, new SMTPServerSettings { ServerAddress = "mail", PortNumber = 65535, SenderAddress = "a@b.test" }));
            Assert.Equal("", Failures(ConfigurationSetting.CS_AdministratorEmails, new AdminEmailRecipient { Address = "a@b.test" }));
            Assert.Equal("", Failures(ConfigurationSetting.SEERootSetting, new SEERootSettings { SEERootPath = "/r", IdentificationFileName = "x.id" }));
            Assert.Equal("", Failures(ConfigurationSetting.SpeechLiveSetting, new SpeechLiveAccount { ID = "12", Login = "l", Password = "p" }));
            // Default ServiceSettings and EmailNotificationSimpleSettings pass with every field
            // left unset.
            Assert.Equal("", Failures(ConfigurationSetting.SpeechServiceSettings, new ServiceSettings()));
            Assert.Equal("", Failures(ConfigurationSetting.CS_NotificationsGeneral, new EmailNotificationSimpleSettings()));
        }

        [Fact]
        public void EachRuleNamesTheFieldThatBreaksIt()
        {
            // A null value fails only the presence check, which is named after the setting rather
            // than a field.
            Assert.Equal("SettingPresentCheck:SMTPServer", Failures(ConfigurationSetting.SMTPServer, (SMTPServerSettings)null));
            // An empty name together with an authentication type that needs a user name yields two
            // failures, in field order.
            Assert.Equal("RequiredValueCheck:DatabaseName,RequiredValueCheck:UserName",
                         Failures(ConfigurationSetting.CS_Database, new DatabaseConnectionSettings { DatabaseName = "", AuthenticationType = DatabaseAuthenticationType.ActiveDirectoryPassword }));
            // An enum value outside the defined members fails the range check.
            Assert.Equal("ValueRangeCheck:AuthenticationType", Failures(ConfigurationSetting.CS_Database, new DatabaseConnectionSettings { DatabaseName = "a.db", AuthenticationType = (DatabaseAuthenticationType)7 }));
            // One object that breaks four rules reports all four: no server, port 65536, a sender
            // written with a display name, and authentication switched on without a user name.
            Assert.Equal("RequiredValueCheck:ServerAddress,ValueRangeCheck:PortNumber,EmailAddressCheck:SenderAddress,RequiredValueCheck:AuthenticationUsername",
                         Failures(ConfigurationSetting.SMTPServersSetting, new SMTPServerSettings { PortNumber = 65536, SenderAddress = "Service <a@b.test>", UseSMTPAuthentication = true }));
            // Port 0 fails the range check in the same way as 65536, here under a different
            // setting key.
            Assert.Equal("ValueRangeCheck:PortNumber", Failures(ConfigurationSetting.EmailConfiguration, new SMTPServerSettings { ServerAddress = "mail", PortNumber = 0, SenderAddress = "a@b.test" }));
            Assert.Equal("EmailAddressCheck:Address", Failures(ConfigurationSetting.CS_AdministratorEmails, new AdminEmailRecipient { Address = "nobody" }));
            // A missing address fails the email check itself, not a required-value check.
            Assert.Equal("EmailAddressCheck:Address", Failures(ConfigurationSetting.CS_AdministratorEmails, new AdminEmailRecipient()));
            Assert.Equal("RequiredValueCheck:SEERootPath,RequiredValueCheck:IdentificationFileName", Failures(ConfigurationSetting.SEERootSetting, new SEERootSettings()));
            // A non-numeric ID fails the range check, while "12" passed above.
            Assert.Equal("ValueRangeCheck:ID,RequiredValueCheck:Login,RequiredValueCheck:Password", Failures(ConfigurationSetting.SpeechLiveSetting, new SpeechLiveAccount { ID = "x1" }));
            // A negative grace period is out of range; the default passed above.
            Assert.Equal("ValueRangeCheck:DictationRecallGracePeriodMinutes", Failures(ConfigurationSetting.SpeechServiceSettings, new ServiceSettings { DictationRecallGracePeriodMinutes = -1 }));
        }
    }
}
