using System;

public class Npc
{
    public static NpcTemplate[] arrNpcTemplate;
    public int avatar;
    public sbyte cdir;
    public int[] duahau;
    public int npcId;
    public NpcTemplate template;
    public bool isTaskEff;

    public Npc(int npcId, int status, int cx, int cy, int templateId, int avatar)
    {
        this.npcId = npcId;
        this.avatar = avatar;
        if (arrNpcTemplate != null && templateId >= 0 && templateId < arrNpcTemplate.Length)
        {
            template = arrNpcTemplate[templateId];
        }
    }

    public static void clearEffTask()
    {
        for (int i = 0; i < GameScr.vNpc.size(); i++)
        {
            ((Npc)GameScr.vNpc.elementAt(i)).isTaskEff = false;
        }
    }

    public void AddEventId(int evId)
    {
        throw new NotImplementedException();
    }

    public void addInfo(string info)
    {
        throw new NotImplementedException();
    }

    public void ResetEventIds()
    {
        throw new NotImplementedException();
    }

    public void setStatus(int value1, int value2)
    {
        throw new NotImplementedException();
    }
}
