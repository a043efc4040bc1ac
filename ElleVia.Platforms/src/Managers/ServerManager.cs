/*
 * Manages network servers from the console. Its own worker thread does nothing each update and
 * runs at the lowest priority. The console commands look up servers in the transport's server
 * table, either by a numeric port key or by a case-insensitive server type name, and start, stop
 * or restart them singly or all together.
 */
using System.Runtime.CompilerServices;
using System.Threading;
using ElleVia.NetCoreServer.Transport.Core;
using ElleVia.Platforms.Attributes;

namespace ElleVia.Platforms.Managers;

[Manager("ServerManager", Order = -2)]
public sealed class ServerManager : ManagerBase
{
    public ServerManager()
    {
        ThreadPriority = ThreadPriority.Lowest;
    }

    /// <summary>
    /// Left empty: the thread only exists so this manager takes part in the start, stop and restart
    /// commands.
    /// </summary>
    protected override void Update()
    {
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [ConsoleCommand("/start server", "Start server by port or name")]
    [ConsoleCommand("start server", "Start server by port or name")]
    [ConsoleCommand("start -s", "Start server by port or name")]
    public static void StartServer(params string[] args)
    {
        if (args.Length == 0) return;

        var arg0 = args[0];

        // A numeric argument is only treated as a port. If no server listens on it, nothing
        // happens and there is no fallback to a name match.
        if (int.TryParse(arg0, out var port))
        {
            if (ServerTransport.Servers.TryGetValue(port, out var srv)) srv.Start();
            return;
        }

        foreach (var srv in ServerTransport.Servers.Values)
        {
            // Unlike the manager commands, only the first server with a matching type name is
            // acted on, then the method returns.
            if (!string.Equals(srv.GetType().Name, arg0, StringComparison.OrdinalIgnoreCase)) continue;
            srv.Start();
            return;
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [ConsoleCommand("/stop server", "Stop server by port or name")]
    [ConsoleCommand("stop server", "Stop server by port or name")]
    [ConsoleCommand("stop -s", "Stop server by port or name")]
    public static void StopServer(params string[] args)
    {
        if (args.Length == 0) return;

        var arg0 = args[0];

        if (int.TryParse(arg0, out var port))
        {
            // Same lookup as StartServer: port first, otherwise the first type-name match.
            if (ServerTransport.Servers.TryGetValue(port, out var srv)) srv.Stop();
            return;
        }

        foreach (var srv in ServerTransport.Servers.Values)
        {
            if (!string.Equals(srv.GetType().Name, arg0, StringComparison.OrdinalIgnoreCase)) continue;
            srv.Stop();
            return;
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [ConsoleCommand("/restart server", "Restart server by port or name")]
    [ConsoleCommand("restart server", "Restart server by port or name")]
    [ConsoleCommand("restart -s", "Restart server by port or name")]
    public static void RestartServer(params string[] args)
    {
        if (args.Length == 0) return;

        var arg0 = args[0];

        if (int.TryParse(arg0, out var port))
        {
            // Same lookup as StartServer, calling Restart on the chosen server.
            if (ServerTransport.Servers.TryGetValue(port, out var srv)) srv.Restart();
            return;
        }

        foreach (var srv in ServerTransport.Servers.Values)
        {
            if (!string.Equals(srv.GetType().Name, arg0, StringComparison.OrdinalIgnoreCase)) continue;
            srv.Restart();
            return;
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [ConsoleCommand("/start servers", "Start servers")]
    [ConsoleCommand("start servers", "Start servers")]
    [ConsoleCommand("start -as", "Start servers")]
    [ConsoleCommand("ss", "Start servers")]
    public static void StartAllServers()
    {
        foreach (var srv in ServerTransport.Servers.Values) srv.Start();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [ConsoleCommand("/stop servers", "Stop servers")]
    [ConsoleCommand("stop servers", "Stop servers")]
    [ConsoleCommand("stop -as", "Stop servers")]
    [ConsoleCommand("xs", "Stop servers")]
    public static void StopAllServers()
    {
        // Stops servers in the table's enumeration order.
        foreach (var srv in ServerTransport.Servers.Values) srv.Stop();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [ConsoleCommand("/restart servers", "Restart servers")]
    [ConsoleCommand("restart servers", "Restart servers")]
    [ConsoleCommand("restart -as", "Restart servers")]
    [ConsoleCommand("rs", "Restart servers")]
    public static void RestartAllServers()
    {
        // Every server is stopped before any is started again.
        StopAllServers();
        StartAllServers();
    }
}
