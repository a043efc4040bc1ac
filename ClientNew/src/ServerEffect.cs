using System;

public class ServerEffect
{
    public static MyVector vEffect = new MyVector();
    public int effId;
    public Char c;
    public int x;
    public int y;
    public int loop;

    public static void addServerEffect(int effId, Char ch, int loop)
    {
        // An effect the server plays on a character, loop times over.
        vEffect.addElement(new ServerEffect { effId = effId, c = ch, x = ch.cx, y = ch.cy, loop = loop });
    }

    public static void addServerEffect(int effId, int x, int y, int loop)
    {
        // An effect the server plays at a point of the map, loop times over.
        vEffect.addElement(new ServerEffect { effId = effId, x = x, y = y, loop = loop });
    }
}
