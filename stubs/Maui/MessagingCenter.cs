// Stand-in for Xamarin.Forms/MAUI MessagingCenter (internal in MAUI 10): subscribers of a message and sender type get each send.
namespace Microsoft.Maui.Controls
{
    public static class MessagingCenter
    {
        static readonly List<(string Message, Type Sender, Action<object> Callback)> subscriptions = new List<(string, Type, Action<object>)>();

        public static void Send<TSender>(TSender sender, string message) where TSender : class
        {
            foreach (var subscription in subscriptions.Where(s => s.Message == message && s.Sender == typeof(TSender)).ToList())
            {
                subscription.Callback(sender);
            }
        }

        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback) where TSender : class
        {
            subscriptions.Add((message, typeof(TSender), sender => callback((TSender)sender)));
        }
    }
}
