using System;

public class MonsterDart
{
    public static void addMonsterDart(int value1, int value2, bool flag, long value3, long value4, Char char, int value5)
    {
        throw new NotImplementedException();
    }
}
