using System;
using RALDARO.ClientNew.Infrastructure.GodotAdapters;

public class mGraphics
{
    public static Godot.CanvasItem currentCanvasItem;
    public static int zoomLevel;

    public void drawRadialLight(Godot.ImageTexture tex, float worldX, float worldY, float effectiveRadius, Godot.Color glowColor)
    {
        throw new NotImplementedException();
    }

    public void drawRect(int avatarX, int avatarY, int avatarW, int avatarH)
    {
        throw new NotImplementedException();
    }

    public void drawRegionScaled(Image img, int x0, int y0, int w, int h, int value1, int value2, int value3, int scaledImgW, int scaledImgH, int value4)
    {
        throw new NotImplementedException();
    }

    public void drawRoundRect(int x, int y, int value1, int value2, int value3, int value4)
    {
        throw new NotImplementedException();
    }

    public void drawShadow(Image bong, int sx, int sy, float stretch, float skewX, float alpha)
    {
        throw new NotImplementedException();
    }

    public void fillRect(int avatarX, int avatarY, int avatarW, int avatarH)
    {
        throw new NotImplementedException();
    }

    public void fillRoundRect(int x, int y, int value1, int value2, int value3, int value4)
    {
        throw new NotImplementedException();
    }

    public void reset()
    {
        throw new NotImplementedException();
    }

    public void setClip(int x, int y, int w, int h)
    {
        throw new NotImplementedException();
    }

    public void setColor(int value)
    {
        throw new NotImplementedException();
    }
}
