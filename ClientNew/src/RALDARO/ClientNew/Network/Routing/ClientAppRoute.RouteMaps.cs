/*
 * Holds the static lookup state for client routing: one case-sensitive, UTF-8 keyed map of
 * RouteEntry values per verb (including a non-HTTP MSG verb), plus one shared static slot per
 * middleware and per handler type. A RouteEntry carries either a synchronous or an asynchronous
 * invoker that takes an IRoutable and a SessionTransport, and its IsAsync flag tells which one to
 * call.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ElleVia.Contract;
using ElleVia.FrameWork;
using ElleVia.NetCoreServer.Transport.Core;
using ElleVia.Platforms;
using ElleVia.Platforms.Attributes;
using ElleVia.Platforms.Middlewares;
using ElleVia.Symmetry.View;
using ElleVia.Utf8;
using RALDARO.ClientNew.Network.Handlers;

namespace RALDARO.ClientNew.Network.Routing;
using Task = System.Threading.Tasks.Task;

public static partial class ClientAppRoute
{
    /// <summary>
    /// With ignoreCase false, keys must match byte for byte, so a path that differs only in letter
    /// case is a miss in these maps.
    /// </summary>
    private static readonly Utf8Map<RouteEntry> s_map_DELETE = new Utf8Map<RouteEntry>(ignoreCase: false);
    private static readonly Utf8Map<RouteEntry> s_map_GET = new Utf8Map<RouteEntry>(ignoreCase: false);
    private static readonly Utf8Map<RouteEntry> s_map_HEAD = new Utf8Map<RouteEntry>(ignoreCase: false);
    private static readonly Utf8Map<RouteEntry> s_map_MSG = new Utf8Map<RouteEntry>(ignoreCase: false);
    private static readonly Utf8Map<RouteEntry> s_map_OPTIONS = new Utf8Map<RouteEntry>(ignoreCase: false);
    private static readonly Utf8Map<RouteEntry> s_map_POST = new Utf8Map<RouteEntry>(ignoreCase: false);
    private static readonly Utf8Map<RouteEntry> s_map_PUT = new Utf8Map<RouteEntry>(ignoreCase: false);
    private static readonly Utf8Map<RouteEntry> s_map_TRACE = new Utf8Map<RouteEntry>(ignoreCase: false);

    internal sealed class RouteEntry
    {
        public System.Action<IRoutable, SessionTransport> SyncInvoker { [MethodImpl(MethodImplOptions.AggressiveInlining)] get; init; }
        public Func<IRoutable, SessionTransport, Task> AsyncInvoker { [MethodImpl(MethodImplOptions.AggressiveInlining)] get; init; }
        /// <summary>
        /// IsAsync must be set at initialization while both invokers are optional, so the invoker
        /// matching this flag is the one to set, and the other may stay null.
        /// </summary>
        public required bool IsAsync { [MethodImpl(MethodImplOptions.AggressiveInlining)] get; init; }

    }

    /// <summary>
    /// Middleware and handler instances are single static slots shared by every route and session,
    /// and each starts as null.
    /// </summary>
    private static FirewallMiddleware _mw_ElleVia_Platforms_Middlewares_FirewallMiddleware = null;
    private static RateLimitMiddleware _mw_ElleVia_Platforms_Middlewares_RateLimitMiddleware = null;
    private static SessionMiddleware _mw_ElleVia_Platforms_Middlewares_SessionMiddleware = null;
    private static AuthClientHandler _h_RALDARO_ClientNew_Network_Handlers_AuthClientHandler = null;
    private static ChatClientHandler _h_RALDARO_ClientNew_Network_Handlers_ChatClientHandler = null;
    private static ClanClientHandler _h_RALDARO_ClientNew_Network_Handlers_ClanClientHandler = null;
    private static CombatClientHandler _h_RALDARO_ClientNew_Network_Handlers_CombatClientHandler = null;
    private static ItemClientHandler _h_RALDARO_ClientNew_Network_Handlers_ItemClientHandler = null;
    private static MapClientHandler _h_RALDARO_ClientNew_Network_Handlers_MapClientHandler = null;
    private static NpcClientHandler _h_RALDARO_ClientNew_Network_Handlers_NpcClientHandler = null;
    private static PlayerClientHandler _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler = null;
    private static SystemClientHandler _h_RALDARO_ClientNew_Network_Handlers_SystemClientHandler = null;

}
