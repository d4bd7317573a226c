/*
 * Checks AccountManager, an in-memory cache of live accounts, against a fresh OwnDatabase in which
 * the constructor has already connected account 1001 through POST config/liveaccounts. Each test
 * calls UpdateAllAccounts to fill or refresh the cache from the broker named by the
 * SpeechLive.BrokerUrl setting, then reads items with GetAccount or asks
 * FindSuitableAccountForDictation about a dictation from QueuedForSR. Switching BrokerUrl between
 * an address nothing answers and Stack.BrokerUrl makes a refresh fail and then recover, which
 * shows that one item object outlives failed refreshes while only its State changes.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using SpeechService.Common.Service.Common;
using SpeechService.Common.Service.DataAccess;
using SpeechService.Common.Service.Exceptions.AccountExceptions;
using SpeechService.Common.Service.Model.Data;
using SpeechService.SpeechLiveServiceConnector.LiveAccountManagement;
using Xunit;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;

namespace SpeechService.Tests.LiveAccounts
{
    /// <summary>
    /// Tests in one xUnit collection share the ConfiguredStack and do not run in parallel with each
    /// other, so swapping the configured database per test is safe here.
    /// </summary>
    [Collection(ConfiguredStackCollection.Name)]
    public class AccountCacheTests : IDisposable
    {
        readonly OwnDatabase db;
        /// <summary>
        /// xUnit builds the class anew for every fact, so each test gets an empty AccountManager
        /// that has no cache until UpdateAllAccounts runs.
        /// </summary>
        readonly AccountManager cache = new AccountManager();

        public AccountCacheTests(ConfiguredStack stack)
        {
            db = new OwnDatabase(stack);
            // Connecting through the web API stores row 1001 with its encrypted login and
            // password, which the refresh later reads; any status other than Created stops the
            // test here.
            Assert.Equal(HttpStatusCode.Created, Stack.Send(HttpMethod.Post, "config/liveaccounts", OwnDatabase.Account(1001)).StatusCode);
        }

        public void Dispose()
        {
            db.Dispose();
        }

        [Fact]
        public void TheCacheIsFilledFromTheStandInForEachStoredAccount()
        {
            Assert.False(cache.IsCacheAvailable);
            cache.UpdateAllAccounts();

            Assert.True(cache.IsCacheAvailable);
            LiveAccountCacheItem item = cache.GetAccount(1001);
            Assert.Equal(LiveAccountCacheItemState.LastRefreshOK, item.State);
            Assert.Equal("Acme Law.e", item.AccountName);
            Assert.Equal(new Guid("6f1c2a7e-0000-4000-8000-000000000002"), item.FinishedFolderID);
            // Assert.Same shows the dictation is matched to the cached item object itself.
            Assert.Same(item, cache.FindSuitableAccountForDictation(QueuedForSR()));
        }

        [Fact]
        public void AFailedRefreshKeepsTheLastGoodItemButNoDictationGoesToIt()
        {
            // The rows are written straight into the database without the web API's checks, so
            // only the cache refresh decides what becomes of them.
            using (Entities context = db.Open())
            {
                // stored with a password the stand-in refuses, or answered without session info: never cached
                context.LIVEACCOUNTs.Add(new LIVEACCOUNT { LiveAccountID = 1002, LiveAccountUserEmailEnc = context.LIVEACCOUNTs.Single().LiveAccountUserEmailEnc, LiveAccountUserPwdEnc = "", CreatedOnDateTimeUtc = DateTime.UtcNow });
                context.LIVEACCOUNTs.Add(new LIVEACCOUNT { LiveAccountID = 1003, LiveAccountUserEmailEnc = Encryption.I.EncryptString("lab@acme.example"), LiveAccountUserPwdEnc = OwnDatabase.Password, CreatedOnDateTimeUtc = DateTime.UtcNow });
                context.SaveChanges();
            }
            cache.UpdateAllAccounts();
            Assert.True(cache.IsCacheAvailable);
            LiveAccountCacheItem good = cache.GetAccount(1001);
            Assert.Throws<AccountCacheItemNotFoundException>(() => cache.GetAccount(1002));
            Assert.Throws<AccountCacheItemNotFoundException>(() => cache.GetAccount(1003));

            // Nothing answers at this address, so the next refresh fails for every account.
            db.Set("SpeechLive.BrokerUrl", "http://127.0.0.1:8739/broker");
            cache.UpdateAllAccounts();
            // A failed refresh keeps the same object with its old data and only marks it
            // LastRefreshFailed; FindSuitableAccountForDictation then throws, because it accepts
            // no item in that state.
            Assert.Same(good, cache.GetAccount(1001));
            Assert.Equal(LiveAccountCacheItemState.LastRefreshFailed, good.State);
            Assert.Equal("Acme Law.e", good.AccountName);
            Assert.Throws<AccountCacheItemNotFoundException>(() => cache.FindSuitableAccountForDictation(QueuedForSR()));

            // Restoring the broker URL lets the same item refresh successfully again.
            db.Set("SpeechLive.BrokerUrl", Stack.BrokerUrl);
            cache.UpdateAllAccounts();
            Assert.Equal(LiveAccountCacheItemState.LastRefreshOK, cache.GetAccount(1001).State);

            // a disconnected account without queued dictations is no longer refreshed
            Assert.Equal(HttpStatusCode.OK, Stack.Send(HttpMethod.Delete, "config/liveaccounts", OwnDatabase.Account(1001)).StatusCode);
            cache.UpdateAllAccounts();
            // The item stays in the cache after the disconnect, since GetAccount still returns it,
            // but it is marked failed.
            Assert.Equal(LiveAccountCacheItemState.LastRefreshFailed, cache.GetAccount(1001).State);
        }

        /// <summary>
        /// Each call writes a new XML file under a fresh Guid name in Stack.Work, so repeated calls
        /// never overwrite one another.
        /// </summary>
        static DictationInformation QueuedForSR()
        {
            string file = Path.Combine(Stack.Work, Guid.NewGuid() + ".xml");
            File.WriteAllText(file, "<NewDataSet><DictationProperties><PropertyIdentifier>Status</PropertyIdentifier><PropertyValue>8</PropertyValue></DictationProperties></NewDataSet>");
            return new DictationInformation(file);
        }
    }
}
