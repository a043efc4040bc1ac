/*
 * Fills a static command table, keyed by UTF-8 path bytes of the form "/v1/cmd/<number>", with one
 * synchronous invoker per command. Before that, it pulls three middleware and nine handler
 * instances from the DI helper into static fields. InitializeRoutes does both steps in one pass:
 * it assigns every field first, then adds 179 routes. The routes are grouped by handler and,
 * within each group, sorted by ascending command number. No command number appears twice, and
 * every number lies in -128..127. The fields, the table s_map_MSG and the __Route_ invokers are
 * shared across the partial class ClientAppRoute.
 */
namespace RALDARO.ClientNew.Network.Routing;

using ElleVia.Extensions;
using ElleVia.Platforms;
using ElleVia.Platforms.Middlewares;
using ElleVia.Platforms.Attributes;
using RALDARO.ClientNew.Network.Handlers;

[StoreRoute]
public static partial class ClientAppRoute
{
    /// <summary>
    /// Runs as a bootstrap step with Order 30, takes no arguments and returns nothing, so all of
    /// its effect lands in static state of ClientAppRoute. Each TryAdd below uses a literal key
    /// that occurs only once in this method, so one run leaves exactly one entry per listed
    /// command. What a second run would do depends on how s_map_MSG treats a key it already holds,
    /// since no return value of TryAdd is checked here.
    /// </summary>
    [Bootstrap(Order = 30)]
    public static void InitializeRoutes()
    {
        // The three middleware instances are fetched first and stored in static fields. This
        // method only stores them and reads none of them afterwards.
        _mw_ElleVia_Platforms_Middlewares_FirewallMiddleware = DIExtensions.GetModelI<FirewallMiddleware>();
        _mw_ElleVia_Platforms_Middlewares_RateLimitMiddleware = DIExtensions.GetModelI<RateLimitMiddleware>();
        _mw_ElleVia_Platforms_Middlewares_SessionMiddleware = DIExtensions.GetModelI<SessionMiddleware>();
        // One handler instance per handler type is resolved here, nine in all, each into its own
        // static field. All nine are assigned before the first route enters the table. Each
        // invoker registered below carries one of these nine type names, so the field and the
        // route entries for a handler can be matched by that name.
        _h_RALDARO_ClientNew_Network_Handlers_AuthClientHandler = DIExtensions.GetModelI<AuthClientHandler>();
        _h_RALDARO_ClientNew_Network_Handlers_ChatClientHandler = DIExtensions.GetModelI<ChatClientHandler>();
        _h_RALDARO_ClientNew_Network_Handlers_ClanClientHandler = DIExtensions.GetModelI<ClanClientHandler>();
        _h_RALDARO_ClientNew_Network_Handlers_CombatClientHandler = DIExtensions.GetModelI<CombatClientHandler>();
        _h_RALDARO_ClientNew_Network_Handlers_ItemClientHandler = DIExtensions.GetModelI<ItemClientHandler>();
        _h_RALDARO_ClientNew_Network_Handlers_MapClientHandler = DIExtensions.GetModelI<MapClientHandler>();
        _h_RALDARO_ClientNew_Network_Handlers_NpcClientHandler = DIExtensions.GetModelI<NpcClientHandler>();
        _h_RALDARO_ClientNew_Network_Handlers_PlayerClientHandler = DIExtensions.GetModelI<PlayerClientHandler>();
        // SystemClientHandler is the last field filled. The table registrations start only after
        // this line, so every handler field already holds whatever GetModelI returned when the
        // first entry is added.
        _h_RALDARO_ClientNew_Network_Handlers_SystemClientHandler = DIExtensions.GetModelI<SystemClientHandler>();
        // Each key is a u8 literal, a ReadOnlySpan<byte> over constant UTF-8 data, so no string is
        // built per key. The key is "/v1/cmd/" (eight bytes) followed by the command number in
        // decimal, with a minus sign for negatives and no padding. For example, command -127
        // becomes "/v1/cmd/-127", 8 + 4 = 12 bytes. Every entry sets SyncInvoker and marks IsAsync
        // false. This first block, 21 entries from -127 to 125, goes to AuthClientHandler.
        s_map_MSG.TryAdd("/v1/cmd/-127"u8, new RouteEntry { SyncInvoker = __Route_AuthClientHandler_HandleCmd_Minus127, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-125"u8, new RouteEntry { SyncInvoker = __Route_AuthClientHandler_HandleCmd_Minus125, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-122"u8, new RouteEntry { SyncInvoker = __Route_AuthClientHandler_HandleCmd_Minus122, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-121"u8, new RouteEntry { SyncInvoker = __Route_AuthClientHandler_HandleCmd_Minus121, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-120"u8, new RouteEntry { SyncInvoker = __Route_AuthClientHandler_HandleCmd_Minus120, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-111"u8, new RouteEntry { SyncInvoker = __Route_AuthClientHandler_HandleCmd_Minus111, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-110"u8, new RouteEntry { SyncInvoker = __Route_AuthClientHandler_HandleCmd_Minus110, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-101"u8, new RouteEntry { SyncInvoker = __Route_AuthClientHandler_HandleCmd_Minus101, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-87"u8, new RouteEntry { SyncInvoker = __Route_AuthClientHandler_HandleCmd_Minus87, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-74"u8, new RouteEntry { SyncInvoker = __Route_AuthClientHandler_HandleCmd_Minus74, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-36"u8, new RouteEntry { SyncInvoker = __Route_AuthClientHandler_HandleCmd_Minus36, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-29"u8, new RouteEntry { SyncInvoker = __Route_AuthClientHandler_HandleCmd_Minus29, IsAsync = false });
        // Zero is written as "/v1/cmd/0", nine bytes, with no sign. Keys are plain text, so
        // spellings such as "-0" or "00" would be different keys, and none of them is registered
        // here.
        s_map_MSG.TryAdd("/v1/cmd/0"u8, new RouteEntry { SyncInvoker = __Route_AuthClientHandler_HandleCmd_0, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/2"u8, new RouteEntry { SyncInvoker = __Route_AuthClientHandler_HandleCmd_2, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/20"u8, new RouteEntry { SyncInvoker = __Route_AuthClientHandler_HandleCmd_20, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/24"u8, new RouteEntry { SyncInvoker = __Route_AuthClientHandler_HandleCmd_24, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/48"u8, new RouteEntry { SyncInvoker = __Route_AuthClientHandler_HandleCmd_48, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/121"u8, new RouteEntry { SyncInvoker = __Route_AuthClientHandler_HandleCmd_121, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/122"u8, new RouteEntry { SyncInvoker = __Route_AuthClientHandler_HandleCmd_122, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/124"u8, new RouteEntry { SyncInvoker = __Route_AuthClientHandler_HandleCmd_124, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/125"u8, new RouteEntry { SyncInvoker = __Route_AuthClientHandler_HandleCmd_125, IsAsync = false });
        // Six ChatClientHandler routes follow, from -61 to 93. Each entry is added under its own
        // key, so reordering lines within or across blocks leaves the same set of entries as long
        // as no key repeats.
        s_map_MSG.TryAdd("/v1/cmd/-61"u8, new RouteEntry { SyncInvoker = __Route_ChatClientHandler_HandleCmd_Minus61, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/44"u8, new RouteEntry { SyncInvoker = __Route_ChatClientHandler_HandleCmd_44, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/45"u8, new RouteEntry { SyncInvoker = __Route_ChatClientHandler_HandleCmd_45, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/46"u8, new RouteEntry { SyncInvoker = __Route_ChatClientHandler_HandleCmd_46, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/92"u8, new RouteEntry { SyncInvoker = __Route_ChatClientHandler_HandleCmd_92, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/93"u8, new RouteEntry { SyncInvoker = __Route_ChatClientHandler_HandleCmd_93, IsAsync = false });
        // Eight ClanClientHandler routes in two runs: -53 to -46, then 50 to 52. Inside the first
        // run, -51 and -50 belong to MapClientHandler and -49 is not registered at all.
        // Neighbouring numbers therefore say nothing about which handler receives them.
        s_map_MSG.TryAdd("/v1/cmd/-53"u8, new RouteEntry { SyncInvoker = __Route_ClanClientHandler_HandleCmd_Minus53, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-52"u8, new RouteEntry { SyncInvoker = __Route_ClanClientHandler_HandleCmd_Minus52, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-48"u8, new RouteEntry { SyncInvoker = __Route_ClanClientHandler_HandleCmd_Minus48, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-47"u8, new RouteEntry { SyncInvoker = __Route_ClanClientHandler_HandleCmd_Minus47, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-46"u8, new RouteEntry { SyncInvoker = __Route_ClanClientHandler_HandleCmd_Minus46, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/50"u8, new RouteEntry { SyncInvoker = __Route_ClanClientHandler_HandleCmd_50, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/51"u8, new RouteEntry { SyncInvoker = __Route_ClanClientHandler_HandleCmd_51, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/52"u8, new RouteEntry { SyncInvoker = __Route_ClanClientHandler_HandleCmd_52, IsAsync = false });
        // CombatClientHandler takes 23 commands. One of them, -126, sits between -127 and -125,
        // which both go to AuthClientHandler. Finding the handler for a given number means
        // searching the whole method rather than a numeric range.
        s_map_MSG.TryAdd("/v1/cmd/-126"u8, new RouteEntry { SyncInvoker = __Route_CombatClientHandler_HandleCmd_Minus126, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-124"u8, new RouteEntry { SyncInvoker = __Route_CombatClientHandler_HandleCmd_Minus124, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-123"u8, new RouteEntry { SyncInvoker = __Route_CombatClientHandler_HandleCmd_Minus123, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-117"u8, new RouteEntry { SyncInvoker = __Route_CombatClientHandler_HandleCmd_Minus117, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-116"u8, new RouteEntry { SyncInvoker = __Route_CombatClientHandler_HandleCmd_Minus116, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-115"u8, new RouteEntry { SyncInvoker = __Route_CombatClientHandler_HandleCmd_Minus115, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-113"u8, new RouteEntry { SyncInvoker = __Route_CombatClientHandler_HandleCmd_Minus113, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-112"u8, new RouteEntry { SyncInvoker = __Route_CombatClientHandler_HandleCmd_Minus112, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-98"u8, new RouteEntry { SyncInvoker = __Route_CombatClientHandler_HandleCmd_Minus98, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-97"u8, new RouteEntry { SyncInvoker = __Route_CombatClientHandler_HandleCmd_Minus97, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-94"u8, new RouteEntry { SyncInvoker = __Route_CombatClientHandler_HandleCmd_Minus94, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-59"u8, new RouteEntry { SyncInvoker = __Route_CombatClientHandler_HandleCmd_Minus59, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-19"u8, new RouteEntry { SyncInvoker = __Route_CombatClientHandler_HandleCmd_Minus19, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-18"u8, new RouteEntry { SyncInvoker = __Route_CombatClientHandler_HandleCmd_Minus18, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-17"u8, new RouteEntry { SyncInvoker = __Route_CombatClientHandler_HandleCmd_Minus17, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-4"u8, new RouteEntry { SyncInvoker = __Route_CombatClientHandler_HandleCmd_Minus4, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/18"u8, new RouteEntry { SyncInvoker = __Route_CombatClientHandler_HandleCmd_18, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/19"u8, new RouteEntry { SyncInvoker = __Route_CombatClientHandler_HandleCmd_19, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/43"u8, new RouteEntry { SyncInvoker = __Route_CombatClientHandler_HandleCmd_43, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/54"u8, new RouteEntry { SyncInvoker = __Route_CombatClientHandler_HandleCmd_54, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/100"u8, new RouteEntry { SyncInvoker = __Route_CombatClientHandler_HandleCmd_100, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/101"u8, new RouteEntry { SyncInvoker = __Route_CombatClientHandler_HandleCmd_101, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/102"u8, new RouteEntry { SyncInvoker = __Route_CombatClientHandler_HandleCmd_102, IsAsync = false });
        // ItemClientHandler gets six routes: -89, -88, -86, -85, -37 and -35. The numbers between
        // them, -87 and -36, are registered to AuthClientHandler further up.
        s_map_MSG.TryAdd("/v1/cmd/-89"u8, new RouteEntry { SyncInvoker = __Route_ItemClientHandler_HandleCmd_Minus89, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-88"u8, new RouteEntry { SyncInvoker = __Route_ItemClientHandler_HandleCmd_Minus88, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-86"u8, new RouteEntry { SyncInvoker = __Route_ItemClientHandler_HandleCmd_Minus86, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-85"u8, new RouteEntry { SyncInvoker = __Route_ItemClientHandler_HandleCmd_Minus85, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-37"u8, new RouteEntry { SyncInvoker = __Route_ItemClientHandler_HandleCmd_Minus37, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-35"u8, new RouteEntry { SyncInvoker = __Route_ItemClientHandler_HandleCmd_Minus35, IsAsync = false });
        // MapClientHandler block with 20 entries, from -84 up to 126. Like the other blocks, it
        // lists its negative commands first in ascending order, then its non-negative ones.
        s_map_MSG.TryAdd("/v1/cmd/-84"u8, new RouteEntry { SyncInvoker = __Route_MapClientHandler_HandleCmd_Minus84, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-82"u8, new RouteEntry { SyncInvoker = __Route_MapClientHandler_HandleCmd_Minus82, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-81"u8, new RouteEntry { SyncInvoker = __Route_MapClientHandler_HandleCmd_Minus81, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-80"u8, new RouteEntry { SyncInvoker = __Route_MapClientHandler_HandleCmd_Minus80, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-76"u8, new RouteEntry { SyncInvoker = __Route_MapClientHandler_HandleCmd_Minus76, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-75"u8, new RouteEntry { SyncInvoker = __Route_MapClientHandler_HandleCmd_Minus75, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-73"u8, new RouteEntry { SyncInvoker = __Route_MapClientHandler_HandleCmd_Minus73, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-70"u8, new RouteEntry { SyncInvoker = __Route_MapClientHandler_HandleCmd_Minus70, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-69"u8, new RouteEntry { SyncInvoker = __Route_MapClientHandler_HandleCmd_Minus69, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-68"u8, new RouteEntry { SyncInvoker = __Route_MapClientHandler_HandleCmd_Minus68, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-51"u8, new RouteEntry { SyncInvoker = __Route_MapClientHandler_HandleCmd_Minus51, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-50"u8, new RouteEntry { SyncInvoker = __Route_MapClientHandler_HandleCmd_Minus50, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-28"u8, new RouteEntry { SyncInvoker = __Route_MapClientHandler_HandleCmd_Minus28, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-24"u8, new RouteEntry { SyncInvoker = __Route_MapClientHandler_HandleCmd_Minus24, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-22"u8, new RouteEntry { SyncInvoker = __Route_MapClientHandler_HandleCmd_Minus22, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-21"u8, new RouteEntry { SyncInvoker = __Route_MapClientHandler_HandleCmd_Minus21, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-20"u8, new RouteEntry { SyncInvoker = __Route_MapClientHandler_HandleCmd_Minus20, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/6"u8, new RouteEntry { SyncInvoker = __Route_MapClientHandler_HandleCmd_6, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/38"u8, new RouteEntry { SyncInvoker = __Route_MapClientHandler_HandleCmd_38, IsAsync = false });
        // Command 126 is the highest number in the Map block. Its invoker is the only one in this
        // method whose name carries a suffix after the command number. The key itself follows the
        // same "/v1/cmd/<number>" pattern as every other entry.
        s_map_MSG.TryAdd("/v1/cmd/126"u8, new RouteEntry { SyncInvoker = __Route_MapClientHandler_HandleCmd_126_NpcChat, IsAsync = false });
        // NpcClientHandler takes eight routes. Its 96 and 97 follow directly on 94 and 95, which
        // go to SystemClientHandler, and its -96 neighbours -95 and -97, which go to the Player
        // and Combat blocks.
        s_map_MSG.TryAdd("/v1/cmd/-96"u8, new RouteEntry { SyncInvoker = __Route_NpcClientHandler_HandleCmd_Minus96, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/32"u8, new RouteEntry { SyncInvoker = __Route_NpcClientHandler_HandleCmd_32, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/33"u8, new RouteEntry { SyncInvoker = __Route_NpcClientHandler_HandleCmd_33, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/39"u8, new RouteEntry { SyncInvoker = __Route_NpcClientHandler_HandleCmd_39, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/40"u8, new RouteEntry { SyncInvoker = __Route_NpcClientHandler_HandleCmd_40, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/41"u8, new RouteEntry { SyncInvoker = __Route_NpcClientHandler_HandleCmd_41, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/96"u8, new RouteEntry { SyncInvoker = __Route_NpcClientHandler_HandleCmd_96, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/97"u8, new RouteEntry { SyncInvoker = __Route_NpcClientHandler_HandleCmd_97, IsAsync = false });
        // PlayerClientHandler has the largest block, 49 entries, and holds both ends of the number
        // range: -128 here and 127 at the block's end. "/v1/cmd/-128" is 12 bytes, the longest key
        // length in the table, since no number needs more than four characters.
        s_map_MSG.TryAdd("/v1/cmd/-128"u8, new RouteEntry { SyncInvoker = __Route_PlayerClientHandler_HandleCmd_Minus128, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-119"u8, new RouteEntry { SyncInvoker = __Route_PlayerClientHandler_HandleCmd_Minus119, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-109"u8, new RouteEntry { SyncInvoker = __Route_PlayerClientHandler_HandleCmd_Minus109, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-107"u8, new RouteEntry { SyncInvoker = __Route_PlayerClientHandler_HandleCmd_Minus107, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-106"u8, new RouteEntry { SyncInvoker = __Route_PlayerClientHandler_HandleCmd_Minus106, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-105"u8, new RouteEntry { SyncInvoker = __Route_PlayerClientHandler_HandleCmd_Minus105, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-103"u8, new RouteEntry { SyncInvoker = __Route_PlayerClientHandler_HandleCmd_Minus103, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-102"u8, new RouteEntry { SyncInvoker = __Route_PlayerClientHandler_HandleCmd_Minus102, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-99"u8, new RouteEntry { SyncInvoker = __Route_PlayerClientHandler_HandleCmd_Minus99, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-95"u8, new RouteEntry { SyncInvoker = __Route_PlayerClientHandler_HandleCmd_Minus95, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-93"u8, new RouteEntry { SyncInvoker = __Route_PlayerClientHandler_HandleCmd_Minus93, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-92"u8, new RouteEntry { SyncInvoker = __Route_PlayerClientHandler_HandleCmd_Minus92, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-90"u8, new RouteEntry { SyncInvoker = __Route_PlayerClientHandler_HandleCmd_Minus90, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-83"u8, new RouteEntry { SyncInvoker = __Route_PlayerClientHandler_HandleCmd_Minus83, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-79"u8, new RouteEntry { SyncInvoker = __Route_PlayerClientHandler_HandleCmd_Minus79, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-77"u8, new RouteEntry { SyncInvoker = __Route_PlayerClientHandler_HandleCmd_Minus77, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-67"u8, new RouteEntry { SyncInvoker = __Route_PlayerClientHandler_HandleCmd_Minus67, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-65"u8, new RouteEntry { SyncInvoker = __Route_PlayerClientHandler_HandleCmd_Minus65, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-64"u8, new RouteEntry { SyncInvoker = __Route_PlayerClientHandler_HandleCmd_Minus64, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-63"u8, new RouteEntry { SyncInvoker = __Route_PlayerClientHandler_HandleCmd_Minus63, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-62"u8, new RouteEntry { SyncInvoker = __Route_PlayerClientHandler_HandleCmd_Minus62, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-60"u8, new RouteEntry { SyncInvoker = __Route_PlayerClientHandler_HandleCmd_Minus60, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-45"u8, new RouteEntry { SyncInvoker = __Route_PlayerClientHandler_HandleCmd_Minus45, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-44"u8, new RouteEntry { SyncInvoker = __Route_PlayerClientHandler_HandleCmd_Minus44, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-43"u8, new RouteEntry { SyncInvoker = __Route_PlayerClientHandler_HandleCmd_Minus43, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-42"u8, new RouteEntry { SyncInvoker = __Route_PlayerClientHandler_HandleCmd_Minus42, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-41"u8, new RouteEntry { SyncInvoker = __Route_PlayerClientHandler_HandleCmd_Minus41, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-31"u8, new RouteEntry { SyncInvoker = __Route_PlayerClientHandler_HandleCmd_Minus31, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-30"u8, new RouteEntry { SyncInvoker = __Route_PlayerClientHandler_HandleCmd_Minus30, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-16"u8, new RouteEntry { SyncInvoker = __Route_PlayerClientHandler_HandleCmd_Minus16, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-14"u8, new RouteEntry { SyncInvoker = __Route_PlayerClientHandler_HandleCmd_Minus14, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-13"u8, new RouteEntry { SyncInvoker = __Route_PlayerClientHandler_HandleCmd_Minus13, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-12"u8, new RouteEntry { SyncInvoker = __Route_PlayerClientHandler_HandleCmd_Minus12, IsAsync = false });
        // The System block's "/v1/cmd/-1" is a byte prefix of this key "/v1/cmd/-11", and likewise
        // of "-10" through "-16" here. A map that compares whole keys keeps them apart, while any
        // prefix-based match would not.
        s_map_MSG.TryAdd("/v1/cmd/-11"u8, new RouteEntry { SyncInvoker = __Route_PlayerClientHandler_HandleCmd_Minus11, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-10"u8, new RouteEntry { SyncInvoker = __Route_PlayerClientHandler_HandleCmd_Minus10, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-9"u8, new RouteEntry { SyncInvoker = __Route_PlayerClientHandler_HandleCmd_Minus9, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-8"u8, new RouteEntry { SyncInvoker = __Route_PlayerClientHandler_HandleCmd_Minus8, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-7"u8, new RouteEntry { SyncInvoker = __Route_PlayerClientHandler_HandleCmd_Minus7, IsAsync = false });
        // Command 7 is positive while its neighbours in this block are negative. The sign is part
        // of the key bytes, so "/v1/cmd/7" and "/v1/cmd/-7" are separate entries for the same
        // handler.
        s_map_MSG.TryAdd("/v1/cmd/7"u8, new RouteEntry { SyncInvoker = __Route_PlayerClientHandler_HandleCmd_7, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/11"u8, new RouteEntry { SyncInvoker = __Route_PlayerClientHandler_HandleCmd_11, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/27"u8, new RouteEntry { SyncInvoker = __Route_PlayerClientHandler_HandleCmd_27, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/29"u8, new RouteEntry { SyncInvoker = __Route_PlayerClientHandler_HandleCmd_29, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/31"u8, new RouteEntry { SyncInvoker = __Route_PlayerClientHandler_HandleCmd_31, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/42"u8, new RouteEntry { SyncInvoker = __Route_PlayerClientHandler_HandleCmd_42, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/71"u8, new RouteEntry { SyncInvoker = __Route_PlayerClientHandler_HandleCmd_71, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/112"u8, new RouteEntry { SyncInvoker = __Route_PlayerClientHandler_HandleCmd_112, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/113"u8, new RouteEntry { SyncInvoker = __Route_PlayerClientHandler_HandleCmd_113, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/114"u8, new RouteEntry { SyncInvoker = __Route_PlayerClientHandler_HandleCmd_114, IsAsync = false });
        // 127 closes the Player block and is the highest number in the table. With -128 at the
        // block's start, the keys span exactly the signed-byte range. Only 179 of its 256 values
        // are registered, so a number such as -49 or 3 has no entry.
        s_map_MSG.TryAdd("/v1/cmd/127"u8, new RouteEntry { SyncInvoker = __Route_PlayerClientHandler_HandleCmd_127, IsAsync = false });
        // SystemClientHandler is the last block, with 38 routes. Its keys interleave with other
        // handlers' around zero: -1 and 1 are here, while 0 and 2 belong to AuthClientHandler.
        s_map_MSG.TryAdd("/v1/cmd/-100"u8, new RouteEntry { SyncInvoker = __Route_SystemClientHandler_HandleCmd_Minus100, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-91"u8, new RouteEntry { SyncInvoker = __Route_SystemClientHandler_HandleCmd_Minus91, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-66"u8, new RouteEntry { SyncInvoker = __Route_SystemClientHandler_HandleCmd_Minus66, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-57"u8, new RouteEntry { SyncInvoker = __Route_SystemClientHandler_HandleCmd_Minus57, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-34"u8, new RouteEntry { SyncInvoker = __Route_SystemClientHandler_HandleCmd_Minus34, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-32"u8, new RouteEntry { SyncInvoker = __Route_SystemClientHandler_HandleCmd_Minus32, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-26"u8, new RouteEntry { SyncInvoker = __Route_SystemClientHandler_HandleCmd_Minus26, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-25"u8, new RouteEntry { SyncInvoker = __Route_SystemClientHandler_HandleCmd_Minus25, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-6"u8, new RouteEntry { SyncInvoker = __Route_SystemClientHandler_HandleCmd_Minus6, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-5"u8, new RouteEntry { SyncInvoker = __Route_SystemClientHandler_HandleCmd_Minus5, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-3"u8, new RouteEntry { SyncInvoker = __Route_SystemClientHandler_HandleCmd_Minus3, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-2"u8, new RouteEntry { SyncInvoker = __Route_SystemClientHandler_HandleCmd_Minus2, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/-1"u8, new RouteEntry { SyncInvoker = __Route_SystemClientHandler_HandleCmd_Minus1, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/1"u8, new RouteEntry { SyncInvoker = __Route_SystemClientHandler_HandleCmd_1, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/47"u8, new RouteEntry { SyncInvoker = __Route_SystemClientHandler_HandleCmd_47, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/56"u8, new RouteEntry { SyncInvoker = __Route_SystemClientHandler_HandleCmd_56, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/57"u8, new RouteEntry { SyncInvoker = __Route_SystemClientHandler_HandleCmd_57, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/58"u8, new RouteEntry { SyncInvoker = __Route_SystemClientHandler_HandleCmd_58, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/62"u8, new RouteEntry { SyncInvoker = __Route_SystemClientHandler_HandleCmd_62, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/63"u8, new RouteEntry { SyncInvoker = __Route_SystemClientHandler_HandleCmd_63, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/64"u8, new RouteEntry { SyncInvoker = __Route_SystemClientHandler_HandleCmd_64, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/65"u8, new RouteEntry { SyncInvoker = __Route_SystemClientHandler_HandleCmd_65, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/66"u8, new RouteEntry { SyncInvoker = __Route_SystemClientHandler_HandleCmd_66, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/68"u8, new RouteEntry { SyncInvoker = __Route_SystemClientHandler_HandleCmd_68, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/69"u8, new RouteEntry { SyncInvoker = __Route_SystemClientHandler_HandleCmd_69, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/74"u8, new RouteEntry { SyncInvoker = __Route_SystemClientHandler_HandleCmd_74, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/81"u8, new RouteEntry { SyncInvoker = __Route_SystemClientHandler_HandleCmd_81, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/82"u8, new RouteEntry { SyncInvoker = __Route_SystemClientHandler_HandleCmd_82, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/83"u8, new RouteEntry { SyncInvoker = __Route_SystemClientHandler_HandleCmd_83, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/84"u8, new RouteEntry { SyncInvoker = __Route_SystemClientHandler_HandleCmd_84, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/85"u8, new RouteEntry { SyncInvoker = __Route_SystemClientHandler_HandleCmd_85, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/86"u8, new RouteEntry { SyncInvoker = __Route_SystemClientHandler_HandleCmd_86, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/87"u8, new RouteEntry { SyncInvoker = __Route_SystemClientHandler_HandleCmd_87, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/88"u8, new RouteEntry { SyncInvoker = __Route_SystemClientHandler_HandleCmd_88, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/90"u8, new RouteEntry { SyncInvoker = __Route_SystemClientHandler_HandleCmd_90, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/94"u8, new RouteEntry { SyncInvoker = __Route_SystemClientHandler_HandleCmd_94, IsAsync = false });
        s_map_MSG.TryAdd("/v1/cmd/95"u8, new RouteEntry { SyncInvoker = __Route_SystemClientHandler_HandleCmd_95, IsAsync = false });
        // This is the final registration of the method. The method never clears s_map_MSG, so
        // afterwards the table holds these 179 entries alongside anything it already contained.
        s_map_MSG.TryAdd("/v1/cmd/123"u8, new RouteEntry { SyncInvoker = __Route_SystemClientHandler_HandleCmd_123, IsAsync = false });
    }
}
