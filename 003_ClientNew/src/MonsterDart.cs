using System;

public class MonsterDart
{
    public static MyVector vDarts = new MyVector();
    public int x;
    public int y;
    public bool isBoss;
    public long dame;
    public long dameMp;
    public Char c;
    public int dartType;

    public static void addMonsterDart(int x, int y, bool flag, long value1, long value2, Char target, int type)
    {
        // A dart flying from (x, y) to the target; value1 and value2 are the HP and MP it carries
        // (-1 for none), flag marks one that heals.
        vDarts.addElement(new MonsterDart { x = x, y = y, isBoss = flag, dame = value1, dameMp = value2, c = target, dartType = type });
    }
}
