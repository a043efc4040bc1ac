/*
 * Dispatches an incoming routable message to a handler chosen by its method token and URL path.
 * Route cuts the query string from the raw UTF-8 URL and trims trailing slashes. It then asks
 * ResolveRouteByMethod for an entry from the static table for that method, and calls the entry's
 * sync or async invoker. Any exception raised during that call is logged and swallowed. Route only
 * reads the per-method tables and handler fields; it never changes them. The private wrappers at
 * the bottom adapt auth, chat, clan and combat handler methods to the (IRoutable,
 * SessionTransport) shape that invokers are called with.
 */
using ElleVia.Utf8;
using ElleVia.Platforms.Attributes;
using RALDARO.ClientNew.Network.Core;
using RALDARO.ClientNew.Network.Handlers;
using System.Runtime.CompilerServices;
using System.Text;
using ElleVia.Contract;
using ElleVia.NetCoreServer.Transport.Core;

namespace RALDARO.ClientNew.Network.Routing;
public static partial class ClientAppRoute
{
    /// <summary>
    /// Route returns without doing anything, and without logging, in three cases: data is null, the
    /// method token is not recognised, or the path has no entry. Only failures raised while
    /// invoking a matched entry are logged, and nothing is ever rethrown to the caller. So a
    /// message that reaches no handler leaves no trace here.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Route(IRoutable data, SessionTransport session)
    {
        if (data is null)
            return;
        // The URL stays as raw bytes and is never decoded or percent-unescaped, so the lookup key
        // must match the table's bytes exactly, case included.
        ReadOnlySpan<byte> rawUrl = data.UrlRoute;
        // Only the first '?' splits the URL, and everything after it is left out of the lookup
        // key, including any later '?'. For example, "/chat/send?x=1?y" gives the path
        // "/chat/send". A URL with no '?' is used whole.
        var qIndex = rawUrl.IndexOf((byte)'?');
        var path = qIndex >= 0
            ? rawUrl[..qIndex]
            : rawUrl;


        // Strips every trailing slash but never shortens the path below one byte, so the root "/"
        // survives. For example, "/clan/list//" becomes "/clan/list" after two passes, and "///"
        // becomes "/". An empty path skips the loop and is looked up as empty.
        while (path.Length > 1 && path[^1] == (byte)'/')
            path = path[..^1];

        // Slicing a span creates a view and does not copy, so the key passed here is a window into
        // the original UrlRoute bytes.
        var routes = ResolveRouteByMethod(data.MethodRoute, path);

        // An unknown method and an unknown path both arrive here as null, so the two cases can't
        // be told apart at this point.
        if (routes is null)
            return;
        try
        {
            // IsAsync alone decides which invoker is used; the other invoker is never read, even
            // if it is set.
            if (routes.IsAsync)
            {
                // The null check throws inside the try, so a half-filled entry is logged through
                // the same catch as a handler failure. The message names the missing member.
                if (routes.AsyncInvoker is null) throw new NullReferenceException($"{nameof(routes.AsyncInvoker)} is null");
                // Whatever this call returns is not awaited or kept here. The catch therefore sees
                // only exceptions thrown during the call itself, and a failure that surfaces later
                // is not logged by Route.
                routes.AsyncInvoker(data, session);
            }
            else
            {
                if (routes.SyncInvoker is null) throw new NullReferenceException($"{nameof(routes.SyncInvoker)} is null");
                routes.SyncInvoker(data, session);
            }
        }
        catch (Exception ex)
        {
            // The message decodes the method and the full original UrlRoute, query included, not
            // the trimmed path that was looked up. This lets the logged URL differ from the key,
            // for example "/a/?q=1" against "/a". Decoding happens only on this failure path, and
            // Route then returns normally.
            ElleVia.Platforms.Core.Obvitia.Error<char>($"Error executing route [{Encoding.UTF8.GetString(data.MethodRoute)} {Encoding.UTF8.GetString(data.UrlRoute)}]: {ex}", null);
        }
    }
    /// <summary>
    /// Compares the method bytes exactly against eight fixed tokens, in order, and the first match
    /// decides which table is searched. The comparison is case-sensitive and length-exact, so
    /// "get", "GET " and an empty method all fall through to null. Each token has its own table, so
    /// the same path under two methods needs two separate entries.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static RouteEntry ResolveRouteByMethod(ReadOnlySpan<byte> method, ReadOnlySpan<byte> path)
    {
        if (method.SequenceEqual("DELETE"u8))
        {
            // A miss in TryGetValue yields null, the same result as an unrecognised method. The
            // callers below follow the same pattern for every token.
            return s_map_DELETE.TryGetValue(path, out var entry) ? entry : null;
        }
        if (method.SequenceEqual("GET"u8))
        {
            return s_map_GET.TryGetValue(path, out var entry) ? entry : null;
        }
        if (method.SequenceEqual("HEAD"u8))
        {
            return s_map_HEAD.TryGetValue(path, out var entry) ? entry : null;
        }
        // MSG is not an HTTP verb, but it is resolved the same way as the HTTP methods, through
        // its own table keyed by path.
        if (method.SequenceEqual("MSG"u8))
        {
            return s_map_MSG.TryGetValue(path, out var entry) ? entry : null;
        }
        if (method.SequenceEqual("OPTIONS"u8))
        {
            return s_map_OPTIONS.TryGetValue(path, out var entry) ? entry : null;
        }
        if (method.SequenceEqual("POST"u8))
        {
            return s_map_POST.TryGetValue(path, out var entry) ? entry : null;
        }
        if (method.SequenceEqual("PUT"u8))
        {
            return s_map_PUT.TryGetValue(path, out var entry) ? entry : null;
        }
        if (method.SequenceEqual("TRACE"u8))
        {
            return s_map_TRACE.TryGetValue(path, out var entry) ? entry : null;
        }
        // Reached by any method outside the eight tokens. Route treats this null as "no route" and
        // returns silently.
        return null;
    }

