using System;

/// <summary>
/// The small notice box over the game: a title, an optional second line, and how long it stays.
/// </summary>
public class InfoDlg
{
    public static bool isShow;
    public static string title;
    public static string subtitle;
    public static int delay;
    public static bool isWait;

    public static void hide()
    {
        title = string.Empty;
        subtitle = null;
        isWait = false;
        isShow = false;
    }

    public static void show(string text1, string text2, int value)
    {
        // A dialog with a title and a line under it, shown for value ticks.
        title = text1;
        subtitle = text2;
        delay = value;
        isWait = false;
        isShow = true;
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
