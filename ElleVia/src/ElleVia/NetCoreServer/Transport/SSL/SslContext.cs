using System.Runtime.CompilerServices;
using System.Security.Authentication;

namespace ElleVia.NetCoreServer.Transport.SSL;

/// <summary>
/// TLS settings shared by SSL clients: the protocol versions they may negotiate.
/// </summary>
public class SslContext
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public SslContext(SslProtocols protocols)
    {
        Protocols = protocols;
    }

    public SslProtocols Protocols { get; }
}
