using System.Net;
using System.Runtime.CompilerServices;

using ElleVia.NetCoreServer.Transport.Core;
 
namespace ElleVia.NetCoreServer.Transport.TCP
{
    /// <summary>
    ///     Represents a TCP protocol client transport implementation that provides reliable, ordered data communication
    ///     with a TCP server. This class extends <see cref="StreamClientTransport" /> to handle TCP-specific socket operations,
    ///     stream-based message transmission, and connection-oriented communication over IPv4 or IPv6 connections.
    /// </summary>
    public class TcpClient : StreamClientTransport
    {
        /// <summary>
        /// Connect, send and receive behavior all come from StreamClientTransport. These
        /// constructors only pass each endpoint form through.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TcpClient(DnsEndPoint endpoint) : base(endpoint)
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TcpClient(IPAddress address, int port) : base(address, port)
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TcpClient(string hostOrAddress, int port) : base(hostOrAddress, port)
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TcpClient(IPEndPoint endpoint) : base(endpoint)
        {
        }

        /// <summary>
        /// The resolved endpoint and the host or address text are forwarded unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TcpClient(EndPoint endpoint, string hostOrAddress, int port) : base(endpoint, hostOrAddress, port)
        {
        }
    }
}
