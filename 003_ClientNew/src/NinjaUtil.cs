using System;

public class NinjaUtil
{
    public static string getDate(int seconds)
    {
        throw new NotImplementedException();
    }
}
