using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

using ElleVia.NetCoreServer.Transport.Core;
using ElleVia.Pool;
using Buffer = ElleVia.Memory.Buffer;

namespace ElleVia.NetCoreServer.Transport.UDP
{
    /// <summary>
    ///     Represents a UDP server transport implementation: one datagram socket bound to the endpoint,
    ///     and one <see cref="UdpSession" /> per remote endpoint, begun by its first datagram and begun
    ///     again by the next one after it disconnects.
    /// </summary>
    public class UdpServer : ServerTransport
    {
        private SocketAsyncEventArgs receiveArgs;
        private Buffer receiveBuffer;

        /// <summary>
        /// Sessions by remote endpoint. Disconnected sessions stay here for reuse.
        /// </summary>
        private readonly ConcurrentDictionary<EndPoint, UdpSession> endpoints = new();

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public UdpServer(IPAddress address, int port) : base(address, port)
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public UdpServer(string address, int port) : base(address, port)
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public UdpServer(IPEndPoint endpoint) : base(endpoint)
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public UdpServer(DnsEndPoint endpoint) : base(endpoint)
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override Socket CreateSocket()
        {
            return new Socket(Endpoint.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override UdpSession CreateSession()
        {
            return new UdpSession(this);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override void ApplySocketOptions()
        {
            listenSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, ServerInfo.Options.OptionReuseAddress);
            listenSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ExclusiveAddressUse, ServerInfo.Options.OptionExclusiveAddressUse);

            // DualMode may only be set on an IPv6 socket.
            if (listenSocket.AddressFamily == AddressFamily.InterNetworkV6)
                listenSocket.DualMode = ServerInfo.Options.OptionDualMode;
        }

        /// <summary>
        /// Binds the datagram socket and starts receiving. There is no listen or accept: a session
        /// starts with its endpoint's first datagram.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool Start()
        {
            if (IsStarted)
                return false;

            receiveArgs = new SocketAsyncEventArgs();
            receiveArgs.Completed += OnAsyncCompleted;
            receiveBuffer = ObjectPool.Rent<Buffer>();
            receiveBuffer.Reserve(ServerInfo.Options.OptionReceiveBufferSize);

            listenSocket = CreateSocket();
            IsSocketDisposed = false;
            ApplySocketOptions();
            listenSocket.Bind(Endpoint);
            // With port 0 the OS picks the port; Endpoint becomes the bound one.
            Endpoint = listenSocket.LocalEndPoint!;

            OnStarting();

            ServerInfo.Metric.BytesPending = 0;
            ServerInfo.Metric.BytesSent = 0;
            ServerInfo.Metric.BytesReceived = 0;
            ServerInfo.Metric.DatagramsSent = 0;
            ServerInfo.Metric.DatagramsReceived = 0;

            IsStarted = true;
            OnStarted();

            BeginReceive();
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool Stop()
        {
            if (!IsStarted)
                return false;

            receiveArgs.Completed -= OnAsyncCompleted;
            OnStopping();

            try
            {
                listenSocket.Close();
                listenSocket.Dispose();
                receiveArgs.Dispose();
                IsSocketDisposed = true;
            }
            catch (ObjectDisposedException)
            {
            }

            DisconnectAll();
            endpoints.Clear();
            receiveBuffer.Dispose();
            receiveBuffer = null;

            IsStarted = false;
            OnStopped();
            return true;
        }

        /// <summary>
        /// Posts the next receive; a receive that completes at once is processed here and the loop
        /// posts again.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void BeginReceive()
        {
            bool repeat = true;
            while (repeat && IsStarted)
            {
                repeat = false;
                try
                {
                    // Any address of the socket's family; on completion it holds the sender.
                    receiveArgs.RemoteEndPoint = new IPEndPoint(listenSocket.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, 0);
                    receiveArgs.SetBuffer(receiveBuffer.Data, 0, (int)receiveBuffer.Capacity);
                    if (!listenSocket.ReceiveFromAsync(receiveArgs))
                        repeat = ProcessReceive(receiveArgs);
                }
                catch (ObjectDisposedException) { }
                catch (NullReferenceException) { }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override void OnAsyncCompleted(object? sender, SocketAsyncEventArgs e)
        {
            if (IsSocketDisposed)
                return;

            if (ProcessReceive(e))
                BeginReceive();
        }

        /// <summary>
        /// Hands the datagram to its endpoint's session. A receive error is reported and receiving
        /// goes on: one unreachable peer does not stop the server.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool ProcessReceive(SocketAsyncEventArgs e)
        {
            if (!IsStarted)
                return false;

            if (e.SocketError != SocketError.Success)
            {
                HandleSocketError(e.SocketError);
                return true;
            }

            long size = e.BytesTransferred;
            ServerInfo.Metric.DatagramsReceived++;
            ServerInfo.Metric.BytesReceived += size;

            var session = endpoints.GetOrAdd(e.RemoteEndPoint!, _ => CreateSession());
            if (!session.IsConnected)
            {
                // BeginSession starts from fresh session info, so the Id is given after it.
                session.BeginSession(e.RemoteEndPoint!);
                RegisterSession(session);
            }

            session.SessionInfo.Metric.DatagramsReceived++;
            session.SessionInfo.Metric.BytesReceived += size;
            session.OnReceived(receiveBuffer.Data, 0, size);

            // A datagram that filled the buffer may have been cut, so the buffer grows for the next.
            if (size == receiveBuffer.Capacity)
            {
                if (ServerInfo.Options.OptionReceiveBufferLimit > 0 && 2 * size > ServerInfo.Options.OptionReceiveBufferLimit)
                {
                    HandleSocketError(SocketError.NoBufferSpaceAvailable);
                    return true;
                }

                receiveBuffer.Reserve(2 * size);
            }

            return true;
        }

        /// <summary>
        /// Sends one datagram to endpoint synchronously (chars as UTF-8); returns the bytes sent.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public virtual long Send<T>(EndPoint endpoint, ReadOnlySpan<T> data) where T : unmanaged
        {
            if (!IsStarted || data.IsEmpty)
                return 0;

            if (typeof(T) == typeof(char))
            {
                using var text = ObjectPool.Rent<Buffer>();
                text.Append(data);
                return SendTo(endpoint, text.AsSpan());
            }

            return SendTo(endpoint, MemoryMarshal.AsBytes(data));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private long SendTo(EndPoint endpoint, ReadOnlySpan<byte> datagram)
        {
            try
            {
                long sent = listenSocket.SendTo(datagram, SocketFlags.None, endpoint);
                CompleteSend(endpoint, sent);
                return sent;
            }
            catch (ObjectDisposedException)
            {
                return 0;
            }
            catch (SocketException ex)
            {
                HandleSocketError(ex.SocketErrorCode);
                return 0;
            }
        }

        /// <summary>
        /// Queues one datagram to endpoint; the data is copied, so the caller's span may change
        /// once this returns. True means queued, not sent.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public virtual bool SendAsync<T>(EndPoint endpoint, ReadOnlySpan<T> data) where T : unmanaged
        {
            if (!IsStarted)
                return false;
            if (data.IsEmpty)
                return true;

            var datagram = ObjectPool.Rent<Buffer>();
            datagram.Append(data);
            _ = SendToAsync(endpoint, datagram);
            return true;
        }

        private async Task SendToAsync(EndPoint endpoint, Buffer datagram)
        {
            try
            {
                long sent = await listenSocket.SendToAsync(datagram.AsReadOnlyMemory(), SocketFlags.None, endpoint).ConfigureAwait(false);
                CompleteSend(endpoint, sent);
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException ex)
            {
                HandleSocketError(ex.SocketErrorCode);
            }
            finally
            {
                datagram.Dispose();
            }
        }

        /// <summary>
        /// Counts a sent datagram for the server and for the endpoint's session, if it has one.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void CompleteSend(EndPoint endpoint, long sent)
        {
            if (sent <= 0)
                return;

            Interlocked.Increment(ref ServerInfo.Metric.DatagramsSent);
            Interlocked.Add(ref ServerInfo.Metric.BytesSent, sent);

            if (endpoints.TryGetValue(endpoint, out var session) && session.IsConnected)
            {
                session.SessionInfo.Metric.DatagramsSent++;
                session.SessionInfo.Metric.BytesSent += sent;
                session.OnSent(sent, 0);
            }
        }
    }
}
