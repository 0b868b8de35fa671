using System.Globalization;
using Xunit;

namespace VGamepad.Tests;

public class StickAndPadTests
{
    // The stick (150 DIPs, knob travel 45 DIPs) reports x, y, distance, angle, force, shows them in its labels
    // and recentres when the finger lifts.
    [Fact]
    public void SticksSendTheirValuesAndCentreOnRelease()
    {
        using var phone = new Phone().WithServer().Paired().Start();
        var device = phone.Device;
        var mark = phone.Host.Count;
        phone.Host.Send("touch JoystickControl down 120 75", "show Xposition1", "touch JoystickControl2 down 75 30");
        phone.Server.WaitFor($"{device}@JoystickControl,1,0,1,0,1~");
        phone.Server.WaitFor($"{device}@JoystickControl2,0,1,1,90,1~");
        Assert.Contains("text=1", phone.Host.WaitFor("show Xposition1 ", mark));
        phone.Host.Send("touch JoystickControl up 120 75", "touch JoystickControl2 up 75 30");
        phone.Server.WaitFor($"{device}@JoystickControl,0,0,0,0,0~");
        phone.Server.WaitFor($"{device}@JoystickControl2,0,0,0,0,0~");
    }

    // Y grows upwards, the angle runs 0-360 and a finger past the rim holds the knob there while force goes on.
    [Fact]
    public void StickValuesFollowTheKnobAndStopAtTheRim()
    {
        using var phone = new Phone().WithServer().Paired().Start();
        var device = phone.Device;
        phone.Host.Send("touch JoystickControl down -15 165");
        phone.Server.WaitFor($"{device}@JoystickControl,-0.71,-0.71,1,225,2.83~");
    }

    // TouchMainLayout picks the slot under the finger (moves count 100 ms after the down) and lifts to "all", as it
    // does when the system takes the touch away.
    [Fact]
    public void DPadSendsTheDirectionUnderTheFingerAndReleasesAll()
    {
        using var phone = new Phone().WithServer().Paired().Start();
        var device = phone.Device;
        phone.Host.Send("touch NavigationButton down 140 75");
        phone.Server.WaitFor($"{device}@pressed:NR~");
        phone.Host.Send("wait 150", "touch NavigationButton move 75 140");
        phone.Server.WaitFor($"{device}@pressed:ND~");
        phone.Host.Send("touch NavigationButton up 75 140");
        phone.Server.WaitFor($"{device}@released:all~");
        var mark = phone.Server.Count;
        phone.Host.Send("touch NavigationButton down 140 75", "wait 150", "touch NavigationButton cancel 140 75");
        phone.Server.WaitFor($"{device}@pressed:NR~", mark);
        phone.Server.WaitFor($"{device}@released:all~", mark);
    }

    // Downs 30 DIPs from the slot centre each branch of TouchMainLayout computes for this pad, at angles (screen
    // degrees, y down) just inside its sector edges. Android 13+: NR ends at 17.5, NU wins up to 292.5 over NUR,
    // NDL starts at 117.5; Android 12: right already is NDR, ND ends at 87.5, NDL starts at 137.5. An angle in
    // the gap between ND and NDL repeats the previous slot, whatever it was.
    [Theory]
    [InlineData(13, 62.5, 62.5, "14 21 290 296 112 120", "NR NDR NU NUR NUR NDL")]
    [InlineData(12, 81.9, 116.2, "5 40 47 278 100 140", "NDR NDR ND NU NU NDL")]
    public void DPadPicksTheSlotByAngleOnBothAndroidBranches(int android, double centreX, double centreY, string angles, string slots)
    {
        Environment.SetEnvironmentVariable("VGAMEPAD_ANDROID", android.ToString());
        try
        {
            using var phone = new Phone().WithServer().Paired().Start();
            var device = phone.Device;
            var picked = new List<string>();
            foreach (var angle in angles.Split(' ').Select(double.Parse))
            {
                var x = (centreX + 30 * Math.Cos(angle * Math.PI / 180)).ToString("0.##", CultureInfo.InvariantCulture);
                var y = (centreY + 30 * Math.Sin(angle * Math.PI / 180)).ToString("0.##", CultureInfo.InvariantCulture);
                var mark = phone.Server.Count;
                phone.Host.Send($"touch NavigationButton down {x} {y}");
                picked.Add(phone.Server.WaitFor($"{device}@pressed:", mark).Split(':')[1].TrimEnd('~'));
                phone.Host.Send($"touch NavigationButton up {x} {y}");
            }
            Assert.Equal(slots, string.Join(" ", picked));
        }
        finally
        {
            Environment.SetEnvironmentVariable("VGAMEPAD_ANDROID", null);
        }
    }

    // The overlay (its DIPs start 3 above Y and 3 left of X) presses and releases each face button the finger
    // slides onto; switching it off gives the buttons back.
    [Fact]
    public void ContinuousTouchSlidesAcrossTheFaceButtons()
    {
        using var phone = new Phone().WithServer().Paired().Start();
        var device = phone.Device;
        phone.Host.Send("answer Ok", "toggle XYBASwitch on", "wait 300", "touch _XYBAButton down 33 110", "wait 100",
            "touch _XYBAButton move 212 110", "wait 100", "touch _XYBAButton move 121 188", "wait 100", "touch _XYBAButton up 121 188");
        foreach (var frame in new[] { "pressed:X", "released:X", "pressed:B", "released:B", "pressed:A", "released:allXYBA" })
        {
            phone.Server.WaitFor($"{device}@{frame}~");
        }
        phone.Host.Send("toggle XYBASwitch off", "press Y");
        phone.Server.WaitFor($"{device}@pressed:Y~");
    }

    // Moves within a button or through a gap send nothing more; the lift resets, so the same button presses again.
    [Fact]
    public void ContinuousTouchPressesEachButtonOnceUntilTheFingerLifts()
    {
        using var phone = new Phone().WithServer().Paired().Start();
        var device = phone.Device;
        phone.Host.Send("answer Ok", "toggle XYBASwitch on", "wait 300", "touch _XYBAButton down 33 110");
        phone.Server.WaitFor($"{device}@pressed:X~");
        var mark = phone.Server.Count;
        phone.Host.Send("touch _XYBAButton move 20 100", "touch _XYBAButton move 45 120", "touch _XYBAButton move 100 100",
            "touch _XYBAButton move 33 110", "wait 300", "touch _XYBAButton up 33 110");
        phone.Server.WaitFor($"{device}@released:allXYBA~", mark);
        Assert.False(phone.Server.Saw($"{device}@pressed:X~", mark));
        Assert.False(phone.Server.Saw($"{device}@released:X~", mark));
        mark = phone.Server.Count;
        phone.Host.Send("touch _XYBAButton down 33 110");
        phone.Server.WaitFor($"{device}@pressed:X~", mark);
    }
}
