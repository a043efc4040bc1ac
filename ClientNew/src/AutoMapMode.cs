using System;

public class AutoMapMode
{
    public static void FinishXmap()
    {
        // Nothing in the tree starts a trip across maps, so on a disconnect there is none to end.
    }
}
