using System;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;

namespace ElleVia.NetCoreServer.Transport.Core;

/// <summary>
/// Server-side stream socket session. The server attaches the accepted socket; receive and send
/// then each use their own SocketAsyncEventArgs, and all completions go to OnAsyncCompleted.
/// </summary>
public class StreamSessionTransport : SessionTransport
{
    /// <summary>
    /// 置入：构建并返回一个实体
    /// Emplaced: Build and return an entity
    /// </summary>
    /// <param name="server">The server that accepted the connection / 接受连接的服务</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public StreamSessionTransport(ServerTransport server) : base(server)
    {}

    /// <summary>
    /// 置入：调整 Socket 资源
    /// Emplaced: Adjust Socket resources
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal override void CreateEventArgs()
    {
        // An accepted socket is already connected, so only the two directions need args.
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
        receiveArgs?.Dispose();
        sendArgs?.Dispose();
    }

    /// <summary>
    /// 置入：异步尝试接受请求的信息并写入执行
    /// Emplaced: Asynchronously try to accept the request information and write it for execution
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal override void BeginReceive()
    {
        // A synchronous completion is processed inline and the loop posts again.
        bool try_again = true;

        while (try_again)
        {
            try_again = false;

            try
            {
                receiving = true;
                receiveArgs.SetBuffer(receiveBuffer.Data, 0, (int)receiveBuffer.Capacity);
                if (!Socket.ReceiveAsync(receiveArgs))
                {
                    try_again = ProcessReceive(receiveArgs);
                }
            }
            catch (ObjectDisposedException) { }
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
        bool try_again = true;
        bool empty = false;

        while (try_again)
        {
            try_again = false;

            lock (syncLock)
            {
                // While the in-flight buffer still holds bytes, its unsent tail is posted in this
                // pass instead of swapping.
                if (inFlightBuffer.IsEmpty)
                {
                    // Swap send buffers: the queued data goes in flight, the empty buffer becomes the queue.
                    inFlightBuffer = Interlocked.Exchange(ref sendBuffer!, inFlightBuffer);
                    sentOffset = 0;

                    SessionInfo.Metric.BytesPending = 0;
                    SessionInfo.Metric.BytesSending += inFlightBuffer.Size;

                    if (inFlightBuffer.IsEmpty)
                    {
                        empty = true;
                        sending = false;
                    }
                }
            }

            if (empty)
            {
                OnEmpty();
                return;
            }

            try
            {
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
    /// 置入：尝试句柄 - 开始第一次接收
    /// Emplaced: Try handle - start the first receive
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal override bool ContinueConnect()
    {
        TryReceive();
        return !IsSocketDisposed;
    }

    /// <summary>
    /// 置入：异步尝试完成Socket的接受Function触发的行为
    /// Emplaced: Asynchronously attempt to complete Socket's receive behavior
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal override bool ProcessReceive(SocketAsyncEventArgs asyncEvent)
    {
        if (!IsConnected)
        {
            return false;
        }

        long size = asyncEvent.BytesTransferred;

        if (!ProcessReceived(size))
        {
            return false;
        }

        receiving = false;

        if (asyncEvent.SocketError == SocketError.Success)
        {
            // Zero bytes with Success means the client closed the connection.
            if (size > 0)
            {
                return true;
            }

            Disconnect();
        }
        else
        {
            HandleError(asyncEvent.SocketError);
            Disconnect();
        }

        return false;
    }

    /// <summary>
    /// 置入：异步尝试完成Socket的发送Function触发的行为
    /// Emplaced: Asynchronously attempt to complete Socket's send behavior
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal override bool ProcessSend(SocketAsyncEventArgs asyncEvent)
    {
        if (!IsConnected)
        {
            return false;
        }

        CompleteSend(asyncEvent.BytesTransferred);
        if (asyncEvent.SocketError == SocketError.Success)
        {
            return true;
        }

        HandleError(asyncEvent.SocketError);
        Disconnect();

        return false;
    }
}
