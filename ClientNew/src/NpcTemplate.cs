/// <summary>
/// NPC template record: id, name, head, body and leg ids, and menu strings.
/// </summary>
public class NpcTemplate
{
    public short bodyId;
    public short headId;
    public short legId;
    public string[][] menu;
    public string name;
    public short npcTemplateId;
}
