using Xunit;

namespace VGamepad.Tests;

public class LifecycleTests
{
    // Tilted right: the motion D-pad presses NR; a motion stick moves and sends its values.
    const string Tilt = "tilt 6.3 5 6";

    [Theory]
    [InlineData("MotionControlSwitch", "pressed:NR~")]
    [InlineData("Joy1MotionSwitch", "JoystickControl,")]
    [InlineData("Joy2MotionSwitch", "JoystickControl2,")]
    public void SleepPausesTheMotionModeAndWakeRestoresIt(string motionSwitch, string frame)
    {
        using var phone = new Phone().WithServer().Paired().Start();
        var device = phone.Device;
        phone.Host.Send($"toggle {motionSwitch} on", "wait 500");
        // Lines from before sleep, such as frames sent while the motion mode was on, must not
        // satisfy the checks below.
        var asleep = phone.Server.Count;
        phone.Host.Send("sleep", Tilt, "wait 1000");
        phone.Server.WaitFor($"{device}@released:allall~", asleep);
        // The tilt has been sent by now; 1.5 s gives a paused motion mode time to show any frame
        // it should not send.
        Thread.Sleep(1500);
        Assert.False(phone.Server.Saw(frame, asleep));

        var awake = phone.Server.Count;
        // The switch is not toggled again, so the frame after the tilt proves that wake restores
        // the mode on its own; the 2 s wait lets it come back first.
        phone.Host.Send("resume", "wait 2000", Tilt);
        phone.Server.WaitFor($"registered {device}", awake);
        phone.Server.WaitFor($"{device}@released:allall~", awake);
        phone.Server.WaitFor(frame, awake);
    }

    [Fact]
    public void RumbleIsIgnoredWhileAsleep()
    {
        using var phone = new Phone().WithServer().Paired().Start();
        var device = phone.Device;
        var asleep = phone.Server.Count;
        phone.Host.Send("sleep");
        phone.Server.WaitFor($"{device}@released:allall~", asleep);
        // Waiting for the server's "sent" echo makes sure the rumble left while the app was
        // asleep, before the quiet period starts.
        phone.Server.Send($"Shock:large:100:{device}");
        phone.Server.WaitFor($"sent Shock:large:100:{device}");
        Thread.Sleep(1500);
        Assert.False(phone.Host.Saw("vibrate"));

        var awake = phone.Server.Count;
        phone.Host.Send("resume");
        phone.Server.WaitFor($"registered {device}", awake);
        // The same message after re-registration must vibrate, so the earlier silence came from
        // sleep and not from the message.
        phone.Server.Send($"Shock:large:100:{device}");
        phone.Host.WaitFor("vibrate 300");
    }

    [Fact]
    public void ClosingADialogHidesTheSystemBars()
    {
        using var phone = new Phone().WithServer().Paired().Start();
        var open = phone.Host.Count;
        phone.Host.Send("toggle XYBASwitch on");
        phone.Host.WaitFor("dialog: Continuous Touch");
        // The dialog is up and no fullscreen line has appeared yet; answering it must bring that
        // line.
        Assert.False(phone.Host.Saw("fullscreen", open));
        phone.Host.Send("answer Ok");
        phone.Host.WaitFor("fullscreen", open);
    }

    [Fact]
    public void AMotionModeStopsTheBodyTracker()
    {
        // IBodyTracker is resolved on iOS only: EnableBodyTracker returns before it turns motion off or opens the guide.
        using var phone = new Phone().Paired().Start();
        phone.Host.Send("wait 1500", "toggle BodyTrackerSwitch on", "show BodyTrackerSwitch");
        Assert.Contains("value=on", phone.Host.WaitFor("show BodyTrackerSwitch "));
        var mark = phone.Host.Count;
        phone.Host.Send("toggle MotionControlSwitch on", "show BodyTrackerSwitch", "show MotionControlSwitch");
        Assert.Contains("value=off", phone.Host.WaitFor("show BodyTrackerSwitch ", mark));
        Assert.Contains("value=on", phone.Host.WaitFor("show MotionControlSwitch ", mark));
        Assert.Equal("False", phone.Stored("BodyTracker"));
        Assert.False(phone.Host.Saw("BodyTracker-Instruction"));
        Assert.False(phone.Host.Saw("dialog: Error"));
    }
}
