using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using ElleVia;
using ElleVia.Pool;
using ElleVia.View;
using Buffer = ElleVia.Memory.Buffer;

namespace ElleVia.NetCoreServer.Transport.Core;

/// <summary>
/// TCP Server middleware is used to connect, disconnect and manage ElleVia TCP sessions
/// </summary>
/// <remarks>
/// Thread-safe
/// </remarks>
public class ServerTransport : IDisposable
{
    /// <summary>
    /// The socket listening for incoming connections.
    /// </summary>
    internal Socket listenSocket;

    /// <summary>
    /// Event arguments reused for accept operations.
    /// </summary>
    internal SocketAsyncEventArgs acceptEventArgs;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal ServerTransport(IPAddress address, int port) : this(new IPEndPoint(address, port))
    {
    }

    /// <summary>
    /// Initialize ElleVia TCP server with a given IP address and port number
    /// </summary>
    /// <param name="address">IP address</param>
    /// <param name="port">Port number</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal ServerTransport(string address, int port) : this(new IPEndPoint(IPAddress.Parse(address), port))
    {
    }

    /// <summary>
    /// Initialize ElleVia TCP server with a given DNS endpoint
    /// </summary>
    /// <param name="endpoint">DNS endpoint</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal ServerTransport(DnsEndPoint endpoint) : this(endpoint, endpoint.Host, endpoint.Port)
    {
    }

    /// <summary>
    /// Initialize ElleVia TCP server with a given IP endpoint
    /// </summary>
    /// <param name="endpoint">IP endpoint</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal ServerTransport(IPEndPoint endpoint) : this(endpoint, endpoint.Address.ToString(), endpoint.Port)
    {
    }

    /// <summary>
    /// Initialize ElleVia TCP server with a given endpoint
    /// </summary>
    /// <param name="endpoint">Endpoint</param>
    /// <param name="host">Host name or IP address</param>
    /// <param name="port">Port number</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal ServerTransport(EndPoint endpoint, string host, int port)
    {
        // Address keeps the host text as given. For a DnsEndPoint no loopback check runs, so
        // IsLoopback stays false.
        Address = host;
        Endpoint = endpoint;

        if (endpoint is IPEndPoint ipEndpoint)
        {
            // Record whether the endpoint is a loopback IP address.
            IsLoopback = IPAddress.IsLoopback(ipEndpoint.Address);
        }

        // Acquire a buffer from the pool to store the server information
        _serverInfoBuffer = ObjectPool.Rent<Buffer>()!;
        
        // Initialize the server information contained within the allocated buffer.
        _serverInfoBuffer.InitStruct<ServerInfo>().Initialize();

        // Each server instance gets a fresh random Id.
        ServerInfo.Id = Guid.NewGuid();
        ServerInfo.Port = port;

        // Registry keyed by the constructor port, not the bound port. A later server with the same
        // port replaces this entry, and all port-0 servers share one key.
        Servers[port] = this;
    }
    #region Public properties

    /// <summary>
    /// Reference to the TCP server information stored in the rented buffer. Provides access to configuration settings and operational parameters.
    /// </summary>
    public ref ServerInfo ServerInfo => ref _serverInfoBuffer.AsStruct<ServerInfo>();

    /// <summary>
    /// The server address (e.g., the DNS name or IP) to which this instance is bound.
    /// This can be an IP address or a DNS name.
    /// </summary>
    public string Address { get; }
    
    /// <summary>
    /// Indicates whether the server endpoint is a loopback IP address.
    /// </summary>
    public bool IsLoopback { get; }
    
    /// <summary>
    /// The endpoint this server is bound to. This is typically an IP endpoint encapsulating both the IP address and port number.
    /// </summary>
    public EndPoint Endpoint { get; internal set; }
    
    /// <summary>
    /// The total number of sessions that are currently connected. This is computed as the count of entries in the session dictionary.
    /// </summary>
    public long ConnectedSessions => sessions.Count;
    
