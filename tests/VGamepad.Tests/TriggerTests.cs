using Xunit;

namespace VGamepad.Tests;

public class TriggerTests
{
    // The triggers send their presses and, while rearranging, a release selects the trigger's pressure
    // control (RT: PressureControl, LT: PressureControl2). On Android the app hides the gauges, so a slider change
    // draws nothing; a drawn gauge would select border1 while rearranging.
    [Fact]
    public void TriggersSendAndSelectTheirPressureControls()
    {
        using var phone = new Phone().WithServer().Paired().Start();
        var device = phone.Device;
        phone.Host.Send("toggle RearrangeSwitch on", "wait 300");
        var mark = phone.Host.Count;
        phone.Host.Send("press RT", "release RT", "show PressureControl", "press LT", "release LT", "show PressureControl2",
            "slide slider 120", "slide slider2 80", "show border1");
        foreach (var frame in new[] { "pressed:RT", "released:RT", "pressed:LT", "released:LT" })
        {
            phone.Server.WaitFor($"{device}@{frame}~");
        }
        Assert.Contains("opacity=0.5 bg=#FFADD8E6", phone.Host.WaitFor("show PressureControl ", mark));
        Assert.Contains("opacity=0.5 bg=#FFADD8E6", phone.Host.WaitFor("show PressureControl2 ", mark));
        Assert.Contains("visible=False enabled=True opacity=1 bg=none", phone.Host.WaitFor("show border1 ", mark));
    }
}
