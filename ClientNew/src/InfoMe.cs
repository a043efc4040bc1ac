using System;

/// <summary>
/// A line of notices over the game. Lines wait in vInfo, oldest first.
/// </summary>
public class InfoMe
{
    public int[][] charId = new int[][] { new int[3], new int[3], new int[3] };
    public int cmx;
    public int cmy;
    public bool isDone;
    public bool isUpdate;
    public MyVector vInfo = new MyVector();

    public void addInfo(string info)
    {
        addInfo(info, 0);
    }

    public void addInfo(string info, int type)
    {
        // Messages queue up and are shown one after another.
        vInfo.addElement(new Info { text = info });
        isUpdate = true;
        isDone = false;
    }

    /// <summary>
    /// A line said by a character, kept with that character.
    /// </summary>
    public void addInfoWithChar(string info, Char ch, bool flag)
    {
        vInfo.addElement(new Info { text = info, charInfo = ch, isOnline = flag });
        isUpdate = true;
        isDone = false;
    }

    /// <summary>
    /// One message of addInfo or addInfoWithChar, and who said it.
    /// </summary>
    public class Info
    {
        public string text;
        public Char charInfo;
        public bool isOnline;
    }
}
