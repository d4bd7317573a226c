/*
 * Exercises the config/liveaccounts web API and AccountInformationCollector against the broker at
 * Stack.BrokerUrl, each test on a fresh OwnDatabase. Requests go through Stack.Send, and their
 * effects are read back three ways: from the response JSON, from the LIVEACCOUNT row through Row,
 * and from stored settings through db.Get. The tests walk one account through POST, PUT and
 * DELETE, check that refused or unreachable calls leave the database unchanged, and check the
 * collector's result and error codes directly.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.ServiceModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SpeechService.Common.Service.Exceptions.AccountExceptions;
using SpeechService.Common.Service.LiveAccountManagement;
using SpeechService.Common.Service.Model.Data;
using SpeechService.Common.Service.SELiveBroker;
using SpeechService.Common.Settings;
using Xunit;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;

namespace SpeechService.Tests.LiveAccounts
{
    [Collection(ConfiguredStackCollection.Name)]
    public class LiveAccountsTests : IDisposable
    {
        /// <summary>
        /// Fifteen newline characters; the API sends this back in place of a password, and a PUT
        /// that carries it keeps the stored password.
        /// </summary>
        const string Placeholder = "\n\n\n\n\n\n\n\n\n\n\n\n\n\n\n";
        readonly OwnDatabase db;

        public LiveAccountsTests(ConfiguredStack stack)
        {
            db = new OwnDatabase(stack);
        }

        public void Dispose()
        {
            db.Dispose();
        }

        /// <summary>
        /// Opens a short-lived context per call so each read sees what the web app has just
        /// written; returns null when no row has that ID.
        /// </summary>
        LIVEACCOUNT Row(int id)
        {
            using (Entities context = db.Open())
            {
                return context.LIVEACCOUNTs.SingleOrDefault(a => a.LiveAccountID == id);
            }
        }

        /// <summary>
        /// Reads the whole response body and parses it as one JSON object; a body that is not JSON
        /// throws.
        /// </summary>
        static JObject Json(HttpResponseMessage response)
        {
            return JObject.Parse(response.Body());
        }

        [Fact]
        public void AnAccountIsConnectedUpdatedAndDisconnectedAgainstTheStandIn()
        {
            HttpResponseMessage posted = Stack.Send(HttpMethod.Post, "config/liveaccounts", OwnDatabase.Account(1001));
            Assert.Equal(HttpStatusCode.Created, posted.StatusCode);
            // The created account comes back as a JSON string inside the JsonPayload field, so it
            // is deserialized a second time.
            var answered = JsonConvert.DeserializeObject<SpeechLiveAccount>((string)Json(posted)["JsonPayload"]);
            Assert.Equal("Acme Law.e", answered.Name);
            Assert.True(answered.IsTranscriptionServiceEnabled && answered.IsSpeechRecognitionEnabled && !answered.IsTranscriptionServiceMultiSpeakerEnabled);
            Assert.Equal("en-US", answered.TranscriptionServiceLanguageCode);
            Assert.Equal(Placeholder, answered.Password);
            LIVEACCOUNT row = Row(1001);
            // The login is sent in plain text and stored encrypted, while the password is already
            // encrypted in the payload and is stored exactly as sent.
            Assert.Equal(OwnDatabase.Login, Encryption.I.DecryptString(row.LiveAccountUserEmailEnc));
            Assert.Equal(OwnDatabase.Password, row.LiveAccountUserPwdEnc);
            // A null ValidUntilDateTimeUtc marks a connected account; DELETE sets it instead of
            // removing the row.
            Assert.Null(row.ValidUntilDateTimeUtc);
            Assert.Equal("Acme Law.e", JsonConvert.DeserializeObject<AccountSettings>(db.Get("Accounts.SpeechLiveAccounts")).SpeechLiveAccounts.Single().Name);
            // Connecting also stores the account's recognition languages, in order, each with its
            // IsAllowed flag.
            var languages = JsonConvert.DeserializeObject<NdevLanguage[]>(db.Get("Service.NDEVSrLanguageAllowances"));
            Assert.Equal(new[] { "eng-USA:True", "deu-DEU:False" }, languages.Select(l => l.LanguageCode + ":" + l.IsAllowed));

            // PUT with the placeholder keeps the stored password
            Assert.Equal(HttpStatusCode.OK, Stack.Send(HttpMethod.Put, "config/liveaccounts", OwnDatabase.Account(1001, Placeholder)).StatusCode);
            row = Row(1001);
            Assert.Equal(OwnDatabase.Password, row.LiveAccountUserPwdEnc);
            // PUT stamps LastModifiedOnDateTimeUtc; the failed PUT at the end of the next test
            // shows it stays null when the broker cannot be reached.
            Assert.NotNull(row.LastModifiedOnDateTimeUtc);

            Assert.Equal(HttpStatusCode.OK, Stack.Send(HttpMethod.Delete, "config/liveaccounts", OwnDatabase.Account(1001)).StatusCode);
            // The row survives DELETE with ValidUntil set no later than now, while the stored
            // account list is emptied.
            Assert.True(Row(1001).ValidUntilDateTimeUtc <= DateTime.UtcNow);
            Assert.Empty(JsonConvert.DeserializeObject<AccountSettings>(db.Get("Accounts.SpeechLiveAccounts")).SpeechLiveAccounts);
            // A second DELETE answers Gone because the account is already disconnected.
            Assert.Equal(HttpStatusCode.Gone, Stack.Send(HttpMethod.Delete, "config/liveaccounts", OwnDatabase.Account(1001)).StatusCode);

            // a disconnected account may be connected again
            Assert.Equal(HttpStatusCode.Created, Stack.Send(HttpMethod.Post, "config/liveaccounts", OwnDatabase.Account(1001)).StatusCode);
            // Reconnecting clears ValidUntil on the same row instead of adding a new one.
            Assert.Null(Row(1001).ValidUntilDateTimeUtc);
        }

        [Fact]
        public void RefusedConnectionsAnswer466AndChangeNothing()
        {
            // The broker refuses account 1002 as non-enterprise: the API answers the custom status
            // 466 with error code 2030 and stores no row.
            HttpResponseMessage nonEnterprise = Stack.Send(HttpMethod.Post, "config/liveaccounts", OwnDatabase.Account(1002));
            Assert.Equal((HttpStatusCode)466, nonEnterprise.StatusCode);
            Assert.Equal(2030, (int)Json(nonEnterprise)["ErrorCode"]);
            Assert.Equal("Error! Speech Anywhere Enterprise non enterprise live account", (string)Json(nonEnterprise)["ErrorMessage"]);
            Assert.Null(Row(1002));
            // A wrongly encrypted password also gives 466, with its own message, and neither
            // refusal writes the account list setting, so Get returns null.
            HttpResponseMessage wrongPassword = Stack.Send(HttpMethod.Post, "config/liveaccounts", OwnDatabase.Account(1001, Encryption.I.EncryptString("Wrong1!")));
            Assert.Equal((HttpStatusCode)466, wrongPassword.StatusCode);
            Assert.Equal("The e-mail or the password is wrong", (string)Json(wrongPassword)["ErrorMessage"]);
            Assert.Null(Row(1001));
            Assert.Null(db.Get("Accounts.SpeechLiveAccounts"));

            // PUT and DELETE of an account that was never connected answer Gone.
            Assert.Equal(HttpStatusCode.Gone, Stack.Send(HttpMethod.Put, "config/liveaccounts", OwnDatabase.Account(1001)).StatusCode);
            Assert.Equal(HttpStatusCode.Gone, Stack.Send(HttpMethod.Delete, "config/liveaccounts", OwnDatabase.Account(1001)).StatusCode);

            Assert.Equal(HttpStatusCode.Created, Stack.Send(HttpMethod.Post, "config/liveaccounts", OwnDatabase.Account(1001)).StatusCode);
            // Posting an account that is already connected is refused with 466, and the list still
            // holds one entry.
            HttpResponseMessage again = Stack.Send(HttpMethod.Post, "config/liveaccounts", OwnDatabase.Account(1001));
            Assert.Equal((HttpStatusCode)466, again.StatusCode);
            Assert.Single(JsonConvert.DeserializeObject<AccountSettings>(db.Get("Accounts.SpeechLiveAccounts")).SpeechLiveAccounts);

            // With the broker unreachable, the PUT reports error code 2000 and leaves
            // LastModifiedOnDateTimeUtc null.
            db.Set("SpeechLive.BrokerUrl", "http://127.0.0.1:8739/broker");
            HttpResponseMessage down = Stack.Send(HttpMethod.Put, "config/liveaccounts", OwnDatabase.Account(1001, Placeholder));
            Assert.Equal(2000, (int)Json(down)["ErrorCode"]);
            Assert.Equal("Cannot connect to Speech Anywhere Enterprise live server", (string)Json(down)["ErrorMessage"]);
            Assert.Null(Row(1001).LastModifiedOnDateTimeUtc);
        }

        [Fact]
        public void TheCollectorRefusesWhatTheBrokerDoesNotOfferAsAnEnterpriseAccount()
        {
            // Collect takes the broker settings, the account ID, the plain login and the password
            // in encrypted form.
            var item = AccountInformationCollector.Collect(OwnDatabase.Broker(), 1001, OwnDatabase.Login, OwnDatabase.Password);
            Assert.Equal(Common.Service.Common.LiveAccountCacheItemState.LastRefreshOK, item.State);
            Assert.Equal(new Guid("6f1c2a7e-0000-4000-8000-000000000002"), item.FinishedFolderID);
            // SessionInfo is compared with the exact string the broker returns for account 1001.
            Assert.Equal("c3RhbmQtaW4gc2Vzc2lvbiBpbmZvIDEwMDE=", item.SessionInfo);
            Assert.Equal(new[] { "eng-USA", "deu-DEU" }, item.SupportedNDEVLanguages);

            // A wrong password surfaces as the broker's own AuthenticationFault, while the other
            // refusals are wrapped in QueryAccountInformationException with an ErrorCode: 2030 for
            // a non-enterprise account, 2010 for account 1009 and 2000 when the broker cannot be
            // reached.
            Assert.Throws<FaultException<AuthenticationFault>>(() => AccountInformationCollector.Collect(OwnDatabase.Broker(), 1001, OwnDatabase.Login, Encryption.I.EncryptString("Wrong1!")));
            Assert.Equal(2030, Assert.Throws<QueryAccountInformationException>(() => AccountInformationCollector.Collect(OwnDatabase.Broker(), 1002, OwnDatabase.Login, OwnDatabase.Password)).ErrorCode);
            Assert.Equal(2010, Assert.Throws<QueryAccountInformationException>(() => AccountInformationCollector.Collect(OwnDatabase.Broker(), 1009, OwnDatabase.Login, OwnDatabase.Password)).ErrorCode);
            Assert.Equal(2000, Assert.Throws<QueryAccountInformationException>(() => AccountInformationCollector.Collect(OwnDatabase.Broker("http://127.0.0.1:8739/broker"), 1001, OwnDatabase.Login, OwnDatabase.Password)).ErrorCode);
        }
    }
}