    /// <summary>
    /// Each wrapper adapts one handler method to the (IRoutable, SessionTransport) invoker shape.
    /// The direct casts throw InvalidCastException if the session is not an RaldaroClientTransport
    /// or the data is not a CmdModel. Route catches and logs that like any handler failure.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_AuthClientHandler_HandleCmd_Minus127(IRoutable data, SessionTransport session) => _h_RALDARO_ClientNew_Network_Handlers_AuthClientHandler.HandleCmd_Minus127((RaldaroClientTransport)session, (CmdModel)data);

    /// <summary>
    /// This continues the auth wrappers described above. Each name's numeric suffix is the same
    /// suffix as the handler method it calls, so a renamed handler method must be renamed here too.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_AuthClientHandler_HandleCmd_Minus125(IRoutable data, SessionTransport session) => _h_RALDARO_ClientNew_Network_Handlers_AuthClientHandler.HandleCmd_Minus125((RaldaroClientTransport)session, (CmdModel)data);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_AuthClientHandler_HandleCmd_Minus122(IRoutable data, SessionTransport session) => _h_RALDARO_ClientNew_Network_Handlers_AuthClientHandler.HandleCmd_Minus122((RaldaroClientTransport)session, (CmdModel)data);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_AuthClientHandler_HandleCmd_Minus121(IRoutable data, SessionTransport session) => _h_RALDARO_ClientNew_Network_Handlers_AuthClientHandler.HandleCmd_Minus121((RaldaroClientTransport)session, (CmdModel)data);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_AuthClientHandler_HandleCmd_Minus120(IRoutable data, SessionTransport session) => _h_RALDARO_ClientNew_Network_Handlers_AuthClientHandler.HandleCmd_Minus120((RaldaroClientTransport)session, (CmdModel)data);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_AuthClientHandler_HandleCmd_Minus111(IRoutable data, SessionTransport session) => _h_RALDARO_ClientNew_Network_Handlers_AuthClientHandler.HandleCmd_Minus111((RaldaroClientTransport)session, (CmdModel)data);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_AuthClientHandler_HandleCmd_Minus110(IRoutable data, SessionTransport session) => _h_RALDARO_ClientNew_Network_Handlers_AuthClientHandler.HandleCmd_Minus110((RaldaroClientTransport)session, (CmdModel)data);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_AuthClientHandler_HandleCmd_Minus101(IRoutable data, SessionTransport session) => _h_RALDARO_ClientNew_Network_Handlers_AuthClientHandler.HandleCmd_Minus101((RaldaroClientTransport)session, (CmdModel)data);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_AuthClientHandler_HandleCmd_Minus87(IRoutable data, SessionTransport session) => _h_RALDARO_ClientNew_Network_Handlers_AuthClientHandler.HandleCmd_Minus87((RaldaroClientTransport)session, (CmdModel)data);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_AuthClientHandler_HandleCmd_Minus74(IRoutable data, SessionTransport session) => _h_RALDARO_ClientNew_Network_Handlers_AuthClientHandler.HandleCmd_Minus74((RaldaroClientTransport)session, (CmdModel)data);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_AuthClientHandler_HandleCmd_Minus36(IRoutable data, SessionTransport session) => _h_RALDARO_ClientNew_Network_Handlers_AuthClientHandler.HandleCmd_Minus36((RaldaroClientTransport)session, (CmdModel)data);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_AuthClientHandler_HandleCmd_Minus29(IRoutable data, SessionTransport session) => _h_RALDARO_ClientNew_Network_Handlers_AuthClientHandler.HandleCmd_Minus29((RaldaroClientTransport)session, (CmdModel)data);

