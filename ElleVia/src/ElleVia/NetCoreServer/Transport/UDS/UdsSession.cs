using System.Runtime.CompilerServices;

using ElleVia.NetCoreServer.Transport.Core;

namespace ElleVia.NetCoreServer.Transport.UDS;

/// <summary>
/// Session handler for Unix Domain Socket server connections.
/// </summary>
public class UdsSession : StreamSessionTransport
{
    /// <summary>
    /// Initialize the UdsSession with the associated server.
    /// </summary>
    /// <param name="server">The UdsServer instance that owns this session.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public UdsSession(UdsServer server) : base(server) { }

    /// <summary>
    /// UDS sockets get no extra socket options.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected override void ApplySocketOptions() { }
}
