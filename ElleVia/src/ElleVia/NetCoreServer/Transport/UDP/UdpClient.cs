/*
 * Runs a connectionless UDP client over a single datagram socket. Setup applies the address
 * options, TryConnect binds the socket, and ContinueConnect starts the first receive. Outgoing
 * data builds up in sendBuffer; BeginSend swaps it into inFlightBuffer under syncLock and issues
 * one SendToAsync. Receives reuse receiveBuffer from offset 0. Asynchronous completions reach
 * OnAsyncCompleted, which routes them to ProcessSend or ProcessReceive and re-arms the loop with
 * TrySend or TryReceive. Synchronous completions are handled by the while loops inside BeginSend
 * and BeginReceive instead.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;

using ElleVia.Memory;
using ElleVia.NetCoreServer.Transport.Core;

namespace ElleVia.NetCoreServer.Transport.UDP
{
    /// <summary>
    ///     Represents a UDP protocol client transport implementation that provides message-based communication
    ///     with a datagram server. This class extends <see cref="ClientTransport" /> to handle UDP-specific
    ///     socket operations, datagram transmission, and message reception over IPv4 or IPv6 connections.
    /// </summary>
    public class UdpClient : ClientTransport
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public UdpClient(IPAddress address, int port) : base(address, port)
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public UdpClient(string hostOrAddress, int port) : base(hostOrAddress, port)
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public UdpClient(DnsEndPoint endpoint) : base(endpoint)
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public UdpClient(IPEndPoint endpoint) : base(endpoint)
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public UdpClient(EndPoint endpoint, string hostOrAddress, int port) : base(endpoint, hostOrAddress, port)
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override Socket CreateSocket()
        {
            // The Endpoint's address family decides whether this socket is IPv4 or IPv6, and Dgram
            // with Udp means there is no connection handshake.
            return new Socket(Endpoint.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal override void CreateEventArgs()
        {
            // Both event args share one Completed handler, which tells them apart by
            // LastOperation.
            receiveArgs = new SocketAsyncEventArgs();
            receiveArgs.Completed += OnAsyncCompleted;

            sendArgs = new SocketAsyncEventArgs();
            sendArgs.Completed += OnAsyncCompleted;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal override void UnhookEvents()
        {
            // Removes the handlers added in CreateEventArgs; the TryConnect failure path runs this
            // before the socket is closed.
            receiveArgs.Completed -= OnAsyncCompleted;
            sendArgs.Completed -= OnAsyncCompleted;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal override void DisposeEventArgs()
        {
            // The null-conditional calls let this run even when the args were never created.
            receiveArgs?.Dispose();
            sendArgs?.Dispose();
        }
 
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override void ClientSetUp()
        {
            Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, SessionInfo.Options.OptionReuseAddress);
            Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ExclusiveAddressUse, SessionInfo.Options.OptionExclusiveAddressUse);

            // DualMode can only be set on an IPv6 socket, so IPv4 sockets skip it.
            if (Socket.AddressFamily == AddressFamily.InterNetworkV6)
            {
                Socket.DualMode = SessionInfo.Options.OptionDualMode;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override bool TryConnect()
        {
            try
            {
                // With multicast the socket binds to Endpoint itself so it listens on that address
                // and port; otherwise it binds to the any-address with port 0, e.g. [::]:0 for an
                // IPv6 endpoint, and the OS picks a local port.
                if (SessionInfo.Options.OptionMulticast)
                {
                    Socket.Bind(Endpoint);
                }
                else
                {
                    IPEndPoint endpoint = new IPEndPoint(Endpoint.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, 0);
                    Socket.Bind(endpoint);
                }

                return true;
            }
            catch (SocketException ex)
            {
                // A failed bind runs the whole teardown here: report the error, unhook,
                // OnDisconnecting, close and dispose the socket, dispose the args, then
                // OnDisconnected, and return false.
                HandleError(ex.SocketErrorCode);
                UnhookEvents();
                OnDisconnecting();
                Socket?.Close();
                Socket?.Dispose();
                DisposeEventArgs();
                OnDisconnected();
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal override long SendRaw(ReadOnlySpan<byte> buffer, out SocketError socketError)
        {
            socketError = SocketError.Success;

            try
            {
                // Sends one datagram synchronously to Endpoint; the metrics and OnSent update only
                // when a positive byte count comes back.
                int sent = Socket.SendTo(buffer, SocketFlags.None, Endpoint);
                if (sent > 0)
                {
                    // Update the datagrams sent metric
                    SessionInfo.Metric.DatagramsSent++;
                    SessionInfo.Metric.BytesSent += sent;

                    // Call the datagram sent handler
                    OnSent(Endpoint, sent);
                }

                return sent;
            }
            catch (ObjectDisposedException)
            {
                // A disposed socket yields 0 with socketError left as Success, while a
                // SocketException yields 0 with its error code.
                return 0;
            }
            catch (SocketException ex)
            {
                socketError = ex.SocketErrorCode;
                return 0;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal override void BeginSend()
        {
            // The loop runs again only when SendToAsync completes synchronously and ProcessSend
            // returns true, so queued data goes out without waiting for a callback. Each break
            // leaves the whole loop.
            bool empty = false;
            bool repeat = true;
            while (repeat)
            {
                repeat = false;
                lock (syncLock)
                {
                    // Is the previous send still in progress?
                    if (!inFlightBuffer.IsEmpty)
                        break;

                    // Swap the send buffer
                    inFlightBuffer = Interlocked.Exchange(ref sendBuffer, inFlightBuffer);
                    // The swap moves the filled sendBuffer into flight and hands the empty
                    // in-flight buffer back for new writes, so everything queued between swaps
                    // goes out as one datagram.
                    sentOffset = 0;

                    // Reset the send pending
                    SessionInfo.Metric.BytesPending = 0;
                    // Pending bytes drop to zero because they have all just moved into the sending
                    // count.
                    SessionInfo.Metric.BytesSending += inFlightBuffer.Size;

                    // Is the new send buffer empty?
                    if (inFlightBuffer.IsEmpty)
                    {
                        // Nothing was queued, so sending is cleared, OnEmpty fires and the loop
                        // ends.
                        empty = true;
                        sending = false;
                    }

                    if (empty)
                    {
                        OnEmpty();
                        break;
                    }

                    try
                    {
                        sending = true;
                        sendArgs.RemoteEndPoint = Endpoint;
                        // sentOffset is 0 after the swap, so the window covers the whole in-flight
                        // content.
                        sendArgs.SetBuffer(inFlightBuffer.Data, (int)sentOffset, (int)(inFlightBuffer.Size - sentOffset));
                        // A false return means the send already finished and Completed will not
                        // fire, so the result is processed here.
                        if (!Socket.SendToAsync(sendArgs)) // true if the I/O is pending
                        {
                            repeat = ProcessSend(sendArgs);
                        }
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal override void BeginReceive()
        {
            // Each pass posts a receive into the full capacity of receiveBuffer at offset 0, so
            // every datagram overwrites the one before it.
            bool repeat = true;
            while (repeat)
            {
                repeat = false;
                try
                {
                    receiving = true;
                    // ReceiveFromAsync needs RemoteEndPoint set, and on completion it holds the
                    // sender's address.
                    receiveArgs.RemoteEndPoint = Endpoint;
                    receiveArgs.SetBuffer(receiveBuffer.Data, 0, (int)receiveBuffer.Capacity);
                    if (!Socket.ReceiveFromAsync(receiveArgs)) // true if the I/O is pending
                    {
                        repeat = ProcessReceive(receiveArgs);
                    }
                }
                catch (ObjectDisposedException) { }
                catch (NullReferenceException) { }
            }
        } 
 
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal override bool ContinueConnect()
        {
            // UDP has no handshake, so connecting ends by starting the first receive; success
            // means the socket was still undisposed after that receive was posted.
            if (IsSocketDisposed)
            {
                return false;
            }

            TryReceive();
            return !IsSocketDisposed;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal override void OnAsyncCompleted(object sender, SocketAsyncEventArgs e)
        {
            // Completions that arrive after the socket was disposed are dropped.
            if (IsSocketDisposed)
                return;

            // Determine which type of operation just completed and call the associated handler
            switch (e.LastOperation)
            {
                case SocketAsyncOperation.Connect:
                    ProcessConnect(e);
                    return;

                case SocketAsyncOperation.ReceiveFrom:
                    // Only a true result re-arms the receive; false leaves the client without a
                    // pending receive.
                    if (ProcessReceive(e))
                    {
                        TryReceive();
                        return;
                    }
                    break;

                case SocketAsyncOperation.SendTo:
                    if (ProcessSend(e))
                    {
                        TrySend();
                        return;
                    }
                    break;

                default:
                    throw new ArgumentException("The last operation completed on the socket was not a receive or send or connect");
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal override bool ProcessReceive(SocketAsyncEventArgs e)
        {
            receiving = false;

            // Returning false here stops both the BeginReceive loop and the re-arm in
            // OnAsyncCompleted.
            if (!IsConnected)
                return false;

            // Disconnect on error
            if (e.SocketError != SocketError.Success)
            {
                HandleError(e.SocketError);
                Disconnect();
                return false;
            }

            // Received some data from the server
            long size = e.BytesTransferred;

            // Update statistic
            SessionInfo.Metric.DatagramsReceived++;
            SessionInfo.Metric.BytesReceived += size;

            // Call the datagram received handler
            OnReceived(e.RemoteEndPoint, receiveBuffer.Data, 0, size);

            // If the buffer is to small, then resize the receive buffer
            if (size == receiveBuffer.Capacity)
            {
                // A datagram that fills the buffer may have been cut short, so capacity doubles
                // for the next receive. For example, 8192 bytes filled reserves 16384, but with a
                // limit of 10000 the client reports NoBufferSpaceAvailable and disconnects. A
                // limit of 0 disables this check.
                if ((SessionInfo.Options.OptionReceiveBufferLimit > 0) && (2 * size > SessionInfo.Options.OptionReceiveBufferLimit))
                {
                    HandleError(SocketError.NoBufferSpaceAvailable);
                    Disconnect();
                    return false;
                }
 
                receiveBuffer.Reserve(2 * size);
            }

            return true;
        }

        internal override bool ProcessSend(SocketAsyncEventArgs e)
        {
            // sending is cleared first so that a later BeginSend can start a new swap even when
            // this result is an error.
            sending = false;

            if (!IsConnected)
                return false;

            // Disconnect on error
            if (e.SocketError != SocketError.Success)
            {
                HandleError(e.SocketError);
                Disconnect();
                return false;
            }

            // On success the transferred byte count goes to CompleteSend, and the true result lets
            // the caller start the next send.
            CompleteSend(e.BytesTransferred);

            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected virtual void OnReceived(EndPoint endpoint, byte[] buffer, long offset, long size)
        {
            if (endpoint == null)
                return;

            IPEndPoint ep = Endpoint as IPEndPoint;
            if (ep != null)
            {
                IPEndPoint source = endpoint as IPEndPoint;
                if ((source != null) && ep.Address.Equals(source.Address) && (ep.Port == source.Port))
                    OnReceived(buffer, offset, size);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected virtual void OnSent(EndPoint endpoint, long sent)
        {
            // The endpoint argument is ignored, and the byte count goes to the base OnSent with 0
            // as the second argument.
            OnSent(sent, 0);
        }
    }
}
