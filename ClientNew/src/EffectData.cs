using System;
using RALDARO.ClientNew.Infrastructure.GodotAdapters;

public class EffectData
{
    public EffectFrame[] frame;
    public int height;
    public Image img;
    public int typeData;
    public int width;

    public ImageInfo getImageInfo(int id)
    {
        // The image infos would come from the data readData reads, whose layout nothing in the
        // project gives; none is held, and the callers skip a part without one.
        return null;
    }

    public void paintFrame(mGraphics g, int frame, int x, int y, int value1, int value2)
    {
        // Draws nothing: the frames and image infos it would draw come from the data readData
        // reads, whose layout nothing in the project gives.
    }

    public void readData(ReadOnlySpan<byte> dataArr)
    {
        // Cmd 11's monster data: nothing in the project gives the layout of these bytes (no
        // reader, no writer, no comment), so they are left unread and the fields stay as they are.
    }

    public void readDataNewBoss(ReadOnlySpan<byte> dataArr, sbyte blTypeData)
    {
        // Cmd 11's data for a monster of a new type: nothing in the project gives the layout of
        // these bytes, so they are left unread and the fields stay as they are.
    }
}
