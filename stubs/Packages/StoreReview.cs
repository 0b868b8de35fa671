// Stand-in for Plugin.StoreReview (store): the review request and the store's review page
// are only printed ("store: <what>").
namespace Plugin.StoreReview
{
    public static class CrossStoreReview
    {
        public static StoreReviewStandIn Current { get; } = new StoreReviewStandIn();
    }

    public class StoreReviewStandIn
    {
        public Task RequestReview(bool testMode)
        {
            Console.WriteLine("store: review requested");
            return Task.CompletedTask;
        }

        public void OpenStoreReviewPage(string appId)
        {
            Console.WriteLine($"store: open review page {appId}");
        }
    }
}
