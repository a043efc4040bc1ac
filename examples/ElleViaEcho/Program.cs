// ElleVia example: a TCP echo server and a client on 127.0.0.1. The client sends a few lines,
// the server's sessions send each one back, and the program prints both sides and exits.
using System.Net;
using System.Text;
using ElleVia.Extensions;
using ElleVia.NetCoreServer.Transport.TCP;
using Buffer = ElleVia.Memory.Buffer;

// ElleVia's pools build their objects through DIExtensions; register the pooled Buffer first.
DIExtensions.SetModelT<Buffer>();

using var server = new EchoServer(IPAddress.Loopback, 0);
server.Start();
var port = ((IPEndPoint)server.Endpoint).Port;
Console.WriteLine($"server listening on 127.0.0.1:{port}");

using var client = new EchoClient(IPAddress.Loopback, port);
if (!client.Connect())
{
    Console.WriteLine("client could not connect");
    return 1;
}

string[] lines = ["hello", "from ElleVia", "bye"];
foreach (var line in lines)
{
    Console.WriteLine($"client sends:    {line}");
    client.SendAsync($"{line}\n".AsSpan());
    if (!client.Echoed.TryTake(out var echoed, TimeSpan.FromSeconds(5)))
    {
        Console.WriteLine("no echo within 5 s");
        return 1;
    }
    Console.WriteLine($"client receives: {echoed}");
}

client.Disconnect();
server.Stop();
return 0;

class EchoSession(TcpServer server) : TcpSession(server)
{
    protected override void OnReceived(byte[] buffer, long offset, long size)
    {
        Console.WriteLine($"server session {SessionInfo.Id} echoes {size} bytes");
        SendAsync(new ReadOnlySpan<byte>(buffer, (int)offset, (int)size));
    }
}

class EchoServer(IPAddress address, int port) : TcpServer(address, port)
{
    protected override TcpSession CreateSession() => new EchoSession(this);
}

class EchoClient(IPAddress address, int port) : TcpClient(address, port)
{
    private readonly StringBuilder pending = new();
    public readonly System.Collections.Concurrent.BlockingCollection<string> Echoed = new();

    // TCP is a stream: collect bytes and hand on each complete line.
    protected override void OnReceived(byte[] buffer, long offset, long size)
    {
        pending.Append(Encoding.UTF8.GetString(buffer, (int)offset, (int)size));
        for (var end = pending.ToString().IndexOf('\n'); end >= 0; end = pending.ToString().IndexOf('\n'))
        {
            Echoed.Add(pending.ToString(0, end));
            pending.Remove(0, end + 1);
        }
    }
}
