using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace VGamepad.Tests;

/// <summary>Jobs J2–J5 (find the server, its address, its password, register and stay connected) and their rules.</summary>
public class ConnectionTests
{
    // J2: the advertised server is offered; Yes shows its address and saves it (a restart shows it again).
    [Fact]
    public void FoundServerIsSavedAndShown()
    {
        using var phone = new Phone().WithServer(advertise: true).Start();
        phone.Host.WaitFor("dialog: VGamepad Server Found! | VGamepad server found at IP: 127.0.0.1,");
        phone.Host.Send("answer Yes", "wait 500", "show ServerIPValue");
        Assert.EndsWith(" text=127.0.0.1", phone.Host.WaitFor("show ServerIPValue"));
        phone.Restart();
        phone.Host.Send("wait 1000", "show ServerIPValue");
        Assert.EndsWith(" text=127.0.0.1", phone.Host.WaitFor("show ServerIPValue"));
    }

    // J3: with no address the app asks after 5 s and rejects 1.2.3; the change-IP button takes a good one, which is
    // shown, connected to and saved.
    [Fact]
    public void EnteredAddressIsCheckedShownConnectedToAndSaved()
    {
        using var phone = new Phone().WithServer().WithSettings(("ServerPass", Phone.Password)).Start();
        phone.Host.WaitFor("sheet: IP Address Required.");
        phone.Host.Send("answer Yes", "answer 1.2.3");
        phone.Host.WaitFor("dialog: Warning | Wrong IP Format! | Ok");
        phone.Host.Send("answer Ok", "click ChangeIPButton", "answer Yes", "answer 127.0.0.1", "wait 500", "show ServerIPValue");
        Assert.EndsWith(" text=127.0.0.1", phone.Host.WaitFor("show ServerIPValue"));
        phone.Server.WaitFor("registered ");
        phone.Restart();
        phone.Host.Send("wait 1000", "show ServerIPValue");
        Assert.EndsWith(" text=127.0.0.1", phone.Host.WaitFor("show ServerIPValue"));
    }

    // J4: with no password the app asks after 8 s (typed in 2 s, while the app keeps reconnecting); the server's same
    // password turns the LED green, also after a restart with the saved one.
    [Fact]
    public void PromptedPasswordMatchingTheServersTurnsTheLedGreen()
    {
        using var phone = new Phone().WithServer().WithSettings(("ServerIPAddress", "127.0.0.1")).Start();
        phone.Host.WaitFor("prompt: Password");
        phone.Host.Send("wait 2000", "answer " + Phone.Password);
        phone.Host.WaitFor("led green");
        phone.Restart();
        phone.Host.WaitFor("led green");
    }

    // J5: once green the phone registers once (the server's registered:<dev> ends it), and a server that stops and
    // comes back is connected to, registered with and sent input again.
    [Fact]
    public void RegistersOnceAndReconnectsToAServerThatComesBack()
    {
        using var phone = new Phone().WithServer().Paired().Start();
        var device = phone.Device;
        Assert.EndsWith($"registered {device} xbox android", phone.Server.WaitFor("registered "));
        var mark = phone.Server.Count;
        Thread.Sleep(3000);
        Assert.True(phone.Server.Saw($"{device}@MouseOff~", mark));
        Assert.False(phone.Server.Saw("registered ", mark));

        phone.Server.Dispose();
        Thread.Sleep(2000);
        phone.WithServer();
        phone.Server.WaitFor($"registered {device} xbox android");
        phone.Host.Send("press A");
        phone.Server.WaitFor($"{device}@pressed:A~");
    }

    // ValidateIPv4: four parts that are not all bytes are a wrong format too, and nothing is taken.
    [Fact]
    public void AddressWithAPartOverAByteIsAWrongFormat()
    {
        using var phone = new Phone().Start();
        phone.Host.WaitFor("sheet: IP Address Required.");
        phone.Host.Send("answer Yes", "answer 1.2.3.256");
        phone.Host.WaitFor("dialog: Warning | Wrong IP Format! | Ok");
        phone.Host.Send("answer Ok", "wait 500", "show ServerIPValue");
        Assert.EndsWith(" text=", phone.Host.WaitFor("show ServerIPValue"));
    }

    // ProcessMessage, password: a password changed to another than the server's (change-password button) turns the
    // LED red; started with that saved password, the server's password is another one: nothing is sent either way.
    [Fact]
    public void AnotherPasswordThanTheServersTurnsTheLedRedAndNothingIsSent()
    {
        using var phone = new Phone().WithServer().Paired().Start();
        phone.Host.WaitFor("led green");
        phone.Host.Send("click ChangePassButton", "answer 4321");
        phone.Host.WaitFor("led red");
        Thread.Sleep(500);
        var mark = phone.Server.Count;
        phone.Host.Send("press A", "release A");
        Thread.Sleep(3000);
        Assert.False(phone.Server.Saw("@", mark));

        phone.Restart();
        Thread.Sleep(3000);
        mark = phone.Server.Count;
        phone.Host.Send("press A", "release A", "wait 3000", "show GreenLED");
        Assert.Contains(" visible=False ", phone.Host.WaitFor("show GreenLED"));
        Assert.False(phone.Server.Saw("@", mark));
        Assert.False(phone.Server.Saw("registered ", mark));
    }

    // ProcessMessage, Shock: a rumble for another device is ignored, one for this device vibrates.
    [Fact]
    public void ShockForAnotherDeviceIsIgnored()
    {
        using var phone = new Phone().WithServer().Paired().Start();
        var device = phone.Device;
        phone.Server.Send("Shock:large:50:zz" + device.Substring(2));
        phone.Server.WaitFor("sent Shock:large:50:");
        Thread.Sleep(1000);
        phone.Server.Send($"Shock:large:100:{device}");
        Assert.Equal("vibrate 300", phone.Host.WaitFor("vibrate "));
    }

    // GetDeviceName and the frame: the device is the last six characters of the Android ID, and a key goes as
    // "<dev>@<key>~".
    [Fact]
    public void DeviceIsTheLastSixCharactersOfTheAndroidIdAndFramesEachKey()
    {
        using var phone = new Phone().WithServer().Paired().Start();
        // The Android stand-in's ID: 16 hex digits of the data folder's SHA-256.
        var androidId = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(phone.Data))).Substring(0, 16);
        Assert.Equal(androidId.Substring(10), phone.Device);
        var mark = phone.Server.Count;
        phone.Host.Send("press A");
        Assert.Equal($"{androidId.Substring(10)}@pressed:A~", phone.Server.WaitFor("@pressed:A~", mark));
    }
}
