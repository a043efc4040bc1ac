using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

using ElleVia.NetCoreServer.Transport.Core;

namespace ElleVia.NetCoreServer.Transport.UDP
{
    /// <summary>
    ///     Represents a UDP server session that communicates with a single remote endpoint through its parent
    ///     UDP server. This class extends SessionTransport and sends datagrams through the server's socket.
    /// </summary>
    public class UdpSession : SessionTransport
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public UdpSession(UdpServer server) : base(server)
        {
        }

        // Number of datagrams sent through the session
        public long DatagramsSent { get; private set; }

        // Endpoint
        public EndPoint Endpoint { get; private set; }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void BeginSession(EndPoint endpoint)
        {
            // The endpoint is set before any handler runs, so handlers and Send can already reach
            // the remote peer. The flag reset and the buffer release clear state left by an
            // earlier Disconnect.
            Endpoint = endpoint;
            IsSocketDisposed = false;
            ReleaseBuffers();
            OnConnecting();

            // Call the server connecting handler
            Server.NotifyConnecting(this);

            // Setup the connected state
            IsConnected = true;

            // Call the session connected handler
            OnConnected();

            // Call the server connected handler
            Server.NotifyConnected(this);
        }

        // Disconnect the session
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool Disconnect()
        {
            // This guard makes repeated calls, or calls made from inside a disconnecting handler,
            // return false without raising events twice.
            if (!IsConnected || disconnecting)
            {
                return false;
            }

            disconnecting = true;

            // Call the session disconnecting handler
            OnDisconnecting();

            // Call the server disconnecting handler
            Server.NotifyDisconnecting(this);

            // The session has no socket of its own. These flags only mark it closed before the
            // disconnected handlers run.
            IsSocketDisposed = true;
            IsConnected = false;

            // Call the session disconnected handler
            OnDisconnected();

            // Call the server disconnected handler
            Server.NotifyDisconnected(this);

            // Release the session buffers
            try
            {
                // Failures here are ignored, so disconnecting is always cleared and the session
                // can begin again.
                ReleaseBuffers();
            }
            catch { }

            disconnecting = false;

            return true;
        }

        // Send data to the connected session
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override long Send<T>(ReadOnlySpan<T> data)
        {
            // The datagram goes out through the server's shared socket. Endpoint is null until
            // BeginSession runs.
            return ((UdpServer)Server).Send(Endpoint, data);
        }

        // Send data asynchronously to the connected session
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool SendAsync<T>(ReadOnlySpan<T> data)
        {
            return ((UdpServer)Server).SendAsync(Endpoint, data);
        }
    }
}
