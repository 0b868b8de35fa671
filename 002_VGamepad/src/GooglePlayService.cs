using Google.Apis.AndroidPublisher.v3;

namespace VGamepad;

/// <summary>
/// A Google Play subscription purchase as the verification needs it.
/// </summary>
public class GoogleReceipt
{
    public string BundleId { get; set; }
    public string Id { get; set; }
    public string TransactionId { get; set; }
    public string PurchaseToken { get; set; }
    public string DeveloperPayload { get; set; }
}

/// <summary>
/// Asks Google Play's server about the subscription behind a receipt.
/// </summary>
public static class GooglePlayService
{
    /// <summary>
    /// "success" while the subscription runs and renews, "success-" while it runs but will not
    /// renew, otherwise the reason to show the user.
    /// </summary>
    public static async Task<string> Verify(GoogleReceipt receipt)
    {
        var subscription = await new AndroidPublisherService().Purchases.Subscriptions.Get(receipt.BundleId, receipt.Id, receipt.PurchaseToken).ExecuteAsync();
        if (subscription.ExpiryTimeMillis == null)
        {
            return "No subscription was found for this purchase.";
        }
        if (DateTime.UnixEpoch.AddMilliseconds(subscription.ExpiryTimeMillis.Value) < DateTime.UtcNow)
        {
            return "Your subscription has expired.";
        }
        return subscription.AutoRenewing == true ? "success" : "success-";
    }
}
