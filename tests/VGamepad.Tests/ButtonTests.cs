using Xunit;

namespace VGamepad.Tests;

public class ButtonTests
{
    // A Button sends its Text, an ImageButton its ClassId; each press clicks, buzzes and lights the button until its
    // release.
    [Fact]
    public void ButtonsSendTheirIdsWithClickHapticAndHighlight()
    {
        using var phone = new Phone().WithServer().Paired().Start();
        var device = phone.Device;
        var mark = phone.Host.Count;
        // "show A" runs between press and release, so it sees the highlight; "show Talk" runs 200
        // ms after the click on Guide, when Talk is already released.
        phone.Host.Send("press A", "show A", "release A", "press Talk", "release Talk", "click Guide", "wait 200", "show Talk");
        foreach (var frame in new[] { "pressed:A", "released:A", "pressed:Talk", "released:Talk", "pressed:Guide" })
        {
            phone.Server.WaitFor($"{device}@{frame}~");
        }
        Assert.Contains("bg=#FFFFFFE0", phone.Host.WaitFor("show A ", mark));
        Assert.Contains("bg=#00000000", phone.Host.WaitFor("show Talk ", mark));
        phone.Host.WaitFor("sound", mark);
        phone.Host.WaitFor("haptic", mark);
    }

    [Fact]
    public void SoundAndHapticSwitchedOffLeaveThePressSilent()
    {
        using var phone = new Phone().WithServer().Paired().Start();
        var device = phone.Device;
        // Both switches are off before the mark, so only the later press has to stay silent.
        phone.Host.Send("toggle SoundSwitch off", "toggle HapticSwitch off");
        var mark = phone.Host.Count;
        phone.Host.Send("press A", "release A");
        phone.Server.WaitFor($"{device}@released:A~");
        phone.Server.WaitFor($"{device}@pressed:A~");
        Assert.False(phone.Host.Saw("sound", mark));
        Assert.False(phone.Host.Saw("haptic", mark));
    }

    [Fact]
    public void RecTogglesItsOpacityOnEachClick()
    {
        using var phone = new Phone().WithServer().Paired().Start();
        var device = phone.Device;
        var mark = phone.Host.Count;
        phone.Host.Send("click Rec", "show Rec");
        phone.Server.WaitFor($"{device}@pressed:Rec~");
        Assert.Contains("opacity=1 ", phone.Host.WaitFor("show Rec ", mark));
        // A new mark makes the second wait find the newer "show Rec" line, not the first one.
        mark = phone.Host.Count;
        phone.Host.Send("click Rec", "show Rec");
        Assert.Contains("opacity=0.3 ", phone.Host.WaitFor("show Rec ", mark));
    }

    // While rearranging, a press selects the control instead of sending; Guide still sends.
    [Fact]
    public void RearrangingSelectsButtonsInsteadOfPressingThem()
    {
        using var phone = new Phone().WithServer().Paired().Start();
        var device = phone.Device;
        // The pause lets rearrange mode take effect before any press.
        phone.Host.Send("toggle RearrangeSwitch on", "wait 300");
        var mark = phone.Host.Count;
        phone.Host.Send("press A", "release A", "click A", "show A", "click Rec", "show Rec", "wait 300", "press Talk", "release Talk", "click Guide");
        // Guide is sent last, so once its frame has arrived the earlier controls have had their
        // chance to send.
        phone.Server.WaitFor($"{device}@pressed:Guide~");
        // Rearrange mode gives the selected A and Rec this opacity and background.
        Assert.Contains("opacity=0.5 bg=#FFADD8E6", phone.Host.WaitFor("show A ", mark));
        Assert.Contains("opacity=0.5 bg=#FFADD8E6", phone.Host.WaitFor("show Rec ", mark));
        foreach (var frame in new[] { "pressed:A", "released:A", "pressed:Rec", "pressed:Talk", "released:Talk" })
        {
            Assert.False(phone.Server.Saw($"{device}@{frame}~"), frame);
        }
    }
}
