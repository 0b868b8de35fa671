using System.Globalization;
using Xunit;

namespace VGamepad.Tests;

public class MotionTests
{
    /// <summary>An accelerometer reading (m/s²) that NaviAndroid reads as this roll and, before its roll
    /// correction, this pitch (whole degrees).</summary>
    static string Tilt(int pitch, int roll)
    {
        double r = roll * Math.PI / 180, p = pitch * Math.PI / 180, g = 9.81, h = g * Math.Cos(r);
        return string.Format(CultureInfo.InvariantCulture, "tilt {0:F4} {1:F4} {2:F4}", -g * Math.Sin(r), h * Math.Sin(p), h * Math.Cos(p));
    }

    [Fact]
    public void TiltDrivesTheDPadWithTheSavedReverseXAxisAndSensitivity()
    {
        using var phone = new Phone().WithServer().Paired().Start();
        var device = phone.Device;
        phone.Host.Send("toggle MotionControlSwitch on", "toggle ReverseSwitch on", "toggle XaxisSwitch on", "slide SensitivitySlider 6", "show SensitivitySlider");
        phone.Host.WaitFor("show SensitivitySlider");
        var mark = phone.Server.Count;
        phone.Restart();
        phone.Server.WaitFor("registered ", mark);
        phone.Host.Send("wait 1500", Tilt(0, -70), "wait 300", Tilt(0, -60));
        // Sensitivity 6 widens the level band to roll -63..-21; x-axis only ignores the up/down roll of -70.
        phone.Server.WaitFor($"{device}@released:all~", mark);
        Assert.False(phone.Server.Saw($"{device}@pressed:N", mark));
        phone.Host.Send("toggle XaxisSwitch off", Tilt(0, -70));
        // Reverse on sends "N" + up = NU for that roll (ND with Reverse off).
        phone.Server.WaitFor($"{device}@pressed:NU~", mark);
    }

    [Fact]
    public void TiltThresholdsAtTheirEdges()
    {
        using var phone = new Phone().WithServer().Paired().Start();
        var device = phone.Device;
        phone.Host.Send("toggle MotionControlSwitch on");
        // Sensitivity 0: level band pitch -20..20 and roll -57..-27 (open), left/right beyond pitch ±35; the roll
        // correction adds (90 - |roll|) / 5 to |pitch| (9 at roll -42, 12 at -26..-28, 6 at -56..-58).
        // A reading that sends nothing follows a state that each wrong edge would change.
        var steps = new (int pitch, int roll, string frame)[]
        {
            (0, -42, "released:all"), (-26, -42, null), (-27, -42, "pressed:NL"), (26, -42, null), (27, -42, "pressed:NR"),
            (11, -42, null), (10, -42, "released:all"), (27, -42, "pressed:NR"), (0, -27, null), (0, -26, "pressed:NU"),
            (0, -57, null), (0, -58, "pressed:ND"), (0, -56, "released:all"), (0, -26, "pressed:NU"), (0, -28, "released:all"),
        };
        foreach (var (pitch, roll, frame) in steps)
        {
            var mark = phone.Server.Count;
            phone.Host.Send(Tilt(pitch, roll));
            if (frame != null)
            {
                phone.Server.WaitFor($"{device}@{frame}~", mark);
            }
            else
            {
                Thread.Sleep(600);
                Assert.False(phone.Server.Saw($"{device}@pressed:N", mark) || phone.Server.Saw($"{device}@released:all~", mark), $"pitch {pitch} roll {roll}");
            }
        }
    }

    [Fact]
    public void TiltMovesOneMotionStickAtATime()
    {
        using var phone = new Phone().WithServer().Paired().Start();
        var device = phone.Device;
        phone.Host.Send("toggle MotionControlSwitch on", "toggle Joy1MotionSwitch on", "tilt 6.94 2 6.94");
        phone.Server.WaitFor($"{device}@JoystickControl,0.22,0.04,0.22,10,0.22~");
        var mark = phone.Server.Count;
        phone.Host.Send("toggle Joy2MotionSwitch on", "tilt 6.94 2 6.94");
        phone.Server.WaitFor($"{device}@JoystickControl2,0.22,0.04,0.22,10,0.22~", mark);
        phone.Server.WaitFor($"{device}@JoystickControl,0,0,0,0,0~", mark);
        Assert.False(phone.Server.Saw($"{device}@JoystickControl,0.22", mark));
        Assert.False(phone.Server.Saw($"{device}@pressed:N") || phone.Server.Saw($"{device}@released:all~"));
        // X-axis only keeps the stick level, with Reverse turned on after it too.
        mark = phone.Server.Count;
        phone.Host.Send("toggle XaxisSwitch on", "toggle ReverseSwitch on", "tilt 6.94 2 6.94");
        phone.Server.WaitFor($"{device}@JoystickControl2,0.22,0,0.22,0,0.22~", mark);
    }

    [Fact]
    public void JoyConSendsReadingsScaledByTheKeptSensitivity()
    {
        // A phone whose numbers have a decimal comma still sends decimal points.
        using var phone = new Phone { Language = "de_DE.UTF-8" }.WithServer().Paired().Start();
        var device = phone.Device;
        phone.Host.Send("toggle JoyConSwitch on", "slide JoyConSensitivitySlider 1.5", "tilt 0.5 -1.25 9.75", "gyro 0.1 -0.25 2");
        phone.Server.WaitFor($"{device}@JoyCon,-0.5,1.25,-9.75,android~");
        phone.Server.WaitFor($"{device}@JoyConGyro,-5,12.5,-100,android~");
        var mark = phone.Server.Count;
        phone.Restart();
        phone.Server.WaitFor("registered ", mark);
        phone.Host.Send("toggle JoyConSwitch on", "gyro 0.2 -0.1 0.05");
        phone.Server.WaitFor($"{device}@JoyConGyro,-10,5,-2.5,android~", mark);
    }
}