    /// <summary>
    /// Indicates whether this server has been started. This property returns true after a successful call to Start() and before Stop() is issued.
    /// </summary>
    public bool IsStarted { get; internal set; }
    
    /// <summary>
    /// Indicates whether the server is currently in the accepting state. When true, the server is actively waiting for and processing new client connection requests.
    /// </summary>
    public bool IsAccepting
    {
        get;
        internal set;
    }
    #endregion

    #region Server setup helpers
    /// <summary>
    /// Factory method to create a new TCP stream socket using the address family of the current endpoint.
    /// </summary>
    /// <returns>A new socket instance with the appropriate address family and protocol type.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected virtual Socket CreateSocket() => 
        new(Endpoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
    #endregion
    
    #region Start/Stop methods

    /// <summary>
    /// Starts the TCP server.
    /// This method validates the current state, prepares and binds the socket with the configured options,
    /// then starts listening and accepting sessions asynchronously.
    /// </summary>
    /// <returns>True if the server was successfully started, false if it was already running.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public virtual bool Start()
    {
        // Validate the server is not already running
        if (IsStarted)
            return false;
        
        // Create a new accept event arg so we can reuse them.
        acceptEventArgs = new SocketAsyncEventArgs();
        // Attached once per Start and detached in Stop, so a restart does not subscribe the
        // handler twice.
        acceptEventArgs.Completed += OnAsyncCompleted;
        // Create a new listening socket
        listenSocket = CreateSocket();

        // Cleared before accepting; while true, OnAsyncCompleted treats every completion as
        // aborted.
        IsSocketDisposed = false;

        // Apply the configured socket options before binding
        ApplySocketOptions();

        // Bind the listening socket to the endpoint
        listenSocket.Bind(Endpoint);
        // With port 0 the OS picks the port at bind time. Endpoint is replaced with the actual
        // bound endpoint, while ServerInfo.Port and the Servers key keep the constructor value.
        Endpoint = listenSocket.LocalEndPoint!;

        // Notify the server that it's about to start
        OnStarting();
        
        // Start listening for incoming connections
        listenSocket.Listen(ServerInfo.Options.OptionAcceptorBacklog);
        
        // Reset the traffic metrics to zero.
        ServerInfo.Metric.BytesPending = 0;
        ServerInfo.Metric.BytesSent = 0;
        ServerInfo.Metric.BytesReceived = 0;

        // Update the started state
        IsStarted = true;
        
        // Notify the server that it has completed its startup procedure.
        OnStarted();
        
        // Mark that accept operations have started
        IsAccepting = true;
        // Start accepting connections
        StartAccept(acceptEventArgs);
        // Only the first accept is posted here; later accepts chain from ProcessAccept.
        return true;
    }

    /// <summary>
    /// Stops accepting, closes the listener, disconnects every session, then clears IsStarted.
    /// Returns false if the server was not started.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public virtual bool Stop()
    {
        if (!IsStarted)
            return false;
        
        // Cleared first so an accept completing during shutdown is not posted again.
        IsAccepting = false;
        
        // Unsubscribe operations and dispose the reuse operations
        acceptEventArgs.Completed -= OnAsyncCompleted;
        OnStopping();

        // An ObjectDisposedException from the close sequence is ignored, so Stop still disconnects
        // sessions and clears IsStarted.
        try
        {
            listenSocket.Close();
            listenSocket.Dispose();
            acceptEventArgs.Dispose();
            IsSocketDisposed = true;
        }
        catch (ObjectDisposedException)
        {
        }
        
        // Disconnect all sessions.
        DisconnectAll();

        // Cleared only after DisconnectAll, which returns false and does nothing once IsStarted is
        // false.
        IsStarted = false;
        
        OnStopped();
        
        return true;
    }

    /// <summary>
    /// Stop-then-Start. Returns false without starting if the server was not running.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public virtual bool Restart()
    {
        if (!Stop())
            return false;

        // Start returns false while IsStarted is set, so wait until it is cleared.
        while (IsStarted) 
            Thread.Yield();

        return Start();
    }
    #endregion
    /// <summary>
    /// Runs before Bind, because address-use options and dual mode must be set on an unbound
    /// socket.
    /// </summary>
    protected virtual void ApplySocketOptions()
    {
        listenSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, ServerInfo.Options.OptionReuseAddress);
        listenSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ExclusiveAddressUse, ServerInfo.Options.OptionExclusiveAddressUse);

