/*
 * Keeps an in-memory cache of live account data keyed by account ID, shared through the static
 * instance I. UpdateAllAccounts walks the LIVEACCOUNT table and, for each account that is
 * unexpired or has dictations with a non-zero LocalQueueState, asks AccountInformationCollector
 * for fresh data and stores it if valid. A failed collection or an expired account marks an
 * existing entry LastRefreshFailed instead of removing it. GetAccount looks an entry up by ID,
 * FindSuitableAccountForDictation picks the first LastRefreshOK entry for a queued dictation, and
 * IsCacheAvailable turns true once an update pass completes.
 */
using SpeechService.Common.Service.DataAccess;
using SpeechService.Common.Service.DataAccess.Repositories;
using SpeechService.Common.Service.Exceptions.AccountExceptions;
using SpeechService.Common.Service.LiveAccountManagement;
using SpeechService.Common.Service.Model;
using SpeechService.Common.Service.Model.Data;
using System;
using System.Collections.Concurrent;
using System.Linq;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;
using Zentevik.GALNENIA.SpeechExec.DictController;
using Zentevik.GALNENIA.SpeechExec.DictController.DictationControlInterface;
using LIVEACCOUNT = SpeechService.Common.Service.Model.Data.LIVEACCOUNT;

namespace SpeechService.SpeechLiveServiceConnector.LiveAccountManagement
{
    public class AccountManager
    {
        /// <summary>
        /// The static constructor creates the shared instance returned by I; the public constructor
        /// can still create separate managers, each with its own empty cache.
        /// </summary>
        static AccountManager()
        {
            if (_Instance == null)
            {
                _Instance = new AccountManager();
            }
        }

        public AccountManager()
        {
            Zentevik.GALNENIA.SpeechExec.Trace.LogEnter(nameof(AccountManager), nameof(AccountManager));
            _accounts = new ConcurrentDictionary<int, LiveAccountCacheItem>();
        }

        /// <summary>
        /// Returns the cached item whatever its state, including LastRefreshFailed; an unknown ID
        /// throws AccountCacheItemNotFoundException rather than returning null.
        /// </summary>
        public LiveAccountCacheItem GetAccount(int accountID)
        {
            Zentevik.GALNENIA.SpeechExec.Trace.LogEnter(nameof(AccountManager), nameof(GetAccount), "accountID: {0}", accountID);

            if (_accounts.TryGetValue(accountID, 
                out LiveAccountCacheItem accountCacheItem))
            {
                return accountCacheItem; // return this
            }

            throw new AccountCacheItemNotFoundException();
        }
        

        private void QueryFromSpeechLiveAndAddOrUpdateAccount(LIVEACCOUNT account, SettingRepository settingRepository)
        {
            Zentevik.GALNENIA.SpeechExec.Trace.LogEnter(nameof(AccountManager), "AddOrUpdateLiveAccount", "accountID: {0}", account.LiveAccountID);

            // The login is decrypted from the stored email, while the stored password value is
            // passed on unchanged.
            string login = Zentevik.GALNENIA.SpeechExec.Common.Utility.Encryption.I.DecryptString(account.LiveAccountUserEmailEnc);
            string password = account.LiveAccountUserPwdEnc;

            // Settings come from the repository the caller created on UpdateAllAccounts' context.
            SpeechLiveDBSettings settings = settingRepository.GetSpeechLiveSettings();

            LiveAccountCacheItem accountCacheItem = null;

            // do not propagate any exception now, to not prevent load the rest of active live accounts from DB;
            // an incomplete item counts as a failed refresh
            try
            {
                accountCacheItem = AccountInformationCollector.Collect(settings, account.LiveAccountID, login,
                    password);
                // Validating inside this try turns an incomplete item into null here, so
                // AddOrUpdateAccount's own validation can't throw out of the update loop and skip
                // the remaining accounts.
                ValidateLiveAccountCacheItem(accountCacheItem);
            }
            catch (Exception ex)
            {
                accountCacheItem = null;
                Zentevik.GALNENIA.SpeechExec.Trace.LogError(ex);
            }

            AddOrUpdateAccount(account.LiveAccountID, accountCacheItem);
        }

        /// <summary>
        /// A non-null item replaces the cached entry or is added; a null item adds nothing for an
        /// unknown ID and marks a known entry LastRefreshFailed.
        /// </summary>
        private void AddOrUpdateAccount(int accountID, LiveAccountCacheItem newCacheItem)
        {
            Zentevik.GALNENIA.SpeechExec.Trace.LogEnter(nameof(AccountManager), "AddOrUpdateAccount", "accountID: {0}", accountID);

            // Validation throws for incomplete items; QueryFromSpeechLiveAndAddOrUpdateAccount
            // validates first and hands such an item on as null.
            if (newCacheItem != null)
            {
                // may throw exception if account is not valid (invalid credentials by example)
                ValidateLiveAccountCacheItem(newCacheItem);
            }

            // Checked first because the add branch of AddOrUpdate would otherwise store a null
            // value for an unknown ID.
            bool exists = _accounts.TryGetValue(accountID, out LiveAccountCacheItem accountCacheItem);

            if (!exists && newCacheItem == null)
            {
                return; // no need to update, nothing to do
            }


            _accounts.AddOrUpdate(accountID,
                newCacheItem,
                (id, existingCacheItem) =>
                {
                    if (newCacheItem != null)
                    {
                        // swap
                        existingCacheItem = newCacheItem;
                    }
                    else
                    {
                        // The outdated item is kept, not removed, so GetAccount still finds it;
                        // FindSuitableAccountForDictation skips it because its state is not
                        // LastRefreshOK.
                        existingCacheItem.State = Common.Service.Common.LiveAccountCacheItemState.LastRefreshFailed;
                    }

                    return existingCacheItem;
                });


        }

