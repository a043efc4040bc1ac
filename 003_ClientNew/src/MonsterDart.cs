using System;

public class MonsterDart
{
    public static void addMonsterDart(int x, int y, bool flag, long value1, long value2, Char target, int type)
    {
        throw new NotImplementedException();
    }
}
