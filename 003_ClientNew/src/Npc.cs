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
    public int statusMe;
    public int timeStatus;
    /// <summary>
    /// The dialog lines the server gave this NPC, oldest first.
    /// </summary>
    public MyVector vInfo = new MyVector();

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
        vInfo.addElement(info);
    }

    public void ResetEventIds()
    {
        throw new NotImplementedException();
    }

    public void setStatus(int value1, int value2)
    {
        statusMe = value1;
        timeStatus = value2;
    }
}
