// Stand-in for the PC-side VGamepad server, which is not part of this project: it advertises
// itself by mDNS, sends its password to each phone that connects, prints what the phones send
// and sends each line typed on standard input (e.g. "Shock:large:100:<dev>") to every phone.
// Options:
//   --port N         TCP port (default Global.GetCurrentPort())
//   --password P     the password (required)
//   --no-advertise   don't advertise by mDNS (default: advertise)
// mDNS runs on loopback interfaces only: start it only inside a network namespace.
// Prints "listening <port>", "advertising VGamepadServer._vgamepad._tcp port <port>",
// "connected <endpoint>", "disconnected <endpoint>", "<dev>@<payload>~" for each frame,
// "[space]" for a bare " ", "registered <dev> <theme> <os>" and "sent <text>".
// It keeps running until killed, also after standard input ends.
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Makaretu.Dns;

int port = VGamepad.Global.GetCurrentPort();
string pass = null;
var advertise = true;
for (int i = 0; i < args.Length; i++)
{
    if (args[i] == "--port")
    {
        port = int.Parse(args[++i]);
    }
    else if (args[i] == "--password")
    {
        pass = args[++i];
    }
    else if (args[i] == "--no-advertise")
    {
        advertise = false;
    }
}
if (string.IsNullOrEmpty(pass))
{
    Console.Error.WriteLine("usage: VGamepadServer --password P [--port N] [--no-advertise]");
    return 1;
}

var phones = new List<Socket>();
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"listening {port}");

if (advertise)
{
    var mdns = new MulticastService(nics => nics.Where(n => n.NetworkInterfaceType == NetworkInterfaceType.Loopback));
    new ServiceDiscovery(mdns).Advertise(new ServiceProfile("VGamepadServer", "_vgamepad._tcp", (ushort)port, new[] { IPAddress.Loopback }));
    mdns.Start();
    Console.WriteLine($"advertising VGamepadServer._vgamepad._tcp port {port}");
}

_ = Task.Run(async () =>
{
    while (true)
    {
        // Each phone is read on its own task, so a phone that keeps sending never holds up the next one.
        var phone = await listener.AcceptSocketAsync();
        _ = Task.Run(() => Serve(phone));
    }
});

string line;
while ((line = Console.ReadLine()) != null)
{
    lock (phones)
    {
        foreach (var phone in phones)
        {
            try
            {
                phone.Send(Encoding.ASCII.GetBytes(line));
            }
            catch (SocketException)
            {
            }
        }
    }
    Console.WriteLine($"sent {line}");
}
await Task.Delay(Timeout.Infinite);
return 0;

// Reads one phone's stream: "<dev>@<payload>~" frames, the unframed "id=<dev>,<theme>,<os>"
// (often glued in front of the next frame) and the bare key " ".
async Task Serve(Socket socket)
{
    var endpoint = socket.RemoteEndPoint;
    Console.WriteLine($"connected {endpoint}");
    var buffer = new byte[4096];
    var text = "";
    try
    {
        socket.NoDelay = true;
        socket.Send(Encoding.ASCII.GetBytes(pass));
        lock (phones)
        {
            phones.Add(socket);
        }
        int count;
        while ((count = await socket.ReceiveAsync(buffer)) > 0)
        {
            text += Encoding.ASCII.GetString(buffer, 0, count);
            // A phone's socket connected again after Disconnect(true) first sends its last receive buffer (the
            // last message it got, padded with NULs): .NET's ConnectAsync reuses that buffer. It is no message.
            text = text.Substring(text.LastIndexOf('\0') + 1);
            while (text.Length > 0)
            {
                if (text[0] == ' ')
                {
                    Console.WriteLine("[space]");
                    text = text.Substring(1);
                    continue;
                }
                if (text.StartsWith("id="))
                {
                    var id = Regex.Match(text, "^id=([^,]*),([^,]*),(android|ios)");
                    if (!id.Success)
                    {
                        break;
                    }
                    var dev = id.Groups[1].Value;
                    Console.WriteLine($"registered {dev} {id.Groups[2].Value} {id.Groups[3].Value}");
                    socket.Send(Encoding.ASCII.GetBytes("registered:" + dev));
                    Console.WriteLine($"sent registered:{dev}");
                    text = text.Substring(id.Length);
                    continue;
                }
                int end = text.IndexOf('~');
                if (end < 0)
                {
                    break;
                }
                Console.WriteLine(text.Substring(0, end + 1));
                text = text.Substring(end + 1);
            }
        }
    }
    catch (SocketException)
    {
    }
    lock (phones)
    {
        phones.Remove(socket);
    }
    socket.Close();
    Console.WriteLine($"disconnected {endpoint}");
}
