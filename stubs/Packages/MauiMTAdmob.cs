// Stand-in for Plugin.MauiMTAdmob (ad service): loading an ad marks it loaded, showing it
// consumes it, and the user closes it right after (the closed event is posted to the app's
// dispatcher, so it comes after the code that showed the ad); a rewarded ad is watched to the end,
// so its reward is earned before it is closed. Prints "ad: <what>".
using Microsoft.Maui.Controls;

namespace Plugin.MauiMTAdmob
{
    public static class CrossMauiMTAdmob
    {
        public static AdmobStandIn Current { get; } = new AdmobStandIn();
    }

    public class AdmobStandIn
    {
        bool interstitialLoaded;
        bool rewardedLoaded;

        public event EventHandler OnInterstitialClosed;
        public event EventHandler OnRewardedClosed;
        public event EventHandler OnUserEarnedReward;

        public bool IsInterstitialLoaded() => interstitialLoaded;

        public void LoadInterstitial(string adUnitId)
        {
            Console.WriteLine($"ad: load interstitial {adUnitId}");
            interstitialLoaded = true;
        }

        public void ShowInterstitial()
        {
            Console.WriteLine("ad: show interstitial");
            interstitialLoaded = false;
            Close("interstitial", OnInterstitialClosed);
        }

        public bool IsRewardedLoaded() => rewardedLoaded;

        public void LoadRewarded(string adUnitId)
        {
            Console.WriteLine($"ad: load rewarded {adUnitId}");
            rewardedLoaded = true;
        }

        public void ShowRewarded()
        {
            Console.WriteLine("ad: show rewarded");
            rewardedLoaded = false;
            Application.Current.Dispatcher.Dispatch(() =>
            {
                Console.WriteLine("ad: reward earned");
                OnUserEarnedReward?.Invoke(this, EventArgs.Empty);
            });
            Close("rewarded", OnRewardedClosed);
        }

        public void InitialiseAndShowConsentForm()
        {
            Console.WriteLine("ad: consent form");
        }

        void Close(string kind, EventHandler closed)
        {
            Application.Current.Dispatcher.Dispatch(() =>
            {
                Console.WriteLine($"ad: closed {kind}");
                closed?.Invoke(this, EventArgs.Empty);
            });
        }
    }
}

namespace Plugin.MauiMTAdmob.Controls
{
    public class MTAdView : ContentView
    {
        public static readonly BindableProperty AdsIdProperty = BindableProperty.Create(nameof(AdsId), typeof(string), typeof(MTAdView), null,
            propertyChanged: (b, o, n) => Console.WriteLine($"ad: banner {n}"));

        public string AdsId
        {
            get => (string)GetValue(AdsIdProperty);
            set => SetValue(AdsIdProperty, value);
        }
    }
}

// Imported by the app and unused: the namespaces only have to exist.
namespace Plugin.MauiMTAdmob.Extra
{
    class Namespace
    {
    }
}

namespace Plugin.MauiMtAdmob
{
    class Namespace
    {
    }
}
