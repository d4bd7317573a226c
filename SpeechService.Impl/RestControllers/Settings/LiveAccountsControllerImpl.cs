/*
 * Handles create, update and delete requests for SpeechLive accounts, keeping two stores in step:
 * the account rows in the live-account repository and the JSON list kept under the
 * "Accounts.SpeechLiveAccounts" setting. POST and PUT share InsertOrUpdateAccount, which first
 * resolves the encrypted password and then queries the account service for its name, features and
 * speech recognition languages. Only after that does it run the insert or update step passed in by
 * the caller, rewrite both settings and save. DELETE instead marks the row as expired and removes
 * the entry from the settings list. Account lookup failures become a Gone response, service query
 * failures become mapped error codes, and any other exception becomes a generic error carrying its
 * message.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json;
using Zentevik.GALNENIA.SpeechExec;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;
using SpeechService.Common.Communication.Responses;
using SpeechService.Common.Enums;
using SpeechService.Common.Service.DataAccess;
using SpeechService.Common.Service.DataAccess.Repositories;
using SpeechService.Common.Service.Exceptions.AccountExceptions;
using SpeechService.Common.Service.LiveAccountManagement;
using SpeechService.Common.Service.Model;
using SpeechService.Common.Service.Model.Data;
using SpeechService.Common.Settings;
using SpeechService.Impl.Startup;

namespace SpeechService.Impl.RestControllers.Settings
{
    [CheckStartup]
    public class LiveAccountsControllerImpl : ESSControllerImplBase<SpeechLiveAccount>
    {
        public LiveAccountsControllerImpl()
        {
            // Adds POST, PUT and DELETE to the allowed methods, so these three verbs reach the
            // After* overrides below; the base class handles the rest.
            Trace.LogEnter("LiveAccountsControllerImpl", "LiveAccountsControllerImpl");
            _AllowedHTTPMethods.Add(HttpMethod.Post);
            _AllowedHTTPMethods.Add(HttpMethod.Put);
            _AllowedHTTPMethods.Add(HttpMethod.Delete);
            _ConfigurationSetting = ConfigurationSetting.SpeechLiveSetting;
        }

        protected override HttpResponseMessage AfterPost(SpeechLiveAccount deserializedJsonContent)
        {
            Trace.LogEnter("LiveAccountsControllerImpl", "AfterPost");
            // The password delegate ignores its arguments and returns the client's value, because
            // a new connection always brings its own encrypted password.
            return InsertOrUpdateAccount(deserializedJsonContent,
                (encPwdFromClient, accountID) => deserializedJsonContent.Password,
                (liveAccountRepository, accountID, userEmail, encryptedPassword) =>
                {
                    //check if live account with id already exists in database
                    //probably account has been deleted, and is being re-enabled - reactivate
                    bool liveAccountExistedinDB = false;
                    // A row with this ID may already be in the database from an earlier delete, so
                    // it is reused rather than inserted twice.
                    LIVEACCOUNT liveAccountDB = liveAccountRepository.GetAccount(accountID);
                    if (liveAccountDB == null)
                    {
                        liveAccountDB =new LIVEACCOUNT();
                    }
                    else
                    {
                        // A null ValidUntilDateTimeUtc means the account is still active. So a
                        // POST succeeds on an existing row only when that date is set and already
                        // in the past, for example a row expired by DELETE.
                        liveAccountExistedinDB = true;
                        //if not expired, cannot POST again
                        if (liveAccountDB.ValidUntilDateTimeUtc == null ||
                            liveAccountDB.ValidUntilDateTimeUtc > DateTime.UtcNow)
                        {
                            throw new LiveAccountAlreadyConnectedException();
                        }
                    }
                    
                    // Fields are overwritten in the same way for new and reactivated rows: the
                    // creation time is reset, and clearing ValidUntilDateTimeUtc marks the account
                    // active again.
                    liveAccountDB.LiveAccountID = accountID;
                    liveAccountDB.LiveAccountUserEmailEnc = Encryption.I.EncryptString(userEmail);
                    liveAccountDB.LiveAccountUserPwdEnc = encryptedPassword;
                    liveAccountDB.CreatedOnDateTimeUtc = DateTime.UtcNow;
                    liveAccountDB.ValidUntilDateTimeUtc = null;
                    liveAccountDB.LastModifiedOnDateTimeUtc = null;
                    // A reused row came from GetAccount on this repository's context, so it is not
                    // inserted again; the SaveChanges call in InsertOrUpdateAccount writes it.
                    if (!liveAccountExistedinDB)
                    {
                        //insert only of not exists!
                        liveAccountRepository.InsertAccount(liveAccountDB);
                    }
                    
                },
                () => HttpStatusCode.Created);
        }

        protected override HttpResponseMessage AfterPut(SpeechLiveAccount deserializedJsonContent)
        {
            Trace.LogEnter("LiveAccountsControllerImpl", "AfterPut");
            // PUT may carry the placeholder instead of a password. In that case the stored
            // encrypted password is loaded so that the account service query gets real
            // credentials.
            return InsertOrUpdateAccount(deserializedJsonContent,
                (encPwdFromClient, accountID) =>
                {
                    //if sentinel is received for pwd, use existing pwd from db
                    //(UI cannot receive pwd, so a sentinel sequence is used)
                    if (StringHelper.compare(deserializedJsonContent.Password, AccountSettings.PasswordPlaceholder, true))
                    {
                        // Uses its own short context because it runs before InsertOrUpdateAccount
                        // opens its main context.
                        using (var ctx = new ModelHelper().GetDBContext(DbContextCallOrigin.SE_WSI))
                        {
                            var acctRepo = new LiveAccountRepository(ctx);
                            var liveAccountDB = acctRepo.GetAccount(accountID);
                            if (liveAccountDB == null)
                            {
                                // Thrown here, it is turned into a Gone response by
                                // InsertOrUpdateAccount's catch.
                                throw new LiveAccountNotFoundException();
                            }
                            return liveAccountDB.LiveAccountUserPwdEnc;
                        }
                    }

                    return deserializedJsonContent.Password;
                },
                (liveAccountRepository, accountID, userEmail, encryptedPassword) =>
                {
                    // Unlike POST, the update does not check ValidUntilDateTimeUtc, so an expired
                    // row can be edited but not reactivated this way.
                    var liveAccountDB = liveAccountRepository.GetAccount(accountID);
                    if (liveAccountDB == null)
                    {
                        throw new LiveAccountNotFoundException();
                    }

                    liveAccountDB.LiveAccountUserEmailEnc = Encryption.I.EncryptString(userEmail);
                    liveAccountDB.LiveAccountUserPwdEnc = encryptedPassword;
                    liveAccountDB.LastModifiedOnDateTimeUtc = DateTime.UtcNow;
                },
                () => HttpStatusCode.OK);
        }

        protected override HttpResponseMessage AfterDelete(SpeechLiveAccount deserializedJsonContent)
        {
            Trace.LogEnter("LiveAccountsControllerImpl", "AfterDelete");
            try
            {
                // A non-numeric ID throws a FormatException, which falls through to the generic
                // error response.
                int accountID = int.Parse(deserializedJsonContent.ID);
                //update live account record
                using (var ctx = new ModelHelper().GetDBContext(DbContextCallOrigin.SE_WSI))
                {
                    var liveAccountRepository = new LiveAccountRepository(ctx);
                    var settingRepository = new SettingRepository(ctx);

                    //update live account record
                    var liveAccountDB = liveAccountRepository.GetAccount(accountID);
                    // A null ValidUntilDateTimeUtc compares as false, so active accounts pass this
                    // check. An account with a date at or before now counts as already deleted and
                    // gets Gone.
                    if (liveAccountDB == null || liveAccountDB.ValidUntilDateTimeUtc <= DateTime.UtcNow)
                    {
                        throw new LiveAccountNotFoundException();
                    }

                    // The row is kept and only expired, which is what lets a later POST with the
                    // same ID reactivate it.
                    liveAccountDB.ValidUntilDateTimeUtc = DateTime.UtcNow;
                    liveAccountDB.LastModifiedOnDateTimeUtc = DateTime.UtcNow;

                    //update account settings
                    AccountSettings currentAccountSettingsObj =
                        JsonConvert.DeserializeObject<AccountSettings>(
                            settingRepository.GetSettingValue("Accounts.SpeechLiveAccounts"));
                    // Removes every settings entry with this ID, so duplicates disappear too. Each
                    // stored ID is parsed, and a non-numeric one throws into the generic error
                    // path.
                    currentAccountSettingsObj.SpeechLiveAccounts.RemoveAll(acc => int.Parse(acc.ID) == accountID);

                    string updatedSpeechLiveAccountListJsonString = JsonConvert.SerializeObject(currentAccountSettingsObj);
                    settingRepository.SetSettingValue("Accounts.SpeechLiveAccounts", updatedSpeechLiveAccountListJsonString);

                    liveAccountRepository
                        .SaveChanges(); //persist to BD, even if the setting above was an existing setting not a new setting and hence save was not done in DB for that setting
                }

                return CreateSuccessResponse(HttpStatusCode.OK, null);
            }
            catch (Exception e)
            {
                // Both a missing row and an already expired row end up here as Gone, not as a
                // generic error.
                if (e is LiveAccountNotFoundException)
                {
                    return CreateGoneResponse();
                }
                SpeechServiceErrorResponse errorResponse = new SpeechServiceErrorResponse(SpeechServiceCommonConfigurationErrorCodes.GenericSpeechServiceCommonError, e.Message);
                return CreateCustomErrorHttpResponse(errorResponse);
            }
        }

        /// <summary>
        /// The order matters: the password is resolved, then the account service is queried, then
        /// the delegate writes the row. A rejected query therefore leaves the database untouched.
        /// </summary>
        HttpResponseMessage InsertOrUpdateAccount(SpeechLiveAccount accountFromJson,
            Func<string, int, string> getEncryptedPassword,
            Action<LiveAccountRepository, int, string, string> doInsertOrUpdate,
            Func<HttpStatusCode> getSuccessStatusCode)
        {
            Trace.LogEnter("LiveAccountsControllerImpl", "InsertOrUpdateAccount");
            try
            {
                // Parsing happens inside the try block, so a malformed ID returns the generic
                // error response instead of escaping.
                int accountID = int.Parse(accountFromJson.ID);
                string userEmail = accountFromJson.Login;
                var encPwdFromClient = accountFromJson.Password;
                // For PUT with the placeholder this opens its own context and may throw
                // LiveAccountNotFoundException before anything else runs.
                string encryptedPassword = getEncryptedPassword(encPwdFromClient, accountID);
                // This is the same object as the request body, not a copy. The service details
                // assigned below change the deserialized input directly.
                var speechLiveAccount = accountFromJson;
                using (var ctx = new ModelHelper().GetDBContext(DbContextCallOrigin.SE_WSI))
                {
                    var liveAccountRepository = new LiveAccountRepository(ctx);
                    var settingRepository = new SettingRepository(ctx);
                    // Contacts the account service with the resolved credentials. Its
                    // QueryAccountInformationException is mapped to a specific error code in the
                    // catch.
                    LiveAccountCacheItem liveAccountInfo = AccountInformationCollector.Collect(
                        settingRepository.GetSpeechLiveSettings(),
                        accountID, userEmail, encryptedPassword);

                    speechLiveAccount.Name = liveAccountInfo.AccountName;
                    speechLiveAccount.IsTranscriptionServiceEnabled = liveAccountInfo.TSEnabled;
                    speechLiveAccount.IsTranscriptionServiceMultiSpeakerEnabled = liveAccountInfo.TSMultiSpeakerEnabled;
                    speechLiveAccount.IsSpeechRecognitionEnabled = liveAccountInfo.NDEVEnabled;
                    speechLiveAccount.TranscriptionServiceLanguageCode = liveAccountInfo.TSLanguage;

                    // Runs the POST or PUT specific row logic inside this context, so the
                    // SaveChanges below commits it together with the settings.
                    doInsertOrUpdate(liveAccountRepository, accountID, userEmail, encryptedPassword);

                    //update account settings
                    var existingSpeechLiveAccounts = settingRepository.GetSettingValue("Accounts.SpeechLiveAccounts");
                    AccountSettings updatedAccountSettingsObj;
                    // A missing setting starts a fresh list holding only this account.
                    if (existingSpeechLiveAccounts == null)
                    {
                        updatedAccountSettingsObj = new AccountSettings()
                        {
                            SpeechLiveAccounts = new System.Collections.Generic.List<SpeechLiveAccount> { speechLiveAccount }
                        };
                    }
                    else
                    {
                        updatedAccountSettingsObj =
                            JsonConvert.DeserializeObject<AccountSettings>(existingSpeechLiveAccounts);
                        // Remove then add replaces any entries with this ID by one current entry,
                        // placed at the end. For example, stored IDs [3, 5, 3] with ID 3 become
                        // [5, 3].
                        updatedAccountSettingsObj.SpeechLiveAccounts.RemoveAll(acc => int.Parse(acc.ID) == accountID);
                        updatedAccountSettingsObj.SpeechLiveAccounts.Add(speechLiveAccount);
                    }

                    // The list is serialized now, before the password is swapped for the
                    // placeholder. The stored JSON therefore keeps the encrypted password the
                    // client sent or the one loaded from the database.
                    string updatedSpeechLiveAccountListJsonString = JsonConvert.SerializeObject(updatedAccountSettingsObj);
                    settingRepository.SetSettingValue("Accounts.SpeechLiveAccounts", updatedSpeechLiveAccountListJsonString);

                    //update ndev languages
                    var existingNdevLanguageAllowancesJson = settingRepository.GetSettingValue("Service.NDEVSrLanguageAllowances");
                    // Starts empty so that, when no allowance setting exists yet,
                    // CreateNdevSupportedAndAllowedList uses the preferred languages as defaults.
                    var existingNdevLanguageAllowances = new System.Collections.Generic.List<NdevLanguage>();
                    if (existingNdevLanguageAllowancesJson != null)
                    {
                        existingNdevLanguageAllowances = JsonConvert.DeserializeObject<System.Collections.Generic.List<NdevLanguage>>(existingNdevLanguageAllowancesJson);
                    }

                    // The allowance list is rebuilt from the languages this account supports, so
                    // languages it no longer reports are dropped.
                    string updatedNdevLanguageAllowancesJson = JsonConvert.SerializeObject(
                        CreateNdevSupportedAndAllowedList(existingNdevLanguageAllowances,
                            liveAccountInfo.SupportedNDEVLanguages, liveAccountInfo.PreferredNDEVLanguages));
                    settingRepository.SetSettingValue("Service.NDEVSrLanguageAllowances", updatedNdevLanguageAllowancesJson);

                    //persist to BD, even if the setting above was an existing setting not a new setting and hence save was not done in DB for that setting
                    liveAccountRepository.SaveChanges();
                    // Both repositories share one context, so this second call may find nothing
                    // left to write.
                    settingRepository.SaveChanges();
                }

                //do not copy encrypted Password to ResponseContent
                speechLiveAccount.Password = AccountSettings.PasswordPlaceholder;
                // The status code is chosen by the caller: Created for POST, OK for PUT.
                return CreateSuccessResponse(getSuccessStatusCode(), speechLiveAccount);
            }
            catch (Exception e)
            {
                if (e is QueryAccountInformationException)
                {
                    var queryErrorExc = (QueryAccountInformationException)e;
                    // The exception's numeric code is cast straight to the common error enum, so
                    // its values must line up with that enum.
                    SpeechServiceErrorResponse queryErrorResponse = new SpeechServiceErrorResponse((SpeechServiceCommonConfigurationErrorCodes)queryErrorExc.ErrorCode, GetErrorText(queryErrorExc));
                    return CreateCustomErrorHttpResponse(queryErrorResponse);
                }
                if (e is LiveAccountNotFoundException)
                {
                    return CreateGoneResponse();
                }
                SpeechServiceErrorResponse errorResponse = new SpeechServiceErrorResponse(SpeechServiceCommonConfigurationErrorCodes.GenericSpeechServiceCommonError, e.Message);
                return CreateCustomErrorHttpResponse(errorResponse);
            }
        }

        /// <summary>
        /// Returns one entry per supported language, in the supported order. Existing non-empty
        /// allowances are kept per language, and a language not found in them is disallowed.
        /// Preferred languages are used only when no allowances exist at all.
        /// </summary>
        System.Collections.Generic.List<NdevLanguage> CreateNdevSupportedAndAllowedList(
            System.Collections.Generic.List<NdevLanguage> existingAllowedLanguages,
            string[] ndevSupportedLanguages, string[] ndevPreferredLanguages)
        {
            Trace.LogEnter("LiveAccountsControllerImpl", "CreateNdevSupportedAndAllowedList");
            var createdNdevSupportedAndAllowedList = new System.Collections.Generic.List<NdevLanguage>();

            foreach (var langCode in ndevSupportedLanguages)
            {
                bool langIsGloballyAllowed = false;

                // Example: existing [en allowed, de denied], supported [en, fr], preferred [fr]
                // gives en allowed and fr denied. With an empty existing list, the same input
                // gives en denied and fr allowed.
                if (existingAllowedLanguages != null && existingAllowedLanguages.Count > 0)
                {
                    // If a language code appears more than once, only the first existing entry
                    // counts.
                    var existingLanguageSetting = existingAllowedLanguages.FirstOrDefault(x => x.LanguageCode == langCode);
                    if (existingLanguageSetting != null)
                    {
                        langIsGloballyAllowed = existingLanguageSetting.IsAllowed;
                    }
                }
                else
                {
                    langIsGloballyAllowed = ndevPreferredLanguages.Contains(langCode);
                }

                createdNdevSupportedAndAllowedList.Add(new NdevLanguage { LanguageCode = langCode, IsAllowed = langIsGloballyAllowed });
            }

            return createdNdevSupportedAndAllowedList;
        }

        /// <summary>
        /// Falls back to the exception's own message. Only the four SpeechLive codes below are
        /// replaced with resource texts.
        /// </summary>
        string GetErrorText(QueryAccountInformationException ex)
        {
            Trace.LogEnter("LiveAccountsControllerImpl", "GetErrorText");
            //default message: display errorinfo from exception thrown
            string errorText = ex.Message;

            //error codes for SpeechLive
            switch ((SpeechServiceCommonConfigurationErrorCodes)ex.ErrorCode)
            {
                case SpeechServiceCommonConfigurationErrorCodes.ErrorSpeechLiveFailedToConnect:
                    errorText = Properties.NonLocalizedResource.ErrorSpeechLiveFailedToConnect;
                    break;

                case SpeechServiceCommonConfigurationErrorCodes.ErrorSpeechLiveNoAccountReturned:
                    errorText = Properties.NonLocalizedResource.ErrorSpeechLiveNoAccountReturned;
                    break;

                case SpeechServiceCommonConfigurationErrorCodes.ErrorSpeechLiveMultipleAccountsReturned:
                    errorText = Properties.NonLocalizedResource.ErrorSpeechLiveMultipleAccountsReturned;
                    break;

                case SpeechServiceCommonConfigurationErrorCodes.ErrorSpeechLiveNonEnterpriseAccountReturned:
                    errorText = Properties.NonLocalizedResource.ErrorSpeechLiveNonEnterpriseAccountReturned;
                    break;
            }

            return errorText;
        }
    }
}
