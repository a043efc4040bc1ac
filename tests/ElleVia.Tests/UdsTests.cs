/*
 * Exchanges text over a Unix domain socket whose file sits in the temp directory under a random
 * name. The server's session upper-cases each received chunk and sends it back, and the client
 * collects replies under a lock.
 */
using System.Text;
using ElleVia.NetCoreServer.Transport.UDS;
using static ElleVia.Tests.TestSetup;

namespace ElleVia.Tests;

public class UdsTests
{
    internal class UpperSession(UdsServer server) : UdsSession(server)
    {
        protected internal override void OnReceived(byte[] buffer, long offset, long size) =>
            Send(Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(buffer, (int)offset, (int)size).ToUpperInvariant()).AsSpan());
    }

    internal class UpperServer(string path) : UdsServer(path)
    {
        protected override UdsSession CreateSession() => new UpperSession(this);
    }

    internal class RecordingClient(string path) : UdsClient(path)
    {
        private readonly StringBuilder received = new();
        public string Received { get { lock (received) return received.ToString(); } }

        protected internal override void OnReceived(byte[] buffer, long offset, long size)
        {
            lock (received) received.Append(Encoding.UTF8.GetString(buffer, (int)offset, (int)size));
        }
    }

    [Fact]
    public void Server_and_client_exchange_over_a_socket_file()
    {
        // A fresh GUID for each run keeps the path clear of socket files left by other runs.
        var path = Path.Combine(Path.GetTempPath(), $"ellevia-{Guid.NewGuid():N}.sock");
        try
        {
            using var server = new UpperServer(path);
            Assert.True(server.Start());
            using var client = new RecordingClient(path);
            Assert.True(client.Connect());

            Assert.True(client.SendAsync("hello".AsSpan()));
            WaitFor(() => client.Received == "HELLO");

            Assert.True(client.Disconnect());
            // When the client disconnects, the server must drop its session, which the count
            // shows.
            WaitFor(() => server.ConnectedSessions == 0);
        }
        finally
        {
            // Deleting in finally runs even when an assert throws.
            File.Delete(path);
        }
    }
}
