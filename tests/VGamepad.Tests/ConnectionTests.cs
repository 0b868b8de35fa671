using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace VGamepad.Tests;

/// <summary>Finding the server, its address, its password, registering and staying connected, and their rules.</summary>
public class ConnectionTests
{
    // The advertised server is offered; Yes shows its address and saves it.
    [Fact]
    public void FoundServerIsSavedAndShown()
    {
        using var phone = new Phone().WithServer(advertise: true).Start();
        phone.Host.WaitFor("dialog: VGamepad Server Found! | VGamepad server found at IP: 127.0.0.1,");
        phone.Host.Send("answer Yes", "wait 500", "show ServerIPValue");
        Assert.EndsWith(" text=127.0.0.1", phone.Host.WaitFor("show ServerIPValue"));
        Assert.Equal("127.0.0.1", phone.Stored("ServerIPAddress"));
    }

    // With no address the app asks after 5 s and rejects 1.2.3; an address with a stray space passes that check but
    // does not parse, and the app keeps trying it until the change-IP button takes a good one, which is shown,
    // connected to and saved.
    [Fact]
    public void EnteredAddressIsCheckedShownConnectedToAndSaved()
    {
        using var phone = new Phone().WithServer().WithSettings(("ServerPass", Phone.Password)).Start();
        phone.Host.WaitFor("sheet: IP Address Required.");
        phone.Host.Send("answer Yes", "answer 1.2.3");
        phone.Host.WaitFor("dialog: Warning | Wrong IP Format! | Ok");
        phone.Host.Send("answer Ok", "click ChangeIPButton", "answer Yes", "answer 127.0. 0.1", "wait 3000",
            "click ChangeIPButton", "answer Yes", "answer 127.0.0.1", "wait 500", "show ServerIPValue");
        Assert.EndsWith(" text=127.0.0.1", phone.Host.WaitFor("show ServerIPValue"));
        phone.Server.WaitFor("registered ");
        phone.Restart();
        phone.Host.Send("wait 1000", "show ServerIPValue");
        Assert.EndsWith(" text=127.0.0.1", phone.Host.WaitFor("show ServerIPValue"));
    }

    // With no password the app asks after 8 s (typed in 2 s, while the app keeps reconnecting) and reads the server's
    // password without fault meanwhile; the server's same password turns the LED green, also after a restart with the
    // saved one.
    [Fact]
    public void PromptedPasswordMatchingTheServersTurnsTheLedGreen()
    {
        using var phone = new Phone().WithServer().WithSettings(("ServerIPAddress", "127.0.0.1")).Start();
        phone.Host.WaitFor("prompt: Password");
        Assert.False(phone.Host.Saw("Unexpected error"));
        phone.Host.Send("wait 2000", "answer " + Phone.Password);
        phone.Host.WaitFor("led green");
        phone.Restart();
        phone.Host.WaitFor("led green");
    }

    // Once green the phone registers once (the server's registered:<dev> ends it); a server that stays away brings
    // the offer to enter another address after more than four failed attempts, and after No a server that comes back
    // is connected to, registered with and sent input again.
    [Fact]
    public void RegistersOnceAndReconnectsToAServerThatComesBack()
    {
        using var phone = new Phone().WithServer().Paired().WithSettings(("AdvertizeContiousTouch", true)).Start();
        var device = phone.Device;
        Assert.EndsWith($"registered {device} xbox android", phone.Server.WaitFor("registered "));
        var mark = phone.Server.Count;
        Thread.Sleep(3000);
        Assert.True(phone.Server.Saw($"{device}@MouseOff~", mark));
        Assert.False(phone.Server.Saw("registered ", mark));

        phone.Server.Dispose();
        phone.Host.WaitFor("dialog: Not Connecting! | Re-Enter Server IP? | Yes | No", seconds: 40);
        phone.Host.Send("answer No");
        phone.WithServer();
        phone.Server.WaitFor($"registered {device} xbox android");
        phone.Host.Send("press A");
        phone.Server.WaitFor($"{device}@pressed:A~");
    }

    // Yes to the offer forgets the address that was typed in and asks for another one.
    [Fact]
    public void YesToTheReEnterOfferAsksForAnotherAddress()
    {
        // No continuous-touch advert, whose alert would take the answer.
        using var phone = new Phone().WithServer().WithSettings(("ServerPass", Phone.Password), ("AdvertizeContiousTouch", true)).Start();
        phone.Host.WaitFor("sheet: IP Address Required.");
        phone.Host.Send("answer Yes", "answer 127.0.0.1");
        phone.Host.WaitFor("led green");
        phone.Server.Dispose();
        phone.Host.WaitFor("dialog: Not Connecting!", seconds: 40);
        var mark = phone.Host.Count;
        phone.Host.Send("answer Yes");
        phone.Host.WaitFor("sheet: IP Address Required.", mark);
        Assert.Null(phone.Stored("ServerIPAddress"));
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