    /// <summary>
    /// Same shape as its neighbours. Names with a Minus prefix and plain numeric names differ only
    /// in the handler method they forward to.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_AuthClientHandler_HandleCmd_0(IRoutable data, SessionTransport session) => _h_RALDARO_ClientNew_Network_Handlers_AuthClientHandler.HandleCmd_0((RaldaroClientTransport)session, (CmdModel)data);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_AuthClientHandler_HandleCmd_2(IRoutable data, SessionTransport session) => _h_RALDARO_ClientNew_Network_Handlers_AuthClientHandler.HandleCmd_2((RaldaroClientTransport)session, (CmdModel)data);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_AuthClientHandler_HandleCmd_20(IRoutable data, SessionTransport session) => _h_RALDARO_ClientNew_Network_Handlers_AuthClientHandler.HandleCmd_20((RaldaroClientTransport)session, (CmdModel)data);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_AuthClientHandler_HandleCmd_24(IRoutable data, SessionTransport session) => _h_RALDARO_ClientNew_Network_Handlers_AuthClientHandler.HandleCmd_24((RaldaroClientTransport)session, (CmdModel)data);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_AuthClientHandler_HandleCmd_48(IRoutable data, SessionTransport session) => _h_RALDARO_ClientNew_Network_Handlers_AuthClientHandler.HandleCmd_48((RaldaroClientTransport)session, (CmdModel)data);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_AuthClientHandler_HandleCmd_121(IRoutable data, SessionTransport session) => _h_RALDARO_ClientNew_Network_Handlers_AuthClientHandler.HandleCmd_121((RaldaroClientTransport)session, (CmdModel)data);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_AuthClientHandler_HandleCmd_122(IRoutable data, SessionTransport session) => _h_RALDARO_ClientNew_Network_Handlers_AuthClientHandler.HandleCmd_122((RaldaroClientTransport)session, (CmdModel)data);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_AuthClientHandler_HandleCmd_124(IRoutable data, SessionTransport session) => _h_RALDARO_ClientNew_Network_Handlers_AuthClientHandler.HandleCmd_124((RaldaroClientTransport)session, (CmdModel)data);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_AuthClientHandler_HandleCmd_125(IRoutable data, SessionTransport session) => _h_RALDARO_ClientNew_Network_Handlers_AuthClientHandler.HandleCmd_125((RaldaroClientTransport)session, (CmdModel)data);

