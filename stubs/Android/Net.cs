// Stand-in for the Android device's API (Mono.Android): Android.Net and Android.Net.Wifi.
namespace Android.Net
{
    public sealed class Uri
    {
        readonly string uriString;

        Uri(string uriString)
        {
            this.uriString = uriString;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => uriString;
    }
}

namespace Android.Net.Wifi
{
    public class WifiManager
    {
        public class MulticastLock
        {
        }
    }
}
