using System;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using ElleVia.NetCoreServer.Transport.Core;
using Buffer = ElleVia.Memory.Buffer;

namespace ElleVia.NetCoreServer.Transport.SSL;

/// <summary>
/// TLS client over a TCP socket. Once the socket connects, an SslStream authenticates the server
/// for Host with the system's normal certificate validation; every read and write then goes
/// through that stream.
/// </summary>
public class SslClient : ClientTransport
{
    /// <summary>
    /// The stream of the current connection; loops of an earlier connection see it replaced and
    /// stop.
    /// </summary>
    private SslStream? _sslStream;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public SslClient(SslContext context, DnsEndPoint endpoint) : base(endpoint) => Context = context;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public SslClient(SslContext context, IPAddress address, int port) : base(address, port) => Context = context;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public SslClient(SslContext context, string hostOrAddress, int port) : base(hostOrAddress, port) => Context = context;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public SslClient(SslContext context, IPEndPoint endpoint) : base(endpoint) => Context = context;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public SslClient(SslContext context, EndPoint endpoint, string hostOrAddress, int port) : base(endpoint, hostOrAddress, port) => Context = context;

    public SslContext Context { get; }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal override void CreateEventArgs()
    {
        // Only the connect goes through socket event args; reads and writes use the SslStream.
        connectEventArgs = new SocketAsyncEventArgs();
        connectEventArgs.RemoteEndPoint = Endpoint;
        connectEventArgs.Completed += OnAsyncCompleted;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal override void UnhookEvents() => connectEventArgs!.Completed -= OnAsyncCompleted;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal override void DisposeEventArgs() => connectEventArgs?.Dispose();

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal override void CancelPendingConnect()
    {
        if (IsConnecting)
            Socket.CancelConnectAsync(connectEventArgs!);
    }

    /// <summary>
    /// The handshake runs on the connected socket before any data moves. A server whose
    /// certificate fails validation is disconnected, and Connect returns false.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal override bool ContinueConnect()
    {
        OnHandshaking();
        try
        {
            _sslStream = new SslStream(new NetworkStream(Socket, false), false);
            _sslStream.AuthenticateAsClient(new SslClientAuthenticationOptions
            {
                TargetHost = Host,
                EnabledSslProtocols = Context.Protocols
            });
        }
        catch (Exception e) when (e is System.Security.Authentication.AuthenticationException or IOException)
        {
            Disconnect();
            return false;
        }
        OnHandshaked();

        TryReceive();
        return !IsSocketDisposed;
    }

    /// <summary>
    /// The stream goes once the socket under it is closed.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal override void ResetTransport()
    {
        _sslStream?.Dispose();
        _sslStream = null;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal override long SendRaw(ReadOnlySpan<byte> bytes, out SocketError error)
    {
        try
        {
            _sslStream!.Write(bytes);
            error = SocketError.Success;
            return bytes.Length;
        }
        catch
        {
            error = SocketError.OperationAborted;
            return 0;
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal override long ReceiveRaw(byte[] buffer, long offset, long size, out SocketError error)
    {
        try
        {
            error = SocketError.Success;
            return _sslStream!.Read(buffer, (int)offset, (int)size);
        }
        catch
        {
            error = SocketError.OperationAborted;
            return 0;
        }
    }

    /// <summary>
    /// Starts the read loop of this connection; receiving stays set while it runs.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal override void BeginReceive()
    {
        receiving = true;
        _ = ReceiveLoop(_sslStream!);
    }

    private async Task ReceiveLoop(SslStream stream)
    {
        while (true)
        {
            long size;
            try
            {
                size = await stream.ReadAsync(receiveBuffer!.Data, 0, (int)receiveBuffer.Capacity).ConfigureAwait(false);
            }
            catch
            {
                size = 0;
            }

            // A disconnect in progress or done owns the teardown.
            if (stream != _sslStream || disconnecting || !IsConnected)
                return;

            // Zero bytes: the server closed the connection, or the read failed.
            if (size == 0)
            {
                DisconnectAsync();
                return;
            }

            if (!ProcessReceived(size))
                return;
        }
    }

    /// <summary>
    /// Swaps the queued bytes in as the in-flight buffer and writes them, as the stream
    /// transport does; the write's completion sends whatever was queued meanwhile.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal override void BeginSend()
    {
        Buffer buffer;
        lock (syncLock)
        {
            if (!inFlightBuffer!.IsEmpty)
                return;

            inFlightBuffer = Interlocked.Exchange(ref sendBuffer!, inFlightBuffer);
            sentOffset = 0;
            SessionInfo.Metric.BytesPending = 0;
            SessionInfo.Metric.BytesSending += inFlightBuffer.Size;

            if (inFlightBuffer.IsEmpty)
                sending = false;
            buffer = inFlightBuffer;
        }

        if (buffer.IsEmpty)
        {
            OnEmpty();
            return;
        }

        _ = WriteInFlight(_sslStream!, buffer);
    }

    private async Task WriteInFlight(SslStream stream, Buffer buffer)
    {
        var size = buffer.Size;
        try
        {
            await stream.WriteAsync(buffer.AsReadOnlyMemory()).ConfigureAwait(false);
        }
        catch
        {
            if (stream == _sslStream)
                Disconnect();
            return;
        }

        if (stream != _sslStream || !IsConnected)
            return;

        CompleteSend(size);
        TrySend();
    }
}
