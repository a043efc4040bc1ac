using System;
using RALDARO.ClientNew.Infrastructure.GodotAdapters;

/// <summary>
/// The game's drawing context. Coordinates are game pixels; each call draws onto currentCanvasItem
/// at zoomLevel times that size. Colours go through the theme's RemapColor. The clip trims filled
/// and outlined rectangles, and drops images and text that lie wholly outside it.
/// </summary>
public class mGraphics
{
    public static Godot.CanvasItem currentCanvasItem;
    public static int zoomLevel;

    private Godot.Color color = new Godot.Color(0f, 0f, 0f);
    private Godot.Color tint = new Godot.Color(1f, 1f, 1f);
    private bool isClip;
    private int clipX;
    private int clipY;
    private int clipW;
    private int clipH;

    /// <summary>
    /// worldX and worldY are map pixels; the camera (GameScr.cmx, cmy) is taken off here. The glow
    /// texture is stretched over a square of twice the radius.
    /// </summary>
    public void drawRadialLight(Godot.ImageTexture tex, float worldX, float worldY, float effectiveRadius, Godot.Color glowColor)
    {
        if (currentCanvasItem == null || tex == null)
            return;
        float x = worldX - GameScr.cmx - effectiveRadius;
        float y = worldY - GameScr.cmy - effectiveRadius;
        float size = effectiveRadius * 2f;
        if (isOutsideClip((int)x, (int)y, (int)size, (int)size))
            return;
        currentCanvasItem.DrawTextureRect(tex, new Godot.Rect2(x * zoomLevel, y * zoomLevel, size * zoomLevel, size * zoomLevel), false, glowColor);
    }

    /// <summary>
    /// Outline of a (w + 1) x (h + 1) box, as the filled box of the same call would end one pixel
    /// short of it.
    /// </summary>
    public void drawRect(int x, int y, int w, int h)
    {
        if (currentCanvasItem == null || !clipRect(ref x, ref y, ref w, ref h, 1))
            return;
        currentCanvasItem.DrawRect(new Godot.Rect2(x * zoomLevel, y * zoomLevel, w * zoomLevel, h * zoomLevel), color, false, zoomLevel);
    }

    /// <summary>
    /// Copies the region (x0, y0, w, h) of img into a scaledW x scaledH box at (x, y). Transform 2
    /// mirrors the region left to right. An image without pixels draws nothing.
    /// </summary>
    public void drawRegionScaled(Image img, int x0, int y0, int w, int h, int transform, int x, int y, int scaledW, int scaledH, int anchor)
    {
        if (currentCanvasItem == null || img?.texture == null)
            return;
        anchorBox(ref x, ref y, scaledW, scaledH, anchor);
        if (isOutsideClip(x, y, scaledW, scaledH))
            return;
        var dest = transform == 2
            ? new Godot.Rect2((x + scaledW) * zoomLevel, y * zoomLevel, -scaledW * zoomLevel, scaledH * zoomLevel)
            : new Godot.Rect2(x * zoomLevel, y * zoomLevel, scaledW * zoomLevel, scaledH * zoomLevel);
        currentCanvasItem.DrawTextureRectRegion(img.texture, dest, new Godot.Rect2(x0, y0, w, h), tint);
    }

    /// <summary>Rounded corners are drawn square: the engine stand-in has no arcs.</summary>
    public void drawRoundRect(int x, int y, int w, int h, int arcW, int arcH)
    {
        drawRect(x, y, w, h);
    }

    /// <summary>
    /// The shadow image is centred on (sx, sy) in screen pixels, stretch times as wide and skewX
    /// times as high as the image, at the given alpha.
    /// </summary>
    public void drawShadow(Image bong, int sx, int sy, float stretch, float skewX, float alpha)
    {
        if (currentCanvasItem == null || bong?.texture == null)
            return;
        float w = bong.texture.GetWidth() * stretch;
        float h = bong.texture.GetHeight() * skewX;
        float x = sx - w / 2f;
        float y = sy - h / 2f;
        if (isOutsideClip((int)x, (int)y, (int)w, (int)h))
            return;
        currentCanvasItem.DrawTextureRect(bong.texture, new Godot.Rect2(x * zoomLevel, y * zoomLevel, w * zoomLevel, h * zoomLevel), false, new Godot.Color(1f, 1f, 1f, alpha));
    }

    public void fillRect(int x, int y, int w, int h)
    {
        if (currentCanvasItem == null || !clipRect(ref x, ref y, ref w, ref h, 0))
            return;
        currentCanvasItem.DrawRect(new Godot.Rect2(x * zoomLevel, y * zoomLevel, w * zoomLevel, h * zoomLevel), color);
    }

    /// <summary>Rounded corners are drawn square: the engine stand-in has no arcs.</summary>
    public void fillRoundRect(int x, int y, int w, int h, int arcW, int arcH)
    {
        fillRect(x, y, w, h);
    }

    /// <summary>Back to black, no tint and no clip, ready for the next frame.</summary>
    public void reset()
    {
        color = new Godot.Color(0f, 0f, 0f);
        tint = new Godot.Color(1f, 1f, 1f);
        isClip = false;
    }

    /// <summary>The light images are drawn in until the next setTint: white leaves them as they are.</summary>
    public void setTint(Godot.Color modulate)
    {
        tint = modulate;
    }

    public void setClip(int x, int y, int w, int h)
    {
        isClip = true;
        clipX = x;
        clipY = y;
        clipW = w;
        clipH = h;
    }

    /// <summary>
    /// rgb is 0xRRGGBB. It passes through UITheme.RemapColor, so a classic shade drawn here takes
    /// the loaded theme's colour.
    /// </summary>
    public void setColor(int rgb)
    {
        rgb = UITheme.RemapColor(rgb);
        color = new Godot.Color(((rgb >> 16) & 0xFF) / 255f, ((rgb >> 8) & 0xFF) / 255f, (rgb & 0xFF) / 255f);
    }

    /// <summary>Gives text and images the whole canvas to be drawn on when no clip is set.</summary>
    internal bool isOutsideClip(int x, int y, int w, int h)
    {
        return isClip && (x >= clipX + clipW || y >= clipY + clipH || x + w <= clipX || y + h <= clipY);
    }

    /// <summary>
    /// Trims the box to the clip; false when nothing of it is left. extra is the pixel an outline
    /// reaches past its size.
    /// </summary>
    private bool clipRect(ref int x, ref int y, ref int w, ref int h, int extra)
    {
        if (isClip)
        {
            int right = Math.Min(x + w + extra, clipX + clipW);
            int bottom = Math.Min(y + h + extra, clipY + clipH);
            x = Math.Max(x, clipX);
            y = Math.Max(y, clipY);
            w = right - x - extra;
            h = bottom - y - extra;
        }
        return w + extra > 0 && h + extra > 0;
    }

    /// <summary>
    /// Anchors as the game gives them: 1 centres horizontally, 2 vertically, 8 aligns right, 32
    /// bottom; 0 is top left.
    /// </summary>
    internal static void anchorBox(ref int x, ref int y, int w, int h, int anchor)
    {
        if ((anchor & 1) != 0)
            x -= w / 2;
        else if ((anchor & 8) != 0)
            x -= w;
        if ((anchor & 2) != 0)
            y -= h / 2;
        else if ((anchor & 32) != 0)
            y -= h;
    }
}
