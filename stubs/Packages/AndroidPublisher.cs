// Stand-in for Google.Apis.AndroidPublisher.v3 (Google Play's billing server, subscription
// look-up): it knows only purchases that a test gave the billing stand-in
// (InAppBillingStandIn.GivePurchase), found by purchase token; such a subscription runs one month
// from its transaction date, an auto-renewing one renewed month by month. For any other token it
// answers "not purchased": a SubscriptionPurchase whose ExpiryTimeMillis is null.
using Google.Apis.AndroidPublisher.v3.Data;
using Plugin.InAppBilling;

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
            public GetRequest Get(string packageName, string subscriptionId, string token) => new GetRequest(token);

            public class GetRequest
            {
                readonly string token;

                internal GetRequest(string token)
                {
                    this.token = token;
                }

                public Task<SubscriptionPurchase> ExecuteAsync()
                {
                    var purchase = InAppBillingStandIn.FindByToken(token);
                    var expiry = purchase?.TransactionDateUtc.AddMonths(1);
                    while (purchase?.AutoRenewing == true && expiry < DateTime.UtcNow)
                    {
                        expiry = expiry.Value.AddMonths(1);
                    }
                    return Task.FromResult(new SubscriptionPurchase
                    {
                        ExpiryTimeMillis = purchase == null ? null : (long)(expiry.Value - DateTime.UnixEpoch).TotalMilliseconds,
                        AutoRenewing = purchase?.AutoRenewing
                    });
                }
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
