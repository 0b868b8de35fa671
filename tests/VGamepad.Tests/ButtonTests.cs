using Xunit;

namespace VGamepad.Tests;

public class ButtonTests
{
    [Fact]
    public void PressAndReleaseSendTheirFrames()
    {
        using var phone = new Phone().WithServer().Paired().Start();
        var device = phone.Device;
        phone.Host.Send("press A", "release A");
        phone.Server.WaitFor($"{device}@pressed:A~");
        phone.Server.WaitFor($"{device}@released:A~");
    }
}
