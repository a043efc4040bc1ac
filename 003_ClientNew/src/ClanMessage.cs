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
        throw new NotImplementedException();
    }
}
