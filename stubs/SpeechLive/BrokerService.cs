// A stand-in for the SpeechLive broker (ISELiveBroker), answering from the data file.
using SpeechService.Common.Service.SELiveBroker;
using System;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;

namespace SpeechLive.StandIn
{
    /// <summary>
    /// Authenticates users and points every subscription to the stand-in's regional service.
    /// The data file holds no activation records, so activations always fail.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class BrokerService : ISELiveBroker
    {
        /// <summary>
        /// Answers broker calls from the store's subscriptions through one shared service instance.
        /// GetServiceUrl only checks that the subscription ID exists and returns the single
        /// regional URL given at construction. The subscription list matches the e-mail ignoring
        /// case and the password exactly, and throws an authentication fault when no subscription
        /// matches. Both activation calls always fault, and each Async method runs its synchronous
        /// counterpart on Task.Run.
        /// </summary>
        private readonly DictationStore _store;
        private readonly string _regionalServiceUrl;

        public BrokerService(DictationStore store, string regionalServiceUrl)
        {
            _store = store;
            _regionalServiceUrl = regionalServiceUrl;
        }

        public string GetServiceUrl(int subscriptionId, string clientVersion)
        {
            if (!_store.Data.Subscriptions.Any(s => s.SubscriptionId == subscriptionId))
            {
                throw new FaultException<NoSuitableServiceFoundFault>(new NoSuitableServiceFoundFault(), $"No service serves subscription {subscriptionId}");
            }
            return _regionalServiceUrl;
        }

        public string GetProductionMasterServiceUrl(int subscriptionId) => GetServiceUrl(subscriptionId, null);

        public SubscriptionListContext GetAssociatedSubscriptionList(string email, string password, int role, string clientVersion)
        {
            var subscriptions = _store.Data.Subscriptions.Where(s => s.Users.Any(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase) && u.Password == password)).ToArray();
            if (subscriptions.Length == 0)
            {
                throw new FaultException<AuthenticationFault>(new AuthenticationFault(), "The e-mail or the password is wrong");
            }
            return new SubscriptionListContext
            {
                AssociatedSubscriptions = subscriptions.Select(s => new SubscriptionContext
                {
                    SubscriptionId = s.SubscriptionId,
                    SubscriptionName = s.SubscriptionName,
                    RegionalServiceBaseUrl = _regionalServiceUrl,
                    SessionInfo = s.SessionInfo
                }).ToArray()
            };
        }

        public PreActivationDetailsContext GetSubscriptionForActivation(int subscriptionId, Guid activationId, int role, string clientVersion)
        {
            throw new FaultException<InvalidActivationRecordFault>(new InvalidActivationRecordFault(), $"Unknown activation record {activationId}");
        }

        public PreActivationDetailsContext GetSubscriptionForActivationWithoutSubscriptionId(Guid activationId, int role, string clientVersion) => GetSubscriptionForActivation(0, activationId, role, clientVersion);

        public Task<string> GetServiceUrlAsync(int subscriptionId, string clientVersion) => Task.Run(() => GetServiceUrl(subscriptionId, clientVersion));

        public Task<string> GetProductionMasterServiceUrlAsync(int subscriptionId) => Task.Run(() => GetProductionMasterServiceUrl(subscriptionId));

        public Task<SubscriptionListContext> GetAssociatedSubscriptionListAsync(string email, string password, int role, string clientVersion) => Task.Run(() => GetAssociatedSubscriptionList(email, password, role, clientVersion));

        public Task<PreActivationDetailsContext> GetSubscriptionForActivationAsync(int subscriptionId, Guid activationId, int role, string clientVersion) => Task.Run(() => GetSubscriptionForActivation(subscriptionId, activationId, role, clientVersion));

        public Task<PreActivationDetailsContext> GetSubscriptionForActivationWithoutSubscriptionIdAsync(Guid activationId, int role, string clientVersion) => Task.Run(() => GetSubscriptionForActivationWithoutSubscriptionId(activationId, role, clientVersion));
    }
}
