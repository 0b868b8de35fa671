/*
 * Checks that settings changed in one run come back after a restart, that an old on/off
 * MinSensitivity value still sets the slider, and that a start with nothing stored uses the
 * defaults. Values are read through Phone.Show or seen as server and host lines after the restart.
 */
using Xunit;

namespace VGamepad.Tests;

public class StartTests
{
    [Fact]
    public void SecondStartReadsBackWhatTheFirstSaved()
    {
        using var phone = new Phone().WithServer().Start();
        // First use: the IP sheet and prompt (after 5 s), then the password prompt.
        phone.Host.Send("answer Yes", "answer 127.0.0.1", "answer 1234");
        var device = phone.Device;
        phone.Host.Send("toggle SoundSwitch off", "toggle HapticSwitch off", "toggle ShockSwitch off", "toggle ReverseSwitch on",
            "toggle XaxisSwitch on", "toggle MotionControlSwitch on", "slide SensitivitySlider 4", "slide JoyConSensitivitySlider 3",
            "slide MouseSlider 5", "toggle MouseControlSwitch on", "answer No", "toggle XYBASwitch on", "answer Ok",
            "click PSBlackThemeButton", "tap stick3");
        // Show returns only once the host prints the answer to a show line sent after the changes,
        // so the restart below cannot come before them.
        phone.Show("JoystickControl");
        phone.Server.WaitFor($"registered {device} ps");
        // Frames from the first run must not satisfy the checks after the restart.
        var mark = phone.Server.Count;

        phone.Restart();
        // The PS theme, the mouse value of 5 and the link to the server all come back from stored
        // settings alone.
        phone.Server.WaitFor($"registered {device} ps android", mark);
        phone.Server.WaitFor($"{device}@MouseOn:5~", mark);
        phone.Host.WaitFor("led green");
        // Slider values end with a space so that, for example, 4 does not match 4.5.
        foreach (var (name, shown) in new[] { ("SoundSwitch", "value=off"), ("HapticSwitch", "value=off"), ("ShockSwitch", "value=off"),
            ("ReverseSwitch", "value=on"), ("XaxisSwitch", "value=on"), ("XYBASwitch", "value=on"), ("MotionControlSwitch", "value=on"),
            ("MouseControlSwitch", "value=on"), ("SensitivitySlider", "value=4 "), ("JoyConSensitivitySlider", "value=3 "),
            ("MouseSlider", "value=5 "), ("Guide", "source=PS.png"), ("JoystickControl", "source=stick3.png"), ("ServerIPValue", "text=127.0.0.1") })
        {
            Assert.Contains(shown, phone.Show(name));
        }
    }

    [Theory]
    [InlineData(true, "6")]
    [InlineData(false, "0")]
    [InlineData(4.5, "4.5")]
    public void StoredMinSensitivitySetsTheSlider(object stored, string value)
    {
        // A stored true/false is the old on/off setting; a number is the slider's value.
        using var phone = new Phone().WithSettings(("MinSensitivity", stored)).Start();
        // As the data shows, true becomes 6, false becomes 0, and 4.5 is kept as it is.
        Assert.Contains($"value={value} ", phone.Show("SensitivitySlider"));
    }

    [Fact]
    public void AbsentSettingsKeepTheDefaults()
    {
        using var phone = new Phone().Start();
        // With nothing stored: sound, haptic and shock are on, reverse and XYBA are off,
        // sensitivity is 0, with the Xbox guide and stick2.
        foreach (var (name, shown) in new[] { ("SoundSwitch", "value=on"), ("HapticSwitch", "value=on"), ("ShockSwitch", "value=on"),
            ("ReverseSwitch", "value=off"), ("XYBASwitch", "value=off"), ("SensitivitySlider", "value=0 "), ("Guide", "source=xbox.png"),
            ("JoystickControl", "source=stick2.png") })
        {
            Assert.Contains(shown, phone.Show(name));
        }
    }
}
