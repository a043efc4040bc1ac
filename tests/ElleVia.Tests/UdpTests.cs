/*
 * Runs a UDP echo server on a loopback port and checks that each client endpoint gets one session,
 * and that sends and byte metrics count each datagram once. The server queues every session it
 * creates, and the client keeps each datagram as its own string, so the test can count sessions
 * and join the text. The counters use Interlocked because send callbacks run apart from the test
 * thread.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using ElleVia.NetCoreServer.Transport.UDP;
using static ElleVia.Tests.TestSetup;

namespace ElleVia.Tests;

public class UdpTests
{
    internal class EchoSession(UdpServer server) : UdpSession(server)
    {
        public int Sends;

        protected internal override void OnReceived(byte[] buffer, long offset, long size) =>
            Send(new ReadOnlySpan<byte>(buffer, (int)offset, (int)size));

        protected internal override void OnSent(long sent, long pending) => Interlocked.Increment(ref Sends);
    }

    internal class EchoServer() : UdpServer(IPAddress.Loopback, 0)
    {
        public readonly ConcurrentQueue<EchoSession> Created = new();
        public int BoundPort => ((IPEndPoint)Endpoint).Port;

        protected override UdpSession CreateSession()
        {
            var session = new EchoSession(this);
            Created.Enqueue(session);
            return session;
        }
    }

    internal class DatagramClient(int port) : UdpClient(IPAddress.Loopback, port)
    {
        public readonly ConcurrentQueue<string> Datagrams = new();
        public int Sends;
        public int DatagramSends;
        public string Received => string.Concat(Datagrams);

        protected internal override void OnReceived(byte[] buffer, long offset, long size) =>
            Datagrams.Enqueue(Encoding.UTF8.GetString(buffer, (int)offset, (int)size));

        protected internal override void OnSent(long sent, long pending) => Interlocked.Increment(ref Sends);

        protected override void OnSent(EndPoint endpoint, long sent)
        {
            Interlocked.Increment(ref DatagramSends);
            // The base is still called, so this override only counts; the asserts expect this
            // override and the other OnSent each to reach two for a's two sends.
            base.OnSent(endpoint, sent);
        }
    }

    [Fact]
    public void Clients_exchange_datagrams_through_one_session_each_and_each_send_counts_once()
    {
        using var server = new EchoServer();
        Assert.True(server.Start());
        using var a = new DatagramClient(server.BoundPort);
        using var b = new DatagramClient(server.BoundPort);
        Assert.True(a.Connect());
        Assert.True(b.Connect());

        Assert.Equal(4, a.Send("ping"u8));
        Assert.True(b.SendAsync("pong"u8));
        WaitFor(() => a.Received == "ping" && b.Received == "pong");
        Assert.Equal(5, a.Send("again"u8));
        WaitFor(() => a.Received == "pingagain");

        // A counter finishes after its datagram is out, so the test waits for the totals.
        WaitFor(() => b.Sends == 1 && server.Created.Sum(s => s.Sends) == 3);

        // One session per client endpoint, the second datagram from a reusing a's session.
        Assert.Equal(2, server.ConnectedSessions);
        // The sessions are sorted because their creation order depends on whose datagram arrived
        // first: a's session echoed twice, b's once.
        Assert.Equal([2, 1], server.Created.Select(s => s.Sends).OrderDescending());
        Assert.Equal(3, server.ServerInfo.Metric.DatagramsReceived);
        // 13 bytes were echoed in all: "ping" 4 + "pong" 4 + "again" 5.
        Assert.Equal(13, server.ServerInfo.Metric.BytesSent);
        Assert.Equal(2, a.Sends);
        Assert.Equal(2, a.DatagramSends);
        // a sent 4 + 5 = 9 bytes, and b sent 4.
        Assert.Equal(9, a.SessionInfo.Metric.BytesSent);
        Assert.Equal(4, b.SessionInfo.Metric.BytesSent);
    }
}
