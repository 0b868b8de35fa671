using System.Globalization;
using System.Text.Json;
using Xunit;

namespace VGamepad.Tests;

/// <summary>
/// Themes (J15), rearranging (J16), stick skins (J18), the settings panel (J23), and the rules they rest on: the saved
/// geometry of each kind of control and how stored settings are read back.
/// </summary>
public class LayoutTests
{
    /// <summary>The line the host prints for `show NAME`.</summary>
    static string Show(Phone phone, string name)
    {
        var from = phone.Host.Count;
        phone.Host.Send("show " + name);
        return phone.Host.WaitFor($"show {name} ", from);
    }

    /// <summary>The element's x, y, width and height.</summary>
    static double[] Bounds(Phone phone, string name) =>
        Show(phone, name).Split("bounds=")[1].Split(' ')[0].Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();

    /// <summary>A setting as the app stored it (null when absent), once the host has run the lines sent before.</summary>
    static string Stored(Phone phone, string key)
    {
        Show(phone, "mainPage");
        for (var attempt = 0; ; attempt++)
        {
            try
            {
                var stored = JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(Path.Combine(phone.Data, "preferences.json")));
                return stored.TryGetValue("\n" + key, out var value) ? value[1] : null;
            }
            catch (Exception) when (attempt < 5)
            {
                // The app was writing the file just then.
                Thread.Sleep(100);
            }
        }
    }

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
        var from = phone.Server.Count;
        phone.Host.Send("click PSNoneThemeButton");
        phone.Server.WaitFor($"registered {device} ps android", from);
        // "psnone" from the button, "PSnone.png" from a later pass of the app's layout: the same picture on Android.
        Assert.Contains("source=psnone", Show(phone, "mainPage").ToLowerInvariant());
        Assert.Contains("source=PS.png ", Show(phone, "Guide"));
        Assert.Contains("visible=True", Show(phone, "Touchpad"));
        Assert.Equal("PSnone.png", Stored(phone, "ControllerTheme"));

        from = phone.Server.Count;
        // PSNone sets its picture once more after 200 ms.
        phone.Host.Send("wait 300", "click GreenThemeButton");
        phone.Server.WaitFor($"registered {device} xbox android", from);
        Assert.Contains("source=XboxOneSGreen.png ", Show(phone, "mainPage"));
        Assert.Contains("source=xbox.png ", Show(phone, "Guide"));
        Assert.Equal("XboxOneSGreen.png", Stored(phone, "ControllerTheme"));
    }

    [Fact]
    public void ARearrangedControlGrowsMovesUpToTheBannerIsSavedAndReset()
    {
        using var phone = new Phone().Start();
        phone.Host.Send("wait 1000");
        var start = Bounds(phone, "LB");
        phone.Host.Send("toggle RearrangeSwitch on", "click LB", "press Enlarge", "wait 100", "release Enlarge",
            "press Down", "wait 2000", "release Down", "wait 300");
        var moved = Bounds(phone, "LB");
        Assert.True(moved[2] > start[2] && moved[3] > start[3], "LB did not grow");
        Assert.True(moved[1] > start[1], "LB did not move down");
        // It stops at the banner (a no-go zone), less than two steps above it.
        Assert.InRange(moved[1] + moved[3], Bounds(phone, "AdMobViewer")[1] - 4, Bounds(phone, "AdMobViewer")[1]);

        phone.Host.Send("click Save");
        var saved = Stored(phone, "XBOXnone.png_LB").Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
        AssertSameBounds(new[] { moved[2], moved[3], moved[0], moved[1] }, saved);
        Assert.Equal((int)moved[2] / 2, saved[4]);

        phone.Host.Send("click ResetButton");
        Assert.Null(Stored(phone, "XBOXnone.png_LB"));
        Assert.NotEqual(moved[1], Bounds(phone, "LB")[1]);
    }

    [Fact]
    public void AStickSkinGoesToBothSticksIsSavedForTheThemeAndForcesAnAd()
    {
        using var phone = new Phone().WithServer().Paired().Start();
        phone.Host.WaitFor("led green");
        phone.Host.Send("click SettingButton", "click StickGalleryButton");
        Assert.Contains("visible=True", Show(phone, "StickLayout"));
        var from = phone.Host.Count;
        phone.Host.Send("tap stick3");
        phone.Host.WaitFor("ad: load interstitial", from);
        Assert.Contains("source=stick3.png ", Show(phone, "JoystickControl"));
        Assert.Contains("source=stick3.png ", Show(phone, "JoystickControl2"));
        Assert.Contains("visible=False", Show(phone, "StickLayout"));
        Assert.Contains("visible=False", Show(phone, "MyLayout"));
        Assert.Equal("stick3", Stored(phone, "XBOXnone.png_Stick"));
    }

    [Fact]
    public void TheSettingsPanelDisablesTheButtonsAndItsSwitchesSaveSoundAndHaptic()
    {
        using var phone = new Phone().Start();
        phone.Host.Send("click SettingButton");
        Assert.Contains("visible=True", Show(phone, "MyLayout"));
        Assert.Contains("enabled=False", Show(phone, "A"));
        phone.Host.Send("toggle SoundSwitch off", "toggle HapticSwitch off", "click CloseSettingsButton");
        Assert.Contains("visible=False", Show(phone, "MyLayout"));
        Assert.Contains("enabled=True", Show(phone, "A"));
        Assert.Equal("False", Stored(phone, "HasSound"));
        Assert.Equal("False", Stored(phone, "HasHaptic"));
    }

    [Fact]
    public void EachKindOfControlIsSavedWithItsFieldsAndPutBackAfterARestart()
    {
        using var phone = new Phone().Start();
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
            Assert.Equal(fields, Stored(phone, "XBOXnone.png_" + key).Split(',').Length);
        }

        phone.Restart();
        phone.Host.Send("wait 1000");
        for (var i = 0; i < controls.Length; i++)
        {
            Assert.NotEqual(before[i], moved[i]);
            AssertSameBounds(moved[i], Bounds(phone, controls[i]));
        }
    }

    [Fact]
    public void StoredSettingsAreReadBackWhateverTheirTypeAndMissingOnesTakeTheDefault()
    {
        using var phone = new Phone().WithSettings(("HasSound", false), ("ControllerTheme", "PSGold.png"), ("PSGold.png_Stick", "stick4")).Start();
        phone.Host.Send("wait 1000");
        Assert.Contains("value=off", Show(phone, "SoundSwitch"));
        Assert.Contains("value=on", Show(phone, "HapticSwitch"));
        Assert.Contains("source=PSGold.png ", Show(phone, "mainPage"));
        Assert.Contains("source=PS.png ", Show(phone, "Guide"));
        Assert.Contains("source=stick4.png ", Show(phone, "JoystickControl"));
    }
}
