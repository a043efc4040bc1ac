using System.Net.Sockets;
using System.Runtime.CompilerServices;

using ElleVia.NetCoreServer.Transport.Core;

namespace ElleVia.NetCoreServer.Transport.UDS;

/// <summary>
/// Unix Domain Socket stream server.
/// Uses AF_UNIX sockets and creates a <see cref="UdsSession"/> per connection.
/// </summary>
public class UdsServer : ServerTransport
{
    /// <summary>
    /// Creates a new UDS server from the file path.
    /// </summary>
    /// <param name="path">Path to the UDS socket file</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public UdsServer(string path) 
        : this(new UnixDomainSocketEndPoint(path)) { }

    /// <summary>
    /// Creates a new UDS server from a Unix domain socket endpoint.
    /// </summary>
    /// <param name="endpoint">UnixDomainSocketEndPoint</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public UdsServer(UnixDomainSocketEndPoint endpoint) :
        base(endpoint, string.Empty, 0) { }

    /// <summary>
    /// Create a new AF_UNIX socket instance for use in the transport layer.
    /// </summary>
    /// <returns>An AF_UNIX socket instance</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected override Socket CreateSocket() =>
        new(Endpoint.AddressFamily, SocketType.Stream, ProtocolType.IP);

    /// <summary>
    /// UDS sockets get no extra socket options.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected override void ApplySocketOptions() { }

    /// <summary>
    /// Create a session instance for managing client communication.
    /// </summary>
    /// <returns>Session instance of type UdsSession</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected override UdsSession CreateSession() => new(this);
}
