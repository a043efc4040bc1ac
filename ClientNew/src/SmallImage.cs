using System;
using System.Collections.Generic;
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
        // The made small images are dropped, except those vKeys lists as in use (the clan images); -67
        // or the copies in Rms make them again.
        if (imgNew == null)
            return;
        var inUse = new HashSet<string>();
        for (int i = 0; i < vKeys.size(); i++)
            inUse.Add((string)vKeys.elementAt(i));
        for (int i = 0; i < imgNew.Length; i++)
        {
            if (!inUse.Contains(i + string.Empty))
                imgNew[i] = null;
        }
    }

    /// <summary>
    /// Makes the small image with this id from the copy -67 stored in Rms, or the empty image
    /// while there is none. An image already made is kept.
    /// </summary>
    public static void createImage(short id)
    {
        EnsureCapacity(id);
        if (id < 0 || imgNew[id] != null)
            return;
        byte[] bytes = Rms.loadRMS(mGraphics.zoomLevel + "Small" + id);
        imgNew[id] = new Assets.src.e.Small((bytes != null ? Image.createImage(bytes) : null) ?? imgEmpty, id);
    }

    /// <summary>
    /// Draws small image id at (x, y), shrunk to fit maxW x maxH with its proportions kept, never
    /// enlarged. An id with no image yet draws nothing.
    /// </summary>
    public static void drawSmallImageFit(mGraphics g, int id, int x, int y, int maxW, int maxH, int transform, int anchor)
    {
        if (imgNew == null || id < 0 || id >= imgNew.Length)
            return;
        Image img = imgNew[id]?.img;
        if (img?.texture == null)
            return;
        int w = img.texture.GetWidth();
        int h = img.texture.GetHeight();
        float scale = Math.Min(1f, Math.Min((float)maxW / w, (float)maxH / h));
        g.drawRegionScaled(img, 0, 0, w, h, transform, x, y, Math.Max(1, (int)(w * scale)), Math.Max(1, (int)(h * scale)), anchor);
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
