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

    public void drawRect(int x, int y, int w, int h)
    {
        throw new NotImplementedException();
    }

    public void drawRegionScaled(Image img, int x0, int y0, int w, int h, int transform, int x, int y, int scaledW, int scaledH, int anchor)
    {
        throw new NotImplementedException();
    }

    public void drawRoundRect(int x, int y, int w, int h, int arcW, int arcH)
    {
        throw new NotImplementedException();
    }

    public void drawShadow(Image bong, int sx, int sy, float stretch, float skewX, float alpha)
    {
        throw new NotImplementedException();
    }

    public void fillRect(int x, int y, int w, int h)
    {
        throw new NotImplementedException();
    }

    public void fillRoundRect(int x, int y, int w, int h, int arcW, int arcH)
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

    public void setColor(int rgb)
    {
        throw new NotImplementedException();
    }
}
