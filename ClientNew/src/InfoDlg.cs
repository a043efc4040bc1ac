using System;
using RALDARO.ClientNew.Engine;

/// <summary>
/// The small notice box over the game: a title and an optional second line.
/// </summary>
public class InfoDlg
{
    public static bool isShow;
    public static string title;
    public static string subtitle;
    public static bool isWait;

    public static void hide()
    {
        title = string.Empty;
        subtitle = null;
        isWait = false;
        isShow = false;
    }

    public static void show(string line1, string line2, int ticks)
    {
        // A dialog with a title and a line under it; nothing here counts down the ticks it
        // would stay for, so it stays until hidden.
        title = line1;
        subtitle = line2;
        isWait = false;
        isShow = true;
    }

    /// <summary>The box in the theme's popup colours, its lines centred in it.</summary>
    public static void paint(mGraphics g)
    {
        paintBox(g, title, subtitle);
    }

    /// <summary>A popup box near the top middle of the screen, one or two lines high.</summary>
    internal static void paintBox(mGraphics g, string line1, string line2)
    {
        int w = 160;
        int h = line2 == null ? 24 : 36;
        int x = GameCanvas.hw - w / 2;
        int y = 40;
        g.setColor(UITheme.PopupBackground);
        g.fillRect(x, y, w, h);
        g.setColor(UITheme.PopupBorder);
        g.drawRect(x, y, w, h);
        if (!string.IsNullOrEmpty(line1))
            mFont.tahoma_7.drawString(g, line1, GameCanvas.hw, y + 8, mFont.CENTER);
        if (!string.IsNullOrEmpty(line2))
            mFont.tahoma_7.drawString(g, line2, GameCanvas.hw, y + 20, mFont.CENTER);
    }

    /// <summary>
    /// The box with no text, shown while an answer from the server is awaited.
    /// </summary>
    public static void showWait()
    {
        // The wait dialog: no text, up until hide.
        show(null, null, -1);
        isWait = true;
    }
}
