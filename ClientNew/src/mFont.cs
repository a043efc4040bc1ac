using System;

/// <summary>
/// The game's text styles: a font, a size and a colour each. Text is drawn through the engine's
/// fallback font, the placeholder for the game's own font file, which no line of the client names.
/// </summary>
public class mFont
{
    public static int CENTER = 2;
    public static int FATAL;
    public static int HP;
    public static int LEFT = 0;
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

    /// <summary>Font height in game pixels, drawn at zoomLevel times this.</summary>
    private const int SIZE = 7;
    private Godot.Font font;
    private Godot.Color color;

    static mFont()
    {
        init();
    }

    private mFont(int rgb)
    {
        font = Godot.ThemeDB.FallbackFont;
        color = new Godot.Color(((rgb >> 16) & 0xFF) / 255f, ((rgb >> 8) & 0xFF) / 255f, (rgb & 0xFF) / 255f);
    }

    /// <summary>
    /// Builds the styles. The plain one is black, or white while the loaded theme asks for white
    /// text, so it runs again after a theme loads.
    /// </summary>
    public static void init()
    {
        tahoma_7 = new mFont(UITheme.UseWhiteText ? 0xFFFFFF : 0x000000);
        tahoma_7_white = new mFont(0xFFFFFF);
        tahoma_7_yellow = new mFont(0xFFFF00);
        tahoma_7_green2 = new mFont(0x00FF00);
        tahoma_7b_white = new mFont(0xFFFFFF);
        tahoma_7b_yellow = new mFont(0xFFFF00);
        tahoma_7b_green2 = new mFont(0x00FF00);
    }

    /// <summary>
    /// (x, y) is the top of the text: its left end with LEFT, its middle with CENTER, its right
    /// end otherwise.
    /// </summary>
    public void drawString(mGraphics g, string text, int x, int y, int align)
    {
        if (mGraphics.currentCanvasItem == null || string.IsNullOrEmpty(text))
            return;
        int w = getWidth(text);
        if (align == CENTER)
            x -= w / 2;
        else if (align != LEFT)
            x -= w;
        if (g.isOutsideClip(x, y, w, SIZE))
            return;
        int size = SIZE * mGraphics.zoomLevel;
        var pos = new Godot.Vector2(x * mGraphics.zoomLevel, y * mGraphics.zoomLevel + font.GetAscent(size));
        mGraphics.currentCanvasItem.DrawString(font, pos, text, Godot.HorizontalAlignment.Left, -1f, size, color);
    }

    /// <summary>Width of the text in game pixels.</summary>
    public int getWidth(string text)
    {
        return (int)font.GetStringSize(text, Godot.HorizontalAlignment.Left, -1f, SIZE).X;
    }

    /// <summary>
    /// Breaks the text into lines no wider than width, between words; a word wider than width
    /// keeps a line to itself. Line breaks in the text are kept.
    /// </summary>
    public string[] splitFontArray(string text, int width)
    {
        var lines = new System.Collections.Generic.List<string>();
        foreach (string para in (text ?? string.Empty).Split('\n'))
        {
            string line = string.Empty;
            foreach (string word in para.Split(' '))
            {
                string next = line.Length == 0 ? word : line + " " + word;
                if (line.Length > 0 && getWidth(next) > width)
                {
                    lines.Add(line);
                    next = word;
                }
                line = next;
            }
            lines.Add(line);
        }
        return lines.ToArray();
    }
}
