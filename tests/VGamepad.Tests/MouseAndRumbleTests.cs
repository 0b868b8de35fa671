using Xunit;

namespace VGamepad.Tests;

public class MouseAndRumbleTests
{
    [Fact]
    public void MouseReportFollowsTheSwitchAndSlider()
    {
        using var phone = new Phone().WithServer().Paired().Start();
        var device = phone.Device;
        phone.Host.Send("toggle MouseControlSwitch on", "answer No", "slide MouseSlider 5");
        phone.Server.WaitFor($"{device}@MouseOn:5~");
        phone.Host.Send("toggle MouseControlSwitch off", "wait 300");
        var mark = phone.Server.Count;
        phone.Server.WaitFor($"{device}@MouseOff~", mark);
        Assert.False(phone.Server.Saw("MouseOn", mark));
    }

    /// <summary>Sends a line from the server and gives the phone time to take it on its own.</summary>
    static void FromServer(Phone phone, string line)
    {
        var mark = phone.Server.Count;
        phone.Server.Send(line);
        phone.Server.WaitFor("sent " + line, mark);
        Thread.Sleep(300);
    }

    [Fact]
    public void ShockRumblesAndLightsOnlyWithTheSwitchOn()
    {
        using var phone = new Phone().WithServer().Paired().WithSettings(("Shock", false)).Start();
        var device = phone.Device;
        FromServer(phone, $"Shock:small:50:{device}");
        phone.Host.Send("toggle ShockSwitch on", "show ShockSwitch");
        phone.Host.WaitFor("value=on");
        FromServer(phone, $"Shock:led:1:{device}");
        FromServer(phone, $"Shock:large:100:{device}");
        phone.Host.WaitFor("vibrate 300");
        phone.Host.Send("show Guide");
        Assert.Contains("bg=#FFFF0000", phone.Host.WaitFor("show Guide"));
        Assert.False(phone.Host.Saw("vibrate 100"));
    }

    [Fact]
    public void InterpretShockDropsWhatItCannotRead()
    {
        using var phone = new Phone().WithServer().Paired().Start();
        var device = phone.Device;
        FromServer(phone, $"Shock:led:0:128:255:{device}");
        // Five fields: the device name lands in blue; three: it lands in the value; then bad and non-positive numbers.
        foreach (var shock in new[] { "led:1:2", "led", "large:abc", "large:40000", "large:-5" })
        {
            FromServer(phone, $"Shock:{shock}:{device}");
        }
        // The receive loop still runs: the next message acts.
        FromServer(phone, $"Shock:small:50:{device}");
        Assert.Equal("vibrate 100", phone.Host.WaitFor("vibrate "));
        phone.Host.Send("show Guide");
        Assert.Contains("bg=#FF0080FF", phone.Host.WaitFor("show Guide"));
    }
}
