// Stand-in for the App Store receipt check (iOS only; Apple's server is not reachable here): it
// knows no purchases, so every transaction is answered as not purchased.
namespace VGamepad;

public static class AppStoreService
{
    public static Task<string> VerifySubscription(string transactionIdentifier, bool sandbox)
    {
        return Task.FromResult("No subscription was found for this purchase.");
    }
}
