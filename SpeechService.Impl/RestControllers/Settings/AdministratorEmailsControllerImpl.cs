/*
 * Keeps the administrator email list in step with POST and DELETE requests; the list is stored as
 * one JSON array under the setting Emailing.AdminEmailList. AfterPost and AfterDelete both work
 * the same way while holding the shared static lock. Each reads the setting and deserializes it,
 * with an empty or missing value becoming an empty list. Each then edits the list in memory and
 * serializes the whole list back before saving. Recipients are matched by Address: POST adds a
 * recipient or updates its language, and DELETE removes it if present.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using Zentevik.GALNENIA.SpeechExec;
using SpeechService.Common.Enums;
using SpeechService.Common.Service.DataAccess.Repositories;
using SpeechService.Common.Service.Model;
using SpeechService.Common.Settings;
using SpeechService.Impl.Startup;
using Newtonsoft.Json;
using SpeechService.Common.Service.Model.Data;

namespace SpeechService.Impl.RestControllers.Settings
{
    [CheckStartup]
    public class AdministratorEmailsControllerImpl : ESSControllerImplBase<AdminEmailRecipient>
    {
        /// <summary>
        /// Requests read, change and write back the whole list one at a time, so no request's
        /// change is lost to another's.
        /// </summary>
        private static readonly object _AdminEmailListLock = new object();

        /// <summary>
        /// Adds POST and DELETE to the inherited allowed-method list and ties this controller to
        /// the administrator-emails configuration setting.
        /// </summary>
        public AdministratorEmailsControllerImpl() : base()
        {
            _AllowedHTTPMethods.Add(HttpMethod.Post);
            _AllowedHTTPMethods.Add(HttpMethod.Delete);
            _ConfigurationSetting = ConfigurationSetting.CS_AdministratorEmails;
        }

        /// <summary>
        /// Upserts one recipient. An unknown address is appended and answered with 201 Created. A
        /// known address only gets its preferred language replaced and is answered with 200 OK.
        /// Either way the response body is the request's recipient, not the stored entry.
        /// </summary>
        protected override HttpResponseMessage AfterPost(AdminEmailRecipient adminEmailRecipient)
        {
            Trace.LogEnter("AdministratorEmailsControllerImpl", "AfterPost");

            // A language that IsValidLanguage rejects is stored as "en" instead, both for new
            // recipients and for updates.
            if (!PreferredEmailCommunicationLanguage.IsValidLanguage(adminEmailRecipient.PreferredEmailCommunicationLanguage))
            {
                adminEmailRecipient.PreferredEmailCommunicationLanguage = "en";
            }

            // The lock is taken before the database context opens and is held through the save;
            // returning from inside disposes the context and then releases the lock.
            lock (_AdminEmailListLock)
            using (Entities entities = new ModelHelper().GetDBContext(DbContextCallOrigin.ExternalRestCall))
            {
                SettingRepository settingRepository = new SettingRepository(entities);

                string jsonSettingValue = settingRepository.GetSettingValue("Emailing.AdminEmailList");
                // A missing or empty setting starts from an empty list, so the first POST creates
                // the array.
                List<AdminEmailRecipient> currentEmailRecipients = string.IsNullOrEmpty(jsonSettingValue) ? new List<AdminEmailRecipient>() :
                                JsonConvert.DeserializeObject<List<AdminEmailRecipient>>(jsonSettingValue);

                // The first entry with the same Address is the one updated; its fields other than
                // the language stay as stored.
                AdminEmailRecipient currentEmailRecipient = currentEmailRecipients.FirstOrDefault(a => a.Address == adminEmailRecipient.Address);
                HttpStatusCode httpStatusCode;

                if (currentEmailRecipient != null)
                {
                    httpStatusCode = HttpStatusCode.OK;
                    currentEmailRecipient.PreferredEmailCommunicationLanguage = adminEmailRecipient.PreferredEmailCommunicationLanguage;
                }
                else
                {
                    httpStatusCode = HttpStatusCode.Created;
                    currentEmailRecipients.Add(adminEmailRecipient);
                }

                // The whole list is rewritten as one JSON value, under the lock taken above.
                settingRepository.SetSettingValue("Emailing.AdminEmailList", JsonConvert.SerializeObject(currentEmailRecipients));
                settingRepository.SaveChanges();
                return CreateSuccessResponse(httpStatusCode, adminEmailRecipient);
            }
        }

        /// <summary>
        /// Removes the recipient whose Address matches. If none matches, nothing is written and the
        /// answer is still 200 OK with no body, so deleting the same address twice gives the same
        /// response.
        /// </summary>
        protected override HttpResponseMessage AfterDelete(AdminEmailRecipient adminEmailRecipient)
        {
            Trace.LogEnter("AdministratorEmailsControllerImpl", "AfterDelete");

            lock (_AdminEmailListLock)
            using (Entities entities = new ModelHelper().GetDBContext(DbContextCallOrigin.ExternalRestCall))
            {
                SettingRepository settingRepository = new SettingRepository(entities);

                string jsonSettingValue = settingRepository.GetSettingValue("Emailing.AdminEmailList");
                List<AdminEmailRecipient> currentEmailRecipients = string.IsNullOrEmpty(jsonSettingValue) ? new List<AdminEmailRecipient>() :
                                JsonConvert.DeserializeObject<List<AdminEmailRecipient>>(jsonSettingValue);

                AdminEmailRecipient currentEmailRecipient = currentEmailRecipients.FirstOrDefault(a => a.Address == adminEmailRecipient.Address);

                // Only an actual removal rewrites and saves the setting.
                if (currentEmailRecipient != null)
                {
                    currentEmailRecipients.Remove(currentEmailRecipient);
                    settingRepository.SetSettingValue("Emailing.AdminEmailList", JsonConvert.SerializeObject(currentEmailRecipients));
                    settingRepository.SaveChanges();
                }
            }

            return CreateSuccessResponse(HttpStatusCode.OK, null);
        }

    }
}
