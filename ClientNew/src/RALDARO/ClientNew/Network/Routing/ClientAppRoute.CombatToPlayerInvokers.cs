/*
 * Forwards incoming messages to the combat, item, map, NPC and player client handlers, with one
 * private static route for each handler method. Every route has the same shape. It takes the
 * message as IRoutable and the connection as SessionTransport, narrows them to CmdModel and
 * RaldaroClientTransport, and passes them, session first, to the HandleCmd method of the same name
 * on that handler's _h_ member. Routes keep no state and return nothing, so every effect comes
 * from the handler. Routes are grouped by handler type, and within each group they are ordered by
 * the signed value of the suffix.
 */
using System.Runtime.CompilerServices;
using ElleVia.Contract;
using ElleVia.NetCoreServer.Transport.Core;
using RALDARO.ClientNew.Network.Core;
using RALDARO.ClientNew.Network.Handlers;

namespace RALDARO.ClientNew.Network.Routing;

public static partial class ClientAppRoute
{
    /// <summary>
    /// The AggressiveInlining hint asks the JIT to fold this thin wrapper into a direct caller, so
    /// the route costs little more than the handler call itself. It is only a hint, and a call made
    /// through a delegate is not inlined. Because the method is private, only members of
    /// ClientAppRoute can call it or take it as a delegate.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_CombatClientHandler_HandleCmd_Minus18(IRoutable data, SessionTransport session)
    {
        // Both casts are explicit reference casts. A session that is not an
        // RaldaroClientTransport, or data that is not a CmdModel, throws InvalidCastException
        // here, before the handler runs. A null on either side gets through the cast unchanged, so
        // the handler receives null and has to deal with it. Nothing is caught, so any exception
        // from the handler reaches whoever called the route.
        _h_RALDARO_ClientNew_Network_Handlers_CombatClientHandler.HandleCmd_Minus18((RaldaroClientTransport)session, (CmdModel)data);
    }

    /// <summary>
    /// Each route name repeats the handler type and the handler method name. Renaming a handler
    /// method means changing this call, and the route name along with it, so that the two still
    /// match.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_CombatClientHandler_HandleCmd_Minus17(IRoutable data, SessionTransport session)
    {
        // The argument order flips here. The route takes data and then session, while the handler
        // call gets the cast session first and the cast data second. Keep that order when adding a
        // route so that each cast lines up with the handler parameter it feeds.
        _h_RALDARO_ClientNew_Network_Handlers_CombatClientHandler.HandleCmd_Minus17((RaldaroClientTransport)session, (CmdModel)data);
    }

