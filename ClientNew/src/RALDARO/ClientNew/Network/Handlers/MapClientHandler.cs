using ElleVia.Platforms.Attributes;
using RALDARO.ClientNew.Network.Core;

namespace RALDARO.ClientNew.Network.Handlers;

/// <summary>
/// Receives the 20 map commands that ClientAppRoute registers for this class. Nothing in the
/// project says what these commands carry or do: no comment, no field layout, no reader of their
/// payload. So each method only takes its command off the route and reads nothing, except the
/// first four: ClientPacketHelper's map, skill and item catalog readers and its map entry are
/// joined on -84, -82, -81 and -80, numbers chosen here in the order the helpers stand.
/// </summary>
[Handler("v1", "cmd")]
public class MapClientHandler
{
    [Route("MSG", "/-84")]
    public void HandleCmd_Minus84(RaldaroClientTransport client, CmdModel packet)
    {
        ClientPacketHelper.CreateMap(packet);
        ClientPacketHelper.RefreshLiveEntitiesOnCatalogUpdate(true, false);
    }

    [Route("MSG", "/-82")]
    public void HandleCmd_Minus82(RaldaroClientTransport client, CmdModel packet)
    {
        ClientPacketHelper.CreateSkill(packet);
        ClientPacketHelper.RefreshLiveEntitiesOnCatalogUpdate(false, true);
    }

    [Route("MSG", "/-81")]
    public void HandleCmd_Minus81(RaldaroClientTransport client, CmdModel packet)
    {
        ClientPacketHelper.LoadItemNew(packet, true);
    }

    [Route("MSG", "/-80")]
    public void HandleCmd_Minus80(RaldaroClientTransport client, CmdModel packet)
    {
        ClientPacketHelper.LoadInfoMap(packet);
    }

    [Route("MSG", "/-76")]
    public void HandleCmd_Minus76(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/-75")]
    public void HandleCmd_Minus75(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/-73")]
    public void HandleCmd_Minus73(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/-70")]
    public void HandleCmd_Minus70(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/-69")]
    public void HandleCmd_Minus69(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/-68")]
    public void HandleCmd_Minus68(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/-51")]
    public void HandleCmd_Minus51(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/-50")]
    public void HandleCmd_Minus50(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/-28")]
    public void HandleCmd_Minus28(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/-24")]
    public void HandleCmd_Minus24(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/-22")]
    public void HandleCmd_Minus22(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/-21")]
    public void HandleCmd_Minus21(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/-20")]
    public void HandleCmd_Minus20(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/6")]
    public void HandleCmd_6(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/38")]
    public void HandleCmd_38(RaldaroClientTransport client, CmdModel packet)
    {
    }

    [Route("MSG", "/126")]
    public void HandleCmd_126_NpcChat(RaldaroClientTransport client, CmdModel packet)
    {
    }
}
