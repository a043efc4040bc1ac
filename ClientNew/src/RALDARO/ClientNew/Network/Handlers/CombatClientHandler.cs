/*
 * Maps the combat command numbers, as "MSG" routes under the v1/cmd handler group, to instance
 * methods that take the session as RaldaroClientTransport and the command as CmdModel. These are
 * the two types the invokers in ClientAppRoute cast to before they call. The class holds no
 * fields, so calls share no state and need no order.
 */
using ElleVia.Platforms.Attributes;
using RALDARO.ClientNew.Network.Core;

namespace RALDARO.ClientNew.Network.Handlers;

/// <summary>
/// Receives the 23 combat commands that ClientAppRoute registers for this class. Nothing in the
/// project says what these commands carry or do: no comment, no field layout, no reader of their
/// payload. So each method only takes its command off the route and reads nothing.
/// </summary>
[Handler("v1", "cmd")]
public class CombatClientHandler
{
    /// <summary>
    /// The path is a slash and the signed number, and the method name writes the sign as Minus, so
    /// "/-126" belongs to HandleCmd_Minus126.
    /// </summary>
    [Route("MSG", "/-126")]
    public void HandleCmd_Minus126(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/-124")]
    public void HandleCmd_Minus124(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/-123")]
    public void HandleCmd_Minus123(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/-117")]
    public void HandleCmd_Minus117(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/-116")]
    public void HandleCmd_Minus116(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/-115")]
    public void HandleCmd_Minus115(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/-113")]
    public void HandleCmd_Minus113(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/-112")]
    public void HandleCmd_Minus112(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/-98")]
    public void HandleCmd_Minus98(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/-97")]
    public void HandleCmd_Minus97(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/-94")]
    public void HandleCmd_Minus94(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/-59")]
    public void HandleCmd_Minus59(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/-19")]
    public void HandleCmd_Minus19(RaldaroClientTransport client, CmdModel packet)
    {
    }

    /// <summary>
    /// -19, -18 and -17 are consecutive but separate routes, and each path needs its own attribute
    /// and method.
    /// </summary>
    [Route("MSG", "/-18")]
    public void HandleCmd_Minus18(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/-17")]
    public void HandleCmd_Minus17(RaldaroClientTransport client, CmdModel packet)
    {
    }

    /// <summary>
    /// SystemClientHandler has no -4 route; it goes from -5 to -3.
    /// </summary>
    [Route("MSG", "/-4")]
    public void HandleCmd_Minus4(RaldaroClientTransport client, CmdModel packet)
    {
    }

    /// <summary>
    /// From here the numbers are positive and the names drop Minus, so "/18" is HandleCmd_18, which
    /// is distinct from the "/-18" route above.
    /// </summary>
    [Route("MSG", "/18")]
    public void HandleCmd_18(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/19")]
    public void HandleCmd_19(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/43")]
    public void HandleCmd_43(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/54")]
    public void HandleCmd_54(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/100")]
    public void HandleCmd_100(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/101")]
    public void HandleCmd_101(RaldaroClientTransport client, CmdModel packet)
    {
    }

    /// <summary>
    /// Routes run in ascending order from -126 to 102, so a new route goes at its place among its
    /// neighbours.
    /// </summary>
    [Route("MSG", "/102")]
    public void HandleCmd_102(RaldaroClientTransport client, CmdModel packet)
    {
    }
}
