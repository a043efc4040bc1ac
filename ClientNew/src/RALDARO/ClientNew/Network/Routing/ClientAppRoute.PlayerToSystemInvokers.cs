/*
 * Adapts the routing layer's generic call, an IRoutable payload and a SessionTransport, to the
 * typed handler methods of PlayerClientHandler and SystemClientHandler. Each invoker downcasts the
 * session to RaldaroClientTransport and the payload to CmdModel. It then passes them, transport
 * first, to one method on the handler reached through a matching _h_ member. The invokers keep no
 * state of their own and need no call order; the only thing they share is the _h_ member of their
 * handler class. There are 38 player invokers, from -92 up to 127, and 17 system invokers, from
 * -100 up to 57, each group in ascending order.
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
    /// The routes InitializeRoutes registers for PlayerClientHandler and SystemClientHandler that
    /// the other parts of this class leave out, in the same shape as theirs.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_PlayerClientHandler_HandleCmd_Minus92(IRoutable data, SessionTransport session)
    {
        // Handlers take the transport first and the packet second, which is the reverse of the
        // invoker's own (data, session) order, so the two arguments change places here.
        _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler.HandleCmd_Minus92((RaldaroClientTransport)session, (CmdModel)data);
    }

    /// <summary>
    /// Every invoker is private, static and void, with the parameters (IRoutable,
    /// SessionTransport), so all of them fit one delegate shape and differ only in the method they
    /// reach.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_PlayerClientHandler_HandleCmd_Minus90(IRoutable data, SessionTransport session)
    {
        // These are plain casts, not as. A session that is neither a RaldaroClientTransport nor a
        // subclass of it throws InvalidCastException here instead of reaching the handler as null.
        _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler.HandleCmd_Minus90((RaldaroClientTransport)session, (CmdModel)data);
    }

    /// <summary>
    /// AggressiveInlining only asks the JIT to inline the body where it is called directly; it
    /// changes neither the casts nor the handler that runs.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_PlayerClientHandler_HandleCmd_Minus83(IRoutable data, SessionTransport session)
    {
        // A null payload passes the CmdModel cast as null, and so does a null session, so the
        // handler can get null arguments without an exception at this point.
        _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler.HandleCmd_Minus83((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_PlayerClientHandler_HandleCmd_Minus79(IRoutable data, SessionTransport session)
    {
        // C# evaluates arguments left to right, so the session cast runs first. When both values
        // have the wrong type, the exception comes from the session cast and the data is never
        // cast.
        _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler.HandleCmd_Minus79((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_PlayerClientHandler_HandleCmd_Minus77(IRoutable data, SessionTransport session)
    {
        // No exception is caught here. A failing cast, or anything the handler throws, leaves the
        // invoker and goes to whatever called it.
        _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler.HandleCmd_Minus77((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_PlayerClientHandler_HandleCmd_Minus67(IRoutable data, SessionTransport session)
    {
        // The invoker name joins __Route_, the handler class and the handler method with
        // underscores, so __Route_PlayerClientHandler_HandleCmd_Minus67 reaches
        // PlayerClientHandler.HandleCmd_Minus67 and each pair can be matched by eye.
        _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler.HandleCmd_Minus67((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_PlayerClientHandler_HandleCmd_Minus65(IRoutable data, SessionTransport session)
    {
        // The _h_ member name is the handler's namespace-qualified name with each dot made an
        // underscore. RALDARO.ClientNew.Network.Handlers.PlayerClientHandler gives
        // _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler.
        _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler.HandleCmd_Minus65((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_PlayerClientHandler_HandleCmd_Minus64(IRoutable data, SessionTransport session)
    {
        // All 38 player invokers go through this same member, so whatever object it holds at the
        // time of a call serves every player command.
        _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler.HandleCmd_Minus64((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_PlayerClientHandler_HandleCmd_Minus63(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler.HandleCmd_Minus63((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_PlayerClientHandler_HandleCmd_Minus62(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler.HandleCmd_Minus62((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_PlayerClientHandler_HandleCmd_Minus60(IRoutable data, SessionTransport session)
    {
        // The numbers skip freely, from -60 to -45, so a new invoker goes at its place in the
        // ascending order and not at the end of the player block.
        _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler.HandleCmd_Minus60((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_PlayerClientHandler_HandleCmd_Minus45(IRoutable data, SessionTransport session)
    {
        // Like every player invoker, this one only needs PlayerClientHandler to expose
        // HandleCmd_Minus45 with parameters that accept a RaldaroClientTransport and then a
        // CmdModel.
        _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler.HandleCmd_Minus45((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_PlayerClientHandler_HandleCmd_Minus44(IRoutable data, SessionTransport session)
    {
        // -45 through -41 are five consecutive invokers, one per handler method. None of them
        // forwards to another invoker or reaches more than one method.
        _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler.HandleCmd_Minus44((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_PlayerClientHandler_HandleCmd_Minus43(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler.HandleCmd_Minus43((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_PlayerClientHandler_HandleCmd_Minus42(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler.HandleCmd_Minus42((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_PlayerClientHandler_HandleCmd_Minus41(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler.HandleCmd_Minus41((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_PlayerClientHandler_HandleCmd_Minus31(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler.HandleCmd_Minus31((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_PlayerClientHandler_HandleCmd_Minus30(IRoutable data, SessionTransport session)
    {
        // -31 here and 31 further down reach two different methods. Only Minus in the name tells
        // them apart, so dropping it would make this invoker call the other one's handler.
        _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler.HandleCmd_Minus30((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_PlayerClientHandler_HandleCmd_Minus16(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler.HandleCmd_Minus16((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_PlayerClientHandler_HandleCmd_Minus14(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler.HandleCmd_Minus14((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_PlayerClientHandler_HandleCmd_Minus13(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler.HandleCmd_Minus13((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_PlayerClientHandler_HandleCmd_Minus12(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler.HandleCmd_Minus12((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_PlayerClientHandler_HandleCmd_Minus11(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler.HandleCmd_Minus11((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_PlayerClientHandler_HandleCmd_Minus10(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler.HandleCmd_Minus10((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_PlayerClientHandler_HandleCmd_Minus9(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler.HandleCmd_Minus9((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_PlayerClientHandler_HandleCmd_Minus8(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler.HandleCmd_Minus8((RaldaroClientTransport)session, (CmdModel)data);
    }

    /// <summary>
    /// -7 here and 7 in the next invoker are distinct methods, HandleCmd_Minus7 and HandleCmd_7.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_PlayerClientHandler_HandleCmd_Minus7(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler.HandleCmd_Minus7((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_PlayerClientHandler_HandleCmd_7(IRoutable data, SessionTransport session)
    {
        // From here the player numbers are positive, and the names carry no Minus.
        _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler.HandleCmd_7((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_PlayerClientHandler_HandleCmd_11(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler.HandleCmd_11((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_PlayerClientHandler_HandleCmd_27(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler.HandleCmd_27((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_PlayerClientHandler_HandleCmd_29(IRoutable data, SessionTransport session)
    {
        // The invokers take no lock and write no field; the only thing they read is the _h_
        // member.
        _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler.HandleCmd_29((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_PlayerClientHandler_HandleCmd_31(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler.HandleCmd_31((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_PlayerClientHandler_HandleCmd_42(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler.HandleCmd_42((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_PlayerClientHandler_HandleCmd_71(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler.HandleCmd_71((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_PlayerClientHandler_HandleCmd_112(IRoutable data, SessionTransport session)
    {
        // 112, 113 and 114 are consecutive, yet each has its own invoker, because one invoker
        // reaches exactly one handler method.
        _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler.HandleCmd_112((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_PlayerClientHandler_HandleCmd_113(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler.HandleCmd_113((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_PlayerClientHandler_HandleCmd_114(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler.HandleCmd_114((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_PlayerClientHandler_HandleCmd_127(IRoutable data, SessionTransport session)
    {
        // 127 is the highest number among these invokers.
        _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler.HandleCmd_127((RaldaroClientTransport)session, (CmdModel)data);
    }

    /// <summary>
    /// The system invokers start here. They use a different _h_ member, the one for
    /// SystemClientHandler, whose HandleCmd methods have empty bodies.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_SystemClientHandler_HandleCmd_Minus100(IRoutable data, SessionTransport session)
    {
        // In SystemClientHandler, HandleCmd_Minus100 carries the Route path "/-100", so Minus in
        // these names stands for the sign of the path number.
        _h_RALDARO_ClientNew_Network_Handlers_SystemClientHandler.HandleCmd_Minus100((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_SystemClientHandler_HandleCmd_Minus91(IRoutable data, SessionTransport session)
    {
        // The target's body reads neither argument, so the casts are the only part of this call
        // that can fail. Once they succeed, the call returns with no effect.
        _h_RALDARO_ClientNew_Network_Handlers_SystemClientHandler.HandleCmd_Minus91((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_SystemClientHandler_HandleCmd_Minus66(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_SystemClientHandler.HandleCmd_Minus66((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_SystemClientHandler_HandleCmd_Minus57(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_SystemClientHandler.HandleCmd_Minus57((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_SystemClientHandler_HandleCmd_Minus34(IRoutable data, SessionTransport session)
    {
        // The system invokers follow the order of the routes in SystemClientHandler, -100, -91,
        // -66, -57, -34 and on, so the two lists can be checked side by side.
        _h_RALDARO_ClientNew_Network_Handlers_SystemClientHandler.HandleCmd_Minus34((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_SystemClientHandler_HandleCmd_Minus32(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_SystemClientHandler.HandleCmd_Minus32((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_SystemClientHandler_HandleCmd_Minus26(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_SystemClientHandler.HandleCmd_Minus26((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_SystemClientHandler_HandleCmd_Minus25(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_SystemClientHandler.HandleCmd_Minus25((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_SystemClientHandler_HandleCmd_Minus6(IRoutable data, SessionTransport session)
    {
        // There is no -4 system invoker between -5 and -6 here, because -4 is a route of
        // CombatClientHandler.
        _h_RALDARO_ClientNew_Network_Handlers_SystemClientHandler.HandleCmd_Minus6((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_SystemClientHandler_HandleCmd_Minus5(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_SystemClientHandler.HandleCmd_Minus5((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_SystemClientHandler_HandleCmd_Minus3(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_SystemClientHandler.HandleCmd_Minus3((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_SystemClientHandler_HandleCmd_Minus2(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_SystemClientHandler.HandleCmd_Minus2((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_SystemClientHandler_HandleCmd_Minus1(IRoutable data, SessionTransport session)
    {
        // -1 and 1 are separate commands with separate invokers, and SystemClientHandler has no
        // route for 0.
        _h_RALDARO_ClientNew_Network_Handlers_SystemClientHandler.HandleCmd_Minus1((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_SystemClientHandler_HandleCmd_1(IRoutable data, SessionTransport session)
    {
        // The invoker names the method directly, not by reflection, so renaming HandleCmd_1 in
        // SystemClientHandler without changing this call breaks the build.
        _h_RALDARO_ClientNew_Network_Handlers_SystemClientHandler.HandleCmd_1((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_SystemClientHandler_HandleCmd_47(IRoutable data, SessionTransport session)
    {
        // SystemClientHandler's parameter types match these casts exactly, RaldaroClientTransport
        // first and then CmdModel, so changing either parameter means changing every cast that
        // feeds it.
        _h_RALDARO_ClientNew_Network_Handlers_SystemClientHandler.HandleCmd_47((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_SystemClientHandler_HandleCmd_56(IRoutable data, SessionTransport session)
    {
        _h_RALDARO_ClientNew_Network_Handlers_SystemClientHandler.HandleCmd_56((RaldaroClientTransport)session, (CmdModel)data);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void __Route_SystemClientHandler_HandleCmd_57(IRoutable data, SessionTransport session)
    {
        // -57 and 57 each have their own invoker, __Route_SystemClientHandler_HandleCmd_Minus57
        // and this one, and the system invokers here end at 57.
        _h_RALDARO_ClientNew_Network_Handlers_SystemClientHandler.HandleCmd_57((RaldaroClientTransport)session, (CmdModel)data);
    }
}
