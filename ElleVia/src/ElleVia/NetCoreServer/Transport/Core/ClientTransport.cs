using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using JsonParsing;
using ElleVia.Pool;
using Buffer = ElleVia.Memory.Buffer;

namespace ElleVia.NetCoreServer.Transport.Core;

/// <summary>
/// TCP client transport built on top of <see cref="SessionTransport"/>.
/// </summary>
/// <remarks>
/// Resolves host names to an endpoint (preferring IPv4 addresses), connects either synchronously
/// or asynchronously, and applies keep-alive and no-delay socket options once connected.
/// </remarks>
/// <seealso cref="SessionTransport"/>
/// <seealso cref="ServerTransport"/>
public class ClientTransport : SessionTransport
{   
    /// <summary>
    /// Event arguments used for asynchronous connect operations
    /// </summary>
    internal SocketAsyncEventArgs? connectEventArgs;

    #region Public properties

    /// <summary>
    /// Host server address for connection establishment
    /// </summary>
    public string Host
    {
        get;
        internal set;
    }
    
    /// <summary>
    /// Target server port number for connection establishment
    /// </summary>
    public int Port
    {
        get;
        internal set;
    }
    
    
    /// <summary>
    /// Target server endpoint for connection establishment
    /// </summary>
    public EndPoint Endpoint
    {
        get;
        internal set;
    }

    /// <summary>
    /// Indicates whether the client is currently in the connection establishment phase
    /// </summary>
    public bool IsConnecting
    {
        get;
        internal set;
    }
    #endregion
    
    
    #region Constructors

    /// <summary>
    /// Wraps the address and port in an IPEndPoint, so Host becomes that address's text form.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal ClientTransport
    (
        IPAddress address,
        int port
    ) : this
        (
            new IPEndPoint(address, port)
        )
    {}

    /// <summary>
    /// An IP literal is parsed directly. Any other string is resolved through DNS inside the
    /// constructor, which blocks, and the stored Endpoint is then an IPEndPoint.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal ClientTransport
    (
        string address,
        int port
    ) : this
        (
            ClientTransport.Seed(address, port),
            address,
            port
        )
    {}

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal ClientTransport
    (
        IPEndPoint endpoint
    ) : this
        (
            endpoint,
            endpoint.Address.ToString(),
            endpoint.Port
        )
    {}

    /// <summary>
    /// Resolution happens immediately. Host keeps the original name, while Address becomes the
    /// resolved IP text.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal ClientTransport
    (
        DnsEndPoint endpoint
    ) : this
        (
            ClientTransport.Seed(endpoint),
            endpoint.Host,
            endpoint.Port
        )
    {}

    /// <summary>
    /// All client constructors end here. The base session gets its own AnyAddressServerTransport,
    /// whose constructor rents a buffer and registers it in ServerTransport.Servers under port 0.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal ClientTransport
    (
        EndPoint endpoint,
        string host,
        int port
    ) : base
        (
            new AnyAddressServerTransport()
        )
    {
        Endpoint = endpoint;
        Port = port;

        if (Endpoint is IPEndPoint ipEndpoint)
        {
            Address = ipEndpoint.Address.ToString();
            // An IP literal host is normalized to the endpoint's address text. A name such as
            // "localhost" is kept as given, while Address holds the resolved IP.
            Host = IPAddress.TryParse(host, out _) ? Address : host;
        }
        else
        {
            // Non-IP endpoints passed to this constructor directly keep the host text for both
            // Host and Address.
            Host = host;
            Address = host;
        }
    }
    #endregion

    #region Constructor setup helpers
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static EndPoint Seed(string address, int port)
    {
        // IP literals skip DNS entirely.
        return IPAddress.TryParse(address, out var resolvedIp)
            
            // The provided address is a valid IP:
            // construct the endpoint using the parsed IP address and port.
            ? new IPEndPoint(resolvedIp, port)
            
            // Otherwise the provided address is likely a hostname,
            // so seed the endpoint using the hostname and port.
            : ClientTransport.Seed(new DnsEndPoint(address, port));
    }

