using System;

public class mFont
{
    public static int CENTER;
    public static int FATAL;
    public static int HP;
    public static int LEFT;
    public static int MISS;
    public static int MP;
    public static int ORANGE;
    public static mFont tahoma_7;
    public static mFont tahoma_7_green2;
    public static mFont tahoma_7_white;
    public static mFont tahoma_7_yellow;
    public static mFont tahoma_7b_green2;
    public static mFont tahoma_7b_white;
    public static mFont tahoma_7b_yellow;

    public static void init()
    {
        tahoma_7 = new mFont();
        tahoma_7_green2 = new mFont();
        tahoma_7_white = new mFont();
        tahoma_7_yellow = new mFont();
        tahoma_7b_green2 = new mFont();
        tahoma_7b_white = new mFont();
        tahoma_7b_yellow = new mFont();
    }

    public void drawString(mGraphics g, string text, int x, int y, int align)
    {
        throw new NotImplementedException();
    }

    public int getWidth(string text)
    {
        throw new NotImplementedException();
    }

    public string[] splitFontArray(string text, int width)
    {
        throw new NotImplementedException();
    }
}
