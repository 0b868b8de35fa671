using Xunit;

namespace VGamepad.Tests;

public class AdsAndSubscriptionTests
{
    // What an earlier run left: no continuous-touch advert (its alert would take the answers) and, unless a test
    // wants it, no guide.
    static readonly (string, object) Advertized = ("AdvertizeContiousTouch", true), Guided = ("Guided", true);

    /// <summary>
    /// Polls every 100 ms for up to 20 s, then asserts anyway, so a timeout fails showing the value
    /// that was actually stored.
    /// </summary>
    static void WaitStored(Phone phone, string key, string value)
    {
        var end = DateTime.Now.AddSeconds(20);
        while (phone.Stored(key) != value && DateTime.Now < end)
        {
            Thread.Sleep(100);
        }
        Assert.Equal(value, phone.Stored(key));
    }

    [Fact]
    public void FreeModeShowsTheBannerAndAdsByTurnsAndOffersTheSubscriptionOnce()
    {
        // NumberOfSuccess starts at 2, and the start counts one more success; from there the theme
        // click, A and B bring the interstitial load, the rewarded load and then the interstitial
        // itself.
        using var phone = new Phone().WithServer().Paired().WithSettings(Advertized, Guided, ("NumberOfSuccess", 2)).Start();
        var host = phone.Host;
        Assert.True(host.Saw("ad: banner ANDROID_BANNER_AD_UNIT_ID"));
        host.WaitFor("led green");
        host.Send("click XboxNoneThemeButton");
        host.WaitFor("ad: load interstitial");
        host.Send("press A", "release A");
        host.WaitFor("ad: load rewarded");
        host.Send("press B", "release B");
        host.WaitFor("ad: show interstitial");
        host.WaitFor("ad: closed interstitial");
        // The subscription offer follows the closed interstitial.
        host.WaitFor("dialog: Subscribe! | Please subscribe to remove ads");
        host.Send("answer Maybe Later");
        // The second round, from this mark on, must load and show the rewarded ad without
        // repeating the offer.
        var mark = host.Count;
        host.Send("click XboxNoneThemeButton");
        host.WaitFor("ad: load interstitial", mark);
        host.Send("press X", "release X");
        host.WaitFor("ad: show rewarded", mark);
        // The reward comes before the ad closes, and no ad follows it.
        host.WaitFor("dialog: Ads | You have been rewarded, enjoy!", mark);
        host.WaitFor("ad: closed rewarded", mark);
        // Lines after this mark are the ones that follow the rewarded ad closing.
        var rewarded = host.Count;
        host.Send("answer Ok", "press Y", "release Y", "press A", "release A");
        // Leaves time for any ad or offer that the presses could still bring.
        Thread.Sleep(1500);
        Assert.False(host.Saw("dialog: Subscribe!", mark));
        Assert.False(host.Saw("ad: ", rewarded));
    }

    [Fact]
    public void UnpaidAccountCannotSubscribeRestoresNothingAndIsAskedToSubscribeAfterTheTrial()
    {
        // The trial began four days ago, which this test expects to be past the free period, so
        // the theme click later asks for a subscription.
        var trialStart = DateTime.Now.AddDays(-4);
        using var phone = new Phone().WithServer().Paired().WithSettings(Advertized, Guided, ("FirstSuccessUse", trialStart)).Start();
        var host = phone.Host;
        host.WaitFor("billing: disconnect");
        Assert.Contains("visible=True", phone.Show("AdMobViewer"));

        host.Send("click RemoveAdsButton");
        host.WaitFor("sheet: Subscribe to VGamepad for $1.99 per month");
        host.Send("answer Yes");
        host.WaitFor("dialog: Error | Payment does not seem to be enabled/allowed, please try again.");
        host.Send("answer Ok");
        host.WaitFor("dialog: Nothing returned");
        host.Send("answer OK");

        foreach (var button in new[] { "RestoreSubButton", "SubHistoryButton" })
        {
            var mark = host.Count;
            host.Send("click " + button);
            host.WaitFor("dialog: Nothing returned | Looks like we couldn't find any subscription.", mark);
            host.Send("answer OK");
        }
        host.Send("click ManageSubsButton");
        host.WaitFor("open https://play.google.com/store/account/subscriptions");

        host.WaitFor("led green");
        host.Send("click XboxNoneThemeButton");
        host.WaitFor("dialog: Support Us Please | If you are enjoying VGamepad and like to support us, please subscribe");
        var sheet = host.Count;
        host.Send("answer Ok");
        // WaitFor returns the matched line, so the sheet's full text can be checked.
        Assert.Contains("VGamepad cannot be used for free!", host.WaitFor("sheet: Subscribe to VGamepad", sheet));
    }

    [Fact]
    public void EleventhSuccessAsksForAReviewOnce()
    {
        // The start brings the count from 10 to 11, which is expected to trigger the review
        // request.
        using var phone = new Phone().WithServer().Paired().WithSettings(Advertized, Guided, ("NumberOfSuccess", 10)).Start();
        phone.Host.WaitFor("dialog: Review | Please show your support by leaving us a 5 star review.");
        phone.Host.WaitFor("store: open review page");
        WaitStored(phone, "Reviewed", "true");
        // After Reviewed is saved as true, a restart counts success 12, and no store line or
        // review dialog may appear again.
        phone.Restart();
        WaitStored(phone, "NumberOfSuccess", "12");
        Assert.False(phone.Host.Saw("store: "));
        Assert.False(phone.Host.Saw("dialog: Review"));
    }

    [Fact]
    public void HelpMouseInstructionsAndTheGuideOpenTheirAddresses()
    {
        // Guided is not preset here, so the guide is still due after the start.
        using var phone = new Phone().WithServer().Paired().WithSettings(Advertized).Start();
        var host = phone.Host;
        host.Send("click HelpButton");
        host.WaitFor("open https://vgamepad.example/help");
        host.Send("toggle MouseControlSwitch on");
        host.WaitFor("dialog: Mouse Keyboard");
        host.Send("answer Yes");
        host.WaitFor("open https://github.com/GarvaRix/VGamepad/blob/master/MouseKeyboard-Instruction-Windows.pdf");
        // The guide comes 100 s after the start.
        host.WaitFor("open https://vgamepad.example/VGamepad-Instruction.pdf", seconds: 120);
        WaitStored(phone, "Guided", "True");
    }

    [Fact]
    public void ExpiredStoredSubscriptionAsksForARefresh()
    {
        using var phone = new Phone().WithServer().Paired()
            .WithSettings(Advertized, Guided, ("CheckSubStatus", true), ("HasPurchasedSub", true), ("SubExpirationDate", DateTime.UtcNow.AddDays(-1)))
            .Start();
        phone.Host.WaitFor("billing: history 0");
        phone.Host.WaitFor("dialog: Subscription Status Refresh");
        // The check is switched off once it has run.
        WaitStored(phone, "CheckSubStatus", "False");
    }

    /// <summary>The LED turns green on every send (each second), but a start counts one success.</summary>
    [Fact]
    public void EachStartCountsOneSuccess()
    {
        using var phone = new Phone().WithServer().Paired().WithSettings(Advertized, Guided).Start();
        var mark = phone.Server.Count;
        // The MouseOff frame shows that the phone is sending; the following 3 s cover several
        // sends, yet the count must stay 1.
        phone.Server.WaitFor($"{phone.Device}@MouseOff~", mark);
        Thread.Sleep(3000);
        Assert.Equal("1", phone.Stored("NumberOfSuccess"));
        phone.Restart();
        WaitStored(phone, "NumberOfSuccess", "2");
    }
}
