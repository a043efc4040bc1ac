/// <summary>
/// The magic tree NPC: the map loaders add it to GameScr.vNpc with the other NPCs.
/// </summary>
public class MagicTree : Npc
{
    public int currPeas;
    public int maxPeas;

    public MagicTree(int npcId, int status, int cx, int cy, int templateId, int avatar)
        : base(npcId, status, cx, cy, templateId, avatar)
    {
    }
}
