using System;

public class Teleport
{
    public static MyVector vTeleport = new MyVector();
    public Char Char;
    public int id;

    public Teleport(int cx, int ty, short head, int cdir, int value1, bool flag, short value2)
    {
    }

    public static void addTeleport(Teleport teleport)
    {
        throw new NotImplementedException();
    }
}