    /// <summary>
    /// Dns.GetHostAddresses throws SocketException for an unresolvable name. With no IPv4 result
    /// the first address returned is used, and an empty result makes addresses[0] throw.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static IPEndPoint Seed(DnsEndPoint endpoint)
    {
        // Resolve the host name to obtain IP addresses.
        var addresses = Dns.GetHostAddresses(endpoint.Host);

        // Select the first IPv4 address, or the first address if no IPv4 address is available,
        // and construct an IPEndPoint with the selected address and the specified port.
        return new IPEndPoint(addresses.FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetwork) ?? addresses[0], endpoint.Port);
    }

    /// <summary>
    /// Creates a new TCP stream socket using the address family of the current endpoint.
    /// </summary>
    /// <returns>A new socket instance with the appropriate address family and protocol type.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected virtual Socket CreateSocket() => 
        new (Endpoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

    #endregion

    #region Connect/Disconnect methods
    
    /// <summary>
    /// Connects the client synchronously.
    /// </summary>
    /// <returns>true if the client was successfully connected, false if the client failed to connect.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public virtual bool Connect()
    {
        // Rejects overlapping connects before any buffer is rented or socket created.
        if (IsConnected || IsConnecting)
            return false;

        // Rent the buffers for this client session
        receiveBuffer = ObjectPool.Rent<Buffer>()!;
        sendBuffer = ObjectPool.Rent<Buffer>()!;
        inFlightBuffer = ObjectPool.Rent<Buffer>()!;

        CreateEventArgs();

        // The socket's family follows Endpoint. ClientSetUp reads Socket.AddressFamily, so it must
        // run after this line.
        Socket = CreateSocket();

        IsSocketDisposed = false;

        // Dual mode must be decided before the socket connects.
        ClientSetUp();

        OnConnecting();
    
        // On failure TryConnect has already closed the socket, disposed the event args and raised
        // the disconnect hooks.
        if (!TryConnect())
            return false;

        // Options are applied only once the connection exists.
        ApplySocketOptions();
        
        // Buffers are sized from session options only after a successful connect.
        receiveBuffer.Reserve(SessionInfo.Options.OptionReceiveBufferSize);
        sendBuffer.Reserve(SessionInfo.Options.OptionSendBufferSize);
        inFlightBuffer.Reserve(SessionInfo.Options.OptionSendBufferSize);

        // Mark the client as connected.
        IsConnected = true;

        // OnConnected fires before ContinueConnect and PrepareSession. A false from either makes
        // Connect return false while IsConnected is already true.
        OnConnected();

        if (!ContinueConnect())
            return false;

        if (!PrepareSession())
            return false;

        // Reports an empty send queue if nothing was queued during the connect hooks.
        if (sendBuffer.IsEmpty)
            OnEmpty();

        return true;
    }

    /// <summary>
    /// Disconnects the client.
    /// </summary>
    /// <returns>true if the client was successfully disconnected, false if the client failed to disconnect.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public override bool Disconnect() => base.Disconnect();

    /// <summary>
    /// Performs synchronous reconnection. Disconnects the current connection then establishes a new connection.
    /// </summary>
    /// <returns>true if the client is successfully reconnected, false if the client fails to reconnect.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public virtual bool Reconnect()
    {
        // A failed disconnect skips the new connection attempt.
        if (!Disconnect())
            return false;

        return Connect();
    }

    /// <summary>
    /// Starts an asynchronous connection and returns immediately.
    /// </summary>
    /// <returns>true if the client started connecting, false if the client is already connected or connecting.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public virtual bool ConnectAsync()
    {
        // Same guard as Connect, checked before any resources are acquired.
        if (IsConnected || IsConnecting)
            return false;

        // Rent the buffers for this client session
        receiveBuffer = ObjectPool.Rent<Buffer>()!;
        sendBuffer = ObjectPool.Rent<Buffer>()!;
        inFlightBuffer = ObjectPool.Rent<Buffer>()!;

        CreateEventArgs();

        Socket = CreateSocket();

        IsSocketDisposed = false;

        ClientSetUp();

        // Mark the client as being in the connection state.
        IsConnecting = true;

        // IsConnecting is set before the hook and the connect call, so a concurrent Connect or
        // ConnectAsync returns false for the whole attempt.
        OnConnecting();

        // Perform the actual asynchronous connection operation.
        // If the operation completes asynchronously, handle it via event-driven callback; otherwise process synchronously.
        if (!Socket.ConnectAsync(connectEventArgs!))
            ProcessConnect(connectEventArgs!);

        // True only means the attempt started; its outcome is handled in ProcessConnect.
        return true;
    }
    
    /// <summary>
    /// Disconnects the client using the same path as <see cref="Disconnect"/>.
    /// </summary>
    /// <returns>true if the client is successfully disconnected, false otherwise.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public virtual bool DisconnectAsync() => 
        Disconnect(); 

    /// <summary>
    /// Disconnects the client, waits until it is no longer connected, then starts an asynchronous connection.
    /// </summary>
    /// <returns>true if the client started reconnecting, false otherwise.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public virtual bool ReconnectAsync()
    {
        if (!DisconnectAsync())
            return false;

        // ConnectAsync rejects the call while IsConnected is true, so this spins until the
        // disconnect path clears it.
        while (IsConnected) 
            Thread.Yield();

        return ConnectAsync();
    }
    #endregion

    #region Connection helpers
    
    /// <summary>
    /// Completes a ConnectAsync attempt, whether it finished inline or through a later completion.
    /// IsConnecting is cleared first on both success and failure.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal override void ProcessConnect(SocketAsyncEventArgs e)
    { 
        // The connection attempt is over.
        IsConnecting = false;
        // Check if the connection was successful by examining the socket error.
        if (e.SocketError == SocketError.Success)
        {
            ApplySocketOptions();

            // Reserve the buffers for this client session
            receiveBuffer.Reserve(SessionInfo.Options.OptionReceiveBufferSize);
            sendBuffer.Reserve(SessionInfo.Options.OptionSendBufferSize);
            inFlightBuffer.Reserve(SessionInfo.Options.OptionSendBufferSize);
        
            // Traffic metrics start fresh for each asynchronous connection.
            SessionInfo.Metric.Initialize();

            // Mark the client as connected.
            IsConnected = true;

            // On this path OnConnected is raised only after ContinueConnect succeeds.
            if (!ContinueConnect())
                return;
            
            // Invoke the callback to notify that the client is connected.
            OnConnected();
            
            // Disconnect if the session could not be prepared.
            if (!PrepareSession())
                DisconnectAsync();
        }
        else
        {
            // Handle any connection errors that occur
            HandleError(e.SocketError);

            // Release the socket and event args, as the synchronous path does.
            UnhookEvents();
            Socket.Close();
            Socket.Dispose();
            DisposeEventArgs();
            
            // A failed attempt raises OnDisconnected without OnDisconnecting, and IsConnected
            // stays false.
            OnDisconnected();
        }
    }

    #endregion

    #region Connection operation helpers

    /// <summary>
    /// Performs the actual TCP connection operation with error handling and cleanup.
    /// </summary>
    /// <returns>true if connection is successful, false if it fails.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected virtual bool TryConnect()
    {
        // Only SocketException is handled; any other exception propagates to the caller of
        // Connect.
        try
        {
            Socket.Connect(Endpoint);
            return true;
        }
        catch (SocketException ex)
        {
            HandleError(ex.SocketErrorCode);
            // Teardown order: unhook events, notify disconnecting, close and dispose the socket,
            // dispose event args, then notify disconnected.
            UnhookEvents();
            OnDisconnecting();
            
            Socket.Close();
            Socket.Dispose();
            DisposeEventArgs();

            OnDisconnected();

            return false;
        }
    }
    /// <summary>
    /// Must run after the socket is created and before it connects. Socket.DualMode can only be set
    /// on IPv6 sockets, hence the family check.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected virtual void ClientSetUp()
    {
        // Apply dual mode for IPv6 sockets.
        if (Socket.AddressFamily == AddressFamily.InterNetworkV6)
            Socket.DualMode = SessionInfo.Options.OptionDualMode;
    }

    #endregion
    
    /// <summary>
    /// A negative value in any numeric option leaves that setting untouched.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected override void ApplySocketOptions()
    {
        if (SessionInfo.Options.OptionKeepAlive)
            Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
        
        if (SessionInfo.Options.OptionTcpKeepAliveTime >= 0)
            Socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.TcpKeepAliveTime, SessionInfo.Options.OptionTcpKeepAliveTime);
        
        if (SessionInfo.Options.OptionTcpKeepAliveInterval >= 0)
            Socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.TcpKeepAliveInterval, SessionInfo.Options.OptionTcpKeepAliveInterval);
        
        if (SessionInfo.Options.OptionTcpKeepAliveRetryCount >= 0)
            Socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.TcpKeepAliveRetryCount, SessionInfo.Options.OptionTcpKeepAliveRetryCount);

        if (SessionInfo.Options.OptionNoDelay)
            Socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.NoDelay, true);
    }
}
