using System;
using System.Runtime;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;
using ElleVia.Memory;
using ElleVia.View;
using ElleVia.NetCoreServer.Transport;
using ElleVia.Pool;
using Buffer = ElleVia.Memory.Buffer;

namespace ElleVia.NetCoreServer.Transport.Core;

/// <summary>
/// 置入：Transport 请求会话
/// Emplaced: Transport Request Session
/// </summary>
public partial class SessionTransport : IDisposable
{
    /// <summary>
    /// Backing buffer for SessionInfo. Cache rents it lazily, and Dispose returns it to the pool.
    /// </summary>
    private Buffer? _Cache;
    private bool _IsConnected;
    /// <summary>
    /// True while a send pass owns inFlightBuffer. SendAsync sets it under syncLock so only one
    /// caller starts BeginSend; later callers only queue.
    /// </summary>
    internal bool sending;
    /// <summary>
    /// Guards Disconnect against being entered again from the handlers it calls. It is cleared only
    /// at the very end of Disconnect.
    /// </summary>
    internal bool disconnecting;

    internal Buffer? receiveBuffer;
    internal Buffer? sendBuffer;
    internal SocketAsyncEventArgs? sendArgs;
    /// <summary>
    /// Sends are double buffered. SendAsync appends to sendBuffer while the socket drains
    /// inFlightBuffer, and BeginSend swaps the two once inFlightBuffer is empty.
    /// </summary>
    internal Buffer? inFlightBuffer;
    /// <summary>
    /// Bytes of inFlightBuffer already sent. Example: with a 100-byte buffer and 60 bytes sent, the
    /// next send starts at offset 60 with 40 bytes.
    /// </summary>
    internal long sentOffset;
    internal SocketAsyncEventArgs? receiveArgs;
    /// <summary>
    /// True from BeginReceive until its completion is processed, so TryReceive never posts a second
    /// receive on the same args.
    /// </summary>
    internal bool receiving;
    /// <summary>
    /// Guards appends to sendBuffer, the buffer swap and buffer release, which run on caller
    /// threads and completion threads.
    /// </summary>
    internal readonly object syncLock = new();

    /// <summary>
    /// 置入：构造请求会话
    /// Emplaced: Construct request Session
    /// </summary>
    /// <param name="server"></param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal SessionTransport(ServerTransport server)
    {
        Server = server;
        // Touching SessionInfo here already rents the cache buffer. The sizes copied here are the
        // ones AttachSocket reserves.
        SessionInfo.Options.OptionReceiveBufferSize = server.ServerInfo.Options.OptionReceiveBufferSize;
        SessionInfo.Options.OptionSendBufferSize = server.ServerInfo.Options.OptionSendBufferSize;
    }

    /// <summary>
    /// 置入：获取请求会话 - Transport 服务
    /// Emplaced: Get request Session - Transport Services
    /// </summary>
    public ServerTransport Server { get; internal set; }

    /// <summary>
    /// 置入：获取请求会话 - 端口执行序列
    /// Emplaced: Get request Session - Port execution sequence
    /// </summary>

    public Socket Socket { get; internal set; }

    /// <summary>
    /// 置入：获取请求会话 - 会话地址
    /// Emplaced: Get request session - Session address
    /// </summary>
    public string Address { get; protected set; } = string.Empty;

    /// <summary>
    /// 置入：获取请求会话 - 挂起缓存请求记录
    /// Emplaced: Get request session - Hang cache request record
    /// </summary>
    public Buffer Cache
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            // Rents on first access, and again after Dispose has nulled the field, so
            // SessionInfo always reads through a buffer.
            _Cache ??= ObjectPool.Rent<Buffer>();
            // An empty buffer holds no SessionInfo yet. Laying one out here gives a
            // default-initialized value before any field is read.
            if (_Cache.Size <= 0)
            {
                _Cache.InitStruct<SessionInfo>().Initialize();
            }

