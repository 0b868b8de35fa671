using System.Globalization;
using Xunit;

namespace VGamepad.Tests;

/// <summary>
/// Themes, rearranging, stick skins, the settings panel, and the rules they rest on: the saved
/// geometry of each kind of control and how stored settings are read back.
/// </summary>
public class LayoutTests
{
    /// <summary>The element's x, y, width and height.</summary>
    static double[] Bounds(Phone phone, string name) =>
        phone.Show(name).Split("bounds=")[1].Split(' ')[0].Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();

    static void AssertSameBounds(double[] expected, double[] actual)
    {
        for (var i = 0; i < 4; i++)
        {
            Assert.Equal(expected[i], actual[i], 0.01);
        }
    }

    [Fact]
    public void ThemeButtonsChangeTheLookSaveTheThemeAndReRegisterTheDevice()
    {
        using var phone = new Phone().WithServer().Paired().Start();
        var device = phone.Device;
        // A theme without a background puts a picture on each control once the page is laid out.
        phone.Host.Send("wait 500");
        Assert.Contains("visible=True", phone.Show("A_image"));
        var from = phone.Server.Count;
        phone.Host.Send("click PSNoneThemeButton");
        phone.Server.WaitFor($"registered {device} ps android", from);
        Assert.Contains("visible=True", phone.Show("A_PSimage"));
        // "psnone" from the button, "PSnone.png" from a later pass of the app's layout: the same picture on Android.
        Assert.Contains("source=psnone", phone.Show("mainPage").ToLowerInvariant());
        Assert.Contains("source=PS.png ", phone.Show("Guide"));
        Assert.Contains("visible=True", phone.Show("Touchpad"));
        Assert.Equal("PSnone.png", phone.Stored("ControllerTheme"));

        from = phone.Server.Count;
        // PSNone sets its picture once more after 200 ms.
        phone.Host.Send("wait 300", "click GreenThemeButton");
        phone.Server.WaitFor($"registered {device} xbox android", from);
        Assert.Contains("source=XboxOneSGreen.png ", phone.Show("mainPage"));
        Assert.Contains("visible=False", phone.Show("A_PSimage"));
        Assert.Contains("source=xbox.png ", phone.Show("Guide"));
        Assert.Equal("XboxOneSGreen.png", phone.Stored("ControllerTheme"));

        // Black is the theme a start takes when none is stored: the plain background.
        phone.Host.Send("click BlackThemeButton");
        Assert.Contains("source=xboxnone ", phone.Show("mainPage"));
        Assert.Equal("XBOXnone.png", phone.Stored("ControllerTheme"));
    }

    [Fact]
    public void ARearrangedControlGrowsMovesUpToTheBannerIsSavedAndReset()
    {
        using var phone = new Phone().Start();
        phone.Host.Send("wait 1000");
        var start = Bounds(phone, "X");
        phone.Host.Send("toggle RearrangeSwitch on", "click X", "press Enlarge", "wait 100", "release Enlarge",
            "press Down", "wait 2000", "release Down", "wait 300");
        var moved = Bounds(phone, "X");
        AssertSameBounds(moved, Bounds(phone, "X_image"));
        Assert.True(moved[2] > start[2] && moved[3] > start[3], "X did not grow");
        Assert.True(moved[1] > start[1], "X did not move down");
        // It stops at the banner (a no-go zone), less than two steps above it.
        Assert.InRange(moved[1] + moved[3], Bounds(phone, "AdMobViewer")[1] - 4, Bounds(phone, "AdMobViewer")[1]);

        phone.Host.Send("click Save");
        var saved = phone.Stored("XBOXnone.png_X").Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
        AssertSameBounds(new[] { moved[2], moved[3], moved[0], moved[1] }, saved);
        Assert.Equal((int)moved[2] / 2, saved[4]);

        phone.Host.Send("click ResetButton");
        Assert.Null(phone.Stored("XBOXnone.png_X"));
        Assert.NotEqual(moved[1], Bounds(phone, "X")[1]);
    }

