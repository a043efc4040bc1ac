using System;

public class ClanMessage
{
    public static MyVector vMessage = new MyVector();
    public string[] chat;
    public sbyte color;
    public int id;
    public sbyte maxCap;
    public string[] option;
    public int playerId;
    public string playerName;
    public sbyte recieve;
    public sbyte role;
    public int time;
    public sbyte type;

    public static void addMessage(ClanMessage cm, int index, bool flag)
    {
        // A message whose id is already listed replaces it in place, so a donation request keeps
        // its position while its count grows. Otherwise -1 adds it last, any other index there.
        for (int i = 0; i < vMessage.size(); i++)
        {
            if (((ClanMessage)vMessage.elementAt(i)).id == cm.id)
            {
                vMessage.setElementAt(cm, i);
                return;
            }
        }
        if (index == -1)
        {
            vMessage.addElement(cm);
        }
        else
        {
            vMessage.insertElementAt(cm, index);
        }
    }
}