    /// <summary>
    /// From here on, the wrappers forward to the chat handler field instead of the auth one. The
    /// session and data casts are the same, so a wrong session or data type fails in the same way
    /// and is logged by Route.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_ChatClientHandler_HandleCmd_Minus61(IRoutable data, SessionTransport session) => _h_RALDARO_ClientNew_Network_Handlers_ChatClientHandler.HandleCmd_Minus61((RaldaroClientTransport)session, (CmdModel)data);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_ChatClientHandler_HandleCmd_44(IRoutable data, SessionTransport session) => _h_RALDARO_ClientNew_Network_Handlers_ChatClientHandler.HandleCmd_44((RaldaroClientTransport)session, (CmdModel)data);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_ChatClientHandler_HandleCmd_45(IRoutable data, SessionTransport session) => _h_RALDARO_ClientNew_Network_Handlers_ChatClientHandler.HandleCmd_45((RaldaroClientTransport)session, (CmdModel)data);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_ChatClientHandler_HandleCmd_46(IRoutable data, SessionTransport session) => _h_RALDARO_ClientNew_Network_Handlers_ChatClientHandler.HandleCmd_46((RaldaroClientTransport)session, (CmdModel)data);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_ChatClientHandler_HandleCmd_92(IRoutable data, SessionTransport session) => _h_RALDARO_ClientNew_Network_Handlers_ChatClientHandler.HandleCmd_92((RaldaroClientTransport)session, (CmdModel)data);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_ChatClientHandler_HandleCmd_93(IRoutable data, SessionTransport session) => _h_RALDARO_ClientNew_Network_Handlers_ChatClientHandler.HandleCmd_93((RaldaroClientTransport)session, (CmdModel)data);

    /// <summary>
    /// The clan wrappers start here. They follow the identical forwarding pattern, only targeting
    /// the clan handler field.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_ClanClientHandler_HandleCmd_Minus53(IRoutable data, SessionTransport session) => _h_RALDARO_ClientNew_Network_Handlers_ClanClientHandler.HandleCmd_Minus53((RaldaroClientTransport)session, (CmdModel)data);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_ClanClientHandler_HandleCmd_Minus52(IRoutable data, SessionTransport session) => _h_RALDARO_ClientNew_Network_Handlers_ClanClientHandler.HandleCmd_Minus52((RaldaroClientTransport)session, (CmdModel)data);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_ClanClientHandler_HandleCmd_Minus48(IRoutable data, SessionTransport session) => _h_RALDARO_ClientNew_Network_Handlers_ClanClientHandler.HandleCmd_Minus48((RaldaroClientTransport)session, (CmdModel)data);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_ClanClientHandler_HandleCmd_Minus47(IRoutable data, SessionTransport session) => _h_RALDARO_ClientNew_Network_Handlers_ClanClientHandler.HandleCmd_Minus47((RaldaroClientTransport)session, (CmdModel)data);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_ClanClientHandler_HandleCmd_Minus46(IRoutable data, SessionTransport session) => _h_RALDARO_ClientNew_Network_Handlers_ClanClientHandler.HandleCmd_Minus46((RaldaroClientTransport)session, (CmdModel)data);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_ClanClientHandler_HandleCmd_50(IRoutable data, SessionTransport session) => _h_RALDARO_ClientNew_Network_Handlers_ClanClientHandler.HandleCmd_50((RaldaroClientTransport)session, (CmdModel)data);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_ClanClientHandler_HandleCmd_51(IRoutable data, SessionTransport session) => _h_RALDARO_ClientNew_Network_Handlers_ClanClientHandler.HandleCmd_51((RaldaroClientTransport)session, (CmdModel)data);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_ClanClientHandler_HandleCmd_52(IRoutable data, SessionTransport session) => _h_RALDARO_ClientNew_Network_Handlers_ClanClientHandler.HandleCmd_52((RaldaroClientTransport)session, (CmdModel)data);

