using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using ElleVia.NetCoreServer.Transport.Core;
using ElleVia.NetCoreServer.Transport;
using ElleVia.Memory;

namespace ElleVia.NetCoreServer.Transport.Core;

/// <summary>
/// Stream socket client. Connect, receive and send each use their own SocketAsyncEventArgs, and all
/// completions go to OnAsyncCompleted.
/// </summary>
public class StreamClientTransport : ClientTransport
{
    /// <summary>
    /// 置入：构建并返回一个实体
    /// Emplaced: Build and return an entity
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public StreamClientTransport(DnsEndPoint endpoint) : base(endpoint)
    {}

    /// <summary>
    /// 置入：构建并返回一个实体
    /// Emplaced: Build and return an entity
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public StreamClientTransport(IPAddress address, int port) : base(address, port)
    {}

    /// <summary>
    /// 置入：构建并返回一个实体
    /// Emplaced: Build and return an entity
    /// </summary>
    /// <param name="hostOrAddress"></param>
    /// <param name="port"></param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public StreamClientTransport(string hostOrAddress, int port) : base(hostOrAddress, port)
    {}

    /// <summary>
    /// 置入：构建并返回一个实体
    /// Emplaced: Build and return an entity
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public StreamClientTransport(IPEndPoint endpoint) : base(endpoint)
    {}

    /// <summary>
    /// 置入：构建并返回一个实体
    /// Emplaced: Build and return an entity
    /// </summary>
    /// <param name="endpoint">Endpoint / 端点</param>
    /// <param name="hostOrAddress">Host or address to connect / 主机或连接地址</param>
    /// <param name="port">Port to connect / 连接的端口</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public StreamClientTransport(EndPoint endpoint, string hostOrAddress, int port) : base(endpoint, hostOrAddress, port)
    { }
    
    /// <summary>
    /// 置入：调整 Socket 资源
    /// Emplaced: Adjust Socket resources
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal override void CreateEventArgs()
    {
        // Create event args 
        connectEventArgs = new SocketAsyncEventArgs();
        // The connect args carry the target endpoint.
        connectEventArgs.RemoteEndPoint = Endpoint;
        connectEventArgs.Completed += OnAsyncCompleted;
        // Separate args per direction let a receive and a send be in flight at the same time.
        receiveArgs = new SocketAsyncEventArgs();
        receiveArgs.Completed += OnAsyncCompleted;
        sendArgs = new SocketAsyncEventArgs();
        sendArgs.Completed += OnAsyncCompleted;
    }

    /// <summary>
    /// 置入：解除 Socket 事件
    /// Emplaced: Detach Socket event handlers
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal override void UnhookEvents()
    {

        // Detach event handlers
        connectEventArgs.Completed -= OnAsyncCompleted;
        // Disconnect unhooks these before closing the socket, so completions of operations
        // cancelled by the close are not dispatched.
        receiveArgs.Completed -= OnAsyncCompleted;
        sendArgs.Completed -= OnAsyncCompleted;
    }

