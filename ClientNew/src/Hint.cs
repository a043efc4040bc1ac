using System;

public class Hint
{
    public static void clickMob()
    {
        // The tree has no hint text, image or trigger for monsters, so a map load shows none.
    }

    public static void clickNpc()
    {
        // The tree has no hint text, image or trigger for NPCs, so a map load shows none.
    }
}
