/*
 * Reads SMTP server settings, notification switches and the admin recipient list from the settings
 * store, and builds an SMTP profile from them. It then sends localized notification mails to each
 * recipient. Each settings read opens its own database context, so a single send makes several
 * separate reads. CanSendEmailNotifications chains the checks and turns any failure into false,
 * while SendNotificationEmailToRecipients logs a failure and rethrows it. Mails are built per
 * recipient in that recipient's language, then handed to the profile together in one
 * ConnectAndSendMultiple call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Text;
using EASendMail;
using Zentevik.GALNENIA.SpeechExec;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;
using Zentevik.GALNENIA.SpeechExec.Core;
using SpeechService.Common.Enums;
using SpeechService.Common.Service.DataAccess.Repositories;
using SpeechService.Common.Service.Emailing;
using SpeechService.Common.Service.Model;
using SpeechService.Common.Service.Model.Data;
using SpeechService.Common.Service.Resources;
using SpeechService.Common.Settings;
using SpeechService.Common.Settings.Validation;
using SpExec.Core.Email.Emailing;
using SpExec.Core.Email.Profiles;

namespace SpeechService.Common.Service.Helpers
{
    public class MailHelper
    {
        #region reusable

        /// <summary>
        /// Credentials are copied only when authentication is on. Otherwise the secure type is
        /// forced to None, and the user and password keep the profile's defaults.
        /// </summary>
        public SmtpProfile CreateSmtpProfileFromSMTPServerSettings(SMTPServerSettings smtpServerSettings)
        {
            SmtpProfile profile = new SmtpProfile();
            profile.Server = smtpServerSettings.ServerAddress;
            // The unchecked cast wraps values above 65535; for example, 65561 becomes 25.
            profile.PortNumber = (ushort) smtpServerSettings.PortNumber;
            profile.SenderAddress = smtpServerSettings.SenderAddress;
            profile.UseAuthentication = smtpServerSettings.UseSMTPAuthentication;
            if (profile.UseAuthentication)
            {
                profile.SecureAuthentication = smtpServerSettings.AuthenticationSecureConnectionType;
                profile.User = smtpServerSettings.AuthenticationUsername;
                profile.Password = smtpServerSettings.AuthenticationPassword;
            }
            else
            {
                profile.SecureAuthentication = SmtpSecureAuthenticationType.None;
            }
            return profile;
        }

        public void TestSMTPServerConnection(SmtpProfile smtpProfile)
        {
            smtpProfile.TestSMTPConnection();
        }

        public void TestSMTPServerConnection(SMTPServerSettings smtpServerSettings)
        {
            CreateSmtpProfileFromSMTPServerSettings(smtpServerSettings).TestSMTPConnection();
        }

        /// <summary>
        /// Unlike the other two tests, this builds a mail from the sender address to itself with a
        /// fixed subject and body, and hands it to the profile's test.
        /// </summary>
        public void TestSMTPServerConnectionAndAuthentication(SMTPServerSettings smtpServerSettings)
        {
            SmtpProfile profile = CreateSmtpProfileFromSMTPServerSettings(smtpServerSettings);

            EmailSender emailSender = new EmailSender();
            SmtpMail mail = emailSender.ConstructMail("Enterprise Speech Service",
                                                      smtpServerSettings.SenderAddress, smtpServerSettings.SenderAddress,
                                                      "test subject", "test body");


            profile.TestSMTPConnection(mail);
        }

        #region GET: setting db -> ORG. class
        private SMTPServerSettings GetSMTPServerSettingsFromDB()
        {
            Trace.LogEnter(nameof(MailHelper), MethodBase.GetCurrentMethod().Name);

            SMTPServerSettings smtpServerSettingsFromDB = null;

            using (var dbcontext = new ModelHelper().GetDBContext(DbContextCallOrigin.SpeechLiveWebService))
            {
                SettingRepository settingRepository = new SettingRepository(dbcontext);
                // The default is null, so an absent setting leaves null and the next statement
                // throws.
                smtpServerSettingsFromDB = settingRepository.GetSettingValueAsObject<SMTPServerSettings>("Emailing.SMTPServerSettings", null);

                // The stored password is passed through DecryptString, so the returned settings
                // hold the result of that call.
                smtpServerSettingsFromDB.AuthenticationPassword =
                    Encryption.I.DecryptString(smtpServerSettingsFromDB.AuthenticationPassword);
            }

            return smtpServerSettingsFromDB;
        }

        /// <summary>
        /// Both flags read as false when their settings are absent.
        /// </summary>
        private EmailNotificationSimpleSettings GetEmailNotificationSimpleSettingsFromDB()
        {
            Trace.LogEnter(nameof(MailHelper), MethodBase.GetCurrentMethod().Name);
            EmailNotificationSimpleSettings emailNotificationSimpleSettingsFromDB = new EmailNotificationSimpleSettings();

            using (var dbcontext = new ModelHelper().GetDBContext(DbContextCallOrigin.SpeechLiveWebService))
            {
                SettingRepository settingRepository = new SettingRepository(dbcontext);

                // error email notification
                emailNotificationSimpleSettingsFromDB.IsErrorEmailNotificationsEnabled =
                    settingRepository.GetSettingValueAsObject<bool>("Emailing.IsErrorEmailNotificationsEnabled", false);

                // attach received document to admin email
                emailNotificationSimpleSettingsFromDB.AttachReceievedDocumentToAdminEmail =
                  settingRepository.GetSettingValueAsObject<bool>("Emailing.AttachReceivedButNotAttachableDocumentToEmailSentToAdmin", false);
            }

            return emailNotificationSimpleSettingsFromDB;
        }

        private List<AdminEmailRecipient> GetEmailNotificationRecipientListFromDB()
        {
            Trace.LogEnter(nameof(MailHelper), MethodBase.GetCurrentMethod().Name);
            List<AdminEmailRecipient> emailNotificationRecipientListFromDB = new List<AdminEmailRecipient>();

            using (var dbcontext = new ModelHelper().GetDBContext(DbContextCallOrigin.SpeechLiveWebService))
            {
                SettingRepository settingRepository = new SettingRepository(dbcontext);

                // Null, not an empty list, when the setting is absent.
                emailNotificationRecipientListFromDB =
                    settingRepository.GetSettingValueAsObject<List<AdminEmailRecipient>>("Emailing.AdminEmailList", null);
            }

            return emailNotificationRecipientListFromDB;
        }

        #endregion

        #region GET: setting db -> org. class with state flow
        /// <summary>
        /// Reads the database on every call; nothing is cached.
        /// </summary>
        public bool IsEmailNotificationsEnabled()
        {
            return GetEmailNotificationSimpleSettingsFromDB().IsErrorEmailNotificationsEnabled;
        }

        /// <summary>
        /// Server settings are read only if notifications are enabled, and recipients only if those
        /// settings pass validation. Any exception on the way is logged and ends in false,
        /// including one from a missing settings row or a database failure.
        /// </summary>
        public bool CanSendEmailNotifications()
        {
            try
            {
                if (IsEmailNotificationsEnabled())
                {
                    SMTPServerSettings currentSMTPServerSettings = GetSMTPServerSettingsFromDB();
                    if (currentSMTPServerSettings != null &&
                       ConfigurationSettingValidator.I.Validate(ConfigurationSetting.Emailing_SMTPServerSettings, currentSMTPServerSettings).IsSuccesful)
                    {
                        List<AdminEmailRecipient> emailRecipients = GetEmailNotificationRecipientListFromDB();
                        if (emailRecipients != null && emailRecipients.Count > 0)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);
                return false;
            }
        }

        public bool IsAttachReceivedDocumentToAdminEmailEnabled()
        {
            return GetEmailNotificationSimpleSettingsFromDB().AttachReceievedDocumentToAdminEmail;
        }
        #endregion

        #endregion

        /// <summary>
        /// Builds every mail before any is sent, then passes them all to the profile in a single
        /// ConnectAndSendMultiple call. The recipient list is not checked here, so a null list
        /// makes the loop in CreateEmailsToSend throw. That exception is logged and rethrown like
        /// any other.
        /// </summary>
        public void SendNotificationEmailToRecipients(string subjectResourceID, string bodyResourceID,
                                                      Dictionary<string, EmailPlaceholderItem> placeholderNameToReplaceValueMapping = null,
                                                      bool hasAttachment = false, string attachmentName = "", byte[] attachmentContent = null)
        {
            Trace.LogEnter(nameof(MailHelper), MethodBase.GetCurrentMethod().Name);
            try
            {
                SMTPServerSettings smtpServerSettings = GetSMTPServerSettingsFromDB();

                EmailBuildingResources emailBuildingResources = new EmailBuildingResources();
                emailBuildingResources.SenderAddress = smtpServerSettings.SenderAddress;
                emailBuildingResources.SubjectResourceID = subjectResourceID;
                emailBuildingResources.BodyResourceID = bodyResourceID;
                emailBuildingResources.PlaceholderNameToReplaceValueMapping = placeholderNameToReplaceValueMapping;

                // With hasAttachment true, both a non-blank name and non-null content are
                // required, otherwise ArgumentException. With it false, the name and content are
                // ignored.
                if (hasAttachment)
                {
                    if (!string.IsNullOrWhiteSpace(attachmentName) && attachmentContent != null)
                    {
                        emailBuildingResources.Attachment = new EmailAttachment(attachmentName, attachmentContent);
                    }
                    else
                    {
                        throw new ArgumentException("Missing attachment name or Attachment Content is null!");
                    }
                }

                List<SmtpMail> emails = CreateEmailsToSend(emailBuildingResources, GetEmailNotificationRecipientListFromDB());
                CreateSmtpProfileFromSMTPServerSettings(smtpServerSettings).ConnectAndSendMultiple(emails);
            }
            catch (Exception ex)
            {
                // Only the message is logged, and the bare throw keeps the original stack trace
                // for the caller.
                Trace.LogError(ex.Message, null);
                throw;
            }
        }

        private List<SmtpMail> CreateEmailsToSend(EmailBuildingResources emailBuildingResources, List<AdminEmailRecipient> emailRecipients)
        {
            Trace.LogEnter(nameof(MailHelper), MethodBase.GetCurrentMethod().Name);
            EmailSender emailSender = new EmailSender();
            List<SmtpMail> result = new List<SmtpMail>();

            StringFormatHelper stringHelper = new StringFormatHelper();
            ResourceManager resourceManager = LocalizedStrings.ResourceManager;

            foreach (AdminEmailRecipient emailRecipient in emailRecipients)
            {
                // The stored language must be a valid culture name, or the constructor throws.
                // That aborts the whole batch before any mail goes out. ResourceManager falls back
                // to the neutral resources when no strings exist for that culture.
                CultureInfo cultureInfo = new CultureInfo(emailRecipient.PreferredEmailCommunicationLanguage);
                string subject = resourceManager.GetString(emailBuildingResources.SubjectResourceID, cultureInfo);
                string body = resourceManager.GetString(emailBuildingResources.BodyResourceID, cultureInfo);

                if (emailBuildingResources.NeedToReplacePlaceholders())
                {
                    // Subject and body are filled from the same placeholder mapping in the
                    // recipient's culture.
                    subject = stringHelper.Format(subject, emailBuildingResources.PlaceholderNameToReplaceValueMapping, resourceManager, cultureInfo);
                    body = stringHelper.Format(body, emailBuildingResources.PlaceholderNameToReplaceValueMapping, resourceManager, cultureInfo);
                }

                if (emailBuildingResources.HasAttachment())
                {
                    // Every recipient receives the same attachment name and content.
                    result.Add(emailSender.ConstructMailWithAttachment(SERVICE_FRIENDLY_NAME_FOR_EMAILING,
                                                                        emailBuildingResources.SenderAddress, emailRecipient.Address,
                                                                        subject, body,
                                                                        emailBuildingResources.Attachment.Name, emailBuildingResources.Attachment.Content));
                }
                else
                {
                    result.Add(emailSender.ConstructMail(SERVICE_FRIENDLY_NAME_FOR_EMAILING,
                                                          emailBuildingResources.SenderAddress, emailRecipient.Address,
                                                          subject, body));
                }
            }

            return result;
        }

        /// <summary>
        /// Sender display name on every notification mail; the connection-and-authentication test
        /// uses its own literal name instead.
        /// </summary>
        public static string SERVICE_FRIENDLY_NAME_FOR_EMAILING = "SpeechLive service";
    }
}
