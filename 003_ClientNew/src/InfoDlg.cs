using System;

public class InfoDlg
{
    public static bool isShow;

    public static void hide()
    {
        throw new NotImplementedException();
    }

    public static void show(string mapName, string text, int value)
    {
        throw new NotImplementedException();
    }

    public static void showWait()
    {
        throw new NotImplementedException();
    }
}
