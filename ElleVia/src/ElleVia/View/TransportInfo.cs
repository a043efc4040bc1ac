using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ElleVia.View;

/// <summary>
/// Server state laid out inside the server's rented Buffer (ServerTransport.ServerInfo).
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct ServerInfo
{
    public Guid Id;
    /// <summary>
    /// The port given to the constructor; the bound port is in ServerTransport.Endpoint.
    /// </summary>
    public int Port;
    public TransportOptions Options;
    public TransportMetric Metric;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Initialize()
    {
        Id = Guid.Empty;
        Port = 0;
        Options.Initialize();
        Metric.Initialize();
    }
}

/// <summary>
/// Session state laid out inside the session's rented Buffer (SessionTransport.SessionInfo).
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct SessionInfo
{
    public long Id;
    public TransportOptions Options;
    public TransportMetric Metric;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Initialize()
    {
        Id = 0;
        Options.Initialize();
        Metric.Initialize();
    }
}

/// <summary>
/// Socket options of a server or session. A negative keep-alive value leaves that setting to the
/// system; a buffer limit of 0 or less means no limit.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct TransportOptions
{
    public int OptionAcceptorBacklog;
    public bool OptionDualMode;
    public bool OptionExclusiveAddressUse;
    public bool OptionKeepAlive;
    public bool OptionNoDelay;
    public bool OptionReuseAddress;
    public bool OptionMulticast;
    public long OptionReceiveBufferSize;
    public long OptionSendBufferSize;
    public long OptionReceiveBufferLimit;
    public long OptionSendBufferLimit;
    public int OptionTcpKeepAliveTime;
    public int OptionTcpKeepAliveInterval;
    public int OptionTcpKeepAliveRetryCount;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Initialize()
    {
        OptionAcceptorBacklog = 1024;
        OptionDualMode = false;
        OptionExclusiveAddressUse = false;
        OptionKeepAlive = false;
        OptionNoDelay = false;
        OptionReuseAddress = false;
        OptionMulticast = false;
        OptionReceiveBufferSize = 8192;
        OptionSendBufferSize = 8192;
        OptionReceiveBufferLimit = 0;
        OptionSendBufferLimit = 0;
        OptionTcpKeepAliveTime = -1;
        OptionTcpKeepAliveInterval = -1;
        OptionTcpKeepAliveRetryCount = -1;
    }
}

/// <summary>
/// Traffic counters. Fields, not properties, so callers can update them with Interlocked.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct TransportMetric
{
    public long BytesPending;
    public long BytesSending;
    public long BytesSent;
    public long BytesReceived;
    public long DatagramsSent;
    public long DatagramsReceived;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Initialize() => this = default;
}
