using System.Net.Sockets;
using System.Runtime.CompilerServices;

using ElleVia.NetCoreServer.Transport.Core;

namespace ElleVia.NetCoreServer.Transport.UDS;

/// <summary>
/// Unix Domain Socket stream client.
/// </summary>
public class UdsClient : StreamClientTransport
{
    /// <summary>
    /// Creates a new UDS client from socket file path.
    /// </summary>
    /// <param name="path">Path to the UDS socket file</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public UdsClient(string path) 
        : this(new UnixDomainSocketEndPoint(path)) { }

    /// <summary>
    /// Creates a new UDS client from a Unix domain socket endpoint.
    /// </summary>
    /// <param name="endpoint">UnixDomainSocketEndPoint</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public UdsClient(UnixDomainSocketEndPoint endpoint) :
        base(endpoint, string.Empty, 0) { }


    /// <summary>
    /// Creates a new AF_UNIX socket instance for use in this transport client.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected override Socket CreateSocket() =>
        new(Endpoint.AddressFamily, SocketType.Stream, ProtocolType.IP);
    
    /// <summary>
    /// Called post-connection; UDS clients need no extra setup.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected override void ClientSetUp() { }

    /// <summary>
    /// UDS sockets get no extra socket options.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected override void ApplySocketOptions() { }
}
