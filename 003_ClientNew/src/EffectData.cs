using System;
using RALDARO.ClientNew.Infrastructure.GodotAdapters;

public class EffectData
{
    public EffectFrame[] frame;
    public int height;
    public Image img;
    public int typeData;
    public int width;

    public ImageInfo getImageInfo(int value)
    {
        throw new NotImplementedException();
    }

    public void paintFrame(mGraphics mGraphics, int value1, int cx, int cy, int value2, int value3)
    {
        throw new NotImplementedException();
    }

    public void readData(ReadOnlySpan<byte> dataArr)
    {
        throw new NotImplementedException();
    }

    public void readDataNewBoss(ReadOnlySpan<byte> dataArr, sbyte blTypeData)
    {
        throw new NotImplementedException();
    }
}
