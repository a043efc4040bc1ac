using System;

public class Npc
{
    public static NpcTemplate[] arrNpcTemplate;
    public int avatar;
    public sbyte cdir;
    public int[] duahau;
    public int npcId;
    public NpcTemplate template;

    public Npc(int i, short npcStatus, int nx, int value, int templateId, int uid)
    {
    }

    public static void clearEffTask()
    {
        throw new NotImplementedException();
    }

    public void AddEventId(int evId)
    {
        throw new NotImplementedException();
    }

    public void addInfo(string text)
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
