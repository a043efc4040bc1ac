using System;

public class ServerEffect
{
    public static void addServerEffect(int effId, Char ch, int value)
    {
        throw new NotImplementedException();
    }

    public static void addServerEffect(int effId, int x, int y, int value)
    {
        throw new NotImplementedException();
    }
}
