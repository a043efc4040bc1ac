/*
 * Runs an echo TCP server on a loopback port chosen by the system and checks client and server
 * behaviour through it. EchoSession sends every received chunk straight back. RecordingClient
 * appends what arrives under a lock, because receive callbacks run apart from the test thread.
 * Sends and disconnects finish asynchronously, so the tests poll with WaitFor instead of asserting
 * at once.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using ElleVia.NetCoreServer.Transport.TCP;
using TcpClient = ElleVia.NetCoreServer.Transport.TCP.TcpClient;
using static ElleVia.Tests.TestSetup;

namespace ElleVia.Tests;

public class TcpTests
{
    internal class EchoSession(TcpServer server) : TcpSession(server)
    {
        protected internal override void OnReceived(byte[] buffer, long offset, long size) =>
            SendAsync(new ReadOnlySpan<byte>(buffer, (int)offset, (int)size));
    }

    /// <summary>
    /// Port 0 lets the system pick a free port, and BoundPort reads the chosen one back from
    /// Endpoint.
    /// </summary>
    internal class EchoServer() : TcpServer(IPAddress.Loopback, 0)
    {
        public int BoundPort => ((IPEndPoint)Endpoint).Port;
        protected override TcpSession CreateSession() => new EchoSession(this);
    }

    internal class RecordingClient(int port) : TcpClient(IPAddress.Loopback, port)
    {
        private readonly StringBuilder received = new();
        /// <summary>
        /// It is incremented with Interlocked because OnDisconnected can run on a thread other than
        /// the test's.
        /// </summary>
        public int Disconnects;
        public string Received { get { lock (received) return received.ToString(); } }

        protected internal override void OnReceived(byte[] buffer, long offset, long size)
        {
            lock (received) received.Append(Encoding.UTF8.GetString(buffer, (int)offset, (int)size));
        }

        protected override void OnDisconnected() => Interlocked.Increment(ref Disconnects);
    }

    [Fact]
    public void Server_echoes_each_client_and_tracks_its_sessions()
    {
        using var server = new EchoServer();
        Assert.True(server.Start());
        using var a = new RecordingClient(server.BoundPort);
        using var b = new RecordingClient(server.BoundPort);
        Assert.True(a.Connect());
        Assert.True(b.Connect());
        WaitFor(() => server.ConnectedSessions == 2);

        Assert.True(a.SendAsync("from a"u8));
        // Send returns the bytes written, six for "from b", while SendAsync returns only a bool.
        Assert.Equal(6, b.Send("from b"u8));
        WaitFor(() => a.Received == "from a" && b.Received == "from b");

        Assert.True(server.Multicast("all"u8));
        // Multicast reaches every session, so each client's text becomes its own echo followed by
        // "all".
        WaitFor(() => a.Received == "from aall" && b.Received == "from ball");

        Assert.True(a.Disconnect());
        WaitFor(() => server.ConnectedSessions == 1);
        Assert.True(server.Stop());
        // Stop also ends b's session, so b sees the disconnect and the session count drops to
        // zero.
        WaitFor(() => !b.IsConnected);
        Assert.Equal(0, server.ConnectedSessions);
    }

    [Fact]
    public void Client_reconnects_with_its_options_and_exchanges_again()
    {
        using var server = new EchoServer();
        server.Start();
        using var client = new RecordingClient(server.BoundPort);
        // The option is set before Connect and must still hold after the reconnect below.
        client.SessionInfo.Options.OptionNoDelay = true;

        Assert.True(client.Connect());
        client.SendAsync("one"u8);
        WaitFor(() => client.Received == "one");

        Assert.True(client.ReconnectAsync());
        WaitFor(() => client.IsConnected);
        Assert.True(client.SessionInfo.Options.OptionNoDelay);
        // The reconnect counts exactly one disconnect, the one of the first connection.
        Assert.Equal(1, client.Disconnects);
        client.SendAsync("two"u8);
        WaitFor(() => client.Received == "onetwo");
    }

    [Fact]
    public void Large_message_arrives_whole_through_growing_receive_buffers()
    {
        using var server = new EchoServer();
        server.Start();
        using var client = new RecordingClient(server.BoundPort);
        client.Connect();
        // Each 'x' is one byte in UTF-8, so 100,000 bytes travel and may arrive over several
        // OnReceived calls, which RecordingClient joins.
        var text = new string('x', 100_000);

        client.SendAsync(text.AsSpan());
        WaitFor(() => client.Received.Length == text.Length);
        Assert.Equal(text, client.Received);
    }

    [Fact]
    public void Connect_to_a_closed_port_fails_and_reports_disconnected()
    {
        // A bound socket that does not listen holds the port and refuses connections.
        using var bound = new Socket(SocketType.Stream, ProtocolType.Tcp);
        bound.Bind(new IPEndPoint(IPAddress.Loopback, 0));
        using var client = new RecordingClient(((IPEndPoint)bound.LocalEndPoint!).Port);

        Assert.False(client.Connect());
        Assert.False(client.IsConnected);
        // A failed connect still raises OnDisconnected, once.
        Assert.Equal(1, client.Disconnects);
    }

    [Fact]
    public void SendAsync_over_the_send_buffer_limit_is_refused()
    {
        using var server = new EchoServer();
        server.Start();
        using var client = new RecordingClient(server.BoundPort);
        client.SessionInfo.Options.OptionSendBufferLimit = 4;
        client.Connect();

        // With the limit at 4 bytes, the 8-byte "too long" is refused while the 2-byte "ok" fits.
        Assert.False(client.SendAsync("too long"u8));
        Assert.True(client.SendAsync("ok"u8));
        WaitFor(() => client.Received == "ok");
    }
}