        private void ValidateLiveAccountCacheItem(LiveAccountCacheItem accountCacheItem)
        {
            Zentevik.GALNENIA.SpeechExec.Trace.LogEnter(nameof(AccountManager), nameof(ValidateLiveAccountCacheItem));
            // An item counts as complete only with a non-zero account ID, a regional service URL,
            // a finished folder ID and session info; e.g. AccountID 7 with empty SessionInfo
            // throws. Its State is not checked.
            if (accountCacheItem.AccountID == 0
                || string.IsNullOrEmpty(accountCacheItem.RegionalServiceUrl)
                || accountCacheItem.FinishedFolderID == Guid.Empty
                || string.IsNullOrEmpty(accountCacheItem.SessionInfo))
            {
                throw new AccountCacheItemInvalidException();
            }
        }

        private void RemoveAccount(LIVEACCOUNT account)
        {
            Zentevik.GALNENIA.SpeechExec.Trace.LogEnter(nameof(AccountManager), "AddOrUpdateAccount", "accountID: {0}", account.LiveAccountID);

            // Throws AccountCacheItemCannotBeRemovedException when the ID is not in the cache.
            if (!_accounts.TryRemove(account.LiveAccountID, out LiveAccountCacheItem accountCacheItem))
            {
                throw new AccountCacheItemCannotBeRemovedException();
            }

        }

        /// <summary>
        /// One database context serves the whole pass. An account is refreshed if it has no expiry,
        /// expires after the current UTC time, or still has a dictation with a non-zero
        /// LocalQueueState; e.g. an account that expired yesterday with no such dictation is not
        /// queried, and only an existing cache entry for it is marked failed.
        /// </summary>
        public void UpdateAllAccounts()
        {
            Zentevik.GALNENIA.SpeechExec.Trace.LogEnter(nameof(AccountManager), nameof(UpdateAllAccounts));

            using (Entities context = new ModelHelper().GetDBContext(DbContextCallOrigin.Service))
            {
                // refresh live accounts that have open dictations
                foreach (LIVEACCOUNT account in context.LIVEACCOUNTs)
                {
                    if (account.ValidUntilDateTimeUtc == null 
                        || account.ValidUntilDateTimeUtc > DateTime.UtcNow 
                        || context.DICTATIONs.Any(dict => dict.LiveAccountID == account.LiveAccountID && dict.LocalQueueState != 0))
                    {
                        QueryFromSpeechLiveAndAddOrUpdateAccount(account, new SettingRepository(context));
                    }
                    else // if account has no dictation queue issues AND is not valid anymore, "remove" it from cache
                    {
                        AddOrUpdateAccount(account.LiveAccountID, null);
                    }
                }
            }

            // Set only after every account has been processed; an exception from the database or
            // the loop leaves the flag false.
            if (!IsCacheAvailable)
            {
                IsCacheAvailable = true;
            }
        }

        /// <summary>
        /// A plain Exception is thrown for any state other than the two queued ones, and
        /// AccountCacheItemNotFoundException when no cached account is LastRefreshOK.
        /// </summary>
        public LiveAccountCacheItem FindSuitableAccountForDictation(DictationInformation dictInfo)
        {
            Zentevik.GALNENIA.SpeechExec.Trace.LogEnter(nameof(AccountManager), "FindSuitableAccount");
            LiveAccountCacheItem suitableAccount = null;
            // Both queued states pick the first LastRefreshOK account; dictionary order decides which one
            // when several are LastRefreshOK.
            switch (dictInfo.State)
            {
                case enDictationState.QUEUED_FOR_TRANSCRIPTION:
                    suitableAccount = _accounts.Values.FirstOrDefault(acc => acc.State == 
                        Common.Service.Common.LiveAccountCacheItemState.LastRefreshOK);
                    break;
                case enDictationState.QUEUED_FOR_SR:
                    suitableAccount = _accounts.Values.FirstOrDefault(acc =>
                        acc.State == Common.Service.Common.LiveAccountCacheItemState.LastRefreshOK);
                    break;
                default:
                    throw new Exception("The dictation is not in queued state.");
            }

            if (suitableAccount == null)
            {
                throw new AccountCacheItemNotFoundException();
            }

            return suitableAccount;
        }

        /// <summary>
        /// Getter and setter lock the same object, so reads and writes of the flag are serialized
        /// across threads.
        /// </summary>
        public bool IsCacheAvailable
        {
            get
            {
                lock (_updateCacheLockObject)
                {
                    return _isCacheAvailable;
                }
            }
            set
            {
                lock (_updateCacheLockObject)
                {
                    _isCacheAvailable = value;
                }
            }
        }

        #region Members

        private static AccountManager _Instance;
        public static AccountManager I => _Instance;

        /// <summary>
        /// Keyed by LiveAccountID; ConcurrentDictionary allows lookups and replacements from
        /// different threads without a separate lock.
        /// </summary>
        private ConcurrentDictionary<int, LiveAccountCacheItem> _accounts;
                
        private bool _isCacheAvailable;

        private Object _updateCacheLockObject = new Object();

        #endregion
    }
}
