using System;

/// <summary>
/// A line of notices over the game. Lines wait in infoWaitToShow, oldest first.
/// </summary>
public class InfoMe
{
    public int[][] charId = new int[][] { new int[3], new int[3], new int[3] };
    public int cmx;
    public int cmy;
    public bool isDone;
    public bool isUpdate;
    public MyVector infoWaitToShow = new MyVector();

    public void addInfo(string info)
    {
        addInfo(info, 0);
    }

    public void addInfo(string info, int type)
    {
        infoWaitToShow.addElement(new InfoItem(info));
    }

    /// <summary>
    /// A line said by a character, kept with that character.
    /// </summary>
    public void addInfoWithChar(string info, Char ch, bool flag)
    {
        InfoItem infoItem = new InfoItem(info);
        infoItem.charInfo = ch;
        infoItem.isOnline = flag;
        infoWaitToShow.addElement(infoItem);
    }
}
