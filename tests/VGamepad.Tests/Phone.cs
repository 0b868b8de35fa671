using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Text.Json;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VGamepad.Tests;

/// <summary>
/// A program started as the README starts it (the host stand-in with the app, or the PC-server stand-in), whose
/// printed lines are collected as they come.
/// </summary>
sealed class Started : IDisposable
{
    readonly Process process;
    readonly List<string> lines = new();

    public Started(string program, string arguments, Dictionary<string, string> environment)
    {
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, program + ".dll") + " " + arguments)
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        foreach (var (name, value) in environment)
        {
            start.Environment[name] = value;
        }
        process = Process.Start(start);
        process.OutputDataReceived += (_, e) => Add(e.Data);
        process.ErrorDataReceived += (_, e) => Add(e.Data);
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
    }

    void Add(string line)
    {
        if (line != null)
        {
            lock (lines) lines.Add(line);
        }
    }

    public int Count
    {
        get { lock (lines) return lines.Count; }
    }

    public void Send(params string[] events)
    {
        foreach (var line in events)
        {
            process.StandardInput.WriteLine(line);
        }
    }

    /// <summary>The first line at or after index <paramref name="from"/> that contains the text; fails after the timeout.</summary>
    public string WaitFor(string text, int from = 0, int seconds = 30)
    {
        var end = DateTime.Now.AddSeconds(seconds);
        while (DateTime.Now < end)
        {
            lock (lines)
            {
                var line = lines.Skip(from).FirstOrDefault(l => l.Contains(text));
                if (line != null)
                {
                    return line;
                }
            }
            Thread.Sleep(50);
        }
        lock (lines) Assert.Fail($"no line with \"{text}\" after {seconds} s; got:\n" + string.Join("\n", lines.Skip(from)));
        return null;
    }

    public bool Saw(string text, int from = 0)
    {
        lock (lines) return lines.Skip(from).Any(l => l.Contains(text));
    }

    public void Dispose()
    {
        process.Kill(true);
        process.WaitForExit();
    }
}

/// <summary>
/// The phone with the app (through the host stand-in) and, when asked, the PC-side server stand-in, each with the
/// settings a test gives. Everything runs inside the network namespace the README's test command makes.
/// </summary>
sealed class Phone : IDisposable
{
    public const string Password = "1234";
    public readonly string Data = Directory.CreateTempSubdirectory("vgamepad-").FullName;
    public Started Host, Server;
    /// <summary>The phone's language as the app gets it (LANG), e.g. one with a decimal comma; the machine's when null.</summary>
    public string Language;

    public Phone()
    {
        Assert.True(NetworkInterface.GetAllNetworkInterfaces().All(n => n.NetworkInterfaceType == NetworkInterfaceType.Loopback),
            "run the tests inside a network namespace (README): discovery must not leave this machine");
    }

    /// <summary>Starts the server stand-in with the password, advertised by mDNS or not.</summary>
    public Phone WithServer(bool advertise = false, string password = Password)
    {
        Server = new Started("VGamepadServer", "--password " + password + (advertise ? "" : " --no-advertise"), new());
        Server.WaitFor("listening");
        return this;
    }

    /// <summary>Stores settings as an earlier run of the app would have left them.</summary>
    public Phone WithSettings(params (string key, object value)[] settings)
    {
        var file = Path.Combine(Data, "preferences.json");
        var stored = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(file)) : new();
        foreach (var (key, value) in settings)
        {
            stored["\n" + key] = new[] { value.GetType().FullName, Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) };
        }
        File.WriteAllText(file, JsonSerializer.Serialize(stored));
        return this;
    }

    /// <summary>Settings of a phone that knows the server and its password.</summary>
    public Phone Paired() => WithSettings(("ServerIPAddress", "127.0.0.1"), ("ServerPass", Password));

    /// <summary>Starts the app and waits until its page has appeared.</summary>
    public Phone Start()
    {
        Host = new Started("VGamepadHost", "", new() { ["VGAMEPAD_DATA"] = Data, ["LANG"] = Language ?? Environment.GetEnvironmentVariable("LANG") ?? "" });
        Host.WaitFor("ready");
        return this;
    }

    /// <summary>Ends the app and starts it again on the same data, as a restart of the phone's app does.</summary>
    public Phone Restart()
    {
        Host.Dispose();
        return Start();
    }

    /// <summary>The line the host prints for `show NAME`.</summary>
    public string Show(string name)
    {
        var mark = Host.Count;
        Host.Send("show " + name);
        return Host.WaitFor($"show {name} ", mark);
    }

    /// <summary>A setting as the app stored it (null when absent), once the host has run the lines sent before.</summary>
    public string Stored(string key)
    {
        Show("mainPage");
        for (var attempt = 0; ; attempt++)
        {
            try
            {
                var stored = JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(Path.Combine(Data, "preferences.json")));
                return stored.TryGetValue("\n" + key, out var value) ? value[1] : null;
            }
            catch (Exception) when (attempt < 20)
            {
                // The app was writing the file just then.
                Thread.Sleep(100);
            }
        }
    }

    /// <summary>The device name the app registered with, after a paired start.</summary>
    public string Device => Server.WaitFor("registered ").Split(' ')[1];

    public void Dispose()
    {
        Host?.Dispose();
        Server?.Dispose();
        Directory.Delete(Data, true);
    }
}
