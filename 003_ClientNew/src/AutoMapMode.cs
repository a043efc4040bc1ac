using System;

public class AutoMapMode
{
    public static void FinishXmap()
    {
        throw new NotImplementedException();
    }
}