    /// <summary>
    /// Minus4 comes after Minus17 and before 18 because the group is sorted by signed value. A new
    /// combat route belongs at its numeric place in that order.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_CombatClientHandler_HandleCmd_Minus4(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_CombatClientHandler.HandleCmd_Minus4((RaldaroClientTransport)session, (CmdModel)data);
    }

    /// <summary>
    /// This is the first combat route with a non-negative suffix. Every negative suffix in the
    /// group comes before it.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_CombatClientHandler_HandleCmd_18(IRoutable data, SessionTransport session)
    {
        // HandleCmd_18 and HandleCmd_Minus18 above are separate handler methods that only the
        // Minus prefix tells apart. Both take the same cast types, so calling the wrong one
        // compiles and runs without any error.
        _h_RALDARO_ClientNew_Network_Handlers_CombatClientHandler.HandleCmd_18((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_CombatClientHandler_HandleCmd_19(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_CombatClientHandler.HandleCmd_19((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_CombatClientHandler_HandleCmd_43(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_CombatClientHandler.HandleCmd_43((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_CombatClientHandler_HandleCmd_54(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_CombatClientHandler.HandleCmd_54((RaldaroClientTransport)session, (CmdModel)data);
    }

    /// <summary>
    /// The 100 to 102 routes have the same shape as the rest. Nothing in the route checks which
    /// command a CmdModel carries, so the dispatch that picks this method decides that alone.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_CombatClientHandler_HandleCmd_100(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_CombatClientHandler.HandleCmd_100((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_CombatClientHandler_HandleCmd_101(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_CombatClientHandler.HandleCmd_101((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_CombatClientHandler_HandleCmd_102(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_CombatClientHandler.HandleCmd_102((RaldaroClientTransport)session, (CmdModel)data);
    }

    /// <summary>
    /// The item group starts here. It calls through the _h_ member for ItemClientHandler, not the
    /// combat one. Every group reaches its handler type through its own member, so a route copied
    /// from another group needs both the member and the method name changed.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_ItemClientHandler_HandleCmd_Minus89(IRoutable data, SessionTransport session)
    {
        // Like every route, this passes the cast objects straight through. Whatever state the
        // CmdModel holds reaches ItemClientHandler unchanged.
        _h_RALDARO_ClientNew_Network_Handlers_ItemClientHandler.HandleCmd_Minus89((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_ItemClientHandler_HandleCmd_Minus88(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_ItemClientHandler.HandleCmd_Minus88((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_ItemClientHandler_HandleCmd_Minus86(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_ItemClientHandler.HandleCmd_Minus86((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_ItemClientHandler_HandleCmd_Minus85(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_ItemClientHandler.HandleCmd_Minus85((RaldaroClientTransport)session, (CmdModel)data);
    }

    /// <summary>
    /// The item group jumps from Minus85 to Minus37. These routes follow only the handler methods
    /// that exist, not a continuous range.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_ItemClientHandler_HandleCmd_Minus37(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_ItemClientHandler.HandleCmd_Minus37((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_ItemClientHandler_HandleCmd_Minus35(IRoutable data, SessionTransport session)
    {
        // This is the last item route, and it forwards to HandleCmd_Minus35 on ItemClientHandler.
        _h_RALDARO_ClientNew_Network_Handlers_ItemClientHandler.HandleCmd_Minus35((RaldaroClientTransport)session, (CmdModel)data);
    }

    /// <summary>
    /// The map group starts here and is the largest group. Its routes all call the _h_ member for
    /// MapClientHandler.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_MapClientHandler_HandleCmd_Minus84(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_MapClientHandler.HandleCmd_Minus84((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_MapClientHandler_HandleCmd_Minus82(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_MapClientHandler.HandleCmd_Minus82((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_MapClientHandler_HandleCmd_Minus81(IRoutable data, SessionTransport session)
    {
        // Minus81 and Minus80 sit next to each other. Mixing up such close names routes the
        // message to the wrong map handler without any cast failure.
        _h_RALDARO_ClientNew_Network_Handlers_MapClientHandler.HandleCmd_Minus81((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_MapClientHandler_HandleCmd_Minus80(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_MapClientHandler.HandleCmd_Minus80((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_MapClientHandler_HandleCmd_Minus76(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_MapClientHandler.HandleCmd_Minus76((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_MapClientHandler_HandleCmd_Minus75(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_MapClientHandler.HandleCmd_Minus75((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_MapClientHandler_HandleCmd_Minus73(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_MapClientHandler.HandleCmd_Minus73((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_MapClientHandler_HandleCmd_Minus70(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_MapClientHandler.HandleCmd_Minus70((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_MapClientHandler_HandleCmd_Minus69(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_MapClientHandler.HandleCmd_Minus69((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_MapClientHandler_HandleCmd_Minus68(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_MapClientHandler.HandleCmd_Minus68((RaldaroClientTransport)session, (CmdModel)data);
    }

    /// <summary>
    /// HandleCmd_Minus51 and HandleCmd_Minus50 follow the same pattern. Only the target method
    /// differs between neighbouring routes.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_MapClientHandler_HandleCmd_Minus51(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_MapClientHandler.HandleCmd_Minus51((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_MapClientHandler_HandleCmd_Minus50(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_MapClientHandler.HandleCmd_Minus50((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_MapClientHandler_HandleCmd_Minus28(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_MapClientHandler.HandleCmd_Minus28((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_MapClientHandler_HandleCmd_Minus24(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_MapClientHandler.HandleCmd_Minus24((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_MapClientHandler_HandleCmd_Minus22(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_MapClientHandler.HandleCmd_Minus22((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_MapClientHandler_HandleCmd_Minus21(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_MapClientHandler.HandleCmd_Minus21((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_MapClientHandler_HandleCmd_Minus20(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_MapClientHandler.HandleCmd_Minus20((RaldaroClientTransport)session, (CmdModel)data);
    }

    /// <summary>
    /// This is the first non-negative map route, with the same signed ordering as in the combat
    /// group.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_MapClientHandler_HandleCmd_6(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_MapClientHandler.HandleCmd_6((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_MapClientHandler_HandleCmd_38(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_MapClientHandler.HandleCmd_38((RaldaroClientTransport)session, (CmdModel)data);
    }

    /// <summary>
    /// HandleCmd_126_NpcChat is routed to MapClientHandler, not NpcClientHandler, despite the
    /// NpcChat in its name. Moving this route into the NPC group would also mean changing the
    /// handler member and method it calls.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_MapClientHandler_HandleCmd_126_NpcChat(IRoutable data, SessionTransport session)
    {
        // The extra _NpcChat part of the name is used exactly as the handler method spells it.
        _h_RALDARO_ClientNew_Network_Handlers_MapClientHandler.HandleCmd_126_NpcChat((RaldaroClientTransport)session, (CmdModel)data);
    }

    /// <summary>
    /// The NPC group starts here. Its routes call the _h_ member for NpcClientHandler.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_NpcClientHandler_HandleCmd_Minus96(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_NpcClientHandler.HandleCmd_Minus96((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_NpcClientHandler_HandleCmd_32(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_NpcClientHandler.HandleCmd_32((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_NpcClientHandler_HandleCmd_33(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_NpcClientHandler.HandleCmd_33((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_NpcClientHandler_HandleCmd_39(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_NpcClientHandler.HandleCmd_39((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_NpcClientHandler_HandleCmd_40(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_NpcClientHandler.HandleCmd_40((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_NpcClientHandler_HandleCmd_41(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_NpcClientHandler.HandleCmd_41((RaldaroClientTransport)session, (CmdModel)data);
    }

    /// <summary>
    /// HandleCmd_96 and the earlier HandleCmd_Minus96 are different methods on the same NPC
    /// handler. Only the Minus prefix separates the two routes.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_NpcClientHandler_HandleCmd_96(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_NpcClientHandler.HandleCmd_96((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_NpcClientHandler_HandleCmd_97(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_NpcClientHandler.HandleCmd_97((RaldaroClientTransport)session, (CmdModel)data);
    }

    /// <summary>
    /// The player group starts here and calls the _h_ member for PlayerClientHandler. Its suffixes
    /// are all negative, running from Minus128 up to Minus93.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_PlayerClientHandler_HandleCmd_Minus128(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler.HandleCmd_Minus128((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_PlayerClientHandler_HandleCmd_Minus119(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler.HandleCmd_Minus119((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_PlayerClientHandler_HandleCmd_Minus109(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler.HandleCmd_Minus109((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_PlayerClientHandler_HandleCmd_Minus107(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler.HandleCmd_Minus107((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_PlayerClientHandler_HandleCmd_Minus106(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler.HandleCmd_Minus106((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_PlayerClientHandler_HandleCmd_Minus105(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler.HandleCmd_Minus105((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_PlayerClientHandler_HandleCmd_Minus103(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler.HandleCmd_Minus103((RaldaroClientTransport)session, (CmdModel)data);
    }

    /// <summary>
    /// HandleCmd_Minus102 here and HandleCmd_102 in the combat group live on different handler
    /// types. The handler type named in the route must match the _h_ member that the route calls.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_PlayerClientHandler_HandleCmd_Minus102(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler.HandleCmd_Minus102((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_PlayerClientHandler_HandleCmd_Minus99(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler.HandleCmd_Minus99((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_PlayerClientHandler_HandleCmd_Minus95(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler.HandleCmd_Minus95((RaldaroClientTransport)session, (CmdModel)data);
    }

    /// <summary>
    /// This is the last route, and it forwards to HandleCmd_Minus93 with the same casts and
    /// argument order as every other route.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_PlayerClientHandler_HandleCmd_Minus93(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler.HandleCmd_Minus93((RaldaroClientTransport)session, (CmdModel)data);
    }

}
