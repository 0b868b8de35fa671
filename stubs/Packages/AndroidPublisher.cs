// Stand-in for Google.Apis.AndroidPublisher.v3 (Google Play's billing server, subscription
// look-up): it knows no purchases, so it answers every token "not purchased": a
// SubscriptionPurchase whose ExpiryTimeMillis is null.
using Google.Apis.AndroidPublisher.v3.Data;

namespace Google.Apis.AndroidPublisher.v3
{
    public class AndroidPublisherService
    {
        public PurchasesResource Purchases { get; } = new PurchasesResource();
    }

    public class PurchasesResource
    {
        public SubscriptionsResource Subscriptions { get; } = new SubscriptionsResource();

        public class SubscriptionsResource
        {
            public GetRequest Get(string packageName, string subscriptionId, string token) => new GetRequest();

            public class GetRequest
            {
                public Task<SubscriptionPurchase> ExecuteAsync() => Task.FromResult(new SubscriptionPurchase());
            }
        }
    }
}

namespace Google.Apis.AndroidPublisher.v3.Data
{
    public class SubscriptionPurchase
    {
        public long? ExpiryTimeMillis { get; set; }
        public bool? AutoRenewing { get; set; }
    }
}