        // DualMode can only be set on IPv6 sockets.
        if (listenSocket.AddressFamily == AddressFamily.InterNetworkV6)
            listenSocket.DualMode = ServerInfo.Options.OptionDualMode;
    }

    #region Accepting clients

    /// <summary>
    /// Creates a new session for this server.
    /// Developers can override this method to customize session creation for specialized server applications.
    /// </summary>
    /// <returns>A new session instance.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected virtual SessionTransport CreateSession() => 
        new(this);
    
    /// <summary>
    /// Initiates the acceptance of a new connection from a client using the given event arguments.
    /// If the accept completes synchronously it is processed immediately.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected void StartAccept(SocketAsyncEventArgs e)
    {
        // The event args are reused for every accept. A leftover AcceptSocket would make
        // AcceptAsync use the previously accepted, already connected socket.
        e.AcceptSocket = null;

        // A false return means the accept completed synchronously and Completed will not be
        // raised, so the result is handled inline.
        if (!listenSocket.AcceptAsync(e))
            ProcessAccept(e);
    }

    /// <summary>
    /// The session is registered before AttachSocket, so its Id is assigned and findable by the
    /// time it owns the socket. A failed accept is reported and accepting still continues.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void ProcessAccept(SocketAsyncEventArgs e)
    {
        // Process accept only when the client socket was successfully accepted.
        if (e.SocketError == SocketError.Success)
        {
            // Create a new client instance.
            var session = CreateSession();
            
            // Register the client with the server.
            RegisterSession(session);
            
            // Hand the accepted socket over to the session.
            session.AttachSocket(e.AcceptSocket!);
        }
        else
        {
            // Handle any failure that occurred when accepting the client.
            HandleSocketError(e.SocketError);
        }
        
        // Continue to accepting clients so long as the server is still listening. A Stop racing
        // this completion may already have disposed the listener and the event args.
        if (IsAccepting)
        {
            try
            {
                StartAccept(e);
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }
    #endregion
    #region Session management
    /// <summary>
    /// The internal thread-safe dictionary that maintains all currently active session connections to the server.
    /// The key is the session Id, and the value is the SessionTransport instance.
    /// </summary>
    internal ConcurrentDictionary<long, SessionTransport> sessions = new();

    /// <summary>
    /// Thread-safe interlocked method for generating sequential session identifiers.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private long NextId() => Interlocked.Increment(ref _lastSessionId);
    #endregion

    #region Accept/Process provider
    
    /// <summary>
    /// Handler for completed asynchronous accept operations.
    /// If the listening socket has already been disposed, the operation is reported as aborted;
    /// otherwise the accept result is processed and accepting continues.
    /// </summary>
    /// <param name="sender">The source object, typically the server's listening socket</param>
    /// <param name="e">SocketAsyncEventArgs containing operation result, socket handles, and error codes</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected virtual void OnAsyncCompleted(object? sender, SocketAsyncEventArgs e)
    {
        // After Stop disposes the listener, the pending accept completes with an error. It is
        // reported as OperationAborted, which HandleSocketError filters out, so OnError is not
        // raised.
        if (IsSocketDisposed)
        {
            HandleSocketError(SocketError.OperationAborted);
            return;
        }

        ProcessAccept(e);
    }
    #endregion
    #region Multicast/Disconnect all sessions

    /// <summary>
    /// ConcurrentDictionary.Values returns a snapshot, so sessions removing themselves during
    /// Disconnect do not disturb the loop. Returns false when not started.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public virtual bool DisconnectAll()
    {
        if (!IsStarted)
            return false;

        foreach (var session in sessions.Values)
            session.Disconnect();

        return true;
    }
    #endregion

    #region Session finding
    /// <summary>
    /// Attempts to find a session by its unique Id.
    /// </summary>
    /// <param name="id">The session Id to search for.</param>
    /// <returns>The SessionTransport instance if found; otherwise, null.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public SessionTransport? FindSession(long id)
    {
        // Returns null for an unknown id.
        sessions.TryGetValue(id, out SessionTransport? transport);
        return transport;
    }
    #endregion

    #region Session management methods
    /// <summary>
    /// Registers a new session by assigning it a unique Id and adding it to the session dictionary.
    /// This method is called internally when a successful accept operation occurs.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void RegisterSession(SessionTransport session)
    {
        // Ids start at 1 because the counter starts at 0, and increase per server instance.
        session.SessionInfo.Id = NextId();
        sessions.TryAdd(session.SessionInfo.Id, session);
    }

    /// <summary>
    /// Removes a session from this server. This is called internally when a session disconnects.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void UnregisterSession(long id)
    {
        // Removing an id that is not present is a no-op.
        sessions.TryRemove(id, out _);
    }
    #endregion
    #region Multicasting

    /// <summary>
    /// Sends data to all connected sessions asynchronously.
    /// </summary>
    /// <param name="data">The data to be sent to all sessions.</param>
    /// <returns>True if the multicast was initiated successfully; otherwise, false.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public virtual bool Multicast<T>(ReadOnlySpan<T> data) where T : unmanaged
    {
        if (!IsStarted)
            return false;

        // Empty data sends nothing and returns false.
        if (data.IsEmpty)
            return false;

        // Iterates a snapshot of the sessions and ignores each SendAsync result, so true only
        // means the sends were issued.
        foreach (var session in sessions.Values)
            session.SendAsync(data);
        
        return true;
    }
    #endregion

    #region Event notification methods

    /// <summary>
    /// This is a template method that is called whenever the server is in a "Starting..." state.
    /// Override if you would like to provide specific behavior.
    /// </summary>
    protected virtual void OnStarting()
    {
    }

    /// <summary>
    /// This is a template method that is called when the server has successfully "Started".
    /// Override if you would like to provide specific behavior.
    /// </summary>
    protected virtual void OnStarted()
    {
        Console.WriteLine("Started");
    }

    /// <summary>
    /// This is a template method that is called whenever the server is in a "Stopping..." state.
    /// Override if you would like to provide specific behavior.
    /// </summary>
    protected virtual void OnStopping()
    {
    }

    /// <summary>
    /// This is a template method that is called when the server has successfully "Stopped".
    /// Override if you would like to provide specific behavior.
    /// </summary>
    protected virtual void OnStopped()
    {
        Console.WriteLine("Stopped");
    }

    /// <summary>
    /// This is a template method that is called before a client connection attempt.
    /// Override if you would like to provide specific behavior.
    /// </summary>
    /// <param name="session">The session requesting connection.</param>
    protected virtual void OnConnecting(SessionTransport session)
    {
    }

    /// <summary>
    /// This is a template method that is called when a client has "Connected".
    /// Override if you would like to provide specific behavior.
    /// </summary>
    /// <param name="session">The session that connected.</param>
    protected virtual void OnConnected(SessionTransport session)
    {
    }

    /// <summary>
    /// This is a template method that is called before the session handshake.
    /// Override if you would like to provide specific behavior.
    /// </summary>
    /// <param name="session">The session about to handshake.</param>
    protected virtual void OnHandshaking(SessionTransport session)
    {
    }

    /// <summary>
    /// This is a template method that is called when the session handshake has completed.
    /// Override if you would like to provide specific behavior.
    /// </summary>
    /// <param name="session">The session that completed the handshake.</param>
    protected virtual void OnHandshaked(SessionTransport session)
    {
    }

    /// <summary>
    /// This is a template method that is called when a client is going to disconnect.
    /// Override if you would like to provide specific behavior.
    /// </summary>
    /// <param name="session">The session that is disconnecting.</param>
    protected virtual void OnDisconnecting(SessionTransport session)
    {
    }

    /// <summary>
    /// This is a template method that is called when a client has "Disconnected".
    /// Override if you would like to provide specific behavior.
    /// </summary>
    /// <param name="session">The session that was disconnected.</param>
    protected virtual void OnDisconnected(SessionTransport session)
    {
    }

    /// <summary>
    /// This is a template method that is called when the server encounters an error.
    /// Override if you would like to provide specific behavior.
    /// </summary>
    /// <param name="error">A SocketError code indicating the specific error encountered during the server operation.</param>
    protected virtual void OnError(SocketError error)
    {
    }
    #endregion
    #region Event propagation methods
    
    /// <summary>
    /// These forward session lifecycle events to the protected hooks that subclasses override.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void NotifyConnecting(SessionTransport session) => 
        OnConnecting(session);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void NotifyConnected(SessionTransport session) => 
        OnConnected(session);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void NotifyHandshaking(SessionTransport session) => 
        OnHandshaking(session);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void NotifyHandshaked(SessionTransport session) => 
        OnHandshaked(session);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void NotifyDisconnecting(SessionTransport session) => 
        OnDisconnecting(session);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void NotifyDisconnected(SessionTransport session)
    {
        // The session leaves the dictionary before the hook runs, so OnDisconnected already sees
        // it gone from ConnectedSessions.
        UnregisterSession(session.SessionInfo.Id);
        OnDisconnected(session);
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void HandleSocketError(SocketError e)
    {
        // Normal disconnect and shutdown codes are swallowed; only other errors reach OnError.
        if (e is SocketError.ConnectionAborted or SocketError.ConnectionRefused or SocketError.ConnectionReset or SocketError.OperationAborted or SocketError.Shutdown)
            return;
        
        OnError(e);
    }
    public bool IsDisposed
    {
        get;
        private set;
    }
    /// <summary>
    /// Gets a value indicating whether the underlying listening socket has been disposed.
    /// </summary>
    public bool IsSocketDisposed
    {
        // Defaults to true, so completions arriving before the first Start are treated as aborted.
        get;
        internal set;
    } = true;
    #endregion

    #region Dispose pattern implementation
    /// <summary>
    /// Stops the server and removes it from the dictionary of active servers.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Performs the actual resource release logic.
    /// </summary>
    /// <param name="disposingManagedResources">Indicates whether this method is called from Dispose() (true) or from a finalizer (false).</param>
    protected virtual void Dispose(bool disposingManagedResources)
    {
        // Skip if the server transport has already been disposed.
        if (IsDisposed)
            return;
        
        // Only the explicit Dispose path stops the server and leaves the registry. Removal is by
        // port alone, so whichever server currently holds that key is removed.
        if (disposingManagedResources)
        {
            Stop();
            Servers.TryRemove(ServerInfo.Port, out _);
        }

        // Also set on the finalizer path, so a later Dispose call does nothing.
        IsDisposed = true;
    }

    /// <summary>
    /// Session id counter, updated only through Interlocked.Increment in NextId.
    /// </summary>
    private long _lastSessionId;
    private Buffer _serverInfoBuffer;

    /// <summary>
    /// Process-wide registry of servers keyed by constructor port.
    /// </summary>
    public static readonly ConcurrentDictionary<int, ServerTransport?> Servers = new();
    #endregion
}
