using System;
using RALDARO.ClientNew.Infrastructure.Collections;

public class ClanImage
{
    public static MyHashTable idImages = new MyHashTable();
    public static MyVector vClanImage = new MyVector();
    public short dx;
    public short dy;
    public byte ID;
    public short[] idImage;
    public int luong;
    public string name;
    public int xu;

    public static void addClanImage(ClanImage clanImage)
    {
        throw new NotImplementedException();
    }

    public static ClanImage getClanImage(short id)
    {
        throw new NotImplementedException();
    }

    public static bool isExistClanImage(byte value)
    {
        throw new NotImplementedException();
    }
}
