using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using ElleVia.Pool;
using Godot;
using RALDARO.ClientNew.Network.Core;

namespace ClientNew.Tests;

/// <summary>
/// The client keeps process-wide static state, so every client test class carries
/// [Collection("Client")] and they run one at a time against one started client.
/// </summary>
[CollectionDefinition("Client")]
public sealed class ClientCollection : ICollectionFixture<ClientHarness> { }

/// <summary>
/// Starts the client once, the way Godot does (new MainGodot, _Ready), with user:// in a fresh
/// temporary folder and server.json's cluster_url pointing at a closed port on 127.0.0.1, so the
/// start's CDN sync fails at once and nothing leaves the machine. Frames are fed to the client's
/// own parser (RaldaroClientTransport.OnReceived) and handled by CmdModel.Update().
/// </summary>
public sealed class ClientHarness : IDisposable
{
    public string UserDir { get; }
    public MainGodot Node { get; }
    public FeedTransport Feeder { get; }

    public ClientHarness()
    {
        UserDir = Path.Combine(Path.GetTempPath(), "clientnew-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(UserDir);
        Environment.SetEnvironmentVariable(ProjectSettings.UserDirVariable, UserDir);
        File.WriteAllText(Path.Combine(UserDir, "server.json"),
            $"{{\"cluster_url\": \"https://127.0.0.1:{ClosedPort()}/server_cluster.json\"}}");
        Node = new MainGodot();
        Node._Ready();
        Feeder = new FeedTransport();
    }

    /// <summary>Feeds one frame to the client's parser and handles the queue, as _Process does.</summary>
    public void Feed(sbyte cmd, byte[] payload)
    {
        Feeder.Receive(Frame(cmd, payload));
        CmdModel.Update();
    }

    /// <summary>The map catalog (-84): map names, then NPC templates (name, menu) and mob templates (name) by position.</summary>
    public void FeedMapCatalog(string[] maps, (string name, string[][] menu)[] npcs, params string[] mobs) => Feed(-84, Payload(m =>
    {
        m.writeByte(1).writeShort(maps.Length);
        foreach (var map in maps)
            m.writeUTF(map);
        m.writeShort(npcs.Length);
        foreach (var (name, menu) in npcs)
        {
            m.writeUTF(name).writeShort(0).writeShort(0).writeShort(0).writeShort(menu.Length);
            foreach (var entry in menu)
            {
                m.writeByte(entry.Length);
                foreach (var text in entry)
                    m.writeUTF(text);
            }
        }
        m.writeShort(mobs.Length);
        foreach (var mob in mobs)
            m.writeShort(0).writeUTF(mob).writeLong(100).writeShort(0).writeShort(0).writeShort(0);
    }));

    /// <summary>The skill catalog (-82): per class its skill templates (id, type, max point), each with its skills (id, point).</summary>
    public void FeedClasses(params (short id, sbyte type, sbyte maxPoint, (short id, sbyte point)[] skills)[][] classes) => Feed(-82, Payload(m =>
    {
        m.writeByte(1).writeByte(0).writeByte(classes.Length);
        foreach (var templates in classes)
        {
            m.writeUTF("").writeByte(templates.Length);
            foreach (var (id, type, maxPoint, skills) in templates)
            {
                m.writeShort(id).writeUTF("").writeByte(maxPoint).writeByte(0).writeByte(type).writeShort(0).writeUTF("").writeUTF("")
                    .writeByte(skills.Length);
                foreach (var (skillId, point) in skills)
                    m.writeShort(skillId).writeByte(point).writeLong(0).writeShort(0).writeInt(0).writeShort(0).writeShort(0)
                        .writeByte(1).writeShort(0).writeShort(0).writeUTF("");
            }
        }
    }));

    /// <summary>Item templates (type, name) from id <paramref name="first"/> on (-81 type 2).</summary>
    public void FeedItems(short first, params (short type, string name)[] items) => Feed(-81, Payload(m =>
    {
        m.writeByte(1).writeByte(2).writeShort(first).writeShort(first + items.Length);
        foreach (var (type, name) in items)
            m.writeShort(type).writeShort(0).writeUTF(name).writeUTF("").writeShort(0).writeInt(0).writeShort(0).writeShort(0).writeBoolean(false);
    }));

    /// <summary>One host frame: _Process, the deferred calls, then _Draw.</summary>
    public void Step(double delta = 1.0 / 60.0)
    {
        Node._Process(delta);
        Callable.FlushDeferred();
        Node.Notification(CanvasItem.NotificationDraw);
    }

    /// <summary>A payload written with the client's own writers (writeUTF, writeInt, ...).</summary>
    public static byte[] Payload(Action<CmdModel> write)
    {
        using var m = ObjectPool.Rent<CmdModel>().SetCmd(0);
        write(m);
        return m.BuildFrameSpan().Slice(5).ToArray();
    }

    /// <summary>1 byte cmd, 4-byte big-endian payload length, payload.</summary>
    public static byte[] Frame(sbyte cmd, byte[] payload)
    {
        var frame = new byte[5 + payload.Length];
        frame[0] = (byte)cmd;
        BinaryPrimitives.WriteInt32BigEndian(frame.AsSpan(1), payload.Length);
        payload.CopyTo(frame, 5);
        return frame;
    }

    /// <summary>Runs steps until the condition holds or the time is up.</summary>
    public bool StepUntil(Func<bool> condition, int timeoutMs = 10000)
    {
        var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        while (!condition())
        {
            if (DateTime.UtcNow > end) return false;
            Step();
            Thread.Sleep(5);
        }
        return true;
    }

    public static int ClosedPort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    public void Dispose()
    {
        try { Directory.Delete(UserDir, true); } catch (IOException) { }
    }

    /// <summary>A transport that is never connected: bytes handed to Receive go to its parser.</summary>
    public sealed class FeedTransport : RaldaroClientTransport
    {
        public FeedTransport() : base("127.0.0.1", 1) { }
        public void Receive(byte[] bytes) => OnReceived(bytes, 0, bytes.Length);
    }
}

/// <summary>
/// The game server's side of a loopback connection: accepts the client on 127.0.0.1, sends it
/// frames and reads the frames it sends, with bounded waits.
/// </summary>
public sealed class LoopbackServer : IDisposable
{
    private readonly TcpListener _listener = new(IPAddress.Loopback, 0);
    private Socket? _peer;

    public LoopbackServer() => _listener.Start();

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    public Socket Accept(int timeoutMs = 5000)
    {
        var task = _listener.AcceptSocketAsync();
        if (!task.Wait(timeoutMs)) throw new TimeoutException("no connection");
        _peer = task.Result;
        _peer.ReceiveTimeout = timeoutMs;
        return _peer;
    }

    public void Send(byte[] bytes) => _peer!.Send(bytes);

    /// <summary>The next frame the client sent: its cmd and payload.</summary>
    public (sbyte cmd, byte[] payload) ReadFrame()
    {
        var header = ReadExactly(5);
        return ((sbyte)header[0], ReadExactly(BinaryPrimitives.ReadInt32BigEndian(header.AsSpan(1))));
    }

    private byte[] ReadExactly(int count)
    {
        var buf = new byte[count];
        for (int got = 0; got < count;)
        {
            int n = _peer!.Receive(buf, got, count - got, SocketFlags.None);
            if (n == 0) throw new EndOfStreamException();
            got += n;
        }
        return buf;
    }

    public void Dispose()
    {
        _peer?.Dispose();
        _listener.Stop();
    }
}
