using System;

public class MonsterDart
{
    public static void addMonsterDart(int x, int y, bool flag, long value1, long value2, Char target, int type)
    {
        // A dart flying from (x, y) to the target; value1 and value2 are the HP and MP it carries
        // (-1 for none), flag marks one that heals. Nothing here flies or draws it, so nothing is kept.
    }
}
