using System.Collections.Concurrent;
using System.Collections.Frozen;
using System.Text.Json;
using System.Runtime.CompilerServices;
using ElleVia.Platforms.Attributes;
using ElleVia.Platforms.RouteRegistration;
using ElleVia.Platforms.Middlewares;
using ElleVia.Platforms;
using ElleVia.Platforms.Routing;
using ElleVia.Contract;
using ElleVia.NetCoreServer.Metrics;
using ElleVia.NetCoreServer.TCP;
using ElleVia.NetCoreServer.Transport;
using ElleVia.NetCoreServer.Transport.Core;
using ElleVia.NetCoreServer.Transport.Features;
using ElleVia.Extensions;
using ElleVia.Utilities;
using RALDARO.ClientNew.Network.Core;
using RALDARO.ClientNew.Network.Contracts.Server;
using RALDARO.ClientNew.Network.Contracts.Client;
using RALDARO.ClientNew.Network.Handlers;
namespace RALDARO.ClientNew.Network.Routing
{
    public static partial class ClientAppRoute
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void __Route_SystemClientHandler_HandleCmd_58(ElleVia.Contract.IRoutable data, ElleVia.NetCoreServer.Transport.Core.SessionTransport session)
        {
            _h_RALDARO_ClientNew_Network_Handlers_SystemClientHandler.HandleCmd_58((RALDARO.ClientNew.Network.Core.RaldaroClientTransport)session, (RALDARO.ClientNew.Network.Core.CmdModel)data);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void __Route_SystemClientHandler_HandleCmd_62(ElleVia.Contract.IRoutable data, ElleVia.NetCoreServer.Transport.Core.SessionTransport session)
        {
            _h_RALDARO_ClientNew_Network_Handlers_SystemClientHandler.HandleCmd_62((RALDARO.ClientNew.Network.Core.RaldaroClientTransport)session, (RALDARO.ClientNew.Network.Core.CmdModel)data);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void __Route_SystemClientHandler_HandleCmd_63(ElleVia.Contract.IRoutable data, ElleVia.NetCoreServer.Transport.Core.SessionTransport session)
        {
            _h_RALDARO_ClientNew_Network_Handlers_SystemClientHandler.HandleCmd_63((RALDARO.ClientNew.Network.Core.RaldaroClientTransport)session, (RALDARO.ClientNew.Network.Core.CmdModel)data);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void __Route_SystemClientHandler_HandleCmd_64(ElleVia.Contract.IRoutable data, ElleVia.NetCoreServer.Transport.Core.SessionTransport session)
        {
            _h_RALDARO_ClientNew_Network_Handlers_SystemClientHandler.HandleCmd_64((RALDARO.ClientNew.Network.Core.RaldaroClientTransport)session, (RALDARO.ClientNew.Network.Core.CmdModel)data);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void __Route_SystemClientHandler_HandleCmd_65(ElleVia.Contract.IRoutable data, ElleVia.NetCoreServer.Transport.Core.SessionTransport session)
        {
            _h_RALDARO_ClientNew_Network_Handlers_SystemClientHandler.HandleCmd_65((RALDARO.ClientNew.Network.Core.RaldaroClientTransport)session, (RALDARO.ClientNew.Network.Core.CmdModel)data);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void __Route_SystemClientHandler_HandleCmd_66(ElleVia.Contract.IRoutable data, ElleVia.NetCoreServer.Transport.Core.SessionTransport session)
        {
            _h_RALDARO_ClientNew_Network_Handlers_SystemClientHandler.HandleCmd_66((RALDARO.ClientNew.Network.Core.RaldaroClientTransport)session, (RALDARO.ClientNew.Network.Core.CmdModel)data);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void __Route_SystemClientHandler_HandleCmd_68(ElleVia.Contract.IRoutable data, ElleVia.NetCoreServer.Transport.Core.SessionTransport session)
        {
            _h_RALDARO_ClientNew_Network_Handlers_SystemClientHandler.HandleCmd_68((RALDARO.ClientNew.Network.Core.RaldaroClientTransport)session, (RALDARO.ClientNew.Network.Core.CmdModel)data);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void __Route_SystemClientHandler_HandleCmd_69(ElleVia.Contract.IRoutable data, ElleVia.NetCoreServer.Transport.Core.SessionTransport session)
        {
            _h_RALDARO_ClientNew_Network_Handlers_SystemClientHandler.HandleCmd_69((RALDARO.ClientNew.Network.Core.RaldaroClientTransport)session, (RALDARO.ClientNew.Network.Core.CmdModel)data);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void __Route_SystemClientHandler_HandleCmd_74(ElleVia.Contract.IRoutable data, ElleVia.NetCoreServer.Transport.Core.SessionTransport session)
        {
            _h_RALDARO_ClientNew_Network_Handlers_SystemClientHandler.HandleCmd_74((RALDARO.ClientNew.Network.Core.RaldaroClientTransport)session, (RALDARO.ClientNew.Network.Core.CmdModel)data);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void __Route_SystemClientHandler_HandleCmd_81(ElleVia.Contract.IRoutable data, ElleVia.NetCoreServer.Transport.Core.SessionTransport session)
        {
            _h_RALDARO_ClientNew_Network_Handlers_SystemClientHandler.HandleCmd_81((RALDARO.ClientNew.Network.Core.RaldaroClientTransport)session, (RALDARO.ClientNew.Network.Core.CmdModel)data);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void __Route_SystemClientHandler_HandleCmd_82(ElleVia.Contract.IRoutable data, ElleVia.NetCoreServer.Transport.Core.SessionTransport session)
        {
            _h_RALDARO_ClientNew_Network_Handlers_SystemClientHandler.HandleCmd_82((RALDARO.ClientNew.Network.Core.RaldaroClientTransport)session, (RALDARO.ClientNew.Network.Core.CmdModel)data);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void __Route_SystemClientHandler_HandleCmd_83(ElleVia.Contract.IRoutable data, ElleVia.NetCoreServer.Transport.Core.SessionTransport session)
        {
            _h_RALDARO_ClientNew_Network_Handlers_SystemClientHandler.HandleCmd_83((RALDARO.ClientNew.Network.Core.RaldaroClientTransport)session, (RALDARO.ClientNew.Network.Core.CmdModel)data);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void __Route_SystemClientHandler_HandleCmd_84(ElleVia.Contract.IRoutable data, ElleVia.NetCoreServer.Transport.Core.SessionTransport session)
        {
            _h_RALDARO_ClientNew_Network_Handlers_SystemClientHandler.HandleCmd_84((RALDARO.ClientNew.Network.Core.RaldaroClientTransport)session, (RALDARO.ClientNew.Network.Core.CmdModel)data);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void __Route_SystemClientHandler_HandleCmd_85(ElleVia.Contract.IRoutable data, ElleVia.NetCoreServer.Transport.Core.SessionTransport session)
        {
            _h_RALDARO_ClientNew_Network_Handlers_SystemClientHandler.HandleCmd_85((RALDARO.ClientNew.Network.Core.RaldaroClientTransport)session, (RALDARO.ClientNew.Network.Core.CmdModel)data);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void __Route_SystemClientHandler_HandleCmd_86(ElleVia.Contract.IRoutable data, ElleVia.NetCoreServer.Transport.Core.SessionTransport session)
        {
            _h_RALDARO_ClientNew_Network_Handlers_SystemClientHandler.HandleCmd_86((RALDARO.ClientNew.Network.Core.RaldaroClientTransport)session, (RALDARO.ClientNew.Network.Core.CmdModel)data);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void __Route_SystemClientHandler_HandleCmd_87(ElleVia.Contract.IRoutable data, ElleVia.NetCoreServer.Transport.Core.SessionTransport session)
        {
            _h_RALDARO_ClientNew_Network_Handlers_SystemClientHandler.HandleCmd_87((RALDARO.ClientNew.Network.Core.RaldaroClientTransport)session, (RALDARO.ClientNew.Network.Core.CmdModel)data);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void __Route_SystemClientHandler_HandleCmd_88(ElleVia.Contract.IRoutable data, ElleVia.NetCoreServer.Transport.Core.SessionTransport session)
        {
            _h_RALDARO_ClientNew_Network_Handlers_SystemClientHandler.HandleCmd_88((RALDARO.ClientNew.Network.Core.RaldaroClientTransport)session, (RALDARO.ClientNew.Network.Core.CmdModel)data);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void __Route_SystemClientHandler_HandleCmd_90(ElleVia.Contract.IRoutable data, ElleVia.NetCoreServer.Transport.Core.SessionTransport session)
        {
            _h_RALDARO_ClientNew_Network_Handlers_SystemClientHandler.HandleCmd_90((RALDARO.ClientNew.Network.Core.RaldaroClientTransport)session, (RALDARO.ClientNew.Network.Core.CmdModel)data);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void __Route_SystemClientHandler_HandleCmd_94(ElleVia.Contract.IRoutable data, ElleVia.NetCoreServer.Transport.Core.SessionTransport session)
        {
            _h_RALDARO_ClientNew_Network_Handlers_SystemClientHandler.HandleCmd_94((RALDARO.ClientNew.Network.Core.RaldaroClientTransport)session, (RALDARO.ClientNew.Network.Core.CmdModel)data);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void __Route_SystemClientHandler_HandleCmd_95(ElleVia.Contract.IRoutable data, ElleVia.NetCoreServer.Transport.Core.SessionTransport session)
        {
            _h_RALDARO_ClientNew_Network_Handlers_SystemClientHandler.HandleCmd_95((RALDARO.ClientNew.Network.Core.RaldaroClientTransport)session, (RALDARO.ClientNew.Network.Core.CmdModel)data);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void __Route_SystemClientHandler_HandleCmd_123(ElleVia.Contract.IRoutable data, ElleVia.NetCoreServer.Transport.Core.SessionTransport session)
        {
            _h_RALDARO_ClientNew_Network_Handlers_SystemClientHandler.HandleCmd_123((RALDARO.ClientNew.Network.Core.RaldaroClientTransport)session, (RALDARO.ClientNew.Network.Core.CmdModel)data);
        }
        [ElleVia.Platforms.Attributes.Bootstrap(Order = 20)]
        public static void RegisterModels()
        {
            ElleVia.Extensions.DIExtensions.SetModelI<ElleVia.Platforms.Middlewares.FirewallMiddleware>();
            ElleVia.Extensions.DIExtensions.SetModelI<ElleVia.Platforms.Middlewares.RateLimitMiddleware>();
            ElleVia.Extensions.DIExtensions.SetModelI<ElleVia.Platforms.Middlewares.SessionMiddleware>();

            ElleVia.Extensions.DIExtensions.SetModelI<RALDARO.ClientNew.Network.Handlers.AuthClientHandler>();
            ElleVia.Extensions.DIExtensions.SetModelI<RALDARO.ClientNew.Network.Handlers.ChatClientHandler>();
            ElleVia.Extensions.DIExtensions.SetModelI<RALDARO.ClientNew.Network.Handlers.ClanClientHandler>();
            ElleVia.Extensions.DIExtensions.SetModelI<RALDARO.ClientNew.Network.Handlers.CombatClientHandler>();
            ElleVia.Extensions.DIExtensions.SetModelI<RALDARO.ClientNew.Network.Handlers.ItemClientHandler>();
            ElleVia.Extensions.DIExtensions.SetModelI<RALDARO.ClientNew.Network.Handlers.MapClientHandler>();
            ElleVia.Extensions.DIExtensions.SetModelI<RALDARO.ClientNew.Network.Handlers.NpcClientHandler>();
            ElleVia.Extensions.DIExtensions.SetModelI<RALDARO.ClientNew.Network.Handlers.PlayerClientHandler>();
            ElleVia.Extensions.DIExtensions.SetModelI<RALDARO.ClientNew.Network.Handlers.SystemClientHandler>();
        }
    }
}
