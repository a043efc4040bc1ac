using System;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

namespace ElleVia.NetCoreServer.Transport.Core;

/// <summary>
/// 置入：Transport 请求会话 - 端口读写步骤
/// Emplaced: Transport Request Session - socket I/O steps
/// </summary>
/// <remarks>
/// The steps OnAsyncCompleted, Send and Receive call. A plain session reads and writes its socket
/// synchronously and starts no asynchronous operation; StreamSessionTransport, StreamClientTransport
/// and UdpClient override them.
/// </remarks>
public partial class SessionTransport
{
    /// <summary>
    /// 置入：完成异步连接
    /// Emplaced: Complete an asynchronous connect
    /// </summary>
    /// <param name="asyncEvent"></param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal virtual void ProcessConnect(SocketAsyncEventArgs asyncEvent)
    { }

    /// <summary>
    /// 置入：发送数据交由端口处理
    /// Emplaced: Send data to port processing
    /// </summary>
    /// <param name="bytes">Bytes to send / 发送的字节</param>
    /// <param name="error">error code / 错误代码</param>
    /// <returns>Size of sent data / 发送数据的大小</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal virtual long SendRaw(ReadOnlySpan<byte> bytes, out SocketError error)
    {
        try
        {
            return Socket.Send(bytes, SocketFlags.None, out error);
        }
        catch
        {
            error = SocketError.OperationAborted;
            return 0;
        }
    }

    /// <summary>
    /// 置入：从端口接收数据
    /// Emplaced: Receive data from the port
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal virtual long ReceiveRaw(byte[] buffer, long offset, long size, out SocketError error)
    {
        try
        {
            return Socket.Receive(buffer, (int)offset, (int)size, SocketFlags.None, out error);
        }
        catch
        {
            error = SocketError.OperationAborted;
            return 0;
        }
    }

    /// <summary>
    /// 置入：开始异步接收
    /// Emplaced: Start an asynchronous receive
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal virtual void BeginReceive()
    { }

    /// <summary>
    /// 置入：开始异步发送
    /// Emplaced: Start an asynchronous send
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal virtual void BeginSend()
    { }

    /// <summary>
    /// 置入：完成异步接收 - 返回 true 时继续接收
    /// Emplaced: Complete an asynchronous receive - true continues receiving
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal virtual bool ProcessReceive(SocketAsyncEventArgs asyncEvent) => false;

    /// <summary>
    /// 置入：完成异步发送 - 返回 true 时继续发送
    /// Emplaced: Complete an asynchronous send - true continues sending
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal virtual bool ProcessSend(SocketAsyncEventArgs asyncEvent) => false;
}
