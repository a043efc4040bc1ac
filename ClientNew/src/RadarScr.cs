/*
 * Keeps the radar card list the server sends in static fields that every caller shares.
 * SetRadarScr stores the list and the count, then rebuilds listUse from that list.
 */
using System;

public class RadarScr
{
    private static RadarScr instance;
    public static MyVector list = new MyVector();
    public static MyVector listUse = new MyVector();
    public static int num;

    public static RadarScr gI()
    {
        if (instance == null)
            instance = new RadarScr();
        return instance;
    }

    public static void SetListUse()
    {
        // The cards in use, in the order of the list.
        listUse = new MyVector();
        for (int i = 0; i < list.size(); i++)
        {
            Info_RadaScr info = (Info_RadaScr)list.elementAt(i);
            if (info.use != 0)
                listUse.addElement(info);
        }
    }

    public static void SetNum(int leveledCount, int totalCount)
    {
        // leveledCount cards of totalCount have a level.
        num = leveledCount;
    }

    public void SetRadarScr(MyVector list, int value, short count)
    {
        // The name is qualified because the parameter hides the static field. It must be set
        // before SetListUse runs, because SetListUse filters the static list.
        RadarScr.list = list;
        SetNum(value, count);
        SetListUse();
    }

    public void switchToMe()
    {
        RALDARO.ClientNew.Engine.GameCanvas.currentScreen = this;
    }
}
