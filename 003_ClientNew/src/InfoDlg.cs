using System;

public class InfoDlg
{
    public static bool isShow;
    public static string title;
    public static string subtitle;
    public static int delay;
    public static bool isWait;

    public static void hide()
    {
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

    public static void showWait()
    {
        // The wait dialog: no text, up until hide.
        show(null, null, -1);
        isWait = true;
    }
}
