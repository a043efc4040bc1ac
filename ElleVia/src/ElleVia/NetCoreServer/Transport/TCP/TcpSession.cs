using System.Runtime.CompilerServices;

using ElleVia.NetCoreServer.Transport.Core;

namespace ElleVia.NetCoreServer.Transport.TCP
{
    /// <summary>
    ///     Represents a TCP server session that handles stream-based communication with a single connected client.
    /// </summary>
    public class TcpSession : StreamSessionTransport
    {
        /// <summary>
        /// This adds nothing to StreamSessionTransport; derive from it to handle session events.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TcpSession(TcpServer server) : base(server)
        {
        }
    }
}
