using System;

public class Hint
{
    public static void clickMob()
    {
        throw new NotImplementedException();
    }

    public static void clickNpc()
    {
        throw new NotImplementedException();
    }
}
