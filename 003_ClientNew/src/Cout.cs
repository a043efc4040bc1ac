using System;

public class Cout
{
    public static void LogWarning(string text)
    {
        throw new NotImplementedException();
    }

    public static void println(string text)
    {
        throw new NotImplementedException();
    }
}
