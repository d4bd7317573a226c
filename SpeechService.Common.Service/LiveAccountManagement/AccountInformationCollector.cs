/*
 * Builds a LiveAccountCacheItem for one SpeechLive account by querying two remote services in
 * sequence. The broker service returns the subscriptions associated with the author credentials.
 * Exactly one of them must match the account ID, and its name must end in ".e". The regional
 * service, reached through that subscription's URL, then supplies the user's finished folder,
 * transcription settings and speech recognition settings, which are copied into the cache item. A
 * separate method reads the stored account credentials from the database.
 */
using Zentevik.GALNENIA.SpeechExec;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;
using SpeechService.Common.Enums;
using SpeechService.Common.Service.Common;
using SpeechService.Common.Service.Controllers;
using SpeechService.Common.Service.DataAccess;
using SpeechService.Common.Service.DataAccess.Repositories;
using SpeechService.Common.Service.Exceptions.AccountExceptions;
using SpeechService.Common.Service.Model;
using SpeechService.Common.Service.Model.Data;
using SpeechService.Common.Service.SELiveBroker;
using SpeechService.Common.Service.WebDriveServer;
using System;
using System.Linq;
using System.ServiceModel;

namespace SpeechService.Common.Service.LiveAccountManagement
{
    public class AccountInformationCollector
    {
        public static LiveAccountCacheItem Collect(SpeechLiveDBSettings speechLiveSettings, int accountID, string userEmail, string password)
        {
            Trace.LogEnter($"{nameof(AccountInformationCollector)}", $"{nameof(Collect)}", "accountID: {0}, userEmail: {1}", accountID, userEmail);

            // This version string is sent to the broker together with the credentials on the
            // subscription query.
            const string BROKER_SERVICE_VERSION = "1.880.0.0";

            try
            {
                AzureBrokerController brokerController = new AzureBrokerController(speechLiveSettings);

                // The password argument arrives encrypted and is decrypted only for this broker
                // call.
                SubscriptionListContext subscriptionList = brokerController.SELiveBrokerClient.GetAssociatedSubscriptionList(userEmail, Encryption.I.DecryptString(password), (int)UserRole.Author, BROKER_SERVICE_VERSION);

                SubscriptionContext subscriptionOfAccount = null;
                // SingleOrDefault throws InvalidOperationException when more than one subscription
                // has the ID, which is reported as a duplicate with code 2020.
                try
                {
                    subscriptionOfAccount = subscriptionList.AssociatedSubscriptions.SingleOrDefault(acc => acc.SubscriptionId == accountID);
                }
                catch (InvalidOperationException)
                {
                    throw new QueryAccountInformationException($"There are more than one SpeechLive accounts with ID {accountID}", (int)SpeechServiceCommonConfigurationErrorCodes.ErrorSpeechLiveMultipleAccountsReturned);
                }
                // When no subscription has the ID, SingleOrDefault returns null, and that case is
                // reported with the not-found code.
                if (subscriptionOfAccount == null)
                {
                    throw new QueryAccountInformationException($"The SpeechLive account with ID {accountID} not found", (int)SpeechServiceCommonConfigurationErrorCodes.ErrorSpeechLiveNoAccountReturned);
                }

                // The suffix test ignores case, so a subscription named "sales.E" passes and one
                // named "sales" fails.
                if (!IsEnterpriseSpeechLiveAccount(subscriptionOfAccount))
                {
                    throw new QueryAccountInformationException($"The SpeechLive account with ID {accountID} is not an Enterprise specific account", (int)SpeechServiceCommonConfigurationErrorCodes.ErrorSpeechLiveNonEnterpriseAccountReturned);
                }

                // The following calls to the regional service endpoint require Author permission
                ClientEndpointBehavior endpointBehavior = new ClientEndpointBehavior(new ClientMessageInspector(new UserAccount(accountID, userEmail, password, UserRole.Author)));

                // The UserAccount in the endpoint behavior receives the password still encrypted,
                // as it was passed to Collect.
                var regionalServiceController = new AzureRegionalServiceController(subscriptionOfAccount.RegionalServiceBaseUrl, endpointBehavior, speechLiveSettings);

                // Exactly one folder of type Finished is expected. None gives the generic error
                // code. More than one makes SingleOrDefault throw InvalidOperationException, which
                // the outer catch rethrows unchanged.
                WebDriveFolder finishedFolder = regionalServiceController.SELiveServiceClient.GetUserSettings(userEmail, UserRole.Author).FolderConfiguration.Folders.SingleOrDefault(f => f.FolderType == (int)WebDriveFolderTypes.Finished);
                if (finishedFolder == null)
                {
                    throw new QueryAccountInformationException($"The SpeechLive user {userEmail} in account {subscriptionOfAccount.SubscriptionName} does not have any finished folder", (int)SpeechServiceCommonConfigurationErrorCodes.GenericSpeechServiceCommonError);
                }

                // Get account speech service settings
                TranscriptionServiceAccountSettingsContext tsAccountSettings = regionalServiceController.SELiveServiceClient.GetTranscriptionServiceAccountSettings();
                NdevSrSettingsContext ndevSettings = regionalServiceController.SELiveServiceClient.GetNdevSrSettings();

                var accountCacheItem = new LiveAccountCacheItem();
                accountCacheItem.AccountID = accountID;
                accountCacheItem.AccountName = subscriptionOfAccount.SubscriptionName;
                accountCacheItem.RegionalServiceUrl = subscriptionOfAccount.RegionalServiceBaseUrl;
                accountCacheItem.TSEnabled = tsAccountSettings.IsTranscriptionServiceEnabled;
                accountCacheItem.TSMultiSpeakerEnabled = tsAccountSettings.IsMultiSpeakerTranscriptionEnabled;
                accountCacheItem.TSLanguage = tsAccountSettings.DefaultTranscriptionServiceLanguageCode;
                accountCacheItem.NDEVEnabled = ndevSettings.IsNdevSrEnabled;
                // Language lists are separated by semicolons, so "a;b" becomes two entries and an
                // empty string becomes one empty entry.
                accountCacheItem.SupportedNDEVLanguages = ndevSettings.SupportedNdevLanguageCodes.Split(';');
                accountCacheItem.PreferredNDEVLanguages = ndevSettings.PreferredNdevLanguageCodes.Split(';');
                accountCacheItem.FinishedFolderID = finishedFolder.FolderId;
                accountCacheItem.SessionInfo = subscriptionOfAccount.SessionInfo;
                // The item is marked LastRefreshOK only after every remote call above has
                // succeeded.
                accountCacheItem.State = LiveAccountCacheItemState.LastRefreshOK;

                return accountCacheItem;
            }
            catch (Exception ex)
            {
                // When the regional service URI inside account is wrong, the resolved endpoint address will lead to "EndpointNotFoundException"
                if (ex is EndpointNotFoundException || ex is TimeoutException)
                {
                    // Both connection errors map to the single failed-to-connect code. Everything
                    // else passes through the else branch unchanged, including the
                    // QueryAccountInformationException instances thrown above.
                    throw new QueryAccountInformationException("Connection to SpeechLive service failed", (int)SpeechServiceCommonConfigurationErrorCodes.ErrorSpeechLiveFailedToConnect);
                }
                else
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// The name of the SpeechLive account must have ".e" suffix
        /// </summary>
        /// <param name="liveAccount"></param>
        /// <returns></returns>
        private static bool IsEnterpriseSpeechLiveAccount(SubscriptionContext liveAccount)
        {
            Trace.LogEnter($"{nameof(AccountInformationCollector)}", $"{nameof(IsEnterpriseSpeechLiveAccount)}", "accountID: {0}", liveAccount.SubscriptionId);

            return liveAccount.SubscriptionName.EndsWith(".e", StringComparison.InvariantCultureIgnoreCase);
        }

        public static UserAccount GetUserCredentialsFromLiveAccount(LiveAccountCacheItem accountCacheItem)
        {
            Trace.LogEnter($"{nameof(AccountInformationCollector)}", $"{nameof(GetUserCredentialsFromLiveAccount)}");

            // If no row exists for the account ID, both credentials stay as empty strings and a
            // UserAccount is still returned rather than an error.
            string userEmail = "";
            string password = "";
            using (Entities modelContext = new ModelHelper().GetDBContext(DbContextCallOrigin.SpeechLiveWebService))
            {
                LiveAccountRepository liveAccountRepository = new LiveAccountRepository(modelContext);
                LIVEACCOUNT acc = liveAccountRepository.GetAccount(accountCacheItem.AccountID);
                if (acc != null)
                {
                    // Only the email is decrypted here. The password keeps its encrypted form, the
                    // same form Collect expects for its password argument.
                    userEmail = Encryption.I.DecryptString(acc.LiveAccountUserEmailEnc);
                    password = acc.LiveAccountUserPwdEnc;
                }
            }

            return new UserAccount(accountCacheItem.AccountID, userEmail, password, UserRole.Author);
        }
    }
}
