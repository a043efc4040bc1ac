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
        throw new NotImplementedException();
    }

    public void paintFrame(mGraphics g, int frame, int x, int y, int value1, int value2)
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
