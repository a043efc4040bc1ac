using System;

public class NinjaUtil
{
    public static string getDate(int value)
    {
        throw new NotImplementedException();
    }
}