    /// <summary>
    /// 置入：销毁 Socket 资源
    /// Emplaced: Destroy Socket resources
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal override void DisposeEventArgs()
    {
        connectEventArgs?.Dispose();
        receiveArgs?.Dispose();
        sendArgs?.Dispose();
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal override void CancelPendingConnect()
    {
        // Cancel connecting operation
        if (IsConnecting)
        {
            // Only a connect that is still in progress is cancelled.
            Socket.CancelConnectAsync(connectEventArgs);
        }
    }
    /// <summary>
    /// 置入：发送数据交由端口处理
    /// Emplaced: Send data to port processing
    /// </summary>
    /// <param name="bytes">Bytes to send / 发送的字节</param>
    /// <param name="error">error code / 错误代码</param>
    /// <returns>Size of sent data / 发送数据的大小</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal override long SendRaw(ReadOnlySpan<byte> bytes, out SocketError error)
    {
        try
        {
            // Blocking send. Any exception becomes OperationAborted, which HandleError does not
            // pass to OnError.
            return Socket.Send(bytes, SocketFlags.None, out error);
        }
        catch
        {
            error = SocketError.OperationAborted;
            return 0;
        }
    }

    /// <summary>
    /// 置入：异步接受端口执行
    /// Emplaced: Asynchronous acceptance port execution
    /// </summary>
    /// <param name="buffer"></param>
    /// <param name="offset"></param>
    /// <param name="size"></param>
    /// <param name="error"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal override long ReceiveRaw(byte[] buffer, long offset, long size, out SocketError error)
    {
        try
        {
            // Blocking receive, with offset and size cast to int. Exceptions map to
            // OperationAborted, as in SendRaw.
            return Socket.Receive(buffer, (int)offset, (int)size, SocketFlags.None, out error);
        }
        catch
        {
            error = SocketError.OperationAborted;
            return 0;
        }
    }

    /// <summary>
    /// 置入：异步尝试接受请求的信息并写入执行
    /// Emplaced: Asynchronously try to accept the request information and write it for execution
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal override void BeginReceive()
    {
        // ReceiveAsync returning false means it completed synchronously and Completed will not
        // fire. The result is processed inline and the loop posts again instead of recursing.
        bool try_again = true;

        // Try receive with the completion handler
        while (try_again)
        {
            try_again = false;

            // Async receive with the receive handler
            try
            {
                // Set before posting, so TryReceive never posts a second receive meanwhile.
                receiving = true;
                // Always reads into the whole capacity from offset 0; ProcessReceived grows the
                // capacity when a read fills it.
                receiveArgs.SetBuffer(receiveBuffer.Data, 0, (int)receiveBuffer.Capacity);
                if (!Socket.ReceiveAsync(receiveArgs))
                {
                    try_again = ProcessReceive(receiveArgs);
                }
            }
            catch (ObjectDisposedException) {}
            catch (NullReferenceException) { }
        }
    }

    /// <summary>
    /// 置入：异步尝试将请求的信息转发给端口执行
    /// Emplaced: Asynchronously try to forward the requested information to the port for execution
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal override void BeginSend()
    {
        // Same inline loop as receive: a synchronously completed send is processed here and the
        // next pass starts.
        bool try_again = true;
        bool empty = false;

        // Try send with the completion handler
        while (try_again)
        {
            try_again = false;

            // Swap send buffers 
            lock (syncLock)
            {
                // Swaps only when the in-flight buffer is empty; otherwise its unsent tail is
                // posted in this pass.
                if (inFlightBuffer.IsEmpty)
                {
                    // Swap send buffers 
                    inFlightBuffer = Interlocked.Exchange(ref sendBuffer!, inFlightBuffer);
                    // The swapped-in buffer is sent from its start, and the empty former in-flight
                    // buffer becomes the queue.
                    sentOffset = 0;

                    // Clear pending operations counter
                    SessionInfo.Metric.BytesPending = 0;
                    SessionInfo.Metric.BytesSending += inFlightBuffer.Size;

                    // Nothing was queued, so sending is cleared under the lock and the next SendAsync
                    // starts a new pass. OnEmpty runs outside the lock.
                    if (inFlightBuffer.IsEmpty)
                    {
                        empty = true;
                        sending = false;
                    }
                }
            }

            // Call the empty send buffer handler 
            if (empty)
            {
                OnEmpty();
                return;
            }

            // Async write with the write handler 
            try
            {
                // Sends only the unsent tail, from sentOffset to Size.
                sendArgs.SetBuffer(inFlightBuffer.Data, (int)sentOffset, (int)(inFlightBuffer.Size - sentOffset));
                if (!Socket.SendAsync(sendArgs)) 
                { 
                    try_again = ProcessSend(sendArgs);
                }
            }
            catch (ObjectDisposedException) { }
        }
    }

    /// <summary>
    /// 置入：尝试句柄
    /// Emplaced: Try handle
    /// </summary>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal override bool ContinueConnect()
    {
        // Starts the first receive during attach. False, when the socket was disposed meanwhile,
        // stops the remaining connect handlers.
        TryReceive();
        return !IsSocketDisposed;
    }
    /// <summary>
    /// 置入：异步尝试完成Socket的接受Function触发的行为
    /// Emplaced: Asynchronously attempt to complete Socket's Accept behavior triggered by Function
    /// </summary>
    /// <param name="asyncEvent"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal override bool ProcessReceive(SocketAsyncEventArgs asyncEvent)
    {
        // Ensure the client is connected 
        if (!IsConnected)
        {
            return false;
        }

        // Get received bytes 
        long size = asyncEvent.BytesTransferred;

        // Received some data from the client 
        if (!ProcessReceived(size))
        {
            // Stops the loop when OnReceived threw or the buffer limit disconnected the session.
            return false;
        }

        // Cleared before the result is checked, so the next TryReceive may post.
        receiving = false;

        // Check for socket error 
        if (asyncEvent.SocketError == SocketError.Success)
        {
            // If zero is returned from a read operation, the remote end has closed the connection 
            if (size > 0)
            {
                return true;
            }

            // Zero bytes with Success means the peer closed the connection.
            DisconnectAsync();
        }
        else
        {
            // Call the buffer error
            HandleError(asyncEvent.SocketError);
            DisconnectAsync();
        }

        return false;
    }

    /// <summary>
    /// 置入：异步尝试完成Socket的发送Function触发的行为
    /// Emplaced: Asynchronously attempt to complete the sending Function of Socket to trigger the behavior of
    /// </summary>
    /// <param name="asyncEvent"></param>
    /// <returns></returns>
    internal override bool ProcessSend(SocketAsyncEventArgs asyncEvent)
    {
        // Ensure the client is connected 
        if (!IsConnected)
        {
            return false;
        }

        // Check for socket error 
        // ReSharper disable once ConvertIfStatementToReturnStatement
        // Runs even on error, so the totals and sentOffset reflect whatever bytes were
        // transferred.
        CompleteSend(asyncEvent.BytesTransferred);
        if (asyncEvent.SocketError == SocketError.Success)
        {
            return true;
        }

        HandleError(asyncEvent.SocketError);
        // Send errors disconnect synchronously, while receive errors go through DisconnectAsync.
        Disconnect();

        return false;

    }
}
