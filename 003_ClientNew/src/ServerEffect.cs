using System;

public class ServerEffect
{
    public static void addServerEffect(int value1, Char ch, int value2)
    {
        throw new NotImplementedException();
    }

    public static void addServerEffect(int value1, int x, int y, int value2)
    {
        throw new NotImplementedException();
    }
}
