using System;
using RALDARO.ClientNew.Infrastructure.GodotAdapters;

public class SmallImage
{
    public static Image imgEmpty;
    public static Assets.src.e.Small[] imgNew;
    public static int maxSmall;
    public static byte[] newSmallVersion;
    public static MyVector vKeys = new MyVector();

    public static void clearHastable()
    {
        throw new NotImplementedException();
    }

    public static void createImage(short data)
    {
        throw new NotImplementedException();
    }

    public static void drawSmallImageFit(mGraphics mGraphics, int headId, int cx, int cy, int maxW, int maxH, int value1, int value2)
    {
        throw new NotImplementedException();
    }

    public static void EnsureCapacity(int id)
    {
        throw new NotImplementedException();
    }
}
