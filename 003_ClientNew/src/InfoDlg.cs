using System;

public class InfoDlg
{
    public static bool isShow;

    public static void hide()
    {
        isShow = false;
    }

    public static void show(string text1, string text2, int value)
    {
        throw new NotImplementedException();
    }

    public static void showWait()
    {
        throw new NotImplementedException();
    }
}