    // A trigger's release selects its pressure control; moving that moves the trigger along, which stops at the
    // banner by its own place (in this theme LT sits above the banner).
    [Fact]
    public void ATriggerMovedThroughItsPressureControlStopsAtTheBanner()
    {
        using var phone = new Phone().WithSettings(("ControllerTheme", "XboxOneSGreen.png")).Start();
        phone.Host.Send("wait 1000", "toggle RearrangeSwitch on", "release LT", "press Down", "wait 3000", "release Down", "wait 300");
        var trigger = Bounds(phone, "LT");
        Assert.InRange(trigger[1] + trigger[3], Bounds(phone, "AdMobViewer")[1] - 4, Bounds(phone, "AdMobViewer")[1]);
    }

    [Fact]
    public void AStickSkinGoesToBothSticksIsSavedForTheThemeAndForcesAnAd()
    {
        using var phone = new Phone().WithServer().Paired().Start();
        phone.Host.WaitFor("led green");
        phone.Host.Send("click SettingButton", "click StickGalleryButton");
        Assert.Contains("visible=True", phone.Show("StickLayout"));
        var from = phone.Host.Count;
        phone.Host.Send("tap stick3");
        phone.Host.WaitFor("ad: load interstitial", from);
        Assert.Contains("source=stick3.png ", phone.Show("JoystickControl"));
        Assert.Contains("source=stick3.png ", phone.Show("JoystickControl2"));
        Assert.Contains("visible=False", phone.Show("StickLayout"));
        Assert.Contains("visible=False", phone.Show("MyLayout"));
        Assert.Equal("stick3", phone.Stored("XBOXnone.png_Stick"));
    }

    [Fact]
    public void TheSettingsPanelDisablesTheButtonsWhileItIsOpen()
    {
        using var phone = new Phone().Start();
        phone.Host.Send("click SettingButton");
        Assert.Contains("visible=True", phone.Show("MyLayout"));
        Assert.Contains("enabled=False", phone.Show("A"));
        phone.Host.Send("click CloseSettingsButton");
        Assert.Contains("visible=False", phone.Show("MyLayout"));
        Assert.Contains("enabled=True", phone.Show("A"));
    }

    [Fact]
    public void EachKindOfControlIsSavedWithItsFieldsAndPutBackAfterARestart()
    {
        // A phone whose numbers have a decimal comma.
        using var phone = new Phone { Language = "de_DE.UTF-8" }.Start();
        phone.Host.Send("wait 1000");
        var controls = new[] { "A", "Rec", "JoystickControl", "LT", "NavigationButton" };
        var before = controls.Select(c => Bounds(phone, c)).ToArray();
        phone.Host.Send("toggle RearrangeSwitch on",
            "click A", "press Left", "wait 300", "release Left", "wait 200",
            "click Rec", "press UP", "wait 300", "release UP", "wait 200",
            "touch JoystickControl down 75 75", "touch JoystickControl up 75 75", "press Down", "wait 300", "release Down", "wait 200",
            // A trigger's release selects its pressure control, which moves the trigger and its gauge along.
            "release LT", "press Down", "wait 300", "release Down", "wait 200",
            "touch NavigationButton down 75 75", "touch NavigationButton up 75 75", "press Right", "wait 300", "release Right", "wait 200",
            "click Save");
        var moved = controls.Select(c => Bounds(phone, c)).ToArray();
        // Buttons and image buttons keep their corner radius as a fifth field.
        foreach (var (key, fields) in new[] { ("A", 5), ("Rec", 5), ("JoystickControl", 4), ("PressureControl2", 4), ("LT", 5), ("canvas2", 4), ("NavigationButton", 4) })
        {
            Assert.Equal(fields, phone.Stored("XBOXnone.png_" + key).Split(',').Length);
        }

        phone.Restart();
        phone.Host.Send("wait 1000");
        for (var i = 0; i < controls.Length; i++)
        {
            Assert.NotEqual(before[i], moved[i]);
            AssertSameBounds(moved[i], Bounds(phone, controls[i]));
        }
    }
}