    /// <summary>
    /// The combat wrappers start here and run to the end of the class. Each one forwards one
    /// command to the combat handler field with the same casts.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_CombatClientHandler_HandleCmd_Minus126(IRoutable data, SessionTransport session) => _h_RALDARO_ClientNew_Network_Handlers_CombatClientHandler.HandleCmd_Minus126((RaldaroClientTransport)session, (CmdModel)data);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_CombatClientHandler_HandleCmd_Minus124(IRoutable data, SessionTransport session) => _h_RALDARO_ClientNew_Network_Handlers_CombatClientHandler.HandleCmd_Minus124((RaldaroClientTransport)session, (CmdModel)data);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_CombatClientHandler_HandleCmd_Minus123(IRoutable data, SessionTransport session) => _h_RALDARO_ClientNew_Network_Handlers_CombatClientHandler.HandleCmd_Minus123((RaldaroClientTransport)session, (CmdModel)data);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_CombatClientHandler_HandleCmd_Minus117(IRoutable data, SessionTransport session) => _h_RALDARO_ClientNew_Network_Handlers_CombatClientHandler.HandleCmd_Minus117((RaldaroClientTransport)session, (CmdModel)data);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_CombatClientHandler_HandleCmd_Minus116(IRoutable data, SessionTransport session) => _h_RALDARO_ClientNew_Network_Handlers_CombatClientHandler.HandleCmd_Minus116((RaldaroClientTransport)session, (CmdModel)data);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_CombatClientHandler_HandleCmd_Minus115(IRoutable data, SessionTransport session) => _h_RALDARO_ClientNew_Network_Handlers_CombatClientHandler.HandleCmd_Minus115((RaldaroClientTransport)session, (CmdModel)data);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_CombatClientHandler_HandleCmd_Minus113(IRoutable data, SessionTransport session) => _h_RALDARO_ClientNew_Network_Handlers_CombatClientHandler.HandleCmd_Minus113((RaldaroClientTransport)session, (CmdModel)data);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_CombatClientHandler_HandleCmd_Minus112(IRoutable data, SessionTransport session) => _h_RALDARO_ClientNew_Network_Handlers_CombatClientHandler.HandleCmd_Minus112((RaldaroClientTransport)session, (CmdModel)data);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_CombatClientHandler_HandleCmd_Minus98(IRoutable data, SessionTransport session) => _h_RALDARO_ClientNew_Network_Handlers_CombatClientHandler.HandleCmd_Minus98((RaldaroClientTransport)session, (CmdModel)data);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_CombatClientHandler_HandleCmd_Minus97(IRoutable data, SessionTransport session) => _h_RALDARO_ClientNew_Network_Handlers_CombatClientHandler.HandleCmd_Minus97((RaldaroClientTransport)session, (CmdModel)data);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_CombatClientHandler_HandleCmd_Minus94(IRoutable data, SessionTransport session) => _h_RALDARO_ClientNew_Network_Handlers_CombatClientHandler.HandleCmd_Minus94((RaldaroClientTransport)session, (CmdModel)data);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_CombatClientHandler_HandleCmd_Minus59(IRoutable data, SessionTransport session) => _h_RALDARO_ClientNew_Network_Handlers_CombatClientHandler.HandleCmd_Minus59((RaldaroClientTransport)session, (CmdModel)data);

    /// <summary>
    /// Route always calls invokers as (data, session). Any wrapper added after this one must take
    /// its parameters in that order to fit the invoker shape used above.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_CombatClientHandler_HandleCmd_Minus19(IRoutable data, SessionTransport session) => _h_RALDARO_ClientNew_Network_Handlers_CombatClientHandler.HandleCmd_Minus19((RaldaroClientTransport)session, (CmdModel)data);
}
