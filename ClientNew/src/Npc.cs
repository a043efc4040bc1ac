/*
 * Each Npc holds its id, avatar, template, status and the world event ids it belongs to. The
 * static arrNpcTemplate table is shared by all instances, and the constructor reads it to pick a
 * template. clearEffTask walks GameScr.vNpc and clears isTaskEff on each entry, so that vector
 * must hold only Npc objects or the cast throws.
 */
using System;
using System.Collections.Generic;

public class Npc
{
    public static NpcTemplate[] arrNpcTemplate;
    public int avatar;
    public sbyte cdir;
    public int[] duahau;
    public int npcId;
    public NpcTemplate template;
    public bool isTaskEff;
    public List<int> eventIds = new List<int>();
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
        // template stays null when the table is not loaded or the id falls outside it; for
        // example, id 5 against a 3-entry table gives null.
        if (arrNpcTemplate != null && templateId >= 0 && templateId < arrNpcTemplate.Length)
        {
            template = arrNpcTemplate[templateId];
        }
    }

    public static void clearEffTask()
    {
        // The vector is read by index on each pass, so entries added during the walk are also
        // cleared.
        for (int i = 0; i < GameScr.vNpc.size(); i++)
        {
            ((Npc)GameScr.vNpc.elementAt(i)).isTaskEff = false;
        }
    }

    public void AddEventId(int evId)
    {
        // The world events this one belongs to; each id is kept once.
        if (!eventIds.Contains(evId))
            eventIds.Add(evId);
    }

    public void addInfo(string info)
    {
        vInfo.addElement(info);
    }

    public void ResetEventIds()
    {
        eventIds.Clear();
    }

    public void setStatus(int status, int timeStatus)
    {
        statusMe = status;
        this.timeStatus = timeStatus;
    }
}
