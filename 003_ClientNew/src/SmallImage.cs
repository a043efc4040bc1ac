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

    public static void drawSmallImageFit(mGraphics g, int id, int x, int y, int maxW, int maxH, int transform, int anchor)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Grows imgNew so that id is a valid index. A negative id changes nothing.
    /// </summary>
    public static void EnsureCapacity(int id)
    {
        if (id < 0)
            return;
        if (imgNew == null)
            imgNew = new Assets.src.e.Small[id + 1];
        else if (id >= imgNew.Length)
            Array.Resize(ref imgNew, id + 1);
    }
}
