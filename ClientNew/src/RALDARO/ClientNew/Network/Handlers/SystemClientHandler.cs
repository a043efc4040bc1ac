/*
 * Maps the system command numbers, as "MSG" routes under the v1/cmd handler group, to instance
 * methods that each take the session as RaldaroClientTransport and the command as CmdModel.
 * ClientAppRoute reaches them through private invokers that downcast the generic session and
 * payload and then call each method by its exact name. The class has no fields, so calls share no
 * state and may come in any order.
 */
using ElleVia.Platforms.Attributes;
using RALDARO.ClientNew.Network.Core;

namespace RALDARO.ClientNew.Network.Handlers;

/// <summary>
/// Receives the 38 system commands that ClientAppRoute registers for this class. Nothing in the
/// project says what these commands carry or do: no comment, no field layout, no reader of their
/// payload. So each method only takes its command off the route and reads nothing.
/// </summary>
[Handler("v1", "cmd")]
public class SystemClientHandler
{
    /// <summary>
    /// The path is a slash and the signed number, and the name writes the sign as Minus. So "/-100"
    /// belongs to HandleCmd_Minus100, which __Route_SystemClientHandler_HandleCmd_Minus100 calls
    /// directly.
    /// </summary>
    [Route("MSG", "/-100")]
    public void HandleCmd_Minus100(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/-91")]
    public void HandleCmd_Minus91(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/-66")]
    public void HandleCmd_Minus66(RaldaroClientTransport client, CmdModel packet)
    {
    }

    /// <summary>
    /// -57 here and 57 further down are two different routes. Only the sign in the path and Minus
    /// in the name tell them apart, and the same holds for -66 and 66.
    /// </summary>
    [Route("MSG", "/-57")]
    public void HandleCmd_Minus57(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/-34")]
    public void HandleCmd_Minus34(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/-32")]
    public void HandleCmd_Minus32(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/-26")]
    public void HandleCmd_Minus26(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/-25")]
    public void HandleCmd_Minus25(RaldaroClientTransport client, CmdModel packet)
    {
    }

    /// <summary>
    /// The numbers go -6, -5, then -3, because -4 is routed by CombatClientHandler, not here.
    /// </summary>
    [Route("MSG", "/-6")]
    public void HandleCmd_Minus6(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/-5")]
    public void HandleCmd_Minus5(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/-3")]
    public void HandleCmd_Minus3(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/-2")]
    public void HandleCmd_Minus2(RaldaroClientTransport client, CmdModel packet)
    {
    }

    /// <summary>
    /// -1 and 1 stand next to each other as separate commands, and 0 has no route in this class.
    /// </summary>
    [Route("MSG", "/-1")]
    public void HandleCmd_Minus1(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/1")]
    public void HandleCmd_1(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/47")]
    public void HandleCmd_47(RaldaroClientTransport client, CmdModel packet)
    {
    }

    /// <summary>
    /// The parameter types must match the invoker's casts, RaldaroClientTransport first and then
    /// CmdModel, so changing one here means changing the cast that feeds it in ClientAppRoute.
    /// </summary>
    [Route("MSG", "/56")]
    public void HandleCmd_56(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/57")]
    public void HandleCmd_57(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/58")]
    public void HandleCmd_58(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/62")]
    public void HandleCmd_62(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/63")]
    public void HandleCmd_63(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/64")]
    public void HandleCmd_64(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/65")]
    public void HandleCmd_65(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/66")]
    public void HandleCmd_66(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/68")]
    public void HandleCmd_68(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/69")]
    public void HandleCmd_69(RaldaroClientTransport client, CmdModel packet)
    {
    }

    /// <summary>
    /// The numbers skip freely, from 69 to 74 to 81, so a new route goes at its place in the
    /// ascending order and not at the end.
    /// </summary>
    [Route("MSG", "/74")]
    public void HandleCmd_74(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/81")]
    public void HandleCmd_81(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/82")]
    public void HandleCmd_82(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/83")]
    public void HandleCmd_83(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/84")]
    public void HandleCmd_84(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/85")]
    public void HandleCmd_85(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/86")]
    public void HandleCmd_86(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/87")]
    public void HandleCmd_87(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/88")]
    public void HandleCmd_88(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/90")]
    public void HandleCmd_90(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/94")]
    public void HandleCmd_94(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/95")]
    public void HandleCmd_95(RaldaroClientTransport client, CmdModel packet)
    {
    }

    /// <summary>
    /// 123 is the highest system route. The paths here run from "/-100" to "/123", and none of them
    /// is also routed by CombatClientHandler or MapClientHandler.
    /// </summary>
    [Route("MSG", "/123")]
    public void HandleCmd_123(RaldaroClientTransport client, CmdModel packet)
    {
    }
}
