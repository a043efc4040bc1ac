using System.Net;
using System.Runtime.CompilerServices;

using ElleVia.NetCoreServer.Transport.Core;

namespace ElleVia.NetCoreServer.Transport.TCP
{
    /// <summary>
    ///     Represents a TCP server transport implementation that creates a <see cref="TcpSession" /> for each
    ///     accepted connection.
    /// </summary>
    public class TcpServer : ServerTransport
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TcpServer(IPAddress address, int port) : base(address, port)
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TcpServer(string address, int port) : base(address, port)
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TcpServer(IPEndPoint endpoint) : base(endpoint)
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TcpServer(DnsEndPoint endpoint) : base(endpoint)
        {
        }

        // Create TCP session factory method
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override TcpSession CreateSession()
        {
            // Each accepted connection gets a new session bound to this server. An override can
            // return a subclass of TcpSession.
            return new TcpSession(this);
        }
    }
}