            return _Cache;
        }
    }

    /// <summary>
    /// 置入：获取请求会话 - 当前缓存请求信息
    /// Emplaced: Get request session - Get cache request information
    /// </summary>
    public ref SessionInfo SessionInfo=> ref Cache.AsStruct<SessionInfo>();

    /// <summary>
    /// 置入：获取请求会话 - 是否连接 -ture-在线 false-离线
    /// Emplaced: Get request session - Whether to connect -ture-online false-offline
    /// </summary>
    public bool IsConnected
    {
        get => _IsConnected;
        internal set => _IsConnected = value;
    }

    /// <summary>
    /// 置入：在会话创建之后调用 - 通知会话已建立外部连接
    /// Emplaced: Call after session creation - Notify the session that the external connection has been established
    /// </summary>
    /// <param name="socket">External Socket / 外部Socket</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal virtual void AttachSocket(Socket socket)
    {
        // Socket must be set before ApplySocketOptions, which calls SetSocketOption on it.
        Socket = socket;

        // Update the client address 
        if (!Server.IsLoopback)
        {
            // On a loopback server Address is left unchanged, which is empty for a new session.
            if (socket.RemoteEndPoint is IPEndPoint endpoint)
            {
                Address = endpoint.Address.ToString();
            }
            else
            {
                // Used when RemoteEndPoint is null or is not an IPEndPoint.
                Address = "0.0.0.0";
            }
        }
        // Cleared before any asynchronous operation starts, because OnAsyncCompleted ignores
        // completions while this is true.
        IsSocketDisposed = false;

        // Rebind input, output and send buffers
        receiveBuffer = ObjectPool.Rent<Buffer>();
        // Fresh pooled buffers are rented on every attach; ReleaseBuffers returns them on
        // disconnect.
        sendBuffer = ObjectPool.Rent<Buffer>();
        inFlightBuffer = ObjectPool.Rent<Buffer>();

        // Create socket event args 
        CreateEventArgs();

        // Apply the socket options 
        ApplySocketOptions();

        // Reserve memory for buffers 
        receiveBuffer.Reserve(SessionInfo.Options.OptionReceiveBufferSize);
        // Reserves must happen before ContinueConnect, since a receive started there reads up to
        // receiveBuffer.Capacity.
        sendBuffer.Reserve(SessionInfo.Options.OptionSendBufferSize);
        // Both send buffers get the same reserve because BeginSend swaps them.
        inFlightBuffer.Reserve(SessionInfo.Options.OptionSendBufferSize);

        // Call connecting handler 
        OnConnecting();

        // Call session connecting handler on the server
        Server.NotifyConnecting(this);

        // Update the connected state 
        IsConnected = true;

        // Perform the initial connection handlers 
        if (!ContinueConnect())
        {
            // When ContinueConnect reports failure, OnConnected, NotifyConnected and
            // PrepareSession are skipped, while IsConnected is already true.
            return;
        }

        // Call connected handler on the current session 
        OnConnected();

        // Call session connected handler on the server 
        Server.NotifyConnected(this);

        // Prepare the session 
        PrepareSession();

    }

    /// <summary>
    /// 置入：断开会话与外部的连接
    /// Emplaced: Disconnect the session from the outside
    /// </summary>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public virtual bool Disconnect()
    {
        // Disconnect if the session is connected 
        if (!IsConnected)
        {
            // A session that is not connected returns false here, so error paths that call
            // Disconnect again stop early.
            return false;
        }

        // Cancel a pending connect operation 
        CancelPendingConnect();

        // Check for a possible double disconnect problem 
        if (disconnecting)
        {
            // A second Disconnect while one is running reports Disconnecting and returns without
            // tearing down twice.
            HandleError(SocketError.Disconnecting);
            return false;
        }

        // Update and synchronize the disconnection state
        disconnecting = true;

        // Unhook the socket event handlers 
        UnhookEvents();

        // Call disconnecting handler 
        OnDisconnecting();

        // Call session disconnecting handler on the server
        Server.NotifyDisconnecting(this);

        // ObjectDisposedException from an already disposed socket is swallowed, so the state reset
        // and notifications below still run.
        try
        {
            // Prepare the socket shutdown 
            BeforeShutdown();

            // Close the socket 
            try
            {
                // Shutdown can throw when the peer has already gone. It is ignored so Close still
                // runs.
                Socket?.Shutdown(SocketShutdown.Both);
            }
            catch (SocketException) { }

            Socket?.Close();
            Socket?.Dispose();
            DisposeEventArgs();

            // Set only when teardown completed. From then on, OnAsyncCompleted drops late
            // completions.
            IsSocketDisposed = true;
        }
        catch (ObjectDisposedException) { }

        ResetTransport();

        // Update the connected and receiving state 
        IsConnected = false;
        // Clearing these lets TryReceive and SendAsync start new passes if a socket is attached
        // again.
        receiving = false;

        // Update sending state 
        sending = false;

        // Call disconnected handler on the current session 
        OnDisconnected();

        // Call disconnected handler on the server 
        Server.NotifyDisconnected(this);

        // In the delete session ID of the service 
        Server.UnregisterSession(SessionInfo.Id);

        // Release memory for buffers 
        ReleaseBuffers();

        // Reset disconnecting flag 
        disconnecting = false;

        return true;
    }

    /// <summary>
    /// 置入：发送数据交由流量通过分段或一次性处理后交由端口执行
    /// Emplaced: Send data to the flow through segmentation or one-time processing and then execute it on the port
    /// </summary>
    /// <param name="data"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public virtual long Send<T>(ReadOnlySpan<T> data) where T : unmanaged
    {
        // Fast checks first
        if (!IsConnected) return 0;
        // Empty input returns 0 without touching the socket.
        if (data.IsEmpty) return 0;

        // Specialized fast paths for common primitive types
        if (typeof(T) == typeof(byte))
        {
            // The cast reinterprets the span in place, with no copy.
            ReadOnlySpan<byte> byteData = MemoryMarshal.Cast<T, byte>(data);
            return Send(byteData);
        }

        if (typeof(T) == typeof(char))
        {
            // Chars go to the char overload, which appends them to a pooled Buffer before sending,
            // rather than sending their in-memory bytes.
            ReadOnlySpan<char> charData = MemoryMarshal.Cast<T, char>(data);
            return Send(charData);
        }
        
        // Any other unmanaged type is sent as its raw in-memory bytes, for example 4 bytes per int
        // in machine byte order.
        ReadOnlySpan<byte> bytes = MemoryMarshal.AsBytes(data);
        return Send(bytes);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private long Send(ReadOnlySpan<byte> bytes)
    {
        // The count SendRaw reports is returned as is; no remainder is retried here.
        long sent = SendRaw(bytes, out SocketError error);

        // Only a positive count updates the totals and raises OnSent. The pending value passed is
        // queued bytes plus in-flight asynchronous bytes.
        if (sent > 0)
        {
            Server.ServerInfo.Metric.BytesSent += sent;
            // A UDP client's SendRaw has already counted the datagram's bytes for the session and
            // raised OnSent, through OnSent(EndPoint, long).
            if (this is not UDP.UdpClient)
            {
                SessionInfo.Metric.BytesSent += sent;
                OnSent(sent, SessionInfo.Metric.BytesPending + SessionInfo.Metric.BytesSending);
            }
        }

        // An error disconnects even after some bytes went out, and that partial count is still
        // returned.
        if (error != SocketError.Success)
        {
            HandleError(error);
            Disconnect();
        }

        return sent;
    }

    /// <summary>
    /// 置入：发送字符数据
    /// Emplaced: Send character data
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private long Send(ReadOnlySpan<char> data)
    { 
        using Buffer byteBuffer = ObjectPool.Rent<Buffer>();
        // The pooled buffer is disposed when this method returns, which is after the synchronous
        // send has used its span.
        byteBuffer.Append(data);
        return Send(byteBuffer.AsSpan());
    }

    /// <summary>
    /// 置入：异步会话交由流量通过分段或一次性处理后交由端口执行
    /// Emplaced: Asynchronous sessions are assigned traffic through segmented or one-time processing and then executed on the port
    /// </summary>
    /// <param name="data"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public virtual bool SendAsync<T>(ReadOnlySpan<T> data) where T : unmanaged
    {
        // Fast checks first
        if (!IsConnected) return false;
        // Empty data counts as success on the asynchronous path, whereas Send returns 0.
        if (data.IsEmpty) return true;
        
        // Specialized fast paths for common primitive types
        if (typeof(T) == typeof(byte))
        {
            ReadOnlySpan<byte> byteData = MemoryMarshal.Cast<T, byte>(data);
            return SendAsync(byteData);
        }

        if (typeof(T) == typeof(char))
        {
            ReadOnlySpan<char> charData = MemoryMarshal.Cast<T, char>(data);
            return SendAsync(charData);
        }
        
        ReadOnlySpan<byte> bytes = MemoryMarshal.AsBytes(data);
        return SendAsync(bytes);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private bool SendAsync(ReadOnlySpan<byte> bytes)
    {
        // The limit check, the append and the sending flag form one step against BeginSend's swap.
        // The limit counts only queued bytes, and 0 or less disables it. Example: with a limit of
        // 1000 and 900 bytes queued, 200 more are rejected.
        lock (syncLock)
        {
            // Check the send buffer limit 
            if (sendBuffer!.Size + bytes.Length >
                SessionInfo.Options.OptionSendBufferLimit && SessionInfo.Options.OptionSendBufferLimit > 0)
            {
                // Rejected data is dropped without disconnecting, and the caller gets false.
                HandleError(SocketError.NoBufferSpaceAvailable);
                return false;
            }

            sendBuffer.Append(bytes);

            // Update statistic
            SessionInfo.Metric.BytesPending = sendBuffer.Size;

            // Avoid multiple send handlers 
            if (sending)
            {
                // A send pass is already running, and its loop picks up the appended bytes at its
                // next swap.
                return true; // <- Early return within lock!
            }
            // Set under the lock before TrySend, so a concurrent SendAsync only queues.
            sending = true;

            // Try to send the main buffer 
            TrySend();
        }
        // True means queued, not sent.
        return true;
    }

    /// <summary>
    /// 置入：异步发送字符
    /// Emplaced: Send character data asynchronously
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private bool SendAsync(ReadOnlySpan<char> data)
    { 
        using Buffer byteBuffer = ObjectPool.Rent<Buffer>();
        // SendAsync copies the bytes into sendBuffer, so the pooled buffer can be returned
        // afterwards.
        byteBuffer.Append(data);
        return SendAsync(byteBuffer.AsSpan());
    }

    /// <summary>
    /// 置入：交由获取Session接受数据写入Buffer
    /// Emplaced: Hand it over to the Buffer control that receives the data from the Session to be written
    /// </summary>
    /// <param name="buffer"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public virtual long Receive(byte[] buffer)
    {
        return Receive(buffer, 0, buffer.Length);
    }

    /// <summary>
    /// 置入：交由获取Session接受数据写入Buffer
    /// Emplaced: Hand it over to the Buffer control that receives the data from the Session to be written
    /// </summary>
    /// <param name="buffer"></param>
    /// <param name="offset"></param>
    /// <param name="size"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public virtual long Receive(byte[] buffer, long offset, long size)
    {
        if (!IsConnected)
        {
            return 0;
        }
        // Offset and size are cast to int, and Slice throws when the range falls outside the
        // array. An empty range returns 0 with no socket call.
        if (buffer.AsSpan().Slice((int)offset, (int)size).IsEmpty)
        {
            return 0;
        }

        long received = ReceiveRaw(buffer, offset, size, out SocketError error);

        if (received > 0)
        {
            // Update statistic
            SessionInfo.Metric.BytesReceived += received;
            Server.ServerInfo.Metric.BytesReceived += received;
            // Call the buffer received handler
            OnReceived(buffer, offset, received);
        }

        // An error disconnects after any received bytes were already handed to OnReceived.
        if (error != SocketError.Success)
        {
            HandleError(error);
            Disconnect();
        }

        return received;
    }

    /// <summary>
    /// 置入：获取缓存大小
    /// Emplaced: Get cache size
    /// </summary>
    /// <param name="size"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public virtual string Receive(long size)
    {
        // Allocates size bytes on each call, and only the received count is decoded. Invalid or
        // cut-off UTF-8 at the end decodes as replacement characters.
        byte[] buffer = new byte[size];
        var length = Receive(buffer);
        return Encoding.UTF8.GetString(buffer, 0, (int)length);
    }

    /// <summary>
    /// 置入：异步获取接收数据写入执行
    /// Emplaced: Asynchronously obtain receiving data and write execution
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected void TryReceive()
    {
        // Skip if the reading handler is already pending 
        if (receiving)
        {
            // Keeps at most one outstanding receive.
            return;
        }

        if (!IsConnected)
        {
            return;
        }

        // Try to receive asynchronously
        BeginReceive();
    }

    /// <summary>
    /// 置入：尝试将当前请求交由端口执行
    /// Emplaced: Try to hand over the current request to the port for execution
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected void TrySend()
    {
        // Completions arriving after disconnect do not start another send.
        if (!IsConnected)
        {
            return;
        }

        // Try to send asynchronously 
        BeginSend();
    }

    #region Handlers to receive notifications from the session
    /// <summary>
    /// 置入：请求开始连接
    /// Emplaced: The request starts connecting
    /// </summary>
    protected virtual void OnConnecting()
    { }

    /// <summary>
    /// 置入：请求连接成功
    /// Emplaced: Request connection succeeded
    /// </summary>
    protected virtual void OnConnected()
    { }

    /// <summary>
    /// 置入：请求握手
    /// Emplaced: Request handshake
    /// </summary>
    protected virtual void OnHandshaking()
    { }

    /// <summary>
    /// 置入：请求已联网
    /// Emplaced: Request online
    /// </summary>
    protected virtual void OnHandshaked()
    { }

    /// <summary>
    /// 置入：请求将断开连接
    /// Emplaced: The request will be disconnected
    /// </summary>
    protected virtual void OnDisconnecting()
    { }

    /// <summary>
    /// 置入：请求已断开连接
    /// Emplaced: The request has been disconnected
    /// </summary>
    protected virtual void OnDisconnected()
    { }

    /// <summary>
    /// 置入：请求已接收写入缓存
    /// Emplaced: The request has been received and written to the cache
    /// </summary>
    /// <param name="buffer"></param>
    /// <param name="offset"></param>
    /// <param name="size"></param>
    protected internal virtual void OnReceived(byte[] buffer, long offset, long size)
    { }

    /// <summary>
    /// 置入：请求已发送
    /// Emplaced: The request has been sent
    /// </summary>
    /// <param name="sent"></param>
    /// <param name="pending"></param>
    protected internal virtual void OnSent(long sent, long pending)
    { }

    /// <summary>
    /// 置入：发送缓冲为空时
    /// Emplaced: When the send buffer is empty
    /// </summary>
    protected internal virtual void OnEmpty()
    { }

    /// <summary>
    /// 置入：请求错误码
    /// Emplaced: Request error code
    /// </summary>
    /// <param name="error"></param>
    protected virtual void OnError(SocketError error)
    { }
    #endregion

    /// <summary>
    /// 置入：处理错误代码 - 将错误代码从Socket强置入执行会话错误码中处理并执行行为
    /// Emplaced: Process error code - Forcing the error code from Socket into the execution session error code to process it and execute the behavior
    /// </summary>
    /// <param name="error"></param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void HandleError(SocketError error)
    {
        // Errors from the peer closing or from the session's own shutdown are not passed to
        // OnError; every other error is.
        switch (error)
        {
            case SocketError.ConnectionAborted:
            case SocketError.ConnectionRefused:
            case SocketError.ConnectionReset:
            case SocketError.OperationAborted:
            case SocketError.Shutdown:
                break;
            default:
                OnError(error);
                break;
        }
    }


    /// <summary>
    /// 置入：获取端口是否已释放
    /// Emplaced: Get whether the socket is disposed
    /// </summary>
    public bool IsSocketDisposed { get; internal set; } = true;

    #region IDisposable implementation

    /// <summary>
    /// 置入：实现Dispose资源回收
    /// Emplaced: Implement Dispose resource reclamation
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    public bool IsDisposed { get; internal set; }

    /// <summary>
    /// 置入：处置资源
    /// Emplaced: Dispose of resources
    /// </summary>
    /// <param name="disposingManagedResources"></param>
    protected virtual void Dispose(bool disposingManagedResources)
    {
        // Calling Dispose a second time does nothing.
        if (IsDisposed)
        {
            return;
        }

        // Dispose disconnects. After an earlier Disconnect, that call returns false and changes
        // nothing.
        if (disposingManagedResources)
        {
            // Dispose managed resources here...
            Disconnect();

            // The cache outlives Disconnect, so options set on a client and its traffic counters
            // survive a reconnect. It goes back to the pool only here; any later SessionInfo
            // access rents a new, default-initialized one.
            _Cache?.Dispose();
            _Cache = null;
        }

        // Mark as disposed.
        IsDisposed = true;
    }


    /// <summary>
    /// 置入：释放内存缓冲
    /// Emplaced: Free memory buffer
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void ReleaseBuffers()
    {
        // The lock keeps release from overlapping a SendAsync append or a BeginSend swap.
        lock (syncLock)
        {
            // Dispose memory rents
            receiveBuffer?.Dispose();
            receiveBuffer = null;

            inFlightBuffer?.Dispose();
            inFlightBuffer = null;

            sendBuffer?.Dispose();
            sendBuffer = null;
        }
    }
    #endregion
    /// <summary>
    /// 置入：准备会话
    /// Emplaced: Prepare the session
    /// </summary>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal virtual bool PrepareSession() => true;
    /// <summary>
    /// 置入：重置传输状态
    /// Emplaced: Reset the transport state
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal virtual void ResetTransport() { }
    /// <summary>
    /// 置入：关闭端口前执行
    /// Emplaced: Runs before the socket is shut down
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal virtual void BeforeShutdown() { }
    /// <summary>
    /// 置入：释放异步事件参数
    /// Emplaced: Release the socket event args
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal virtual void DisposeEventArgs() { }

    /// <summary>
    /// 置入：当前请求与端口创建异步请求
    /// Emplaced: Create an asynchronous request between the current request and the port
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal virtual void CreateEventArgs() { }

    /// <summary>
    /// 置入：异步尝试接收请求的流量信息并写入执行 - 一次性承载
    /// Emplaced: Asynchronously try to receive the requested traffic information and write the execution - one-time bearer
    /// </summary>
    /// <param name="received"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal bool ProcessReceived(long received)
    {
        // Any exception from OnReceived or from growing the buffer returns false, so the caller
        // stops receiving.
        try
        {
            // If some data has been received, response on receive
            if (received > 0)
            {
                // Update statistic
                SessionInfo.Metric.BytesReceived += received;
                Server.ServerInfo.Metric.BytesReceived += received;
                // Call the buffer received handler
                OnReceived(receiveBuffer!.Data, 0, received);

                // If the receive buffer is full increase its size
                if (receiveBuffer.Capacity == received)
                {
                    // Check the receive buffer limit
                    if ((2L * received) > SessionInfo.Options.OptionReceiveBufferLimit && SessionInfo.Options.OptionReceiveBufferLimit > 0)
                    {
                        // Reached only when a read filled the whole buffer, and the capacity then
                        // doubles for the next read. Example: 8192 bytes filled reserves 16384,
                        // which with a limit of 10000 fails here and disconnects; a limit of 0 or
                        // less disables the check.
                        HandleError(SocketError.NoBufferSpaceAvailable);
                        Disconnect();
                        return false;
                    }

                    receiveBuffer.Reserve(2 * received);
                }
            }

            // Also true for 0 bytes; the caller decides whether that means the peer closed.
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// 置入：确认完成发送数据
    /// Emplaced: Confirm completion of sending data
    /// </summary>
    /// <param name="sent"></param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void CompleteSend(long sent)
    {
        // Zero or negative counts change nothing.
        if (sent > 0)
        {
            // Update statistic
            SessionInfo.Metric.BytesSending -= sent;
            SessionInfo.Metric.BytesSent += sent;
            // The server total is shared by all sessions, so it is added atomically.
            Interlocked.Add(ref Server.ServerInfo.Metric.BytesSent, sent);

            // Increase the flush send buffer bytes offset 
            sentOffset += sent;

            // Successfully send the buffer
            if (sentOffset == inFlightBuffer!.Size)
            {
                // Clearing the fully sent buffer lets BeginSend swap in the queued data. Example:
                // a size of 100 sent as 60 then 40 brings sentOffset to 100.
                inFlightBuffer.Clear();
                sentOffset = 0;
            }

            // Call the buffer sent handler
            OnSent(sent, SessionInfo.Metric.BytesPending + SessionInfo.Metric.BytesSending);
        }
    }

    /// <summary>
    /// 置入：继续连接流程
    /// Emplaced: Continue the connection flow
    /// </summary>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal virtual bool ContinueConnect() => true;

    /// <summary>
    /// 置入：取消挂起的连接
    /// Emplaced: Cancel a pending connect operation
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal virtual void CancelPendingConnect() { }

    /// <summary>
    /// 置入：解除事件
    /// Emplaced: Unhook the socket event handlers
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal virtual void UnhookEvents() { }

    /// <summary>
    /// 置入：应用端口选项
    /// Emplaced: Apply the socket options
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected virtual void ApplySocketOptions()
    {
        // Options are applied once per attach, before any I/O. A negative keep-alive value skips
        // that option.
        if (Server.ServerInfo.Options.OptionKeepAlive)
        {
            Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
        }
        if (Server.ServerInfo.Options.OptionTcpKeepAliveTime >= 0)
        {
            Socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.TcpKeepAliveTime, Server.ServerInfo.Options.OptionTcpKeepAliveTime);
        }
        if (Server.ServerInfo.Options.OptionTcpKeepAliveInterval >= 0)
        {
            Socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.TcpKeepAliveInterval, Server.ServerInfo.Options.OptionTcpKeepAliveInterval);
        }
        if (Server.ServerInfo.Options.OptionTcpKeepAliveRetryCount >= 0)
        {
            Socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.TcpKeepAliveRetryCount, Server.ServerInfo.Options.OptionTcpKeepAliveRetryCount);
        }
        // NoDelay turns off Nagle coalescing of small writes.
        if (Server.ServerInfo.Options.OptionNoDelay)
        {
            Socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.NoDelay, true);
        }
    }

    /// <summary>
    /// 置入：异步在执行完成时执行
    /// Emplaced: Executes asynchronously when execution is complete
    /// </summary>
    /// <param name="core_object"></param>
    /// <param name="asyncEvent"></param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal virtual void OnAsyncCompleted(object? core_object, SocketAsyncEventArgs asyncEvent)
    {
        // Completions arriving after Disconnect disposed the socket are dropped.
        if (IsSocketDisposed)
        {
            return;
        }

        // Determine which type of operation just completed and call the associated handler.
        switch (asyncEvent.LastOperation)
        {
            case SocketAsyncOperation.Connect:
                ProcessConnect(asyncEvent);
                break;
            case SocketAsyncOperation.Receive:
                // Each successful receive completion posts the next receive.
                if (ProcessReceive(asyncEvent))
                {
                    TryReceive();
                }
                break;
            case SocketAsyncOperation.Send:
                // A successful send completion continues draining the queued data.
                if (ProcessSend(asyncEvent))
                {
                    TrySend();
                }
                break;
            default:
                throw new ArgumentException(
                    "The last operation completed on the socket was not a receive or send or connect");
        }
    }
}
