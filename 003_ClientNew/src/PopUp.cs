using System;

public class PopUp
{
    public static void loadBg()
    {
        throw new NotImplementedException();
    }
}
